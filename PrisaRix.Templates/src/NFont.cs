/*
 * Plain font description: a family name that defaults to Arial, a size and style flags.
 */
using System.Drawing;

namespace PrisaRix.Templates
{
    public class NFont
    {
        public string FontName = "Arial";
        public float Size;
        public bool Bold;
        public bool Underline;
        public bool Italics;
        public bool Strikethrough;
    }
}

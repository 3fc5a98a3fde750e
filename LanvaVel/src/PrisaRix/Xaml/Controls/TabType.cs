/*
 * Whether a tab shows text, an icon, or both.
 */
namespace PrisaRix.Xaml.Controls
{
    public enum TabType { TextOnly, TextWithIcon, IconOnly  }
}

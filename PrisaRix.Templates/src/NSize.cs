/*
 * Holds a width and height pair. Inflate returns a grown copy, ToAttributeValue writes "w,h" with
 * invariant-culture numbers for attribute text, and ToString writes the same numbers separated by
 * a space.
 */
using System.Globalization;

namespace PrisaRix.Templates
{
    public struct NSize
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public NSize(float width, float height)
        {
            Height = height;
            Width = width;
        }

        public NSize Inflate(float width, float height)
        {
            return new NSize(Width + width, Height + height);
        }

        public string ToAttributeValue()
        {
            return Width.ToString(CultureInfo.InvariantCulture) + "," + Height.ToString(CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return Width.ToString(CultureInfo.InvariantCulture) + " " + Height.ToString(CultureInfo.InvariantCulture);
        }
    }
}

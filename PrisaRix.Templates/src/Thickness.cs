/*
 * Holds four edge widths, which NRectangle.Srink and Inflate use to move each side separately.
 * Parse reads one, two or four comma-separated numbers, matching the three constructors. ToString
 * writes the four-value form, which Parse reads back.
 */
using System;
using System.Globalization;

namespace PrisaRix.Templates
{
    public struct Thickness
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        /// <summary>
        /// Adds the two opposite sides: for Thickness(4, 2), TotalHorizontal is 8 and TotalVertical
        /// is 4.
        /// </summary>
        public float TotalHorizontal => Left + Right;
        public float TotalVertical => Top + Bottom;

        public Thickness(float left, float top, float right, float bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public Thickness(float all)
        {
            Left = all; Top = all; Right = all; Bottom = all;
        }

        /// <summary>
        /// horizontal goes to Left and Right, and vertical goes to Top and Bottom.
        /// </summary>
        public Thickness(float horizontal, float vertical)
        {
            Left = horizontal; Top = vertical; Right = horizontal; Bottom = vertical;
        }

        public override string ToString()
        {
            return $"{Left.ToString(CultureInfo.InvariantCulture)},{Top.ToString(CultureInfo.InvariantCulture)},{Right.ToString(CultureInfo.InvariantCulture)},{Bottom.ToString(CultureInfo.InvariantCulture)}";
        }

        public static Thickness Parse(string value)
        {
            var values = value.Split(',');
            // "3" sets all sides to 3, "4,2" gives left and right 4 and top and bottom 2, and
            // "l,t,r,b" sets each side. Three or five values throw FormatException. Numbers use
            // invariant culture, so a comma can never be a decimal separator.
            if (values.Length == 1)
            {
                var thickness = float.Parse(values[0], CultureInfo.InvariantCulture);
                return new Thickness(thickness);
            }
            else if (values.Length == 2)
            {
                var horizontal = float.Parse(values[0], CultureInfo.InvariantCulture);
                var vertical = float.Parse(values[1], CultureInfo.InvariantCulture);
                return new Thickness(horizontal, vertical);
            }
            else if (values.Length == 4)
            {
                var left = float.Parse(values[0], CultureInfo.InvariantCulture);
                var top = float.Parse(values[1], CultureInfo.InvariantCulture);
                var right = float.Parse(values[2], CultureInfo.InvariantCulture);
                var bottom = float.Parse(values[3], CultureInfo.InvariantCulture);
                return new Thickness(left, top, right, bottom);
            }
            throw new FormatException("Invalid thickness format");
        }

        /// <summary>
        /// A shared all-zero value for callers that need no inset.
        /// </summary>
        public static Thickness Zero = new Thickness(0);
    }
}

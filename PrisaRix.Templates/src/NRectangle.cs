/*
 * Describes an axis-aligned box by its top-left corner and its size; Right and Bottom are derived
 * from those and not stored. Each shrinking, growing and moving method returns a new rectangle and
 * leaves the receiver as it was. This lets callers chain Srink, Inflate and Move to step from a
 * parent box to an inner one. Parse reads a comma-separated form, and ToString writes a labelled
 * form for display.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace PrisaRix.Templates
{
    public struct NRectangle
    {
        [DebuggerStepThrough]
        public NRectangle(float left, float top, float width, float height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        [DebuggerStepThrough]
        public NRectangle(NRectangle other)
        {
            Left = other.Left;
            Top = other.Top;
            Width = other.Width;
            Height = other.Height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }

        /// <summary>
        /// Right and Bottom are computed on every read, so changing Left, Top, Width or Height
        /// moves them as well.
        /// </summary>
        public float Bottom => Top + Height;

        public float Right => Left + Width;

        public NSize Size => new NSize { Width = Width, Height = Height };

        /// <summary>
        /// Only the all-zero rectangle counts as empty: a zero-size box at (5,5) does not. The
        /// all-zero rectangle is also what Parse returns on a wrong field count.
        /// </summary>
        public bool IsEmpty => Left == default && Top == default && Width == default && Height == default;

        [DebuggerStepThrough]
        public bool Intersects(NRectangle other)
        {
            // The comparisons include the edges, so boxes that only touch intersect: for
            // (0,0,10,10) and (10,0,5,5), Right 10 >= Left 10, so the result is true.
            return (Left <= other.Right && Right >= other.Left && Top <= other.Bottom && Bottom >= other.Top);
        }

        public bool IsInside(NRectangle other)
        {
            // True when this rectangle lies within other, edges included, so a rectangle is inside
            // itself.
            return Left >= other.Left && Right <= other.Right && Top >= other.Top && Bottom <= other.Bottom;
        }

        // srink all sides by srinkBySize
        [DebuggerStepThrough]
        public NRectangle Srink(float srinkBySize)
        {
            // Each side moves in by the amount, so width and height each drop by twice it:
            // Srink(2) on (0,0,10,10) gives (2,2,6,6). Nothing clamps the result, so an amount
            // above half the size yields a negative width or height.
            return new NRectangle { Left = Left + srinkBySize, Top = Top + srinkBySize, Height = Height - (srinkBySize * 2), Width = Width - (srinkBySize * 2) };
        }

        [DebuggerStepThrough]
        public NRectangle Srink(Thickness thikness)
        {
            // The left and top edges move right and down, and the opposite insets are also
            // subtracted from the size, so each side moves on its own.
            return new NRectangle
            {
                Left = Left + thikness.Left,
                Top = Top + thikness.Top,
                Height = Height - thikness.Top - thikness.Bottom,
                Width = Width - thikness.Left - thikness.Right
            };
        }

        [DebuggerStepThrough]
        public NRectangle Srink(float horizontal, float vertical)
        {
            // horizontal insets both the left and right sides and vertical both the top and
            // bottom, so each size loses twice its amount.
            return new NRectangle { Left = Left + horizontal, Top = Top + vertical, Height = Height - (vertical * 2), Width = Width - (horizontal * 2) };
        }

        [DebuggerStepThrough]
        public NRectangle Srink(float left, float top, float right, float bottom)
        {
            return new NRectangle
            {
                Left = Left + left,
                Top = Top + top,
                Height = Height - top - bottom,
                Width = Width - left - right
            };
        }

        [DebuggerStepThrough]
        public NRectangle Inflate(Thickness thikness)
        {
            // The reverse of Srink(Thickness): the edges move outward. Inflate followed by Srink
            // with the same thickness gives back the starting values, up to float rounding.
            return new NRectangle
            {
                Left = Left - thikness.Left,
                Top = Top - thikness.Top,
                Height = Height + thikness.Top + thikness.Bottom,
                Width = Width + thikness.Left + thikness.Right
            };
        }

        public NRectangle MoveHorizontal(float movementAmount)
        {
            return new NRectangle { Left = Left + movementAmount, Top = Top, Height = Height, Width = Width };
        }

        public NRectangle Move(float horizontal, float vertical)
        {
            return new NRectangle { Left = Left + horizontal, Top = Top + vertical, Height = Height, Width = Width };
           
        }

        public static NRectangle Parse(string value)
        {
            //Left,Top,Width,Height
             var values = value.Split(',');
            // Any field count other than four returns the all-zero default rather than throwing. A
            // field that is not a number still makes float.Parse throw FormatException. Invariant
            // culture means the decimal separator is a dot.
            if (values.Length == 4)
            {
                return new NRectangle
                {
                    Left = float.Parse(values[0], CultureInfo.InvariantCulture),
                    Top = float.Parse(values[1], CultureInfo.InvariantCulture),
                    Width = float.Parse(values[2], CultureInfo.InvariantCulture),
                    Height = float.Parse(values[3], CultureInfo.InvariantCulture)
                };
            }
            return default;
        }

        public override string ToString()
        {
            // This labelled "Left:1 Top:2 ..." text is for display; Parse reads only the bare
            // comma form.
            return $"Left:{Left.ToString(CultureInfo.InvariantCulture)} " + 
                $"Top:{Top.ToString(CultureInfo.InvariantCulture)} " +
                $"Width:{Width.ToString(CultureInfo.InvariantCulture)} " +  
                $"Height:{Height.ToString(CultureInfo.InvariantCulture)}";
        }
    }
}

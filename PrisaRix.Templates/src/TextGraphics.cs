/*
 * Renders text layouts as plain characters. TextGraphics maps each rectangle onto a grid of rows
 * held as StringBuilders, at 10 units per row and 5 per column, and writes the text into it;
 * ToString joins the rows into the final output. Image, line, rectangle and barcode calls leave
 * the grid untouched, and DrawQRcode only reports its square size. Clear starts a new grid. Rows
 * only grow, so later text overwrites earlier characters in the same cells. StringHelper adds a
 * substring search over a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrisaRix.Templates
{
    internal static class StringHelper
    {
        /// <summary>
        /// Returns the index of the first occurrence of value at or after startIndex, or -1.
        /// </summary>
        public static int IndexOf(this StringBuilder sb, string value, int startIndex, bool ignoreCase = false)
        {
            int index;
            int length = value.Length;
            // This is the last start index where value still fits: for a 5-character builder and a
            // 2-character value it is 4, so starts 0 to 3 are tried. value must be non-empty,
            // since value[0] is read.
            int maxSearchLength = (sb.Length - length) + 1;

            if (ignoreCase == false)
            {
                // A match on the first character starts a character-by-character scan, and only a
                // full run of length matching characters returns that start.
                for (int i = startIndex; i < maxSearchLength; ++i)
                {
                    if (sb[i] == value[0])
                    {
                        index = 1;

                        while ((index < length) && (sb[i + index] == value[index]))
                        {
                            ++index;
                        }

                        if (index == length)
                        {
                            return i;
                        }
                    }
                }
            }
            else
            {
                for (int i = startIndex; i < maxSearchLength; ++i)
                {
                    // char.ToLower uses the current culture and compares one character at a time.
                    if (char.ToLower(sb[i]) == char.ToLower(value[0]))
                    {
                        index = 1;

                        while ((index < length) && (char.ToLower(sb[i + index]) == char.ToLower(value[index])))
                        {
                            ++index;
                        }

                        if (index == length)
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

    }

    public class TextGraphics : IGraphics
    {

        public bool PreRendering { get; set; }

        public void Clear()
        {
            // Discards every row, so the next DrawString starts on an empty grid.
            lines = new List<StringBuilder>();
        }

        /// <summary>
        /// Grid scale: a row is 10 units tall and a character is 5 units wide. Every position and
        /// size in this class is divided or multiplied by these.
        /// </summary>
        const float LineHeight = 10;
        const float CharWidth = 5f;
        /// <summary>
        /// returns the total size of the string
        /// </summary>
        public NSize DrawString(string text, NFont font, string color, NRectangle rectangle, HorizontalTextAlignment horizontalTextAligment, VerticalTextAlignment verticalTextAligment, WrapMode wrapMode)
        {
            // Positions are truncated to whole cells: Left 20, Top 30, Width 50 gives column 4,
            // row 3 and 10 characters per row. Font, color and both alignments are not used.
            int maxCharPerLine = (int)((rectangle.Width ) / CharWidth);
            var lineIndex = (int)((rectangle.Top) / LineHeight);
            var colIndex = (int)((rectangle.Left) / CharWidth);
            EnsureLineIndexExist(lineIndex);
            // Text that fits is written on one row; longer text is cut into pieces of
            // maxCharPerLine characters on successive rows.
            if (text.Length > maxCharPerLine)
            {
                // The height caps the rows: Height 25 allows 2 rows, so 25 characters at 10 per
                // row write 10 and 10 and drop the last 5. A height under 10 allows no rows. With
                // a width under 5 every piece is empty, and only this cap ends the loop.
                var maxLines = (int)((rectangle.Height ) / LineHeight);
                var totalLines = 0;
                var maxLengthWritten = 0;
                while (text.Length > 0)
                {
                    totalLines++;
                    if (totalLines > maxLines)
                        break;

                    var line = text.Substring(0, Math.Min(maxCharPerLine, text.Length));

                    text = text.Remove(0, line.Length);

                    // Each new row must exist before EnsureColumnExist indexes into it.
                    EnsureLineIndexExist(lineIndex);

                    EnsureColumnExist(lineIndex, colIndex, line.Length);

                    InsText(line, lineIndex, colIndex);
                    if (line.Length > maxLengthWritten)
                        maxLengthWritten = line.Length;
                    lineIndex++;
                }
                // Width comes from the longest row written; the height counts rows. The counter
                // was already raised before the break, so the height is clamped to maxLines rows.
                return new NSize(maxLengthWritten * CharWidth, Math.Min(totalLines, maxLines) * LineHeight);
            }
            else
            {
                // The row already exists from the call above the branch; here it is padded so it
                // can hold the text before the characters are placed.
                EnsureColumnExist(lineIndex, colIndex, text.Length);

                InsText(text, lineIndex, colIndex);
                // The result is one row tall and 5 units wide per character, so "abc" gives 15 by
                // 10. An empty string gives width 0 but still a full row height.
                return new NSize(text.Length * CharWidth, LineHeight);
            }
        }

        /// <summary>
        /// Overwrites characters in place through the indexer. Callers pad the row first, because
        /// an index past the row's length throws.
        /// </summary>
        private  void InsText(string text, int lineIndex, int colIndex)
        {
            var chIndex = 0;
            for (int i = colIndex; i < colIndex + text.Length; i++)
            {
                lines[lineIndex][i] = text[chIndex];
                chIndex++;
            }
        }

        private void EnsureColumnExist(int lineIndex, int colIndex, int length)
        {
            // Pads with spaces to one past the needed end: an empty row at column 4 with length 3
            // needs 7 characters and gets 8 spaces. A row that is already long enough keeps its
            // content.
            var requiredLength = colIndex + length;
            if (lines[lineIndex].Length < requiredLength)
                lines[lineIndex].Append(new String(' ', requiredLength - lines[lineIndex].Length + 1));
        }

        private void EnsureLineIndexExist(int lineIndex)
        {
            // Adds empty rows up to and including lineIndex, so rows that are skipped remain blank
            // lines in the output.
            if (lineIndex >= lines.Count)
            {
                for (int i = lines.Count; i < lineIndex + 1; i++)
                {
                    lines.Add(new StringBuilder());
                }
            }
        }

        public NSize DrawString(string text, NFont font, string color, float x, float y, float maxWidth, HorizontalTextAlignment horizontalTextAligment, VerticalTextAlignment verticalTextAligment)
        {
            throw new NotImplementedException();
        }

        public void Clip(NRectangle rectangle)
        {
        }

        public void DrawImage(byte[] image, NRectangle rectangle, ImageScaling imageScaling, VerticalTextAlignment verticalaligment, HorizontalTextAlignment horizontalAligment, float opacity)
        {
        }

        public void DrawLine(float x1, float y1, float x2, float y2, string color, float thikness)
        {
        }

        public void DrawRectangle(NRectangle rectangle, string borderColor, float borderThikness, string fillColor = null, bool useScale = false)
        {
        }

        public void ResetClip()
        {
        }

        public void Translate(float dx, float dy)
        {
        }

        public void Flush()
        {
        }

        public void ResetTranslation()
        {
        }

        public override string ToString()
        {
            // Rows are joined with CRLF, each StringBuilder turned to text as it is joined;
            // trailing padding spaces are kept.
            return String.Join("\r\n", this.lines);
        }

        public void DrawBarcode(NRectangle rectangle, BarcodeType barcodeType, VerticalTextAlignment verticalaligment, HorizontalTextAlignment horizontalAligment, string barcodeText)
        {

        }

        public NSize DrawQRcode(NRectangle rectangle, VerticalTextAlignment verticalaligment, HorizontalTextAlignment horizontalAligment, float qrSize, string barcodeText)
        {
            // Reserves a qrSize square in the layout without writing anything to the grid.
            return new NSize(qrSize, qrSize);
        }

        /// <summary>
        /// Initialized here so DrawString works before any call to Clear; Clear replaces it.
        /// </summary>
        private List<StringBuilder> lines = new List<StringBuilder>();
    }
}

/*
 * Renders an XML layout template to an SKBitmap with SkiaSharp. BitmapGenerator parses the
 * template and hands it to an XamlProcessor together with an SKNGraphics wrapping a canvas. When
 * no page height is given, it first runs a pre-render pass on a one-pixel-tall bitmap to measure
 * the content height, and only then allocates the real bitmap. SKNGraphics is the IGraphics the
 * processor draws through: it maps text, rectangles, lines, images, barcodes and QR codes onto the
 * canvas, scales font sizes, stroke widths and QR sizes by its ScaleFactor, and while PreRendering
 * is set it measures text without drawing. Wrapping is done by SplitLines, which breaks each
 * source line into width-limited pieces by binary search over prefix widths.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;



namespace PrisaRix.Templates
{
    /// <summary>
    /// Holds the page size, optional background colour, scale factor and screen size for one
    /// rendering setup; each Generate call builds its own processor, so calls do not share layout
    /// state.
    /// </summary>
    public class BitmapGenerator
    {
        public string LastError { get; set; }

        /// <summary>
        /// Width becomes the bitmap width in pixels, truncated to int; a Height of zero or less
        /// makes Generate measure the content to find the height.
        /// </summary>
        private readonly NSize pageSize;

        private readonly string backgroundColor;

        /// <summary>
        /// Passed to both the XamlProcessor and every SKNGraphics that Generate creates, so it must
        /// be set before Generate is called.
        /// </summary>
        public float ScaleFactor { get; set; } = 2f;

        /// <summary>
        /// The layout area is the bitmap rectangle shrunk by this margin, which keeps 3 pixels free
        /// on the right; the measuring and drawing passes use the same margin, so both see the same
        /// width.
        /// </summary>
        private readonly Thickness PageMargin = new Thickness { Left = 0, Right = 3, Top = 0, Bottom = 0 };


        /// <summary>
        /// No ScreenSizes is stored here, so Generate derives one from the page width.
        /// </summary>
        public BitmapGenerator(NSize pageSize, string backgroundColor = null)
        {
            this.pageSize = pageSize;
            this.backgroundColor = backgroundColor;
        }

        /// <summary>
        /// When set, overrides the screen size that would otherwise be derived from the width.
        /// </summary>
        private readonly ScreenSizes? size;


        /// <summary>
        /// Height is fixed at zero, so the bitmap height always comes from measuring; the
        /// background colour stays null.
        /// </summary>
        public BitmapGenerator(float width, ScreenSizes size)
        {
            pageSize = new NSize(width, 0);
            this.size = size;
        }

        /// <summary>
        /// The screen size follows the width, as AttributeHelper.GetScreenSizeByWidth gives it.
        /// </summary>
        public BitmapGenerator(int width) : this(new NSize(width, 0))
        {
        }

        /// <summary>
        /// Renders the template on one bitmap as wide as the page (the paper width in dots) and as tall as the
        /// content, or the page height when that is above zero, on the background colour (null: transparent).
        /// Layout errors are reported in LastError as XamlProcessor reports them; parse and drawing errors also
        /// go to LastError and are thrown.
        /// </summary>
        public SKBitmap Generate(string xamlTemplate, Dictionary<string, object> bindings)
        {
            LastError = null;
            try
            {
                XElement root = XElement.Parse(xamlTemplate);
                XamlProcessor processor = new XamlProcessor
                {
                    ScreenSize = size ?? AttributeHelper.GetScreenSizeByWidth(pageSize.Width),
                    ScaleFactor = ScaleFactor
                };
                processor.SetBindings(bindings);
                int width = (int)pageSize.Width;
                float height = pageSize.Height;
                // PreRender starts true for the measuring pass and is switched off before the
                // drawing pass.
                var processorParams = new XamlProcessorParams { PreRender = true };

                // Example: width 384 and content measured at 600 gives height 650 after the
                // descender room added below, so the final bitmap is 384 by 650 pixels.
                if (height <= 0)
                {
                    // A one-pixel-tall bitmap is enough because this pass only measures; the
                    // region gets an unbounded height (float.MaxValue), so nothing is cut off and
                    // the returned Height is the content height.
                    using (var measureBitmap = new SKBitmap(width, 1, false))
                    using (var measureCanvas = new SKCanvas(measureBitmap))
                    using (var graphics = new SKNGraphics(measureCanvas) { ScaleFactor = ScaleFactor })
                    {
                        height = processor.ProcessXml(root, graphics, new NRectangle(0, 0, width, float.MaxValue).Srink(PageMargin), processorParams).Height;
                    }
                    // As PDFGenerator measures a page: room below the last baseline for descenders.
                    if (height > 0)
                        height += 50;
                    // Tells the drawing pass that the measuring pass has already laid out the XML;
                    // with a fixed page height this flag stays false.
                    processorParams.IsPrerenderedXML = true;
                }
                processorParams.PreRender = false;

                // Height is rounded up, e.g. 650.2 becomes 651 rows. The bitmap is not disposed
                // here; on success the caller owns it.
                var bitmap = new SKBitmap(width, (int)Math.Ceiling(height), false);
                using (var canvas = new SKCanvas(bitmap))
                using (var graphics = new SKNGraphics(canvas) { ScaleFactor = ScaleFactor, ClearColor = backgroundColor })
                {
                    // Drawing pass: the region now has the measured or fixed height, and
                    // ClearColor on the graphics carries the background colour.
                    processor.ProcessXml(root, graphics, new NRectangle(0, 0, width, height).Srink(PageMargin), processorParams);
                    graphics.Flush();
                }
                // Errors the processor records without throwing end up here, replacing the null
                // set at the start.
                LastError = processor.LastError;
                return bitmap;
            }
            catch (Exception ex)
            {
                // The message is kept for callers that read LastError, and the exception still
                // propagates.
                LastError = ex.Message;
                throw;
            }
        }
    }

    /// <summary>
    /// Implements IGraphics over one SKCanvas owned by the caller. Coordinates pass through
    /// unchanged; only sizes (fonts, stroke widths, QR size and, on request, rectangle heights) are
    /// multiplied by ScaleFactor.
    /// </summary>
    public class SKNGraphics : IGraphics, IDisposable
    {



        /// <summary>
        /// While true, drawing calls leave the canvas untouched, yet DrawString still splits and
        /// measures text and DrawQRcode still returns its size, so a layout pass can run on a
        /// throwaway canvas. Translate and ResetTranslation still act.
        /// </summary>
        public bool PreRendering { get; set; } = false;


        public string ClearColor { get; set; }

        public bool UseAntialising { get; set; } = true;

        public float ScaleFactor { get; set; } = 1;

        SKCanvas canvas;


        public SKNGraphics(SKCanvas canvas)
        {
            this.canvas = canvas;
        }

        /// <summary>
        /// One wrapped text line with its measured width in pixels at the paint's size; Width
        /// drives horizontal alignment and the returned size.
        /// </summary>
        public class Line
        {
            public float Width { get; set; }
            public string Value { get; set; } = "";
        }

        /// <summary>
        /// Static, so one loaded font serves every instance; until LoadFontAwesome is called, the
        /// names FA and FontAwesome are looked up as ordinary family names.
        /// </summary>
        private static SKTypeface fontAwesomeTypeFace = null;

        public static void LoadFontAwesome(Stream fontAwesomeFileStream)
        {
            fontAwesomeTypeFace = SKTypeface.FromStream(fontAwesomeFileStream);
        }

        public void Clear()
        {

            // A null ClearColor clears to transparent; otherwise the string goes through
            // SKColor.Parse, which takes hex forms such as #RRGGBB and throws on text it cannot
            // parse.
            if (ClearColor == null)
            {
                canvas.Clear();
            }
            else
            {
                canvas.Clear(SKColor.Parse(ClearColor));
            }
        }

        public void Clip(NRectangle rectangle)
        {
            // Skipped in pre-rendering just as ResetClip is, so Save and Restore stay paired in
            // both modes.
            if (PreRendering)
            {
                return;
            }

            // The canvas state is saved before clipping and ResetClip restores it, so each Clip
            // needs exactly one ResetClip. Nested clips intersect, and the restore also drops any
            // transform made after the Clip.
            canvas.Save();
            canvas.ClipRect(new SKRect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom), SKClipOperation.Intersect, false);
        }

        public void ResetClip()
        {
            if (PreRendering)
            {
                return;
            }

            canvas.Restore();
        }

        public void Dispose()
        {
            // Only drops the reference; whoever created the canvas still owns and disposes it. Any
            // drawing call after Dispose fails on the null canvas.
            this.canvas = null;
        }

        public void Translate(float dx, float dy)
        {
            canvas.Translate(dx, dy);
        }

        public void ResetTranslation()
        {
            // ResetMatrix sets the whole canvas matrix back to identity, so every earlier
            // transform is dropped, not only those from Translate.
            canvas.ResetMatrix();
        }


        public void DrawImage(byte[] image, NRectangle rectangle, ImageScaling imageScaling, VerticalTextAlignment verticalaligment, HorizontalTextAlignment horizontalAligment, float opacity)
        {
            if (PreRendering) return;

            SKImage img = SKImage.FromEncodedData(image);

            // ToFit draws the image at its own pixel size, without scaling, placed by the
            // alignments and clipped to the original rectangle.
            if (imageScaling == ImageScaling.ToFit)
            {
                SKRect clippingRect = new SKRect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);

                // First we prealign the Rectangle with the already clipped values if needed
                // Horizontal Alignment
                if (horizontalAligment == HorizontalTextAlignment.Center)
                {
                    // Centres the image: for Left 10, Width 100 and an image 40 wide, newLeft = 10
                    // + 50 - 20 = 40. img.Width / 2 is integer division. Drawing reads only Left
                    // and Top of the adjusted rectangle.
                    float newLeft = rectangle.Left + rectangle.Width / 2 - img.Width / 2;
                    float widthAdjustment = rectangle.Left - newLeft;
                    rectangle.Left = newLeft;
                    rectangle.Width -= widthAdjustment;
                }
                else if (horizontalAligment == HorizontalTextAlignment.RightBottom)
                {
                    // Puts the image's right edge on the rectangle's right edge; a wider image
                    // starts left of the rectangle and the clip cuts off its left part.
                    float newLeft = rectangle.Right - img.Width;
                    float widthAdjustment = rectangle.Left - newLeft;
                    rectangle.Left = newLeft;
                    rectangle.Width -= widthAdjustment;
                }

                // Vertical Alignment
                if (verticalaligment == VerticalTextAlignment.Center)
                {
                    float newTop = rectangle.Top + rectangle.Height / 2 - img.Height / 2;
                    float heightAdjustment = newTop - rectangle.Top;
                    rectangle.Top = newTop;
                    rectangle.Height -= heightAdjustment;
                }
                else if (verticalaligment == VerticalTextAlignment.RightBottom)
                {
                    // The image's bottom meets the rectangle's bottom; any other vertical value
                    // leaves Top unchanged, which means top-aligned.
                    float newTop = rectangle.Bottom - img.Height;
                    float heightAdjustment = rectangle.Top - newTop;
                    rectangle.Top = newTop;
                    rectangle.Height -= heightAdjustment;

                }

                // Save and Restore bracket the clip so it does not outlive this image.
                canvas.Save();
                canvas.ClipRect(clippingRect, SKClipOperation.Intersect, false);


                if (opacity < 1)
                {
                    using (var paint = new SKPaint())
                    {
                        // Opacity 0.5 gives 255 * 0.5 = 127.5, truncated to alpha 127, which Skia
                        // applies to the whole image.
                        paint.Color = paint.Color.WithAlpha((byte)(255 * opacity));
                        canvas.DrawImage(img, rectangle.Left, rectangle.Top, paint);
                    }
                }
                else
                {
                    canvas.DrawImage(img, rectangle.Left, rectangle.Top);
                }
                canvas.Restore();
            }
            else if (imageScaling == ImageScaling.Fill)
            {
                // Fill stretches the image to the rectangle, ignoring its aspect ratio and the
                // alignments.
                canvas.DrawImage(img, new SKRect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom));
            }
            else if (imageScaling == ImageScaling.ToScale)
            {
                // Calculate the scale factor
                float scale = Math.Min(rectangle.Width / img.Width, rectangle.Height / img.Height);
                // ToScale keeps the aspect ratio and centres the image whatever the alignments: a
                // 200 by 100 rectangle and a 400 by 100 image give scale min(0.5, 1) = 0.5, a 200
                // by 50 result and offsetY = Top + 25. Other ImageScaling values draw nothing.
                float offsetX = rectangle.Left + (rectangle.Width - (scale * img.Width)) / 2;
                float offsetY = rectangle.Top + (rectangle.Height - (scale * img.Height)) / 2;

                var scaledRect = new SKRect(offsetX, offsetY, offsetX + (scale * img.Width), offsetY + (scale * img.Height));

                canvas.DrawImage(img, scaledRect);
            }
        }



        public void DrawLine(float x1, float y1, float x2, float y2, string color, float thikness)
        {
            if (this.PreRendering) return;
            // Only the stroke width is scaled; the end points are used as given. SKColor.Parse
            // throws on a colour it cannot parse.
            var paint = new SKPaint() { Color = SKColor.Parse(color), StrokeWidth = thikness * ScaleFactor };
            canvas.DrawLine(new SKPoint(x1, y1), new SKPoint(x2, y2), paint);
        }



        public void DrawRectangle(NRectangle rectangle, string borderColor, float borderThikness, string fillColor = null, bool useScale = false)
        {
            if (this.PreRendering) return;

            if (useScale)
            {
                // Only Height is scaled; Left, Top and Width stay as given.
                rectangle.Height *= this.ScaleFactor;
            }

            using (var paint = new SKPaint())
            {
                // The border is drawn only for a positive thickness, as a stroke centred on the
                // rectangle's edges.
                if (borderThikness > 0)
                {
                    paint.Color = SKColor.Parse(borderColor);
                    paint.IsStroke = true;
                    paint.StrokeWidth = borderThikness * ScaleFactor;

                    canvas.DrawRect(new SKRect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom), paint);
                }


                if (fillColor?.Length > 0)
                {

                    // The fill is painted after the border with the same paint, so it covers the
                    // inner half of the stroke; a null or empty fillColor leaves the inside
                    // untouched.
                    paint.Color = SKColor.Parse(fillColor);
                    paint.IsStroke = false;
                    paint.Style = SKPaintStyle.Fill;
                    canvas.DrawRect(new SKRect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom), paint);

                }


            }

        }


        public NSize DrawString(string text, NFont font, string color,
          NRectangle rectangle, HorizontalTextAlignment horizontalTextAligment, VerticalTextAlignment verticalTextAligment, WrapMode wrapMode)
        {

            SKTypeface typeface;
            // The names FA or FontAwesome take the loaded Font Awesome typeface, any other
            // non-empty name goes to SKTypeface.FromFamilyName, and a null or empty name uses the
            // default typeface.
            if (fontAwesomeTypeFace != null)
            {
                if (font.FontName == "FA" || font.FontName == "FontAwesome")
                    typeface = fontAwesomeTypeFace ?? SKTypeface.Default;
                else
                    if (font.FontName?.Length > 0)
                    typeface = SKTypeface.FromFamilyName(font.FontName);
                else
                    typeface = SKTypeface.Default;
            }
            else if (font.FontName?.Length > 0)
            {
                typeface = SKTypeface.FromFamilyName(font.FontName);
            }
            else
                typeface = SKTypeface.Default;

            // The font size is scaled: Size 12 with ScaleFactor 2 draws at 24 pixels, which
            // DrawText also uses as the line height.
            using (var paint = new SKPaint(new SKFont(typeface, font.Size * ScaleFactor, 1.0f, 0.0f)))
            {
                paint.IsAntialias = UseAntialising;
                paint.Color = SKColor.Parse(color);
                paint.FakeBoldText = font.Bold;



                return DrawText(this.canvas, text, new SKRect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom), paint, horizontalTextAligment, verticalTextAligment, wrapMode, font.Underline);
            }
        }

        public NSize DrawString(string text, NFont font, string color, float x, float y, float maxWidth, HorizontalTextAlignment horizontalTextAlignment, VerticalTextAlignment verticalTextAlignment)
        {


            using (var paint = new SKPaint(new SKFont(SKTypeface.Default, font.Size * ScaleFactor, 1.0f, 0.0f)))
            {
                paint.Color = SKColor.Parse(color);
                paint.FakeBoldText = font.Bold;
                // This overload always uses the default typeface and leaves antialiasing at the
                // paint default. TextAlign makes x an anchor: the left end, the middle or the
                // right end of every line; any other alignment keeps Skia's left alignment.
                if (horizontalTextAlignment == HorizontalTextAlignment.Center)
                {
                    paint.TextAlign = SKTextAlign.Center;
                }
                else if (horizontalTextAlignment == HorizontalTextAlignment.Left)
                {
                    paint.TextAlign = SKTextAlign.Left;

                }
                else if (horizontalTextAlignment == HorizontalTextAlignment.RightBottom)
                {
                    paint.TextAlign = SKTextAlign.Right;
                }



                // Line height is the text size itself, with no extra leading.
                float lineHight = paint.TextSize;

                // A maxWidth of zero or less yields no lines, so nothing is drawn and an empty
                // size comes back.
                var lines = SplitLines(text, paint, maxWidth);
                if (!lines.Any()) return new NSize();

                float height = lines.Count() * lineHight;


                foreach (var line in lines)
                {
                    // y is advanced before drawing, so the first baseline sits one line height
                    // below the given y: y 10 with size 24 gives baselines 34, 58 and so on.
                    y += lineHight;



                    if (!PreRendering)
                    {
                        canvas.DrawText(line.Value, x, y, paint);
                        if (font.Underline)
                        {
                            // The underline starts where the aligned line starts: half its width
                            // left of x when centred, its whole width when right-aligned.
                            float left = paint.TextAlign == SKTextAlign.Center ? x - line.Width / 2 : paint.TextAlign == SKTextAlign.Right ? x - line.Width : x;
                            // The underline runs along the baseline itself, drawn with the text
                            // paint.
                            canvas.DrawLine(left, y, left + line.Width, y, paint);
                        }
                    }
                }


                // Width is the widest line and height is the line count times the line height;
                // both come back in pre-rendering too.
                return new NSize(lines.Max(m => m.Width), height);
            }

        }

        /// <summary>
        /// Lays lines out inside area: wrapped lines come from SplitLines, otherwise a single line
        /// is cut to what fits.
        /// </summary>
        private NSize DrawText(SKCanvas canvas, string text, SKRect area, SKPaint paint, HorizontalTextAlignment horizontalTextAligment, VerticalTextAlignment verticalTextAligment, WrapMode wrapMode, bool underline)
        {
            float lineHight = paint.TextSize;
            Line[] lines;
            if (wrapMode == WrapMode.Wrap)
            {
                lines = SplitLines(text, paint, area.Width);
            }
            else
            {
                // Without wrapping, BreakText gives how many characters fit in area.Width and the
                // rest is dropped; the text is not split at newlines, and one line is always
                // produced, so empty text still counts one line height.
                var textToDraw = text.AsSpan();
                int length = (int)paint.BreakText(textToDraw, area.Width, out var measuredWidth);
                lines = new Line[] { new Line { Value = textToDraw.Slice(0, length).ToString(), Width = measuredWidth } };
            }

            // Can only be empty in wrap mode, e.g. for empty text, zero width or a failed split.
            if (!lines.Any()) return new NSize();


            var height = lines.Count() * lineHight;

            float y = 0;
            // For area Top 100, Bottom 200 and two 20-pixel lines, height is 40 and centring
            // starts at 130, giving baselines 150 and 170. VerticalTextAlignment.Left means top;
            // any other value starts at 0 in canvas coordinates, not at area.Top.
            if (verticalTextAligment == VerticalTextAlignment.Center)
            {
                y = area.MidY - height / 2;
            }
            else if (verticalTextAligment == VerticalTextAlignment.Left)
            {
                y = area.Top;
            }
            else if (verticalTextAligment == VerticalTextAlignment.RightBottom)
            {
                y = area.Bottom - height;
            }
            foreach (var line in lines)
            {

                y += lineHight;
                // Each line is aligned by its own measured width; alignments other than the three
                // below put it at x 0 of the canvas.
                float x = 0;
                if (horizontalTextAligment == HorizontalTextAlignment.Center)
                {
                    x = area.MidX - line.Width / 2;
                }
                else if (horizontalTextAligment == HorizontalTextAlignment.Left)
                {
                    x = area.Left;
                }
                else if (horizontalTextAligment == HorizontalTextAlignment.RightBottom)
                {
                    x = area.Right - line.Width;
                }

                if (!PreRendering)
                {
                    canvas.DrawText(line.Value, x, y, paint);
                    // The underline sits 2 pixels below the baseline, unscaled.
                    if (underline)
                        canvas.DrawLine(x, y + 2, x + line.Width, y + 2, paint);
                }
            }

            return new NSize(lines.Max(m => m.Width), height);


        }


        /// <summary>
        /// Breaks text into pieces no wider than maxWidth, by character count rather than at word
        /// boundaries. Each '\n' starts a new piece and a '\r' before it stays in the text; empty
        /// source lines produce no piece, so blank lines vanish.
        /// </summary>
        private Line[] SplitLines(string text, SKPaint paint, float maxWidth)
        {
            try
            {
                if (maxWidth <= 0) return new Line[] { };
                var splittLines = text.Split('\n');

                var result = new List<Line>();

                foreach (var realLine in splittLines)
                {
                    var chars = realLine.AsSpan();
                    int currentPos = 0;

                    while (currentPos < chars.Length)
                    {
                        // Binary search for the longest prefix of the remaining text that fits in
                        // maxWidth, relying on width growing with length. With 10-pixel
                        // characters, 6 left and maxWidth 35: mid 3 (30) sets left 4, mid 5 (50)
                        // sets right 4, mid 4 (40) sets right 3, and three characters are taken.
                        int left = 1;
                        int right = chars.Length - currentPos;
                        float lineSize = 0;

                        while (left <= right)
                        {
                            int mid = (left + right) / 2;
                            var line = chars.Slice(currentPos, mid);
                            lineSize = paint.MeasureText(line);

                            if (lineSize < maxWidth)
                            {
                                left = mid + 1;
                            }
                            else if (lineSize > maxWidth)
                            {
                                right = mid - 1;
                            }
                            else
                            {
                                // On an exact width match, the search stops with right equal to the
                                // fitting count.
                                right = mid;
                                break;
                            }
                        }

                        // right is 0 only when even one character is wider than maxWidth; taking
                        // left (1) then forces a single character, so the outer loop always
                        // advances.
                        int lineLength = right > 0 ? right : left;

                        result.Add(new Line
                        {
                            Value = realLine.Substring(currentPos, lineLength),
                            Width = paint.MeasureText(chars.Slice(currentPos, lineLength))
                        });

                        currentPos += lineLength;
                    }
                }

                return result.ToArray();
            }
            catch (Exception)
            {
                // Any exception, null text included, yields no lines, which callers turn into an
                // empty size and no drawing.
                return Array.Empty<Line>();
            }
        }

        public void Flush()
        {
            canvas.Flush();
        }

        public void DrawBarcode(NRectangle rectangle, BarcodeType barcodeType, VerticalTextAlignment verticalAligment, HorizontalTextAlignment horizontalAligment, string barcodeText)
        {
            if (PreRendering)
                return;

            string encodedBarcode;
            // Each encoder turns the text into a pattern in which '1' marks a dark module and any
            // other character a gap; unlisted types throw NotSupportedException.
            if (barcodeType == BarcodeType.EAN13)
            {
                encodedBarcode = BarcodeEncoders.EAN13BarcodeGenerator.EncodeToEAN13Pattern(barcodeText);
            }
            else if (barcodeType == BarcodeType.Code39)
            {
                encodedBarcode = BarcodeEncoders.Code39BarcodeEncoder.EncodeToCode39Pattern(barcodeText);
            }
            else if (barcodeType == BarcodeType.Code128)
            {
                encodedBarcode = BarcodeEncoders.Code128BarcodeEncoder.EncodeToCode128Pattern(barcodeText);
            }
            else
            {
                throw new NotSupportedException("Barcode type not supported.");
            }


            using (var barcodePaint = new SKPaint() { Color = SKColors.Black })
            {
                // Modules start 2 pixels wide and shrink in 0.1 steps until the code fits the
                // width or reaches about 0.5: 150 modules in a 250-wide rectangle go 300, 285,
                // 270, 255, then stop at 240 with 1.6. A code that still does not fit at the floor
                // is drawn wider. ScaleFactor is not applied.
                float barWidth = 2f;
                float barcodeWidth = encodedBarcode.Length * barWidth;

                while (barcodeWidth > rectangle.Width && barWidth > 0.5f)
                {
                    barWidth -= 0.1f;
                    barcodeWidth = encodedBarcode.Length * barWidth;
                }
                // x is a canvas coordinate: Start leaves 5 pixels inside the rectangle, Center
                // centres, RightBottom aligns the right edge but never starts left of 0, and any
                // other value starts at 5 on the canvas. Bars fill the rectangle's full height.
                float x = 5;

                if (horizontalAligment == HorizontalTextAlignment.Start)
                {
                    x = rectangle.Left + 5;
                }
                else if (horizontalAligment == HorizontalTextAlignment.Center)
                {
                    x = rectangle.Left + rectangle.Width / 2 - barcodeWidth / 2;
                }
                else if (horizontalAligment == HorizontalTextAlignment.RightBottom)
                {
                    x = rectangle.Right - barcodeWidth;
                    if (x < 0)
                    {
                        x = 0;
                    }

                }

                foreach (var bar in encodedBarcode)
                {
                    if (bar == '1')
                    {
                        canvas.DrawRect(x, rectangle.Top, barWidth, rectangle.Height, barcodePaint);
                    }
                    x += barWidth;
                }
            }

        }

        public NSize DrawQRcode(NRectangle rectangle, VerticalTextAlignment verticalAligment, HorizontalTextAlignment horizontalAligment, float qrSize, string barcodeText)
        {
            // qrSize is scaled first, so placement and the returned size are both in canvas
            // pixels; the top is always rectangle.Top, and alignments other than the three below
            // start at x 0.
            qrSize *= ScaleFactor;
            float newLeft = 0;
            if (horizontalAligment == HorizontalTextAlignment.Center)
            {
                newLeft = rectangle.Left + rectangle.Width / 2 - qrSize / 2;
            }
            else if (horizontalAligment == HorizontalTextAlignment.Start)
            {
                newLeft = rectangle.Left;
            }
            else if (horizontalAligment == HorizontalTextAlignment.RightBottom)
            {
                newLeft = rectangle.Right - qrSize;
            }

            // Pre-rendering returns the same size without building the code. The width is newLeft
            // + qrSize, the right edge's x: centred in Left 0, Width 200 with qrSize 100 it is 50
            // + 100 = 150.
            if (PreRendering)
            {
                return new NSize(newLeft + qrSize, qrSize);
            }
            using (var qrGenerator = new SkiaSharp.QrCode.QRCodeGenerator())
            {
                using (var qrCode = qrGenerator.CreateQrCode(barcodeText, SkiaSharp.QrCode.ECCLevel.Q))
                {
                    using (var qrCodeRenderer = new SkiaSharp.QrCode.QRCodeRenderer())
                    {
                        // ECC level Q; dark modules are drawn black on a transparent background,
                        // filling the qrSize square.
                        qrCodeRenderer.Render(this.canvas, new SKRect(newLeft, rectangle.Top, newLeft + qrSize, rectangle.Top + qrSize), qrCode, SKColors.Black, SKColors.Transparent);

                        return new NSize(newLeft + qrSize, qrSize);
                    }
                }
            }
        }
    }
}

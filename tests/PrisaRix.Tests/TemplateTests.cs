/*
 * Renders the receipt.xml template with one fixed set of bindings into plain text, a bitmap, a PDF
 * and an ESC/POS raster, and checks the output of each. Further tests drive SKNGraphics and
 * BitmapGenerator directly to check wrapping, empty text, underline position, image placement and
 * barcode centring by measuring drawn pixels. Bitmaps are read by alpha: any pixel with alpha
 * above zero counts as drawn, and Decode turns that into black on white for ZXing.
 */
using PrisaRix.Hardware.Printer;
using PrisaRix.Templates;
using SkiaSharp;
using System.Globalization;
using UglyToad.PdfPig;

namespace PrisaRix.Tests;

public class TemplateTests
{
    /// <summary>
    /// Read once when the class loads, from the test run's working directory.
    /// </summary>
    static readonly string Receipt = File.ReadAllText("receipt.xml");

    // The bindings as the app hands them over: strings, decimals and Items as a list of dictionaries.
    static Dictionary<string, object> Bindings() => new()
    {
        ["StoreName"] = "Cafe Lanva", ["Address"] = "12 Harbour Street", ["ReceiptNo"] = "A-10042", ["Table"] = "7",
        ["Items"] = new List<Dictionary<string, object>>
        {
            new() { ["Name"] = "Espresso", ["Qty"] = 2m, ["Total"] = 5.00m },
            new() { ["Name"] = "Club sandwich", ["Qty"] = 1m, ["Total"] = 8.50m },
        },
        ["Total"] = 13.50m, ["Discount"] = 1.50m, ["Payment"] = "cash", ["Url"] = "https://example.com/r/A-10042",
    };

    [Fact]
    public void RendersToText()
    {
        var text = new TextGraphics();
        var processor = new XamlProcessor();
        processor.SetBindings(Bindings());
        // The rectangle is 300 wide with a height of 0, and the out value is ignored.
        processor.ProcessXml(Receipt, text, new NRectangle(0, 0, 300, 0), out _);
        var result = text.ToString();
        Assert.Contains("Cafe Lanva", result);
        Assert.Contains("Club sandwich", result);
        // Discount is 1.50m, so the text must show two decimals.
        Assert.Contains("Discount 1.50", result);
        // Payment is "cash", so the card line of the template must not appear.
        Assert.DoesNotContain("Paid by card", result);
    }

    [Fact]
    public void RenderingKeepsTheCallersCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // el-GR writes decimals with a comma, which makes any culture left switched by rendering
        // easy to spot.
        CultureInfo.CurrentCulture = new CultureInfo("el-GR");
        try
        {
            var processor = new XamlProcessor();
            processor.SetBindings(Bindings());
            processor.ProcessXml(Receipt, new TextGraphics(), new NRectangle(0, 0, 300, 0), out _);
            Assert.Equal("el-GR", CultureInfo.CurrentCulture.Name);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void CopiesABraceWithoutClosingBraceAsText()
    {
        var text = new TextGraphics();
        var processor = new XamlProcessor();
        processor.SetBindings(Bindings());
        // {Table} becomes 7, while the last { has no closing brace and must come through as
        // written.
        processor.ProcessXml("<Stack><Label Text=\"Table {Table} :-{\" /></Stack>", text, new NRectangle(0, 0, 300, 0), out _);
        Assert.Contains("Table 7 :-{", text.ToString());
    }

    [Fact]
    public void RendersToBitmapWithReadableBarcodeAndQrCode()
    {
        using var bitmap = new BitmapGenerator(384, ScreenSizes.Size384x688).Generate(Receipt, Bindings());
        Assert.Equal(384, bitmap.Width);
        Assert.Equal(0, bitmap.GetPixel(0, 0).Alpha); // transparent background
        // Both the Code128 receipt number and the QR URL must be readable from the rendered
        // bitmap.
        var codes = Decode(bitmap).Select(r => r.Text).ToList();
        Assert.Contains("A-10042", codes);
        Assert.Contains("https://example.com/r/A-10042", codes);
    }

    [Fact]
    public void RendersToPdf()
    {
        using var pdf = new MemoryStream();
        new PDFGenerator().Generate(Receipt, Bindings(), null, pdf);
        using var document = PdfDocument.Open(pdf.ToArray());
        // Words are joined with spaces, so a phrase split over two PDF words like "Discount 1.50"
        // still matches.
        var text = string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        Assert.Contains("Espresso", text);
        Assert.Contains("Discount 1.50", text);
        Assert.DoesNotContain("card", text);
    }

    [Fact]
    public void RasterOfARenderedBitmapDecodesToTheSameBlackPixels()
    {
        using var bitmap = new BitmapGenerator(576, ScreenSizes._80mm).Generate(Receipt, Bindings());
        using var raster = new MemoryStream();
        var generator = new ESCPOSImageGenerator(bitmap.Width, bitmap.Height, ESCPOSImageGenerator.ColorType.CT_BLACK_WHITE);
        generator.Begin(raster);
        generator.Process(bitmap.GetPixelSpan(), raster);

        var bytes = raster.ToArray();
        // GS v 0 with mode 0 is the ESC/POS raster bit image command.
        Assert.Equal(new byte[] { 0x1d, 0x76, 0x30, 0 }, bytes[..4]);
        // xL xH and yL yH are little-endian: bytes per row, then number of rows.
        int rowBytes = bytes[4] | bytes[5] << 8, rows = bytes[6] | bytes[7] << 8;
        // 576 dots wide gives 72 bytes per row, one bit per dot.
        Assert.Equal((576 / 8, bitmap.Height), (rowBytes, rows));
        int black = 0;
        for (int y = 0; y < rows; y++)
            for (int x = 0; x < bitmap.Width; x++)
            {
                // The most significant bit is the leftmost dot: x = 9 reads byte 1 with mask 0x40.
                bool dot = (bytes[8 + y * rowBytes + x / 8] & (0x80 >> (x % 8))) != 0;
                // Every drawn pixel must map to a dot, and every undrawn one to no dot.
                Assert.Equal(bitmap.GetPixel(x, y).Alpha > 0, dot);
                black += dot ? 1 : 0;
            }
        // At least 1000 dots and at most half the image, so neither an empty nor a flooded raster
        // passes.
        Assert.InRange(black, 1000, bitmap.Width * rows / 2);
    }

    [Fact]
    public void WrapsAtAWidthThatALineMeasuresExactly()
    {
        const string line = "Espresso and cake ";
        // Size 20 equals the font size 10 below times ScaleFactor 2; the trailing space is part of
        // the measured width.
        var width = new SKPaint(new SKFont(SKTypeface.Default, 20, 1, 0)).MeasureText(line);
        using var canvas = new SKCanvas(new SKBitmap(400, 100));
        // The box is exactly one line wide and the text is that line twice, so it must wrap into
        // two lines.
        var size = new SKNGraphics(canvas) { ScaleFactor = 2, PreRendering = true }.DrawString(line + line, new NFont { Size = 10 }, "#000000",
            new NRectangle(0, 0, width, 0), HorizontalTextAlignment.Left, VerticalTextAlignment.Top, WrapMode.Wrap);
        // The width stays the measured width, and the height must come to 40 for the two lines.
        Assert.Equal(new NSize(width, 40), size);
    }

    [Fact]
    public void DrawingEmptyTextAtAPointGivesAnEmptySize()
    {
        using var canvas = new SKCanvas(new SKBitmap(100, 100));
        var graphics = new SKNGraphics(canvas);
        Assert.Equal(new NSize(), graphics.DrawString("", new NFont { Size = 10 }, "#000000", 0, 0, 50, HorizontalTextAlignment.Left, VerticalTextAlignment.Top));
        // Empty text, and a zero width with real text, must both give an empty size.
        Assert.Equal(new NSize(), graphics.DrawString("7", new NFont { Size = 10 }, "#000000", 0, 0, 0, HorizontalTextAlignment.Left, VerticalTextAlignment.Top));
    }

    [Theory]
    [InlineData(HorizontalTextAlignment.Center), InlineData(HorizontalTextAlignment.RightBottom)]
    public void UnderlinesTextAlignedAtAPointUnderTheText(HorizontalTextAlignment alignment)
    {
        using var bitmap = new SKBitmap(200, 30);
        using var canvas = new SKCanvas(bitmap);
        // The point is x = 100 with a width of 100; Center puts the text around 100 and
        // RightBottom ends it at 100.
        var size = new SKNGraphics(canvas).DrawString("Total", new NFont { Size = 10, Underline = true }, "#000000", 100, 0, 100, alignment, VerticalTextAlignment.Top);
        // Expected right edge of the drawing: for Center, 100 plus half the returned width.
        var right = alignment == HorizontalTextAlignment.Center ? 100 + size.Width / 2 : 100;
        // Columns holding at least one drawn pixel; the first and last give the drawn extent,
        // underline included.
        var drawn = Enumerable.Range(0, bitmap.Width).Where(x => Enumerable.Range(0, bitmap.Height).Any(y => bitmap.GetPixel(x, y).Alpha > 0)).ToList();
        Assert.InRange(drawn[^1], right - 2, right + 1);
        // The underline must span about the returned text width, within a few pixels.
        Assert.InRange(drawn[^1] - drawn[0], size.Width - 3, size.Width + 2);
    }

    [Theory]
    [InlineData("Scale=\"None\""), InlineData("Scale=\"Resize\""), InlineData("Scale=\"Fixed\"")]
    [InlineData("HAlign=\"Center\" VAlign=\"Center\""), InlineData("HAlign=\"Right\" VAlign=\"Bottom\"")]
    public void DrawsAnImageBelowALabelInItsOwnPlace(string attributes)
    {
        using var red = new SKBitmap(20, 20);
        red.Erase(SKColors.Red);
        // A 20x20 red PNG, base64-encoded for Image.Data.
        var png = Convert.ToBase64String(red.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        using var bitmap = new BitmapGenerator(384, ScreenSizes.Size384x688).Generate(
            $"<Stack><Label Text=\"Logo\" FontSize=\"30\" /><Image Margin=\"5,0,0,0\" Width=\"20\" Height=\"20\" {attributes}><Image.Data>{png}</Image.Data></Image></Stack>", new());
        var pixels = Enumerable.Range(0, bitmap.Width * bitmap.Height).Where(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width) == SKColors.Red).ToList();
        // 400 red pixels is exactly 20 by 20, so the image is drawn whole and nothing else is red.
        Assert.Equal(400, pixels.Count);
        // right above the room Generate leaves below the content, and past the margin (5 at scale 2)
        Assert.Equal((bitmap.Height - 50 - 20, 10), (pixels[0] / bitmap.Width, pixels[0] % bitmap.Width));
    }

    [Fact]
    public void CentresABarcodeBetweenItsMargins()
    {
        // Margins of 20 on each side leave a centred content box for the barcode.
        using var bitmap = new BitmapGenerator(384, ScreenSizes.Size384x688).Generate(
            "<Stack><Barcode Type=\"Code128\" Text=\"A-10042\" Height=\"40\" HAlign=\"Center\" Margin=\"20,0,20,0\" /></Stack>", new());
        // Row 20 is inside the 40-high bars, so the drawn columns there mark the barcode's left
        // and right edge.
        var bars = Enumerable.Range(0, bitmap.Width).Where(x => bitmap.GetPixel(x, 20).Alpha > 0).ToList();
        Assert.InRange(bars[0] + bars[^1] + 1, 379, 383); // about the middle of the content, 381 wide
    }

    // Drawn pixels become black on white, as they print, and ZXing reads every code on them.
    static ZXing.Result[] Decode(SKBitmap bitmap)
    {
        // One Gray8 byte per pixel in row-major order: 0 for drawn, 255 for empty.
        var gray = new byte[bitmap.Width * bitmap.Height];
        for (int i = 0; i < gray.Length; i++)
            gray[i] = bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).Alpha > 0 ? (byte)0 : (byte)255;
        var source = new ZXing.RGBLuminanceSource(gray, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
        // DecodeMultiple gives null when it finds nothing, which becomes an empty array so the
        // callers' LINQ still works.
        return new ZXing.BarcodeReaderGeneric { Options = { TryHarder = true } }.DecodeMultiple(source) ?? [];
    }
}

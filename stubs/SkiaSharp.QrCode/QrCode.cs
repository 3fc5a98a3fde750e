// Stand-in for the SkiaSharp.QrCode package, which the registry does not serve. It has only the members
// PrisaRix.Templates calls (SKNGraphics.DrawQRcode): the QR matrix is built by QRCoder and drawn with SkiaSharp.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SkiaSharp.QrCode
{
    public enum ECCLevel { L, M, Q, H }

    /// <summary>The module matrix of one code, quiet zone included; true is a dark module.</summary>
    public class QRCodeData : IDisposable
    {
        public QRCodeData(List<BitArray> moduleMatrix) { ModuleMatrix = moduleMatrix; }

        public List<BitArray> ModuleMatrix { get; }

        public void Dispose() { }
    }

    public class QRCodeGenerator : IDisposable
    {
        public QRCodeData CreateQrCode(string plainText, ECCLevel eccLevel)
        {
            using var generator = new QRCoder.QRCodeGenerator();
            using var data = generator.CreateQrCode(plainText, Enum.Parse<QRCoder.QRCodeGenerator.ECCLevel>(eccLevel.ToString()));
            return new QRCodeData(data.ModuleMatrix);
        }

        public void Dispose() { }
    }

    public class QRCodeRenderer : IDisposable
    {
        /// <summary>Fills area with the background, then draws each dark module as a square scaled into area.</summary>
        public void Render(SKCanvas canvas, SKRect area, QRCodeData data, SKColor qrColor, SKColor backgroundColor)
        {
            var size = data.ModuleMatrix.Count;
            var moduleWidth = area.Width / size;
            var moduleHeight = area.Height / size;
            using var paint = new SKPaint { Color = backgroundColor, Style = SKPaintStyle.Fill };
            canvas.DrawRect(area, paint);
            paint.Color = qrColor;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    if (data.ModuleMatrix[y][x])
                        canvas.DrawRect(SKRect.Create(area.Left + x * moduleWidth, area.Top + y * moduleHeight, moduleWidth, moduleHeight), paint);
                }
            }
        }

        public void Dispose() { }
    }
}

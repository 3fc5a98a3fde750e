/*
 * Converts a pixel buffer into an ESC/POS raster bit image. Begin writes the GS v 0 header with
 * the row width in bytes and the row count, then Process writes one packed row per image line.
 * Both use the width and height given to the constructor, so Begin must come first and the pixels
 * must match those sizes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace PrisaRix.Hardware.Printer;
public class ESCPOSImageGenerator
{
    public enum ColorType
    {
        SingleBytePixel = 0, // 单字节
        Rgba=1, // 4个字节
        Bgra,
        // The app's names, fed SKBitmap pixels (4 bytes) on a transparent background: drawn pixels print black.
        CT_BLACK_WHITE = Rgba,
        Default = Rgba,
    }
    private readonly ColorType colorType;
    private int OriginalWidth;
    private int OriginalHeight;

    public ESCPOSImageGenerator(int originalWidth, int originalHeigh, ColorType colorType)
    {
        this.OriginalWidth = originalWidth;
        this.OriginalHeight = originalHeigh;
        this.colorType = colorType;
    }
    public void Begin(Stream writer)
    {
        var height = this.OriginalHeight;
        byte heightL = (byte)height;
        byte heightH = (byte)(height >> 8);

        // Width is rounded up to whole bytes: 100 pixels gives 104 / 8 = 13 bytes per row. Each
        // size is then split into a low and a high byte.
        var width = (OriginalWidth + 7 & ~7) / 8;
        byte widthL = (byte)width;
        byte widthH = (byte)(width >> 8);

        writer.Write([
            0x1d, 0x76, 0x30, 0x0,
            widthL, widthH, heightL, heightH,
        ]);
    }
    public void Process(ReadOnlySpan<byte> pixels, Stream writer)
    {
        //像素前进的步数 ，对于单字节的来说，数据不需要做转换，直接逐一输出位图数据即可
        var lineBytes = (OriginalWidth + 7 & ~7) / 8;
        var step = colorType == ColorType.SingleBytePixel ? 1 : 4;
        var index = 0;
        byte[] lineData = new byte[lineBytes];
        for (int h = 0; h < OriginalHeight; h++) // 逐行
        {
            // A buffer shorter than OriginalHeight * OriginalWidth * step bytes makes Slice throw.
            var line = pixels.Slice(h * OriginalWidth * step, OriginalWidth * step);
            Array.Clear(lineData);
            index = 0;
            for (int i = 0; i < line.Length; i += step)
            {
                var pixel = line.Slice(i, step);
                if (IsBlack(pixel)) // 黑色
                {
                    // Pixels are packed most significant bit first: pixel 10 sets bit 0x20 of byte
                    // 1.
                    lineData[index / 8] |= (byte)(1 << (7 - index % 8));
                }
                index++;
            }
            writer.Write(lineData);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsBlack(ReadOnlySpan<byte> pixelBytes)
    {
        if (colorType == ColorType.SingleBytePixel)
        {
            return pixelBytes[0] < 10;
        }
        else if (colorType == ColorType.Rgba || colorType == ColorType.Bgra)
        {
            // A pixel with every byte zero, as on a transparent background, stays white; any
            // non-zero channel prints black.
            if (pixelBytes[0] > 0 || pixelBytes[1] > 0 || pixelBytes[2] > 0 || pixelBytes[3] > 0) // 任一通道有值就判断为黑色
                return true;
            else
                return false;
        }
        else
        {
            return false;
        }
    }
}

// Stands in for the vendor "ThermalPrinter" system service of terminals with a built-in thermal printer
// (device.json's ThermalPrinter), whose Java methods apps find by reflection. The printer takes what
// each call prints as ESC/POS and appends it to capture/thermal-printer.bin: start and reset as ESC @,
// walkPaper as ESC d n, printLogo's 1-bit raster rows (width/8 bytes each, leftmost pixel in the high
// bit) as GS v 0. Without paper the printing calls throw the service's NoPaperException.
#pragma warning disable IDE1006 // the Java method names the app looks up

namespace Android.StandIn;

public sealed class ThermalPrinterService : Java.Lang.Object
{
    internal const string Name = "ThermalPrinter";
    const string Capture = "thermal-printer";

    sealed class NoPaperException() : Exception("com.common.sdk.thermalprinter.NoPaperException: printer is out of paper");

    static void CheckPaper()
    {
        if (!AndroidDevice.Info.ThermalPrinter.HasPaper)
            throw new NoPaperException();
    }

    public void start() => AndroidDevice.Capture(Capture, [0x1B, 0x40]);

    public void reset() => AndroidDevice.Capture(Capture, [0x1B, 0x40]);

    public void walkPaper(int lines)
    {
        CheckPaper();
        AndroidDevice.Capture(Capture, [0x1B, 0x64, (byte)lines]);
    }

    /// <summary>Prints <paramref name="height"/> raster rows <paramref name="width"/> dots wide; the last argument is a vendor option this printer does not use.</summary>
    public void printLogo(byte[] image, int width, int height, bool option)
    {
        CheckPaper();
        var rowBytes = (width + 7) / 8;
        if (image.Length < rowBytes * height)
            throw new ArgumentException("image is smaller than width x height");
        AndroidDevice.Capture(Capture, [0x1D, 0x76, 0x30, 0x00, (byte)rowBytes, (byte)(rowBytes >> 8), (byte)height, (byte)(height >> 8)]);
        AndroidDevice.Capture(Capture, image.AsSpan(0, rowBytes * height));
    }
}

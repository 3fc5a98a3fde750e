/*
 * Renders the app's test-print template through each local printer class, then reads back the
 * bytes the device recorded for that printer from a capture file named after the transport and the
 * address or device name. AssertRaster finds the GS v 0 image in those bytes and compares it bit
 * for bit with a bitmap that BitmapGenerator draws from the same template and bindings, so every
 * printer must send exactly the app's own rendering. The bytes before and after the image are
 * checked against the expected ESC/POS commands. Each test first calls Device.Start to set up the
 * device's peripherals.
 */
using Android.StandIn;
using FenteTia.Models;
using LanvaVel.Peripherals.Printer;
using PrisaRix.Hardware;
using PrisaRix.Templates;
using SkiaSharp;

namespace LanvaVel.Tests;

/// <summary>
/// Local printing (J11): a print job rendered by the app's printers reaches the device's printer as ESC/POS
/// raster, decoded here from what the printer received.
/// </summary>
public class LocalPrintTests
{
    // The app's own test-print template (CloudPrintHelper.PrintText).
    internal const string Template = "<?xml version=\"1.0\" encoding=\"UTF-8\"?> <Stack>    <Label Text=\"{Text}\" HAlign=\"Center\" FontSize=\"10\" Margin=\"0,15,0,0\" Wrap=\"CharacterWrap\"/></Stack>";
    internal static Dictionary<string, object> Bindings() => new() { ["Text"] = "Test print" };
    /// <summary>
    /// The template goes in as UTF-8 bytes and the bindings as a separate dictionary, the same pair
    /// the expected bitmap is drawn from.
    /// </summary>
    static PrintJob Job() => new() { Type = "text", Data = System.Text.Encoding.UTF8.GetBytes(Template), BindingData = Bindings() };

    /// <summary>The GS v 0 raster in <paramref name="data"/> shows exactly the black pixels of <paramref name="expected"/>; returns the index after it.</summary>
    internal static int AssertRaster(byte[] data, SKBitmap expected)
    {
        // Only the first match is used, so the image must be the first GS v 0 (mode 0) sequence in
        // the stream.
        var at = data.AsSpan().IndexOf(new byte[] { 0x1D, 0x76, 0x30, 0x00 });
        Assert.True(at >= 0, "no GS v 0 raster image");
        // The four bytes after the header are two little-endian counts, bytes per row and then
        // rows; << binds tighter than |, so each pair reads as low + high * 256.
        int rowBytes = data[at + 4] | data[at + 5] << 8, height = data[at + 6] | data[at + 7] << 8;
        // Rows are padded to whole bytes: a 576-dot bitmap needs 72 bytes a row, and 577 dots
        // would need 73.
        Assert.Equal((expected.Width + 7) / 8, rowBytes);
        Assert.Equal(expected.Height, height);
        int black = 0, wrong = 0;
        for (var y = 0; y < height; y++)
            for (var x = 0; x < expected.Width; x++)
            {
                // Pixels are packed most significant bit first: x = 10 falls in byte 1 of its row,
                // at shift 7 - 2 = 5.
                var bit = (data[at + 8 + y * rowBytes + x / 8] >> (7 - x % 8) & 1) == 1;
                black += bit ? 1 : 0;
                // A set bit must match a bitmap pixel whose colour value is nonzero, and a clear
                // bit must match one that is zero.
                wrong += bit != ((uint)expected.GetPixel(x, y) != 0) ? 1 : 0;
            }
        // This keeps an empty raster from passing against an empty bitmap.
        Assert.True(black > 100, "the raster prints nothing");
        Assert.Equal(0, wrong);
        // The returned index lies just past the image data, so callers can compare the trailing
        // commands with sent[end..].
        return at + 8 + rowBytes * height;
    }

    [Fact]
    public async Task BluetoothPrinter_SendsTheRasterOverTheSocket()
    {
        Device.Start(d => d.BondedBluetoothDevices.Add(new() { Address = "00:11:22:33:44:55", Name = "BT printer", Uuids = { "00001101-0000-1000-8000-00805f9b34fb" } }));

        using (var printer = new GenericBluetoothPrinter("00:11:22:33:44:55", ScreenSizes.Size576x688))
            Assert.Equal(PrintResult.Success, await printer.PrintJobAsync(Job()));

        var sent = File.ReadAllBytes(AndroidDevice.CaptureFile("bluetooth-00:11:22:33:44:55"));
        // ESC @ (initialize), ESC m, ESC @ lead the stream, before the image.
        Assert.Equal<byte>([0x1B, 0x40, 0x1B, 0x6D, 0x1B, 0x40], sent[..6]);
        var end = AssertRaster(sent, new BitmapGenerator(576, ScreenSizes.Size576x688).Generate(Template, Bindings()));
        // The tail must match exactly: two CR LF, then ESC @, with nothing after.
        Assert.Equal<byte>([0x0D, 0x0A, 0x0D, 0x0A, 0x1B, 0x40], sent[end..]);
    }

    [Fact]
    public async Task BluetoothPrinter_NotBonded_IsABadPrinter()
    {
        // With no bonded devices the printer's address matches nothing, and the job comes back as
        // BadPrinter.
        Device.Start(d => { });

        using var printer = new GenericBluetoothPrinter("00:11:22:33:44:55", ScreenSizes.Size384x688);
        Assert.Equal(PrintResult.BadPrinter, await printer.PrintJobAsync(Job()));
    }

    [Fact]
    public async Task UsbKioskPrinter_SendsTheRasterInBulkTransfers()
    {
        Device.Start(d => d.UsbDevices.Add(new()
        {
            DeviceName = "/dev/bus/usb/001/005", VendorId = 0x0fe6, ProductId = 0x811e, ManufacturerName = "Printer",
            Interfaces = { new() { Class = 7, Subclass = 1, Endpoints = { new() { Direction = "In" }, new() { Direction = "Out" } } } },
        }));

        using (var printer = new TelpoK8KioskPrinter())
            Assert.Equal(PrintResult.Success, await printer.PrintJobAsync(Job()));

        var sent = File.ReadAllBytes(AndroidDevice.CaptureFile("usb-/dev/bus/usb/001/005"));
        var end = AssertRaster(sent, new BitmapGenerator(576, ScreenSizes.Size576x688).Generate(Template, Bindings()));
        // The USB tail is five CR LF followed by ESC m; no leading bytes are checked on this path.
        Assert.Equal<byte>([0x0D, 0x0A, 0x0D, 0x0A, 0x0D, 0x0A, 0x0D, 0x0A, 0x0D, 0x0A, 0x1B, 0x6D], sent[end..]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task UsbKioskPrinter_Unplugged_FailsUntilPluggedBack(bool foundByManufacturer)
    {
        // The same peer object is kept so it can be detached and later put back unchanged.
        var usb = new AndroidDevice.UsbPeer
        {
            DeviceName = "/dev/bus/usb/001/005", VendorId = 0x0fe6, ProductId = 0x811e, ManufacturerName = "Printer",
            Interfaces = { new() { Class = 7, Subclass = 1, Endpoints = { new() { Direction = "In" }, new() { Direction = "Out" } } } },
        };
        Device.Start(d => d.UsbDevices.Add(usb));
        using ISelfPrinter printer = foundByManufacturer ? new RockChipKioskPrinter() : new TelpoK8KioskPrinter();
        Assert.Equal(PrintResult.Success, await printer.PrintJobAsync(Job()));

        Broadcasts.DetachUsbDevice(usb.DeviceName);
        Assert.Equal(PrintResult.BadPrinter, await printer.PrintJobAsync(Job()));
        // The device goes straight back into the list with no attach broadcast, and the next job
        // still succeeds.
        AndroidDevice.Info.UsbDevices.Add(usb);
        Assert.Equal(PrintResult.Success, await printer.PrintJobAsync(Job()));
    }

    [Fact]
    public async Task BuiltInThermalPrinter_PrintsTheRasterThroughTheVendorService()
    {
        Device.Start(d => { d.Model = "M1"; d.Manufacturer = "Telpo"; d.ThermalPrinter = new(); });

        using (var printer = new TelpoM1UsbPrinter())
            Assert.Equal(PrintResult.Success, await printer.PrintJobAsync(Job()));

        var printed = File.ReadAllBytes(AndroidDevice.CaptureFile("thermal-printer"));
        // ESC @, then ESC d 1 (print and feed one line), come before the image; this printer is
        // 384 dots wide, so the expected bitmap is drawn at 384.
        Assert.Equal<byte>([0x1B, 0x40, 0x1B, 0x64, 1], printed[..5]);
        var end = AssertRaster(printed, new BitmapGenerator(384).Generate(Template, Bindings()));
        Assert.Equal<byte>([0x1B, 0x64, 4], printed[end..]);
    }

    [Fact]
    public async Task BuiltInThermalPrinter_WithoutPaper_ReportsPaperOut()
    {
        Device.Start(d => d.ThermalPrinter = new() { HasPaper = false });

        using var printer = new TelpoM1UsbPrinter();
        // Paper is checked at InitializeAsync, before any job is sent.
        Assert.Equal(PrintResult.PaperOut, await printer.InitializeAsync());
    }
}

/*
 * Sends output over serial ports instead of USB. PrintImageAsync tries six device paths in turn,
 * opening each at 115200 baud through NativeAndroidSerialPort and writing a fixed ASCII line ten
 * times before flushing and closing. A path that fails to open or write is skipped silently.
 * PrintJobAsync renders the job to a 384-wide bitmap before calling it, while initialization,
 * paper feed and disposal do nothing.
 */
using FenteTia.Models;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Printer;
using PrisaRix.Templates;
using ZalveVo;
using SkiaSharp;
using System.Text;
using Android.App;
using Microsoft.Maui.Devices;
using Android;
using ZalveVo.Peripherals;

namespace LanvaVel.Peripherals.Printer
{
    internal class RockChipKioskSerialPrinter : ISelfPrinter
    {
        public bool IsPaperEnd => false;

        public Task<PrintResult> InitializeAsync()
        {
            return Task.FromResult(PrintResult.Success);
        }

        public Task<PrintResult> PaperFeedAsync(int lines)
        {
            return Task.FromResult(PrintResult.Success);
        }

        public Task<PrintResult> PrintImageAsync(SKBitmap image)
        {
            try
            {
                var activity = Android.App.Application.Context;
                var ports = new[]
                {
                    "/dev/tty",
                    "/dev/ttyFIQ0",
                    "/dev/ttyS1",
                    "/dev/ttyS3",
                    "/dev/ttyS4",
                    "/dev/usb-ffs",
                };

                // Each path gets its own open, write, flush and close; an exception on one path
                // moves on to the next.
                foreach (var port in ports)
                {
                    try
                    {
                        var fileStream = ZalveVo.Peripherals.NativeAndroidSerialPort.OpenSerialAsFileStream(port, 115_200);
                        for (var i = 0; i < 10; ++i)
                            fileStream.Write(Encoding.ASCII.GetBytes("asdlfksaodjfslk djflksjd flksjd f\r\n"));
                        fileStream.Flush();
                        fileStream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Success is returned whichever paths failed, including all of them.
                return Task.FromResult(PrintResult.Success);
            }
            catch (Exception)
            {
                return Task.FromResult(PrintResult.InvalidData);
            }
        }

        public Task<PrintResult> PrintJobAsync(PrintJob printJob)
        {
            BitmapGenerator generator = new BitmapGenerator(384, ScreenSizes.Size384x688);
            string template = Encoding.UTF8.GetString(printJob.Data);
            return PrintImageAsync(generator.Generate(template, printJob.BindingData));
        }

        public void Dispose()
        {

        }
    }
}

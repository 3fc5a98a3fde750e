/*
 * Prints through a thermal printer that Android exposes as a system service, calling its Java
 * methods found by reflection. A print job's data is decoded as UTF-8 and rendered with its
 * binding data into a bitmap, converted by ESCPOSImageGenerator into bytes, and passed to the
 * reflected print method, followed by a paper feed. The method handles and printer object are
 * shared state set by InitializeAsync, which PrintImageAsync calls itself when PrintMethod is
 * still null. Exceptions become PrintResult values by searching their text for the no-paper
 * exception name.
 */
using Android.Content;
using Android.Widget;
using Java.Lang;
using Java.Lang.Reflect;
using FenteTia.Models;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Printer;
using PrisaRix.Templates;
using SkiaSharp;
using System.Diagnostics;

namespace LanvaVel.Peripherals.Printer;

class TelpoM1UsbPrinter : ISelfPrinter, IDisposable
{
    /// <summary>
    /// Used both as the render width and as the width argument of the print call, so the two agree.
    /// </summary>
    const int PrintingImageWidth = 384;
    Method StartMethod;
    Method PrintMethod;
    Method PaperFeedMethod;
    Method ResetMethod;
    Java.Lang.Object printerObj;

    public bool IsPaperEnd
    {
        get
        {
            // Paper-out is reported only through PrintResult.PaperOut from a failed call, never
            // through this property.
            return false;
        }
    }

    public async Task<PrintResult> PrintJobAsync(PrintJob printJob)
    {
        BitmapGenerator generator = new BitmapGenerator(PrintingImageWidth);
        string printFormat = System.Text.Encoding.UTF8.GetString(printJob.Data);
        var genetatedImage = generator.Generate(printFormat, printJob.BindingData);

        return await PrintImageAsync(genetatedImage);
    }

    public async Task<PrintResult> PrintImageAsync(SKBitmap image)
    {
        if (PrintMethod == null)
        {
            await InitializeAsync();
        }

        try
        {
            using(var mem = new MemoryStream())
            {
                ESCPOSImageGenerator imageGenerator = new ESCPOSImageGenerator(image.Width, image.Height, ESCPOSImageGenerator.ColorType.Default);
                imageGenerator.Process(image.GetPixelSpan(), mem);
                var array = mem.GetBuffer();
                await Task.Run(() =>
                {
                    // The last two calls on each successful print: the image bytes with the fixed
                    // width and the image height, then a feed of 4.
                    PrintMethod.Invoke(printerObj, array, PrintingImageWidth, image.Height, false);
                    PaperFeedMethod.Invoke(printerObj,4);

                });
               

                return PrintResult.Success;
            }
        }
        catch (System.Exception ex)
        {
            // Null-conditional because initialization may have failed before the reset method was
            // found.
            ResetMethod?.Invoke(printerObj);
            if (ex.ToString().Contains("com.common.sdk.thermalprinter.NoPaperException"))
            {
                return PrintResult.PaperOut;
            }

            return PrintResult.CommandError;
        }
      
    }

    public async Task<PrintResult> InitializeAsync()
    {
        return await Task.Run<PrintResult>(() =>
        {
            try
            {
                Context context = Android.App.Application.Context;
                printerObj = context.GetSystemService("ThermalPrinter");

                if (printerObj == null)
                {
                    throw new System.Exception("intialize printer fail");
                }

                Method[] met = printerObj.Class.GetMethods();
                // The print method is the first method whose name contains "logo" and which takes
                // four parameters.
                Method[] printMethods = met.Where(x => x.Name.ToLower().Contains("logo")).ToArray();

                StartMethod = printerObj.Class.GetMethod("start");
                StartMethod.Invoke(printerObj);

                // First throws when no name matches; the catch below turns that into CommandError.
                ResetMethod = met.Where(x => x.Name.ToLower().Contains("reset")).First();
                PrintMethod = printMethods.Where(x => x.ParameterCount == 4).First();
                PaperFeedMethod = met.Where(x => x.Name.ToLower().Contains("walkpaper")).First();
                PaperFeedMethod.Invoke(printerObj, 1);

                return PrintResult.Success;
            }
            catch (System.Exception ex)
            {
                // Matching on the exception text lets a no-paper failure during start or the first
                // feed return PaperOut.
                if (ex.ToString().Contains("com.common.sdk.thermalprinter.NoPaperException"))
                {
                    return PrintResult.PaperOut;
                }

                return PrintResult.CommandError;
            }
        });

    }

    public async Task<PrintResult> PaperFeedAsync(int lines)
    {
        await Task.Run(() => { PaperFeedMethod.Invoke(printerObj, lines); });

        return PrintResult.Success;
    }

    public void Dispose()
    {
        printerObj?.Dispose();
    }
}

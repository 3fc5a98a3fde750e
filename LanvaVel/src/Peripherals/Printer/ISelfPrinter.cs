/*
 * Asynchronous printer contract to initialize, feed paper, and print bitmaps or print jobs, each
 * returning a PrintResult; it is disposable and reports paper-end state.
 */
using System.Threading.Tasks;
using PrisaRix.Hardware;
using SkiaSharp;

namespace LanvaVel.Peripherals.Printer;

internal interface ISelfPrinter: System.IDisposable
{
    bool IsPaperEnd { get; }

    Task<PrintResult> PaperFeedAsync(int lines);

    Task<PrintResult> PrintImageAsync(SKBitmap image);

    Task<PrintResult> PrintJobAsync(FenteTia.Models.PrintJob printJob);

    Task<PrintResult> InitializeAsync();
}

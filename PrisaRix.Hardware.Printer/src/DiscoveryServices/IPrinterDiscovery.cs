/*
 * Obsolete contract for finding printers within a timeout and creating an IPrinter from a found
 * result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Printer.DiscoveryServices;

[System.Obsolete]
public interface IPrinterDiscovery
{
    Task<IEnumerable<PrinterDiscoveryResult>> SearchAsync(int timeout);

    IPrinter CreateInstance(PrinterDiscoveryResult result);
}

/*
 * Declares one asynchronous call, ExecuteARP, that yields a list of printer discovery results.
 */
namespace PrisaRix.Hardware;

public interface IARPHandler
{
    Task<List<PrinterDiscoveryResult>> ExecuteARP();
}

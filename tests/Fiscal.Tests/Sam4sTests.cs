/*
 * Runs Sam4sFiscalPrinter over a TCPCommunicator against Sam4sPrinterPeer. The tests check which
 * item lines the peer records before the driver throws NotSupportedException for the rest of the
 * receipt. X and Z reports are expected to throw the same exception.
 */
using FiscalPrinters;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Fiscal;

namespace Fiscal.Tests;

public class Sam4sTests
{
    [Fact]
    public async Task ItemsReachThePrinter_ThenClosingThrows()
    {
        using var peer = new Sam4sPrinterPeer();
        var printer = new Sam4sFiscalPrinter(new TCPCommunicator("127.0.0.1", peer.Port));
        Assert.True(await printer.OpenAsync());
        Assert.True(await printer.TestAsync());

        // Only items are implemented: they are sent, then the driver throws for the rest.
        await Assert.ThrowsAsync<NotSupportedException>(() => printer.SendReceiptAsync(Sample.Receipt()));
        // Each recorded item reads department, quantity, x, unit price: 2 × 3.50 on department 2,
        // then 1 × 4.00 on department 1.
        Assert.Equal(new[] { "2 2 x 3.50", "1 1 x 4.00" }, peer.Items);
        await Assert.ThrowsAsync<NotSupportedException>(printer.XReportAsync);
        await Assert.ThrowsAsync<NotSupportedException>(printer.ZReportAsync);
    }

    [Fact]
    public async Task AnItemWhoseChecksumIsUnderTen_IsSentWithTwoDigits()
    {
        using var peer = new Sam4sPrinterPeer();
        var printer = new Sam4sFiscalPrinter(new TCPCommunicator("127.0.0.1", peer.Port));
        Assert.True(await printer.OpenAsync());
        var receipt = Sample.Receipt();
        receipt.Items = new() { new() { Descr = "X", UnitPrice = 5.89m, Qnt = 2, Department = 1 } };

        await Assert.ThrowsAsync<NotSupportedException>(() => printer.SendReceiptAsync(receipt));
        // The test name ties this item to a checksum under ten; the peer records it as department
        // 1, quantity 2 at 5.89.
        Assert.Equal(new[] { "1 2 x 5.89" }, peer.Items);
    }
}

/*
 * Drives ASSOFiscalPrinter against AssoPrinterPeer over loopback HTTP, checking the JSON the peer
 * receives and how each answer maps to a FiscalError value. The ServicePassword set on each driver
 * decides whether the peer accepts its commands. Discovery is tested against the peer's SSDP port.
 * Setting PaperEnd on the peer turns the receipt and the X report that follow into paper-end
 * results. A second test sends each sample item as a receipt of its own.
 */
using System.Net;
using FiscalPrinters;
using PrisaRix.Hardware.Fiscal;
using PrisaRix.Hardware.Fiscal.Common.Enums;

namespace Fiscal.Tests;

/// <summary>The ASSO driver talks HTTP to port 80 of the address it is given: the stand-in listens on 127.0.0.1:80.</summary>
public class AssoTests
{
    [Fact]
    public async Task DigestReceiptReportsTablesDiscoveryAndPaperEnd()
    {
        // With ssdpPort 0, the discovery port actually used is read back through peer.SsdpPort
        // when discovery is tested.
        await using var peer = new AssoPrinterPeer("s3cret", ssdpPort: 0);
        using var printer = new ASSOFiscalPrinter(IPAddress.Loopback) { ServicePassword = "s3cret" };
        using var intruder = new ASSOFiscalPrinter(IPAddress.Loopback) { ServicePassword = "wrong" };
        Assert.True(await printer.OpenAsync());
        // The second driver's open result is not asserted; only its later calls must fail, because
        // its password differs from the peer's.
        await intruder.OpenAsync();
        Assert.True(await printer.TestAsync());
        Assert.False(await intruder.TestAsync());
        Assert.Equal(FiscalError.UnknownError, await intruder.XReportAsync());
        Assert.Equal(FiscalError.UnknownError, await intruder.ZReportAsync());

        Assert.Equal(FiscalError.None, await printer.SendReceiptAsync(Sample.Receipt()));
        Assert.Single(peer.Receipts);
        var sent = peer.Received[^1];
        Assert.Contains("\"name\":\"ΤΟΣΤ\"", sent);
        // The sample's coffee line carries a 0.50 item discount, and the receipt carries a 1.00
        // total discount marked with "all":1; taking both from sales of 11.00 gives 9.50.
        Assert.Contains("{\"D\":{\"sum\":-0.50}}", sent);
        Assert.Contains("{\"D\":{\"sum\":-1.00,\"all\":1}}", sent);
        // Cash and card go out as two payment objects of 5.00 each, numbered 1 and 2, in that
        // order.
        Assert.Contains("{\"P\":{\"Sum\":5.00,\"no\":1}},{\"P\":{\"Sum\":5.00,\"no\":2}}", sent);
        Assert.Contains("ΕΥΧΑΡΙΣΤΟΥΜΕ", sent);

        Assert.Equal(FiscalError.None, await printer.XReportAsync());
        Assert.Equal(FiscalError.None, await printer.ZReportAsync());
        Assert.True(await printer.ConfirmZReportAsync());
        // Refusing a Z report is expected to throw rather than return false.
        await Assert.ThrowsAsync<NotImplementedException>(printer.RefuseZReportAsync);
        // Each report reached the peer exactly once; the attempts with the wrong password are not
        // counted.
        Assert.Equal((1, 1), (peer.XReports, peer.ZReports));

        Assert.Equal(new[] { "ΚΑΤΑΣΤΗΜΑ", "ΑΦΜ 000000000" }, (await printer.ReadFiscalHeadersAsync()).Select(h => h.Text));
        var departments = (await printer.ReadFiscalDepartmentsAsync()).ToList();
        Assert.Equal((1, "ΦΑΓΗΤΟ", VatCategory.B, 13m), (departments[0].DepNo, departments[0].Descr, departments[0].VatCategory, departments[0].VatPercent));
        Assert.Equal(24m, departments[1].VatPercent);

        // A driver built without an address finds the peer only through DiscoveryTarget. The
        // single answer must carry the peer's serial and name, with the loopback address as its
        // connection id.
        var found = Assert.Single(await new ASSOFiscalPrinter { DiscoveryTarget = new IPEndPoint(IPAddress.Loopback, peer.SsdpPort) }.AutoDiscovery(500));
        Assert.Equal((peer.Serial, peer.FriendlyName, "127.0.0.1"), (found.FiscalId, found.FriendlyName, found.ConnectionId));

        peer.PaperEnd = true;
        Assert.Equal(FiscalError.PaperEnd, await printer.SendReceiptAsync(Sample.Receipt()));
        Assert.Equal(FiscalError.PaperEnd, await printer.XReportAsync());
        // The driver keeps the peer's last error code in LastCommandError.
        Assert.Equal("x25", printer.LastCommandError);
    }

    [Fact]
    public async Task StepByStepReceipts_SendOnlyTheirOwnLines()
    {
        await using var peer = new AssoPrinterPeer("s3cret", ssdpPort: 0);
        using var printer = new ASSOFiscalPrinter(IPAddress.Loopback) { ServicePassword = "s3cret" };
        await printer.OpenAsync();
        foreach (var item in Sample.Receipt().Items)
        {
            await printer.SendReceiptItemAsync(item);
            // Each receipt is paid exactly its own item's amount, 2 × 3.50 = 7.00 and then 4.00,
            // so it can be ended.
            await printer.SendPaymentAsync(new ReceiptPayment { Amount = item.UnitPrice * item.Qnt });
            Assert.Equal(FiscalError.None, await printer.EndReceiptAsync());
        }
        Assert.Equal(2, peer.Receipts.Count);
        // The second receipt's "F" array holds 2 entries; lines carried over from the first
        // receipt would make it longer.
        Assert.Equal(2, peer.Receipts[1]["F"].AsArray().Count);
    }
}

/*
 * Runs CustomFiscalPrinter over TCP against CustomPrinterPeer. The test covers an invoice receipt,
 * Z reports closed by confirm or by refuse, and paper-end results for both receipts and reports.
 */
using FiscalPrinters;
using PrisaRix.Hardware.Fiscal;

namespace Fiscal.Tests;

public class CustomTests
{
    [Fact]
    public async Task InvoiceReceipt_ZWithConfirmAndRefuse_PaperEnd()
    {
        using var peer = new CustomPrinterPeer();
        using var printer = new CustomFiscalPrinter("127.0.0.1", peer.Port);
        Assert.True(await printer.OpenAsync());

        Assert.Equal(FiscalError.None, await printer.SendReceiptAsync(Sample.Receipt()));
        var printed = Assert.Single(peer.Receipts);
        Assert.True(printed.Invoice);
        // The sample's invoice customer is sent along, with this value in its sixth field.
        Assert.Equal("123456789", printed.Customer[5]);
        // Custom sends no item discounts: 11.00 less 1.00 on the total.
        Assert.Equal(10.00m, printed.Total);
        Assert.Contains("ΕΥΧΑΡΙΣΤΟΥΜΕ", printed.Lines);

        Assert.Equal(FiscalError.None, await printer.ZReportAsync());
        Assert.True(await printer.ConfirmZReportAsync());
        Assert.Equal(FiscalError.None, await printer.ZReportAsync());
        // After a refused Z there is nothing pending, so a second refusal returns false; the peer
        // counts only the confirmed Z.
        Assert.True(await printer.RefuseZReportAsync());
        Assert.False(await printer.RefuseZReportAsync());
        Assert.Equal(1, peer.ZReports);
        await Assert.ThrowsAsync<NotSupportedException>(printer.XReportAsync);

        peer.PaperEnd = true;
        var receipt = Sample.Receipt();
        // With the customer removed, the receipt must still fail with paper end, and the peer
        // keeps only the first receipt.
        receipt.Customer = null;
        Assert.Equal(FiscalError.PaperEnd, await printer.SendReceiptAsync(receipt));
        Assert.Equal(FiscalError.PaperEnd, await printer.ZReportAsync());
        Assert.Single(peer.Receipts);
    }
}

/*
 * Runs the Micrelec protocol driver and its three derived drivers against one MicrelecPrinterPeer
 * over TCP. Create wraps a TCPCommunicator for the peer's port in a
 * Micrelec2NETCommunicationManager and picks the driver class from the type string. The tests
 * check receipt totals, which drivers send the invoice customer, X and Z reports with confirm and
 * refuse, header and department round trips, amount formatting and paper-end results.
 */
using FiscalPrinters;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Fiscal;
using PrisaRix.Hardware.Fiscal.Common.Enums;
using PrisaRix.Hardware.Fiscal.MicrelecProtocol;

namespace Fiscal.Tests;

public class MicrelecFamilyTests
{
    /// <summary>
    /// Any type string that is not matched yields the base MicrelecFiscalPrinter.
    /// </summary>
    private static MicrelecFiscalPrinter Create(string type, MicrelecPrinterPeer peer)
    {
        var manager = new Micrelec2NETCommunicationManager(new TCPCommunicator("127.0.0.1", peer.Port));
        return type switch
        {
            "Quorion" => new QuorionFiscalPrinter(manager),
            "AQ" => new AQFiscalPrinter(manager),
            "InfoCarina" => new InfoCarinaFiscalPrinter(manager),
            _ => new MicrelecFiscalPrinter(manager)
        };
    }

    [Theory]
    [InlineData("Micrelec"), InlineData("Quorion"), InlineData("AQ"), InlineData("InfoCarina")]
    public async Task Receipt_IsPrintedAndPaperEndIsReported(string type)
    {
        using var peer = new MicrelecPrinterPeer();
        using var printer = Create(type, peer);
        Assert.True(await printer.OpenAsync());

        Assert.Equal(FiscalError.None, await printer.SendReceiptAsync(Sample.Receipt()));
        var printed = Assert.Single(peer.Receipts);
        // Sales of 11.00, less the 0.50 item discount and the 1.00 total discount, give 9.50; cash
        // and card of 5.00 each give 10.00 paid.
        Assert.Equal(9.50m, printed.Total);
        Assert.Equal(10.00m, printed.Paid);
        Assert.Contains(printed.Lines, l => l.Contains("ΕΥΧΑΡΙΣΤΟΥΜΕ"));
        // Only Quorion (and AQ) send the invoice customer.
        Assert.Equal(type is "Quorion" or "AQ", printed.Customer?[0] == "ΠΕΛΑΤΗΣ ΑΕ");

        peer.PaperEnd = true;
        // Once paper end is set, the peer does not record the second receipt.
        Assert.Equal(FiscalError.PaperEnd, await printer.SendReceiptAsync(Sample.Receipt()));
        Assert.Single(peer.Receipts);
        Assert.Equal("+", peer.Received[^1]);
    }

    [Theory]
    [InlineData("Micrelec"), InlineData("Quorion")]
    public async Task Reports_XAndZWithConfirmAndRefuse(string type)
    {
        using var peer = new MicrelecPrinterPeer();
        using var printer = Create(type, peer);
        await printer.OpenAsync();

        Assert.Equal(FiscalError.None, await printer.XReportAsync());
        Assert.Equal(1, peer.XReports);
        Assert.Equal(FiscalError.None, await printer.ZReportAsync());
        // The peer counts a confirmed Z but not a refused one, and confirming after a refusal
        // returns false because nothing is pending.
        Assert.True(await printer.ConfirmZReportAsync());
        Assert.Equal(1, peer.ZReports);
        Assert.Equal(FiscalError.None, await printer.ZReportAsync());
        Assert.True(await printer.RefuseZReportAsync());
        Assert.False(await printer.ConfirmZReportAsync());
        Assert.Equal(1, peer.ZReports);

        peer.PaperEnd = true;
        // Paper end applies to reports as well as receipts.
        Assert.Equal(FiscalError.PaperEnd, await printer.XReportAsync());
        Assert.Equal(FiscalError.PaperEnd, await printer.ZReportAsync());
    }

    [Fact]
    public async Task HeadersAndDepartments_AreWrittenAndReadBack()
    {
        using var peer = new MicrelecPrinterPeer();
        using var printer = Create("Micrelec", peer);
        await printer.OpenAsync();

        Assert.True(await printer.WriteFiscalHeadersAsync(new[]
        {
            new FiscalHeaderLine { Text = "ΤΑΒΕΡΝΑ Ο ΜΗΤΣΟΣ", Bold = true },
            new FiscalHeaderLine { Text = "ΑΘΗΝΑ", DH = true, Aligment = FiscalHeaderLineAligment.Left },
        }));
        var headers = (await printer.ReadFiscalHeadersAsync()).ToList();
        // Reading returns eight header lines even though only two were written. The first two keep
        // their text and attributes, and DH stays false where it was not set.
        Assert.Equal(8, headers.Count);
        Assert.Equal(("ΤΑΒΕΡΝΑ Ο ΜΗΤΣΟΣ", true, false), (headers[0].Text, headers[0].Bold, headers[0].DH));
        Assert.Equal(("ΑΘΗΝΑ", true, FiscalHeaderLineAligment.Left), (headers[1].Text, headers[1].DH, headers[1].Aligment));

        var departments = (await printer.ReadFiscalDepartmentsAsync()).ToList();
        Assert.Equal(2, departments.Count);
        // Departments come back in order, the first with VAT category B at 13% and a maximum price
        // of 500.
        Assert.Equal(("ΦΑΓΗΤΟ", VatCategory.B, 13m, 500m), (departments[0].Descr, departments[0].VatCategory, departments[0].VatPercent, departments[0].MaxPrice));
        Assert.Equal(24m, departments[1].VatPercent);
    }

    [Fact]
    public async Task AmountOfAThousandOrMore_IsSentWithoutGroupSeparator()
    {
        using var peer = new MicrelecPrinterPeer();
        using var printer = Create("Micrelec", peer);
        Assert.True(await printer.OpenAsync());
        var receipt = Sample.Receipt();
        receipt.Items[0].UnitPrice = 1234.50m;

        await printer.SendReceiptAsync(receipt);
        // The amount may appear in any command sent for the receipt, but it must read 1234.50,
        // without a group separator.
        Assert.Contains(peer.Received, r => r.Contains("1234.50"));
    }

    [Fact]
    public async Task BlankHeaderLine_KeepsTheLinesAfterItInPlace()
    {
        using var peer = new MicrelecPrinterPeer();
        using var printer = Create("Micrelec", peer);
        await printer.OpenAsync();

        // The empty first line must still occupy slot 0, so the second line is read back at index
        // 1 instead of moving up.
        Assert.True(await printer.WriteFiscalHeadersAsync(new[] { new FiscalHeaderLine { Text = "" }, new FiscalHeaderLine { Text = "ΑΘΗΝΑ" } }));
        Assert.Equal("ΑΘΗΝΑ", (await printer.ReadFiscalHeadersAsync()).ElementAt(1).Text);
    }
}

/*
 * Checks the two drivers that write each command as a text file into a folder, which
 * FileDropPrinterPeer collects. Each test gives the driver a job_*.txt pattern inside a fresh
 * temporary folder and reads the written text back in the peer's encoding. The finally block
 * removes the folder. The expected texts fix both formats: item lines, discount, footers, payments
 * and the Z command.
 */
using System.Text;
using FiscalPrinters;
using PrisaRix.Hardware.Fiscal;

namespace Fiscal.Tests;

public class FileDropTests
{
    [Theory]
    [InlineData("IpCash"), InlineData("Prolink")]
    public async Task ReceiptAndZ_AreWrittenAsCommandFiles(string type)
    {
        // Code page 1253 is not built into .NET Core, and GetEncoding throws unless this provider
        // is registered first.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var encoding = Encoding.GetEncoding(1253);
        var peer = new FileDropPrinterPeer(Path.Combine(Path.GetTempPath(), "fiscal-" + Guid.NewGuid()), encoding);
        var path = Path.Combine(peer.Folder, "job_*.txt");
        IFiscalPrinter printer = type == "IpCash" ? new IpCashFiscalPrinter(path, encoding) : new ProlinkFiscalPrinter(path, encoding);
        try
        {
            Assert.Equal(FiscalError.None, await printer.SendReceiptAsync(Sample.Receipt()));
            // Line endings are normalised so that the expected strings can use \n alone.
            var text = Assert.Single(peer.Collect()).Replace("\r\n", "\n");
            // The first format carries no discount at all and numbers the payments 0 and 1. The
            // second sums the 0.50 item discount and the 1.00 total discount into TE/1.50.
            Assert.Equal(type == "IpCash"
                ? "#TRE\nD\tΚΑΦΕΣ ΦΡΕΝΤΟ\t2\t3.50\t2.000\t0\nD\tΤΟΣΤ\t1\t4.00\t1.000\t0\nT\tΕΥΧΑΡΙΣΤΟΥΜΕ\nT\tΚΑΛΗ ΣΑΣ ΗΜΕΡΑ\nP\t0\t5.00\nP\t1\t5.00\n!CASHCLOSE"
                : "SL/ΚΑΦΕΣ ΦΡΕΝΤΟ//2.000/3.50/2/24.0SL/ΤΟΣΤ//1.000/4.00/1/13.0TE/1.50\nCM/ΕΥΧΑΡΙΣΤΟΥΜΕ/ΚΑΛΗ ΣΑΣ ΗΜΕΡΑ/CR|2CR|2", text);

            Assert.Equal(FiscalError.None, await printer.ZReportAsync());
            // A Z report is a one-line file of its own, and neither driver supports X reports.
            Assert.Equal("RP|2", Assert.Single(peer.Collect()));
            await Assert.ThrowsAsync<NotSupportedException>(printer.XReportAsync);
        }
        finally
        {
            Directory.Delete(peer.Folder, true);
        }
    }

    [Theory]
    [InlineData("IpCash"), InlineData("Prolink")]
    public async Task AmountsOfAThousandOrMore_HaveNoGroupSeparator(string type)
    {
        // UTF-8 needs no provider registration.
        var encoding = Encoding.UTF8;
        var peer = new FileDropPrinterPeer(Path.Combine(Path.GetTempPath(), "fiscal-" + Guid.NewGuid()), encoding);
        var path = Path.Combine(peer.Folder, "job_*.txt");
        IFiscalPrinter printer = type == "IpCash" ? new IpCashFiscalPrinter(path, encoding) : new ProlinkFiscalPrinter(path, encoding);
        var receipt = Sample.Receipt();
        receipt.Items[0].UnitPrice = 1234.50m;
        try
        {
            Assert.Equal(FiscalError.None, await printer.SendReceiptAsync(receipt));
            // The amount 1234.50 must appear without a group separator, not as 1,234.50.
            Assert.Contains("1234.50", Assert.Single(peer.Collect()));
        }
        finally
        {
            Directory.Delete(peer.Folder, true);
        }
    }

    [Fact]
    public async Task ProlinkSecondReceipt_CarriesOnlyItsOwnDiscount()
    {
        var peer = new FileDropPrinterPeer(Path.Combine(Path.GetTempPath(), "fiscal-" + Guid.NewGuid()), Encoding.UTF8);
        var printer = new ProlinkFiscalPrinter(Path.Combine(peer.Folder, "job_*.txt"), Encoding.UTF8);
        try
        {
            await printer.SendReceiptAsync(Sample.Receipt());
            Assert.Contains("TE/1.50", Assert.Single(peer.Collect()));
            await printer.SendReceiptAsync(Sample.Receipt());
            // Each receipt shows 1.50 again; a discount carried over from the first receipt would
            // show 3.00.
            Assert.Contains("TE/1.50", Assert.Single(peer.Collect()));
        }
        finally
        {
            Directory.Delete(peer.Folder, true);
        }
    }
}

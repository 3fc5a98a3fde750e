/*
 * Writes a receipt as a line-based text file instead of sending it to a printer. SendReceiptAsync
 * builds the whole text: "#TRE", one "D" line per item, a "T" line per footer, a "P" line per
 * payment, and "!CASHCLOSE" last. CreateFile then writes the text in one go to the path from
 * NewFilePath, using the Encoding member. Amounts are formatted with the shared cult culture, so
 * decimals always use "." whatever the machine's culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.IO;
using PrisaRix.Hardware.Logging;
using System.Globalization;
using System.Threading;

namespace PrisaRix.Hardware.Fiscal;

public class IpCashFiscalPrinter : Filebase
{
    /// <summary>
    /// A copy of the current thread's culture, taken once, with "." as decimal separator. Group
    /// separators in the number format are cleared, so "N2" writes amounts of 1000 or more
    /// without them.
    /// </summary>
    private static readonly CultureInfo cult;

    /// <summary>
    /// Running sum of unit price times quantity, increased for every item line this instance
    /// builds.
    /// </summary>
    decimal Total;

    static IpCashFiscalPrinter()
    {
        // Cloned once, from the culture of whichever thread first touches the class; every setting
        // other than the separators below stays as that thread had it.
        cult = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
        cult.NumberFormat.NumberDecimalSeparator = ".";
        cult.NumberFormat.CurrencyGroupSeparator = "";
        cult.NumberFormat.NumberGroupSeparator = "";
    }

    public IpCashFiscalPrinter(string filepath, Encoding encoding) : base(filepath, encoding)
    {
    }

    /// <summary>
    /// Tab-separated item line: "D", trimmed description, department, unit price with 2 decimals,
    /// quantity with 3, then "0". Example: 2 of "MILK " at 1.5 in department 1 gives D, MILK, 1,
    /// 1.50, 2.000, 0.
    /// </summary>
    protected override StringBuilder CreateReceiptItemString(ReceiptItem item)
    {
        Total += item.UnitPrice * item.Qnt;
        StringBuilder s = new StringBuilder();
        s.Append("D" + "\t");
        s.Append(item.Descr.Trim() + "\t");
        s.Append(item.Department.ToString() + "\t");
        s.Append(item.UnitPrice.ToString("N2", cult) + "\t");
        s.Append(item.Qnt.ToString("N3", cult) + "\t");
        s.Append("0");
        return s;
    }

    public override async Task<FiscalError> SendReceiptAsync(Receipt receipt)
    {
        StringBuilder receiptString = new StringBuilder();

        receiptString.AppendLine("#TRE");
        foreach (var receiptItem in receipt.Items)
        {
            receiptString.Append($"{CreateReceiptItemString(receiptItem)?.ToString()}{Environment.NewLine}");
        }
        receiptString.Append(CreateFooterString(receipt.Footers));
        // No payment is generated here, so a receipt without payments gets no P line.
        foreach (var receiptPayment in receipt.Payments)
        {
            receiptString.Append(CreatePaymentsString(receiptPayment));
        }
        // This last line has no line break after it.
        receiptString.Append("!CASHCLOSE");
        if (await CreateFile(receiptString))
        {
            return FiscalError.None;
        }
        return FiscalError.UnknownError;
    }

    protected override StringBuilder? CreatePaymentsString(ReceiptPayment payment)
    {
        try
        {
            StringBuilder s = new StringBuilder();
            // Cash gets code 0 and every other PaymentType gets 1. An amount of 12.5 is written as
            // 12.50.
            if (payment.PaymentType == PaymentType.Cash)
            {
                s.Append($"P\t0\t{payment.Amount.ToString("N2", cult)}");
            }
            else
            {
                s.Append($"P\t1\t{payment.Amount.ToString("N2", cult)}");
            }

            s.Append(Environment.NewLine);
            return s;
        }
        catch (Exception)
        {
            return new StringBuilder();
        }
    }

    /// <summary>
    /// Any failure to delete or write the file returns false, which SendReceiptAsync reports as
    /// UnknownError.
    /// </summary>
    protected override async Task<bool> CreateFile(StringBuilder text)
    {
        try
        {
            // Without "*" in the path an existing file is deleted and replaced.
            string path = NewFilePath();

            if (File.Exists(path))
                File.Delete(path);

            using FileStream stream = new FileStream(path, System.IO.FileMode.Create, FileAccess.Write);
            var rawdata = Encoding.GetBytes(text.ToString());
            await stream.WriteAsync(rawdata);
            await stream.FlushAsync();

            return true;
        }
        catch (Exception)
        {

            return false;
        }
    }

    private StringBuilder? CreateFooterString(List<ReceiptFooter> footers)
    {
        try
        {
            StringBuilder s = new StringBuilder();
            foreach (var f in footers)
            {
                // Footer text is written as given, with no trimming or length limit.
                s.AppendLine($"T\t{f.Text}");
            }

            return s;
        }
        catch (Exception)
        {
            return new StringBuilder();
        }
    }
}

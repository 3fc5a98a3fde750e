/*
 * Writes a fiscal receipt as a text command file instead of talking to a device. Each item, the
 * total discount, the footer lines and the payments become slash-separated command strings, which
 * are joined and saved at the file path the base class gives. Item lines add to per-receipt
 * running totals that the discount and payment strings read later, so SendReceiptAsync resets
 * those totals first and builds the items before anything else. Numbers are written with a culture
 * that uses "." as the decimal separator and no grouping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Fiscal;

public class ProlinkFiscalPrinter : Filebase
{
    /// <summary>
    /// Clones the current culture so its other settings stay, then forces a "." decimal point and
    /// empty group separators; e.g. 1234.5 with "N2" gives "1234.50", not "1,234.50".
    /// </summary>
    static ProlinkFiscalPrinter()
    {
        cult = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
        cult.NumberFormat.NumberDecimalSeparator = ".";
        cult.NumberFormat.CurrencyGroupSeparator = "";
        cult.NumberFormat.NumberGroupSeparator = "";
    }
    public ProlinkFiscalPrinter(string filepath, Encoding encoding) : base(filepath, encoding)
    {
    }
    private static CultureInfo cult;
    private decimal Total=0;
    private decimal DiscountTotal=0;
    /// <summary>
    /// Adds price times quantity to Total and the item's discount to DiscountTotal. It then formats
    /// the line; e.g. quantity 2, price 3.5 and VAT 24 end as ".../2.000/3.50/dept/24.0", and the
    /// field after the description is left empty.
    /// </summary>
    protected override StringBuilder CreateReceiptItemString(ReceiptItem item)
    {
        var qnt = item.Qnt.ToString(cult);
        Total += (item.UnitPrice * item.Qnt);
        DiscountTotal += item.DiscountAmount;
        return new StringBuilder($"SL/{item.Descr}//{item.Qnt.ToString("N3",cult)}/{item.UnitPrice.ToString("N2", cult)}/{item.Department}/{item.VatPercent.ToString("N1", cult)}");
    }
    protected override StringBuilder CreateFooterString(ReceiptFooter footer)
    {
        
        return base.CreateFooterString(footer);
    }
    /// <summary>
    /// Builds "CM" followed by exactly three "/"-prefixed texts taken from the first three footers.
    /// Blank or absent footers stay empty, so a single footer "Hi" gives "CM/Hi//". Any exception
    /// yields an empty builder.
    /// </summary>
    private StringBuilder CreateFooterString(List<ReceiptFooter> footers)
    {
        const string spliter = "\r\n";
        try
        {
            StringBuilder sb = new StringBuilder();
            //CM/t1/t2/t3
            sb.Append("CM");
            var temp = new List<string> { "", "", "" };
            int i = 0;
            foreach (var f in footers)
            {
                if (i > 2) break; 
                if (string.IsNullOrWhiteSpace(f.Text))
                    temp[i] = "";
                else
                    temp[i] = f.Text;
                i++;
            }
            foreach (string item in temp)
                sb.Append($"/{item}");
            // Drops a trailing line break carried in from the last footer's text.
            if (sb.ToString().EndsWith(spliter)) sb.Remove(sb.Length - 2, 2);
            return sb;
        }
        catch (Exception)
        {
            return new StringBuilder(string.Empty);
        }
    }
    protected override StringBuilder CreatePaymentsString(ReceiptPayment payment)
    {
        return base.CreatePaymentsString(payment);
    }
    /// <summary>
    /// Writes one payment of the running Total under a fixed payment label, followed by the "ER/"
    /// end command on a new line.
    /// </summary>
    private StringBuilder CreatePaymentsString(List<ReceiptPayment> receiptPayments)
    {
        //CR/t1/.../tn (1..4 payment types)
        var end = "\r\nER/";
        return new StringBuilder("CR/1/" + Total.ToString("N2", cult) + "/ΜΕΤΡΗΤΑ" + end);
    }
    protected override StringBuilder CreateZCommandString()
    {
        return base.CreateZCommandString();
    }
    /// <summary>
    /// Emits nothing when DiscountTotal is zero or negative.
    /// </summary>
    protected override StringBuilder CreateDiscountTotalString()
    {
        //TE/totaldisc
        StringBuilder resp = new StringBuilder();
        if (DiscountTotal > 0)
            resp.AppendLine($"TE/{Convert.ToDecimal(DiscountTotal).ToString("N2", cult)}");
        return resp;
    }
    public override async Task<FiscalError> SendReceiptAsync(Receipt receipt)
    {
        StringBuilder receiptString = new StringBuilder();
        // DiscountTotal starts from the receipt-level discount, and each item line then adds its
        // own discount, so the TE line carries both.
        Total = 0;
        DiscountTotal = receipt.DiscountAmountOnTotal;
        var array = receipt.Items;
        foreach (var item in array)
        {
            receiptString.Append(CreateReceiptItemString(item));
        }
        receiptString.Append(CreateDiscountTotalString());
        receiptString.Append(CreateFooterString(receipt.Footers));
        foreach (var payment in receipt.Payments)
        {
            receiptString.Append(CreatePaymentsString(payment));
        }
        if (await CreateFile(receiptString))
            return FiscalError.None;
        else
            return FiscalError.UnknownError;
    }
    /// <summary>
    /// Overwrites any file at the chosen path and writes the encoded text. Any exception, from the
    /// path, the delete or the write, returns false, which SendReceiptAsync reports as
    /// UnknownError.
    /// </summary>
    protected override async Task<bool> CreateFile(StringBuilder text)
    {
        try
         {
            // Successive receipts land in different files when the path has a "*".
            string FilePath = NewFilePath();
            if (File.Exists(FilePath)) File.Delete(FilePath);
            using (var fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
            {
                var buffer = this.Encoding.GetBytes(text.ToString());
                 await fs.WriteAsync(buffer, 0, buffer.Length);
                 await fs.FlushAsync();
            }
            return true;
        }
        catch (Exception )
        {
            return false;
        }        
    }
}

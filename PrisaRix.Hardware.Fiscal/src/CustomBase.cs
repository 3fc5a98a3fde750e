/*
 * Sends receipts, Z reports and single fiscal operations to a printer as numbered text frames over
 * TCP. Each public operation builds a payload that starts with a group digit and a three-digit
 * command, then hands it to SendCommandAsync. An empty reply, or one containing "ERR", counts as
 * failure and is mapped through GetFiscalError. SendCommandAsync frames the payload with
 * CreateCommandBuffer, which advances the shared frameCounter field, then writes the frame and
 * waits for an ACK byte and an ETX-ended reply. OpenAsync must run before any command, because it
 * creates the communicator that this send path uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Logging;

namespace PrisaRix.Hardware.Fiscal;

/// <summary>
/// Drives a printer over TCP with framed text commands; every command goes through
/// SendCommandAsync, which returns an empty string on any failure; callers treat an empty reply
/// as an error, just like an "ERR" reply.
/// </summary>
public class CustomBase : IFiscalPrinter, IDisposable, IRawFiscalPrinter
{
    /// <summary>
    /// Standard ASCII control codes: STX opens every outgoing frame, ETX closes it and ends a
    /// reply, and ACK is the byte awaited before a reply is read.
    /// </summary>
    private const byte ACK = 6;
    private const byte ETX = 3;
    private const byte STX = 2;

    private readonly string ip;
    private readonly int port;
    /// <summary>
    /// Two-digit sequence number placed in every frame. It starts at 0, so the first frame carries
    /// 01, and it wraps from 99 back to 01.
    /// </summary>
    private byte frameCounter;
    /// <summary>
    /// Null until OpenAsync creates it; every command goes through it.
    /// </summary>
    private TCPCommunicator communicator;

    static CustomBase()
    {
        // windows-1253 comes from the code-pages provider, which .NET does not register by itself.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    internal CustomBase(string ip, int port)
    {
        this.ip = ip;
        this.port = port;
    }

    /// <summary>
    /// Not supported: reading this property always throws.
    /// </summary>
    public string LastCommandError => throw new NotSupportedException();

    /// <summary>
    /// If printer supports print of full invoice or must be seperate with gasPos invoice.
    /// </summary>
    public virtual bool SupportsInvoice => false;

    /// <summary>
    /// Optional; only ZReportAsync writes to it.
    /// </summary>
    public ILogger Logger { get; set; }

    public Task CloseAsync()
    {
        communicator?.Close();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        communicator?.Dispose();
    }

    public Task<FiscalError> FiscalReportAsync(int fromZ, int toZ)
    {
        throw new NotSupportedException();
    }

    public Task<FiscalError> FiscalReportAsync(DateTime from, DateTime to)
    {
        throw new NotSupportedException();
    }

    public Task<string> GetVersionAsync()
    {
        return Task.FromResult(string.Empty);
    }

    public Task<bool> OpenAsync()
    {
        // ??= keeps one communicator per instance, so opening again after CloseAsync restarts the
        // same object with the same address; StartAsync is given 2000.
        communicator ??= new TCPCommunicator(ip, port, null);
        return communicator.StartAsync(2000);
    }

    public Task OpenDrawerAsync()
    {
        return Task.CompletedTask;
    }

    public Task<IEnumerable<FiscalDepartment>> ReadFiscalDepartmentsAsync()
    {
        return Task.FromResult(Enumerable.Empty<FiscalDepartment>());
    }

    public Task<IEnumerable<FiscalHeaderLine>> ReadFiscalHeadersAsync()
    {
        return Task.FromResult(Enumerable.Empty<FiscalHeaderLine>());
    }

    /// <summary>
    /// The caller's text becomes the payload of a full frame, so it should hold only group digit,
    /// command and fields, without STX, frame number, checksum or ETX. The result is the raw reply,
    /// or an empty string on failure.
    /// </summary>
    public async Task<string> SendRawCommandAsync(string command)
    {
        return await SendCommandAsync(new StringBuilder(command));
    }

    public virtual async Task<FiscalError> SendReceiptAsync(Receipt receipt)
    {
        try
        {
            // Items go out in order. The first item that fails stops the loop; the method then
            // waits 200 ms, sends a receipt cancel and returns that item's error without sending
            // anything else.
            var itemFaild = false;
            var itemSendResult = FiscalError.None;
            foreach (var item in receipt.Items)
            {
                itemSendResult = await SendReceiptItemAsync(item);
                if (itemSendResult != FiscalError.None)
                {
                    await Task.Delay(200);
                    itemFaild = true;
                    break;
                }
            }
            if (itemFaild)
            {
                await CancelAsync();
                return itemSendResult;
            }

            // Discount, footers and payments are sent without checking their results. Only item
            // failures, the close in TerminateReceipt and exceptions decide the returned value.
            if (receipt.DiscountAmountOnTotal > 0)
            {
                await SendDiscountOnTotalAsync(receipt.DiscountAmountOnTotal, receipt.DiscountDescOnTotal);
            }

            if (receipt.Footers.Count > 0)
            {
                await SendFootersAsync(receipt.Footers);
            }

            if (receipt.Payments.Count > 0)
            {
                foreach (var item in receipt.Payments)
                {
                    await SendPaymentAsync(item);
                }
            }
            else
            {
                // With no payments listed, CreateOnePaymentForReceipt (overridable) builds one
                // cash payment for the full item total.
                await SendPaymentAsync(CreateOnePaymentForReceipt(receipt));
            }

            return await TerminateReceipt();
        }
        catch (Exception)
        {
            // Any exception in the receipt sequence becomes UnknownError, while the single-command
            // methods return InternalError.
            return FiscalError.UnknownError;
        }
    }

    public Task<bool> TestAsync()
    {
        // Reports success without contacting the printer. Header and department writes below
        // return false and the reads return empty lists.
        return Task.FromResult(true);
    }

    public Task<bool> WriteFiscalDepartmentsAsync(IEnumerable<FiscalDepartment> fiscalDepartments)
    {
        return Task.FromResult(false);
    }

    public Task<bool> WriteFiscalHeadersAsync(IEnumerable<FiscalHeaderLine> fiscalHeaders)
    {
        return Task.FromResult(false);
    }

    public Task<FiscalError> XReportAsync()
    {
        throw new NotSupportedException();
    }

    public async Task<FiscalError> ZReportAsync()
    {
        try
        {
            // Payload "20021". ConfirmZReportAsync and RefuseZReportAsync send "20071" and "20070"
            // and report only whether the printer answered without "ERR".
            var reply = await SendCommandAsync(new StringBuilder("20021"));
            // An empty reply (timeout or write failure) counts as an error here and in the other
            // reply checks.
            if (reply.Length == 0 || reply.Contains("ERR"))
            {
                Logger?.LogEvent(GetType().Name + " ZReportAsync " + reply, LogType.Error, LogDirection.Output);
                return GetFiscalError(reply);
            }
            return FiscalError.None;
        }
        catch (Exception)
        {
            return FiscalError.InternalError;
        }
    }

    public async Task<bool> ConfirmZReportAsync()
    {
        var reply = await SendCommandAsync(new StringBuilder("20071"));
        if (reply.Length == 0 || reply.Contains("ERR"))
        {
            return false;
        }
        return true;
    }

    public async Task<bool> RefuseZReportAsync()
    {
        var reply = await SendCommandAsync(new StringBuilder("20070"));
        if (reply.Length == 0 || reply.Contains("ERR"))
        {
            return false;
        }
        return true;
    }

    public async Task<FiscalError> SendReceiptItemAsync(ReceiptItem receiptItem)
    {
        try
        {
            // The description is cut to its first 11 characters, so "FRESH ORANGE JUICE" is sent
            // as "FRESH ORANG".
            var descr = receiptItem.Descr;
            if (descr.Length > 11)
            {
                descr = descr.Substring(0, 11);
            }

            // Layout: "3", "202", one type digit (1 sale, 9 void, 4 return; any other type adds
            // none), two-digit department, two-digit description length, description, unit price
            // times 100 in 9 digits, quantity times 1000 in 7 digits. Example: a sale of 2 "MILK"
            // at 1.50 in department 1 gives "3202" "1" "01" "04" "MILK" "000000150" "0002000".
            var sendData = new StringBuilder(25 + descr.Length);
            sendData.Append("3"); //retailed group
            sendData.Append("202"); //command

            if (receiptItem.Type == ReceiptType.Sale)
            {
                sendData.Append(1.ToString("0"));
            }
            else if (receiptItem.Type == ReceiptType.Void)
            {
                sendData.Append(9.ToString("0"));
            }
            else if (receiptItem.Type == ReceiptType.Return)
            {
                sendData.Append(4.ToString("0"));
            }

            sendData.Append(receiptItem.Department.ToString("00"));
            sendData.Append(descr.Length.ToString("00"));
            sendData.Append(descr);
            // The format has no decimal point, so any fraction left after scaling is rounded away
            // rather than sent.
            sendData.Append((receiptItem.UnitPrice * 100).ToString("000000000"));
            sendData.Append((receiptItem.Qnt * 1000).ToString("0000000"));

            var reply = await SendCommandAsync(sendData);
            if (reply.Length > 0 && !reply.Contains("ERR"))
            {
                return FiscalError.None;
            }
            else
            {
                return GetFiscalError(reply);
            }
        }
        catch (Exception)
        {
            return FiscalError.InternalError;
        }
    }

    /// <summary>
    /// Used for cancel, discounts and surcharges. It sends the same "3202" command as an item line,
    /// followed by the FiscalOperationType number, the two-digit description length, the
    /// description (cut to 11 characters) and the amount times 100 in 9 digits, with no department
    /// or quantity. Percent values scale the same way, so 10 is sent as "000001000".
    /// </summary>
    protected async Task<FiscalError> SendFiscalOperationAsync(FiscalOperationType operationType, decimal amount, string descr)
    {
        try
        {
            if (descr.Length > 11)
            {
                descr = descr.Substring(0, 11);
            }

            var sendData = new StringBuilder(23);
            sendData.Append("3"); //retailed group
            sendData.Append("202"); //command
            sendData.Append(((int)operationType).ToString("0"));
            sendData.Append(descr.Length.ToString("00"));
            sendData.Append(descr);
            sendData.Append((amount * 100).ToString("000000000"));

            var reply = await SendCommandAsync(sendData);
            if (reply.Length > 0 && !reply.Contains("ERR"))
            {
                return FiscalError.None;
            }
            else
            {
                return GetFiscalError(reply);
            }
        }
        catch (Exception)
        {
            return FiscalError.InternalError;
        }
    }

    protected async Task CancelAsync()
    {
        // Sends type 8 with an empty description and zero amount: "32028" "00" "000000000".
        await SendFiscalOperationAsync(FiscalOperationType.ReceiptCancel, 0, "");
    }

    private enum OperationType
    {
        FiscalOperationWithQuantity = 0
    }

    public Task<FiscalError> SendDiscountOnTotalAsync(decimal amount, string discountDesc)
    {
        return SendFiscalOperationAsync(FiscalOperationType.Discount, amount, discountDesc);
    }


    public async Task<FiscalError> SendFootersAsync(List<ReceiptFooter> footers)
    {
        try
        {
            foreach (var item in footers)
            {
                // Each footer is sent as its own "3012" command with a style digit, the two-digit
                // text length and the text. Bold with DH gives 9, Bold alone 8, DW 5, DH alone 7,
                // otherwise 1. Only the DH styles cut the text to 42 characters, and they write
                // the cut text back into the caller's ReceiptFooter. The loop stops at the first
                // failing footer and returns its error.
                var sendData = new StringBuilder(7 + item.Text.Length);
                sendData.Append("3"); //retailed group
                sendData.Append("012"); //command

                if (item.Bold && item.DH)
                {
                    sendData.Append("9");
                    if (item.Text.Length > 42)
                    {
                        item.Text = item.Text.Substring(0, 42);
                    }
                }
                else if (item.Bold)
                {
                    sendData.Append("8");
                }
                else if (item.DW)
                {
                    sendData.Append("5");
                }
                else if (item.DH)
                {
                    sendData.Append("7");
                    if (item.Text.Length > 42)
                    {
                        item.Text = item.Text.Substring(0, 42);
                    }
                }
                else
                {
                    sendData.Append("1");
                }

                sendData.Append(item.Text.Length.ToString("00"));
                sendData.Append(item.Text);
                var reply = await SendCommandAsync(sendData);
                if (reply.Length == 0 || reply.Contains("ERR"))
                {
                    return GetFiscalError(reply);
                }
            }
            return FiscalError.None;
        }
        catch (Exception)
        {
            return FiscalError.InternalError;
        }
    }

    /// <summary>
    /// SendFiscalOperationAsync writes each value as a single digit, so every member here must stay
    /// below 10.
    /// </summary>
    protected enum FiscalOperationType
    {
        Sale = 1,
        ExtraCharge = 2,
        Discount = 3,
        Void = 4,
        VoidLastFiscal = 5,
        ExtraChargePercent = 6,
        DiscountPercent = 7,
        ReceiptCancel = 8,
        Returns = 9
    }

    public async Task<bool> SendPaymentAsync(ReceiptPayment payment)
    {
        try
        {
            // The description is cut to 22 characters on the caller's payment object itself.
            if (payment.Description.Length > 22)
            {
                payment.Description = payment.Description.Substring(0, 22);
            }

            // Layout: "3", "007", "01", "01", two-digit description length, description, amount
            // times 100 in 9 digits. The fixed fields are the same for every PaymentType. An empty
            // reply, an "ERR" reply or any exception gives false.
            var sendData = new StringBuilder(19 + payment.Description.Length);
            sendData.Append("3"); //retailed group
            sendData.Append("007"); //command
            sendData.Append("01"); //Payment
            sendData.Append("01"); //Type Payment Cash
            sendData.Append(payment.Description.Length.ToString("00"));
            sendData.Append(payment.Description);
            sendData.Append((payment.Amount * 100).ToString("000000000"));

            var reply = await SendCommandAsync(sendData);
            if (reply.Length == 0 || reply.Contains("ERR"))
            {
                return false;
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// If no payment is defined in Receipt then use this methods to create one.
    /// </summary>
    protected virtual ReceiptPayment CreateOnePaymentForReceipt(Receipt receipt)
    {
        // Amount is the plain sum of quantity times unit price, before any discount on total:
        // items 2 × 1.50 and 1 × 3.00 give 6.00.
        return new ReceiptPayment()
        {
            Amount = receipt.Items.Sum(x => x.Qnt * x.UnitPrice),
            Description = "ΜΕΤΡΗΤΑ",
            PaymentCode = "1",
            PaymentType = PaymentType.Cash
        };
    }

    /// <summary>
    /// Closing takes two steps, 011 and then 013; 013 is only sent if 011 got a reply without "ERR".
    /// </summary>
    protected async Task<FiscalError> TerminateReceipt()
    {
        var data = new StringBuilder(4);
        data.Append("3"); //retailed group
        data.Append("011"); //command

        var reply = await SendCommandAsync(data);
        if (reply.Length > 0 && !reply.Contains("ERR"))
        {
            //step 2 terminate receipt
            data.Clear();
            // The builder is cleared and reused, so the second frame carries only "3013", under
            // the next frame number.
            data.Append("3"); //retailed group
            data.Append("013"); //command

            reply = await SendCommandAsync(data);
            if (reply.Length > 0 && !reply.Contains("ERR"))
            {
                return FiscalError.None;
            }
            else
            {
                return GetFiscalError(reply);
            }
        }
        else
        {
            return GetFiscalError(reply);
        }

    }

    /// <summary>
    /// The payload is framed once, so each retry resends identical bytes with the same frame
    /// number. Each attempt writes the frame, waits for ACK and then for an ETX-ended reply, with
    /// 2000 given to each wait. A failed write returns empty at once, with no retry. A missing ACK
    /// or missing reply uses up one attempt: the default of 2 allows at most two writes, and 0 or 1
    /// allows one. Without OpenAsync the communicator is null, and the thrown exception is caught
    /// and gives an empty string.
    /// </summary>
    protected async Task<string> SendCommandAsync(StringBuilder data, byte retryTimes = 2)
    {
        try
        {
            var command = CreateCommandBuffer(data);
            byte retryCounter = 0;
            do
            {
                retryCounter++;
                if (await communicator.WriteAsync(command) == false)
                {
                    return string.Empty;
                }

                var ackBuff = await communicator.WaitReadForByteAsync(ACK, 2000);
                if (ackBuff != null && ackBuff.Length > 0)
                {
                    var replyBuff = await communicator.WaitReadForByteAsync(ETX, 2000);
                    if (replyBuff != null && replyBuff.Length > 0)
                    {
                        // The reply is decoded as ASCII, although the request went out in
                        // windows-1253, so reply bytes above 127 come back as '?'.
                        return Encoding.ASCII.GetString(replyBuff);
                    }
                    else if (retryCounter >= retryTimes)
                    {
                        return string.Empty;
                    }
                    continue;
                }
                else if (retryCounter >= retryTimes)
                {
                    break;
                }
            }
            while (true);
            return string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    #region  communication methods

    /// <summary>
    /// Frame layout: STX, two-digit frame number, byte 48, payload in windows-1253, two-digit
    /// checksum, ETX. STX is inserted at the front only after the checksum is computed, so the
    /// checksum covers number, byte 48 and payload, but neither STX nor ETX. Example: frame 01 with
    /// payload "3011" sums 48+49+48+51+48+49+49 = 342, giving checksum "42".
    /// </summary>
    private byte[] CreateCommandBuffer(StringBuilder data)
    {
        var buff = new List<byte>(data.Length + 7);
        frameCounter++;
        if (frameCounter > 99)
        {
            frameCounter = 1;
        }
        buff.AddRange(Encoding.ASCII.GetBytes(frameCounter.ToString("00")));
        buff.Add(48);
        // windows-1253 needs the code-pages encoding provider, registered in the static constructor.
        buff.AddRange(Encoding.GetEncoding("windows-1253")!.GetBytes(data.ToString()));
        buff.AddRange(CalcCheckSum(buff));
        buff.Add(ETX);
        buff.Insert(0, STX);
        return buff.ToArray();
    }

    private byte[] CalcCheckSum(List<byte> data)
    {
        // Adds all byte values into a long and keeps the last two decimal digits as two ASCII
        // digits, so a sum of 305 gives "05".
        long sum = 0;
        for (int i = 0; i < data.Count; i++)
        {
            sum += data[i];
        }
        sum = sum % 100;
        return Encoding.ASCII.GetBytes(sum.ToString("00"));
    }

    /// <summary>
    /// An empty reply means no answer and maps to InternalError. Otherwise the two characters right
    /// after the first "ERR" are parsed as a number: 16 gives PaperEnd, and any other value or
    /// unparsable text gives UnknownError. Fewer than two characters after "ERR" make Substring
    /// throw; every call in this file reaches it inside a try block that catches that.
    /// </summary>
    protected FiscalError GetFiscalError(string reply)
    {
        if (reply.Length == 0)
        {
            return FiscalError.InternalError;
        }
        if (byte.TryParse(reply.Substring(reply.IndexOf("ERR") + 3, 2), out var value))
        {
            if (value == 16)
            {
                return FiscalError.PaperEnd;
            }
        }
        return FiscalError.UnknownError;
    }

    #endregion

    /// <summary>
    /// These explicit IRawFiscalPrinter members turn the FiscalError result into true only for
    /// FiscalError.None.
    /// </summary>
    async Task<bool> IRawFiscalPrinter.SendDiscountOnTotalAsync(decimal amount, string discountDesc)
    {
        return await SendDiscountOnTotalAsync(amount, discountDesc) == FiscalError.None;
    }

    public async Task<bool> SendDiscountPercentOnTotalAsync(decimal percent, string discountDesc)
    {
        return await SendFiscalOperationAsync(FiscalOperationType.DiscountPercent, percent, discountDesc) == FiscalError.None;
    }

    public async Task<bool> SendDiscountPercentItemAsync(decimal percent, string discountDesc)
    {
        // Sends exactly the same frame as SendDiscountPercentOnTotalAsync. The other item and
        // on-total pairs for discounts and surcharges also send identical frames.
        return await SendFiscalOperationAsync(FiscalOperationType.DiscountPercent, percent, discountDesc) == FiscalError.None;
    }

    public async Task<bool> SendDiscountItemAsync(decimal amount, string discountDesc)
    {
        return await SendFiscalOperationAsync(FiscalOperationType.Discount, amount, discountDesc) == FiscalError.None;
    }

    public virtual Task<bool> SendCustomerAsync(ReceiptCustomer customer)
    {
        throw new NotSupportedException();
    }

    public async Task<bool> SendSurchargePercentItemAsync(decimal percent, string surchargeDesc)
    {
        return await SendFiscalOperationAsync(FiscalOperationType.ExtraChargePercent, percent, surchargeDesc) == FiscalError.None;
    }

    public async Task<bool> SendSurchargeOnTotalAsync(decimal amount, string surchargeDesc)
    {
        return await SendFiscalOperationAsync(FiscalOperationType.ExtraCharge, amount, surchargeDesc) == FiscalError.None;
    }

    public async Task<bool> SendSurchargeItemAsync(decimal amount, string surchargeDesc)
    {
        return await SendFiscalOperationAsync(FiscalOperationType.ExtraCharge, amount, surchargeDesc) == FiscalError.None;
    }

    async Task<bool> IRawFiscalPrinter.CancelAsync()
    {
        return await SendFiscalOperationAsync(FiscalOperationType.ReceiptCancel, 0, "") == FiscalError.None;
    }

    async Task<bool> IRawFiscalPrinter.SendFootersAsync(List<ReceiptFooter> footers)
    {
        return await SendFootersAsync(footers) == FiscalError.None;
    }

    public Task<bool> SendCommentsAsync(List<ReceiptFooter> comments)
    {
        // Reports success without sending anything, unlike SendFootersAsync.
        return Task.FromResult(true);
    }

    public async Task<bool> SendSurchargePercentOnTotalAsync(decimal percent, string surchargeDesc)
    {
        return await SendFiscalOperationAsync(FiscalOperationType.ExtraChargePercent, percent,surchargeDesc) == FiscalError.None;
    }

    /// <summary>
    /// Returns None without sending anything; the receipt is closed by TerminateReceipt inside
    /// SendReceiptAsync.
    /// </summary>
    public Task<FiscalError> EndReceiptAsync() => Task.FromResult(FiscalError.None);
}

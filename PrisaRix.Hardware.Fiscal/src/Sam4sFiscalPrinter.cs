/*
 * Talks to a Sam4s-style printer over an ICommunicator using a framed byte protocol. Each exchange
 * starts with a 0x05 enquiry that must get some reply. Then a request packet of 0x0f-terminated
 * fields plus a two-digit ASCII checksum is wrapped in byte 2 and byte 3 and sent, and the reply
 * is read up to byte 3. Only opening, the connection test and sending sale items do work; the
 * other IFiscalPrinter members, Dispose included, throw NotSupportedException. RequestPacket
 * builds outgoing frames and ReplyPacket checks incoming checksums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Logging;

namespace PrisaRix.Hardware.Fiscal;

public class Sam4sFiscalPrinter : IFiscalPrinter, IDisposable
{
    private readonly ICommunicator communicator;

    public int Timeout { get; set; } = 2000;

    public Sam4sFiscalPrinter(ICommunicator communicator)
    {
        this.communicator = communicator;
    }

    /// <summary>
    /// Reading this property or the next two throws, so callers must not probe them on this
    /// printer.
    /// </summary>
    public string LastCommandError => throw new NotSupportedException();

    public bool SupportsInvoice => throw new NotSupportedException();

    public ILogger Logger
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public Task CloseAsync()
    {
        throw new NotSupportedException();
    }

    public Task<bool> ConfirmZReportAsync()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Throws on every call, so wrapping the printer in a using block raises NotSupportedException
    /// when the block ends.
    /// </summary>
    public void Dispose()
    {
        throw new NotSupportedException();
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
        throw new NotSupportedException();
    }

    /// <summary>
    /// Starts the communicator only when it is not already open, and returns true whenever
    /// StartAsync does not throw.
    /// </summary>
    public async Task<bool> OpenAsync()
    {
        if (!communicator.IsOpen)
         await   communicator.StartAsync(Timeout);

        return true;
    }

    public Task OpenDrawerAsync()
    {
        throw new NotSupportedException();
    }

    public Task<IEnumerable<FiscalDepartment>> ReadFiscalDepartmentsAsync()
    {
        throw new NotSupportedException();
    }

    public Task<IEnumerable<FiscalHeaderLine>> ReadFiscalHeadersAsync()
    {
        throw new NotSupportedException();
    }

    public Task<bool> RefuseZReportAsync()
    {
        throw new NotSupportedException();
    }

    public Task<string> SendRawCommandAsync(string command)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Sends every item in turn without checking the results, then throws NotSupportedException, so
    /// the returned task always faults.
    /// </summary>
    public async Task<FiscalError> SendReceiptAsync(Receipt receipt)
    {
        foreach (var item in receipt.Items)
        {
            var itmError = await SendItemAsync(item);
        }

        throw new NotSupportedException();
    }

    private async Task<FiscalError> SendItemAsync(ReceiptItem item)
    {
        // Field order is request code 0x20, the character 'D', department, quantity, unit price,
        // line total, then byte 0x20. With format "###" a department of 5 is sent as "5" with no
        // padding, and 0 as an empty field.
        RequestPacket packet = new RequestPacket(0x20);
        packet.AddCharField('D');
        packet.AddIntField(item.Department, 3);
        packet.AddDecimalField(item.Qnt);
        packet.AddDecimalField(item.UnitPrice);
        packet.AddDecimalField(item.UnitPrice * item.Qnt);
        packet.AddByteField(0x20);
        // A null or empty reply means the enquiry or the read got nothing, and it maps to
        // CommunicationError.
        var respBuff = await SendPacketAsync(packet);
        if (respBuff != null && respBuff.Length > 0)
        {
            ReplyPacket r = new ReplyPacket(respBuff);
            if (!r.ConfirmChecksum())
            {
                communicator.Logger.LogEvent("received checksum not match with calculated", LogType.Low, LogDirection.In);
                return FiscalError.CommunicationError; 
            }
            // Checks run in order: checksum, then printer state, then reply code. Both Z report
            // codes map to ZRequired.
            if (!r.PrinterOk)
            { 
                return FiscalError.PaperEnd; 
            }
            if (r.ReplyCode == ErrorCode.ZReport)
                return FiscalError.ZRequired;
            else if (r.ReplyCode == ErrorCode.ZReport2Days)
                return FiscalError.ZRequired;
            else if (r.ReplyCode != ErrorCode.NoError)
                return FiscalError.UnknownError;
            else
                return FiscalError.None;
        }
        else
            return FiscalError.CommunicationError; 
    }

    /// <summary>
    /// Succeeds when the printer answers the enquiry byte; no packet is sent.
    /// </summary>
    public async Task<bool> TestAsync()
    {
        return await ExecuteEnquireAsync();
    }

    public Task<bool> WriteFiscalDepartmentsAsync(IEnumerable<FiscalDepartment> fiscalDepartments)
    {
        throw new NotSupportedException();
    }

    public Task<bool> WriteFiscalHeadersAsync(IEnumerable<FiscalHeaderLine> fiscalHeaders)
    {
        throw new NotSupportedException();
    }

    public Task<FiscalError> XReportAsync()
    {
        throw new NotSupportedException();
    }

    public Task<FiscalError> ZReportAsync()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns null without writing the packet when the enquiry goes unanswered.
    /// </summary>
    private async Task<byte[]> SendPacketAsync(RequestPacket packet)
    {
       
        if (!await ExecuteEnquireAsync())
            return null;
        
        // The checksum is appended before byte 2 and byte 3 are added, so it covers only the
        // request code and the fields. The returned list is the packet's own buffer, so this
        // insert and add change the packet itself.
        var buff = packet.ClosePacketAndGetBuffer();
        buff.Insert(0, 2);
        buff.Add(3);
        // Stale input is discarded so the read that follows sees only this reply.
        await communicator.DiscardInBufferAsync();
        await communicator.WriteAsync(buff.ToArray());        
        return await communicator.WaitReadForByteAsync(3, Timeout); 
    }

    private async Task<bool> ExecuteEnquireAsync()
    {
        await communicator.DiscardInBufferAsync();
        await communicator.WriteAsync(new byte[] { 0x05 });
        
        // Any non-empty read within Timeout counts as an answer; its content is not checked.
        var b = await communicator.WaitReadAsync(6, Timeout);
        if (b != null && b.Length > 0)
            return true;

        communicator.Logger.LogEvent("enquire faild", LogType.Low, LogDirection.In);
        return false;
    }

    private class Header
    {
        public int EcrNo { get; set; }
        public int ClerkNo { get; set; }
        public int SeqNo { get; set; }
        public int LastReceiptNo { get; set; }
        public int LastZNo { get; set; }
        public DateTime LastZDate { get; set; }
        public TimeSpan LastZTime { get; set; }
    }

    private class RequestPacket
    {
        /// <summary>
        /// Each field, the request code included, is followed by a 0x0f separator; e.g. code 0x20
        /// and char 'D' give bytes 20 0F 44 0F.
        /// </summary>
        private List<byte> buff;

        public RequestPacket(byte requestCode)
        {
            buff = new List<byte>();
            buff.Add(requestCode);
            buff.Add(0x0f);

        }

        public void AddByteField(byte b)
        {
            buff.Add(b);
            buff.Add(0x0f);
        }

        public void AddCharField(char c)
        {
            buff.Add((byte)c);
            buff.Add(0x0f);
        }

        public void AddDecimalField(decimal dec)
        {
            // The invariant culture keeps the decimal point as "." whatever the machine culture;
            // e.g. 2.5m gives "2.5".
            buff.AddRange(Encoding.ASCII.GetBytes(dec.ToString(CultureInfo.InvariantCulture)));
            buff.Add(0x0f);
        }

        public void AddIntField(int num, int size)
        {
            // The custom '#' format adds no padding and does not cut longer numbers, so 1234 with
            // size 3 still gives "1234".
            if (size > 1)
                buff.AddRange(Encoding.ASCII.GetBytes(num.ToString(new string('#', size))));
            else
                buff.AddRange(Encoding.ASCII.GetBytes(num.ToString()));
            buff.Add(0x0f);
        }

        private byte[] CalcCheckSum()
        {
            int sum = 0;
            for (int i = 0; i < buff.Count; i++)
            {
                sum += buff[i];
            }
            // The byte sum mod 100, written as two decimal digits; e.g. a sum of 407 gives "07", and a
            // sum of 400 gives "00".
            sum = (sum % 100);
            return Encoding.ASCII.GetBytes(sum.ToString("00"));
        }

        /// <summary>
        /// Appends the checksum each time it is called, so a packet should be closed once.
        /// </summary>
        public List<byte> ClosePacketAndGetBuffer()
        {
            buff.AddRange(CalcCheckSum());
            return buff;
        }
    }

    private class ReplyPacket
    {
        private readonly byte[] reply;

        public ReplyPacket(byte[] reply)
        {
            this.reply = reply;
        }

        public ErrorCode ReplyCode { get; set; }
        public bool PrinterOk { get; set; }
        public bool FiscalOk { get; set; }


        /// <summary>
        /// Takes the two bytes before the first byte 3 as the received checksum; a reply without a
        /// byte 3 makes the index negative and throws.
        /// </summary>
        public bool ConfirmChecksum()
        {
            int ix = Array.IndexOf(reply, (byte)3);
            byte[] buff = new byte[] { reply[ix - 2], reply[ix - 1] };
            return buff.SequenceEqual(CalcCheckSum());
        }

        private byte[] CalcCheckSum()
        {
            int sum = 0;

            // Sums from the first byte 2, inclusive, through the byte before the two checksum
            // digits. E.g. bytes 02 41 0F '1' '2' 03 sum 02+41+0F = 82, giving "82".
            int startIndex = Array.IndexOf(reply, (byte)2);
            int stopIndex = Array.IndexOf(reply, (byte)3);
            if (stopIndex > -1)
                stopIndex -= 3;
            for (int i = startIndex; i <= stopIndex; i++)
            {
                sum += reply[i];
            }
            sum = (sum % 100);
            return Encoding.ASCII.GetBytes(sum.ToString("00"));
        }
    }

    /// <summary>
    /// Reply codes are hexadecimal. NoSaleItems and FiscalMemoryDisconnect share 0x27, so a reply
    /// of 0x27 matches both names.
    /// </summary>
    private enum ErrorCode
    {
        NoError = 0x00,
        TaxError = 0x01,
        PLUIndexError = 0x02,
        ClerkError = 0x03,
        PacketDataErr = 0x04,
        SequenceErr = 0x05,
        NoCommand = 0x07,
        Inactive = 0x08,
        ValueOutOfRange = 0x09,
        InvalidFunction = 0x10,
        SubtotalRequired = 0x11,
        SDCardFull = 0x14,
        MemoryFull = 0x15,
        EJBuffFull = 0x16,
        NoLogo = 0x17,
        ZReport = 0x18,
        WrongAmount = 0x20,
        RTCError = 0x21,
        CountOrAmountOutOfRange = 0x22,
        ZReport2Days = 0x25,
        NoSaleItems = 0x27,
        FiscalMemoryDisconnect = 0x27
    }
}

/*
 * Sends request frames to the fiscal device over an ICommunicator and waits for its reply, one
 * exchange at a time under SendLockSemaphore. A request goes through an optional ENQ/ACK
 * handshake. SendFrameAsync then writes only the frame's data fields, with STX, a two-digit
 * checksum and the end marker; the header is not written. The manager then waits for the ACK byte,
 * collects reply bytes up to the end marker and splits them into fields. For replies with more
 * than one field it records the reply code and status. Failures return null rather than throwing.
 */
using System.Threading.Tasks;
using System.Threading;
using PrisaRix.Hardware.Logging;
using System.IO;
using System;
using System.Linq;
using System.Collections.Generic;

namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    public class Micrelec2NETCommunicationManager : ICommunicationManager, IDisposable
    {
        /// <summary>
        /// Κανάλι επικοινωνίας με το φορολογικό
        /// </summary>
        private ICommunicator comm;
        /// <summary>
        /// When set, a reply whose ErrorCode equals this value is dropped and the wait goes on
        /// until the timeout; null turns this off.
        /// </summary>
        public int? BusyErrorCode { get; set; } = null;

        /// <summary>
        /// Επιστρέφει τον τελευταίο αποδεκτό κωδικό λάθους που στάλθηκε από το φορολογικό.
        /// Όταν λαμβάνεται ERRORCODE_BUSY, δε δηλώνεται μέσω της LAST_REPLY_CODE για να αποφευχθεί κακή αποδοχή του τερματικού
        /// </summary>
        public int LastReplyCode { get; internal set; } = 0;


        public Status1 Status1 { get; set; }
        public Status2 Status2 { get; set; }
        
        /// <summary>
        /// Επιστρέφει ή ορίζει το χρόνο αναμονής απάντησης του φορολογικού .
        /// </summary>
        public int Timeout { get; set; }
        public byte RetryRequestFrameCount { get; set; } = 6;
        public SemaphoreSlim SendLockSemaphore { get; } = new SemaphoreSlim(1, 1);
        /// <summary>
        /// If true an ENQ-ACK exchange precedes each request
        /// </summary>
        public bool RequireENQ_ACK { get; set; } = true;
        /// <summary>
        /// If true  the STX(0x02) and ETX(0x03) is mandatory, otherwise it is optional
        /// </summary>
        public bool RequireSTX_ETX { get; set; } = true;
        /// <summary>
        /// If true the reception of ACK(0x06) is required before reading the reply
        /// </summary>
        public bool RequireAcks { get; set; } = true;
        public ILogger Logger { get => comm.Logger;
            set => comm.Logger=value;
        }

        /// <summary>
        /// defaultTimeout is in milliseconds and becomes Timeout, which the single-argument
        /// SendRequestAsync uses.
        /// </summary>
        public Micrelec2NETCommunicationManager(ICommunicator communicator, int defaultTimeout= 800 )
        {
            comm = communicator;
            this.Logger = communicator.Logger;
            this.Timeout = defaultTimeout;
        }
        public async Task<ReplyFrame> SendRequestAsync(RequestFrame requestFrame)
        {
            return await SendRequestAsync(requestFrame,this.Timeout);
        }
/// <summary>
/// Αποστολή Request
/// </summary>
/// <param name="requestFrame">Request</param>
/// <param name="timeout">Χρόνος αναμονής απάντησης σε msec</param>
        public async Task<ReplyFrame> SendRequestAsync(RequestFrame requestFrame, int timeout)
        {
            // Only one exchange runs at a time; the finally block releases the lock on every path,
            // including exceptions.
            await SendLockSemaphore.WaitAsync();
            try
            {
                short retryCnt = 0;
                if (RequireENQ_ACK && retryCnt == 0)
                {
                    // Up to four ENQ attempts are made 100 ms apart: the first call, then three
                    // retries. If all of them fail, the frame is still sent.
                    while (await SendENQ() == false && retryCnt < 3)
                    {
                        await Task.Delay(100);
                        retryCnt += 1;
                    }
                }

                if (await SendFrameAsync(requestFrame))
                {
                    // The reply wait is measured from here; the loop condition is checked only
                    // after each WaitDataAsync, which may itself last up to timeout.
                    DateTime sentTime = System.DateTime.Now;
                    do
                    {
                        //Αναμονή της απάντησης
                        if (await WaitDataAsync(1, timeout))
                        {

                            //πρώτα περιμένουμε μήνυμα με 1 byte ACKNOWLEDGE
                            bool receivedHeader = false;
                            if (RequireAcks)
                            {
                                // A byte other than 6 (ACK) is consumed and logged, and the loop
                                // goes round to wait again.
                                var headerResult = await comm.ReadByteAsync();
                                receivedHeader = (headerResult == 6);
                                if (!receivedHeader) Logger?.LogEvent($"waiting 6. Received {headerResult}",LogType.Error, LogDirection.In);
                            }
                            else
                            {
                                // Without acks, more than two buffered bytes count as the start of
                                // a reply.
                                receivedHeader = comm.BytesToRead > 2;
                                if(!receivedHeader) Logger?.LogEvent($"<=4 bytes only received", LogType.Error, LogDirection.In);
                            }

                            //Δεδομένα
                            if (receivedHeader)
                            {
                                var replydata = await ReceiveDataAsync(timeout);
                                if (replydata != null)
                                {
                          
                                    Logger?.LogEvent(replydata.ToString(), LogType.Protocol,LogDirection.Out);
                                    var reply = new ReplyFrame(null) { Data = replydata };

                                    if (replydata.Fields.Count > 1)
                                    {
                                        // continue jumps to the loop condition, so a busy reply
                                        // restarts the wait while time remains and leaves
                                        // LastReplyCode and the statuses untouched.
                                        if (BusyErrorCode != null && reply.ErrorCode == BusyErrorCode.Value) continue;
                                        LastReplyCode = reply.ErrorCode;
                                        Status1 = reply.Stat1;
                                        Status2 = reply.Stat2;
                                    }

                                    return reply;
                                }
                                else
                                {
                                    // A reply that failed to arrive or to parse is answered with
                                    // NAK, and the request ends with null.
                                    await SendNAK();
                                    return null;
                                }
                            }

                        }

                    } while ((System.DateTime.Now.Subtract(sentTime).TotalMilliseconds < timeout));
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                SendLockSemaphore.Release();
            }
        }

        /// <summary>
        /// Sums every field's bytes plus 47 per '/' separator, then adds 43605 when the sum is
        /// non-zero; an empty or all-zero sum returns 0. Two fields 'A' and 'B' give 65+47+66+47 =
        /// 225, then 43830.
        /// </summary>
        private ushort CalculateChecksum(RequestFrame reqFrame)
        {
            ushort sum = 0;
            foreach (var t in reqFrame.Data.Fields)
            {
                sum += t.SumAllBytes();
                sum += 47;
            }

            if ((sum != 0))
            {
                return (ushort)(sum + 43605);
            }
            else
            {
                return 0;
            }
        }

        private async Task<bool> SendENQ()
        {
            try
            {
                // Dropping stale input first keeps an old byte from being read as the reply to
                // this ENQ.
                await comm.DiscardInBufferAsync();
                var WriteSuccess = await comm.WriteAsync(new byte[] { OrderTerminal2FiscalMicrelecElectronics.MessageExchangeControlCodes.ENQ }, 0, 1);
                if (WriteSuccess)
                {
                    await comm.FlushAsync();
                    // Waits a fixed one second for the single answer byte; only 6 (ACK) counts as
                    // success.
                    if (await WaitDataAsync(1, 1000))
                    {
                        var result=await comm.ReadByteAsync();
                        return result == 6;
                    }
                    else
                    {
                        Logger?.LogEvent("sendENQ timeout", LogType.Error, LogDirection.Info);
                        return false;
                    }
                }
                else
                {
                    Logger?.LogEvent("sendENQ write failure", LogType.Error, LogDirection.Info);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger?.LogEvent("sendENQ failure "+ex.Message, LogType.Error, LogDirection.Info);
                return false;
            }
        }

        private async Task<FrameData> ReceiveDataAsync(int timeout)
        {
            try
            {
                // At least three bytes must arrive within timeout before reading starts.
                if (await WaitDataAsync(3, timeout))
                {
                    List<byte> receivedbytes = new List<byte>(50);
                    //Αναμονή για STX - Βγάζει απ τo buffer όσα πριν έρθουν

                    if (RequireSTX_ETX)
                    {
                        // Bytes before STX (2) are discarded; this loop ends only when
                        // ReadByteAsync returns 2 or throws.
                        while (await comm.ReadByteAsync() != 2)
                        {
                        }
                    }

                    byte receivedbyte = 0;
                    comm.MultiReadBytes = true;
                    //== Δεχόμαστε bytes μέχρι να εντοπίσουμε είτε ETX είτε ENQ είτε EOT
                    do
                    {
                        receivedbyte = (byte)(await comm.ReadByteAsync());
                        //Ignore signals from transmission confirmation
                        switch (receivedbyte)
                        {
                            case OrderTerminal2FiscalMicrelecElectronics.MessageExchangeControlCodes.EXTENDED_END:
                            case OrderTerminal2FiscalMicrelecElectronics.MessageExchangeControlCodes.ENQ:
                            case OrderTerminal2FiscalMicrelecElectronics.MessageExchangeControlCodes.EOT: break;
                            default: receivedbytes.Add(receivedbyte); break;
                        }
                    } while (receivedbyte != OrderTerminal2FiscalMicrelecElectronics.MessageExchangeControlCodes.EXTENDED_END);
                    comm.MultiReadBytes = false;

                    // Parse splits at '/', so any bytes after the last '/' become a final field.
                    return FrameData.Parse(receivedbytes.ToArray());
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Πόσο περιμένει μέχρι να έρθει ο ελάχιστος αριθμός  bytes που ζητάμε
        /// </summary>
        private async Task<bool> WaitDataAsync(int minbytes, int timeout)
        {
            DateTime startWait = DateTime.Now;
            // Polls every 5 ms until enough bytes are buffered or the timeout passes; the count is
            // checked again after the loop, so bytes that arrive at the last moment still count.
            while (comm.BytesToRead < minbytes & DateTime.Now.Subtract(startWait).TotalMilliseconds < timeout)
            {
                await Task.Delay(5);
            }
            if (comm.BytesToRead == 0) Logger?.LogEvent("NO bytes received", LogType.Error, LogDirection.Out);
            return comm.BytesToRead >= minbytes;
        }

        private async Task<bool> SendFrameAsync(Frame fr)
        {
            try
            {
                Logger?.LogEvent(fr.Data.ToString(), LogType.Protocol, LogDirection.Info);
                // The capacity is only an initial size: the data length with separators plus two
                // checksum digits; STX and the end marker make the stream grow.
                using (var mem = new MemoryStream(fr.Data.GetDataLength() + 2))
                {

                    if(RequireSTX_ETX) mem.WriteByte(2);
                    await fr.Data.WriteToStreamAsync(mem);
                    // Checksum trace: fields 'A' (65) and '12' (49+50) sum to 164, and 2 × 47 for
                    // the separators gives 258, hex '102'. Its last two hex digits '02' give 2,
                    // and 2 % 100 is sent as the ASCII digits '02'. Keeping the last two hex
                    // digits keeps the low byte, so the value is 0–255 before the % 100.
                    int cs = fr.Data.Fields.Sum(x=>x.SumAllBytes());
                    cs+= fr.Data.Fields.Count * 47;
                    //Keep last byte
                    string csHex = cs.ToString("X");
                    cs = int.Parse(csHex.Substring(csHex.Length - 2), System.Globalization.NumberStyles.HexNumber);
                    var checksumDigits = System.Text.Encoding.ASCII.GetBytes((cs % 100).ToString("D2"));
                    await mem.WriteAsync(checksumDigits, 0, 2);
               
                    if (RequireSTX_ETX) mem.WriteByte(OrderTerminal2FiscalMicrelecElectronics.MessageExchangeControlCodes.EXTENDED_END);
                    var ByteToSend = mem.ToArray();
                    // true is returned unless an exception is thrown, and an exception turns into
                    // false.
                    await comm.WriteAsync(ByteToSend, 0, ByteToSend.Length);

                    await comm.FlushAsync();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Υπολογισμός CheckSum για το frame με ουρά 2  bytes
        /// </summary>
        private byte[] CalcCheckSum(byte[] aByte)
        { try
            {
                // The decimal sum of all bytes is kept to its last two decimal digits, so bytes
                // summing to 258 give '58'; an exception yields two zero bytes.
                long Mysum = 0;
                int i;
                for (i = 0; i < aByte.Length; i++)
                {
                    Mysum += aByte[i];
                }
                return System.Text.Encoding.ASCII.GetBytes((Mysum % 100).ToString("D2"));
            }
            catch (Exception ex)
            {
                return new byte[2];
            }
        }
        private async Task SendNAK()
        {
            try
            {
                // Byte 21 is the ASCII NAK; failures are swallowed so a NAK error never replaces
                // the null result.
                await comm.WriteAsync(new byte[] { 21 }, 0, 1);
                await comm.FlushAsync();
            }
            catch (Exception ex)
            {

            }
        }
        public bool IsOpen()
        {
            return comm.IsOpen;
        }

        public async Task<bool> OpenAsync()
        {
            return await comm.StartAsync(3000);
        }

        public void Close()
        {
            comm.Close();
        }

        public void Dispose()
        {
            // Disposes the communicator, which the manager holds and closes as its own.
            comm?.Dispose();
        }
    }

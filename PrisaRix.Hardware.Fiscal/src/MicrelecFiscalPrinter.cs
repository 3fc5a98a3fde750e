/*
 * Drives a fiscal receipt printer through an ICommunicationManager. Each operation builds a
 * RequestFrame from a one-character command and an ordered list of FrameDataField values, sends it
 * with SendRequestAsync, and mostly judges success by ReplyCodeOK on the reply. SendReceiptAsync
 * runs a whole sale in a fixed order: items (each with its optional discount), an optional
 * discount on the total, up to three footers, then payments. When a step is refused it sends the
 * cancel command and reports paper end or an unknown error from the manager's status. The report,
 * header-write, drawer, version and raw-command methods each send one request, while reading
 * departments takes one request for the VAT rates plus one per department. The communication
 * manager is the only shared state; the constructor hands it the busy error code, and Open, Close
 * and Dispose pass straight through to it.
 */
using PrisaRix.Hardware.Logging;
using PrisaRix.Hardware.Fiscal.MicrelecProtocol;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Fiscal
{
    /// <summary>
    /// The virtual members (SupportsInvoice, Timeout, SendReceiptAsync, ZReportAsync,
    /// SendFootersAsync, CreateOnePaymentForReceipt and SendCustomerAsync) and the protected fields
    /// are what a derived printer class can change.
    /// </summary>
    public class MicrelecFiscalPrinter : IFiscalPrinter, IDisposable, IRawFiscalPrinter
    {
        /// <summary>
        /// Every request goes through this manager; it is set once by the constructor, and this
        /// object owns it, since Dispose disposes it.
        /// </summary>
        protected ICommunicationManager communicationManager;

        /// <summary>
        /// Length limit for item descriptions and comments in SendReceiptItemAsync; with the
        /// default of 20, a 25-character description is sent as its first 20 characters.
        /// </summary>
        protected int MaxDescrLen = 20;
        /// <summary>
        /// Milliseconds waited before the footer frame in SendReceiptAsync, only when the receipt
        /// has footers; zero or less skips the wait.
        /// </summary>
        protected int SleepBeforeFooter = 200;
        /// <summary>
        /// Milliseconds waited before each item frame, the first one included, so a 5-item receipt
        /// spends at least 250 ms in these waits with the default of 50; zero or less sends items
        /// back to back.
        /// </summary>
        public int DelayBetweenItems = 50;

        /// <summary>
        /// Reply code the device uses for busy, the ERR - 26 line of the error text below. The
        /// constructor copies it to the manager's BusyErrorCode once, so changing this field
        /// afterwards has no effect there.
        /// </summary>
        protected int DeviceBusyErrorCode = 26;
        /// <summary>
        /// Reply code that the X and Z report methods compare with ErrorCode to tell paper end (the
        /// ERR - 44 line below) from other failures; the receipt path reads Status1 instead.
        /// </summary>
        protected int PaperEndErrorCode = 44;
        private static string Errors = @"ERR - 1 The protocol command expects more fields 
ERR - 2 A protocol command field is longer than expected 
ERR - 3 A protocol command filed is smaller than expected 
ERR - 4 Check the protocol command fields 
ERR - 5 Check the protocol command fields 
ERR - 6  The protocol command is not supported 
ERR - 7  The PLU code doesn’t exist 
ERR - 8 The DPT Code doesn’t exist 
ERR - 9 Wrong VAT code 
ERR - 10 The Clerk’s index number doesn’t exist 
ERR - 11 Wrong Clerk’s password 
ERR - 12 The payment code doesn’t exist 
ERR - 13 The requested Fiscal record doesn’t exist 
ERR - 14 The requested Fiscal record type doesn’t exist 
ERR - 15 Printing type Error 
ERR - 16 The day is open, issue a Z- Report first 
ERR - 17 Disconnect Jumpers first 
ERR - 18 Wrong TIME, not allowed operation  
ERR - 19 CAN NOT PERFORM SALES 
ERR - 20 A transaction is open, close the transaction first 
ERR - 21 Receipt in Payment 
ERR - 22 CASH IN/OUT transaction in progress 
ERR - 23 Wrong VAT rate 
ERR - 24 Price Error 
ERR - 25 The online communication of the ECR is ON 
ERR - 26 The ECR is busy, try again later 
ERR - 27 Invalid sales operation 
ERR - 28 Invalid Discount/Markup type 
ERR - 29 No more headers can be programmed 
ERR - 30 A user’s report is open 
ERR - 31 A user’s report is open 
ERR - 32 The Fiscal Memory has no transactions 
ERR - 33 Discount/Markup index number Error 
ERR - 34 You can’t program any more PLUs 
ERR - 35 Error in BMP Data 
ERR - 36 The BMP index number doesn’t exist 
ERR - 37 The category index number doesn’t exist 
ERR - 38 Printer ID index Error 
ERR - 39 Error printing type 
ERR - 40 Unit ID index Error 
ERR - 41 No more sales can be performed 
ERR - 42 Keyboard Error-or keyboard disconnected 
ERR - 43 Battery Error. 
ERR - 44 Paper end. 
ERR - 45 Error with the cutter. 
ERR - 46 The printer is disconnected. 
ERR - 47 Printer overheated. 
ERR - 48 The fiscal memory is offline. 
ERR - 49 Fatal Error. 
ERR -50 Jumpers are still ON. 
ERR -51 The printer’s cover is open. 
ERR -52 No more VATs can be programmed 
ERR - 53 No more lines. 
ERR -54 Into Menu. 
ERR - 55 No Ticket Discount. 
ERR - 56 Not supported. 
ERR - 57 Access not allowed for current clerk. 
ERR - 58 Wrong Baud Rate. 
ERR -60 Inactive PLU. 
ERR -61 Fiscal Memory is full. 
ERR -62 Wrong Coupon Index 
ERR -63 Larger Quantity Value than the one allowed. 
ERR -64 Inactive payment type. 
ERR -65 Inactive DPT. 
ERR -66 No more Stock 
ERR -67 Serial port error 
ERR -68 Cannot open Drawer. 
ERR -69 Open ticket 
ERR -70 There is not an open receipt. 
ERR -71 Error in SD reports. 
ERR -72 Inactive ticket 
ERR -73 Wrong coupon 
ERR -74 Discount/Markup limit is exceeded. 
ERR -75 Zero Discount/Markup. 
ERR -76 Description is blank. 
ERR -77 Wrong barcode 
ERR -78 Wrong Key code. 
ERR -79 EJ Transfer 
ERR -81 The SD is full. 
ERR -82 The SD is old. 
ERR -83 Negative Receipt total. 
ERR -84 Clientindex Error 
ERR -85 Wrong Client code. 
ERR -86 Out of limits bonus. 
ERR -87 Wrong Promotion link index. 
ERR -88 WORD NOT ALLOWED 
ERR -89 Error in barcode data. 
ERR -90 Change is not allowed for this Payment type. 
ERR -91 Must insert the payment amount. 
ERR -92 Same Header lines. 
ERR -93 In Error Message. 
ERR -94 Not found SD data. 
ERR -95 There is no more data to read from SD. 
ERR -96 Set the limit to read SD data. 
ERR -97 Receipt sales amount exceeded. 
ERR -98 Daily sales amount exceeded. 
ERR -99 The SD is full. 
ERR -100 Wrong ticket index 
ERR -101 Fiscal Communication problem. 
ERR -102 Cannot transfer payment amount 
ERR -104 LCD disconnection 
ERR -105 SD disconnection 
ERR -106 Battery Error 
ERR -107 NAND Memory full 
ERR -108 Wrong TIN 
ERR -109 Empty EJ 
ERR -110 Invalid IP 
ERR -111 Invalid refund 
ERR -112 Invalid void 
ERR -113 Exceed amount limit 
ERR -114 Null header 
ERR -115 Inactive clerk 
ERR -116 Barcode error 
ERR -117 Need program TIN 
ERR -118 SD memory need format 
ERR -119 Wrong Date 
ERR -120 Wrong Time 
ERR -121 Call technician 
ERR -122 Cannot open EJ file 
ERR -123 Cannot write EJ file 
ERR -124 Cannot read EJ file 
ERR -125 Wrong GSIS AES Key 
ERR -126 Cannot change 
ERR -127 Ethernet communication error 
ERR -128 Send GSIS error 
ERR -129 Fiscal Blank 
ERR -130 Web Services file error 
ERR -132 Active GPRS 
ERR -133 Wrong Activate Services Key  
ERR -134 Cannot open file in SD 
ERR -135 Cannot write file in SD 
ERR -136 Need quantity 
ERR -137 Receipt closed 
ERR -138 Unauthorized function 
ERR -139 Already used coupon 
ERR -140 Invalid key for services’ activation or already activated ";

        public string LastCommandError { get; internal set; }
        /// <summary>
        /// Always false in this class; it is virtual, so a derived class can report otherwise.
        /// </summary>
        public virtual bool SupportsInvoice { get { return false; } }

        /// <summary>
        /// Milliseconds passed to SendRequestAsync by the item, footer, comment, cancel, discount,
        /// surcharge and test commands. The report, header, department, version, drawer and raw
        /// commands call the overload without it, and SendPaymentAsync raises anything below 3000
        /// to 3000.
        /// </summary>
        public virtual int Timeout { get; set; } = 2400;

        /// <summary>
        /// Stores the manager and tells it which reply code means busy; passing null leaves the
        /// field null, and the BusyErrorCode assignment then throws NullReferenceException.
        /// </summary>
        public MicrelecFiscalPrinter(ICommunicationManager communicationManager)
        {
            this.communicationManager = communicationManager;
            communicationManager.BusyErrorCode = DeviceBusyErrorCode;
        }

        /// <summary>
        /// Closes the connection synchronously and returns an already completed task; with no
        /// manager it does nothing.
        /// </summary>
        public Task CloseAsync()
        {
            communicationManager?.Close();
            return Task.CompletedTask;
        }

        public async Task<bool> OpenAsync()
        {
            return await communicationManager?.OpenAsync();
        }

        

        /// <summary>
        /// Returns None only when every item, the optional total discount and every payment were
        /// accepted; the footer result is not checked. An exception anywhere ends in UnknownError
        /// without the cancel command being sent.
        /// </summary>
        public virtual async Task<FiscalError> SendReceiptAsync(Receipt receipt)
        {
            try
            {

                bool itemFaild = false;

                // Items go one frame each, in list order.
                foreach (var itm in receipt.Items)
                {
                    if (DelayBetweenItems > 0)
                    {
                        await Task.Delay(DelayBetweenItems);
                    }
                    // The first refused item stops the loop, so later items are never sent.
                    if ((await SendReceiptItemAsync(itm)) != FiscalError.None)
                    {
                        // Waits 200 ms after a refused item, before the cancel command that
                        // follows.
                        await Task.Delay(200);
                        itemFaild = true;

                        break;
                    }
                }

                if (itemFaild)
                {
                    // The cancel command's own result is ignored; the manager's
                    // Status1.PrinterPaperEnd flag alone decides between PaperEnd and
                    // UnknownError.
                    await this.CancelAsync();

                    return communicationManager.Status1.PrinterPaperEnd ? FiscalError.PaperEnd : FiscalError.UnknownError;
                }

                // The discount on the total is sent after all items and before the footers and
                // payments. A refused one cancels the receipt, as a failed item does.
                if (receipt.DiscountAmountOnTotal > 0 && !await this.SendDiscountOnTotalAsync(receipt.DiscountAmountOnTotal, receipt.DiscountDescOnTotal))
                {
                    await this.CancelAsync();

                    return communicationManager.Status1.PrinterPaperEnd ? FiscalError.PaperEnd : FiscalError.UnknownError;
                }

                // SendFootersAsync always sends exactly three fields, so only the first three
                // footers reach the device.
                if (receipt.Footers.Count > 0)
                {
                    if (SleepBeforeFooter > 0)
                    {
                        await Task.Delay(SleepBeforeFooter);
                    }
                    await SendFootersAsync(receipt.Footers);
                }

                // When the receipt has no payments, a single cash payment is made up from the
                // items. A rejected payment cancels the receipt, as a failed item does.
                if (!await SendPaymentsAsync(receipt))
                {
                    await this.CancelAsync();

                    return communicationManager.Status1.PrinterPaperEnd ? FiscalError.PaperEnd : FiscalError.UnknownError;
                }

                return FiscalError.None;
            }
            catch (Exception)
            {
                return FiscalError.UnknownError;
            }
        }

        /// <summary>
        /// Sends a hand-written command and returns the reply as text; parts are separated by '/'.
        /// </summary>
        public async Task<string> SendRawCommandAsync(string command)
        {
            var parts = command.Split('/');
            // Only the first character of the first part is the command, so 'x1/7' sends command
            // 'x' with the field "7" and drops the '1'. An empty command makes parts[0][0] throw
            // IndexOutOfRangeException, which is not caught here.
            var requestFrame = new RequestFrame(parts[0][0]);

            for (int i = 1; i < parts.Length; i++)
            {
                // Each later part becomes one string field, so 'x/7//' gives the fields "7", ""
                // and "".
                requestFrame.Data.Fields.Add(new FrameDataField(parts[i]));
            }

            var reply = await communicationManager.SendRequestAsync(requestFrame);
            // A null reply yields an empty string instead of null.
            return reply?.ToString() ?? "";
        }

        /// <summary>
        /// Sends command 'x' with the number 7 and two empty fields. An accepted reply gives None,
        /// PaperEndErrorCode gives PaperEnd and any other refusal gives UnknownError. Exceptions,
        /// including the NullReferenceException of a null reply, become InternalError rather than
        /// the UnknownError the receipt path uses.
        /// </summary>
        public virtual async Task<FiscalError> ZReportAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('x');
                requestFrame.Data.Fields.Add(new FrameDataField(7));
                requestFrame.Data.Fields.Add(new FrameDataField(""));
                requestFrame.Data.Fields.Add(new FrameDataField(""));
                var reply = await communicationManager.SendRequestAsync(requestFrame);

                if (reply.ReplyCodeOK)
                {
                    return FiscalError.None;
                }
                else if (reply.ErrorCode == this.PaperEndErrorCode)
                {
                    return FiscalError.PaperEnd;
                }

                return FiscalError.UnknownError;
            }
            catch (Exception)
            {

                return FiscalError.InternalError;
            }

        }

        /// <summary>
        /// Command 'x' with the single number 10; true only for an accepted reply, false on a
        /// refusal, a null reply or an exception.
        /// </summary>
        public async Task<bool> ConfirmZReportAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('x');
                requestFrame.Data.Fields.Add(new FrameDataField(10));


                var reply = await communicationManager.SendRequestAsync(requestFrame);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Same as ConfirmZReportAsync but with the number 11.
        /// </summary>
        public async Task<bool> RefuseZReportAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('x');
                requestFrame.Data.Fields.Add(new FrameDataField(11));


                var reply = await communicationManager.SendRequestAsync(requestFrame);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// Same reply handling as ZReportAsync, with command 'x' and the single number 1 and no
        /// empty fields.
        /// </summary>
        public async Task<FiscalError> XReportAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('x');
                requestFrame.Data.Fields.Add(new FrameDataField(1));


                var reply = await communicationManager.SendRequestAsync(requestFrame);

                if (reply.ReplyCodeOK)
                {
                    return FiscalError.None;
                }
                else if (reply.ErrorCode == this.PaperEndErrorCode)
                {
                    return FiscalError.PaperEnd;
                }

                return FiscalError.UnknownError;

            }
            catch (Exception)
            {

                return FiscalError.InternalError;
            }
        }



        /// <summary>
        /// Not async, so the NotSupportedException is thrown at the call itself rather than stored
        /// in a returned task; both overloads behave this way.
        /// </summary>
        public Task<FiscalError> FiscalReportAsync(int fromZ, int toZ)
        {
            throw new NotSupportedException();
        }

        public Task<FiscalError> FiscalReportAsync(DateTime from, DateTime to)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends command 'q' with no fields and ignores the reply; every exception is swallowed, so
        /// the caller cannot learn whether the drawer opened.
        /// </summary>
        public async Task OpenDrawerAsync()
        {

            try
            {
                var requestFrame = new RequestFrame('q');
                await communicationManager.SendRequestAsync(requestFrame);
            }
            catch
            {
            }


        }

        /// <summary>
        /// Sends command 'v' and returns the reply's fields as text; AppendLine puts a line break
        /// after each field, the last one included.
        /// </summary>
        public async Task<string> GetVersionAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('v');
                var reply = await communicationManager.SendRequestAsync(requestFrame);
                var sb = new StringBuilder();
                if (reply.ReplyCodeOK)
                {
                    // A field whose ReadString throws is skipped, and the remaining fields still
                    // appear.
                    foreach (FrameDataField f in reply.Data.Fields)
                    {
                        try
                        {
                            sb.AppendLine(f.ReadString());

                        }
                        catch
                        {
                        }
                    }
                }

                // A refused reply gives an empty string, the same as an exception.
                return sb.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }
        /// <summary>
        /// Sends command 'O' and rebuilds the header lines from the reply; returns null on a
        /// refusal or any exception, not an empty list.
        /// </summary>
        public async Task<IEnumerable<FiscalHeaderLine>> ReadFiscalHeadersAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('O');
                var reply = await communicationManager.SendRequestAsync(requestFrame);
                if (reply.ReplyCodeOK)
                {
                    var ourHeaderLines = new List<FiscalHeaderLine>();
                    // Field 3 of the reply holds the number of header lines and sets both the list
                    // capacity and the loop bound; the capacity stays put because at most that
                    // many lines are added. A negative count makes the Capacity setter throw
                    // ArgumentOutOfRangeException, so the method returns null; zero gives an empty
                    // list.
                    ourHeaderLines.Capacity = reply.Data[3].ReadInt32();
                    for (int i = 1; i <= ourHeaderLines.Capacity; i++)
                    {
                        var line = this.parseHeaderLine(reply, i);
                        // A line that fails to parse is left out, so the result can hold fewer
                        // lines than the count, with later lines moving up.
                        if (line != null)
                        {
                            ourHeaderLines.Add(line);
                        }
                    }
                    return ourHeaderLines;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Sends command 'L' with the header lines; true only if the device accepts the whole
        /// frame. A null sequence, or a line with null Text, throws inside and ends as false.
        /// </summary>
        public async Task<bool> WriteFiscalHeadersAsync(IEnumerable<FiscalHeaderLine> fiscalHeaders)
        {
            try
            {
                var requestFrame = new RequestFrame('L');
                var headerlist = fiscalHeaders.ToList();
                // Pads the list to eight lines with plain 32-space lines; a list of more than
                // eight is not trimmed and is sent in full. With 3 given lines, 5 blank ones are
                // added and the frame carries 24 fields.
                for (int i = headerlist.Count; i < 8; i++)
                {
                    headerlist.Add(new FiscalHeaderLine()
                    {
                        Text = new string(' ', 32),
                        DH = false,
                        DW = false,
                        Bold = false
                    });
                }

                // Each line adds three fields: style code, text cut to its first 16 characters,
                // alignment code. Style is 0 plain, 1 double height, 2 double width, 3 both and 4
                // bold; height and width are checked first, so a line with DH and Bold goes out as
                // 1, and 4 is sent only when Bold is the only flag set. Alignment is 0 center, 1
                // left and 2 right, with any other value sent as 0. The 32-space padding lines
                // therefore go out as 16 spaces.
                foreach (var line in headerlist)
                {
                    // style first....
                    if (line.DH == false && line.DW == false && line.Bold == false)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(0));
                    }
                    else if (line.DH == true && line.DW == false)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(1));
                    }
                    else if (line.DH == false && line.DW == true)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(2));
                    }
                    else if (line.DH == true && line.DW == true)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(3));
                    }
                    else if (line.Bold == true)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(4));
                    }
                    else
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(0));
                    }

                    // then text
                    requestFrame.Data.Fields.Add(new FrameDataField(new string(line.Text.Take(16).ToArray())));

                    // then aligment
                    if (line.Aligment == FiscalHeaderLineAligment.Center)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(0));

                    }
                    else if (line.Aligment == FiscalHeaderLineAligment.Left)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(1));

                    }
                    else if (line.Aligment == FiscalHeaderLineAligment.Rigth)
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(2));

                    }
                    else
                    {
                        requestFrame.Data.Fields.Add(new FrameDataField(0));

                    }
                }

                var reply = await communicationManager.SendRequestAsync(requestFrame);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the VAT rates with command 'e', then the departments one by one, and returns them
        /// with VatPercent filled in; null on any exception.
        /// </summary>
        public async Task<IEnumerable<FiscalDepartment>> ReadFiscalDepartmentsAsync()
        {
            try
            {

                var requestFrame = new RequestFrame('e');
                var reply = await communicationManager.SendRequestAsync(requestFrame);
                if (reply?.ReplyCodeOK == true)
                {
                    // Fields 3 to 7 of the 'e' reply are read as the rates for VAT categories A to
                    // E, in that order.
                    var rateA = reply.Data[3].ReadDecimal();
                    var rateB = reply.Data[4].ReadDecimal();
                    var rateC = reply.Data[5].ReadDecimal();
                    var rateD = reply.Data[6].ReadDecimal();
                    var rateE = reply.Data[7].ReadDecimal();

                    var deps = new List<FiscalDepartment>();
                    // Asks for departments 1 to 9 with command 'd', one at a time, so a full read
                    // costs ten requests.
                    for (int dptNo = 1; dptNo < 10; dptNo++)
                    {
                        var requestFrame1 = new RequestFrame('d');
                        requestFrame1.Data.Fields.Add(new FrameDataField(dptNo));
                        var reply1 = await communicationManager.SendRequestAsync(requestFrame1);
                        // A refused department is skipped and the loop goes on to the next number,
                        // but one that fails to parse ends the loop and keeps only the departments
                        // collected so far. A null reply1 throws here, and the whole method
                        // returns null.
                        if (reply1.ReplyCodeOK)
                        {
                            var dep = this.parseFiscalDepartment(reply1, dptNo);
                            if (dep == null)
                            {
                                break;
                            }
                            // The rate is picked by the category parsed from the department reply;
                            // a department whose category matches none of A to E keeps its
                            // VatPercent unchanged.
                            if (dep.VatCategory == VatCategory.A)
                            {
                                dep.VatPercent = rateA;
                            }
                            else if (dep.VatCategory == VatCategory.B)
                            {
                                dep.VatPercent = rateB;
                            }
                            else if (dep.VatCategory == VatCategory.C)
                            {
                                dep.VatPercent = rateC;
                            }
                            else if (dep.VatCategory == VatCategory.D)
                            {
                                dep.VatPercent = rateD;
                            }
                            else if (dep.VatCategory == VatCategory.E)
                            {
                                dep.VatPercent = rateE;
                            }

                            deps.Add(dep);
                        }
                    }
                    return deps;
                }
                // Null when the rates request is refused or gets no reply.
                return null;
            }
            catch
            {
                return null;
            }
        }

        public Task<bool> WriteFiscalDepartmentsAsync(IEnumerable<FiscalDepartment> fiscalDepartments)
        {
            return null;
        }

        private string GetLastError(int replycode)
        {
            int start = Errors.IndexOf($"ERR - {replycode}");
            int end = Errors.IndexOf('\n', start);
            return Errors.Substring(start, end - start);
        }


        #region Receipt
        /// <summary>
        /// Sends one sale line with command '3'; if an accepted line carries a discount, the
        /// discount frame follows it.
        /// </summary>
        public async Task<FiscalError> SendReceiptItemAsync(ReceiptItem receiptItem)
        {
            try
            {
                var requestFrame = new RequestFrame('3');

                // Type code S, R or V for Sales, Voucher and Refund; any other type adds no field
                // here, so the description becomes the first field.
                if (receiptItem.Type == ReceiptType.Sales)
                {
                    requestFrame.Data.Fields.Add(new FrameDataField("S"));
                }
                else if (receiptItem.Type == ReceiptType.Voucher)
                {
                    requestFrame.Data.Fields.Add(new FrameDataField("R"));
                }
                else if (receiptItem.Type == ReceiptType.Refund)
                {
                    requestFrame.Data.Fields.Add(new FrameDataField("V"));
                }
                // Longer description and comment texts are cut to 20 characters; shorter ones go
                // unchanged.
                if (receiptItem.Descr.Length > MaxDescrLen)
                {
                    requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.Descr.Substring(0, 20)));
                }
                else
                {
                    requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.Descr));
                }

                // A null, empty or whitespace comment is sent as an empty field, so the field
                // count stays the same.
                if (string.IsNullOrWhiteSpace(receiptItem.Comments))
                {
                    requestFrame.Data.Fields.Add(new FrameDataField(""));
                }
                else if (receiptItem.Comments.Length > MaxDescrLen)
                {
                    requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.Comments.Substring(0, 20)));
                }
                else
                {
                    requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.Comments));
                }



                // After the two texts the fields go in this order: quantity, unit price,
                // department, VAT percent.
                requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.Qnt, 3));
                requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.UnitPrice, 2));
                requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.Department));
                requestFrame.Data.Fields.Add(new FrameDataField(receiptItem.VatPercent, 2));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);
                // The item discount is sent only after the device accepted the item, and its
                // result is not checked, so the item still returns None when the discount is
                // refused.
                if (reply?.ReplyCodeOK == true && receiptItem.DiscountAmount > 0)
                {
                    await SendDiscountItemAsync(receiptItem.DiscountAmount, receiptItem.DiscountDescr);
                }
                // A null reply counts as a failure, like a refused one.
                return reply?.ReplyCodeOK == true ? FiscalError.None : FiscalError.UnknownError;
            }
            catch (Exception)
            {
                return FiscalError.UnknownError;
            }

        }

        /// <summary>
        /// Sends command 'j' with one field per comment, with no limit on their number. There is no
        /// try block, so exceptions, including the NullReferenceException of a null reply, reach
        /// the caller.
        /// </summary>
        public async Task<bool> SendCommentsAsync(List<ReceiptFooter> comments)
        {

            var requestFrame = new RequestFrame('j');
            foreach (var footer in comments)
            {
                requestFrame.Data.Fields.Add(this.GetDataFieldForFooter(footer));
            }

            var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

            return reply.ReplyCodeOK;
        }

        public virtual async Task<bool> SendFootersAsync(List<ReceiptFooter> footers)
        {

            var requestFrame = new RequestFrame('J');
            // Always three fields: footers past the third are dropped and missing ones are sent as
            // a single space, so one footer gives its text, " ", " ".
            for (int i = 0; i < 3; i++)
            {
                if (i < footers.Count)
                {
                    requestFrame.Data.Fields.Add(this.GetDataFieldForFooter(footers[i]));
                }
                else
                {
                    requestFrame.Data.Fields.Add(new FrameDataField(" "));
                }
            }

            var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

            // A null reply gives false; exceptions are not caught here, and inside
            // SendReceiptAsync they end in its UnknownError.
            return reply?.ReplyCodeOK ?? false;
        }

        /// <summary>
        /// Shared by the 'J' and 'j' frames; the footer text is sent whole, not shortened.
        /// </summary>
        protected FrameDataField GetDataFieldForFooter(ReceiptFooter footer)
        {
            return new FrameDataField(footer.Text);
        }

        /// <summary>
        /// Sends the receipt's payments, or one made up from its items when it has none; stops at
        /// the first payment the device rejects and returns false.
        /// </summary>
        protected async Task<bool> SendPaymentsAsync(Receipt receipt)
        {
            if (receipt.Payments.Count == 0)
                return await SendPaymentAsync(CreateOnePaymentForReceipt(receipt));
            // Payments go in list order; those before a rejected one have already been sent, and
            // SendReceiptAsync then cancels the whole receipt.
            foreach (var p in receipt.Payments)
            {
                if (!await SendPaymentAsync(p))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sends command '5' with the payment code, the amount, the description, the number 1 and
        /// the description again; true only for an accepted reply, false on a null reply or an
        /// exception.
        /// </summary>
        public async Task<bool> SendPaymentAsync(ReceiptPayment payment)
        {
            try
            {
                var requestFrame = new RequestFrame('5');

                // A missing code is filled in from the type (cash 1, card 2, check 3, anything
                // else 1) and written back into the caller's payment object, so the object keeps
                // that code afterwards.
                if (string.IsNullOrEmpty(payment.PaymentCode))
                {
                    if (payment.PaymentType == PaymentType.Cash)
                    {
                        payment.PaymentCode = "1";
                    }
                    else if (payment.PaymentType == PaymentType.Card)
                    {
                        payment.PaymentCode = "2";
                    }
                    else if (payment.PaymentType == PaymentType.Check)
                    {
                        payment.PaymentCode = "3";
                    }
                    else
                    {
                        payment.PaymentCode = "1";
                    }
                }

                requestFrame.Data.Fields.Add(new FrameDataField(payment.PaymentCode));
                requestFrame.Data.Fields.Add(new FrameDataField(payment.Amount));
                requestFrame.Data.Fields.Add(new FrameDataField(payment.Description));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(payment.Description));

                // Payments wait at least 3000 ms: with the default Timeout of 2400 the wait is
                // 3000, and with 5000 it stays 5000.
                var t = Timeout < 3000 ? 3000 : Timeout;
                var reply = await communicationManager.SendRequestAsync(requestFrame, t);

                return reply?.ReplyCodeOK ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one cash payment with code 1 for the sum of quantity times unit price over the
        /// items: 2 × 1.50 plus 1 × 3.00 gives 6.00. Item discounts and the total discount do not
        /// enter the sum. It is virtual, so a derived printer can build the payment another way.
        /// </summary>
        protected virtual ReceiptPayment CreateOnePaymentForReceipt(Receipt receipt)
        {
            return new ReceiptPayment()
            {
                PaymentType = PaymentType.Cash,
                Amount = receipt.Items.Sum(x => x.Qnt * x.UnitPrice),
                Description = "ΜΕΤΡΗΤΑ",
                PaymentCode = "1"
            };
        }

        /// <summary>
        /// Sends command '+' with no fields; true only for an accepted reply, false on a null reply
        /// or an exception.
        /// </summary>
        public async Task<bool> CancelAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('+');
                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);
                return reply?.ReplyCodeOK ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a surcharge of a fixed amount to the last item.
        /// </summary>
        public async Task<bool> SendSurchargeItemAsync(decimal amount, string surchargeDesc)
        {
            try
            {
                surchargeDesc = surchargeDesc ?? string.Empty;
                // A description longer than 16 characters is cut to its first 16, and null becomes
                // empty; all eight discount and surcharge methods do the same.
                if (surchargeDesc.Length > 16)
                {
                    surchargeDesc = surchargeDesc.Substring(0, 16);
                }
                // Command '4' carries the value, the description, an empty field and three flags.
                // Across the eight methods the first flag is 1 for surcharges and 0 for discounts,
                // the second is 0 for item and 1 for on-total, and the third is 1 in the amount
                // methods and 0 in the percent ones; here they are 1, 0, 1.
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(amount));
                requestFrame.Data.Fields.Add(new FrameDataField(surchargeDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(1));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                // A null reply throws here and ends as false.
                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same frame as SendSurchargeItemAsync, with the flags 1, 0, 0.
        /// </summary>
        public async Task<bool> SendSurchargePercentItemAsync(decimal percent, string surchargeDesc)
        {
            try
            {
                surchargeDesc = surchargeDesc ?? string.Empty;
                if (surchargeDesc.Length > 16)
                {
                    surchargeDesc = surchargeDesc.Substring(0, 16);
                }
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(percent));
                requestFrame.Data.Fields.Add(new FrameDataField(surchargeDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(0));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same frame with the flags 1, 1, 1.
        /// </summary>
        public async Task<bool> SendSurchargeOnTotalAsync(decimal amount, string surchargeDesc)
        {
            try
            {
                surchargeDesc = surchargeDesc ?? string.Empty;
                if (surchargeDesc.Length > 16)
                {
                    surchargeDesc = surchargeDesc.Substring(0, 16);
                }
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(amount));
                requestFrame.Data.Fields.Add(new FrameDataField(surchargeDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(1));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same frame with the flags 1, 1, 0.
        /// </summary>
        public async Task<bool> SendSurchargePercentOnTotalAsync(decimal percent, string surchargeDesc)
        {
            try
            {
                surchargeDesc = surchargeDesc ?? string.Empty;
                if (surchargeDesc.Length > 16)
                {
                    surchargeDesc = surchargeDesc.Substring(0, 16);
                }
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(percent));
                requestFrame.Data.Fields.Add(new FrameDataField(surchargeDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(0));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Flags 0, 0, 1; SendReceiptItemAsync calls this after an accepted item whose
        /// DiscountAmount is positive.
        /// </summary>
        public async Task<bool> SendDiscountItemAsync(decimal amount, string discountDesc)
        {
            try
            {
                discountDesc = discountDesc ?? string.Empty;
                if (discountDesc.Length > 16)
                {
                    discountDesc = discountDesc.Substring(0, 16);
                }
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(amount));
                requestFrame.Data.Fields.Add(new FrameDataField(discountDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(1));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Flags 0, 0, 0.
        /// </summary>
        public async Task<bool> SendDiscountPercentItemAsync(decimal percent, string discountDesc)
        {
            try
            {
                discountDesc = discountDesc ?? string.Empty;
                if (discountDesc.Length > 16)
                {
                    discountDesc = discountDesc.Substring(0, 16);
                }
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(percent));
                requestFrame.Data.Fields.Add(new FrameDataField(discountDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(0));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                return reply.ReplyCodeOK;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Flags 0, 1, 1; SendReceiptAsync calls this when DiscountAmountOnTotal is positive, and a
        /// false result makes it cancel the receipt.
        /// </summary>
        public async Task<bool> SendDiscountOnTotalAsync(decimal amount, string discountDesc)
        {
            try
            {
                discountDesc = discountDesc ?? string.Empty;
                if (discountDesc.Length > 16)
                {
                    discountDesc = discountDesc.Substring(0, 16);
                }
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(amount));
                requestFrame.Data.Fields.Add(new FrameDataField(discountDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(1));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Flags 0, 1, 0.
        /// </summary>
        public async Task<bool> SendDiscountPercentOnTotalAsync(decimal percent, string discountDesc)
        {
            try
            {
                discountDesc = discountDesc ?? string.Empty;
                if (discountDesc.Length > 16)
                {
                    discountDesc = discountDesc.Substring(0, 16);
                }
                var requestFrame = new RequestFrame('4');
                requestFrame.Data.Fields.Add(new FrameDataField(percent));
                requestFrame.Data.Fields.Add(new FrameDataField(discountDesc));
                requestFrame.Data.Fields.Add(new FrameDataField(string.Empty));
                requestFrame.Data.Fields.Add(new FrameDataField(0));
                requestFrame.Data.Fields.Add(new FrameDataField(1));
                requestFrame.Data.Fields.Add(new FrameDataField(0));

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Sends nothing to the device and always reports None.
        /// </summary>
        public Task<FiscalError> EndReceiptAsync()
        {
            return Task.FromResult(FiscalError.None);
            
        }

        /// <summary>
        /// Sends command '?' with no fields; false on a null reply, a refusal or an exception.
        /// </summary>
        public async Task<bool> TestAsync()
        {
            try
            {
                var requestFrame = new RequestFrame('?');

                var reply = await communicationManager.SendRequestAsync(requestFrame, this.Timeout);

                if (reply == null)
                    return false;

                return reply.ReplyCodeOK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Always false in this class; it is virtual, so a derived class can send customer data.
        /// </summary>
        public virtual Task<bool> SendCustomerAsync(ReceiptCustomer customer)
        {
            return Task.FromResult(false);
        }


        /// <summary>
        /// Turns one header line of the 'O' reply into a FiscalHeaderLine; any exception gives
        /// null, which ReadFiscalHeadersAsync skips.
        /// </summary>
        private FiscalHeaderLine parseHeaderLine(ReplyFrame repl, int line)
        {
            try
            {
                int dataField = 4 + (line - 1) * 3;
                var f = new FiscalHeaderLine();
                f.Text = repl.Data[dataField++].ReadString();
                // Read order is text, style code, alignment code; style 1 to 4 sets double height,
                // double width, both, or bold, and any other value leaves all three flags false.
                var aligmentorstyle = repl.Data[dataField++].ReadInt32();
                if (aligmentorstyle == 1)
                {
                    f.DH = true;
                }
                else if (aligmentorstyle == 2)
                {
                    f.DW = true;
                }
                else if (aligmentorstyle == 3)
                {
                    f.DW = true;
                    f.DH = true;
                }
                else if (aligmentorstyle == 4)
                {
                    f.Bold = true;
                }

                // 0, 1 and 2 give center, left and right; any other value leaves Aligment at its
                // default.
                var aligment = repl.Data[dataField++].ReadInt32();
                if (aligment == 0)
                {
                    f.Aligment = FiscalHeaderLineAligment.Center;
                }
                else if (aligment == 1)
                {
                    f.Aligment = FiscalHeaderLineAligment.Left;
                }
                else if (aligment == 2)
                {
                    f.Aligment = FiscalHeaderLineAligment.Rigth;
                }
                return f;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads field 3 as the description with trailing spaces trimmed, field 4 as VAT code 1 to
        /// 5 for categories A to E, field 6 as the price and field 7 as the maximum price. Any
        /// exception returns null, which stops the loop in ReadFiscalDepartmentsAsync.
        /// </summary>
        private FiscalDepartment parseFiscalDepartment(ReplyFrame repl, int depNo)
        {
            try
            {
                var dep = new FiscalDepartment();
                dep.DepNo = depNo;

                dep.Descr = repl.Data[3].ReadString().TrimEnd();
                var vat = repl.Data[4].ReadInt16();
                if (vat == 1)
                {
                    dep.VatCategory = VatCategory.A;
                }
                else if (vat == 2)
                {
                    dep.VatCategory = VatCategory.B;
                }
                else if (vat == 3)
                {
                    dep.VatCategory = VatCategory.C;
                }
                else if (vat == 4)
                {
                    dep.VatCategory = VatCategory.D;
                }
                else if (vat == 5)
                {
                    dep.VatCategory = VatCategory.E;
                }

                dep.Price = repl.Data[6].ReadDecimal();
                dep.MaxPrice = repl.Data[7].ReadDecimal();
                return dep;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Disposes the communication manager, since this instance owns it; a null manager is
        /// skipped.
        /// </summary>
        public void Dispose()
        {
            communicationManager?.Dispose();
        }

        /// <summary>
        /// Passes through to the communication manager's Logger; both getter and setter throw
        /// NullReferenceException when the manager is null.
        /// </summary>
        public ILogger Logger
        {
            get
            {
                return communicationManager.Logger;
            }
            set
            {
                communicationManager.Logger = value;
            }
        }
    }
}

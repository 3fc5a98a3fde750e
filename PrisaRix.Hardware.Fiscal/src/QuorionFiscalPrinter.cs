/*
 * Drives a Quorion-style printer through the Micrelec frame protocol it inherits, changing only
 * the timeout, the Z report request, the customer block and the receipt sequence. A receipt is
 * sent as customer, items, discount on total, footers, then payments. A failing item, discount or
 * payment cancels the open receipt and reports paper end when the last status says so. Exceptions
 * are turned into a FiscalError or false rather than passed on.
 */
using System;
using System.Threading.Tasks;
using PrisaRix.Hardware.Fiscal.MicrelecProtocol;

namespace PrisaRix.Hardware.Fiscal;

public class QuorionFiscalPrinter : MicrelecFiscalPrinter
{
    public override int Timeout { get; set; } = 2000;
    public QuorionFiscalPrinter(ICommunicationManager communicationManager) : base(communicationManager)
    {
        // No pause is inserted between item frames unless a caller sets one later.
        DelayBetweenItems = 0;
    }
    public override async Task<FiscalError> ZReportAsync()
    {
        try
        {
            // Sends one 'x' frame with a single numeric field. A rejected reply maps to PaperEnd
            // only for the base class's paper-end error code, and a thrown exception maps to
            // InternalError.
            var req = new RequestFrame('x');
            req.Data.Fields.Add(new FrameDataField(7));
            var response = await communicationManager.SendRequestAsync(req);
            if (response.ReplyCodeOK)
                return FiscalError.None;
            else
            {
                if (response.ErrorCode == PaperEndErrorCode)
                    return FiscalError.PaperEnd;
                else
                    return FiscalError.UnknownError;
            }
        }
        catch (Exception)
        {
            return FiscalError.InternalError;
        }
    }
    public override async Task<bool> SendCustomerAsync(ReceiptCustomer customer)
    {
        // A missing customer counts as success, since there is nothing to print.
        if (customer == null)
            return true;
        try
        {
            // Sends the six customer fields in this fixed order in one '2' frame; a null reply and
            // a non-OK reply code both give false.
            RequestFrame req = new RequestFrame('2');
            req.Data.Fields.Add(new FrameDataField(customer.Name));
            req.Data.Fields.Add(new FrameDataField(customer.Profession));
            req.Data.Fields.Add(new FrameDataField(customer.VatId));
            req.Data.Fields.Add(new FrameDataField(customer.Address));
            req.Data.Fields.Add(new FrameDataField(customer.Phone));
            req.Data.Fields.Add(new FrameDataField(customer.TaxOffice));
            var resp = await communicationManager.SendRequestAsync(req, Timeout);
            return resp?.ReplyCodeOK == true;
        }
        catch 
        {
            return false;
        }
    }
    public override async Task<FiscalError> SendReceiptAsync(Receipt receipt)
    {
        try
        {
            if(receipt.Customer!= null)
            {
                // The customer result does not stop the receipt; items are sent whatever it
                // returns.
                bool customerResult = await SendCustomerAsync(receipt.Customer);
            }
           
            bool itemFaild = false;
            foreach (ReceiptItem itm in receipt.Items)
            {
                if(base.DelayBetweenItems > 0)
                {
                    await Task.Delay(base.DelayBetweenItems);
                }
                var result = await SendReceiptItemAsync(itm);
                if(result != FiscalError.None)
                {
                    // After the first failing item the loop stops and waits 200 ms before the
                    // cancel is sent.
                    await Task.Delay(200);
                    itemFaild = true;
                    break;
                }
            }
            if (itemFaild)
            {
                await CancelAsync();
                // Paper end is read from the communication manager's last status, not from the
                // item's own error.
                return communicationManager.Status1.PrinterPaperEnd ? FiscalError.PaperEnd : FiscalError.UnknownError;
            }
            else
            {
                // A refused discount on the total cancels the receipt, as a failed item does.
                if (receipt.DiscountAmountOnTotal > 0 && !await SendDiscountOnTotalAsync(receipt.DiscountAmountOnTotal, receipt.DiscountDescOnTotal))
                {
                    await CancelAsync();
                    return communicationManager.Status1.PrinterPaperEnd ? FiscalError.PaperEnd : FiscalError.UnknownError;
                }
                if (receipt.Footers.Count > 0)
                {
                    if(SleepBeforeFooter > 0)
                    {
                        await Task.Delay(SleepBeforeFooter);
                    }
                    // Footer results are not checked, so a refused footer does not cancel the
                    // receipt.
                    await SendFootersAsync(receipt.Footers);
                }
                // With no payments given, a single payment built from the receipt is sent,
                // because the receipt needs a payment to close. A rejected payment cancels the
                // receipt, as a failed item does.
                if (!await SendPaymentsAsync(receipt))
                {
                    await CancelAsync();
                    return communicationManager.Status1.PrinterPaperEnd ? FiscalError.PaperEnd : FiscalError.UnknownError;
                }
                return FiscalError.None;
            }
        }
        catch (Exception )
        {
            return FiscalError.UnknownError;
        }
    }
}

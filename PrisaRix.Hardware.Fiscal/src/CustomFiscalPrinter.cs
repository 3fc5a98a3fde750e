/*
 * Prints a receipt on a fiscal printer by sending a fixed sequence of text commands through the
 * base class. If the receipt has a customer, the customer data and an enabling command go first,
 * and a failure in either stops the receipt before any item is sent. Items are then sent in order,
 * followed by the discount on total, footers and payments, and TerminateReceipt supplies the final
 * result.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Fiscal
{
    public class CustomFiscalPrinter : CustomBase
    {
        public CustomFiscalPrinter(string ip, int port) : base(ip, port) { }

        public override bool SupportsInvoice => true;

        public override async Task<FiscalError> SendReceiptAsync(Receipt receipt)
        {
            // A non-null Customer requires SendInvoiceData before SendEnableDocument. Both run
            // outside the try, so an exception they throw is not converted to UnknownError.
            if (receipt.Customer != null)
            {
                var result = await SendInvoiceData(receipt);
                if (result != FiscalError.None)
                    return result;
                result = await SendEnableDocument(receipt);
                if (result != FiscalError.None)
                    return result;
            }

            try
            {
                bool itemFaild = false;
                var itemSendResult = FiscalError.None;
                foreach (var item in receipt.Items)
                {
                    itemSendResult = await SendReceiptItemAsync(item);
                    if (itemSendResult != FiscalError.None)
                    {
                        // The loop stops at the first failing item, so later items are never sent.
                        // It waits 200 ms before CancelAsync, and that item's error is returned.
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

                // A discount of zero or less sends no discount command.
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
                    foreach (var payment in receipt.Payments)
                    {
                        await SendPaymentAsync(payment);
                    }
                }
                else
                {
                    // With no payments listed, one payment built from the receipt by
                    // CreateOnePaymentForReceipt is sent instead.
                    await SendPaymentAsync(CreateOnePaymentForReceipt(receipt));
                }

                // Only TerminateReceipt's result is returned, so the results of the discount,
                // footer and payment calls do not change it.
                return await TerminateReceipt();
            }
            catch (Exception)
            {
                // Any exception inside the try, from the items through termination, is returned as
                // UnknownError without calling CancelAsync.
                return FiscalError.UnknownError;
            }
        }

        private async Task<FiscalError> SendEnableDocument(Receipt receipt)
        {
            string number = "ALPO";
            // The body is the fixed header fields, then a two-digit length, then the text; with
            // "ALPO" it reads "710230000104ALPO".
            var body = new StringBuilder(12 + number.Length);
            body.Append("7102");
            body.Append("3");
            body.Append("00001");
            body.Append(number.Length.ToString("00"));
            body.Append(number);
            var responseMessage = await SendCommandAsync(body, 2);
            // An empty response or any response containing "ERR" counts as failure.
            if (responseMessage.Length == 0 || responseMessage.Contains("ERR"))
                return GetFiscalError(responseMessage);
            return FiscalError.None;
        }

        private async Task<FiscalError> SendInvoiceData(Receipt receipt)
        {
            // The summed lengths only size the StringBuilder and are taken before the fields are
            // shortened.
            int extraLength = receipt.Customer.Address.Length;
            extraLength += receipt.Customer.Name.Length;
            extraLength += receipt.Customer.Phone.Length;
            extraLength += receipt.Customer.Profession.Length;
            extraLength += receipt.Customer.TaxOffice.Length;
            extraLength += receipt.Customer.VatId.Length;
            var body = new StringBuilder(22 + extraLength);
            body.Append("7");
            body.Append("103");
            body.Append(new string('0', 5));
            // Each field on the customer is replaced by its MaxLength result before it is written,
            // so the receipt keeps the shortened values after this call. The order is name,
            // profession, tax office, address, phone and VAT id, with limits 48, 48, 21, 48, 21
            // and 9.
            receipt.Customer.Name = receipt.Customer.Name.MaxLength(48);
            // "00" pads the length to two digits, so a 7-character name is written as "07"
            // followed by the name.
            body.Append(receipt.Customer.Name.Length.ToString("00"));
            body.Append(receipt.Customer.Name);
            receipt.Customer.Profession = receipt.Customer.Profession.MaxLength(48);
            body.Append(receipt.Customer.Profession.Length.ToString("00"));
            body.Append(receipt.Customer.Profession);
            receipt.Customer.TaxOffice = receipt.Customer.TaxOffice.MaxLength(21);
            body.Append(receipt.Customer.TaxOffice.Length.ToString("00"));
            body.Append(receipt.Customer.TaxOffice);
            receipt.Customer.Address = receipt.Customer.Address.MaxLength(48);
            body.Append(receipt.Customer.Address.Length.ToString("00"));
            body.Append(receipt.Customer.Address);
            receipt.Customer.Phone = receipt.Customer.Phone.MaxLength(21);
            body.Append(receipt.Customer.Phone.Length.ToString("00"));
            body.Append(receipt.Customer.Phone);
            receipt.Customer.VatId = receipt.Customer.VatId.MaxLength(9);
            body.Append(receipt.Customer.VatId.Length.ToString("00"));
            body.Append(receipt.Customer.VatId);

            // As in SendEnableDocument, an empty reply or one containing "ERR" is mapped through
            // GetFiscalError.
            var responseMessage = await SendCommandAsync(body, 2);
            if (responseMessage.Length == 0 || responseMessage.Contains("ERR"))
                return GetFiscalError(responseMessage);
            return FiscalError.None;
        }
    }
}

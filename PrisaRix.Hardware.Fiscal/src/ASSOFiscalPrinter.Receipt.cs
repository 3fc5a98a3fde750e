/*
 * Builds a receipt step by step in the shared assoReceip field and posts it to the device in one
 * request when it is finished. SendReceiptItemAsync creates the receipt when none is open, so it
 * has to come before the discount, surcharge, payment and comment methods, which append without
 * creating it. The receipt lasts until EndReceiptAsync sends it successfully or CancelAsync drops
 * it. The append methods never contact the device, so device errors show up only at
 * EndReceiptAsync. The file also holds the mapping from reply error codes and the tax-rate read
 * used for departments.
 */
using System.Text;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Logging;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Linq;

namespace PrisaRix.Hardware.Fiscal
{
    public partial class ASSOFiscalPrinter : IFiscalPrinter, IRawFiscalPrinter
    {
        public Task<bool> SendDiscountOnTotalAsync(decimal amount, string discountDesc)
        {
            // The amount's sign is ignored and the entry is always sent negative, e.g. 5 or -5
            // becomes sum -5; all = 1 applies it to the total. The description is not sent.
            assoReceip.Add(new D() { sum = Math.Abs(amount) * -1, all = 1 });
            return Task.FromResult(true);
        }

        public Task<bool> SendDiscountPercentOnTotalAsync(decimal percent, string discountDesc)
        {
            assoReceip.Add(new D() { prc = Math.Abs(percent) * -1, all = 1 });
            return Task.FromResult(true);
        }

        public Task<bool> SendDiscountPercentItemAsync(decimal percent, string discountDesc)
        {
            // Without all, only prc is sent, e.g. 10 becomes prc -10.
            assoReceip.Add(new D() { prc = Math.Abs(percent) * -1 });
            return Task.FromResult(true);
        }

        public Task<bool> SendDiscountItemAsync(decimal amount, string discountDesc)
        {
            assoReceip.Add(new D() { sum = Math.Abs(amount) * -1});
            return Task.FromResult(true);
        }

        public Task<bool> SendCustomerAsync(ReceiptCustomer customer)
        {
            return Task.FromResult(true);
        }

        public Task<bool> SendSurchargePercentItemAsync(decimal percent, string surchargeDesc)
        {
            // Surcharges use the same D entries as discounts, made positive: -3 becomes prc 3.
            assoReceip.Add(new D() { prc = Math.Abs(percent)});
            return Task.FromResult(true);
        }

        public Task<bool> SendSurchargeOnTotalAsync(decimal amount, string surchargeDesc)
        {
            assoReceip.Add(new D() { sum = Math.Abs(amount), all = 1 });
            return Task.FromResult(true);
        }

        public Task<bool> SendSurchargeItemAsync(decimal amount, string surchargeDesc)
        {
            assoReceip.Add(new D() { sum = Math.Abs(amount) });
            return Task.FromResult(true);
        }

        public Task<bool> SendSurchargePercentOnTotalAsync(decimal percent, string surchargeDesc)
        {
            assoReceip.Add(new D() { prc = Math.Abs(percent), all = 1 });
            return Task.FromResult(true);
        }

        public Task<bool> CancelAsync()
        {
            // Dropping the receipt means the next SendReceiptItemAsync starts a new one; nothing
            // is sent to the device.
            assoReceip = null;
            return Task.FromResult(true);
        }

        public Task<bool> SendPaymentAsync(ReceiptPayment payment)
        {
            // A numeric PaymentCode wins over PaymentType, and a code that does not parse leaves
            // no at 0. Otherwise cash maps to 1, card to 2, account to 3 and any other type to 1.
            int no;
            if (payment.PaymentCode?.Length > 0)
            {
                int.TryParse(payment.PaymentCode, out no);
            }
            else if (payment.PaymentType == PaymentType.Cash)
            {
                no = 1;
            }
            else if (payment.PaymentType == PaymentType.Account)
            {
                no = 3;
            }
            else if (payment.PaymentType == PaymentType.Card)
            {
                no = 2;
            }
            else
            {
                no = 1;
            }

            P p = new P()
            {
                no = no,
                Sum = payment.Amount
            };
            assoReceip.Add(p);
            return Task.FromResult(true);
        }

        public Task<bool> SendFootersAsync(List<ReceiptFooter> footers)
        {
            // X ANTET + 22
            StringBuilder sb = new StringBuilder();
            foreach (var x in footers)
            {
                // Each footer is padded with spaces up to the next multiple of 22 characters:
                // length 30 gives 30/22 = 1.36, rounded up to 2, width 44, so 14 spaces. Length 22
                // stays as is, and an empty text adds nothing.
                double multi = (double)x.Text.Length / 22;

                if (multi != (int)multi)
                {
                    multi = (int)multi + 1;
                }
                int width = (int)multi * 22;
                sb.Append(x.Text.PadRight(width, ' '));
            }

            
            // All footers go into one comment entry, so their list order is kept inside it.
            assoReceip.Add(new C() { cm = sb.ToString()});

            return Task.FromResult(true);
        }

        public Task<bool> SendCommentsAsync(List<ReceiptFooter> comments)
        {
            // X ANTET + 22
            StringBuilder sb = new StringBuilder();
            foreach (var x in comments)
            {
                // Same 22-character padding as SendFootersAsync.
                double multi = (double)x.Text.Length / 22;

                if (multi != (int)multi)
                {
                    multi = (int)multi + 1;
                }
                int width = (int)multi * 22;
                sb.Append(x.Text.PadRight(width, ' '));
            }

            assoReceip.Add(new C() { cm = sb.ToString() });

            return Task.FromResult(true);
        }

        public Task<FiscalError> SendReceiptItemAsync(ReceiptItem receiptItem)
        {
            S x = new S();
            x.name = receiptItem.Descr;
            x.price = receiptItem.UnitPrice;
            x.qty = receiptItem.Qnt;
            // Both tax and dep are taken from Department.
            x.tax = receiptItem.Department;
            x.dep = receiptItem.Department;

            if(this.assoReceip == null)
            {
                this.assoReceip = new AssoReceipt();
            }
            this.assoReceip.Add(x);

            return Task.FromResult(FiscalError.None);
        }

        public async Task<FiscalError> EndReceiptAsync()
        {
            // assoReceip is cleared after a successful send, so the next item starts a new receipt.
            FiscalError result = await SendFiscalCommand(assoReceip);
            if (result == FiscalError.None)
            {
                assoReceip = null;
            }
            return result;
        }

        private async Task<FiscalError> SendFiscalCommand(AssoReceipt assoReceip)
        {
            // A null response (HTTP failure) is reported as an unknown error; unlike
            // SendReceiptAsync, nothing here is caught.
            FiscalResponse resp = await PostAsync<AssoReceipt, FiscalResponse>("chk", assoReceip);

            if (resp == null)
            {
                return FiscalError.UnknownError;
            }

            if (resp.Err != null)
            {
                lastErr = resp.Err.e;
                // x25 and x8B both map to PaperEnd and xD3 to ZRequired; every other code becomes
                // UnknownError, with the raw code left in lastErr.
                if (resp.Err.e == "x25" || resp.Err.e == "x8B")
                {
                    return FiscalError.PaperEnd;
                }

                if (resp.Err.e == "xD3")
                {
                    return FiscalError.ZRequired;
                }

                return FiscalError.UnknownError;
            }

            return FiscalError.None;
        }

        private async Task<AssoVatRate[]> GetVatRatesAsync()
        {
            await OpenIfClosed();

            AssoVatRate[] resp = await GetAsync<AssoVatRate[]>("tbl/Tax"); ;
            if (resp == null) return null;
            List<AssoVatRate> list = new List<AssoVatRate>(resp);
            // When the device lists no 0% rate, one with id 0 is inserted at the front, so
            // departments whose Tax is 0 still find a rate.
            if (list.Where(x => x.Prc == 0).Count() == 0)
            {
                list.Insert(0, new AssoVatRate() { id = 0, Prc = 0 });
            }
            return list.ToArray();
        }

        private VatCategory ToVatCategory(byte tax)
        {
            if (tax == 1) return VatCategory.A;
            if (tax == 2) return VatCategory.B;
            if (tax == 3) return VatCategory.C;
            if (tax == 4) return VatCategory.D;
            if (tax == 5) return VatCategory.E;
            // Values 1 to 5 map to A to E; 0 and anything above 5 fall back to C.
            return VatCategory.C;
        }
    }
}

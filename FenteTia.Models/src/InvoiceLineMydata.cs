/*
 * Classification data for an invoice line: income and expense category and type strings, plus a
 * VAT exemption id.
 */
namespace FenteTia.Models
{
    public class InvoiceLineMydata
    {
        public string IncomeCategory
        {
            get;
            set;
        }
        public string IncomeType
        {
            get;
            set;
        }
        public string ExpenseCategory
        {
            get;
            set;
        }
        public string ExpenseType
        {
            get;
            set;
        }
        /// <summary>
        /// An int, so it is 0 when unset.
        /// </summary>
        public int VatExemptionId
        {
            get;
            set;
        }

    }
}

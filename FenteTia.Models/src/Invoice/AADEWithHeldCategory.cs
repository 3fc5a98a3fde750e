/*
 * Withholding category: code, description and an optional percentage, null when unset.
 */
using FenteTia.Models.Invoice;

namespace FenteTia.Models.Invoice
{
    public class AADEWithHeldCategory
    {
        public int Code { get; set; }
        public string Descr { get; set; }
        public decimal? Percentage { get; set; }
    }
}

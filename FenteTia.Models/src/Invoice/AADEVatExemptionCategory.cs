/*
 * VAT exemption category as a code paired with its description.
 */
namespace FenteTia.Models.Invoice
{
    public class AADEVatExemptionCategory
    {
        public int Code { get; set; }
        public string Descr { get; set; }
    }
}

/*
 * VAT category with a required description, an optional exemption code and an official code.
 */
namespace FenteTia.Models.Invoice
{
    public class VatCategory
    {
        public int Id { get; set; }
        /// <summary>
        /// Because Descr is required, every object initializer must set it.
        /// </summary>
        public required string Descr { get; set; }
        public int? VatExemptionCode { get; set; }
        public string OfficialCode { get; set; }

        public decimal Z1 { get; set; }

        public decimal Z2 { get; set; }

        public decimal Z3 { get; set; }

        public decimal Z4 { get; set; }
    }
}

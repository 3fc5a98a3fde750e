/*
 * Settable data for one department: DepNo, Descr, VAT percent and category, a price and a maximum
 * price.
 */
namespace PrisaRix.Hardware.Fiscal
{
    public class FiscalDepartment
    {
        public int DepNo { get; set; }
        public string Descr { get; set; }
        public decimal VatPercent { get; set; }
        public VatCategory VatCategory { get; set; }
        public decimal Price { get; set; }
        public decimal MaxPrice { get; set; }
    }
}

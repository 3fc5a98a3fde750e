/*
 * A postal address for an invoice; every part, AddressNo and PostalCode included, is a string, so
 * a value such as "12A" fits.
 */
namespace FenteTia.Models
{
    public class InvoiceAddress
    {
        public string Address
        {
            get;
            set;
        }
        public string AddressNo
        {
            get;
            set;
        }
        public string City
        {
            get;
            set;
        }
        public string PostalCode
        {
            get;
            set;
        }
    }
}

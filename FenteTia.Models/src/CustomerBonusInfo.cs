/*
 * Pairs a customer id, held as a string, with the customer's name.
 */
namespace FenteTia.Models
{
    public class CustomerBonusInfo
    {
        public string CustomerId
        {
            get;
            set;
        }
        public string CustomerName
        {
            get;
            set;
        }
    }
}

/*
 * Pairs a total and a day count with an array of LogarModel entries; nothing here computes Total.
 */
namespace FenteTia.Models
{
    public class CustomerOrdersHistory
    {
        public decimal Total
        {
            get;
            set;
        }
        public int DaysBeforeCalculationBased
        {
            get;
            set;
        }
        public LogarModel[] History
        {
            get;
            set;
        }
    }
}

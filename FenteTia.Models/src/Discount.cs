/*
 * A discount with both a percent and a Price; no code here chooses between the two or checks their
 * range.
 */
namespace FenteTia.Models
{
    public class Discount
    {
        public int id
        {
            get;
            set;
        }
        public string perig
        {
            get;
            set;
        }
        public decimal percent
        {
            get;
            set;
        }
        public decimal Price
        {
            get;
            set;
        }
    }
}

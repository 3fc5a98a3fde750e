/*
 * Pairs a kitchen transaction id with a whole-number amount.
 */
namespace FenteTia.Models.Kitchen
{
    public class KitchenItemAmount
    {
        public int IdTrans { get; set; }
        public int Amount { get; set; }
    }
}

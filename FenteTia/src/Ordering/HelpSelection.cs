/*
 * Data holders: a product id paired with a quantity, and a selection entry carrying a block id,
 * that pair, an OR flag and a membership flag.
 */
namespace FenteTia.Ordering
{
    public class SelectionPosotAndValues
    {
        public int idApoth { get; set; } //prosothiki
        public decimal posot { get; set; }
    }

    public class HelpSelection
    {
        //instore helper
        public short idBlock { get; set; }
        public SelectionPosotAndValues selval { get; set; }

        //selection OR
        public bool OrOperator { get; set; }
        public bool IsOmadMember { get; set; }
    }
}

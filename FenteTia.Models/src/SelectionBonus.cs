namespace FenteTia.Models
{
    public class SelectionBonus
    {
        public bool lOnlyCredit { get; set; }
        public bool lBonusSelected { get; set; }
        public Bonus SelectedBonus { get; set; }
        public bool lAskForBonus { get; set; }
        public SelectionPosotAndValues[] theSelectionValues { get; set; }
    }

    /// <summary>
    /// A product and quantity pair; this is a separate type from the one in FenteTia.Ordering.
    /// </summary>
    public class SelectionPosotAndValues
    {
        public int idApoth { get; set; } //bonus prosothiki
        public decimal posot { get; set; } //bonus prosothiki
    }
}

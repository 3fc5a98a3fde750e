namespace LanvaVel.Models.Kiosk
{
    /// <summary>
    /// The extras of one category, as a group of a grouped CollectionView.
    /// </summary>
    public class KioskExtraGroup : List<KioskExtra>
    {
        public string Name { get; }

        public List<KioskExtra> Extras => this;

        public KioskExtraGroup(string name, IEnumerable<KioskExtra> extras) : base(extras)
        {
            Name = name;
        }
    }
}

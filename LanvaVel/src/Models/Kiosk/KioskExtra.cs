using FenteTia.Models;

namespace LanvaVel.Models.Kiosk
{
    /// <summary>
    /// An extra as the kiosk offers it: ticked or not, grouped by its category's name.
    /// </summary>
    public class KioskExtra : ExtraModel
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set { SetProperty(value, ref _isChecked); }
        }

        public string ExtraCategName => Category?.Descr;

        /// <summary>
        /// The price shown beside an extra that costs something; empty for a free one.
        /// </summary>
        public string OptionalUnitPriceView => UPrice > 0 ? $"+{UPrice:C}" : string.Empty;
    }
}

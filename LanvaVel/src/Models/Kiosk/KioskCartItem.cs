using CommunityToolkit.Mvvm.ComponentModel;

namespace LanvaVel.Models.Kiosk
{
    /// <summary>
    /// A line of the kiosk cart. Lines are told apart by UId, since the same product can be added
    /// with other extras.
    /// </summary>
    public partial class KioskCartItem : ObservableObject
    {
        public Guid UId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Total))]
        private decimal quantity;

        public decimal UnitPrice { get; set; }
        public List<KioskExtra> Extras { get; set; } = [];

        [ObservableProperty]
        private string imageUrl;

        /// <summary>
        /// (unit price + the extras that cost something) × quantity, as the order is sent.
        /// </summary>
        public decimal Total => (UnitPrice + (Extras?.Where(x => x.FPrice > 0).Sum(x => x.FPrice) ?? 0)) * Quantity;
    }
}

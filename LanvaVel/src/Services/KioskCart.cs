/*
 * Holds the kiosk order lines and keeps the running total and item count in step with them. Each
 * change (add, remove, clear, plus, minus) ends by summing all lines again, so Total and
 * TotalQuantity always match Items after these calls. The toolkit generates the Total and
 * TotalQuantity properties and the PlusQntCommand and MinusQntCommand commands that a view binds
 * to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanvaVel.Models.Kiosk;
using FenteTia.Models;
using System.Collections.ObjectModel;

namespace LanvaVel.Services
{
    public partial class KioskCart : ObservableObject
    {
        private ObservableCollection<KioskCartItem> _items = new();

        public ObservableCollection<KioskCartItem> Items
        {
            get => _items;
            set
            {
                // Replacing the collection raises change notifications for the commands as well as
                // Items.
                if (Equals(_items, value)) return;
                _items = value;
                OnPropertyChanged(nameof(PlusQntCommand));
                OnPropertyChanged(nameof(MinusQntCommand));
                OnPropertyChanged(nameof(Items));
            }
        }

        [ObservableProperty]
        private decimal total;

        [ObservableProperty]
        private decimal totalQuantity;

        public void AddItem(ProductModel product, decimal qnt, decimal unitPrice, IEnumerable<ExtraModel> extras) 
        {
            // Each call adds a new line, even for the same product, so the same product with
            // different extras stays separate.
            Items.Add(new KioskCartItem
            {
                UId = Guid.NewGuid(), //uuid for each product of the same kind, to be used instead of ProductId, to allow differentiation due to extras
                ProductId = product.id,
                ProductName = product.perig,
                Quantity = qnt,
                UnitPrice = unitPrice,
                Extras = Mapper.MapExtraToKioskExtra(extras),
                ImageUrl = product.ImageUrl
            });
            CalculateTotal();
        }

        public void Remove(Guid uId)
        {
            Items.Remove(Items.FirstOrDefault(x => x.UId == uId));
            CalculateTotal();
        }

        public void Clear()
        {
            Items.Clear();
            CalculateTotal();
        }

        [RelayCommand]
        public void PlusQnt(KioskCartItem item) 
        {
            item.Quantity += 1;
            CalculateTotal();

        }

        [RelayCommand]
        public void MinusQnt(KioskCartItem item)
        {
            // A quantity of 2 drops to 1, and at 1 the line is removed. A quantity below 1, such
            // as 0.5, is left unchanged.
            if (item.Quantity > 1)
            {
                item.Quantity -=  1;
                CalculateTotal();
            }
            else if (item.Quantity == 1)
            {
                Items.Remove(item);
                CalculateTotal();
            }
        }

        private void CalculateTotal() 
        {
            // Lines with totals 3.50 and 2.00 and quantities 2 and 1 give Total 5.50 and
            // TotalQuantity 3.
            Total = Items.Sum(x => x.Total);
            TotalQuantity = Items.Sum(x => x.Quantity);

        }
    }
}

/*
 * Shows one product so the customer can choose a quantity and add it to the cart. Init sets the
 * quantity to 1, loads the product by id and takes its unit price from the active takeaway price
 * list. The quantity buttons keep the quantity at 1 or more. Whenever the quantity or the unit
 * price actually changes, the setters raise a change notification for Total. Adding passes the
 * product, quantity, unit price and a non-null extras list to the cart on KioskService, then
 * returns to the previous page.
 */
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using LanvaVel.Models.Kiosk;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia.Common.Helpers;
using FenteTia.Models;

namespace LanvaVel.PageModels.Kiosk;

internal partial class KioskProductOrderPageModel : FreshBasePageModel
{
    private readonly IDataStorageService dataStorage;
    private KioskService _kioskService;
    private ProductViewModel _product;
    private int _quantity;
    private decimal _unitPrice;
    private List<KioskExtra>? _selectedExtras;

    public KioskService KioskService
    {
        get => _kioskService;
        set => SetProperty(ref _kioskService, value, "KioskService");
    }

    public ProductViewModel Product
    {
        get => _product;
        set => SetProperty(ref _product, value, "Product");
    }

    public int Quantity
    {
        get => _quantity;
        set
        {
            if (_quantity == value)
                return;
            _quantity = value;
            RaisePropertyChanged("Total");
            // The command names are raised as well, so the bound buttons re-read their commands
            // after a quantity change.
            RaisePropertyChanged("IncreaseQntCommand");
            RaisePropertyChanged("DecreaseQntCommand");
            RaisePropertyChanged("Quantity");
        }
    }

    /// <summary>
    /// For example, a unit price of 2.50 and a quantity of 3 give a total of 7.50.
    /// </summary>
    public decimal Total => UnitPrice * (decimal?)Quantity ?? decimal.Zero;

    public decimal UnitPrice
    {
        get => _unitPrice;
        set
        {
            // decimal.Equals ignores scale, so a change from 2.5 to 2.50 raises no notification.
            if (decimal.Equals(_unitPrice, value))
                return;
            _unitPrice = value;
            RaisePropertyChanged("Total");
            RaisePropertyChanged("UnitPrice");
        }
    }

    public KioskSettings? KioskSettings => App.Model.KioskSettings;

    public List<KioskExtra>? SelectedExtras
    {
        get => _selectedExtras;
        set => SetProperty(ref _selectedExtras, value, "SelectedExtras");
    }

    public KioskProductOrderPageModel(IDataStorageService dataStorage, KioskService kioskService)
    {
        this.dataStorage = dataStorage;
        KioskService = kioskService;
    }

    /// <summary>
    /// Quantity is reset before anything is awaited; a non-int initData leaves the product and
    /// price unset.
    /// </summary>
    public override async void Init(object initData)
    {
        Quantity = 1;
        if (initData is int productId)
        {
            var product = await dataStorage.GetProductByIdAsync(productId);

            // The large image size is used here, where the catalogue list uses the small one.
            product.ImageUrl = ImageHelper.MakeUrlAndSize("products", product.ImageUrl, 'l');
            Product = Mapper.MapProductToViewModel(product);

            // The price list is always chosen for the station and the takeaway program type,
            // whatever delivery type was picked on the previous page.
            var activePriceList = PricelistHelper.GetActivePricelist(await dataStorage.GetPricelistsAsync(),
                                                                     App.Model.AppSettings.StationSetting,
                                                                     ProgramType.Takeaway, null, null);
            // The price column name is built from the active takeaway price list, e.g. column
            // value 2 selects "timhm2"; a product without that column gets a unit price of zero.
            string pricelistColumn = $"timhm{activePriceList.ColumnValue}";
            var activePricelist = product.UnitPrices.FirstOrDefault(x => x.Column == pricelistColumn);
            UnitPrice = activePricelist?.Price ?? decimal.Zero;
            // The UnitPrice setter stays silent when the price does not change, for example when
            // it stays zero, so Total is raised here explicitly.
            RaisePropertyChanged("Total");
        }
    }

    [RelayCommand]
    private async Task AddToCartAsync()
    {
        try
        {
            // When no extras were picked, an empty list is passed so the cart always receives a
            // list.
            if (SelectedExtras == null)
                SelectedExtras = new List<KioskExtra>();

            KioskService.Cart.AddItem(Product, Quantity, UnitPrice, SelectedExtras);
            // The page is popped only after AddItem returns; any exception from adding or popping
            // is caught silently and the page stays open.
            await PopPageModel();
        }
        catch (Exception)
        {
        }
    }

    [RelayCommand]
    private void IncreaseQnt()
    {
        // There is no upper limit on the quantity.
        Quantity++;
        RaisePropertyChanged("Total");
    }

    [RelayCommand]
    private void DecreaseQnt()
    {
        // The quantity cannot go below 1, so these buttons never produce a zero line.
        if (Quantity > 1)
        {
            Quantity--;
            RaisePropertyChanged("Total");
        }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        // Leaves the page without touching the cart.
        await PopPageModel();
    }
}

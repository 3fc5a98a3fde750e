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
    private KioskService fva;
    private ProductViewModel fvb;
    private int fvc;
    private decimal fvd;
    private List<KioskExtra>? fve;

    public KioskService KioskService
    {
        get => fva;
        set => SetProperty(ref fva, value, "KioskService");
    }

    public ProductViewModel Product
    {
        get => fvb;
        set => SetProperty(ref fvb, value, "Product");
    }

    public int Quantity
    {
        get => fvc;
        set
        {
            if (fvc == value)
                return;
            fvc = value;
            RaisePropertyChanged("Total");
            // The command names are raised as well so that controls bound to the increase and
            // decrease commands refresh alongside the quantity.
            RaisePropertyChanged("IncreaseQntCommand");
            RaisePropertyChanged("DecreaseQntCommand");
            RaisePropertyChanged("Quantity");
        }
    }

    /// <summary>
    /// Quantity is an int, so the cast to a nullable type never yields null and the fallback to
    /// zero is not reached; e.g. 2.50 × 3 = 7.50.
    /// </summary>
    public decimal Total => UnitPrice * (decimal?)Quantity ?? decimal.Zero;

    public decimal UnitPrice
    {
        get => fvd;
        set
        {
            if (decimal.Equals(fvd, value))
                return;
            fvd = value;
            RaisePropertyChanged("Total");
            RaisePropertyChanged("UnitPrice");
        }
    }

    public KioskSettings? KioskSettings => App.Model.KioskSettings;

    public List<KioskExtra>? SelectedExtras
    {
        get => fve;
        set => SetProperty(ref fve, value, "SelectedExtras");
    }

    public KioskProductOrderPageModel(IDataStorageService dataStorage, KioskService kioskService)
    {
        this.dataStorage = dataStorage;
        KioskService = kioskService;
    }

    /// <summary>
    /// Quantity starts at 1 on every open, since page model instances may be reused for a new
    /// product.
    /// </summary>
    public override async void Init(object initData)
    {
        Quantity = 1;
        if (initData is int productId)
        {
            var product = await dataStorage.GetProductByIdAsync(productId);

            product.ImageUrl = ImageHelper.MakeUrlAndSize("products", product.ImageUrl, 'l');
            Product = Mapper.MapProductToViewModel(product);

            var activePriceList = PricelistHelper.GetActivePricelist(await dataStorage.GetPricelistsAsync(),
                                                                     App.Model.AppSettings.StationSetting,
                                                                     ProgramType.Takeaway, null, null);
            // The price column name is built from the active takeaway price list, e.g. column
            // value 2 selects "timhm2"; a product without that column gets a unit price of zero.
            string pricelistColumn = $"timhm{activePriceList.ColumnValue}";
            var activePricelist = product.UnitPrices.FirstOrDefault(x => x.Column == pricelistColumn);
            // UnitPrice skips notification for an equal value, so Total is raised explicitly after
            // loading.
            UnitPrice = activePricelist?.Price ?? decimal.Zero;
            RaisePropertyChanged("Total");
        }
    }

    [RelayCommand]
    private async Task AddToCartAsync()
    {
        try
        {
            // The cart is always given a list, empty when no extras were chosen.
            if (SelectedExtras == null)
                SelectedExtras = new List<KioskExtra>();

            // A failure while adding or popping is swallowed, so the page stays open with its
            // current selection.
            KioskService.Cart.AddItem(Product, Quantity, UnitPrice, SelectedExtras);
            await PopPageModel();
        }
        catch (Exception)
        {
        }
    }

    [RelayCommand]
    private void IncreaseQnt()
    {
        Quantity++;
        RaisePropertyChanged("Total");
    }

    [RelayCommand]
    private void DecreaseQnt()
    {
        // Quantity is kept at 1 or more; the decrease command does nothing at 1.
        if (Quantity > 1)
        {
            Quantity--;
            RaisePropertyChanged("Total");
        }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        await PopPageModel();
    }
}

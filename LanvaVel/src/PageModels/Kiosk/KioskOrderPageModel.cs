/*
 * Drives the kiosk catalogue. Init loads root categories in the language chosen on KioskService,
 * falling back to a query without a language when that yields nothing. It keeps only
 * client-visible categories in order and maps the order-type string onto the service's delivery
 * type. Selecting a category fills Items with either its subcategories or its takeaway products,
 * and selecting a product item opens the product order page with its id. The cart lives on
 * KioskService, so cancelling clears it before returning to the root page.
 */
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using LanvaVel.Models.Kiosk;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia.Models;

namespace LanvaVel.PageModels.Kiosk;

internal partial class KioskOrderPageModel : FreshBasePageModel
{
    private readonly IDataStorageService dataStorageService;
    private string CurrentPricelistColumn;
    private ProgramType programType = ProgramType.Takeaway;
    private List<CategoryModel> _rootCategories;
    /// <summary>
    /// Starts as an empty list so bindings see an empty catalogue, not null, until a category is
    /// chosen.
    /// </summary>
    private IEnumerable<ICatalogueItem> _items = new List<KioskProductVM>();

    public List<CategoryModel> RootCategories
    {
        get => _rootCategories;
        set => SetProperty(ref _rootCategories, value, "RootCategories");
    }


    public KioskSettings? KioskSettings => App.Model.KioskSettings;

    public IEnumerable<ICatalogueItem> Items
    {
        get => _items;
        set => SetProperty(ref _items, value, "Items");
    }

    public KioskService KioskService { get; }

    public KioskOrderPageModel(IDataStorageService dataStorageService, KioskService kioskService)
    {
        // An empty list lets OnCategorySelectedAsync run its lookup safely before the async Init
        // has filled the categories.
        RootCategories = [];
        this.dataStorageService = dataStorageService;
        this.KioskService = kioskService;
    }

    /// <summary>
    /// Declared async void, so the caller does not wait for the categories to arrive before the
    /// page is shown.
    /// </summary>
    public override async void Init(object initData)
    {
        var roots = await dataStorageService.GetCategoriesWithTakeawayProductsAsync(KioskService.LanguageId);

        // A second query without a language id runs only when a language was set and its query
        // returned no categories.
        if (KioskService.LanguageId.HasValue &&  roots.Any() == false)
        {
            roots = await dataStorageService.GetCategoriesWithTakeawayProductsAsync();
        }

        foreach (var category in roots)
            category.ImageURL = ImageHelper.MakeUrlAndSize("categories", category.ImageURL, 's');

        var sortedRoots = roots.OrderBy(x => x.order).ToList();
        // Categories whose ShowonClient is false or null are dropped after sorting by order.
        sortedRoots.RemoveAll(x => x.ShowonClient != true);
        RootCategories = sortedRoots;

        if(initData is string orderType)
        {
            // Any value other than "eatin", including unknown text, gives TakeOut; a non-string
            // initData leaves the delivery type as it was.
            KioskService.DeliveryType = orderType switch
            {
                "eatin" => ExecuteOrderDeliveryType.EatIn,
                "takeout" => ExecuteOrderDeliveryType.TakeOut,
                _ => ExecuteOrderDeliveryType.TakeOut,
            };
        }
    }

    [RelayCommand]
    private async Task OnCategorySelectedAsync(int categoryId)
    {
        // Only root categories are searched, so the id of a subcategory shown in Items finds
        // nothing and the call returns.
        var category = RootCategories.FirstOrDefault(x => x.Id == categoryId);
        if (category == null) return;

        if (category.SubCategories?.Count > 0)
        {
            Items = Mapper.MapCategoriesToViewModel(category.SubCategories);
        }
        else
        {
            var products = await dataStorageService.GetProductsByCategoryAsync(categoryId, KioskService.LanguageId);
            // Same fallback as in Init: a language-neutral query is tried when the chosen language
            // has no products for this category.
            if (!products.Any() && KioskService.LanguageId != null)
            {
                products = await dataStorageService.GetProductsByCategoryAsync(categoryId);
            }

            products = products.OrderBy(x => x.OrderInOmad);
            // Only products flagged ShowTogo are listed, each with its image URL rewritten to the
            // small size.
            products = products.Where(x => x.ShowTogo);
            foreach (var product in products)
                product.ImageUrl = ImageHelper.MakeUrlAndSize("products", product.ImageUrl, 's');

            Items = Mapper.MapProductsToViewModel(products);
        }
    }


    [RelayCommand]
    private async Task OnProductSelect(int productId)
    {
        // The lookup runs over the items currently shown; a category item does nothing here, and a
        // product opens its order page.
        var product = Items.FirstOrDefault(x => x.GetId() == productId);
        if (product == null) return;

        switch (product)
        {
            case CategoryVM cat:
                break;
            case ProductViewModel prod:
                await PushPageModel<KioskProductOrderPageModel>(prod.id);
                break;
        }
    }

    [RelayCommand]
    private async Task ShowCart()
    {
        await PushPageModel<KioskCartPageModel>();
    }

    [RelayCommand]
    private async Task CancelOrder()
    {
        // The cart is emptied before returning to the root page, so the next order starts with no
        // lines.
        KioskService.Cart.Clear();
        await PopToRoot();
    }
}

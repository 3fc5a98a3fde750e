/*
 * Drives an e-catalog page that, on appearing, sets the active price list column and loads the
 * languages, downloads items for each language, then either shows a language picker or goes
 * straight to products. Choosing a language loads that language's categories and selects the first
 * top-level one. Selecting a category either drills into its children or loads its products from
 * the data storage service. The State string moves the page between language, product and
 * product-detail views. Commands are built anew on every read, so setters raise change
 * notifications for command properties to make bindings fetch fresh instances.
 */
using LanvaVel.Models;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia;
using FenteTia.Common.Helpers;
using FenteTia.Models;
using FenteTia.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanvaVel.PageModels;
internal class EcatalogPageModel : FreshMvvm.Maui.FreshBasePageModel
{
    private CategoryVM _currentSelectedCategory;

    private readonly IDataStorageService dataStorageService;

    public CategoryVM CurrentSelectedCategory
    {
        get => _currentSelectedCategory;
        // An equal value returns early, so re-selecting the same category neither notifies nor
        // touches the flags. Otherwise every entry in the current Categories list is unselected
        // before the new value is marked, so it is the only flagged entry when it belongs to that
        // list.
        set
        {
            if (Equals(_currentSelectedCategory, value))
            {
                return;
            }

            _currentSelectedCategory = value;
            RaisePropertyChanged(nameof(CanNavigateToParentCategory));
            RaisePropertyChanged(nameof(CurrentSelectedCategory));
            Categories.ForEach(x => x.IsSelected = false);
            _currentSelectedCategory.IsSelected = true;
        }
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
                return;

            _isBusy = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Keyed by product id; loadItemsByGroup reads the byte to set each product's stock status, and
    /// an empty map leaves all statuses untouched.
    /// </summary>
    private Dictionary<int, byte> _apothemaDic;
    public Dictionary<int, byte> Apothema_Dic
    {
        get => _apothemaDic;
        set
        {
            if (Equals(_apothemaDic, value))
            {
                return;
            }

            _apothemaDic = value;
            RaisePropertyChanged();
        }
    }

    private FullyObservableCollection<ECatalogProductVM> _currentItems;
    public FullyObservableCollection<ECatalogProductVM> CurrentItems
    {
        get => _currentItems;
        set
        {
            if (Equals(_currentItems, value))
            {
                return;
            }

            _currentItems = value;
            RaisePropertyChanged(nameof(NavigateToParentCategoryCommand));
            RaisePropertyChanged();
        }
    }

    private ECatalogProductVM _currentSelectedProduct;
    public ECatalogProductVM CurrentSelectedProduct
    {
        get => _currentSelectedProduct;
        set
        {
            if (Equals(_currentSelectedProduct, value))
            {
                return;
            }

            _currentSelectedProduct = value;
            RaisePropertyChanged(nameof(SelectProductCommand));
            RaisePropertyChanged();
        }
    }

    private List<CategoryVM> _allCategories;
    public List<CategoryVM> AllCategories
    {
        get => _allCategories;
        set
        {
            if (Equals(_allCategories, value))
            {
                return;
            }

            _allCategories = value;
            RaisePropertyChanged(nameof(NavigateToParentCategoryCommand));
            RaisePropertyChanged();
        }
    }

    private List<CategoryVM> _categories;
    public List<CategoryVM> Categories
    {
        get => _categories;
        set
        {
            if (Equals(_categories, value))
            {
                return;
            }

            _categories = value;
            RaisePropertyChanged(nameof(NavigateToParentCategoryCommand));
            RaisePropertyChanged();
        }
    }

    public bool IsSubCategorySelected => ParentCategory != null;

    private CategoryModel _parentCategory;
    public CategoryModel ParentCategory
    {
        get => _parentCategory;
        set
        {
            if (Equals(_parentCategory, value))
            {
                return;
            }

            _parentCategory = value;
            RaisePropertyChanged(nameof(IsSubCategorySelected));
            RaisePropertyChanged(nameof(CanNavigateToParentCategory));
            RaisePropertyChanged(nameof(NavigateToParentCategoryCommand));
            RaisePropertyChanged();
        }
    }

    private string _state;
    public string State
    {
        get => _state;
        set
        {
            if (string.Equals(_state, value, StringComparison.Ordinal))
            {
                return;
            }

            _state = value;
            RaisePropertyChanged(nameof(StateBackNavigationCommand));
            RaisePropertyChanged();
        }
    }

    private List<Languages> _languages;
    public List<Languages> Languages
    {
        get => _languages;
        set
        {
            if (Equals(_languages, value))
            {
                return;
            }

            _languages = value;
            RaisePropertyChanged(nameof(LanguageItemHeight));
            RaisePropertyChanged();
        }
    }

    private Languages _selectedLanguage;
    public Languages SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            if (Equals(_selectedLanguage, value))
            {
                return;
            }

            _selectedLanguage = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Each language row counts as 60, so three languages give 180; Languages must be non-null,
    /// which the constructor ensures by assigning an empty list.
    /// </summary>
    public int LanguageItemHeight => Languages.Count * 60;

    /// <summary>
    /// True when the selected category has children to open or a parent is set; it reads
    /// CurrentSelectedCategory without a null check.
    /// </summary>
    public bool CanNavigateToParentCategory => CurrentSelectedCategory.Children > 0 || ParentCategory != null;

    public EcatalogPageModel(IDataStorageService dataStorageService)
    {
        Apothema_Dic = new Dictionary<int, byte>();
        CurrentItems = new FullyObservableCollection<ECatalogProductVM>();
        Languages = new List<Languages>();

        this.dataStorageService = dataStorageService;
    }

    /// <summary>
    /// Runs on every appearance, so the whole load sequence repeats each time; IsBusy stays true
    /// while it runs.
    /// </summary>
    protected async override void ViewIsAppearing()
    {
        IsBusy = true;

        // The price list is awaited first, so ECatalogProductVM.CurrentPricelist is set before a
        // language is chosen and products load.
        await DownloadCurrentPricelist();

        // A new list is assigned, so the setter raises change notifications for it and for
        // LanguageItemHeight. A failed request gives null, which is no languages.
        Languages = new List<Languages>(await App.Model.Proxy.GetLanguageDescr() ?? []);

        // Items are downloaded one language at a time, each download awaited before the next
        // starts.
        foreach (var item in Languages)
        {
            await App.Model.DownloadItems(item.Id);
        }

        // The language picker is shown only when there is a real choice. With one language the
        // page selects it, as a tap on it would, and goes straight to products.
        if (Languages.Count > 1)
        {
            State = "LanguageState";
        }
        else
        {
            State = "ProductsState";
            SelectedLanguage = Languages.FirstOrDefault();
            // Execute starts the async handler and returns at its first await, so categories may
            // still be loading when IsBusy is cleared below.
            LanguageSelectCommand.Execute(null);
        }

        IsBusy = false;
    }

    /// <summary>
    /// A non-null argument shows its direct children and makes it the parent; null shows the
    /// top-level categories and clears the parent.
    /// </summary>
    private void SetCategories(CategoryModel onlyForParent)
    {
        // Any exception, such as AllCategories still being null, is swallowed, leaving Categories
        // as it was even if ParentCategory has already changed.
        try
        {
            if (onlyForParent != null)
            {
                ParentCategory = onlyForParent;
                // With a parent whose Id is 5, only categories whose ParentId is 5 remain, sorted
                // by order ascending.
                Categories = AllCategories.Where(c => c.ParentId != null && c.ParentId == onlyForParent.Id).OrderBy(c => c.order).ToList();
            }
            else
            {
                if (ParentCategory != null)
                {
                    ParentCategory = null;
                }
                Categories = AllCategories.Where(c => c.ParentId == null).OrderBy(c => c.order).ToList();
            }
        }
        catch (Exception)
        {
        }
    }

    private async Task DownloadCurrentPricelist()
    {
        try
        {
            // The price list is read from the user storage cache under the "pricelist" key, with
            // the proxy call passed as the factory that fills it.
            var pricelist = await CacheManager.UserStorageCache.GetOrInsertObjectAsync("pricelist", async () =>
            {
                return await App.Model.Proxy.GetAllTimokatAsync();
            });
            var currentPricelist = PricelistHelper.GetActivePricelist(pricelist, App.Model.AppSettings.StationSetting);
            // The column name is static, so every ECatalogProductVM looks up its price in this
            // same column; a failure leaves the previous value.
            ECatalogProductVM.CurrentPricelist = "timhm" + currentPricelist.ColumnValue.ToString();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Shows the products of one category in the given language, ordered by the app setting, with
    /// stock status and image addresses applied.
    /// </summary>
    private async Task loadItemsByGroup(int groupId, int? IdLang)
    {
        try
        {
            // The collection is cleared first, so a failure below leaves the page with no products
            // rather than the old ones.
            CurrentItems.Clear();

            var products = Mapper.ECatalogProductToViewModels(await dataStorageService.GetProductsByCategoryAsync(groupId, IdLang));

            // Setting 1 orders by OrderInOmad, 2 by perig; any other value keeps the order the
            // storage returned.
            if (App.Model.AppSettings.ProductsOrderingSetting == 1)
            {
                products = products.OrderBy(p => p.OrderInOmad).ToList();
            }
            else if (App.Model.AppSettings.ProductsOrderingSetting == 2)
            {
                products = products.OrderBy(p => p.perig).ToList();
            }

            if (Apothema_Dic?.Count > 0)
            {
                foreach (var product in products)
                {
                    if (Apothema_Dic.TryGetValue(product.id, out var inStock))
                    {
                        // A stored 20 gives OutOfStock and any other stored value NearEnd;
                        // products without an entry keep their status.
                        if (inStock == 20)
                        {
                            product.StockStatus = ProductStockStatuses.OutOfStock;
                        }
                        else
                        {
                            product.StockStatus = ProductStockStatuses.NearEnd;
                        }
                    }
                }
            }

            foreach (var product in products)
            {
                if (!string.IsNullOrEmpty(product.ImageUrl))
                {
                    product.ImageUrl = product.ImageUrl.Replace("\\", "/").Replace("_l.jpg", "_m.jpg").Insert(0, "http://" + App.Model.CurrentConnectedServer.Ip + ":31514/FENLEVIA/Images/");
                }
            }

            // A new collection is assigned, so the setter notifies bindings once instead of once
            // per added item.
            CurrentItems = new(products);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Product view model that adds an image flag and the price taken from the current price list
    /// column.
    /// </summary>
    public class ECatalogProductVM : ProductViewModel
    {
        public static string CurrentPricelist;

        public bool HasImage => ImageUrl?.Length > 0;

        /// <summary>
        /// Scans UnitPrices for the first entry whose Column equals the shared CurrentPricelist; no
        /// prices or no match gives 0.
        /// </summary>
        public decimal CurrentPricelistPrice
        {
            get
            {
                if (UnitPrices == null)
                {
                    return 0.0m;
                }

                foreach (var p in UnitPrices)
                {
                    if (p.Column == CurrentPricelist)
                    {
                        return p.Price;
                    }
                }

                return 0.0m;
            }
        }
    }

    /// <summary>
    /// A category with children is opened in place; a leaf category loads its products for the
    /// selected language.
    /// </summary>
    public ICommand SelectCategoryCommand => new Command(async o =>
    {
        IsBusy = true;

        if (CurrentSelectedCategory.Children > 0)
        {
            ParentCategory = CurrentSelectedCategory;
            CurrentItems.Clear();
            SetCategories(CurrentSelectedCategory);
            // First() throws when the list is empty; the selection then moves to the first child,
            // which also updates the selection flags.
            CurrentSelectedCategory = Categories.First();
        }
        else
        {
            await loadItemsByGroup(CurrentSelectedCategory.Id, SelectedLanguage.Id);
        }
        IsBusy = false;
    });

    public enum ECatalogMode
    {
        ViewOnly,
        ViewAndOrder,
        KioskMode
    }

    /// <summary>
    /// Opens product details only when a product is selected.
    /// </summary>
    public ICommand SelectProductCommand => new Command(o =>
    {
        if (CurrentSelectedProduct == null)
        {
            return;
        }

        State = "ProductDetailsState";
    });

    /// <summary>
    /// A null SelectedLanguage does nothing; otherwise the language's categories replace
    /// AllCategories and the page resets to the top level.
    /// </summary>
    public ICommand LanguageSelectCommand => new Command(async o =>
    {
        if (SelectedLanguage != null)
        {
            AllCategories = Mapper.MapCategoriesToViewModel(await dataStorageService.GetCategoriesAsync(SelectedLanguage.Id));

            SetCategories(null);
            // The first top-level category is selected but its products are not loaded until
            // SelectCategoryCommand runs.
            CurrentSelectedCategory = Categories.First();
            CurrentSelectedProduct = null;
            State = "ProductsState";
        }
    });

    /// <summary>
    /// Only the product-details state goes back, to the product list; in any other state the
    /// command has no effect.
    /// </summary>
    public ICommand StateBackNavigationCommand => new Command(() =>
    {
        if (State == "ProductDetailsState")
        {
            CurrentSelectedProduct = null;
            State = "ProductsState";

            RaisePropertyChanged(nameof(State));
        }
    });

    /// <summary>
    /// Returns straight to the top-level categories whatever the depth, clearing shown products and
    /// selecting the first root category.
    /// </summary>
    public ICommand NavigateToParentCategoryCommand => new Command(() =>
    {
        CurrentItems.Clear();
        SetCategories(null);
        CurrentSelectedCategory = Categories.First();
    });
}

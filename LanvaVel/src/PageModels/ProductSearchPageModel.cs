/*
 * Searches products by description for a picker page and hands the chosen result back through a
 * command supplied by the caller. Init stores that command, and the generated SearchProduct
 * command fills SearchResults from the storage service. Each of the two selection commands runs
 * the stored command with the chosen result. ResultSelected then closes the page, while ResultAdd
 * keeps it open and shows a toast, so several products can be added in one visit.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Services;
using LanvaVel.ViewModels;

namespace LanvaVel.PageModels;
internal partial class ProductSearchPageModel : FreshBasePageModel
{
    private readonly IDataStorageService dataStorageService;

    public String SearchTerm
    {
        get => _SearchTerm;
        set
        {
            if (string.Equals(_SearchTerm, value, StringComparison.Ordinal))
                return;
            _SearchTerm = value;
            RaisePropertyChanged(nameof(SearchTerm));
        }
    }
    private string _SearchTerm;

    public ObservableCollection<ProductSearchResult> SearchResults
    {
        get => _SearchResult;
        set
        {
            if (Equals(_SearchResult, value))
                return;
            _SearchResult = value;
            RaisePropertyChanged(nameof(SearchResults));
        }
    }
    private ObservableCollection<ProductSearchResult> _SearchResult;

    private ICommand productSelectedCommand;

    /// <summary>
    /// Only an ICommand passed as init data is kept; any other data leaves productSelectedCommand
    /// null, so the selection commands then only close the page or show the toast.
    /// </summary>
    public override void Init(object initData)
    {
        base.Init(initData);
        if (typeof(ICommand).IsAssignableFrom(initData.GetType()))
        {
            productSelectedCommand = (ICommand)initData;
        }
    }


    public ProductSearchPageModel(IDataStorageService dataStorageService)
    {
        this.dataStorageService = dataStorageService;
        SearchTerm = "";
        SearchResults = [];
    }

    [RelayCommand]
    private async Task SearchProductAsync()
    {
        // Terms of fewer than three characters, such as "ab", empty the results instead of
        // querying.
        if (SearchTerm.Length>2)
        {
            List<ProductSearchResult> products = Mapper.MapProductToSearchResults(await dataStorageService!.SearchProductsByDescriptionAsync(SearchTerm, 10));
            // The page shows each result under the name of its category.
            foreach (var product in products)
                product.CategoryDescription = (await dataStorageService.GetCategoryByIdAsync(product.idomades))?.perig;
            // The existing collection is cleared and refilled rather than replaced, so views bound
            // to it get item notifications while the property itself stays the same.
            SearchResults.Clear();
            foreach (var product in products)
            {
                SearchResults.Add(product);
            }
        }
        else
        {
            SearchResults.Clear();
        }
    }
    [RelayCommand]
    async void ResultSelected(ProductSearchResult selectedResult)
    {
        productSelectedCommand?.Execute(selectedResult);
        await PopPageModel();
    }
    [RelayCommand]
    private async void ResultAdd(ProductSearchResult selectedResult)
    {
        productSelectedCommand?.Execute(selectedResult);
        await Toast.Make(string.Format(L10n.Localize("Order_ProductAddedToCart"), selectedResult.perig), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
    }
}

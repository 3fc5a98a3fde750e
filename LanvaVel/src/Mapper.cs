/*
 * Converts data and payment models into view models and kiosk objects for the app, using
 * Mapperly's source generator. The generator writes the bodies of the partial methods at build
 * time. Because of UseDeepCloning, those generated bodies copy nested objects instead of sharing
 * them. Category and transaction items are mapped by hand, and both hand-written mappers call the
 * generated ExtrasToViewModel to convert their extras.
 */
namespace LanvaVel;

using Riok.Mapperly.Abstractions;
using LanvaVel.ViewModels;
using LanvaVel.PageModels;
using FenteTia.Models;
using PrisaRix.Services.Payments.AppGateway;
using LanvaVel.Models.Kiosk;

[Mapper(UseDeepCloning = true)]
internal static partial class Mapper
{
    /// <summary>
    /// Nullable source and target let the generated code return null for null input instead of
    /// throwing.
    /// </summary>
    public static partial List<ProductViewModel>? MapProductsToViewModel(IEnumerable<ProductModel>? products);
    public static partial ProductViewModel? MapProductToViewModel(ProductModel? product);

    /// <summary>
    /// Mapperly can use the hand-written MapCategoryToViewModel below for each element, because its
    /// types match.
    /// </summary>
    public static partial List<CategoryVM>? MapCategoriesToViewModel(IEnumerable<CategoryModel>? categories);

    /// <summary>
    /// Children, Descriptions and SubCategories are assigned directly, so they are not cloned here
    /// even though the mapper is set to deep cloning.
    /// </summary>
    public static CategoryVM MapCategoryToViewModel(CategoryModel category)
    {
        return new CategoryVM()
        {
            Id = category.Id,
            perig = category.perig,
            special = category.special,
            logist_om = category.logist_om,
            Extras = ExtrasToViewModel(category.Extras).ToArray(),
            order = category.order,
            Piato = category.Piato,
            ColorHex = category.ColorHex,
            ShowonClient = category.ShowonClient,
            ParentId = category.ParentId,
            Children = category.Children,
            Descriptions = category.Descriptions,
            SubCategories = category.SubCategories,
            ImageURL = category.ImageURL,
        };
    }

    public static partial List<TableSummaryViewModel>? MapTableSummary(TableSummaryModel[]? tableSummary);
    public static partial List<EcatalogPageModel.ECatalogProductVM>? ECatalogProductToViewModels(IEnumerable<ProductModel>? tableSummary);


    /// <summary>
    /// Both hand-written mappers use this generated method for their extras.
    /// </summary>
    public static partial List<ExtraViewModel>? ExtrasToViewModel(IEnumerable<ExtraModel>? extras);
    public static partial List<ExtraCategoryVM>? ExtrasCategoryToViewModel(IEnumerable<ExtraCategory>? extras);

    /// <summary>
    /// Builds the list eagerly. An empty input gives an empty list, while a null sequence makes
    /// Select throw.
    /// </summary>
    public static List<TransItemViewModel> TransItemsToViewModel(IEnumerable<TranstrExtendedModel> tableItems)
    {
        return tableItems.Select(x => TransItemToViewModel(x)).ToList();
    }
    /// <summary>
    /// Written by hand so that Extras can be wrapped in a FullyObservableCollection, which a plain
    /// generated list would not give.
    /// </summary>
    public static TransItemViewModel TransItemToViewModel(TranstrExtendedModel tableItem)
    {
        return new TransItemViewModel()
        {
            Id = tableItem.Id,
            CreditCardId = tableItem.CreditCardId,
            deltio_paraggelias = tableItem.deltio_paraggelias,
            perig = tableItem.perig,
            fpa = tableItem.fpa,
            fpa100 = tableItem.fpa100,
            guid = tableItem.guid,
            HasReceipt = tableItem.HasReceipt,
            ekpt = tableItem.ekpt,
            kerasma_idtrans = tableItem.kerasma_idtrans,
            HotelId = tableItem.HotelId,
            idAPOTH = tableItem.idAPOTH,
            IdBonus = tableItem.IdBonus,
            iddiscount = tableItem.iddiscount,
            IdLogar = tableItem.IdLogar,
            IdPHEAD = tableItem.IdPHEAD,
            IdServit = tableItem.IdServit,
            idSERVITCash = tableItem.idSERVITCash,
            idServitkerasma = tableItem.idServitkerasma,
            kitchenready = tableItem.kitchenready,
            Parea = tableItem.ypologar,
            piato = tableItem.piato,
            posot = tableItem.posot,
            telaxia = tableItem.telaxia,
            time1 = tableItem.time1,
            timhm = tableItem.timhm,
            ypologar = tableItem.ypologar,
            Extras = new FullyObservableCollection<ExtraViewModel>(ExtrasToViewModel(tableItem.Extras)),
        };
    }

    public static partial List<ProductSearchResult>? MapProductToSearchResults(IEnumerable<ProductModel>? products);

    public static partial List<KitchenLogarVM>? MapKitchenToViewModel(IEnumerable<FenteTia.Models.Kitchen.KitchenLOGAR>? kitchenItems);

    public static partial CardPaymentInfoDto? MapCardPaymentInfo(PaymentResult? paymentResult);

    public static partial List<KioskExtraCategory>? MapExtraCategoryToKioskExtraCategory(IEnumerable<ExtraCategory>? extraCategories);
    public static partial List<KioskExtra>? MapExtraToKioskExtra(IEnumerable<ExtraModel>? extras);
}

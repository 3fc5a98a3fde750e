/*
 * Declares asynchronous storage for tables, FLATS, categories, products, price lists, languages,
 * stock data and failed orders. Most kinds pair a Save method with one or more Get methods.
 * Categories and products also take a nullable language id, while tables, FLATS, price lists,
 * languages and failed orders take none. The interface states no storage format, so each
 * implementation decides how the data is held.
 */
using FenteTia.Models;
using LanvaVel.Models;
using LanvaVel.ViewModels;

namespace LanvaVel.Services;

public interface IDataStorageService
{
    // Tables
    System.Threading.Tasks.Task SaveTablesAsync( System.Collections.Generic.IEnumerable<TableViewModel> tables );

    System.Threading.Tasks.Task SaveFlatsAsync( System.Collections.Generic.IEnumerable<FLATS> flats );
    // Categories
    System.Threading.Tasks.Task SaveCategoriesAsync( System.Collections.Generic.IEnumerable<CategoryModel> categories, int? idLanguage );
    
    /// <summary>
    /// Categories and products are saved and read per nullable language id, so passing the same
    /// idLanguage on both sides matters. A reader that names no language reads the default texts.
    /// </summary>
    System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<CategoryModel>> GetCategoriesAsync( int? idLanguage );

    // Products
    System.Threading.Tasks.Task SaveProductsAsync( System.Collections.Generic.IEnumerable<ProductModel> products, int? idLanguage );

    /// <summary>
    /// idLanguage is optional here and defaults to null, whereas SaveProductsAsync requires the
    /// caller to pass it explicitly.
    /// </summary>
    System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ProductModel>> GetProductsByCategoryAsync( int categoryId, int? idLanguage = null );

    /// <summary>
    /// Takes no language id, unlike GetCategoryByIdAsync and the category readers.
    /// </summary>
    System.Threading.Tasks.Task<ProductModel> GetProductByIdAsync( int productId );

    /// <summary>
    /// limit is nullable, and the contract does not say what a null limit means.
    /// </summary>
    System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ProductModel>> SearchProductsByDescriptionAsync( string searchTerm, int? limit );

    // Price lists
    System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PricelistModel>> GetPricelistsAsync();

    System.Threading.Tasks.Task SavePricelistsAsync( System.Collections.Generic.IEnumerable<PricelistModel> priceLists );

    // Languages
    System.Threading.Tasks.Task SaveLanguagesAsync( System.Collections.Generic.IEnumerable<Languages> languages );

    System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Languages>> GetLanguagesAsync();

    /// <summary>
    /// Stock is exchanged as an undeclared byte array, so the code that reads it must interpret the
    /// bytes in the same format that SaveProductsStockAsync wrote.
    /// </summary>
    System.Threading.Tasks.Task<byte[]> GetProductsStockAsync();

    System.Threading.Tasks.Task SaveProductsStockAsync( byte[] stockData );

    System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FLATS>> GetFlatsAsync();

    System.Threading.Tasks.Task<FLATS> GetFlatByIdAsync(int id);

    System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<TableViewModel>> GetTablesAsync();

    System.Threading.Tasks.Task PurgeAllAsync();
    
	System.Threading.Tasks.Task<ProductModel> GetProductByCodeAsync( string productCode );

	/// <summary>
	/// Returns an array of failed orders rather than an IEnumerable.
	/// </summary>
	System.Threading.Tasks.Task<FailedOrderModel[]> GetFailedOrderAsync();

	System.Threading.Tasks.Task AddFailedOrderAsync( FailedOrderModel failedOrder );

	/// <summary>
	/// AddFailedOrderAsync takes one order, while this method takes a whole set.
	/// </summary>
	System.Threading.Tasks.Task SaveFailedOrderAsync( System.Collections.Generic.IEnumerable<FailedOrderModel> failedOrders );

	System.Threading.Tasks.Task<int> GetFailedOrdersCountAsync();

	System.Threading.Tasks.Task<CategoryModel> GetCategoryByIdAsync( int categoryId, int? idLanguage = null );

	/// <summary>
	/// Both parentId and idLanguage are optional and default to null when omitted.
	/// </summary>
	System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<CategoryModel>> GetCategoriesOfParentAsync( int? parentId = null, int? idLanguage = null );

	System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<CategoryModel>> GetCategoriesWithTakeawayProductsAsync(int? idLanguage = null);
}

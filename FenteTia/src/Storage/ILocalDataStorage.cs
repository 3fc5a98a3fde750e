/*
 * Declares async read access to locally stored data: categories, towns, flats, products, tables
 * and a barcode map, plus a way to write an object to a named file in a folder.
 */
using FenteTia.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Text.Json;

namespace FenteTia.Storage
{
    public interface ILocalDataStorage
    {
        string GetAppRootPath();
        string GetLocalServerDataPath();

        Task<CategoryModel[]> GetAllCategories(bool lOrder = true);

        Task<TownModel[]> GetAllTowns();

        /// <summary>
        /// Maps each barcode string to an int value.
        /// </summary>
        Task<Dictionary<string, int>> GetBarcodes();

        Task<FLATS[]> GetFlats();

        Task<ProductModel[]> GetProducts();

        Task<ProductModel[]> GetProducts(IEnumerable<int> ids);

        Task<ProductModel[]> GetProductsByCategory(int categoryId, int? idLang);

        Task<ProductModel> GetProductByCharcode(string charcode);

        Task<int[]> GetProductsIdsByCategory(int categoryId);

        Task<TableModel[]> GetTables(int idFlat);

        Task SaveModelLocaly(string filename, string folder, object data);

    }
}

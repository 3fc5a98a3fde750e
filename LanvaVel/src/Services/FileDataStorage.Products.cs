#nullable enable
using LanvaVel.Services;
using LanvaVel.Helpers;
using LanvaVel.Models;
using LanvaVel.ViewModels;
using FenteTia.Models;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Channels;
#if ANDROID
using KalypsoX.Platforms.Android;
#endif
namespace LanvaVel.Services
{
    public class FileDataStorage : IDataStorageService
    {
        private const string failedOrdersFilename = "failedOrders.json";
        private const string FlatsFilename = "flats.json";
        private const string StockFileName = "product-stock.bin";
        private const string ProductFilesSearchPattern = "groupitems_*";
        
        private Dictionary<string, int>? ProductsCharCodes = null;
        public readonly string DATA_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ExampleVendor", "KalypsoX");

        public virtual async Task<IEnumerable<CategoryModel>> GetCategoriesAsync(int? idLanguage)
        {
            string filename;
            filename = idLanguage is not null ? $"categories-{idLanguage.Value}.json" : "categories.json";
            
            if(File.Exists(Path.Combine(DATA_FOLDER, filename)))
            {
                if (await LoadModelFromLocal<CategoryModel[]>(filename, DATA_FOLDER) is CategoryModel[] model && model.GetType() == typeof(CategoryModel[]))
                    return model;
            }
            
            return [];
        }
        public virtual async Task<IEnumerable<CategoryModel>> GetCategoriesOfParentAsync(int? parentId, int? idLanguage)
        {
            string filename;
            filename = idLanguage is null ? $"categories.json" : $"categories-{idLanguage.Value}.json";
            filename = Path.Combine(DATA_FOLDER, filename);
            // Operate directly on the stream, minimizes reads
            try
            {
                var results = new List<CategoryModel>();

                using var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                using var doc = await JsonDocument.ParseAsync(fs);

                foreach (var element in doc.RootElement.EnumerateArray())
                {
                    var parentIdProp = element.GetProperty("ParentId");

                    if (parentIdProp.ValueKind == JsonValueKind.Null && parentId == null)
                    {
                        var model = JsonSerializer.Deserialize<CategoryModel>(element);
                        if (model != null)
                            results.Add(model);
                    }
                    else if (parentIdProp.ValueKind == JsonValueKind.Number && parentIdProp.GetInt32() == parentId)
                    {
                        var model = JsonSerializer.Deserialize<CategoryModel>(element);
                        if (model != null)
                            results.Add(model);
                    }
                }
                return results;
            }
            
            catch (IOException _) when (_ is FileNotFoundException or DirectoryNotFoundException)
            {
                return [];
            }
            catch (Exception _)
            {
                
                throw;
            }

        }

        public async Task<IEnumerable<CategoryModel>> GetCategoriesWithTakeawayProductsAsync(int? idLanguage)
        {
            string filename;
            filename = idLanguage is not null ? $"categories-{idLanguage.Value}.json" : "categories.json";
            
            if(File.Exists(Path.Combine(DATA_FOLDER, filename)))
            {
                var model = await LoadModelFromLocal<CategoryModel[]>(filename, DATA_FOLDER);
                var groups = (model ?? []).ToList();
                if (groups.GetType() == typeof(List<CategoryModel>))
                {
                    var categoriesToRemove = new List<int>();
                    await Parallel.ForEachAsync(groups, async (x, c) =>
                    {
                        if (await HasCategoryTakeAwayProductsAsync(x.Id, idLanguage) == false)
                        {
                            lock (categoriesToRemove)
                                categoriesToRemove.Add(x.Id);
                        }
                    });

                    groups.RemoveAll(x => categoriesToRemove.Contains(x.Id));
                    
                    return groups;
                }

            }

            return [];
        }

        public virtual async Task<CategoryModel?> GetCategoryByIdAsync(int categoryId, int? idLanguage)
        {
            string filename;

            if (idLanguage is not null)
                filename = $"categories-{idLanguage.Value}.json";
            else
                filename = $"categories.json";

            filename = Path.Combine(DATA_FOLDER, filename);

            if (File.Exists(filename) == false)
                return null;

            using var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            using var doc = await JsonDocument.ParseAsync(fs);

            foreach (var element in doc.RootElement.EnumerateArray())
            {
                if (element.GetProperty("Id").GetInt32() == categoryId)
                {
                    try
                    {
                        return JsonSerializer.Deserialize<CategoryModel>(element);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            return null;
        }
         
        public virtual async Task<IEnumerable<FLATS>?> GetFlatsAsync()
        {
            string filename = Path.Combine(DATA_FOLDER, FlatsFilename);
            return await LoadModelFromLocal<FLATS[]>(filename, DATA_FOLDER);
        }

        public virtual async Task<FLATS?> GetFlatByIdAsync(int id)
        {
            try
            {
                var filename = Path.Combine(DATA_FOLDER, FlatsFilename);
                using FileStream fs = new (filename, FileMode.Open, FileAccess.Read);
                using var doc = await JsonDocument.ParseAsync(fs);

                foreach (var element in doc.RootElement.EnumerateArray())
                {
                    if (element.GetProperty("Id").GetInt32() == id)
                    {
                        return JsonSerializer.Deserialize<FLATS>(element);
                    }
                }

            } 
            catch (IOException _) when (_ is FileNotFoundException or DirectoryNotFoundException)
            {
                return null;
            }
            catch (Exception _)
            {
                
                throw;
            } 
            return null;
        }
        
        public virtual async Task<ProductModel?> GetProductByIdAsync(int productId)
        {
            var files = Directory.EnumerateFiles(DATA_FOLDER, ProductFilesSearchPattern);

            foreach (var filename in files)
            {
                using FileStream fs = new (filename, FileMode.Open, FileAccess.Read);
                using var doc = await JsonDocument.ParseAsync(fs);


                foreach (var element in doc.RootElement.EnumerateArray())
                {
                    if (element.GetProperty("id").GetInt32() == productId)
                    {
                        return JsonSerializer.Deserialize<ProductModel>(element);
                    }
                }
            }

            return null;
        }

        public virtual async Task<ProductModel?> GetProductByCodeAsync(string productCode)
        {
            if (ProductsCharCodes is null)
            {
                ProductsCharCodes = new Dictionary<string, int>();

                if (!Directory.Exists(DATA_FOLDER))
                    return null;
                
                var files = Directory.EnumerateFiles(DATA_FOLDER, ProductFilesSearchPattern);
                foreach (var filename in files)
                {
                    using FileStream fs = new (filename, FileMode.Open, FileAccess.Read);
                    using var doc = await JsonDocument.ParseAsync(fs);


                    foreach (var element in doc.RootElement.EnumerateArray())
                    {
                        if (element.TryGetProperty("charcode", out var charcode))
                        {
                            if (charcode.ValueKind != JsonValueKind.Null)
                            { 
                                var code = charcode.GetString();

                                if(code is not null)
                                {
                                    if (element.TryGetProperty("id", out var idEl))
                                    {
                                        ProductsCharCodes.TryAdd(code, idEl.GetInt32());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (ProductsCharCodes.TryGetValue(productCode, out var existingId))
                return await GetProductByIdAsync(existingId);

            return null;
        }


        public async Task<IEnumerable<ProductModel>> GetProductsByCategoryAsync(int categoryId, int? idLanguage)
        {
            string filename;

            if (idLanguage is not null)
                filename = $"groupitems_{categoryId}.{idLanguage}.json";
            else 
                filename = $"groupitems_{categoryId}.json";
            
            if(File.Exists(Path.Combine(DATA_FOLDER, filename)))
            {
                if (await LoadModelFromLocal<ProductModel[]>(filename, DATA_FOLDER) is ProductModel[] model)
                    return model;

            }
            return [];
        }



        public async Task<IEnumerable<TableViewModel>> GetTablesAsync()
        {
            if (await LoadModelFromLocal<TableViewModel[]>("tables.json", DATA_FOLDER) is TableViewModel[] model)
                return model;

            return [];
        }

        public async Task<int> GetFailedOrdersCountAsync()
        {
            string filename = Path.Combine(DATA_FOLDER, failedOrdersFilename);
            try
            {
                // Operate directly on the stream, minimizes reads
                using FileStream fs = new (filename, FileMode.Open, FileAccess.Read);
                using var doc = await JsonDocument.ParseAsync(fs);

                return doc.RootElement.EnumerateArray().Count();

            }
            catch (IOException _) when (_ is FileNotFoundException or DirectoryNotFoundException)
            {
                return 0;
            }
        }

        public async Task<IEnumerable<ProductModel>> SearchProductsByDescriptionAsync(string searchTerm, int? limit)
        {
            var results = new List<ProductModel>();

            if (!Directory.Exists(DATA_FOLDER))
                return Array.Empty<ProductModel>();

            var files = Directory.EnumerateFiles(DATA_FOLDER, ProductFilesSearchPattern);
            foreach (var filename in files)
            {
                // Operate directly on the stream, minimizes reads
                using FileStream fs = new (filename, FileMode.Open, FileAccess.Read);
                using var doc = await JsonDocument.ParseAsync(fs);

                foreach (var element in doc.RootElement.EnumerateArray())
                {
                    if (element.GetProperty("perig").GetString()?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        var product = JsonSerializer.Deserialize<ProductModel>(element);
                        // A product stands once in each language's copy of its category file.
                        if (product != null && !results.Any(r => r.id == product.id))
                        {
                            results.Add(product);
                            if (results.Count == limit)
                                return results;
                        }
                    }
                }
            }

            return results;
        }

        #region Σώσιμο σε Local αρχείο
        /// <summary>
        /// Καθαρίζει όλα τα δεδομένα της εφαρμογής
        /// </summary>
        public virtual Task PurgeAllAsync()
        {
            string[] files = Directory.GetFiles(DATA_FOLDER);
            foreach (string filename in files)
                File.Delete(filename);

            return Task.CompletedTask;
        }
 
        /// <summary>
        /// Αποθηκεύει την απαντηση των κατηγοριών με το filtro IdLanguage για περεταίρω χρήση
        /// </summary>
        public virtual async Task SaveCategoriesAsync(IEnumerable<CategoryModel> categories, int? idLanguage)
        {
            string filename = idLanguage.HasValue ? $"categories-{idLanguage.Value}.json" : $"categories.json";
            await SaveModelLocaly(typeof(CategoryModel[]), filename, DATA_FOLDER, categories);
        }

        /// <summary>
        /// Αποθηκεύει την απαντηση των πινακαδικών για περεταίρω χρήση
        /// </summary>
        public virtual async Task SaveFlatsAsync(IEnumerable<FLATS> flats)
        {
            await SaveModelLocaly(typeof(FLATS[]), FlatsFilename, DATA_FOLDER, flats);
        }

        /// <summary>
        /// Αποθηκεύει την απαντηση των προϊόντων ανά κατηγορία με το filtro IdLanguage για περεταίρω χρήση
        /// </summary>
        public async Task SaveProductsAsync(IEnumerable<ProductModel> products, int? idLanguage)
        {
            // Codes are read again from the saved files at the next lookup by code.
            ProductsCharCodes = null;
            var groupedByDomades = products.GroupBy(x => x.idomades);
            foreach (var group in groupedByDomades)
            {
                string filename;
                if (idLanguage is not null)
                    filename = $"groupitems_{group.Key}.{idLanguage}.json";
                else 
                    filename = $"groupitems_{group.Key}.json";

                await SaveModelLocaly(typeof(ProductModel[]), filename, DATA_FOLDER, group);
            }
        }

        /// <summary>
        /// Αποθηκεύει την απαντηση των τραπεζιών για περεταίρω χρήση
        /// </summary>
        public async Task SaveTablesAsync(IEnumerable<TableViewModel> tables)
        {
            await SaveModelLocaly(typeof(TableViewModel[]), "tables.json", DATA_FOLDER, tables);
        }

        /// <summary>
        /// Αποθηκεύει παραγγελία που παρουσίασε πρόβλημα κατα την αποστολή της στο Server
        /// </summary>
        /// <param name="failedOrder"></param>
        public async Task AddFailedOrderAsync(FailedOrderModel failedOrder)
        {
            var failedOrders = await LoadModelFromLocal<List<FailedOrderModel>>(failedOrdersFilename, DATA_FOLDER);
            if(failedOrders is null)
                failedOrders = new List<FailedOrderModel>();
            failedOrders.Add(failedOrder);
            await SaveModelLocaly(typeof(FailedOrderModel[]), failedOrdersFilename, DATA_FOLDER, failedOrders); 
        }

        /// <summary>
        /// Αποθηκεύει παραγγελίες που παρουσίασαν πρόβλημα κατα την αποστολή τους στο Server
        /// </summary>
        /// <param name="failedOrders"></param>
        public async Task SaveFailedOrderAsync(IEnumerable<FailedOrderModel> failedOrders)
        {
            await SaveModelLocaly(typeof(FailedOrderModel[]), failedOrdersFilename, DATA_FOLDER, failedOrders);
        }

        /// <summary>
        /// Επιστρέφει τις παραγγελίες που παρουσίασαν πρόβλημα κατα την αποστολή τους στο Server
        /// </summary>
        public async Task<FailedOrderModel[]> GetFailedOrderAsync()
        {
            return (await LoadModelFromLocal<List<FailedOrderModel>>(failedOrdersFilename, DATA_FOLDER))?.ToArray() ?? [];            
        }

        /// <summary>
        /// Επιστρέφει το Τιμοκατάλογο
        /// </summary>
        public async Task<IEnumerable<PricelistModel>> GetPricelistsAsync()
        {
            return await LoadModelFromLocal<PricelistModel[]>("pricelist", DATA_FOLDER) ?? [];            
        }

        /// <summary>
        /// Save the Pricelists
        /// </summary>
        public async Task SavePricelistsAsync(IEnumerable<PricelistModel> priceLists)
        {
            await SaveModelLocaly(typeof(PricelistModel), "pricelist", DATA_FOLDER, priceLists);            
        }

        /// <summary>
        /// Save the Languages
        /// </summary>
        public async Task SaveLanguagesAsync(IEnumerable<FenteTia.Models.Languages> languages)
        {
            var filePath = Path.Combine(DATA_FOLDER, "languages.json");
            await SaveModelLocaly(typeof(IEnumerable<Languages>), "languages.json", DATA_FOLDER, languages);
        }

        /// <summary>
        /// Gets the Languages
        /// </summary>
        public async Task<IEnumerable<FenteTia.Models.Languages>> GetLanguagesAsync()
        {
            var filePath = Path.Combine(DATA_FOLDER, "languages.json");
            if (File.Exists(filePath))
                return await LoadModelFromLocal<FenteTia.Models.Languages[]>(filePath, DATA_FOLDER) ?? [];
            else
                return [];
        }
        #endregion


        /// <summary>
        /// Gets the saved Product's Stock in bytes
        /// </summary>
        public async Task<byte[]?> GetProductsStockAsync()
        {
            try
            {
                var filePath = Path.Combine(DATA_FOLDER, StockFileName);
                return await File.ReadAllBytesAsync(filePath);
            }
            catch (Exception e)
            {
                return null;    
            }
        }

        /// <summary>
        /// Save the Product's Stock in bytes
        /// </summary>
        public async Task SaveProductsStockAsync(byte[] stockData)
        {
            var filePath = Path.Combine(DATA_FOLDER, StockFileName);
            await File.WriteAllBytesAsync(filePath, stockData);
        }

        #region Επικοινωνία με τα Local αρχεία
        /// <summary>
        /// Αποθηκεύει την απαντηση του server στην κατάλληλη μορφή local που επιλέχθηκε
        /// </summary>
        /// <param name="modeltype"></param>
        /// <param name="filename"></param>
        /// <param name="folder"></param>
        /// <param name="data"></param>
        private async Task SaveModelLocaly(Type modeltype, string filename, string folder, object data)
        {

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            using FileStream fs = new (Path.Combine(folder, filename), FileMode.Create, FileAccess.Write, FileShare.None);
            await JsonSerializer.SerializeAsync(fs, data);
            await fs.FlushAsync();
        }

        /// <summary>
        /// Διαβάζει την αποθηκευμένη απαντηση του server απο το επιλεγμένο Local storage
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filename"></param>
        /// <param name="folder"></param>
        private async Task<T?> LoadModelFromLocal<T>(string filename, string folder)
        {
            try
            {
                string datafile = Path.Combine(folder, filename);

                if (File.Exists(datafile))
                {
                    using StreamReader reader = File.OpenText(datafile);
                    return await JsonSerializer.DeserializeAsync<T>(reader.BaseStream);
                }
            }
            catch (Exception e)
            {
                                
            }
                 
            return default;
        }
        #endregion
        private async Task<bool> HasCategoryTakeAwayProductsAsync(int categoryId, int? idLanguage)
        {
            try
            {
                string filename;

                if (idLanguage is not null)
                    filename = $"groupitems_{categoryId}.{idLanguage}.json";
                else
                    filename = $"groupitems_{categoryId}.json";

                filename = Path.Combine(DATA_FOLDER, filename);

                if (File.Exists(filename) is false)
                    return false;

                using var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                using var doc = await JsonDocument.ParseAsync(fs);

                foreach (var element in doc.RootElement.EnumerateArray())
                {
                    if(element.GetProperty("ShowTogo").GetBoolean())
                        return true;
                }
            }
            catch (Exception _)
            {
            }
            return false;
        }
    }
}

/*
 * Wraps the file-backed storage with in-memory caches for categories, flats and products, so
 * repeated reads skip the base storage. Categories are held for one language at a time, and a
 * request for another language reloads and replaces them. Flats are held as one list, and products
 * are added one at a time as they are looked up. Saving categories or flats, or purging, drops the
 * matching cache, so the next read goes back to the base.
 */
using LanvaVel.Models;
using LanvaVel.ViewModels;
using FenteTia;
using FenteTia.Models;
using FenteTia.Proxy;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaVel.Services
{
    internal class FileDataStorageWithCache : FileDataStorage
    {
        // --- Cache ---
        private IEnumerable<CategoryModel>? _cachedCategories;
        /// <summary>
        /// Language of the cached categories; a null language counts as its own key, so null
        /// matches only null.
        /// </summary>
        private int? _cachedCategoriesLanguage;
        private IEnumerable<FLATS>? _cachedFlats;
        private List<ProductModel> _cachedProducts = [];
        
        public override async Task<IEnumerable<CategoryModel>> GetCategoriesAsync(int? idLanguage)
        {
            // Cache hit only when the language matches, e.g. cached for 1 and asked for 2 means a
            // reload that replaces the language 1 set.
            if (_cachedCategories != null && _cachedCategoriesLanguage == idLanguage)
                return _cachedCategories; 
            var result = await base.GetCategoriesAsync(idLanguage);
           
            
            _cachedCategories = result;
            _cachedCategoriesLanguage = idLanguage;

            return _cachedCategories;
        }

        public override async Task<IEnumerable<CategoryModel>> GetCategoriesOfParentAsync(int? parentId, int? idLanguage)
        {
            // On a miss the call goes straight to the base and does not fill the cache; only
            // GetCategoriesAsync and GetCategoryByIdAsync load it.
            if (_cachedCategories != null && _cachedCategoriesLanguage == idLanguage)
                return _cachedCategories.Where(c => c.ParentId == parentId);

            return await base.GetCategoriesOfParentAsync(parentId, idLanguage);
        }

        public override async Task<IEnumerable<FLATS>> GetFlatsAsync()
        {
            // Flats have no key, so once loaded they are returned until a save or purge clears
            // them.
            if (_cachedFlats != null)
                return _cachedFlats;

            var result = await base.GetFlatsAsync();

            _cachedFlats = result;

            return _cachedFlats;
        }

        public override async Task<CategoryModel?> GetCategoryByIdAsync(int categoryId, int? idLanguage)
        {
            if ((_cachedCategories != null) && (_cachedCategoriesLanguage == idLanguage))
                return _cachedCategories?.FirstOrDefault(c => c.Id == categoryId);

            // A miss loads every category for the language, so later lookups by id or parent in
            // that language are served from memory.
            _cachedCategories = await base.GetCategoriesAsync(idLanguage);
            _cachedCategoriesLanguage = idLanguage;
            // The base lookup by id is used only if the full load returned null.
            return (_cachedCategories != null) && (_cachedCategoriesLanguage == idLanguage)
                ? _cachedCategories?.FirstOrDefault(c => c.Id == categoryId)
                : await base.GetCategoryByIdAsync(categoryId, idLanguage);          
        }

        /// <summary>
        /// Products are cached by id in a list that grows until a purge. Ids the base cannot find are not
        /// cached, so they are queried again on every call.
        /// </summary>
        public override async Task<ProductModel?> GetProductByIdAsync(int productId)
        {
            ProductModel? cachedProduct = _cachedProducts.FirstOrDefault(x => x.id == productId);
            if(cachedProduct == null)
            {
                ProductModel? dbProduct = await base.GetProductByIdAsync(productId);
                if (dbProduct != null)
                {
                    _cachedProducts.Add(dbProduct);
                    cachedProduct = dbProduct;
                }
            }
            return cachedProduct;
        }

        /// <summary>
        /// Downloaded categories and flats replace the cached ones, as a purge does.
        /// </summary>
        public override async Task SaveCategoriesAsync(IEnumerable<CategoryModel> categories, int? idLanguage)
        {
            await base.SaveCategoriesAsync(categories, idLanguage);
            // Clearing the language as well leaves no stale key behind.
            _cachedCategories = null;
            _cachedCategoriesLanguage = null;
        }

        public override async Task SaveFlatsAsync(IEnumerable<FLATS> flats)
        {
            await base.SaveFlatsAsync(flats);
            _cachedFlats = null;
        }

        public override Task PurgeAllAsync() 
        {
            // Clears the category, flat and product caches before the stored data is purged, so later reads
            // go back to the base.
            _cachedCategories = null;
            _cachedCategoriesLanguage = null;
            _cachedFlats = null;
            _cachedProducts.Clear();

            return base.PurgeAllAsync();
        }
    }
}

/*
 * Keeps the state of one kiosk order: the cart, the chosen payment, the delivery type and the
 * language. It also gathers the extras a product may take from its category and from the product
 * itself.
 */
using LanvaVel.Models.Kiosk;
using FenteTia.Models;

namespace LanvaVel.Services
{
    /// <summary>
    /// Kiosk state-keeper & actions
    /// </summary>
    public class KioskService
    {
        readonly IDataStorageService dataStorageService;

        public KioskCart Cart { get; set; } = new KioskCart();

        /// <summary>
        /// Selected payment for Kiosk order
        /// </summary>
        public Payment? Payment { get; set; }

        /// <summary>
        /// Selected delivery type for Kiosk order
        /// </summary>
        public ExecuteOrderDeliveryType DeliveryType { get; set; }
        public int? LanguageId { get; set; } = null;

        public KioskService(IDataStorageService dataStorageService)
        {
            this.dataStorageService = dataStorageService;
        }

        public async Task<List<KioskExtra>> GetAllExtrasForItem(ProductModel prod)
        {
            // Both lookups start before either is awaited, so they run at the same time.
            Task<CategoryModel?> cat = this.dataStorageService.GetCategoryByIdAsync(prod.idomades);
            Task<ProductModel?> fullprod = this.dataStorageService.GetProductByIdAsync(prod.id);

            await Task.WhenAll(cat, fullprod);
            CategoryModel? categoryModel = cat.Result;
            ProductModel? productModel = fullprod.Result;
            // Category extras come first, then product extras. Duplicates are kept, and the list
            // is empty when neither has any.
            List<KioskExtra> extras = [];
            if ( categoryModel != null) 
            {
                if (categoryModel?.Extras?.Length > 0)
                {
                    extras.AddRange(Mapper.MapExtraToKioskExtra(categoryModel.Extras));
                }

            }

            if (productModel != null)
            {
                if (productModel?.Extras?.Length > 0)
                {
                    extras.AddRange(Mapper.MapExtraToKioskExtra(productModel.Extras));
                }

            }
            return extras;
        }
    }
}

/*
 * Tracks stock status per product from a downloaded id-to-status table and applies it to product
 * view models.
 */
using LanvaVel.Models;
using LanvaVel.ViewModels;
using FenteTia;
using FenteTia.Proxy;
using System.Threading.Tasks;


namespace LanvaVel.Services
{
    internal class StockService : IStockService
    {
        private readonly IDataStorageService dataStorageService;
        private Dictionary<int, byte> stockDic { get; set; }

        public StockService(IDataStorageService dataStorageService)
        {
            stockDic = [];
            this.dataStorageService = dataStorageService;
        }

        public ProductStockStatuses GetStatus(int productId)
        {
            // Products missing from the table are in stock. A stored 20 means out of stock, and
            // any other stored value means near the end.
            if (stockDic.TryGetValue(productId, out var value))
            {
                if (value == 20)
                    return ProductStockStatuses.OutOfStock;
                else
                    return ProductStockStatuses.NearEnd;
            }

            return ProductStockStatuses.InStock;
        }
       
        /// <summary>
        /// Stores pricelists first if local storage has none, then always downloads fresh stock.
        /// </summary>
        public async Task EnsureFreshAsync()
        {
            var priceLists = await dataStorageService.GetPricelistsAsync();
            if (!priceLists.Any())
            {
                priceLists = await App.Model.Proxy.GetAllTimokatAsync();
                await dataStorageService.SavePricelistsAsync(priceLists);
            }
            await DownloadCurrentStockAsync();
        }
        public void UpdateProductsStock(IEnumerable<ProductViewModel> products)
        {
            foreach (var item in products)
            {
                item.StockStatus = GetStatus(item.id);
            }
        }
        private async Task DownloadCurrentStockAsync()
        {
            byte[] prices = await App.Model.Proxy.GetITEMS_APOTHEMA();
            // On this reply the previous table is kept rather than cleared.
            if (prices.Length == 1 && prices[0] == 36) // "error code", origin no permission/record to read proc  being "$*"
                return;
            stockDic.Clear();
            for (int i = 0; i < prices.Length - 1; i += 3) // PRODUCT SIZE (3 = 2 for id | 1 for status)
            {
                // Id from the first two bytes, in platform byte order, and status from the third.
                // A repeated id makes Add throw.
                stockDic.Add(BitConverter.ToInt16(prices, i), prices[i + 2]);
            }
        }
    }
}

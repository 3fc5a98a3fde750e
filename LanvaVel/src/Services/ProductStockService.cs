/*
 * Caches product stock as a map from product id to a status byte. The map is rebuilt from the
 * proxy when it is empty, when CloudPrintHelper.MustRefreshStocks is set, or after ClearCached.
 * Local storage is the fallback when the proxy returns null.
 */
using LanvaVel.Helpers;
using FenteTia;
using FenteTia.Proxy;
using System.Diagnostics.CodeAnalysis;

namespace LanvaVel.Services
{
    public class ProductStockService
    {
        private readonly IDataStorageService dataStorageService;
        private Dictionary<int, byte> productsStock;

        public ProductStockService(IDataStorageService dataStorageService)
        {
            this.dataStorageService = dataStorageService;
        }

        public async Task<Dictionary<int, byte>> GetProductsStocksAsync()
        {
            if (productsStock == null || CloudPrintHelper.MustRefreshStocks)
            {
                // The flag is reset before fetching, so a refresh request is used only once even
                // if the fetch fails.
                CloudPrintHelper.MustRefreshStocks = false;
                await FetchAsync();
            }
            return productsStock;
        }

        public void ClearCached() { productsStock = null; }

        [MemberNotNull(nameof(productsStock))]
        private async Task FetchAsync()
        {
            productsStock = [];
            var priceLists = await App.Model.Proxy.GetITEMS_APOTHEMA();
            if (priceLists == null)
            {
                priceLists = await dataStorageService.GetProductsStockAsync();
                if (priceLists == null)
                {
                    priceLists = await App.Model.Proxy.GetITEMS_APOTHEMA();
                }
            }
            if (productsStock == null)
                productsStock = [];
            // Records are three bytes each: two for the id, read as Int16 in platform byte order,
            // and one for the status. A repeated id makes Add throw.
            for (int i = 0; i < priceLists.Length - 1; i += 3)
            {
                productsStock.Add(BitConverter.ToInt16(priceLists, i), priceLists[i + 2]);
            }
        }
    }
}

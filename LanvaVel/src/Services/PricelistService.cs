/*
 * Turns the active pricelist into a price column name for the current program and table.
 * Pricelists load once on first use, from local storage or, if storage has none, from the proxy,
 * and are then saved locally.
 */
using FenteTia;
using FenteTia.Models;
using FenteTia.Proxy;
using static FenteTia.Models.ProgramLibResponseModel;

namespace LanvaVel.Services
{
    public class PricelistService
    {
        private readonly IDataStorageService dataStorageService;
        private IEnumerable<PricelistModel> allPricelists;

        public PricelistService(IDataStorageService dataStorageService)
        {
            this.dataStorageService = dataStorageService;
        }

        public async Task<string> GetCurrentPricelistAsync(ProgramType programType, TableModel? table)
        {
            try 
            {
                if (allPricelists == null)
                    await LoadOrFetchPricelistsAsync();

                // Find current pricelist
                FLATS? currentFlat = null;
                // A flat is looked up only for a restaurant with a table; in every other case the
                // helper gets null.
                if (programType == ProgramType.Restaurant && (table != null))
                    currentFlat = await dataStorageService.GetFlatByIdAsync(table.iFlat);
                PricelistModel currentPricelist = FenteTia.Common.Helpers.PricelistHelper.GetActivePricelist(allPricelists, App.Model.AppSettings.StationSetting, programType, currentFlat);
                // A ColumnValue of 3 gives "timhm3".
                return "timhm" + currentPricelist.ColumnValue;
            }
            catch (Exception)
            {
                // Any failure, including loading, falls back to the first column.
                return "timhm1";
            }
        }

        private async Task LoadOrFetchPricelistsAsync()
        {
            var priceLists = await dataStorageService.GetPricelistsAsync();
            if (!priceLists.Any())
            {
                priceLists = await App.Model.Proxy.GetAllTimokatAsync();
                await dataStorageService.SavePricelistsAsync(priceLists);
            }
            // If both sources give nothing, the field stays null and the next call tries to load
            // again.
            if (priceLists != null && priceLists.Any())
                allPricelists = priceLists;
        }

    }
}

/*
 * Shows per-table cumulative sales for one flat and lets the user step through the stored flats.
 * When the page appears, the current flat comes from the shared App.Model, or else the first
 * stored flat. Its summaries are then downloaded through the proxy, sorted by table number, mapped
 * to view models and put into the bound list. ChangeFlatCommand moves to the next stored flat,
 * wrapping round to the first, reloads the summaries and writes the choice back to App.Model.
 */
using FreshMvvm.Maui;
using LanvaVel.Utilities;
using LanvaVel.ViewModels;
using FenteTia;
using FenteTia.Models;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Input;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using LanvaVel.Services;

namespace LanvaVel.PageModels
{
	internal class CumulativeTablesPageModel : FreshBasePageModel
	{
        private readonly IDataStorageService dataStorageService;
        /// <summary>
        /// Backing list for tables. It is a plain List, so adding or removing rows raises no change
        /// events by itself.
        /// </summary>
        private List<TableSummaryViewModel> summaryTables;
        public List<TableSummaryViewModel> tables
        {
            get => summaryTables;
            set
            {
                if (object.Equals(summaryTables, value))
                    return;

                summaryTables = value;
                RaisePropertyChanged("tables");
            }
        }
        private FLATS currentFlat;
        public FLATS CurrentFlat
        {
            get => currentFlat;
            set
            {
                if (object.Equals(currentFlat, value))
                    return;

                currentFlat = value;
                RaisePropertyChanged("CurrentFlat");
            }
        }
        public CumulativeTablesPageModel(IDataStorageService dataStorageService)
        {
            this.dataStorageService = dataStorageService;

            // The list starts empty so downloadSummaryTables can clear and refill it without a
            // null check.
            this.tables = new List<TableSummaryViewModel>();
        }
        protected override async void ViewIsAppearing()
        {
            // The keypad view chooses no floor; the first is shown then, as ChangeFlatCommand does.
            CurrentFlat = App.Model.CurrentFlat ?? (await dataStorageService.GetFlatsAsync()).FirstOrDefault();
            await downloadSummaryTables();
        }

        public async Task downloadSummaryTables()
        {
            // With no flat stored and none current there is nothing to download.
            if (CurrentFlat is null)
                return;
            var url = new Urls();

            // The request carries the flat's id and company id, the server address from Urls, and
            // the logged-in user's full name.
            TableSummaryModel[] data = await App.Model.Proxy.GetCumulativeSalesPerTable(CurrentFlat.Id, CurrentFlat.CompanyID, url.mopos_server(true), App.Model.LoggedInUser.FullName);
            // The same list object is cleared and refilled in place rather than replaced, so the
            // tables setter is never called here.
            tables.Clear();
            // Rows are sorted by TableNo before mapping, whatever order the server uses. For
            // example, tables 7, 2, 5 are shown as 2, 5, 7.
            foreach (var table in Mapper.MapTableSummary(data.OrderBy( t => t.TableNo).ToArray()))
            {
                tables.Add(table);
            }
            // Raised by hand because the list changed in place and is not observable; without it a
            // binding keeps showing the old rows.
            RaisePropertyChanged("tables");
        }


        public ICommand TableSelectedCommand
        {
            get
            {
                return new Command(async (o) =>
                {
                    var selectedTable = o as TableSummaryViewModel;
				});
            }
        }

        public ICommand ChangeFlatCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The stored flats are read again on each press, so the cycle follows the
                    // current list.
                    var allFlats = (await dataStorageService.GetFlatsAsync()).ToList();

                    // With nothing current, the first stored flat is chosen. If there are none,
                    // CurrentFlat stays null and downloadSummaryTables returns at once.
                    if (CurrentFlat is null)
                    {
                        CurrentFlat = allFlats.FirstOrDefault();
						await downloadSummaryTables();
					}
                    else
                    {
                        // IndexOf relies on FLATS equality. When the flat is not found (-1) or is
                        // the last one, the index wraps to 0; otherwise it moves on by one. With
                        // three flats, index 2 goes to 0 and index 0 goes to 1.
                        var currentFlatIndex = allFlats.IndexOf(CurrentFlat);
                        if (currentFlatIndex == -1 || currentFlatIndex == allFlats.Count - 1)
                            currentFlatIndex = 0;
                        else
                            currentFlatIndex++;

                        CurrentFlat = allFlats[currentFlatIndex];

						await downloadSummaryTables();
					}

					// Written to the shared model after the download, so ViewIsAppearing starts
					// from this flat next time.
					App.Model.CurrentFlat = CurrentFlat;
				});
            }
        }


    }
}

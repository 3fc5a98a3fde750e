/*
 * Shows and changes the lines already sent to one table, working through the server proxy in
 * App.Model. Init stores the table id, and LoadAsync keeps every line in allItems while Items
 * shows only those of the current party filter, with the selection cleared. Most commands copy the
 * chosen lines with ToParag, let a delegate alter the copies and send them. HandleReplyAsync then
 * prints what the reply carries, reports a failure and reloads. Numbers are asked through a pushed
 * PopUpModel whose WaitResult the command awaits, and paying hands the lines to
 * PayAndReceiptPageModel.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia.Models;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// The lines already sent to a busy table (Init gets the table's id): pay them off wholly or in
    /// part, issue the receipt, print the bill, change, treat, discount, split, move or delete lines,
    /// close the table or add a new order to it. A command works on the selected lines, or on the
    /// lines shown when none is selected.
    /// </summary>
    internal partial class TableItemsPageModel : FreshBasePageModel
    {
        private readonly IDataStorageService dataStorageService;
        private int tableId;
        /// <summary>
        /// Every line of the table as last read, across all parties; Items is the filtered view of
        /// it. It stays empty until the first load, which LoadAsync relies on to tell whether a
        /// table had something left to pay.
        /// </summary>
        private List<TransItemViewModel> allItems = new();
        /// <summary>
        /// The party shown; null shows every line.
        /// </summary>
        private byte? pareaFilter;
        /// <summary>
        /// The line whose extras are open and a copy of its extras from when they opened, so
        /// CancelExtra can put them back.
        /// </summary>
        private TransItemViewModel extrasItem;
        private List<ExtraViewModel> extrasBefore;
        /// <summary>
        /// One permit: only one LoadAsync reads and replaces the lines at a time.
        /// </summary>
        private readonly SemaphoreSlim loading = new(1, 1);

        public TableItemsPageModel(IDataStorageService dataStorageService)
        {
            this.dataStorageService = dataStorageService;
            // Keeps SelectedTotalSum and AreAllSelected current while lines are selected or
            // deselected; ShowItems raises the sums itself after replacing Items.
            SelectedItems.CollectionChanged += (s, e) => RaiseSums();
        }

        #region Properties

        private bool _isWorking;
        public bool IsWorking
        {
            get => _isWorking;
            set => SetProperty(ref _isWorking, value);
        }

        private bool _portraitOrientation;
        public bool PortraitOrientation
        {
            get => _portraitOrientation;
            set => SetProperty(ref _portraitOrientation, value);
        }

        private string _tableName;
        public string TableName
        {
            get => _tableName;
            set => SetProperty(ref _tableName, value);
        }

        public double TableNameFontSize => App.Model.AppSettings.TablesFontSizeSetting;

        private ObservableCollection<TransItemViewModel> _items = new();
        public ObservableCollection<TransItemViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Holds the list control's selection as objects; only TransItemViewModel entries are
        /// counted or acted on.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; } = new();

        /// <summary>
        /// Sums of the line totals (telaxia) over the lines shown: all of them here, and only those
        /// not yet paid off in RemainingSum.
        /// </summary>
        public decimal TotalSum => Items.Sum(x => x.telaxia);
        public decimal RemainingSum => Items.Where(x => !x.IsEKSOFLIMENO).Sum(x => x.telaxia);
        public decimal SelectedTotalSum => SelectedItems.OfType<TransItemViewModel>().Sum(x => x.telaxia);
        /// <summary>
        /// False on an empty table, so zero selected of zero lines never counts as all selected.
        /// </summary>
        public bool AreAllSelected => Items.Count > 0 && SelectedItems.Count == Items.Count;

        private string _pareaFilterText;
        public string PareaFilterText
        {
            get => _pareaFilterText;
            set => SetProperty(ref _pareaFilterText, value);
        }

        private bool _hasParees;
        public bool HasParees
        {
            get => _hasParees;
            set => SetProperty(ref _hasParees, value);
        }

        private ExtrasPageModel _extras;
        public ExtrasPageModel Extras
        {
            get => _extras;
            set => SetProperty(ref _extras, value);
        }

        private bool _isExtrasVisible;
        public bool IsExtrasVisible
        {
            get => _isExtrasVisible;
            set => SetProperty(ref _isExtrasVisible, value);
        }

        /// <summary>
        /// With no one logged in, a default UserAccess is used in place of null.
        /// </summary>
        public UserAccess UserAccess => App.Model.LoggedInUser?.Access ?? new UserAccess();
        public bool HasDepaOption => App.Model.AppSettings.ShowDepaButtonSetting;
        public bool HasUserAccessToChangePrice => UserAccess.ALLAGH_AXIAS;

        #endregion

        public override void Init(object initData)
        {
            // initData must be the boxed int table id; a table missing from App.Model.Tables is
            // titled by its id.
            tableId = (int)initData;
            TableName = App.Model.Tables.TryGetValue(tableId, out var table) ? table.Caption : tableId.ToString();
            PortraitOrientation = App.Model.AppSettings.OrientationSetting == (int)Orientation.Portait;
        }

        protected override async void ViewIsAppearing()
        {
            await LoadAsync();
        }

        /// <summary>
        /// Reads the table's lines from the server and shows those of the chosen party (parea). The reload
        /// on appearing (back from a pop-up) and a command's reload after its change overlap: they run one
        /// after the other, so the lines shown are those the last one read. A table whose lines were left
        /// to pay and are all paid now (or gone) goes back to the tables.
        /// </summary>
        private async Task LoadAsync()
        {
            await loading.WaitAsync();
            IsWorking = true;
            try
            {
                // A null reply counts as an empty table.
                var lines = await App.Model.Proxy.GetKATAST_TRAPAsync(tableId, ProgramType.Restaurant) ?? [];
                // Read before allItems is replaced, so it tells whether the previous load still
                // had unpaid lines. On the first load allItems is empty, so a table opened already
                // fully paid stays open.
                var hadToPay = allItems.Any(x => !x.IsEKSOFLIMENO);
                allItems = Mapper.TransItemsToViewModel(lines);
                var parees = allItems.Select(x => x.ypologar).Distinct().ToList();
                HasParees = parees.Count > 1;
                // A filter on a party that no longer exists, for example one whose lines were
                // moved or deleted, falls back to all lines.
                if (pareaFilter != null && !parees.Contains(pareaFilter.Value))
                    pareaFilter = null;
                ShowItems();
                // Once the table has nothing left to pay, back to the tables (asked first when the setting says so).
                if (hadToPay && allItems.All(x => x.IsEKSOFLIMENO) && (!App.Model.AppSettings.ConfirmCloseOnPayoffSetting
                    || await DisplayAlert(TableName, L10n.Localize("TableOrderState_PaidOffClose"), L10n.Localize("Yes"), L10n.Localize("No"))))
                    await PopPageModel();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsWorking = false;
                // Released in finally, so a failed read doesn't leave later loads waiting.
                loading.Release();
            }
        }

        private void ShowItems()
        {
            // Cleared before Items is replaced, since the selected objects belong to the old
            // collection.
            SelectedItems.Clear();
            // Example: with pareaFilter 1, only lines whose ypologar is 1 are shown.
            Items = new ObservableCollection<TransItemViewModel>(allItems.Where(x => pareaFilter == null || x.ypologar == pareaFilter));
            PareaFilterText = pareaFilter == null ? L10n.Localize("all_items") : $"Π: {pareaFilter}";
            RaiseSums();
        }

        private void RaiseSums()
        {
            RaisePropertyChanged(nameof(TotalSum));
            RaisePropertyChanged(nameof(RemainingSum));
            RaisePropertyChanged(nameof(SelectedTotalSum));
            RaisePropertyChanged(nameof(AreAllSelected));
        }

        /// <summary>The selected lines, or every line shown when none is selected, less those already paid.</summary>
        private List<TransItemViewModel> Chosen()
        {
            var selected = SelectedItems.OfType<TransItemViewModel>().ToList();
            // When the selection holds only paid lines, the result is empty rather than every line
            // shown.
            return (selected.Count > 0 ? selected : Items.ToList()).Where(x => !x.IsEKSOFLIMENO).ToList();
        }

        /// <summary>
        /// The line as the server changes it: every field is sent, the discount as a percent of
        /// the line's gross.
        /// </summary>
        private static ParagItemModel ToParag(TransItemViewModel x)
        {
            // The line total telaxia is after discount, so the gross adds ekpt back. Example:
            // telaxia 9 and ekpt 1 give gross 10 and EKPTOSH_100 10.00. A treated line
            // (idServitkerasma above 0) or a zero gross sends 0, which also keeps the division off
            // zero.
            var gross = x.telaxia + x.ekpt;
            return new ParagItemModel
            {
                IdTRANS_TR = x.Id,
                idAPOTH = x.idAPOTH,
                sngPOSOT = x.posot,
                TIMHM = x.timhm,
                PERIG = x.perig,
                Extras = x.Extras?.ToArray(),
                bYPO = x.ypologar,
                PIATO = x.piato,
                guid = x.guid,
                idDiscount = x.iddiscount,
                KERASMA = x.idServitkerasma > 0,
                EKPTOSH_100 = x.idServitkerasma > 0 || gross == 0 ? 0 : Math.Round(x.ekpt / gross * 100, 2)
            };
        }

        /// <summary>Sends the changed lines, prints what the reply brings and shows the table again.</summary>
        private async Task ChangeLinesAsync(IEnumerable<TransItemViewModel> lines, Action<ParagItemModel> change)
        {
            // Each line is copied to a new ParagItemModel before change alters it, so the shown
            // lines stay as they were until the reload.
            var items = lines.Select(x =>
            {
                var item = ToParag(x);
                change(item);
                return item;
            }).ToArray();
            // Nothing is sent for no lines, for example a treat with nothing selected.
            if (items.Length == 0)
                return;
            await HandleReplyAsync(await App.Model.Proxy.ChangeItemAsync(items, ProgramType.Restaurant));
        }

        private async Task HandleReplyAsync(KReply reply)
        {
            // Printing comes first, then the alert, then a reload that runs even on failure, so
            // the lines shown follow the server.
            await CloudPrintHelper.HandleKReply(reply);
            // A null reply is a failure too, shown with the generic failure text.
            if (reply?.IsReplyOK != true)
                await DisplayAlert("KALYPSO", reply?.Err ?? FenteTia.MultiLang.ActionFaild, L10n.Localize("OK"));
            await LoadAsync();
        }

        /// <summary>Asks for a number on the popup page; null when cancelled or not a number.</summary>
        private async Task<decimal?> AskNumberAsync(string title, PopUpModel.InputType type)
        {
            var pop = new PopUpModel
            {
                TitlePage = title,
                typeKeyboard = type,
                ObjectType = type,
                WaitResult = new TaskCompletionSource<string>()
            };
            // The popup answers by completing WaitResult, which is awaited next.
            await PushPageModel<PopUpPageModel>(pop, true);
            var text = await pop.WaitResult.Task;
            // A cancelled popup gives null text, which TryParse rejects, so the caller gets null;
            // parsing follows the current culture.
            return decimal.TryParse(text, out var value) ? value : null;
        }

        #region Commands

        [RelayCommand]
        private async Task Back()
        {
            await PopPageModel();
        }

        [RelayCommand]
        private void SelectAll()
        {
            // Toggles: with every shown line selected, one press clears the selection. Otherwise
            // the missing lines are added, and each add raises the sums through CollectionChanged.
            if (AreAllSelected)
            {
                SelectedItems.Clear();
                return;
            }
            foreach (var item in Items.Where(x => !SelectedItems.Contains(x)))
                SelectedItems.Add(item);
        }

        /// <summary>Shows all lines, then each party in turn.</summary>
        [RelayCommand]
        private void btnPAREAFilter()
        {
            var parees = allItems.Select(x => x.ypologar).Distinct().OrderBy(x => x).ToList();
            // Steps through the parties in ascending order, then back to all. Example: parties 0,
            // 1 and 2 with filter 2 give index 3, past the end, so the filter becomes null. A
            // filter not in the list gives IndexOf -1, so the first party.
            int next = pareaFilter == null ? 0 : parees.IndexOf(pareaFilter.Value) + 1;
            pareaFilter = next < parees.Count ? parees[next] : null;
            ShowItems();
        }

        [RelayCommand]
        private async Task Posot(TransItemViewModel item)
        {
            var qty = await AskNumberAsync(L10n.Localize("PopUp_Quantity"), PopUpModel.InputType.Decimal);
            // A null (cancelled) number makes the lifted comparison false, so nothing is sent; a
            // quantity of 0 is refused as well.
            if (qty > 0)
                await ChangeLinesAsync([item], x => x.sngPOSOT = qty.Value);
        }

        [RelayCommand]
        private async Task Parea(TransItemViewModel item)
        {
            var parea = await AskNumberAsync(L10n.Localize("PopUp_Parea"), PopUpModel.InputType.Integer);
            // Only 0 to 255 fits the byte party number; a null answer fails both comparisons and
            // sends nothing.
            if (parea >= 0 && parea <= byte.MaxValue)
                await ChangeLinesAsync([item], x => x.bYPO = (byte)parea.Value);
        }

        [RelayCommand]
        private async Task Price(TransItemViewModel item)
        {
            // Without price-change access the command does nothing and shows no message.
            if (!HasUserAccessToChangePrice)
                return;
            var price = await AskNumberAsync(L10n.Localize("TableOrderState_Give_Price_Unit"), PopUpModel.InputType.Decimal);
            // A price of 0 is allowed; a cancelled prompt sends nothing.
            if (price >= 0)
                await ChangeLinesAsync([item], x => x.TIMHM = price.Value);
        }

        /// <summary>Opens the extras of a sent line; OK sends them, Cancel puts the old ones back.</summary>
        [RelayCommand]
        private async Task EditItem(TransItemViewModel item)
        {
            var product = await dataStorageService.GetProductByIdAsync(item.idAPOTH);
            if (product == null)
                return;
            item.CategoryId = product.idomades;
            extrasItem = item;
            // A copy of the current extras, taken before the extras page can change the line's
            // collection.
            extrasBefore = item.Extras.ToList();
            // The extras page model is resolved on the first edit and reused afterwards.
            Extras ??= ResolvePageModel<ExtrasPageModel>();
            await Extras.ShowExtrasAsync(item);
            IsExtrasVisible = true;
        }

        [RelayCommand]
        private async Task OkExtra()
        {
            IsExtrasVisible = false;
            if (extrasItem != null)
                await ChangeLinesAsync([extrasItem], x => { });
            extrasItem = null;
        }

        [RelayCommand]
        private void CancelExtra()
        {
            IsExtrasVisible = false;
            // A new collection built from the copy replaces whatever the extras page changed.
            if (extrasItem != null)
                extrasItem.Extras = new FullyObservableCollection<ExtraViewModel>(extrasBefore);
            extrasItem = null;
        }

        [RelayCommand]
        private async Task Delete()
        {
            // Delete works only on an explicit selection, never on all lines shown, and says so
            // when nothing is selected.
            var lines = SelectedItems.OfType<TransItemViewModel>().ToList();
            if (lines.Count == 0)
            {
                await DisplayAlert(L10n.Localize("DeleteFailed"), L10n.Localize("NoItemSelected"), "OK");
                return;
            }
            if (await DisplayAlert(TableName, L10n.Localize("DeleteItems"), L10n.Localize("Yes"), L10n.Localize("No")))
                await ChangeLinesAsync(lines, x => x.Deleted = true);
        }

        [RelayCommand]
        private async Task Kerasma()
        {
            // Only selected lines are treated; with none selected, ChangeLinesAsync sends nothing.
            await ChangeLinesAsync(SelectedItems.OfType<TransItemViewModel>(), x => x.KERASMA = true);
        }

        /// <summary>A discount percent on the chosen lines.</summary>
        [RelayCommand]
        private async Task Ekptosi()
        {
            // Chosen before the pop-up: the reload on coming back from it clears the selection.
            var lines = Chosen();
            var percent = await AskNumberAsync(L10n.Localize("TableOrderState_PressPercentDiscount"), PopUpModel.InputType.Decimal);
            // Example: 15 sends EKPTOSH_100 15 for each chosen line; a value outside 0 to 100 or a
            // cancelled prompt sends nothing.
            if (percent >= 0 && percent <= 100)
                await ChangeLinesAsync(lines, x => x.EKPTOSH_100 = percent.Value);
        }

        /// <summary>The selected lines become a party (parea) of their own, to be paid apart.</summary>
        [RelayCommand]
        private async Task SplitItems()
        {
            var lines = SelectedItems.OfType<TransItemViewModel>().ToList();
            if (lines.Count == 0)
                return;
            // The new party is one above the highest in use across all parties, not just those
            // shown. Example: parties 0 and 1 give 2.
            var parea = (byte)(allItems.Max(x => x.ypologar) + 1);
            await ChangeLinesAsync(lines, x => x.bYPO = parea);
        }

        [RelayCommand]
        private async Task MoveItems()
        {
            var lines = SelectedItems.OfType<TransItemViewModel>().ToList();
            if (lines.Count == 0)
                return;
            // The current table is left out of the choice, and the tables are listed by id.
            var tables = App.Model.Tables.Values.Where(t => t.Id != tableId).OrderBy(t => t.Id).ToList();
            var caption = await DisplayActionSheet(L10n.Localize("TableOrderState_MoveItems"), L10n.Localize("Cancel"), null, tables.Select(t => t.Caption).ToArray());
            // The answer is matched back by caption: Cancel or a dismissed sheet finds no table
            // and stops, and of two tables with the same caption the first is taken.
            var destination = tables.FirstOrDefault(t => t.Caption == caption);
            if (destination == null)
                return;
            await HandleReplyAsync(await App.Model.Proxy.MoveTableItemsAsync(new MoveTableItemsRequest
            {
                DestinationTableId = destination.Id,
                OrderItemIds = lines.Select(x => x.Id).ToArray()
            }));
        }

        /// <summary>Pays off every unpaid line of the table.</summary>
        [RelayCommand]
        private async Task Eksoflisi()
        {
            // Takes the unpaid lines of Items, so under a party filter only that party's lines are
            // paid.
            await PayAsync(Items.Where(x => !x.IsEKSOFLIMENO));
        }

        /// <summary>Pays off the selected lines.</summary>
        [RelayCommand]
        private async Task MerikiEksoflisi()
        {
            await PayAsync(SelectedItems.OfType<TransItemViewModel>().Where(x => !x.IsEKSOFLIMENO));
        }

        private async Task PayAsync(IEnumerable<TransItemViewModel> lines)
        {
            // Example: telaxia 18, ekpt 2 and posot 2 give a unit price of 10 with a discount of
            // 2; a zero quantity gives a price of 0.
            var items = lines.Select(x => new InvoiceItemVM
            {
                ProductId = x.idAPOTH,
                Description = x.perig,
                Qnt = x.posot,
                IdTransTr = x.Id,
                VatPercent = x.fpa100,
                UnitPriceVated = x.posot > 0 ? (x.telaxia + x.ekpt) / x.posot : 0,
                // Set after the price: the amount is kept as a percent of the gross.
                DiscountAmount = x.ekpt,
            }).ToList();
            // With nothing to pay, no page opens.
            if (items.Count == 0)
                return;
            // allItems can't be empty here, since the lines being paid came from it.
            await PushPageModel<PayAndReceiptPageModel>(new PayAndReceiptPageModel.InitData
            {
                IdLogar = allItems.First().IdLogar,
                InvoiceItems = items,
                ProgramType = ProgramType.Restaurant
            });
        }

        [RelayCommand]
        private async Task Receipt()
        {
            await IssueAsync(EkdoshType.AllMixed);
        }

        [RelayCommand]
        private async Task DEPA()
        {
            await IssueAsync(EkdoshType.DEPA);
        }

        private async Task IssueAsync(EkdoshType type)
        {
            // The receipt is asked for the whole table by its id, and no lines are sent, so the
            // selection and party filter play no part.
            await HandleReplyAsync(await App.Model.Proxy.ReceiptAsync(new ReceiptModel
            {
                TableOrder = TableOrderId.FromTableId(tableId),
                ReceiptType = type,
                ProgramType = ProgramType.Restaurant
            }));
        }

        /// <summary>Prints the chosen lines as a draft bill, changing nothing.</summary>
        [RelayCommand]
        private async Task DraftPrint()
        {
            var lines = Chosen();
            if (lines.Count == 0)
                return;
            // IdLogar comes from the first chosen line, and YpoLogariasmos is the party shown, or
            // 0 when all lines are shown.
            await HandleReplyAsync(await App.Model.Proxy.DraftPrintAsync(new DraftPrintRequest
            {
                IdLogar = lines[0].IdLogar,
                ParagItems = lines.Select(ToParag).ToList(),
                YpoLogariasmos = pareaFilter ?? 0,
                SelfPrint = App.Model.UseLocalPrinter
            }));
        }

        [RelayCommand]
        private async Task CloseTable()
        {
            if (!await DisplayAlert(TableName, L10n.Localize("TableOrderState_CloseTable"), L10n.Localize("Yes"), L10n.Localize("No")))
                return;
            // This call doesn't go through HandleReplyAsync: on success the page closes instead of
            // reloading, and on failure nothing is reloaded.
            var reply = await App.Model.Proxy.CloseTableAsync(tableId);
            await CloudPrintHelper.HandleKReply(reply);
            if (reply?.IsReplyOK == true)
                await PopPageModel();
            else
                await DisplayAlert("KALYPSO", reply?.Err ?? FenteTia.MultiLang.ActionFaild, L10n.Localize("OK"));
        }

        [RelayCommand]
        private async Task NewOrder()
        {
            // The table id is handed on as the order page's init data.
            await PushPageModel<OrderPageModel>(tableId);
        }

        /// <summary>The options the portrait button row has no room for.</summary>
        [RelayCommand]
        private async Task MoreChoices()
        {
            // Each entry pairs its shown text with the generated command it runs.
            var options = new List<(string Text, IAsyncRelayCommand Command)>
            {
                (L10n.Localize("TableOrderState_Discount"), EkptosiCommand),
                (L10n.Localize("TableOrderState_Treat"), KerasmaCommand),
                (L10n.Localize("TableOrderState_partialPayoff"), MerikiEksoflisiCommand),
                (L10n.Localize("TableOrderState_DraftPrint"), DraftPrintCommand),
                (L10n.Localize("TableOrderState_SplitItems"), SplitItemsCommand),
            };
            // Closing the table needs the user's CloseTRAP access, and DEPA needs its setting.
            if (UserAccess.CloseTRAP)
                options.Add((L10n.Localize("TableOrderState_CloseTable"), CloseTableCommand));
            if (HasDepaOption)
                options.Add((L10n.Localize("TableOrderState_DEPA"), DEPACommand));

            var action = await DisplayActionSheet(TableName, L10n.Localize("Cancel"), null, options.Select(x => x.Text).ToArray());
            // A text not in the list, such as Cancel or a dismissed sheet, gives the default
            // tuple, whose null Command runs nothing; of two options with the same text, the first
            // runs.
            var chosen = options.FirstOrDefault(x => x.Text == action);
            if (chosen.Command != null)
                await chosen.Command.ExecuteAsync(null);
        }

        #endregion
    }
}

/*
 * Drives the main screen: it exposes bindable state, some kept in its own fields and some read
 * from or written to App.Model, holds one tables view whose kind follows the keyboard setting, and
 * routes table taps and menu choices to other page models. Each appearance checks the proxy,
 * renews an expired server address, swaps the tables view if the setting changed, loads it,
 * downloads files when tables are missing or the tables setting changed, then shows the first flat
 * or refreshes table states. While a graphics tables view is shown, the page listens for
 * notifications that recolour single tables or raise the unread-message count; it attaches that
 * handler on appearing and detaches it on disappearing. DownloadFilesAsync is shared by appearing,
 * the download command and the menu.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using FenteTia.Models;
using FenteTia.Notifications;
using Microsoft.Maui.Controls.Compatibility;
using System.Windows.Input;
using LanvaVel.Views;
using LanvaVel.ViewModels;
using Microsoft.Maui.Graphics;
using LanvaVel.Helpers;
using LanvaVel.Services;
using LanvaVel.Models;
using FenteTia.Proxy;

namespace LanvaVel.PageModels
{
    partial class MainPageModel : FreshBasePageModel
    {
        /// <summary>
        /// The current tables view; ViewIsAppearing may replace it, and every new instance needs
        /// TableCommand assigned before taps reach TableAsync.
        /// </summary>
        private ITablesView? _tablesView;

        public ITablesView? tablesView
        {
            get { return _tablesView; }
            set
            {
                // Skipping equal values keeps bindings from being notified when nothing changed.
                if (object.Equals(_tablesView, value))
                    return;
                _tablesView = value;
                RaisePropertyChanged(nameof(tablesView));
            }
        }

        private List<TransItemViewModel>? _selectedTableItems;
        public List<TransItemViewModel>? SelectedTableItems
        {
            get { return _selectedTableItems; }
            set
            {
                if (object.Equals(_selectedTableItems, value))
                    return;
                _selectedTableItems = value;
                RaisePropertyChanged(nameof(SelectedTableItems));
            }
        }

        /// <summary>
        /// No backing field: reads and writes go to App.Model.CurrentFlat, so the value is shared
        /// with other pages, and code that sets App.Model.CurrentFlat directly must raise this name
        /// itself.
        /// </summary>
        public FLATS? CurrentFlat
        {
            get { return App.Model.CurrentFlat; }

            set
            {
                if (object.Equals(CurrentFlat, value))
                    return;
                App.Model.CurrentFlat = value;
                RaisePropertyChanged(nameof(CurrentFlat));
            }
        }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        private bool _isEnabled = false;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        private bool _workingIndicatorMain = false;
        public bool WorkingIndicatorMain
        {
            get { return _workingIndicatorMain; }
            set
            {
                if (_workingIndicatorMain == value) return;
                _workingIndicatorMain = value;
                RaisePropertyChanged(nameof(WorkingIndicatorMain));
            }
        }

        private bool _isEnabledFlatBtn = false;
        /// <summary>
        /// Starts true in the constructor and is set false on appearing when the tables are not the
        /// main page or the keyboard view is in use.
        /// </summary>
        public bool isEnabledFlatBtn
        {
            get { return _isEnabledFlatBtn; }
            set
            {
                if (_isEnabledFlatBtn == value) return;
                _isEnabledFlatBtn = value;
                RaisePropertyChanged(nameof(isEnabledFlatBtn));
            }
        }
        private bool _btnDownload = false;
        /// <summary>
        /// Cleared while downloaditemsCommand runs and set back afterwards, so a bound button can
        /// be disabled for the length of the download.
        /// </summary>
        public bool btnDownload
        {
            get { return _btnDownload; }
            set
            {
                if (_btnDownload == value) return;
                _btnDownload = value;
                RaisePropertyChanged(nameof(btnDownload));
            }
        }

        private WifiNetworkInfo? _networkInfo;
        public WifiNetworkInfo? NetworkInfo
        {
            get { return _networkInfo; }
            set
            {
                if (Equals(_networkInfo, value))
                    return;
                _networkInfo = value;
                RaisePropertyChanged(nameof(NetworkInfo));
            }
        }

        private readonly IDataStorageService dataStorageService;

        private Color? _backgroundColor;

        public Color? BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                if (Equals(_backgroundColor, value))
                    return;
                _backgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Mirrors App.Model.ConnectionError; only changes made through this setter notify the
        /// view.
        /// </summary>
        public bool ConnectionError
        {
            get { return App.Model.ConnectionError; }
            set
            {
                if (ConnectionError == value) return;
                App.Model.ConnectionError = value;
                RaisePropertyChanged(nameof(ConnectionError));
            }
        }

        public SERVIT? LoggedInUser
        {
            get { return App.Model.LoggedInUser; }
            set
            {
                if (object.Equals(LoggedInUser, value))
                    return;
                App.Model.LoggedInUser = value;
                RaisePropertyChanged(nameof(LoggedInUser));
            }
        }

        private int _numberFailedOrders = 0;
        public int NumberFailedOrders
        {
            get { return _numberFailedOrders; }
            // Setting 0 then 3 raises isVisibleNumFailedOrders as well, because that property is
            // derived from this one and has no setter of its own to notify bindings.
            set
            {
                if (_numberFailedOrders == value) return;
                _numberFailedOrders = value;
                RaisePropertyChanged(nameof(isVisibleNumFailedOrders));
                RaisePropertyChanged(nameof(NumberFailedOrders));
            }
        }

        public bool isVisibleNumFailedOrders
        {
            get { return NumberFailedOrders > 0; }
        }

        public bool IsVisibleNumUnreadedMessages
        {
            get { return NumberOfUnreadMessages > 0; }
        }

        /// <summary>
        /// NumberOfUnreadMessages, IsVisibleNumUnreadedMessages and YouMustDownloadFiles have no
        /// setters, so code that changes the App.Model values must raise these names by hand, as
        /// ViewIsAppearing, the notification handler and DownloadFilesAsync do.
        /// </summary>
        public int NumberOfUnreadMessages
        {
            get { return App.Model.NumberOfUnreadMessages; }
        }

        public bool YouMustDownloadFiles
        {
            get { return App.Model.YouMustDownloadFiles; }
        }

        public MainPageModel(IDataStorageService dataStorageService)
        {
            isEnabledFlatBtn = true;
            btnDownload= true;
            BackgroundColor = App.Model.BackgroundColor;

            // The setting chooses the view: false gives a TablesGraphicsView built on the storage
            // service, true gives a TablesOnKeyboardView.
            if (!App.Model.AppSettings.ShowTablesOnKeyboardSetting)
                this.tablesView = new TablesGraphicsView(dataStorageService);
            else
                this.tablesView = new TablesOnKeyboardView();

            // TableCommand is the command generated from the [RelayCommand] attribute on
            // TableAsync, so a tap on a table runs TableAsync with that table's id.
            tablesView.TableCommand = TableCommand;

            this.dataStorageService = dataStorageService;
        }

        /// <summary>
        /// True until the first appearance ends; the finally block clears it even when that
        /// appearance fails, so only the first appearance jumps to the first flat.
        /// </summary>
        bool isFirstApear = true;
        protected override async void ViewIsAppearing()
        {
            // Set first so the notification handler counts new messages only while this page is
            // showing.
            App.Model.IsMainPageAppearing = true;
            try
            {
                // When the proxy check reports a change, all files are cleared before the tables
                // are loaded and the download check runs.
                bool dropx = await App.Model.CheckProxyForChangesAsync();
                if (dropx)
                    await App.Model.ClearAllFilesAsync();

                // A proxy renewal happens only for a server setting other than "cloud", a
                // connected server whose name is longer than one character, and an IpExpiresAt
                // that has passed in local time.
                if (App.Model.AppSettings.ServerSetting != "cloud")
                {
                    if (App.Model.CurrentConnectedServer.Name?.Length > 1)
                    {
                        if (DateTime.Now > App.Model.CurrentConnectedServer.IpExpiresAt)
                        {
                            IsBusy = true;
                            await App.Model.InitProxyAsync();
                            IsBusy = false;
                        }
                    }
                }
                

                // The setting may have changed since construction, so the view is rebuilt when its
                // runtime type no longer matches, and the new instance gets TableCommand again.
                if (App.Model.AppSettings.ShowTablesOnKeyboardSetting)
                {
                    if (tablesView.GetType() != typeof(TablesOnKeyboardView))
                    {
                        tablesView = new TablesOnKeyboardView();
                        tablesView.TableCommand = TableCommand;
                    }
                }
                else
                {
                    if (tablesView.GetType() != typeof(TablesGraphicsView))
                    {
                        tablesView = new TablesGraphicsView(dataStorageService);
                        tablesView.TableCommand = TableCommand;
                    }
                }

                await tablesView.Load();

                // A download runs when no tables are held, the table set is empty, or the tables
                // setting was changed.
                if(App.Model.Tables == null || App.Model.Tables.Count == 0 || App.Model.IsTablesSettingChanged)
                    await DownloadFilesAsync();

                // With graphics tables as the main page, the first appearance loads the first flat
                // and stores it straight into App.Model, which bypasses the CurrentFlat setter and
                // so needs the manual RaisePropertyChanged; later appearances only refresh table
                // states.
                if (App.Model.AppSettings.TablesIsMainPageSetting == true && App.Model.AppSettings.ShowTablesOnKeyboardSetting == false)
                {
                    if (isFirstApear)
                    {
                        App.Model.CurrentFlat = await tablesView.ShowFirstFlatAsync();
                        RaisePropertyChanged(nameof(CurrentFlat));
                    }
                    else
                        await tablesView.RefreshTablesStatesFromServerAsync();
                }
                else if (App.Model.AppSettings.TablesIsMainPageSetting == false || App.Model.AppSettings.ShowTablesOnKeyboardSetting == true)
                {
                    // In the other case the flat button is disabled, and table states are
                    // refreshed only when the keyboard view is in use.
                    isEnabledFlatBtn = false;
                    if (App.Model.AppSettings.ShowTablesOnKeyboardSetting == true)
                        await tablesView.RefreshTablesStatesFromServerAsync();
                }

                // The failed-order count has its own try, so a failure here is dropped, the
                // previous count stays, and the outer alert is not shown.
                try
                {
                    App.Model.NumberFailedOrders = await this.dataStorageService.GetFailedOrdersCountAsync();
                    NumberFailedOrders = App.Model.NumberFailedOrders;
                }
                catch (Exception ex)
                {

                }
                
                if (App.Model.Notifications != null)
                {
                    // Only the graphics view subscribes, since only it has SetTablesColor to show
                    // single-table changes; ViewIsDisappearing applies the same type test when
                    // detaching.
                    if(tablesView is TablesGraphicsView)
                        App.Model.Notifications.FenleViaNotificationReceived += Notifications_FenleViaNotificationReceived;
                }
            }
            catch (Exception ex)
            {
                // Any other failure during appearing is shown as an alert carrying the exception
                // message.
                await this.DisplayAlert(string.Empty, ex.Message, L10n.Localize("OK"));
            }

            finally
            {
                // These pass-through properties are raised in every outcome so the badges match
                // App.Model; IsBusy is reset here in case an exception skipped the reset after
                // InitProxyAsync.
                RaisePropertyChanged(nameof(NumberOfUnreadMessages));
                RaisePropertyChanged(nameof(YouMustDownloadFiles));
                RaisePropertyChanged(nameof(IsVisibleNumUnreadedMessages));
                this.isFirstApear = false;
                this.IsBusy = false;
            }
        }

        protected override void ViewIsDisappearing()
        {
            // Detaches only for the graphics view, matching the subscription in ViewIsAppearing.
            if (App.Model.Notifications != null)
            {
                if (tablesView is TablesGraphicsView)
                    App.Model.Notifications.FenleViaNotificationReceived -= Notifications_FenleViaNotificationReceived;
            };

            // After this, NewMessage notifications are no longer counted by the handler.
            App.Model.IsMainPageAppearing= false;
        }

        private void Notifications_FenleViaNotificationReceived(object? sender, FenleViaNotifications.FenleViaNotificationReceivedEventArgs data)
        {
            try
            {
                // A table update is used only when the buffer holds exactly 11 bytes: bytes 6 to 9
                // are read as an Int32 table id in machine byte order and byte 10 as the new
                // state; other lengths and unknown ids are ignored.
                if (data.NotificationType == NotifyTypes.TablesUpdates)
                {
                    if (data.NotificationBuffer.Length == 11)
                    {
                        int tableID = BitConverter.ToInt32(data.NotificationBuffer, 6);
                        byte tableAvail = data.NotificationBuffer[10];

                        if (App.Model.Tables.TryGetValue(tableID, out var table))
                        {
                            // The state is stored on the shared table before recolouring, so a
                            // later reload of the view sees the same state.
                            table.State = (enumFREE)tableAvail;
                            (tablesView as TablesGraphicsView)?.SetTablesColor(tableID);
                        }
                    }
                }
                else if (data.NotificationType == NotifyTypes.ServerConnectToOtherDevice)
                {
                }
                else if (data.NotificationType == NotifyTypes.NewMessage && App.Model.IsMainPageAppearing)
                {
                    // Counted only while the main page is showing; the count goes up by one per
                    // message and the device vibrates for 1000 milliseconds.
                    App.Model.NumberOfUnreadMessages++;
                    RaisePropertyChanged(nameof(NumberOfUnreadMessages));
                    RaisePropertyChanged(nameof(IsVisibleNumUnreadedMessages));
                    Microsoft.Maui.Devices.Vibration.Vibrate(1000);
                }
            }
            catch (Exception ex)
            {
                // On any error in handling a notification, the handler falls back to asking the
                // view to refresh all table states from the server.
                tablesView.RefreshTablesStatesFromServerAsync();
            }
        }


        private async void Notifications_OnConnectionStateChange(bool Online)
        {
            if (Online)
                await tablesView.RefreshTablesStatesFromServerAsync();
        }

        #region Commands : Clickable Events
        /// <summary>
        /// Starts at construction time, so taps within the first second after the page model is
        /// built are also ignored.
        /// </summary>
        private DateTime lastTableTapCommand = DateTime.UtcNow;
        [RelayCommand]
        async Task TableAsync(int TableID)
        {

            // Taps within one second of the last accepted tap are dropped: with the last accepted
            // tap at 0 s, a tap at 0.4 s is dropped and one at 1.2 s runs and becomes the new
            // reference.
            if (DateTime.UtcNow.Subtract(lastTableTapCommand).TotalMilliseconds < 1000)
                return;

            // The stamp is updated before the awaited proxy renewal and navigation, so a second
            // tap during a slow push is still dropped for that second.
            lastTableTapCommand = DateTime.UtcNow;


            // Same renewal rule as on appearing, but without setting IsBusy.
            if (App.Model.AppSettings.ServerSetting != "cloud")
            {
                if (App.Model.CurrentConnectedServer.Name?.Length > 1)
                {
                    if (DateTime.Now > App.Model.CurrentConnectedServer.IpExpiresAt)
                    {
                        await App.Model.InitProxyAsync();
                    }
                }
            }

                // A table in state LIBRE opens OrderPageModel, any other state opens
                // TableItemsPageModel, both with the table id; an id missing from App.Model.Tables
                // does nothing.
                if (App.Model.Tables.TryGetValue(TableID, out var table))
                {
                    if (table.State == enumFREE.LIBRE)
                        await PushPageModel<OrderPageModel>(table.Id);
                    else
                        await PushPageModel<TableItemsPageModel>(table.Id);
                }
        }

        private async Task Receipt(int tableId)
        {
            try
            {
                var OrderState = new ReceiptModel
                {
                    TableOrder = TableOrderId.FromTableId(tableId),
                    ReceiptType = EkdoshType.AllMixed,
                    ProgramType = ProgramType.KSmart

                };
                var result = await App.Model.Proxy.ReceiptAsync(OrderState);
                await CloudPrintHelper.HandleKReply(result);
                if (!result.IsReplyOK)
                    await this.DisplayAlert("KALYPSO", result.Err, L10n.Localize("OK"));
            }
            catch
            {
                throw;
            }
        }

        private async Task DownloadFilesAsync()
        {
            // The busy flags are set before clearing the view so bindings can block input while
            // the tables are empty.
            this.IsBusy = true;
            this.IsEnabled = false;
            WorkingIndicatorMain = true;
            bool downloaded = false;

            try
            {
                // The view is emptied first so tables from before the download are not shown while
                // it runs.
                tablesView?.Clear();

                // The download uses the logged-in user's IdLang, which is null when no user is
                // set.
                await App.Model.DownloadFilesFromServerAsync(App.Model.LoggedInUser?.IdLang);
                await tablesView.Load();
                var flats = await dataStorageService.GetFlatsAsync();
                // This throws if no flats come back, and the catch below reports it. The map is
                // then left empty.
                await tablesView.ChangeFlatAsync(flats.First().Id);

                // These cached lookups are cleared only when every step above succeeded.
                App.Model.PaymentTypes = null;
                App.Model.RetailCustomer = null;
                App.Model.InvoiceTypes = null;
                downloaded = true;
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(string.Empty, ex.Message, L10n.Localize("OK"));
            }
            finally
            {
                this.WorkingIndicatorMain = false;
                this.IsBusy = false;
                this.IsEnabled = true;

                // The unread count drops by one whether or not the download succeeded, and never
                // goes below zero.
                if (App.Model.NumberOfUnreadMessages > 0)
                    App.Model.NumberOfUnreadMessages--;

                // The must-download flag is cleared only when the download succeeded.
                if (downloaded)
                    App.Model.YouMustDownloadFiles = false;

                // WorkingIndicatorMain was already raised by its setter; the other three names are
                // raised because they read App.Model directly.
                RaisePropertyChanged(nameof(WorkingIndicatorMain));
                RaisePropertyChanged(nameof(NumberOfUnreadMessages));
                RaisePropertyChanged(nameof(IsVisibleNumUnreadedMessages));
                RaisePropertyChanged(nameof(YouMustDownloadFiles));
            }
        }
        #endregion Commands: Clickable Events

        public ICommand NewOrderCommand
        {
            get
            {
                return new Command(async () =>
                {
                    TableViewModel t = new TableViewModel();
                    t.Caption = "ΕΞΩ ΑΥΛΗ 2";
                    await PushPageModel<OrderPageModel>(t, false);
                });
            }
        }

        /// <summary>
        /// Each get returns a new Command; DownloadFilesAsync catches its own exceptions, so
        /// btnDownload is always set back to true.
        /// </summary>
        public ICommand downloaditemsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    btnDownload = false;
                    await DownloadFilesAsync();
                    btnDownload = true;
                });
            }
        }

        /// <summary>
        /// Opens SettingsPageModel, the same target as the first entry of the menu.
        /// </summary>
        public ICommand settingsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await PushPageModel<SettingsPageModel>();
                });
            }
        }

        /// <summary>
        /// Opens FailedOrderPageModel, where the orders counted in NumberFailedOrders are listed.
        /// </summary>
        public ICommand btnPendingOrdersCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await PushPageModel<FailedOrderPageModel>();
                });
            }
        }

        /// <summary>
        /// The first seven entries are dispatched by their position in options (0 Settings to 6
        /// Logout) and the last three by comparing the returned text, so reordering options needs
        /// the index checks updated to match.
        /// </summary>
        [RelayCommand]
        async Task btnSettingsAsync()
        {
            var options = new List<string>
            {
                L10n.Localize("Settings"),

                L10n.Localize("DownloadFiles"),

                L10n.Localize("CumulativeTables"),

                L10n.Localize("PrintReceiptAll"),

                L10n.Localize("SendMessage"),

                L10n.Localize("ShiftCheckout"),

                L10n.Localize("Logout"),

                L10n.Localize("CloseDay"),

                "Take Away",

                "Σύνδεση άλλης συσκευής"
        };

            string? action = await this.DisplayActionSheet(L10n.Localize("MainPage_Select"), L10n.Localize("Cancel"), null, options.ToArray());

            // Cancel or dismissing the sheet gives a value not in options, so IndexOf returns -1,
            // none of the text checks match, and nothing happens.
            int indexOfSelectedAction = Array.IndexOf(options.ToArray(), action);

            if (indexOfSelectedAction == 0)
                await PushPageModel<SettingsPageModel>();

            else if (indexOfSelectedAction == 1)
                await DownloadFilesAsync();

            else if (indexOfSelectedAction == 2)
                await PushPageModel<CumulativeTablesPageModel>();

            else if (indexOfSelectedAction == 3)
            {
                if (await base.DisplayAlert(L10n.Localize("MainPage_Notification"), L10n.Localize("MainPage_PrintReceiptAll"), L10n.Localize("Yes"), L10n.Localize("No")))
                {
                    await AllPrintReceipt();
                }
            }

            else if (indexOfSelectedAction == 4)
                await PushPageModel<ChatPageModel>();

            else if (indexOfSelectedAction == 5)
            {
                if (!await DisplayAlert(string.Empty, L10n.Localize("ShiftCheckout"), L10n.Localize("Yes"), L10n.Localize("No")))
                {
                    return;
                }

                // The current root is captured before pushing, then removed after a 2 second wait,
                // which leaves the pushed page as the stack's root; MainPage must be a
                // NavigationPage, or the null-forgiving dereference throws.
                var rootNav = Microsoft.Maui.Controls.Application.Current!.MainPage as NavigationPage;
                var oldRoot = rootNav!
                    .Navigation
                    .NavigationStack
                    .First();

                await PushPageModel<CheckoutUserPageModel>();
                {
                    await Task.Delay(2000);
                    rootNav!.Navigation.RemovePage(oldRoot);
                }
            }

            else if (indexOfSelectedAction == 6)
            {
                if (await DisplayAlert(L10n.Localize("MainPage_Notification"), L10n.Localize("MainPage_Logout"), L10n.Localize("Yes"), L10n.Localize("No")))
                {
                    // The user is cleared before navigating, then the root is replaced the same
                    // way as for shift checkout.
                    App.Model.LoggedInUser = null; //Logout

                    var rootNav = Microsoft.Maui.Controls.Application.Current!.MainPage as NavigationPage;
                    var oldRoot = rootNav!
                        .Navigation
                        .NavigationStack
                        .First();

                    await PushPageModel<LoginPageModel>();
                    {
                        await Task.Delay(2000);
                        rootNav!.Navigation.RemovePage(oldRoot);
                    }
                }
            }
            else if (action == L10n.Localize("CloseDay"))
                await PushPageModel<CloseDayPageModel>();
            
            else if (action == "Take Away")
                await PushPageModel<TogoPageModel>();

            else if (action == "Σύνδεση άλλης συσκευής")
                await PushPageModel<ConnectOtherDevicePageModel>();
            }
            
        /// <summary>
        /// Asks the proxy to print all receipts, passes the reply to CloudPrintHelper.HandleKReply
        /// before checking IsReplyOK, then shows a success or failure alert; an exception shows the
        /// same failure text.
        /// </summary>
        async Task AllPrintReceipt()
        {
            try
            {
                var result = await App.Model.Proxy.EkdoshAllApodeikseisAsync();
                await CloudPrintHelper.HandleKReply(result);

                if (result.IsReplyOK)
                    await this.DisplayAlert("KALYPSO", L10n.Localize("MainPage_SuccessPrintReceiptAll"), L10n.Localize("OK"));
                else
                    await this.DisplayAlert("KALYPSO", L10n.Localize("MainPage_ErrorPrintReceiptAll"), L10n.Localize("OK"));
            }
            catch
            {
                await this.DisplayAlert(string.Empty, L10n.Localize("MainPage_ErrorPrintReceiptAll"), L10n.Localize("OK"));
            }
        }

        [RelayCommand]
        public async Task SwitchFlatAsync()
        {
            // The flat list is read fresh on each call rather than cached.
            var flats = (await dataStorageService.GetFlatsAsync()).ToArray();

            // With fewer than two flats there is nothing to switch to, so only the table states
            // are refreshed.
            if (flats.Length < 2)
            {
                await tablesView.RefreshTablesStatesFromServerAsync();
                return;
            }

            if (flats.Length == 2)
            {
                // With two flats the choice toggles: for ids 5 and 8, a current flat of 5 picks 8,
                // and any other current value picks 5.
                var indexOfOpositeFlat = flats[0].Id == tablesView.GetCurrentFlat() ? 1 : 0;

                this.CurrentFlat = flats[indexOfOpositeFlat];

                await tablesView.ChangeFlatAsync(this.CurrentFlat.Id);
                return;
            }

            // options and ids are parallel arrays, so the index of the chosen text selects both
            // the flat and its id.
            var options = flats.Select(fl => fl.perig).ToArray();
            var ids = flats.Select(fl => fl.Id).ToArray();

            var action = await base.DisplayActionSheet(L10n.Localize("MainPage_Select"), L10n.Localize("Cancel"), null, options);

            // IndexOf returns the first match, so flats sharing the same perig text always resolve
            // to the earlier one; Cancel gives -1 and changes nothing.
            var indexOfSelectedAction = Array.IndexOf(options, action);

            if (indexOfSelectedAction > -1)
            {
                this.CurrentFlat = flats[indexOfSelectedAction];

                await tablesView.ChangeFlatAsync(ids[indexOfSelectedAction]);
            }
        }

        /// <summary>
        /// Opens the chat page, the same target as the SendMessage entry of the menu.
        /// </summary>
        public ICommand UnreadedMessagesCommand
        {
            get
            {
                return new Command(async () => await PushPageModel<ChatPageModel>());
            }
        }
    }
}

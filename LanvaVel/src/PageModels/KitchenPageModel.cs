/*
 * Runs the kitchen screen: lists departments for the user to choose, loads the kitchen orders for
 * the chosen departments and keeps them current through pushed notifications. On appearing it
 * restarts the notification client for kitchen messages only. On the first visit it also loads the
 * departments and shows the settings panel, and SettingsOkCommand then loads the orders. The
 * notification handler adds, removes or replaces orders by id. PlusReadyCommand gathers rapid taps
 * on an item in pendingReady into one server call. On disappearing, the page hands notifications
 * back to App.Model.ConnectToNotifications.
 */
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using LanvaVel.ViewModels;
using FenteTia.Models.Kitchen;
using FenteTia.Notifications;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Core;

namespace LanvaVel.PageModels
{
    internal partial class KitchenPageModel : FreshMvvm.Maui.FreshBasePageModel
    {
        private bool _isBusy;
        private ObservableCollection<KitchenLogarVM> _orders;
        private ObservableCollection<KitchenTmhmata> _departments;
        private KitchenLogarVM _selectedOrder;
        private bool _isSettingsVisible;
        private bool _isOrderEditing;
        /// <summary>
        /// Maps an item Id to the ready amount it will reach once its pending taps are sent. An
        /// entry exists only between the first tap and the flush.
        /// </summary>
        private readonly ConcurrentDictionary<int, int> pendingReady;
        /// <summary>
        /// Set to Enabled on appearing unless it is Disabled, and to PendingDisable on
        /// disappearing.
        /// </summary>
        private TimerState timerState;
        /// <summary>
        /// Passed as the last argument of every GetKitchenListAsync call.
        /// </summary>
        private int limit = 100;
        /// <summary>
        /// Sent with every order request. SettingsOkCommand will not continue while this list is
        /// empty.
        /// </summary>
        public List<int> SelectedDepartments;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public ObservableCollection<KitchenLogarVM> Orders
        {
            get => _orders;
            set
            {
                if (Equals(_orders, value))
                    return;

                _orders = value;
                RaisePropertyChanged(nameof(Orders));
            }
        }

        public ObservableCollection<KitchenTmhmata> Departments
        {
            get => _departments;
            set
            {
                if (Equals(_departments, value))
                    return;

                _departments = value;
                RaisePropertyChanged(nameof(Departments));
            }
        }

        public KitchenLogarVM SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                if (Equals(_selectedOrder, value))
                    return;

                _selectedOrder = value;
                RaisePropertyChanged(nameof(SelectedOrder));
            }
        }

        public bool IsSettingsVisible
        {
            get => _isSettingsVisible;
            set
            {
                if (_isSettingsVisible == value)
                    return;

                _isSettingsVisible = value;
                RaisePropertyChanged(nameof(IsSettingsVisible));
            }
        }

        public bool IsOrderEditing
        {
            get => _isOrderEditing;
            set
            {
                if (_isOrderEditing == value)
                    return;

                _isOrderEditing = value;
                RaisePropertyChanged(nameof(IsOrderEditing));
            }
        }

        /// <summary>
        /// The collections are created once and later refilled in place.
        /// </summary>
        public KitchenPageModel()
        {
            Orders = new ObservableCollection<KitchenLogarVM>();
            Departments = new ObservableCollection<KitchenTmhmata>();
            SelectedDepartments = new List<int>();
            pendingReady = new ConcurrentDictionary<int, int>();

            //quick fix for the even quicker fix on the server...
            App.Model.Proxy.api.AppName = "00000000-0000-0000-0000-000000000000";
            App.Model.Proxy.Username = "";
            App.Model.Proxy.IdUser = "";
        }

        /// <summary>
        /// Shown whenever a request ends with HTTP status 429.
        /// </summary>
        const string BUY_MORE_LICENSES = "You have to buy more licenses";

        /// <summary>
        /// The notification restart starts first and is awaited after the department fetch, so the
        /// two overlap. Departments are fetched only while the list is empty, which happens on the
        /// first visit or after a fetch returned nothing. The handler is attached only after the
        /// connection is up.
        /// </summary>
        protected override async void ViewIsAppearing()
        {
            var connectNotif = ConnectToNotifications(true);

            if (Departments.Count == 0)
            {
                await FetchDepartments();
                IsSettingsVisible = true;
            }

            await connectNotif;

            App.Model.Notifications.FenleViaNotificationReceived += Notifications_FenleViaNotificationReceived;

            if (timerState != TimerState.Disabled)
                timerState = TimerState.Enabled;
        }

        /// <summary>
        /// The handler is detached before reconnecting, so kitchen messages that arrive during the
        /// switch are not handled by this page.
        /// </summary>
        protected override async void ViewIsDisappearing()
        {
            timerState = TimerState.PendingDisable;
            App.Model.Notifications.FenleViaNotificationReceived -= Notifications_FenleViaNotificationReceived;
            await ConnectToNotifications(false);
        }

        private async void Notifications_FenleViaNotificationReceived(object sender, FenteTia.Notifications.FenleViaNotifications.FenleViaNotificationReceivedEventArgs data)
        {
            try
            {
                if (data.NotificationType == NotifyTypes.Panta_Kitchen)
                {
                    // Byte 1 is the action and byte 2 the function. Bytes 3 to 6 hold the order
                    // id, read by BitConverter in the machine's byte order. Action 1 adds, 2
                    // deletes and 3 modifies, each only with function 1.
                    var action = data.NotificationBuffer[1];
                    var function = data.NotificationBuffer[2];
                    var orderId = BitConverter.ToInt32(data.NotificationBuffer, 3);

                    if (action == 1 && function == 1) //add full order (we don't support add partial)
                    {
                        // Fetches just this order, filtered by the selected departments. An empty
                        // result drops the notification.
                        var newOrderArr = await App.Model.Proxy.GetKitchenListAsync(new[] { orderId }, SelectedDepartments, true, limit);
                        // In this branch the 429 check comes before the empty check. In the modify
                        // branch it is checked only when the result is empty.
                        if (App.Model.Proxy.api.LastRequestErrorCode == 429)
                        {
                            await DisplayAlert("Activation", BUY_MORE_LICENSES, "OK");
                            return;
                        }
                        if (newOrderArr == null || newOrderArr.Length == 0)
                        {
                            return;
                        }

                        // The first element is deep-cloned and added as is, without going through
                        // Mapper.
                        var orderItem = App.Model.DeepClone<KitchenLogarVM>(newOrderArr[0]);

                        Orders.Add(orderItem);
                        // UpdateTime runs 200 ms after the row is added.
                        await Task.Delay(200);
                        orderItem.UpdateTime();
                    }
                    else if (action == 2 && function == 1) //delete full order (we don't support delete partial)
                    {
                        // Looks the order up by Id. An unknown id is ignored.
                        var orderToDelete = Orders.Where(o => o.Id == orderId).FirstOrDefault();
                        if (orderToDelete != null)
                        {
                            Orders.Remove(orderToDelete);
                        }
                    }
                    else
                    {
                        if (action == 3 && function == 1) //modify full order (we don't support modify partial)
                        {
                            var orderArr = await App.Model.Proxy.GetKitchenListAsync(new[] { orderId }, SelectedDepartments, true, limit);
                            if (orderArr == null || orderArr.Length == 0)
                            {
                                if (App.Model.Proxy.api.LastRequestErrorCode == 429)
                                {
                                    await DisplayAlert("Activation", BUY_MORE_LICENSES, "OK");
                                }
                                return;
                            }

                            var orderItem = App.Model.DeepClone<KitchenLogarVM>(orderArr[0]);
                            var oldOrder = Orders.Where(o => o.Id == orderItem.Id)
                                            .FirstOrDefault();

                            // The new copy is placed at the old index so the order keeps its
                            // place. A modified order that is not already shown is not added.
                            if (oldOrder != null) //update order
                            {
                                var oldOrderIndex = Orders.IndexOf(oldOrder);
                                Orders.RemoveAt(oldOrderIndex);
                                Orders.Insert(oldOrderIndex, orderItem);
                            }
                        }

                        return;
                    }
                }

                return;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Passing null ids requests all orders for the selected departments, and the result
        /// replaces the whole list. IsBusy is reset in finally, including on the 429 return.
        /// </summary>
        private async Task FetchOrders()
        {
            try
            {
                IsBusy = true;

                var orderArr = await App.Model.Proxy.GetKitchenListAsync(null, SelectedDepartments, true, limit);
                if (App.Model.Proxy.api.LastRequestErrorCode == 429)
                {
                    await DisplayAlert("Activation", BUY_MORE_LICENSES, "OK");
                    return;
                }

                // Mapping runs only after the 429 check has passed.
                List<KitchenLogarVM> r = Mapper.MapKitchenToViewModel(orderArr);

                Orders.Clear();
                foreach (var order in r)
                {
                    Orders.Add(order);
                    order.UpdateTime();
                }

                return;
            }
            catch (Exception) { }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A null or empty reply leaves the current department list unchanged.
        /// </summary>
        private async Task FetchDepartments()
        {
            try
            {
                var orderArr = await App.Model.Proxy.GetKitchenTmhmataAsync();
                if (App.Model.Proxy.api.LastRequestErrorCode == 429)
                {
                    await DisplayAlert("Activation", BUY_MORE_LICENSES, "OK");
                    return;
                }

                if (orderArr != null && orderArr.Length > 0)
                {
                    Departments.Clear();
                    foreach (var dep in orderArr)
                    {
                        Departments.Add(dep);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Creates the shared notification client on first use and shuts down a running one before
        /// restarting it. With onlyKitchen set, it subscribes only to Panta_Kitchen on the current
        /// server's Ip with the station setting. Otherwise it hands control back to
        /// App.Model.ConnectToNotifications.
        /// </summary>
        private async Task ConnectToNotifications(bool onlyKitchen)
        {
            App.Model.Notifications ??= new FenleViaNotifications();

            if (App.Model.Notifications.IsWorking)
            {
                App.Model.Notifications.Shutdown();
            }

            if (onlyKitchen)
            {
                await App.Model.Notifications.Start(App.Model.CurrentConnectedServer.Ip, App.Model.AppSettings.StationSetting, "", new[] { NotifyTypes.Panta_Kitchen });
            }
            else
            {
                await App.Model.ConnectToNotifications(null);
            }
        }

        /// <summary>
        /// The RelayCommand attribute generates a command from this method. It selects the order
        /// and opens the edit panel, which CloseEditCommand closes.
        /// </summary>
        [RelayCommand]
        private void PaperSelect(KitchenLogarVM order)
        {
            SelectedOrder = order;
            IsOrderEditing = true;
        }

        #region Commands

        public ICommand SettingsOkCommand => new Command(async o =>
        {
            if (SelectedDepartments.Count == 0)
            {
                await DisplayAlert("", L10n.Localize("Kitchen_YouMustSelectDepartment"), "OK");
                return;
            }

            IsSettingsVisible = false;
            await FetchOrders();
        });

        public ICommand CloseEditCommand => new Command(() =>
        {
            IsOrderEditing = false;
        });

        public ICommand PlusReadyCommand => new Command(async o =>
        {
            if (o is not KitchenTRANS orderItem)
            {
                return;
            }

            // The tap is checked against Ready + 1. For example, with Ready 5 and POSOT 5 the
            // result is 6 and the tap is ignored.
            int newReady = (int)orderItem.Ready + 1; //new amount directly added

            if (newReady > (int)orderItem.POSOT)
            {
                return;
            }
            // The first tap stores Ready + 1. Each later tap before the flush adds 1 to the stored
            // total. For example, with Ready 3, three quick taps give 4, 5 and then 6. Every tap
            // is checked against the unchanged Ready, so the total can pass POSOT.
            newReady = pendingReady.AddOrUpdate(orderItem.Id, newReady, (key, old) =>
                old + 1
            ); //amount in dictionary (new + pending additions)

            // Each tap starts its own delayed task. After 600 ms only the task whose value still
            // equals the stored total, the latest tap, goes on. Awaiting StartNew with an async
            // lambda finishes when the lambda first yields, so the command does not wait for the
            // flush.
            await Task.Factory.StartNew(async () =>
            {
                await Task.Delay(600);

                if (pendingReady[orderItem.Id] != newReady)
                    return;

                // Removing the entry takes the final total and lets the next tap start again from
                // Ready.
                if (!pendingReady.TryRemove(orderItem.Id, out newReady))
                    return;

                // Caps the total at POSOT. In the example, 6 becomes 5 when POSOT is 5.
                if (newReady > orderItem.POSOT)
                {
                    newReady = (int)orderItem.POSOT;
                }

                // Sends the absolute amount. Ready is updated only on success, and on the main
                // thread, because this task runs elsewhere. On failure the pending entry is
                // already gone and Ready stays as it was.
                if (await App.Model.Proxy.PlusItemKichenReadyAsync(new[] { new KitchenItemAmount() { IdTrans = orderItem.Id, Amount = newReady } })) //add with new value
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        orderItem.Ready = newReady; //we set the absolute amount the server stored, so merged taps are all counted
                    });
                }
            });
        }, o => true);

        #endregion

        private enum TimerState
        {
            Disabled,
            PendingDisable,
            Enabled
        }
    }
}

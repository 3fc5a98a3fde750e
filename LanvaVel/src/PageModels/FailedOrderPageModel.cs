/*
 * Shows the stored failed orders as a checkable list and lets the user delete or resend the
 * checked ones. Each time the view appears, ShowFailedOrdersAsync reloads the list from
 * IDataStorageService. The isChecked toggle copies its value onto every row and flips the Descr
 * label. Both commands split the shown list into kept and removed orders, write the kept list back
 * to storage and set App.Model.NumberFailedOrders to its count. Sending goes through
 * SendFailedOrders one order at a time, and an order that fails stays in storage, unchecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LanvaVel.Services;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using LanvaVel.Models;
using System.Collections.Concurrent;
using LanvaVel.Helpers;
using CommunityToolkit.Maui.Alerts;

namespace LanvaVel.PageModels
{
    class FailedOrderPageModel : FreshMvvm.Maui.FreshBasePageModel
    {
        private ObservableCollection<FailedOrderModel> _failedOrders;
        private bool _isWorking;
        /// <summary>
        /// Starts false, so Descr first shows the check-all text.
        /// </summary>
        private bool _isChecked = false;
        private readonly IDataStorageService dataStorageService;


        public ObservableCollection<FailedOrderModel> FailedOrders
        {
            get { return _failedOrders; }
            set
            {
                if (Equals(_failedOrders, value))
                    return;

                _failedOrders = value;
                RaisePropertyChanged(nameof(FailedOrders));
            }
        }

        public bool IsWorking
        {
            get { return _isWorking; }
            set
            {
                if (_isWorking == value)
                    return;

                _isWorking = value;
                RaisePropertyChanged(nameof(IsWorking));
            }
        }
        /// <summary>
        /// The setter pushes the new value onto every row in FailedOrders at that moment. Rows
        /// added later keep their own flag. The setter also raises Descr so the button label
        /// follows the toggle.
        /// </summary>
        public bool isChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                RaisePropertyChanged(nameof(Descr));
                RaisePropertyChanged(nameof(isChecked));
                foreach (var item in FailedOrders)
                {
                    item.IsChecked = _isChecked;
                }
            }
        }

        /// <summary>
        /// Computed from isChecked, and refreshed only because the isChecked setter raises a change
        /// for it.
        /// </summary>
        public string Descr
        {
            get
            {
                return isChecked ? L10n.Localize("FailedOrders_UnCheckAll") : L10n.Localize("FailedOrders_CheckAll");
            }
        }
        public FailedOrderPageModel(IDataStorageService dataStorageService)
        {
            // The collection is created once here. Loading and both commands clear and refill this
            // same instance instead of replacing it.
            FailedOrders = [];
            this.dataStorageService = dataStorageService;
        }

        /// <summary>
        /// Loading starts on the main thread, so the collection is filled on the main thread.
        /// </summary>
        protected override void ViewIsAppearing()
        {
            _ = ShowFailedOrdersAsync();
        }

        /// <summary>
        /// Clear runs only after the storage read returns, so the previous rows stay visible while
        /// the read is in progress.
        /// </summary>
        async Task ShowFailedOrdersAsync()
        {
            var failedOrders = await dataStorageService.GetFailedOrderAsync();
            FailedOrders.Clear();
            // An empty store leaves the list empty.
            if (failedOrders.Length == 0)
                return;

            foreach (FailedOrderModel order in failedOrders)
            {
                FailedOrders.Add(order);
            }
        }

        public ICommand DeleteOrdersCommand
        {
            get
            {
                // Each read of this property builds a new Command.
                return new Command(async TableID =>
                {
                    try
                    {
                        if (FailedOrders != null && FailedOrders.Count > 0)
                        {
                            IsWorking = true;

                            // With nothing checked, an alert is shown and the finally block still
                            // resets IsWorking.
                            if (!FailedOrders.Where(e => e.IsChecked).Any())
                            {
                                await DisplayAlert("KALYPSO", L10n.Localize("NoSelectedOrder"), L10n.Localize("OK"));
                                return;
                            }

                            // The checked rows are removed from a copy and the rest are saved. For
                            // example, with 5 rows of which 2 are checked, 3 orders are stored and
                            // the counter becomes 3.
                            List<FailedOrderModel> finalFailedOrdersList = FailedOrders.ToList();
                            finalFailedOrdersList.RemoveAll(x => x.IsChecked);
                            await dataStorageService.SaveFailedOrderAsync(finalFailedOrdersList);
                            App.Model.NumberFailedOrders = finalFailedOrdersList.Count;
                            await Toast.Make(L10n.Localize("FailedOrders_OrdersDeleted"), CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();

                            // The rows are rebuilt in place from the kept list, so the view drops
                            // the deleted orders without a reload.
                            FailedOrders.Clear();
                            foreach (FailedOrderModel order in finalFailedOrdersList)
                            {
                                FailedOrders.Add(order);
                            }
                            RaisePropertyChanged(nameof(FailedOrders));
                            // When no orders are left, the page returns to the root page without
                            // animation.
                            if (FailedOrders.Count == 0)
                                await PopToRoot(false);

                            IsWorking = false;
                        }
                        else
                        {
                            await DisplayAlert("KALYPSO", L10n.Localize("FailedOrders_NoOrdersToDelete"), L10n.Localize("OK"));
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        IsWorking = false;
                    }
                });
            }
        }

        public ICommand SendOrdersCommand
        {
            get
            {
                return new Command(async TableID =>
                {
                    try
                    {
                        if (FailedOrders != null && FailedOrders.Count > 0)
                        {
                            IsWorking = true;

                            if (!FailedOrders.Where(e => e.IsChecked).Any())
                            {
                                await DisplayAlert("KALYPSO", L10n.Localize("NoSelectedOrder"), L10n.Localize("OK"));
                                return;
                            }

                            bool succ = true;
                            // The loop runs over a snapshot, so changing IsChecked during the
                            // sends cannot alter what is iterated.
                            var tempfolist = FailedOrders.ToList();
                            List<FailedOrderModel> final = new();
                            // Sends run one after another in list order. For example, with A and B
                            // checked and C unchecked, if A succeeds and B fails, the final list
                            // is [B (now unchecked), C], the counter is 2 and the failure message
                            // is shown.
                            foreach (var inord in tempfolist)
                            {
                                if (inord.IsChecked)
                                {
                                    if (!await SendFailedOrders(inord))
                                    {
                                        inord.IsChecked = false;
                                        final.Add(inord);
                                        succ = false;
                                    }
                                }
                                else
                                {
                                    final.Add(inord);
                                }
                            }

                            // The counter and storage are updated before the alert, and the list
                            // is then reloaded from storage so it matches what was saved. The
                            // isChecked toggle is not reset.
                            App.Model.NumberFailedOrders = final.Count;
                            await dataStorageService.SaveFailedOrderAsync(final);

                            string message = L10n.Localize("FailedOrders_OrdersSent");
                            if (!succ) message = L10n.Localize("FailedOrders_OrdersFailed");

                            await DisplayAlert("KALYPSO", message, L10n.Localize("OK"));
                            await ShowFailedOrdersAsync();
                        }
                        else
                        {
                            await DisplayAlert("KALYPSO", L10n.Localize("FailedOrders_NoOrdersToSend"), L10n.Localize("OK"));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        IsWorking = false;
                    }
                });
            }
        }

        /// <summary>
        /// Sends one order's idTRAP, itms and extraInfos through the proxy and passes the reply to
        /// CloudPrintHelper.HandleKReply whatever the outcome. The result is IsReplyOK. A rejected
        /// reply shows the server's Err text and an exception shows a generic alert, so each failed
        /// order can produce its own alert before the summary alert.
        /// </summary>
        private async Task<bool> SendFailedOrders(FailedOrderModel order)
        {
            try
            {
                var resp = await App.Model.Proxy.DoParag2Async(order.idTRAP, order.itms, order.extraInfos);
                await CloudPrintHelper.HandleKReply(resp);
                if (resp.IsReplyOK)
                {
                    return true;
                }
                else
                {
                    await DisplayAlert("KALYPSO", resp.Err, L10n.Localize("OK"));
                    return false;
                }
            }
            catch (System.Exception)
            {
                await DisplayAlert("KALYPSO", L10n.Localize("SendOrderFailed"), L10n.Localize("OK"));
                return false;
            }
        }

    }
}

/*
 * Sets the status of an order whose number is typed on a keypad, or calls a waiter for that order.
 * Init picks the mode. The string "kitchen" marks the order kitchen-ready, and anything else adds
 * it to the customer queue monitor. Both commands return early on non-numeric input. They set
 * IsBusy for the duration of the remote call and clear the keypad only on success.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FreshMvvm.Maui;
using LanvaVel;
using LanvaVel.PageModels;
using LanvaVel.Services;
using FenteTia.Models;
using PrisaRix.Services.Payments.AppGateway;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaVel.PageModels
{
    internal partial class OrderStatusSetterPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Set only by Init; false by default, meaning queue-monitor mode.
        /// </summary>
        bool KitchenReadyMode;
        /// <summary>
        /// Fetched on the first waiter call and cached for later ones.
        /// </summary>
        SERVIT[] Waiters;

        private string keyboardValue = string.Empty;
        public string KeyboardValue { get => keyboardValue; set { if (string.Equals(keyboardValue, value)) return; keyboardValue = value; RaisePropertyChanged(); } }

        bool _isBusy;

        public bool IsBusy { get => _isBusy; set { if (_isBusy == value) return; _isBusy = value; RaisePropertyChanged(); } }

        public override void Init(object initData)
        {
            if (initData is string mode && mode == "kitchen")
                KitchenReadyMode = true;
        }

        /// <summary>
        /// The attribute generates a SetStatusCommand property that the view can bind to.
        /// </summary>
        [RelayCommand]
        private async Task SetStatusAsync()
        {
            if (!int.TryParse(KeyboardValue, out var orderNo)) return;
            IsBusy = true;
            try
            {
                if (KitchenReadyMode)
                {
                    var response = await App.Model.Proxy.SetOrderKitchenReadyAsync(orderNo);
                    // Only an empty response counts as success. Any other text leaves the typed
                    // number in place and shows no message.
                    if (response == string.Empty)
                    {
                        KeyboardValue = string.Empty;
                        var toast = Toast.Make($"Order {orderNo} set successfully");
                        await toast.Show();
                    }
                }
                else
                {
                    var response = await App.Model.Proxy.AddOrderToCustomerQueueMonitorAsync(orderNo);
                    if (response == string.Empty)
                    {
                        KeyboardValue = string.Empty;
                        var toast = Toast.Make($"Order {orderNo} set successfully");
                        await toast.Show();
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions reach the caller, but the finally block still clears IsBusy.
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task CallWaiterAsync()
        {
            if (!int.TryParse(KeyboardValue, out var orderNo)) 
                return;

            IsBusy = true;
            try
            {
                // The ??= operator means the user list is requested only while Waiters is null.
                Waiters ??= await App.Model.Proxy.GetUsersAsync(UserType.ServiceUser);
                var userSelection = await DisplayActionSheet(string.Empty, "OK", destruction: null, Waiters.Select(x => x.FullName).ToArray());
                if (userSelection != null)
                {
                    // Matching is by full name, so the first of several waiters sharing a name is
                    // chosen.
                    var waiter = Waiters.First(x => x.FullName == userSelection);
                    await App.Model.Proxy.CallWaiterAsync(new CallWaiterRequest { OrderId = orderNo, WaiterId = waiter.id });
                    KeyboardValue = string.Empty;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

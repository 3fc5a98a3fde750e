/*
 * Drives a customer-facing queue display that lists orders with their status, highlights the
 * latest completed order and rotates background images. On appearing it subscribes to queued-order
 * status notifications and reads the display settings from setup entry 260. It prefixes each
 * carousel image name with the server image path, then starts a five-second timer. Notifications
 * add or update orders on the UI thread. Each timer tick updates the clock and removes orders
 * completed more than four minutes earlier. ViewIsDisappearing removes the notification handler
 * and disposes the timer, undoing the appearing setup.
 */
using FreshMvvm.Maui;
using LanvaVel.Models;
using LanvaVel.Services;
using FenteTia.Models;
using FenteTia.Notifications;
using FenteTia.Notifications.Models;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using FenteTia.Proxy;

namespace LanvaVel.PageModels 
{
    internal class CustomerQueueMonitorPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Plays the alert when a notification carries a completion time.
        /// </summary>
        private SoundService soundService = new SoundService();

        /// <summary>
        /// Created in ViewIsAppearing and disposed in ViewIsDisappearing; null until the page first
        /// appears.
        /// </summary>
        private Timer refreshTimer;

        private IEnumerable<string> backgroundImages;
        public IEnumerable<string> BackgroundImages
        {
            get => backgroundImages;
            set
            {
                if (object.Equals(backgroundImages, value))
                    return;

                backgroundImages = value;
                RaisePropertyChanged("BackgroundImages");
            }
        }

        /// <summary>
        /// Starts empty. In the code shown it is only changed on the UI thread, through Dispatch or
        /// MainThread.
        /// </summary>
        private ObservableCollection<QueuedOrder> queuedOrders = new ObservableCollection<QueuedOrder>();
        public ObservableCollection<QueuedOrder> QueuedOrders
        {
            get => queuedOrders;
            set
            {
                if (object.Equals(queuedOrders, value))
                    return;

                queuedOrders = value;
                RaisePropertyChanged("QueuedOrders");
            }
        }

        /// <summary>
        /// The most recent completed order shown prominently. It is briefly null while a new
        /// completion is being announced.
        /// </summary>
        private QueuedOrder lastOrder;
        public QueuedOrder LastOrder
        {
            get => lastOrder;
            set
            {
                if (object.Equals(lastOrder, value))
                    return;

                lastOrder = value;
                RaisePropertyChanged("LastOrder");
            }
        }

        private DateTime clockTime;
        public DateTime ClockTime
        {
            get => clockTime;
            set
            {
                if (object.Equals(clockTime, value))
                    return;

                clockTime = value;
                RaisePropertyChanged("ClockTime");
            }
        }

        protected override async void ViewIsAppearing()
        {
            // A placeholder number is shown until the first completion arrives.
            LastOrder = new QueuedOrder(OrderNo: "#0");

            // Only the one notification type that the handler acts on is requested.
            await App.Model.ConnectToNotifications(new[] 
            {
                NotifyTypes.QUEUED_ORDER_STATUS_CHANGE_RESPONSE
            });

            
            App.Model.Notifications.FenleViaNotificationReceived += Notifications_FenleViaNotificationReceived;
            
            await App.Model.Proxy.GetSetupAsync(new int[1] { 260 });
            var data = await App.Model.Proxy.GetSetupAsync(new int[1] { 260 });
            // The first string of the returned setup array is parsed as JSON into the monitor
            // settings.
            var settings = JsonSerializer.Deserialize<CustomerQueueMonitorSettings>(data[0]);

            for (int i = 0; i < settings.CarouselImages.Length; i++)
            {
                // Each image name becomes a full address by inserting the API base URL plus
                // images/ in front. For example, logo.png becomes the base URL followed by
                // images/logo.png. The settings array is changed in place and then bound.
                settings.CarouselImages[i] = settings.CarouselImages[i].Insert(0, App.Model.Proxy.api.BaseUrl + "images/");
            }

            BackgroundImages = settings.CarouselImages;

            // Add a timer to refresh the clock and the queue
            refreshTimer = new Timer(RefreshData, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        protected override void ViewIsDisappearing()
        {
            App.Model.Notifications.FenleViaNotificationReceived -= Notifications_FenleViaNotificationReceived;
            refreshTimer?.Dispose();
        }

        private void Notifications_FenleViaNotificationReceived(object sender, FenleViaNotifications.FenleViaNotificationReceivedEventArgs data)
        {
            if (data.NotificationType == NotifyTypes.QUEUED_ORDER_STATUS_CHANGE_RESPONSE)
            {
                // The raw buffer is read as prefixed JSON on the notifying thread. Only the
                // updates that touch bound state go through Dispatch.
                var n = new NotificationData(data.NotificationBuffer);
                var notification = n.ReadAsJsonPrefixed<CustomerQueueNotification>();

                Dispatch(async () => 
                {
                    // Padding to five characters lets a number match the entries already listed,
                    // which are compared as strings. For example, 42 becomes 00042.
                    notification.OrderNo = notification.OrderNo.PadLeft(5, '0');

                    if (notification.Completed.HasValue)
                    {
                        // Clearing LastOrder, waiting 100 ms and then setting it makes the view
                        // receive two changes. A completion is therefore re-shown even when the
                        // new value would compare equal to the old one and the setter would
                        // otherwise skip it.
                        LastOrder = null;
                        soundService.PlayNotification();
                        await Task.Delay(100);
                        LastOrder = new QueuedOrder(OrderNo: notification.OrderNo);
                    }
                        

                    // Find the item and update the status
                    var item = QueuedOrders.FirstOrDefault(x => x.OrderNo == notification.OrderNo);
                    // An order not yet listed is added the first time any notification for it
                    // arrives.
                    if (item is null)
                    {
                        item = new QueuedOrder(OrderNo: notification.OrderNo);
                        QueuedOrders.Add(item);
                    }

                    // AnimateStatusChange is set only when the status really differs, so repeated
                    // notifications with the same status do not trigger it again.
                    if(item.Status != notification.Status)
                    {
                        item.Status = notification.Status;
                        item.AnimateStatusChange = true;
                    }

                    // Completed is copied on every notification, including null. RefreshData uses
                    // it to decide when the order leaves the list.
                    item.Completed = notification.Completed;
                });
            }
        }

        /// <summary>
        /// This runs on a timer thread every 5 seconds. Orders completed more than 4 minutes ago
        /// are looked up and removed on the main thread.
        /// </summary>
        private void RefreshData(object state)
        {
            ClockTime = DateTime.Now;

            // The filter runs on the main thread and the timer thread blocks until it finishes,
            // giving an array snapshot. The test is strictly greater than four minutes: an order
            // completed 4 min 3 s ago is removed, while one at exactly 4 min stays.
            var orderToDelete = MainThread.InvokeOnMainThreadAsync(() => QueuedOrders.Where(x => 
            {
                if(x.Completed.HasValue)
                {
                    DateTime thisDay = DateTime.Now;
                    return thisDay.Subtract(x.Completed.Value) > TimeSpan.FromMinutes(4);
                }

                return false;
            })
            .ToArray()).GetAwaiter().GetResult();

            // Skipping the removal's main-thread hop when there is nothing to remove avoids
            // needless UI-thread work on most ticks.
            if (orderToDelete.Length == 0)
                return;

            // The removal is queued on the main thread and not awaited, so the tick returns
            // straight away.
            MainThread.InvokeOnMainThreadAsync(() => 
            {
                foreach(var order in orderToDelete)
                {
                    // Orders are removed by reference from the snapshot taken above.
                    QueuedOrders.Remove(order);
                }
            });
        }
    }
}

/*
 * Shows the kiosk cart and submits it as one order. The SelectedPaymentMethod setter turns "card"
 * or "cash" into a Payment on KioskService, using the first configured payment type of that kind.
 * ViewIsAppearing decides whether the payment chooser is shown and rewrites the cart item image
 * URLs. SendOrderAsync needs a Payment, builds an ExecuteOrderRequest from the cart and posts it
 * to "kiosk/order". It hands the reply to CloudPrintHelper and, for card payments, waits in a
 * popup for the POS result. After a successful send it resets KioskService's Payment, Cart and
 * DeliveryType and returns to the root page.
 */
using System;
using System.Threading;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Core;
using FreshMvvm.Maui;
using FenteTia.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanvaVel.Helpers;
using LanvaVel.Models.Kiosk;
using LanvaVel.Services;
using FenteTia.Notifications;

namespace LanvaVel.PageModels.Kiosk
{
    public partial class KioskCartPageModel : FreshBasePageModel
    {
        private KioskService _kioskService;
        public KioskService KioskService
        {
            get => _kioskService;
            // The setter returns early when object.Equals holds, so assigning the same service
            // again raises no change.
            set { if (object.Equals(this._kioskService, value)) return; _kioskService = value; RaisePropertyChanged(nameof(KioskService)); }
        }
        /// <summary>
        /// KioskSettings and PaymentMethods are read from App.Model on every get and are not cached
        /// here.
        /// </summary>
        public KioskSettings KioskSettings => App.Model.KioskSettings;

        public IEnumerable<CreditCard> PaymentMethods => App.Model.PaymentTypes;

        private string _selectedPaymentMethod;

        public string SelectedPaymentMethod
        {
            get => _selectedPaymentMethod;
            set
            {
                // An unchanged value returns here before Payment is touched, so Payment is only
                // rebuilt when the selection actually changes.
                if (string.Equals(_selectedPaymentMethod, value, StringComparison.Ordinal)) return;
                this._selectedPaymentMethod = value;
                RaisePropertyChanged(nameof(SelectedPaymentMethod));

                // For "card", the first configured type whose tropEisprType is Card supplies the
                // CardId. With no card type, Payment becomes null, and SendOrderAsync then stops
                // with an alert.
                if (value == "card")
                {
                    var firstCard = PaymentMethods.FirstOrDefault(x => x.tropEisprType == CreditCard.CreditPaymentType.Card);
                    if (firstCard is not null)
                    {
                        KioskService.Payment = new Payment
                        {
                            CardId = firstCard.ccardid,
                        };
                    }
                    else
                    {
                        KioskService.Payment = null;
                    }
                }
                else if (value == "cash")
                {
                    // For "cash", the first configured type of kind Cash supplies the CardId.
                    var firstCash = PaymentMethods.FirstOrDefault(x => x.tropEisprType == CreditCard.CreditPaymentType.Cash);
                    KioskService.Payment = new Payment
                    {
                        CardId = firstCash.ccardid,
                    };
                }
                else
                {
                    // Any other value, null included, clears Payment.
                    KioskService.Payment = null;
                }
            }
        }

        private readonly IPopupService popupService;
        bool showPayments;

        public bool ShowPayments
        {

            get => showPayments;
            set { if (showPayments == value) return; showPayments = value; RaisePropertyChanged(nameof(ShowPayments)); }
        }

        public KioskCartPageModel(KioskService kioskService, IPopupService popupService)
        {
            KioskService = kioskService;
            this.popupService = popupService;

        }

        /// <summary>
        /// ShowPayments is only ever set to true here, and only when both a Cash and a Card payment
        /// type exist. It is never reset to false, so a true value from an earlier appearance
        /// stays.
        /// </summary>
        protected override void ViewIsAppearing()
        {
            bool hasCash = App.Model.PaymentTypes.Any(x => x.tropEisprType == CreditCard.CreditPaymentType.Cash);
            if (hasCash)
            {
                var hasCards = App.Model.PaymentTypes.Any(x => x.tropEisprType == CreditCard.CreditPaymentType.Card);
                if (hasCards)
                {
                    ShowPayments = true;
                }
            }

            // Each cart item's ImageUrl is replaced by ImageHelper's result for the "products"
            // folder with size 's', every time the page appears.
            foreach (var item in KioskService.Cart.Items)
            {
                item.ImageUrl = ImageHelper.MakeUrlAndSize("products", item.ImageUrl, 's');
            }
            // Raised explicitly so the binding refreshes even when ShowPayments did not change.
            RaisePropertyChanged(nameof(this.ShowPayments));
        }

        [RelayCommand]
        private async Task SendOrderAsync()
        {
            try
            {
                Guid queueIdToWait;

                // Without a chooser, the first configured payment type is selected by its lowercased
                // enum name; this sets Payment only if that name equals "card" or "cash".
                if (KioskService.Payment is null && !ShowPayments)
                {
                    // If PaymentTypes is null or empty, Payment stays null and the alert below
                    // ends the send.
                    if (App.Model.PaymentTypes is { } && App.Model.PaymentTypes.Any())
                    {
                        SelectedPaymentMethod = App.Model.PaymentTypes.First().tropEisprType.ToString().ToLowerInvariant();
                    }
                }

                if (KioskService.Payment is null)
                {
                    await DisplayAlert("Προσοχή", "Παρακαλώ επιλέξτε τρόπο πληρωμής", "ΟΚ");
                    return;
                }

                if (KioskService.Payment is not null)
                {
                    // Amount is taken from Cart.Total just before sending, so it matches the cart
                    // being submitted.
                    KioskService.Payment.Amount = KioskService.Cart.Total;
                }

                var orderItems = KioskService.Cart.Items
                    .Select(x => ConvertToOrderItem(x))
                    .ToList();

                // The unit price becomes the base price plus only the positive extra prices. For
                // example, 3.00 with extras of 0.50, 0 and -0.20 gives 3.50. A null UnitGrossPrice
                // stays null, because decimal? addition is lifted.
                foreach (var item in orderItems)
                {
                    decimal? totalPrice = item.UnitGrossPrice;
                    decimal totalExtrasPrice = item.Extras.Where(x => x.FPrice > 0).Sum(x => x.FPrice);
                    item.UnitGrossPrice = totalPrice + totalExtrasPrice;
                }

                // Every send gets a new UniqueId. WaitReceiptToComplete is true for every method
                // except "card", and the order is always printed.
                var orderRequest = new ExecuteOrderRequest
                {
                    OrderItems = orderItems,
                    TableId = null,
                    ProgramType = ProgramType.Kiosk,
                    UniqueId = Guid.NewGuid(),
                    DeliveryType = KioskService.DeliveryType,
                    SelfPrint = App.Model.UseLocalPrinter,
                    WaitReceiptToComplete = SelectedPaymentMethod != "card",
                    PrintOrder =  true,
                };

                // Only card orders carry invoice info: the PrintAndSend plan with the current
                // Payment as the single payment.
                if (SelectedPaymentMethod == "card")
                {
                    orderRequest.IssueInvoiceInfo = new ExecuteOrderRequestInvoice
                    {
                        InvoiceIssuePlan = ExecuteOrderRequestInvoicePlan.PrintAndSend,
                        Payments = new[] { KioskService.Payment}
                    };
                }


                var response = await App.Model.Proxy.api.PostData<ExecuteOrderRequest, ExecuteOrderResponse>(orderRequest, false, "kiosk/order");

                // success becomes true on an OK reply. On the card path it is then overwritten by
                // the POS outcome.
                bool success = false;

                if (response.IsReplyOK)
                {
                    success = true;

                    // Print handling starts here but is only awaited after the POS wait, so the
                    // two run at the same time.
                    var printTask = CloudPrintHelper.HandleKReply(response);

                    if (SelectedPaymentMethod == "card")
                    {
                        // With no invoice queue ids there is no POS wait, and success stays true.
                        if (response.InvoiceQueueIds is { Length: > 0 })
                        {
                            queueIdToWait = response.InvoiceQueueIds[0];

                            // The popup's presenting callback waits on the first queue id. Only
                            // ReceiptStatusPaid counts as success.
                            await this.popupService.ShowPopupAsync<PosPaymentWaitPopupPageModel>(onPresenting: async (vm) =>
                            {
                                vm.Title = "Αναμονή πληρωμής απο POS...";
                                var reply = await vm.WaitCardPaymentToComplete(queueIdToWait);

                                success = reply == ReceiptIssueStatus.ReceiptStatusPaid;

                            }, CancellationToken.None);
                        }
                    }

                    await printTask;

                    
                    // With a local printer, pending prints are fetched from the proxy and passed
                    // through the same reply handler.
                    if (App.Model.UseLocalPrinter)
                    {
                        var pendingPrints = await App.Model.Proxy.GetPendingPrintsAsync();
                        await CloudPrintHelper.HandleKReply(pendingPrints);
                    }

                    // On failure, Payment and the cart are left in place.
                    if (success)
                    {
                        KioskService.Payment = null;
                        KioskService.Cart.Clear();
                        KioskService.DeliveryType = ExecuteOrderDeliveryType.Immediate;

                        await this.PopToRoot(animate: true);
                    }
                }
                else
                {
                    // A reply that is not OK is still passed to HandleKReply.
                    await CloudPrintHelper.HandleKReply(response);
                }
            }
            catch (Exception)
            {

            }

        }

        [RelayCommand]
        private async Task GoBack()
        {
            // Pops only this page, leaving the cart unchanged.
            await this.PopPageModel();
        }

        /// <summary>
        /// Each cart item gets a fresh UniqueID. UnitGrossPrice here is the base unit price only,
        /// because SendOrderAsync adds the extras afterwards.
        /// </summary>
        private ExecuteOrderRequestItem ConvertToOrderItem(KioskCartItem kioskItem)
        {
            return new ExecuteOrderRequestItem
            {
                ProductId = kioskItem.ProductId,
                UnitGrossPrice = kioskItem.UnitPrice,
                Extras = kioskItem.Extras.Cast<ExtraModel>().ToArray(),
                UniqueID = Guid.NewGuid(),
                Descr = kioskItem.ProductName,
                Qnt = kioskItem.Quantity,
            };
        }
    }
}

/*
 * Drives the payment step of a sale. It receives invoice lines, lets the user split the total
 * across payment types with an on-screen keypad, and issues the receipt through App.Model.Proxy.
 * Init copies the lines and sets Total. The first ViewIsAppearing loads invoice types, payment
 * types and the retail customer, caching them on App.Model, and then puts the total on a default
 * payment. Balance is recomputed on every read and also refreshes Changes and ShowChanges, so
 * edits call CalcBalance to raise its notification. Print builds the invoice, may charge a card
 * through a payment app or a remote POS, waits in a popup for queued receipts, shows the change
 * and pops the page.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;

using FreshMvvm.Maui;

using LanvaVel.Helpers;
using LanvaVel.PageModels;
using LanvaVel.Services;
using LanvaVel.ViewModels;

using FenteTia.Models;
using FenteTia.Proxy;

using Microsoft.Extensions.DependencyInjection;

using PrisaRix.Services.Payments.AppGateway;


using static LanvaVel.PageModels.PosPaymentWaitPopupPageModel;

namespace LanvaVel.PageModels
{
    public partial class PayAndReceiptPageModel : FreshBasePageModel, INotifyPropertyChanged
    {
        /// <summary>
        /// True until the first appearance has loaded lookup data. Later appearances, such as
        /// returning from the customer or change page, neither reload nor append payment types
        /// again.
        /// </summary>
        private bool initLoad;
        /// <summary>
        /// Comes from InitData and is copied into the invoice's idlogar.
        /// </summary>
        private int idLogar;
        /// <summary>
        /// Read from settings in the constructor and compared, one keypad digit at a time, against
        /// adminPassBuff in NumberCommand.
        /// </summary>
        private string adminCode;
        private ObservableCollection<KKModel> _invoiceTypes;
        private ObservableCollection<PaymentVM> _paymentTypes;
        private ObservableCollection<InvoiceItemVM> _invoiceItems;
        private Customer _selectedCustomer;
        private KKModel _selectedInvoiceType;
        private bool _isBusy;

        private IServiceProvider serviceProvider;
        private readonly IPopupService popupService;

        /// <summary>
        /// Rebuilt from the App.Model cache by FetchInNeededInvoiceTypesAsync, either active and
        /// uncancelled types only or all of them.
        /// </summary>
        public ObservableCollection<KKModel> InvoiceTypes
        {
            get => _invoiceTypes;
            set
            {
                if (Equals(_invoiceTypes, value))
                    return;
                _invoiceTypes = value;
                RaisePropertyChanged(); ;
            }
        }
        /// <summary>
        /// Replacing the collection also notifies Balance, because Balance is derived from the
        /// payment amounts.
        /// </summary>
        public ObservableCollection<PaymentVM> PaymentTypes
        {
            get => _paymentTypes;
            set
            {
                if (Equals(_paymentTypes, value))
                    return;
                _paymentTypes = value;
                RaisePropertyChanged(nameof(Balance));
                RaisePropertyChanged();
            }
        }
        public ObservableCollection<InvoiceItemVM> InvoiceItems
        {
            get => _invoiceItems;
            set
            {
                if (Equals(_invoiceItems, value))
                    return;
                _invoiceItems = value;
                RaisePropertyChanged(); ;
            }
        }
        public Customer SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                if (Equals(_selectedCustomer, value))
                    return;
                _selectedCustomer = value;
                RaisePropertyChanged();
            }
        }
        public KKModel SelectedInvoiceType
        {
            get => _selectedInvoiceType;
            set
            {
                if (Equals(_selectedInvoiceType, value))
                    return;
                _selectedInvoiceType = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// True during the first data load and while Print runs; Print clears it in its finally
        /// block.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Tapping a payment entry pre-fills its amount from the current balance or total; see the
        /// setter.
        /// </summary>
        PaymentVM _selectedPayment;
        public PaymentVM SelectedPayment
        {
            get => _selectedPayment;
            set
            {
                if (Equals(_selectedPayment, value))
                    return;
                _selectedPayment = value;
                // The view re-reads BackspaceCommand, which creates a new Command on each read.
                RaisePropertyChanged(nameof(BackspaceCommand));
                RaisePropertyChanged();

                // If money is still owed, the remaining balance goes into the tapped entry. For
                // example, Total 50 with 30 in cash writes "20.00". If nothing is owed and the
                // entry is neither Voucher nor Agores, it takes the whole Total instead.
                if (value != null)
                {
                    if (Balance > 0)
                        value.AmountString = $"{Balance:N2}";
                    else if (value.tropEisprType != CreditCard.CreditPaymentType.Voucher && value.tropEisprType != CreditCard.CreditPaymentType.Agores)
                    {
                        // Other entries holding an amount are cleared first so the total is not
                        // counted twice; only Voucher entries are kept, so Agores entries are
                        // cleared too.
                        var extras = PaymentTypes
                                .Where(x => x.CardId != value.CardId &&
                        x.tropEisprType != CreditCard.CreditPaymentType.Voucher &&
                        x.Amount > 0)
                                .ToList();

                        foreach (var extra in extras)
                            extra.AmountString = "";

                        value.AmountString = $"{Total:N2}";
                    }
                    CalcBalance();
                }
            }
        }

        decimal _total;
        /// <summary>
        /// Set in Init as the sum of the items' discounted VAT-inclusive totals. A change notifies
        /// Balance.
        /// </summary>
        public decimal Total
        {
            get => _total;
            set
            {
                if (Equals(_total, value))
                    return;
                _total = value;
                RaisePropertyChanged(nameof(Balance));
                RaisePropertyChanged();
            }
        }

        bool _showChanges;
        public bool ShowChanges
        {
            get => _showChanges;
            set
            {
                if (_showChanges == value) return;
                _showChanges = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Amount still owed: Total minus the positive amounts of all entries except Voucher and
        /// Agores. A negative value means overpayment. Reading it also updates Changes and
        /// ShowChanges.
        /// </summary>
        public decimal Balance
        {
            get
            {
                var balance = Total -
                              PaymentTypes
                                .Where(x => x.Amount > 0 && x.tropEisprType != CreditCard.CreditPaymentType.Voucher && x.tropEisprType != CreditCard.CreditPaymentType.Agores)
                                .Select(x => x.Amount)
                                .Sum();
                // Change due is the size of the balance less any Voucher or Agores amounts. For
                // example, Total 10, cash 15 and voucher 2 gives balance -5 and Changes 5 - 2 = 3.
                // Changes is taken before the rounding below.
                Changes = Math.Abs(balance) - PaymentTypes
                                .Where(p => p.tropEisprType == CreditCard.CreditPaymentType.Voucher || p.tropEisprType == CreditCard.CreditPaymentType.Agores)
                                .Select(p => p.Amount)
                                .Sum();

                // If |balance| <= 0.01 => set balance = 0
                if (Math.Abs(balance) <= 0.01M)
                    balance = 0;

                // Uses the rounded balance, so an overpayment of one cent or less does not show
                // change.
                ShowChanges = balance < 0;
                return balance;
            }
        }

        /// <summary>
        /// Written only by the Balance getter, so it is current only after Balance has been read.
        /// CreateInvoice reads it after Print has checked Balance.
        /// </summary>
        decimal _changes;
        public decimal Changes
        {
            get => _changes;
            set
            {
                if (Equals(_changes, value))
                    return;
                _changes = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// The keypad digits typed so far that still match the start of adminCode.
        /// </summary>
        string adminPassBuff = "";

        /// <summary>
        /// Starts with empty collections so the bindings and the Balance getter have something to
        /// enumerate before any data loads.
        /// </summary>
        public PayAndReceiptPageModel(IServiceProvider serviceProvider, IPopupService popupService)
        {
            InvoiceTypes = new ObservableCollection<KKModel>();
            PaymentTypes = new ObservableCollection<PaymentVM>();
            InvoiceItems = new ObservableCollection<InvoiceItemVM>();
            adminCode = App.Model.AppSettings.AdminPassSetting;
            initLoad = true;
            this.serviceProvider = serviceProvider;
            this.popupService = popupService;

        }
        /// <summary>
        /// Navigation payload for Init. InvoiceItems and IdLogar must be set; Customer and
        /// ProgramType are optional.
        /// </summary>
        public class InitData
        {
            public required IEnumerable<InvoiceItemVM> InvoiceItems;
            public required int IdLogar;
            public Customer Customer;
            public FenteTia.Models.ProgramType ProgramType;
        }

        private FenteTia.Models.ProgramType programType;

        /// <summary>
        /// Runs before the page appears. A payload of any other type is ignored. A null Customer
        /// leaves the retail-customer default to ViewIsAppearing, and with no items Total stays 0.
        /// </summary>
        public override void Init(object initData)
        {
            if (initData is InitData)
            {
                var res = initData as InitData;
                if (res == null)
                    return;

                idLogar = res.IdLogar;
                programType = res.ProgramType;
                if (res.Customer != null)
                    SelectedCustomer = res.Customer;
                if (res.InvoiceItems?.Count() > 0)
                {
                    foreach (var item in res.InvoiceItems)
                        InvoiceItems.Add(item);
                    // For example, two items at 12.40 and 7.60 give a Total of 20.00.
                    Total = InvoiceItems.Select(itm => itm.TotalPriceVatedAfterDiscount).Sum();
                }

            }
        }

        /// <summary>
        /// async void override, so nothing awaits it; IsBusy covers the loading time.
        /// </summary>
        protected async override void ViewIsAppearing()
        {
            // Releases a pending ShowChangeAsync when this page shows again after the change page
            // closes. TrySetResult makes repeated appearances harmless, and the field is null
            // before any change page is shown.
            changeClosed?.TrySetResult();
            if (initLoad)
            {
                IsBusy = true;

                // The three loads run concurrently. SelectDefPayment must wait for all of them
                // because it needs SelectedInvoiceType, PaymentTypes and Total.
                var invoiceTypesTask = FetchInNeededInvoiceTypesAsync(true);
                var paymentTypesTask = FetchInNeededPaymentTypesAsync();
                var retailCustomerTask = FetchInNeededRetailCustomerAsync();
                await Task.WhenAll(invoiceTypesTask, paymentTypesTask, retailCustomerTask);
                SelectDefPayment();

                initLoad = false;
                IsBusy = false;
            }


        }

        /// <summary>
        /// Receives data handed back by a page popped from above. Only a Customer, as chosen on the
        /// customers page, is applied; anything else is ignored.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            var result = returnedData as Customer;
            if (result != null)
                SelectedCustomer = result;
        }

        /// <summary>
        /// Loads invoice types into the shared App.Model cache only when the cache is null or
        /// empty, then refills this page's list from it. onlyActive is true on first load and false
        /// after the admin code is entered. It always resets SelectedInvoiceType to the cached
        /// default receipt.
        /// </summary>
        async Task FetchInNeededInvoiceTypesAsync(bool onlyActive)
        {
            if (App.Model.InvoiceTypes == null || App.Model.InvoiceTypes.Count == 0)  
            {
                App.Model.InvoiceTypes ??= new List<KKModel>();
                var rs = await App.Model.Proxy.GetKKAsync(false);
                if (rs != null && rs.Length > 0)
                    App.Model.InvoiceTypes.AddRange(rs);
            }


            // Clearing first means a second call, such as the admin unlock, replaces the list
            // instead of adding duplicates.
            InvoiceTypes.Clear();
            if (onlyActive)
            {
                foreach (var kk in App.Model.InvoiceTypes.Where(c => c.IsActive && !c.IsCancel))
                    InvoiceTypes.Add(kk);
            }
            else
            {
                foreach (var kk in App.Model.InvoiceTypes)
                    InvoiceTypes.Add(kk);
            }


            // The default receipt is setup 13's first value matched against KK among the types
            // just listed. If no match is found it stays null and is looked up again on the next
            // call.
            if (App.Model.DefaultReceipt == null)
            {
                var receiptTypeSetupVal = await App.Model.Proxy.GetSetupAsync(13);
                if (receiptTypeSetupVal != null && receiptTypeSetupVal.Length > 0)
                {
                    App.Model.DefaultReceipt = InvoiceTypes.Where(k => k.KK == receiptTypeSetupVal[0]).FirstOrDefault();
                }
            }
            // May be null; SelectDefPayment and Print then do nothing.
            SelectedInvoiceType = App.Model.DefaultReceipt; 

        }

        /// <summary>
        /// Called only on the first appearance, and it appends without clearing, so calling it
        /// again would duplicate entries.
        /// </summary>
        async Task FetchInNeededPaymentTypesAsync()
        {
            if (App.Model.PaymentTypes == null || !App.Model.PaymentTypes.Any())
            {
                App.Model.PaymentTypes ??= Array.Empty<CreditCard>();
                var rs = await App.Model.Proxy.GetCreditCardsAsync();
                // A reply with a single entry is not accepted into the cache, so the empty array
                // set above remains.
                if (rs != null && rs.Length > 1)
                    App.Model.PaymentTypes = rs;
            }

            if (App.Model.PaymentTypes != null)
            {
                // Each cached CreditCard goes through App.Model.DeepClone to become a PaymentVM,
                // whose amounts are edited on this page.
                foreach (var pt in App.Model.PaymentTypes)
                    PaymentTypes.Add(App.Model.DeepClone<PaymentVM>(pt));
            }
        }

        /// <summary>
        /// Caches the retail customer named by setup 38, but only when that setup returns exactly
        /// one entry that parses as an integer id.
        /// </summary>
        async Task FetchInNeededRetailCustomerAsync()
        {

            if (App.Model.RetailCustomer == null)
            {
                var rs = await App.Model.Proxy.GetSetupAsync(38);
                if (rs != null && rs.Length == 1 && rs[0] != null && int.TryParse(rs[0], out int retailCustIdSelectedInRes))
                    App.Model.RetailCustomer = await App.Model.Proxy.GetCustomerByIdAsync(retailCustIdSelectedInRes);
            }

            // A customer passed through Init is kept; only an empty selection falls back to the
            // retail customer.
            if (SelectedCustomer == null)
                SelectedCustomer = App.Model.RetailCustomer;
        }

        void CalcBalance()
        {
                RaisePropertyChanged(nameof(Balance));
        }

        /// <summary>
        /// Puts the whole Total on a default payment. With DefPayment set, every amount is cleared
        /// and Total goes to the entry with that CardId. Otherwise Total goes to the first Cash
        /// entry, and the other amounts are left as they are.
        /// </summary>
        void SelectDefPayment()
        {
            if (SelectedInvoiceType == null)
                return;

            if (SelectedInvoiceType.DefPayment != null)
            {
                foreach (var payment in PaymentTypes)
                    payment.AmountString = "";

                var pdef = PaymentTypes.Where(p => p.CardId == SelectedInvoiceType.DefPayment).FirstOrDefault();
                if (pdef != null)
                    pdef.AmountString = $"{Total:N2}";
                CalcBalance();
            }
            
            else
            {
                var pcash = PaymentTypes.Where(p => p.tropEisprType == CreditCard.CreditPaymentType.Cash).FirstOrDefault();
                if (pcash != null)
                    pcash.AmountString = $"{Total:N2}";
                CalcBalance();
            }
        }

        /// <summary>
        /// Keypad digit handler. Each read of the property creates a new Command. The digit is
        /// always appended to the selected payment's amount, and it also feeds the admin-code
        /// check.
        /// </summary>
        public ICommand NumberCommand =>
            new Command(async params2 =>
            {
                var s = params2 as string;
                // A digit that breaks the prefix resets the buffer, and that digit is not retried
                // as a new start. With code "12", the keys 1, 1, 2 do not unlock: "11" resets,
                // then "2" resets.
                if (adminCode.StartsWith(adminPassBuff + s))
                {
                    adminPassBuff += s;
                    if (adminPassBuff == adminCode)
                    {
                        // On a full match, inactive and cancelled types become selectable and the
                        // picker opens at once.
                        await FetchInNeededInvoiceTypesAsync(false);
                        adminPassBuff = string.Empty;
                        InvoiceSelectCommand.Execute(null);
                    }
                }
                else
                    adminPassBuff = string.Empty;

                if (SelectedPayment != null)
                {
                    SelectedPayment.AmountString += s;
                    SelectedPayment.RaisePropertyChanged(nameof(SelectedPayment.AmountString));
                }
                CalcBalance();
            });

        /// <summary>
        /// Removes the last character of the selected amount string; with no selection or an empty
        /// string, only the balance is refreshed.
        /// </summary>
        public ICommand BackspaceCommand =>
            new Command(() =>
            {
                if (SelectedPayment == null)
                    return;
                if (SelectedPayment.AmountString?.Length > 0)
                {
                    SelectedPayment.AmountString =
                        SelectedPayment.AmountString.Remove(SelectedPayment.AmountString.Length - 1);
                }
                CalcBalance();
            });


        /// <summary>
        /// Opens the customer list; the chosen customer comes back through ReverseInit.
        /// </summary>
        public ICommand CustomerSelectCommand =>
            new Command(async () =>
            {
                await PushPageModel<CustomersPageModel>().ConfigureAwait(false);
            });
        

        public ICommand CancelCommand =>
            new Command(async () => await PopPageModel());

        /// <summary>
        /// Shows an action sheet of type descriptions and matches the reply by description, so
        /// duplicate descriptions resolve to the first one. A choice re-applies SelectDefPayment,
        /// overwriting the amounts already typed.
        /// </summary>
        public ICommand InvoiceSelectCommand =>
            new Command(async () =>
            {
                string[] buttons = InvoiceTypes.Select(x => x.Descr).ToArray();
                string selection = await DisplayActionSheet(L10n.Localize("MainPage_Select"), "OK", L10n.Localize("Cancel"),buttons);

                var result = InvoiceTypes.FirstOrDefault(x => x.Descr == selection);
                if (result != null)
                {
                    SelectedInvoiceType = result;
                    SelectDefPayment();
                }
            });


        /// <summary>
        /// [RelayCommand] generates PrintCommand for the view. The method issues the receipt
        /// through one of three paths: a remote POS named by a payment-app code ending in "1155", a
        /// local payment app that charges the card before issuing, or plain issuing. Any exception
        /// is shown as an alert.
        /// </summary>
        [RelayCommand]
        public async Task Print()
        {

            try
            {
                Parastatiko parastatiko = null;
                IssueReceiptResponse result = null;

                // An underpaid balance, a missing invoice type or an empty item list returns
                // silently. Because these returns are inside try, the finally block still clears
                // IsBusy.
                if (Balance > 0)
                    return;
                if (SelectedInvoiceType == null)
                    return;
                if (InvoiceItems.Count == 0)
                    return;

                IsBusy = true;

                // CreateInvoice runs before validpayments is taken, and it may lower the cash
                // amount by the change, so both see the adjusted amounts.
                parastatiko = CreateInvoice();
                var validpayments = PaymentTypes.Where(p => p.Amount >= 0.01M).ToArray();

                var req = new IssueReceiptRequest
                {
                    Parastatiko = parastatiko,
                    SelfPrint = App.Model.UseLocalPrinter,
                    WaitReceiptToComplete = false
                };

                // Checking if needed POS SALE
                decimal cardAmount = validpayments
                    .Where(x => x.tropEisprType == CreditCard.CreditPaymentType.Card && !x.PaymentPosId.HasValue)
                    .Sum(x => x.Amount);

                // Only Card entries without a PaymentPosId count, and this sum decides whether a
                // POS step is needed.
                if (cardAmount > 0)
                {

                    // if use POS
                    var appNsp = App.Model.AppSettings.PaymentApp;
                    // The resolver maps the configured payment-app code to a gateway. A null
                    // gateway leads to the plain remote path further down.
                    var appPamrmentGatewayResolver = serviceProvider.GetRequiredService<IAppPaymentGatewayResolver>();

                    var appPayment = appPamrmentGatewayResolver.Resolve(appNsp);
                    //vivs with nsp and without 1155 internal app
                    if (appPayment != null)
                    {
                        // With a code ending in "1155", the server drives the terminal: the
                        // request carries the terminal id and the remote code, and the popup gets
                        // the gateway to follow the queued payment.
                        if (appNsp.EndsWith("1155"))
                        {
                            req.SelfPosPayment = new RemotePosPaymentInfoDto
                            {
                                TerminalId = App.Model.AppSettings.PaymentAppTerminalId,
                                NspName = appPamrmentGatewayResolver.GetRemoteNspCode(appNsp)
                            };

                            // The receipt is issued first and the card is charged afterwards,
                            // while the popup waits on the first queued id.
                            result = await App.Model.Proxy.IssueReceiptAsync(req);

                            if (result.IsReplyOK && result.QueuedIds?.Length > 0)
                            {
                                var queueId = result.QueuedIds.First();
                                var ret = await popupService.ShowPopupAsync<PosPaymentWaitPopupPageModel>(
                                    onPresenting: async (PosPaymentWaitPopupPageModel vm) =>
                                    {
                                        vm.Title = "Αναμονή πληρωμής απο POS...";
                                        vm.SetPaymentAppGateway(appPayment);
                                        await vm.WaitCardPaymentToComplete(queueId);
                                    });
                                // A Completed status closes the page at once. Any other popup
                                // result falls through to the reply handling at the end.
                                if (ret is ReceiptIssueStatus status)
                                {
                                    if (status == ReceiptIssueStatus.Completed)
                                    {
                                        await PopPageModel(nameof(PayAndReceiptPageModel)).ConfigureAwait(false);
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // vivs internal app
                            if (!await HandleVivaPaymentWithout1155(validpayments, cardAmount, appPayment))
                            {
                                return;
                            }

                            // Reached only after the payment app reported success, so the receipt
                            // is issued for an amount that has already been charged.
                            result = await App.Model.Proxy.IssueReceiptAsync(req);
                        }
                    }
                    else
                    {
                        // With no gateway resolved, the receipt is queued without SelfPosPayment,
                        // and the popup waits without a gateway.
                        result = await App.Model.Proxy.IssueReceiptAsync(req);

                        if (result.IsReplyOK && result.QueuedIds?.Length > 0)
                        {
                            var queueId = result.QueuedIds.First();
                            var ret = await popupService.ShowPopupAsync<PosPaymentWaitPopupPageModel>(
                                onPresenting: async (PosPaymentWaitPopupPageModel vm) =>
                                {
                                    vm.Title = "Αναμονή πληρωμής απο POS...";
                                    await vm.WaitCardPaymentToComplete(queueId);
                                });
                            if (ret is ReceiptIssueStatus status)
                            {
                                if (status == ReceiptIssueStatus.Completed)
                                {
                                    await PopPageModel(nameof(PayAndReceiptPageModel)).ConfigureAwait(false);
                                    return;
                                }
                            }
                        }
                    }

                }
                else
                {
                    // No card amount: the receipt is issued, and if it was queued, the popup waits
                    // for it under a document-issuing title.
                    result = await App.Model.Proxy.IssueReceiptAsync(req);
                    if ((result?.IsReplyOK ?? false) && result.QueuedIds?.Length > 0)
                    {
                        var ret = await popupService.ShowPopupAsync<PosPaymentWaitPopupPageModel>(
                                    onPresenting: async (PosPaymentWaitPopupPageModel vm) =>
                                    {
                                        vm.Title = "Έκδοση παραστατικού...";
                                        var queueId = result.QueuedIds.First();
                                        await vm.WaitCardPaymentToComplete(queueId);
                                    });
                        // Only in this path does a Completed status show the change before
                        // closing. Any other status falls through to the reply handling below.
                        if (ret is ReceiptIssueStatus status)
                        {
                            if (status == ReceiptIssueStatus.Completed)
                            {
                                await ShowChangeAsync();
                                await PopPageModel(nameof(PayAndReceiptPageModel)).ConfigureAwait(false);
                                return;
                            }
                        }
                    }
                }


                // Also reached when a queued popup ended with a status other than Completed, since
                // the reply was OK.
                if (result?.IsReplyOK ?? false)
                {
                    // Receipt created on FenleViaClien and send id to queue normaly
                    // print here local if needed
                    await CloudPrintHelper.HandleKReply(result);

                    await Task.Delay(2000);
                    await ShowChangeAsync();
                    await PopPageModel(nameof(PayAndReceiptPageModel)).ConfigureAwait(false);
                }
                else
                    await DisplayAlert("", result?.Err ?? "ERROR", "OK");
            }
            catch (Exception ex)
            {
                // The exception message is shown, and the page stays open with its amounts.
                await DisplayAlert(string.Empty, ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Created by ShowChangeAsync and completed by ViewIsAppearing once the change page has
        /// been popped.
        /// </summary>
        TaskCompletionSource changeClosed;

        /// <summary>
        /// With the setting on, shows the change owed on the amount paid in cash and waits until it is
        /// closed (this page appears again).
        /// </summary>
        async Task ShowChangeAsync()
        {
            // Sums the Cash entries of at least 0.01. Print calls this after CreateInvoice, which
            // may already have lowered the cash amount by the change and vouchers.
            var cash = PaymentTypes.Where(p => p.tropEisprType == CreditCard.CreditPaymentType.Cash && p.Amount >= 0.01M).Sum(p => p.Amount);
            if (!App.Model.AppSettings.ShowChangeSetting || cash == 0)
                return;
            // RunContinuationsAsynchronously keeps the rest of Print from running inside the
            // ViewIsAppearing call that completes this source.
            changeClosed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The cash sum is passed as page data; this method does not return until the page
            // appears again.
            await PushPageModel<DisplayChangePageModel>(cash, true);
            await changeClosed.Task;
        }

        /// <summary>
        /// Builds the document from the selected customer, invoice type, program and idLogar. It
        /// has a side effect: it may lower the first Cash entry's Amount by the change.
        /// </summary>
        Parastatiko CreateInvoice()
        {
            var invoice = new Parastatiko
            {
                customer = SelectedCustomer,
                idKK = SelectedInvoiceType.Id,
                bTropPlir = 0,
                program = programType,
                idlogar = idLogar
            };

            if (Changes > 0)
            {
                var payCash = PaymentTypes
                    .FirstOrDefault(c => c.tropEisprType == CreditCard.CreditPaymentType.Cash);

                if (payCash != null)
                {
                    var voucherAmount = PaymentTypes
                        .Where(c => c.tropEisprType == CreditCard.CreditPaymentType.Voucher)
                        .Select(c => c.Amount)
                        .Sum();
                    var changes = Changes;
                    // Example: Total 10, cash 15, voucher 2 gives Changes 3, so the cash Amount
                    // becomes 15 - (3 + 2) = 10 and ChangesAmount is 3. Without a Cash entry, no
                    // change is recorded.
                    payCash.Amount -= changes + voucherAmount;
                    invoice.ChangesAmount = changes;
                }
            }

            // Each item becomes one line through ConvertToParastLine, in the same order as
            // InvoiceItems.
            invoice.ParastLines = new List<ParastLine>(InvoiceItems.Count);
            invoice.ParastLines.AddRange(InvoiceItems.Select(x => x.ConvertToParastLine()));

            var validpayments = PaymentTypes.Where(p => p.Amount >= 0.01M).ToArray();
            // Only entries of at least 0.01 are sent, converted through App.Model.DeepClone into
            // Payment objects.
            invoice.payments = App.Model.DeepClone<List<Payment>>(validpayments);

            // Payment mode flips to 1 when the ccardid of any Credit entry matches the CardId of a
            // payment being sent.
            if (PaymentTypes.Where(x => x.tropEisprType == CreditCard.CreditPaymentType.Credit)
                .Select(k => k.ccardid)
                .Any(d => invoice.payments.Select(pp => pp.CardId).Contains(d)))
            {
                invoice.bTropPlir = 1;
            }

            return invoice;
        }

        /// <summary>
        /// Charges cardAmount on the device's payment app before anything is issued. It returns the
        /// app's Success flag. Any exception shows "Payment failed" and returns false, and Print
        /// then stops without issuing a receipt.
        /// </summary>
        async Task<bool> HandleVivaPaymentWithout1155(PaymentVM[] payments, decimal cardAmount, IPaymentAppGateway appPayment)
        {
            decimal voucherAmount = payments
                .Where(x => x.tropEisprType == CreditCard.CreditPaymentType.Voucher)
                .Sum(x => x.Amount);

            try
            {
                // Each call gets a fresh GUID as Uuid, so a retry is a new payment request.
                // PrintType asks the app for a receipt print.
                var req = new PaymentRequest
                {
                    Amount = cardAmount,
                    AppId = "gr.prisarix.kalypso8",
                    Uuid = Guid.NewGuid().ToString(),
                    PrintType = PrintType.Receipt
                };

                var posRes = await appPayment.RequestPayment(req);
                return posRes.Success;
            }
            catch (Exception)
            {
                await DisplayAlert("", "Payment failed", "OK");
                return false;
            }
        }
    }
}

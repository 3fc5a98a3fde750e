/*
 * Drives the closing of a user's shift from a password, an optional admin password and a cash
 * amount, which CalculateCheckoutAmount can fill from the server. CloseShift calls CheckOutAsync
 * once. If the reply code is 300, it asks the user to confirm the reply's message and then calls
 * again with the last argument false. The final reply goes to CloudPrintHelper.HandleKReply, and
 * on success the login page is pushed and the old root page is removed. PrintReport lets the user
 * pick an entry from GetTMHMATAAsync and requests a check-in report for that entry and password.
 */
using CommunityToolkit.Mvvm.Input;
using FreshMvvm;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using FenteTia.Models;
using FenteTia.Proxy;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaVel.PageModels
{
    public partial class CheckoutUserPageModel : FreshBasePageModel
    {

        private string password = string.Empty;
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                {
                    return;
                }
                password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private string adminPassword = string.Empty;
        public string AdminPassword
        {
            get
            {
                return adminPassword;
            }
            set
            {
                if (string.Equals(adminPassword, value, StringComparison.Ordinal))
                {
                    return;
                }
                adminPassword = value;
                RaisePropertyChanged(nameof(AdminPassword));
            }
        }

        /// <summary>
        /// Amount is written either by the view or by CalculateCheckoutAmount, and CloseShift sends
        /// whichever value it holds at that point.
        /// </summary>
        private decimal amount;
        public decimal Amount
        {
            get
            {
                return amount;
            }
            set
            {
                if (decimal.Equals(amount, value))
                {
                    return;
                }
                amount = value;
                RaisePropertyChanged(nameof(Amount));
            }
        }

        private string focusedElement;
        public string FocusedElement
        {
            get
            {
                return focusedElement;
            }
            set
            {
                if (string.Equals(focusedElement, value, StringComparison.Ordinal))
                {
                    return;
                }
                focusedElement = value;
                RaisePropertyChanged(nameof(FocusedElement));
            }
        }

        protected override void ViewIsAppearing()
        {
            base.ViewIsAppearing();
            // The setup call runs on a pool thread so appearing is not blocked; CheckInMode keeps
            // its default until that call completes, and the result is assigned from that thread.
            Task.Run(async () => {
                // Requests setup entry 174, parses the first returned string as an int and casts
                // it to CheckInModes; a number with no matching enum name still casts without
                // error.
                var res = await App.Model.Proxy.GetSetupAsync(new int[] { 174 });
                CheckInMode = (CheckInModes)int.Parse(res[0]);
            });

        }
        /// <summary>
        /// Public field rather than property, so assigning it raises no change notification.
        /// </summary>
        public CheckInModes CheckInMode = CheckInModes.CheckInOutByCashier;


        /// <summary>
        /// [RelayCommand] makes the toolkit generate a CloseShiftCommand property that wraps this
        /// method.
        /// </summary>
        [RelayCommand]
        private async Task CloseShift()
        {
            // Password and Amount are read only after this one-second delay, so edits made during
            // it are included.
            await Task.Delay(1000);
            try
            {
                if (string.IsNullOrWhiteSpace(Password))
                    return;

                // A zero amount, including the default when nothing was entered, needs
                // confirmation; No ends the command without contacting the server.
                if (Amount == 0)
                {
                    if (!await DisplayAlert(string.Empty, "Δεν έχετε ορίσει χρήματα για την {0} της βάρδιας.Θέλετε να συνεχίσετε", "Yes", "No"))
                        return;
                }

                KReply repl = await App.Model.Proxy.CheckOutAsync(Password, Amount, AdminPassword, true);
                // The null-conditional makes a null reply count as no override instead of throwing
                // here. Example: ReplyCode 300 and the answer Yes lead to a second CheckOutAsync
                // with the last argument false; answering No keeps the first reply.
                var shouldOverride = repl?.ReplyCode == 300;
                if( shouldOverride)
                {
                    shouldOverride = await DisplayAlert(string.Empty, repl.Err, "Yes", "No");
                }

                if (shouldOverride)
                {
                    repl = await App.Model.Proxy.CheckOutAsync(Password, Amount, AdminPassword, false);
                }
                // The current reply, first or second, is handed to HandleKReply before its status
                // is checked.
                await CloudPrintHelper.HandleKReply(repl);

                if (repl.IsReplyOK)
                {
                    // The first page of the stack is captured before the push; two seconds after
                    // LoginPageModel is pushed that page is removed, so back navigation cannot
                    // return to it.
                    var rootNav = Application.Current.MainPage as NavigationPage;
                    var oldRoot = rootNav.Navigation.NavigationStack.First();
                    
                    await PushPageModel<LoginPageModel>();
                    await Task.Delay(2000);
                    rootNav.Navigation.RemovePage(oldRoot);
                }
                else
                {
                    await DisplayAlert(string.Empty, repl?.Err, "OK");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the navigation steps above, is shown to the
                // user as its message.
                await DisplayAlert(string.Empty, ex.Message, "OK");
            }
        }

        [RelayCommand]
        private async Task CalculateCheckoutAmount()
        {
            try
            {
                // Replaces Amount with the cash the server computes for the current Password; on
                // any exception Amount keeps its previous value.
                Amount = await App.Model.Proxy.GetUserCheckoutCash2Async(Password);
            }
            catch (Exception ex)
            {
            }
        }

        [RelayCommand]
        private async Task PrintReport()
        {
            try
            {
                var printDeps = await App.Model.Proxy.GetTMHMATAAsync();
                // The sheet lists each entry's perig text; a null result, or text that matches no
                // entry, ends the command without a report request.
                var selectedPrintDepName = await DisplayActionSheet("Print Report", "Cancel", null, printDeps.Select(x => x.perig).ToArray());
                if (selectedPrintDepName == null) return;
                // Entries are matched by perig text, so if two share the same text the first one
                // is used.
                var selectedDep = printDeps.FirstOrDefault(x => x.perig == selectedPrintDepName);
                if (selectedDep == null) return;
                // Requests X_FULL_REPORT_BY_CHECKIN for the chosen entry's ID, filtered by the
                // current Password.
                var reportData2 = await App.Model.Proxy.GetReportAsync(SelectedPrint.X_FULL_REPORT_BY_CHECKIN, false, true, selectedDep.ID, null, Password);

                if (reportData2?.reply != null)
                {
                    var encodedS = reportData2.reply.ToString();
                    // A reply that starts with '$' is shown to the user as a message instead of
                    // being decoded as Base64.
                    if (encodedS.StartsWith('$'))
                    {
                        await DisplayAlert(string.Empty, encodedS, "OK");
                        return;
                    }
                    var decoded = Convert.FromBase64String(encodedS);
                    var txt = Encoding.UTF8.GetString(decoded);
                }
            }
            catch (Exception ex) { }
        }
    }
}

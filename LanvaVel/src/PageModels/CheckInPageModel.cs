/*
 * Collects a user password, an optional supervisor password and a cash amount for a check-in, and
 * sends them through App.Model.Proxy.CheckinUserAsync. Init copies the user password and mode from
 * the InitData passed in by the opening page. Setting Mode also refreshes HasSupervisor, which is
 * true only in CheckInOutByCashier mode. CheckInCommand validates the inputs and asks the user to
 * confirm a zero amount. It then hands the reply to CloudPrintHelper.HandleKReply, and either pops
 * back with the same InitData on success or shows the reply's error text.
 */
using System.ComponentModel;
using FreshMvvm;
using FreshMvvm.Maui;
using FenteTia.Models;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using LanvaVel.Helpers;
using FenteTia.Proxy;

namespace LanvaVel.PageModels
{
  /// <summary>
  /// Every setter in this class returns early on an equal value, so PropertyChanged fires only on a
  /// real change.
  /// </summary>
  internal class CheckInPageModel : FreshBasePageModel, INotifyPropertyChanged
  {
        #region Properties and Commands
        private string adminPass = "";
        public string AdminPass
        {
            get
            {
                return adminPass;
            }
            set 
            {
                // Ordinal comparison means a change of letter case alone still counts as a new
                // value and raises the event.
                if (string.Equals(adminPass, value, StringComparison.Ordinal))
                {
                    return;
                }
                adminPass = value;
                RaisePropertyChanged(nameof(AdminPass));
            }
        }

        private string userPass = "";
        public string UserPass
        {
            get
            {
                return userPass;
            }
            set
            {
                if (string.Equals(userPass, value, StringComparison.Ordinal))
                {
                    return;
                }
                userPass = value;
                RaisePropertyChanged(nameof(UserPass));
            }
        }

        private string amountString = "";
        public string AmountString
        {
            get
            {
                return amountString;
            }
            set
            {
                if (string.Equals(amountString, value, StringComparison.Ordinal))
                {
                    return;
                }
                amountString = value;
                RaisePropertyChanged(nameof(AmountString));
            }
        }

        private CheckInModes mode;
        public CheckInModes Mode
        {
            get
            {
                return mode;
            }
            set
            {
                if (mode == value)
                {
                    return;
                }
                mode = value;
                // HasSupervisor has no setter, so its change notice is raised here whenever Mode
                // changes; without it a binding to HasSupervisor would keep the old value.
                RaisePropertyChanged(nameof(HasSupervisor));
                RaisePropertyChanged(nameof(Mode));
            }
        }

        public bool HasSupervisor
        {
            get { return Mode == CheckInModes.CheckInOutByCashier; }
        }

        private CheckInPageModel.InitData init;
        public override void Init(object initData)
        {
            base.Init(initData);
            // A null initData leaves init null and keeps the default empty password and default
            // mode; a non-null object of another type makes the cast throw.
            init = (CheckInPageModel.InitData)initData;

            if (init != null)
            {
                UserPass = init.UserPassword;
                Mode = init.Mode;
            }
        }

        /// <summary>
        /// These three focus flags are exposed for binding; CheckInCommand does not change them.
        /// </summary>
        private bool isUserPassEntryFocused;
        public bool IsUserPassEntryFocused
        {
            get
            {
                return isUserPassEntryFocused;
            }
            set
            {
                if (isUserPassEntryFocused == value)
                {
                    return;
                }
                isUserPassEntryFocused = value;
                RaisePropertyChanged(nameof(IsUserPassEntryFocused));
            }
        }

        private bool isAdminPassEntryFocused;
        public bool IsAdminPassEntryFocused
        {
            get
            {
                return isAdminPassEntryFocused;
            }
            set
            {
                if (isAdminPassEntryFocused == value)
                {
                    return;
                }
                isAdminPassEntryFocused = value;
                RaisePropertyChanged(nameof(IsAdminPassEntryFocused));
            }
        }

        private bool isAmountEntryFocused;
        public bool IsAmountEntryFocused
        {
            get
            {
                return isAmountEntryFocused;
            }
            set
            {
                if (isAmountEntryFocused == value)
                {
                    return;
                }
                isAmountEntryFocused = value;
                RaisePropertyChanged(nameof(IsAmountEntryFocused));
            }
        }


        /// <summary>
        /// A new Command is built on every read of this property, so each binding that reads it
        /// gets its own instance.
        /// </summary>
        public ICommand CheckInCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        
                        // IsBusy is raised before validation; the early returns below still pass
                        // through finally, so it is cleared either way.
                        IsBusy = true;
                        // In CheckInOutByCashier mode both passwords are required; in any other
                        // mode only the user password is. Whitespace-only input counts as missing
                        // and ends the command with no message.
                        if (Mode == CheckInModes.CheckInOutByCashier && string.IsNullOrWhiteSpace(AdminPass)) return;
                        if (string.IsNullOrWhiteSpace(UserPass)) return;
                        decimal amnt = 0;
                        // An empty or unparsable amount becomes 0 (for example "abc" gives 0) and
                        // so takes the confirmation path below; TryParse uses the current culture,
                        // so whether "12,50" or "12.50" parses depends on the device locale.
                        if (!decimal.TryParse(AmountString, out amnt))
                            amnt = 0;

                        if (amnt == 0)
                        {
                            // Answering No aborts without contacting the server; answering Yes
                            // checks in with an amount of 0.
                            var ok = await DisplayAlert("KALYPSO", L10n.Localize("NotSetMoneyForCheckin"), L10n.Localize("Yes"), L10n.Localize("No"));
                            if (!ok) return;
                        }

                        // -1 is passed as the session id for every check-in from this page.
                        int sessionid = -1;

                        KReply repl = await App.Model.Proxy.CheckinUserAsync(sessionid, UserPass, AdminPass, amnt);
                        // The reply goes to HandleKReply before IsReplyOK is checked, so it is
                        // handled on success and on failure alike.
                        await CloudPrintHelper.HandleKReply(repl);

                        if (repl.IsReplyOK)
                        {
                            // Passes the same InitData object back as the return data, so the
                            // caller receives what it sent in.
                            await PopPageModel(init,true);
                        }
                        else
                        {
                            // On failure the page stays open with its inputs intact so the user
                            // can correct them and retry.
                            await DisplayAlert("KALYPSO", repl.Err, L10n.Localize("OK"));
                        }
                    }
                    catch (Exception) { }
                    finally
                    {
                        // Runs after every early return and after any exception, which the empty
                        // catch above discards, so the busy flag is cleared in all of those cases.
                        IsBusy = false;
                    }

                });
            }
        }


        private bool isBusy = false;

        public bool IsBusy
        {
            get { return isBusy; }
            set {
                if (isBusy == value) 
                    return;
                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        #endregion

      #region Constructors

      public CheckInPageModel()
      {
      }

      /// <summary>
      /// Passed to Init by the page that opens this one and handed back on a successful check-in;
      /// UserPassword pre-fills the user password and Mode decides whether a supervisor password is
      /// required.
      /// </summary>
      public class InitData
      {
        public enum CheckAction
        {
          CheckIn = 0,
          CheckOut = 1
        }

        public string UserPassword = "";
        public FenteTia.Models.CheckInModes Mode;
        public CheckAction Action;

        public FenteTia.Models.KReply CheckInReply;
      }


      #endregion
    }
}

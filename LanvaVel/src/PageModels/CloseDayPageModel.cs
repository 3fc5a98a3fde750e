/*
 * Backs the end-of-day page, whose view switches among four State values: initial, filters, busy
 * and text report. The constructor fills Reports with fixed report entries only when the logged-in
 * user has Access.ANAFORES, and turns on all three departure filters. BeginCommand starts
 * CloseDayAsync with a random request id and polls GetCommandStateAsync for up to about 30
 * seconds, passing any returned print jobs to CloudPrintHelper. ReportCommand and XCommand ask the
 * user to pick an entry from a cached GetTMHMATAAsync list, fetch text from the server and show it
 * in TextReport. GoBackCommand returns to the initial state before it leaves the page.
 */
using CommunityToolkit.Mvvm.Input;
using FreshMvvm;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using LanvaVel.ViewModels;
using FenteTia.Models;
using FenteTia.Proxy;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using System.Text;
using System.Runtime.CompilerServices;

namespace LanvaVel.PageModels
{
    internal partial class CloseDayPageModel : FreshBasePageModel
    {
        #region Properties
        /// <summary>
        /// Assigned once in the constructor and then filled with Add; a List raises no change
        /// notice of its own, so items added later would not reach a binding.
        /// </summary>
        private List<ClosedayReportVM> reports;
        public List<ClosedayReportVM> Reports
        {
            get
            {
                return reports;
            }
            set
            {
                // For a List this is a reference comparison, so assigning a different list with
                // the same items still raises the notice.
                if (object.Equals(reports, value))
                    return;
                reports = value;
                RaisePropertyChanged(nameof(Reports));
            }
        }

        private string textReport;
        public string TextReport
        {
            get
            {
                return textReport;
            }
            set
            {
                if (string.Equals(textReport, value, StringComparison.Ordinal))
                    return;
                textReport = value;
                RaisePropertyChanged(nameof(TextReport));
            }
        }


        /// <summary>
        /// ReportCommand sets this back to null after reading it, so picking the same report again
        /// is seen as a change.
        /// </summary>
        private ClosedayReportVM selectedReport;
        public ClosedayReportVM SelectedReport
        {
            get
            {
                return selectedReport;
            }
            set
            {
                if (object.Equals(selectedReport, value))
                    return;
                selectedReport = value;
                RaisePropertyChanged(nameof(SelectedReport));
            }
        }

        /// <summary>
        /// ShowRest, ShowDelivery and ShowTogo become the departure codes "0", "1" and "2" in
        /// GetReportFromServer.
        /// </summary>
        private bool showRest = false;
        public bool ShowRest
        {
            get
            {
                return showRest;
            }
            set
            {
                if (showRest == value)
                {
                    return;
                }
                showRest = value;
                RaisePropertyChanged(nameof(ShowRest));
            }
        }

        private bool showTogo = false;
        public bool ShowTogo
        {
            get
            {
                return showTogo;
            }
            set
            {
                if (showTogo == value)
                {
                    return;
                }
                showTogo = value;
                RaisePropertyChanged(nameof(ShowTogo));
            }
        }
        private bool showDelivery = false;

        public bool ShowDelivery
        {
            get
            {
                return showDelivery;
            }
            set
            {
                if (showDelivery == value)
                {
                    return;
                }
                showDelivery = value;
                RaisePropertyChanged(nameof(ShowDelivery));
            }
        }




        /// <summary>
        /// In this class State holds only one of the four readonly names declared below.
        /// </summary>
        private string state;
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                if (string.Equals(state, value, StringComparison.Ordinal))
                {
                    return;
                }
                state = value;
                RaisePropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// State is compared ordinally, so a binding must match these strings exactly, including
        /// case.
        /// </summary>
        private readonly string INITIAL_STATE = "Initial";
        private readonly string TEXTREPORT_STATE = "TextReportView";
        private readonly string FILTERS_STATE = "FiltersView";
        private readonly string BUSY_STATE = "BusyView";

        private bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }
        /// <summary>
        /// The constructor sets a glyph and localized text; BeginCommand switches to PLAY_ICON with
        /// empty text, and both keep those values after it finishes.
        /// </summary>
        private string busyText;
        public string BusyText
        {
            get { return busyText; }
            set
            {
                if (string.Equals(busyText, value, StringComparison.Ordinal))
                    return;
                busyText = value;
                RaisePropertyChanged(nameof(BusyText));
            }
        }

        private string busyIcon;
        public string BusyIcon
        {
            get { return busyIcon; }
            set
            {
                if (string.Equals(busyIcon, value, StringComparison.Ordinal))
                    return;
                busyIcon = value;
                RaisePropertyChanged(nameof(BusyIcon));
            }
        }

        private readonly string PLAY_ICON = "\uf04b";

        #endregion
        public CloseDayPageModel()
        {
            State = INITIAL_STATE;
            Reports = new List<ClosedayReportVM>();

            // Without ANAFORES access no entries are added, so Reports stays empty. Each entry
            // carries the SelectedPrint value that ReportCommand later requests, and entries are
            // listed in the order they are added.
            if (App.Model.LoggedInUser.Access.ANAFORES)
            {
                Reports.Add(new ClosedayReportVM()
                {
                    Title = "Εξοφλήσεις ανα σερβιτόρο", SubTitle = "Χρήματα που έχει εισπράξει ο κάθε σερβιτόρος", PrintType = SelectedPrint.ANAFORES
                });
                Reports.Add(new ClosedayReportVM()
                {
                    Title = "Παραγγελίες ανα σερβιτόρο",
                        SubTitle = "Χρήματική αξία των παραγγελίων του κάθε σερβιτόρου", PrintType = SelectedPrint.PARAGELIES_ANA_WAITER
                });
                Reports.Add(new ClosedayReportVM()
                {
                    Title = "Παραγγελίες ανα ομάδα ειδών", SubTitle = "", PrintType = SelectedPrint.PARAG_ENOTHTES
                });
                Reports.Add(new ClosedayReportVM()
                {
                    Title = "Εκπτώσεις ανα σερβιτόρο",
                        SubTitle = "Εκπτώσεις που έχει εκτελέσει ο κάθε σερβιτόρος", PrintType = SelectedPrint.EKPTOSEIS_ANA_WAITER}
                    );

                Reports.Add(new ClosedayReportVM()
                    {
                        Title = "Εισπράξεις ανα module",
                        SubTitle = "Εισπράξεις απο τις εφαρμογές",
                        PrintType = SelectedPrint.PLIROMES_ANA_MODULE
                    }
                );
                Reports.Add(new ClosedayReportVM()
                    {
                        Title = "Ανεξόφλητα τραπέζια",
                        SubTitle = "Αξια μη εξοφλημένων τραπεζιών",
                        PrintType = SelectedPrint.ANEXOFLITA_TRAPEZIA
                    }
                    );
            }
            // All three filters start on, so by default a report is requested for codes 0, 1 and
            // 2.
            ShowTogo = true;
            ShowRest = true;
            ShowDelivery = true;
            BusyIcon = "\uf02f";
            BusyText = L10n.Localize("PleaseWait");
        }

        public ICommand BeginCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Busy state is entered before any server call, so the busy view is shown
                        // for the whole request and polling.
                        IsBusy = true;
                        BusyIcon = PLAY_ICON;
                        BusyText = "";
                        State = BUSY_STATE;

                        Random rnd = new Random();
                        // The random id links the close-day request to the polls below; Next
                        // returns a non-negative int.
                        int reqId = rnd.Next();
                        // startWhen is taken before CloseDayAsync, so the time that call takes
                        // counts against the 30-second limit.
                        var startWhen = DateTime.Now;
                        await App.Model.Proxy.CloseDayAsync(DateTime.Now, reqId);

                        // The first poll comes at least two seconds after the close request
                        // returns.
                        await Task.Delay(2000);//a minimum amount.

                        ReplyMessage repl = null;
                        // A null poll retries at once; a non-null reply that is not ready waits
                        // two seconds first. Example: if the request takes 1 s, the first poll
                        // comes at about 3 s and later ones about every 2 s plus call time, until
                        // Ready or until more than 30 s have passed.
                        do
                        {
                            repl = await App.Model.Proxy.GetCommandStateAsync(reqId);
                            if (repl is not null)
                            {
                                if (repl.Ready)
                                    break;
                                await Task.Delay(2000);
                            }
                        } while (DateTime.Now.Subtract(startWhen).TotalSeconds < 30);

                        // If every poll returned null, the error is shown to the user by the catch.
                        // State still returns to INITIAL_STATE in finally.
                        if (repl is null)
                            throw new TimeoutException();
                        // Reached both when the reply is Ready and when time ran out holding a
                        // reply that is not ready; in both cases any Jobs it carries go to
                        // HandleKReply.
                        if(repl!.Jobs != null)
                        {
                            await CloudPrintHelper.HandleKReply(repl.Jobs);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The TimeoutException and any server error are reported to the user by
                        // message.
                        await DisplayAlert(string.Empty, ex.Message, "OK");
                    }
                    finally
                    {
                        IsBusy = false;
                        // Runs after success and failure alike, so the page returns to the initial
                        // state with no busy flag.
                        State = INITIAL_STATE;
                    }
                });
            }
        }

        public ICommand ShowFiltersCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Only switches the view to the filters state; the filter flags themselves are
                    // changed through their bindings.
                    State = FILTERS_STATE;
                });
            }
        }

        public ICommand ReportCommand
        {
            get
            {
                return new Command<object>(async (o) =>
                {
                    // SelectedReport is cleared before the request starts, which releases the list
                    // selection and lets the same item be picked again.
                    if (SelectedReport != null)
                    {
                        var tmp = SelectedReport;
                        SelectedReport = null;
                        await GetReportFromServer(tmp.PrintType);
                    }
                });
            }
        }

        /// <summary>
        /// Filled on first use by FetchAndCacheDepartments and reused by both XCommand and
        /// GetReportFromServer.
        /// </summary>
        private TMHMATA_REST[] departmentsCache;

        public ICommand GoBackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // From any other state Back returns to the initial state first; the page is
                    // popped only from the initial state.
                    if (State != INITIAL_STATE)
                    {
                        State = INITIAL_STATE;
                    }
                    else
                        await PopPageModel();
                });
            }
        }

        public ICommand XCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await FetchAndCacheDepartments();
                        // If the fetch returned null, Select below throws and the catch shows the
                        // message.
                        var departments = departmentsCache!;

                        var selectedDepDescr = await DisplayActionSheet(
                            string.Empty, L10n.Localize("Cancel"), "", departments.Select(d => d.perig).ToArray()
                        );

                        // Cancel is detected by comparing against the same localized text passed
                        // to the sheet; any other text that matches no entry returns at the null
                        // check below.
                        if (selectedDepDescr == L10n.Localize("Cancel"))
                        {
                            return;
                        }
                        var selectedDep = departments.Where(d => d.perig == selectedDepDescr).FirstOrDefault();
                        if (selectedDep == null)
                        {
                            return;
                        }

                        // The chosen entry's ID is sent as the single argument of the printxday
                        // command, and the returned text is shown as it is.
                        var extra = new[] { selectedDep.ID.ToString() };
                        var txt = await App.Model.Proxy.ExecuteExtraCommandAsync("printxday", extra);
                        TextReport = txt;
                        State = TEXTREPORT_STATE;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(string.Empty, ex.Message, "OK");
                    }

                });
            }
        }

        [RelayCommand]
        private void Z()
        {
        }

        /// <summary>
        /// Asks for a target entry or ShowOnScreen, builds the departure filter, requests
        /// reportType and shows the decoded text in TextReport.
        /// </summary>
        public async Task GetReportFromServer(SelectedPrint reportType)
        {
            try
            {

                try
                {
                    IsBusy = true;

                    int iTmhma = -1;
                    object[] extra = null;
                    await FetchAndCacheDepartments();

                    var departments = departmentsCache;

                    var selectedDepDescr = await DisplayActionSheet(
                        string.Empty, L10n.Localize("Cancel"), L10n.Localize("ShowOnScreen"), departments.Select(d => d.perig).ToArray()
                    );
                    if (selectedDepDescr == L10n.Localize("Cancel"))
                    {
                        return;
                    }


                    // ShowOnScreen keeps iTmhma at -1, and so does a name that matches no entry,
                    // so both send -1.
                    if (selectedDepDescr == L10n.Localize("ShowOnScreen"))
                    {
                        iTmhma = -1;
                    }
                    else
                    {
                        var dep = departments.Where(d => d.perig == selectedDepDescr).FirstOrDefault();
                        if (dep != null)
                            iTmhma = dep.ID;
                    }


                    // is_checkinbj is passed as true for every report from this page.
                    bool is_checkinbj = true;
                    var departure_list = new List<string>();
                    if (ShowRest)
                        departure_list.Add("0");
                    if (ShowDelivery)
                        departure_list.Add("1");
                    if (ShowTogo)
                        departure_list.Add("2");

                    // With no filter on, the single code "1000" is sent instead. Example: with
                    // only ShowRest and ShowTogo on, the list is ["0","2"]; with all off, it is
                    // ["1000"].
                    if (departure_list.Count == 0)//if none is checked then all
                        departure_list.Add("1000");

                    try
                    {
                        IsBusy = true;

                        var repl0 = await App.Model.Proxy.GetReportAsync(reportType, false, is_checkinbj, iTmhma, departure_list.ToArray(), extra);
                        var escapedSs = repl0.reply?.ToString();
                        // The reply text is Base64 and is decoded as UTF-8; any decoding failure
                        // lands in the catch below and the state does not change.
                        var bytes = Convert.FromBase64String(escapedSs);
                        if (bytes != null)
                        {
                            var txt = Encoding.UTF8.GetString(bytes);
                            // Removes the literal strings "<b>" and "<\b>" before display; other
                            // markup is left in the text.
                            TextReport = txt.Replace("<b>", "").Replace(@"<\b>", "");
                            State = TEXTREPORT_STATE;
                        }
                    }
                    catch (Exception ex)
                    { }
                    finally
                    {
                        // Clears the busy flag once the request has finished or failed.
                        IsBusy = false;
                    }
                }
                catch (Exception ex) { }
            }
            finally
            {
                // The outer finally clears IsBusy again, which covers the Cancel return and any
                // failure before the inner try.
                IsBusy = false;
            }
        }

        private async Task FetchAndCacheDepartments()
        {
            // Refetches only while the cache is null or empty, so an empty answer from the server
            // is asked for again on the next use.
            if (departmentsCache == null || departmentsCache.Length == 0)
            {
                departmentsCache = await App.Model.Proxy.GetTMHMATAAsync();
            }
        }
    }
}

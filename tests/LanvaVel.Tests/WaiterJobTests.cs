using Android.Launcher;
using Android.StandIn;
using FenleViaServer;
using FenteTia.Discovery;
using FenteTia.Models;
using FenteTia.Proxy;
using LanvaVel.PageModels;

namespace LanvaVel.Tests;

// A waiter's jobs through the page models the app pushes, from the launcher's start, against the server
// stand-in on free loopback ports.
public class WaiterJobTests
{
    internal static async Task<(FenleViaServerHost Server, AndroidSystem Launcher)> Start(bool keepsShifts = true, Action<AndroidDevice.Facts> describe = null)
    {
        // Port 0 lets the system pick free ports for HTTP, notifications and discovery; the chosen
        // ones are read back below.
        var server = await FenleViaServerHost.StartAsync("--HttpPort=0", "--NotifyPort=0", "--DiscoveryPort=0");
        if (!keepsShifts)
            server.State.Seed.Setup[174] = ((int)CheckInModes.Inactive).ToString();
        // These statics are set before Device.Start so the launched app reaches this server on
        // loopback.
        AppModel.ServerPort = server.HttpPort;
        AppModel.NotificationsPort = server.Hub.Port;
        FenleViasDiscovery.SearchAddress = "127.0.0.1";
        FenleViasDiscovery.SearchPort = server.DiscoveryPort;
        var launcher = Device.Start(describe ?? (_ => { }), "127.0.0.1");
        // The login page checks the connection as it appears; a login is made once that check has ended.
        Device.WaitFor(() => launcher.CurrentPage.BindingContext is LoginPageModel { IsConnected: true });
        return (server, launcher);
    }

    /// <summary>The model of the page on screen, once it is a <typeparamref name="T"/>.</summary>
    internal static T OnScreen<T>(AndroidSystem launcher) where T : class
    {
        Device.WaitFor(() => launcher.CurrentPage.BindingContext is T);
        return (T)launcher.CurrentPage.BindingContext;
    }

    /// <summary>The page on screen is the only one left: the one before it was taken away.</summary>
    internal static void AloneOnTheStack(AndroidSystem launcher) =>
        Device.WaitFor(() => launcher.NavigationStack.Count == 1);

    internal static MainPageModel LogIn(AndroidSystem launcher, string password)
    {
        var login = OnScreen<LoginPageModel>(launcher);
        login.Password = password;
        login.LoginCommand.Execute(null);
        var main = OnScreen<MainPageModel>(launcher);
        // The login page must be gone from the stack, and the tables loaded, before the main model
        // is returned.
        AloneOnTheStack(launcher);
        Device.WaitFor(() => App.Model.Tables.Count > 0);
        return main;
    }

    [Fact]
    public async Task LogIn_TablesReplaceTheLoginPage_LogOutBringsItBack()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var login = OnScreen<LoginPageModel>(launcher);
        Dialogs.Answer(L10n.Localize("OK"));
        login.Password = "0000";
        login.LoginCommand.Execute(null);
        // 0000 is refused: one dialog, answered OK, and the login page stays.
        Device.WaitFor(() => Dialogs.Shown.Count == 1 && !login.LoggingIn);
        Assert.Same(login, launcher.CurrentPage.BindingContext);

        var main = LogIn(launcher, "1111");
        // 1111 logs in user 1, and the proxy carries that id as a string.
        Assert.Equal((1, "1"), (App.Model.LoggedInUser.id, App.Model.Proxy.IdUser));

        // Logout then Yes on the ⚙ sheet clears the logged-in user and leaves the login page alone
        // on the stack.
        Dialogs.Answer(L10n.Localize("Logout"));
        Dialogs.Answer(L10n.Localize("Yes"));
        main.btnSettingsCommand.Execute(null);
        OnScreen<LoginPageModel>(launcher);
        AloneOnTheStack(launcher);
        Assert.Null(App.Model.LoggedInUser);
    }

    [Fact]
    public async Task LoginKeypad_TypesThePassword_BackspaceDropsADigit()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var login = OnScreen<LoginPageModel>(launcher);
        var buttons = launcher.CurrentPage.GetVisualTreeDescendants().OfType<Button>().ToList();
        var keys = launcher.CurrentPage.GetVisualTreeDescendants().OfType<CustomControls.KeyboardView>().Single()
            .GetVisualTreeDescendants().OfType<Button>().ToList();
        void Tap(Button button) => button.Command.Execute(button.CommandParameter);

        foreach (var key in "12")
            Tap(keys.Single(k => k.Text == key.ToString()));
        // The last key drops a digit. Typing 1, 2 and then that key leaves "1", and three more 1s
        // make 1111.
        Tap(keys.Last());
        Assert.Equal("1", login.Password);
        foreach (var key in "111")
            Tap(keys.Single(k => k.Text == key.ToString()));
        // The page's login button is found by its bound command.
        Tap(buttons.Single(b => b.Command == login.LoginCommand));
        OnScreen<MainPageModel>(launcher);
    }

    [Fact]
    public async Task LoginTappedAtOnce_WithAServerName_WaitsForTheConnectionCheckInProgress()
    {
        var (server, _) = await Start(keepsShifts: false);
        await using var _ = server;
        App.Model.AppSettings.ServerSetting = server.State.Seed.ServerName;
        // With a server name set, a new launch on the same data folder is caught while its proxy
        // is still initializing, and LogIn must still get through.
        var launcher = AndroidSystem.Start(AndroidDevice.DataFolder);
        Device.WaitFor(() => App.Model.IsProxyInitializing);
        LogIn(launcher, "1111");
    }

    [Fact]
    public async Task OrderTakenForAFreeTable_IsSentToIt()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");

        main.TableCommand.Execute(3);
        var order = OnScreen<OrderPageModel>(launcher);
        Device.WaitFor(() => order.Categories?.Count > 0);
        order.SelectCategoryCommand.Execute(order.Categories.First(c => c.Id == 1));
        Device.WaitFor(() => order.CurrentItems?.Count > 0);
        var espresso = order.CurrentItems.First(p => p.id == 1);
        // One quick add of product 1 makes a single 2.50 line, sent as user 1.
        await order.ProductQuickAddCommand.ExecuteAsync(espresso);
        order.SendOrderCommand.Execute(null);

        OnScreen<MainPageModel>(launcher);
        var check = server.State.Orders.Single(o => o.IdTRAP == 3 && o.timeclose == null);
        var line = Assert.Single(check.TRANS);
        Assert.Equal((1, 2.5m, 1), (line.idAPOTH, line.telaxia, line.IdServit));
    }

    [Fact]
    public async Task BusyTablePaidOff_ReceiptIssuedAndTableFree()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        // Another waiter's device sent an order to table 3.
        using (var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" })
            Assert.True((await other.DoParag2Async(3, [new ParagItemModel { idAPOTH = 21, sngPOSOT = 2, TIMHM = 9m, guid = Guid.NewGuid().ToString() }],
                new ParagExtraField { OrderGuid = Guid.NewGuid().ToString() })).IsReplyOK);
        App.Model.AppSettings.ShowChangeSetting = false;
        var main = LogIn(launcher, "3333");

        main.TableCommand.Execute(3);
        var items = OnScreen<TableItemsPageModel>(launcher);
        Device.WaitFor(() => items.Items.Count == 1);
        // Two of 9.00 make 18.00, all of it still to pay.
        Assert.Equal((18m, 18m), (items.TotalSum, items.RemainingSum));
        items.EksoflisiCommand.Execute(null);

        var pay = OnScreen<PayAndReceiptPageModel>(launcher);
        Device.WaitFor(() => !pay.IsBusy && pay.SelectedInvoiceType != null);
        // The whole 18.00 is on the receipt, with no balance left.
        Assert.Equal((18m, 0m), (pay.Total, pay.Balance));
        // Print returns once the wait popup has seen the receipt completed and the page is closed.
        await pay.PrintCommand.ExecuteAsync(null);

        // Nothing is left to pay: back to the tables.
        Assert.Same(main, OnScreen<MainPageModel>(launcher));
        var receipt = Assert.Single(server.State.Receipts);
        Assert.Equal(ReceiptIssueStatus.Completed, receipt.Status);
        Assert.Equal(enumFREE.FREE, server.State.TableState(3));
    }
}

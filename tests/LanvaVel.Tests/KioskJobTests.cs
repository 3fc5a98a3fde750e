using Android.Launcher;
using Android.StandIn;
using FenleViaServer;
using FenteTia.Models;
using FenteTia.Models.Kitchen;
using FenteTia.Notifications;
using FenteTia.Notifications.Models;
using FenteTia.Proxy;
using LanvaVel.PageModels;
using LanvaVel.PageModels.Kiosk;
using LanvaVel.Pages.Kiosk;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// The self-service jobs: the kiosk, the customer queue monitor, the order status setter and the kitchen
// display, through the page models the app pushes, against the server stand-in on loopback.
public class KioskJobTests
{
    /// <summary>The device set up in a mode with its login password (as the settings page stores them), then started again.</summary>
    static async Task<(FenleViaServerHost Server, AndroidSystem Launcher)> StartIn(string mode, Action<Seed> seed = null)
    {
        var (server, _) = await Start(keepsShifts: false);
        seed?.Invoke(server.State.Seed);
        App.Model.AppSettings.Mode = mode;
        App.Model.AppSettings.LoginPassword = "1111";
        var launcher = AndroidSystem.Start(AndroidDevice.DataFolder);
        // It logs in by itself; the mode's page takes the login page's place.
        Device.WaitFor(() => launcher.NavigationStack is [{ BindingContext: not LoginPageModel }]);
        return (server, launcher);
    }

    /// <summary>Another device sends an order of two pieces of product 21 to table 3; its order number.</summary>
    static async Task<int> OrderFromAnotherDevice(FenleViaServerHost server)
    {
        using var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" };
        Assert.True((await other.DoParag2Async(3, [new ParagItemModel { idAPOTH = 21, sngPOSOT = 2, TIMHM = 9m, guid = Guid.NewGuid().ToString() }],
            new ParagExtraField { OrderGuid = Guid.NewGuid().ToString() })).IsReplyOK);
        return server.State.Orders.Single().OrderNo;
    }

    /// <summary>From the welcome page to the catalogue, in <paramref name="language"/> if one is picked (the page then opens again).</summary>
    static async Task<KioskOrderPageModel> OpenCatalogue(AndroidSystem launcher, string orderType, string language = null)
    {
        var welcome = OnScreen<KioskWelcomePageModel>(launcher);
        Device.WaitFor(() => !welcome.IsBusy);
        await welcome.StartOrderCommand.ExecuteAsync(null);
        var languages = OnScreen<KioskLanguagesPageModel>(launcher);
        if (language != null)
        {
            await languages.SetLanguageCommand.ExecuteAsync(language);
            Device.WaitFor(() => launcher.CurrentPage.BindingContext != languages);
        }
        await OnScreen<KioskLanguagesPageModel>(launcher).ShowCatalogueCommand.ExecuteAsync(orderType);
        var catalogue = OnScreen<KioskOrderPageModel>(launcher);
        Device.WaitFor(() => catalogue.RootCategories.Count > 0);
        return catalogue;
    }

    [Fact]
    public async Task KioskOrderPaidByCard_ReachesTheServer_AndTheKioskStartsOver()
    {
        var (server, launcher) = await StartIn("kiosk");
        await using var _ = server;
        var catalogue = await OpenCatalogue(launcher, "takeout", "en-US");
        await catalogue.CategorySelectedCommand.ExecuteAsync(1);
        Assert.Equal(2.5m, catalogue.Items.Single(i => i.GetId() == 1).Price);
        await catalogue.ProductSelectCommand.ExecuteAsync(1);

        // The take-away price list's column gives the price; milk (0.30) is ticked, two pieces.
        var product = OnScreen<KioskProductOrderPageModel>(launcher);
        Device.WaitFor(() => product.UnitPrice == 2.5m);
        Assert.Contains("Label: $2.50", AndroidSystem.VisibleTexts(launcher.CurrentPage));
        var extras = launcher.CurrentPage.GetVisualTreeDescendants().OfType<KioskExtrasComponent>().Single();
        Device.WaitFor(() => extras.Extras != null);
        var milk = extras.Extras.SelectMany(g => g).Single(e => e.Id == 2);
        milk.IsChecked = true;
        extras.ExtraCheckCommand.Execute(milk);
        product.IncreaseQntCommand.Execute(null);
        await product.AddToCartCommand.ExecuteAsync(null);
        await OnScreen<KioskOrderPageModel>(launcher).ShowCartCommand.ExecuteAsync(null);

        var cart = OnScreen<KioskCartPageModel>(launcher);
        Assert.True(cart.ShowPayments);
        launcher.CurrentPage.GetVisualTreeDescendants().OfType<RadioButton>().Single(r => "card".Equals(r.Value)).IsChecked = true;
        // Returns once the wait popup has seen the invoice paid.
        await cart.SendOrderCommand.ExecuteAsync(null);
        OnScreen<KioskWelcomePageModel>(launcher);
        Assert.Empty(cart.KioskService.Cart.Items);
        var check = Assert.Single(server.State.Orders);
        var line = Assert.Single(check.TRANS);
        Assert.Equal((ServiceTypes.Kiosk, 1, 2m, 2.8m, 5.6m), (check.ServiceType, line.idAPOTH, line.posot, line.timhm, line.telaxia));
        var receipt = Assert.Single(server.State.Receipts);
        var payment = Assert.Single(receipt.Doc.payments);
        Assert.Equal((ReceiptIssueStatus.Completed, 2, 5.6m), (receipt.Status, payment.CardId, payment.Amount));
    }

    [Fact]
    public async Task KioskWithCashOnly_SendsTheOrderWithoutAskingHowToPay()
    {
        var (server, launcher) = await StartIn("kiosk", seed => seed.Setup[264] = seed.Setup[264].Replace("[1, 2]", "[1]"));
        await using var _ = server;
        var catalogue = await OpenCatalogue(launcher, "eatin");
        catalogue.KioskService.Cart.AddItem(server.State.Seed.Products.Single(p => p.id == 21), 1, 9m, []);
        await catalogue.ShowCartCommand.ExecuteAsync(null);

        var cart = OnScreen<KioskCartPageModel>(launcher);
        Assert.False(cart.ShowPayments);
        await cart.SendOrderCommand.ExecuteAsync(null);

        OnScreen<KioskWelcomePageModel>(launcher);
        Assert.Empty(Dialogs.Shown);
        Assert.Equal(21, Assert.Single(Assert.Single(server.State.Orders).TRANS).idAPOTH);
        Assert.Empty(server.State.Receipts);
    }

    [Fact]
    public async Task QueueMonitor_ShowsOrdersAsTheirStatusChanges()
    {
        var (server, launcher) = await StartIn("customer-queue");
        await using var _ = server;
        var monitor = OnScreen<CustomerQueueMonitorPageModel>(launcher);
        Device.WaitFor(() => monitor.BackgroundImages != null && server.Hub.Watching(NotifyTypes.CUSTOMER_QUEUE_MONITOR) == 1);
        Assert.Equal([server.BaseUrl + "images/queue1.png"], monitor.BackgroundImages);
        var orderNo = await OrderFromAnotherDevice(server);

        using var counter = new FenleViaProxy(server.BaseUrl, "counter", "test", TimeSpan.FromSeconds(10));
        Assert.Equal("", await counter.AddOrderToCustomerQueueMonitorAsync(orderNo));
        Device.WaitFor(() => monitor.QueuedOrders.SingleOrDefault()?.Status == "Preparing");
        Assert.Equal(("00001", "#0"), (monitor.QueuedOrders[0].OrderNo, monitor.LastOrder.OrderNo));

        Assert.Equal("", await counter.SetOrderKitchenReadyAsync(orderNo));
        // The completion is the last the monitor takes from the notice.
        Device.WaitFor(() => monitor.QueuedOrders.Single().Completed != null);
        Assert.Equal(("Ready", "00001"), (monitor.QueuedOrders.Single().Status, monitor.LastOrder.OrderNo));
    }

    [Fact]
    public async Task OrderStatusSetter_SetsAnOrderReady_AndCallsAWaiterToItsTable()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var orderNo = await OrderFromAnotherDevice(server);
        var main = LogIn(launcher, "1111");
        // A waiter's device listening for calls.
        var calls = new List<CallWaiterNotification>();
        var waiterDevice = new FenleViaNotifications { Port = server.Hub.Port };
        waiterDevice.OnCallWaiter += call => { lock (calls) calls.Add(call); };
        Assert.True(await waiterDevice.Start("127.0.0.1", 2, "", [NotifyTypes.CALL_WAITER]));
        Device.WaitFor(() => server.Hub.Watching(NotifyTypes.CALL_WAITER) == 1);

        // No page of the app opens the setter: it is pushed here as a page pushes it.
        await main.PushPageModel<OrderStatusSetterPageModel>("kitchen");
        var setter = OnScreen<OrderStatusSetterPageModel>(launcher);
        setter.KeyboardValue = orderNo.ToString();
        await setter.SetStatusCommand.ExecuteAsync(null);
        Assert.Equal("", setter.KeyboardValue);
        Assert.Equal(2m, server.State.Orders.Single().TRANS.Single().kitchenready);

        setter.KeyboardValue = orderNo.ToString();
        Dialogs.Answer("Waiter Nikos");
        await setter.CallWaiterCommand.ExecuteAsync(null);
        Assert.Equal(["Waiter Anna", "Waiter Nikos", "OK"], Dialogs.Shown.Single().Buttons.Where(b => b != null));
        Device.WaitFor(() => { lock (calls) return calls.Count == 1; });
        Assert.Equal(3, calls[0].TableId);
        waiterDevice.Shutdown();
    }

    /// <summary>The kitchen display opened, its department "Κουζίνα" picked and confirmed: the list is asked for.</summary>
    static async Task<KitchenPageModel> OpenKitchen(FenleViaServerHost server, AndroidSystem launcher)
    {
        var main = LogIn(launcher, "1111");
        // No page of the app opens the kitchen display: it is pushed here as a page pushes it.
        await main.PushPageModel<KitchenPageModel>();
        var kitchen = OnScreen<KitchenPageModel>(launcher);
        Device.WaitFor(() => kitchen.IsSettingsVisible && server.Hub.Watching(NotifyTypes.KITCHEN) == 1);
        var departments = launcher.CurrentPage.GetVisualTreeDescendants().OfType<CollectionView>().Single(c => c.SelectionMode == SelectionMode.Multiple);
        departments.SelectedItems.Add(kitchen.Departments.Single(d => d.Perig == "Κουζίνα"));
        kitchen.SettingsOkCommand.Execute(null);
        return kitchen;
    }

    static void LicencesRefused() =>
        Device.WaitFor(() => Dialogs.Showing.SingleOrDefault() is { Title: "Activation", Message: "You have to buy more licenses" });

    [Fact]
    public async Task KitchenList_IsRefusedForWantOfLicences()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OrderFromAnotherDevice(server);

        var kitchen = await OpenKitchen(server, launcher);

        LicencesRefused();
        Assert.Equal([2], kitchen.SelectedDepartments);
        Assert.False(kitchen.IsSettingsVisible);
        Assert.Empty(kitchen.Orders);
    }

    [Fact]
    public async Task KitchenBehindItsLicenceCheck_MarksItemsReady_AndDropsAnOrderSetReady()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var orderNo = await OrderFromAnotherDevice(server);
        var kitchen = await OpenKitchen(server, launcher);
        LicencesRefused();
        Dialogs.Answer("OK");

        // Behind the check: the display is handed the order as the list would have held it.
        var check = server.State.Orders.Single();
        var paper = Mapper.MapKitchenToViewModel([new KitchenLOGAR { Id = check.ID, OrderNo = check.OrderNo, Id_TRAPEZI = 3,
            Items = [.. check.TRANS.Select(t => new KitchenTRANS { Id = t.Id, IdLOGAR = check.ID, IdAPOTH = t.idAPOTH, PERIG = t.perig, POSOT = t.posot })] }]).Single();
        kitchen.Orders.Add(paper);
        kitchen.PaperSelectCommand.Execute(paper);
        Assert.Same(paper, kitchen.SelectedOrder);
        var item = paper.Items.Single();
        kitchen.PlusReadyCommand.Execute(item);

        Device.WaitFor(() => item.Ready == 1);
        Assert.Equal(1m, check.TRANS.Single().kitchenready);
        // The server tells the order changed; fetching it again is refused as the list was.
        LicencesRefused();
        Dialogs.Answer("OK");
        using var counter = new FenleViaProxy(server.BaseUrl, "counter", "test", TimeSpan.FromSeconds(10));
        Assert.Equal("", await counter.SetOrderKitchenReadyAsync(orderNo));
        Device.WaitFor(() => kitchen.Orders.Count == 0);
    }
}

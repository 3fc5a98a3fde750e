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
using static LanvaVel.Tests.SettingsJobTests;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// The self-service jobs: the kiosk, the customer queue monitor, the order status setter and the kitchen
// display, each a device's mode, through the page models the app pushes, against the server stand-in on loopback.
public class KioskJobTests
{
    /// <summary>
    /// The device set in the settings page's mode picker to row <paramref name="mode"/> with its login password, once
    /// <paramref name="before"/> has run, then started again.
    /// </summary>
    static async Task<(FenleViaServerHost Server, AndroidSystem Launcher)> StartIn(int mode, Func<FenleViaServerHost, Task> before = null)
    {
        // With keepsShifts false the check-in step is skipped, so LogIn lands on the main page
        // that OpenSettings starts from.
        var (server, launcher) = await Start(keepsShifts: false);
        // The hook runs before any device logs in, so the mode's page loads the changed seed; a
        // null hook awaits an already completed task.
        await (before?.Invoke(server) ?? Task.CompletedTask);
        var (_, tabs) = OpenSettings(launcher, LogIn(launcher, "1111"));
        // Picker 2 of the General tab is the mode: these tests use row 1 for the kiosk, 2 for the
        // queue monitor, 3 for the kitchen, 4 for the queue's order-status setter and 5 for the
        // order-status setter.
        Controls<Picker>(tabs[0])[2].SelectedIndex = mode;
        // The password entry is hidden until the mode is picked (see the queue-mode settings
        // test), so it is filled second; the restarted device logs in with this password.
        Controls<Entry>(tabs[0])[4].Text = "1111";
        // A new launcher on the same data folder reads the preferences just written, as a
        // restarted device would.
        launcher = AndroidSystem.Start(AndroidDevice.DataFolder);
        // It logs in by itself; the mode's page takes the login page's place.
        Device.WaitFor(() => launcher.NavigationStack is [{ BindingContext: not LoginPageModel }]);
        return (server, launcher);
    }

    /// <summary>Another device sends an order of two pieces of product 21 to table 3; its order number.</summary>
    static async Task<int> OrderFromAnotherDevice(FenleViaServerHost server)
    {
        // The order is placed as user 2, a different user from the tested device, which logs in as
        // user 1.
        using var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" };
        // One line for table 3: product 21, two pieces at 9 each, with fresh guids for the line
        // and for the order.
        Assert.True((await other.DoParag2Async(3, [new ParagItemModel { idAPOTH = 21, sngPOSOT = 2, TIMHM = 9m, guid = Guid.NewGuid().ToString() }],
            new ParagExtraField { OrderGuid = Guid.NewGuid().ToString() })).IsReplyOK);
        // Single() holds only while this is the server's one order, so each test calls this once;
        // counters and the setter's keypad refer to this number.
        return server.State.Orders.Single().OrderNo;
    }

    /// <summary>From the welcome page to the catalogue, in <paramref name="language"/> if one is picked (the page then opens again).</summary>
    static async Task<KioskOrderPageModel> OpenCatalogue(AndroidSystem launcher, string orderType, string language = null)
    {
        var welcome = OnScreen<KioskWelcomePageModel>(launcher);
        // StartOrder runs only after the welcome page has finished loading.
        Device.WaitFor(() => !welcome.IsBusy);
        await welcome.StartOrderCommand.ExecuteAsync(null);
        var languages = OnScreen<KioskLanguagesPageModel>(launcher);
        if (language != null)
        {
            await languages.SetLanguageCommand.ExecuteAsync(language);
            // Picking a language opens the page again with a new model, so this waits for the old
            // model to leave the screen, and the next step looks the model up anew.
            Device.WaitFor(() => launcher.CurrentPage.BindingContext != languages);
        }
        await OnScreen<KioskLanguagesPageModel>(launcher).ShowCatalogueCommand.ExecuteAsync(orderType);
        var catalogue = OnScreen<KioskOrderPageModel>(launcher);
        // The order type chooses the catalogue, whose categories load asynchronously; callers get
        // it only once they are there.
        Device.WaitFor(() => catalogue.RootCategories.Count > 0);
        return catalogue;
    }

    [Fact]
    public async Task KioskOrderPaidByCard_ReachesTheServer_AndTheKioskStartsOver()
    {
        var (server, launcher) = await StartIn(1);
        await using var _ = server;
        // en-US makes prices print as dollars, which the label check below relies on.
        var catalogue = await OpenCatalogue(launcher, "takeout", "en-US");
        await catalogue.CategorySelectedCommand.ExecuteAsync(1);
        // Product 1 in category 1 lists at 2.50 in the take-away catalogue.
        Assert.Equal(2.5m, catalogue.Items.Single(i => i.GetId() == 1).Price);
        await catalogue.ProductSelectCommand.ExecuteAsync(1);

        // The take-away price list's column gives the price; milk (0.30) is ticked, two pieces.
        var product = OnScreen<KioskProductOrderPageModel>(launcher);
        Device.WaitFor(() => product.UnitPrice == 2.5m);
        Assert.Contains("Label: $2.50", AndroidSystem.VisibleTexts(launcher.CurrentPage));
        var extras = launcher.CurrentPage.GetVisualTreeDescendants().OfType<KioskExtrasComponent>().Single();
        Device.WaitFor(() => extras.Extras != null);
        // Extras come grouped; milk is the extra with id 2, whichever group holds it.
        var milk = extras.Extras.SelectMany(g => g).Single(e => e.Id == 2);
        milk.IsChecked = true;
        extras.ExtraCheckCommand.Execute(milk);
        // One piece becomes two.
        product.IncreaseQntCommand.Execute(null);
        await product.AddToCartCommand.ExecuteAsync(null);
        await OnScreen<KioskOrderPageModel>(launcher).ShowCartCommand.ExecuteAsync(null);

        var cart = OnScreen<KioskCartPageModel>(launcher);
        Assert.True(cart.ShowPayments);
        // The card option is chosen through its radio button, whose Value is the payment's name.
        launcher.CurrentPage.GetVisualTreeDescendants().OfType<RadioButton>().Single(r => "card".Equals(r.Value)).IsChecked = true;
        // Returns once the wait popup has seen the invoice paid.
        await cart.SendOrderCommand.ExecuteAsync(null);
        // Seeing the welcome page again shows the kiosk started over.
        OnScreen<KioskWelcomePageModel>(launcher);
        Assert.Empty(cart.KioskService.Cart.Items);
        var check = Assert.Single(server.State.Orders);
        var line = Assert.Single(check.TRANS);
        // Worked numbers: 2.50 plus 0.30 for milk gives a unit price of 2.80, and two pieces give
        // the line total of 5.60.
        Assert.Equal((ServiceTypes.Kiosk, 1, 2m, 2.8m, 5.6m), (check.ServiceType, line.idAPOTH, line.posot, line.timhm, line.telaxia));
        var receipt = Assert.Single(server.State.Receipts);
        var payment = Assert.Single(receipt.Doc.payments);
        // The receipt is completed and paid by card id 2 for the whole 5.60.
        Assert.Equal((ReceiptIssueStatus.Completed, 2, 5.6m), (receipt.Status, payment.CardId, payment.Amount));
    }

    [Fact]
    public async Task KioskProductsDefaultExtra_LeftTicked_GoesIntoTheCart()
    {
        // Before login, the seed marks the second extra of the first category (milk, id 2) as
        // ticked by default; Task.FromResult only wraps the assignment to fit the hook.
        var (server, launcher) = await StartIn(1, s => Task.FromResult(s.State.Seed.Categories[0].Extras[1].ChkDef = true));
        await using var _ = server;
        var catalogue = await OpenCatalogue(launcher, "takeout");
        await catalogue.CategorySelectedCommand.ExecuteAsync(1);
        await catalogue.ProductSelectCommand.ExecuteAsync(1);

        var product = OnScreen<KioskProductOrderPageModel>(launcher);
        var extras = launcher.CurrentPage.GetVisualTreeDescendants().OfType<KioskExtrasComponent>().Single();
        Device.WaitFor(() => product.UnitPrice == 2.5m && extras.Extras != null);
        // The default extra arrives already ticked, without any tap.
        Assert.True(extras.Extras.SelectMany(g => g).Single(e => e.Id == 2).IsChecked);
        await product.AddToCartCommand.ExecuteAsync(null);
        var line = Assert.Single(catalogue.KioskService.Cart.Items);
        // Left as it is, the extra goes into the line: one piece at 2.50 plus 0.30 totals 2.80.
        Assert.Equal((2, 2.8m), (Assert.Single(line.Extras).Id, line.Total));
    }

    [Fact]
    public async Task KioskWithCashOnly_SendsTheOrderWithoutAskingHowToPay()
    {
        // Setup entry 264's list is narrowed from [1, 2] to [1] before login; after that the cart
        // hides the payment choice.
        var (server, launcher) = await StartIn(1, s => Task.FromResult(s.State.Seed.Setup[264] = s.State.Seed.Setup[264].Replace("[1, 2]", "[1]")));
        await using var _ = server;
        var catalogue = await OpenCatalogue(launcher, "eatin");
        // Product 21 goes straight into the cart at 9, one piece, no extras, skipping the product
        // page.
        catalogue.KioskService.Cart.AddItem(server.State.Seed.Products.Single(p => p.id == 21), 1, 9m, []);
        await catalogue.ShowCartCommand.ExecuteAsync(null);

        var cart = OnScreen<KioskCartPageModel>(launcher);
        Assert.False(cart.ShowPayments);
        await cart.SendOrderCommand.ExecuteAsync(null);

        OnScreen<KioskWelcomePageModel>(launcher);
        // No dialog was shown at all, so nothing asked how to pay.
        Assert.Empty(Dialogs.Shown);
        Assert.Equal(21, Assert.Single(Assert.Single(server.State.Orders).TRANS).idAPOTH);
        // No receipt is issued for the order.
        Assert.Empty(server.State.Receipts);
    }

    [Fact]
    public async Task QueueMonitor_ShowsOrdersAsTheirStatusChanges()
    {
        var (server, launcher) = await StartIn(2);
        await using var _ = server;
        var monitor = OnScreen<CustomerQueueMonitorPageModel>(launcher);
        // A watcher count of one means the monitor has subscribed, so the counter's notices below
        // reach it.
        Device.WaitFor(() => monitor.BackgroundImages != null && server.Hub.Watching(NotifyTypes.CUSTOMER_QUEUE_MONITOR) == 1);
        // Background images arrive as URLs under the server's base address.
        Assert.Equal([server.BaseUrl + "images/queue1.png"], monitor.BackgroundImages);
        var orderNo = await OrderFromAnotherDevice(server);

        using var counter = new FenleViaProxy(server.BaseUrl, "counter", "test", TimeSpan.FromSeconds(10));
        // The counter is a separate client; the monitor learns of the queued order only through
        // the hub.
        Assert.Equal("", await counter.AddOrderToCustomerQueueMonitorAsync(orderNo));
        Device.WaitFor(() => monitor.QueuedOrders.SingleOrDefault()?.Status == "Preparing");
        // The queued order shows its number padded to five digits, while the last-order slot still
        // holds "#0" until an order is ready.
        Assert.Equal(("00001", "#0"), (monitor.QueuedOrders[0].OrderNo, monitor.LastOrder.OrderNo));

        Assert.Equal("", await counter.SetOrderKitchenReadyAsync(orderNo));
        // The completion is the last the monitor takes from the notice.
        Device.WaitFor(() => monitor.QueuedOrders.Single().Completed != null);
        // Once ready, the order reads Ready and becomes the last order shown.
        Assert.Equal(("Ready", "00001"), (monitor.QueuedOrders.Single().Status, monitor.LastOrder.OrderNo));
    }

    [Fact]
    public async Task OrderStatusSetter_SetsAnOrderReady_AndCallsAWaiterToItsTable()
    {
        var (server, launcher) = await StartIn(5);
        await using var _ = server;
        var orderNo = await OrderFromAnotherDevice(server);
        // A waiter's device listening for calls.
        var calls = new List<CallWaiterNotification>();
        // A separate notifications client on the hub's port stands in for the waiter's device.
        var waiterDevice = new FenleViaNotifications { Port = server.Hub.Port };
        // Calls arrive on the client's own thread, so both the add and the later read take the
        // lock.
        waiterDevice.OnCallWaiter += call => { lock (calls) calls.Add(call); };
        Assert.True(await waiterDevice.Start("127.0.0.1", 2, "", [NotifyTypes.CALL_WAITER]));
        // Waiting for the subscription keeps the call below from going out before anyone listens.
        Device.WaitFor(() => server.Hub.Watching(NotifyTypes.CALL_WAITER) == 1);

        var setter = OnScreen<OrderStatusSetterPageModel>(launcher);
        setter.KeyboardValue = orderNo.ToString();
        await setter.SetStatusCommand.ExecuteAsync(null);
        // The keypad value is cleared once the status is set.
        Assert.Equal("", setter.KeyboardValue);
        // In this mode the order's line is marked kitchen-ready for both of its two pieces.
        Assert.Equal(2m, server.State.Orders.Single().TRANS.Single().kitchenready);

        setter.KeyboardValue = orderNo.ToString();
        // The answer is queued before the command, because the waiter-choice dialog takes its
        // answer from the queue when it opens.
        Dialogs.Answer("Waiter Nikos");
        await setter.CallWaiterCommand.ExecuteAsync(null);
        // The dialog lists the waiters followed by OK; null buttons are dropped before the
        // comparison.
        Assert.Equal(["Waiter Anna", "Waiter Nikos", "OK"], Dialogs.Shown.Single().Buttons.Where(b => b != null));
        Device.WaitFor(() => { lock (calls) return calls.Count == 1; });
        // The call carries table 3, the table the other device ordered to.
        Assert.Equal(3, calls[0].TableId);
        waiterDevice.Shutdown();
    }

    [Fact]
    public async Task OrderStatusSetterForTheQueue_AddsAnOrderToTheQueueMonitor()
    {
        var (server, launcher) = await StartIn(4);
        await using var _ = server;
        var orderNo = await OrderFromAnotherDevice(server);
        // The queue monitor's device listening.
        var notices = new List<string>();
        // Listens as the queue monitor would and collects each raw notice as UTF-8 text.
        var monitor = new FenleViaNotifications { Port = server.Hub.Port };
        monitor.FenleViaNotificationReceived += (_, e) => { lock (notices) notices.Add(System.Text.Encoding.UTF8.GetString(e.NotificationBuffer)); };
        Assert.True(await monitor.Start("127.0.0.1", 3, "", [NotifyTypes.CUSTOMER_QUEUE_MONITOR]));
        Device.WaitFor(() => server.Hub.Watching(NotifyTypes.CUSTOMER_QUEUE_MONITOR) == 1);

        var setter = OnScreen<OrderStatusSetterPageModel>(launcher);
        setter.KeyboardValue = orderNo.ToString();
        await setter.SetStatusCommand.ExecuteAsync(null);
        Assert.Equal("", setter.KeyboardValue);
        // The status appears in the notice as the quoted string Preparing.
        Device.WaitFor(() => { lock (notices) return notices.SingleOrDefault()?.Contains("\"Preparing\"") == true; });
        // Unlike the plain setter, this mode leaves the line's kitchen-ready count at 0.
        Assert.Equal(0m, server.State.Orders.Single().TRANS.Single().kitchenready);
        monitor.Shutdown();
    }

    /// <summary>
    /// A device in the kitchen mode started after another device's order: its kitchen display's department "Κουζίνα"
    /// picked and confirmed, the list is asked for.
    /// </summary>
    static async Task<(FenleViaServerHost Server, KitchenPageModel Kitchen)> OpenKitchen()
    {
        // With OrderFromAnotherDevice as the hook, the order exists before the kitchen device logs
        // in; its int result is discarded, since the hook is awaited only as a Task.
        var (server, launcher) = await StartIn(3, OrderFromAnotherDevice);
        var kitchen = OnScreen<KitchenPageModel>(launcher);
        // The kitchen opens on its settings, and the hub must count the kitchen subscriber before
        // later change notices can reach it.
        Device.WaitFor(() => kitchen.IsSettingsVisible && server.Hub.Watching(NotifyTypes.KITCHEN) == 1);
        // The departments are the page's only multiple-selection list.
        var departments = launcher.CurrentPage.GetVisualTreeDescendants().OfType<CollectionView>().Single(c => c.SelectionMode == SelectionMode.Multiple);
        departments.SelectedItems.Add(kitchen.Departments.Single(d => d.Perig == "Κουζίνα"));
        // Confirming hides the settings and asks for the list; the server is returned undisposed,
        // and each caller disposes it.
        kitchen.SettingsOkCommand.Execute(null);
        return (server, kitchen);
    }

    /// <summary>
    /// Waits for the activation dialog with the licence message to be the only one showing; callers
    /// answer it with OK before going on.
    /// </summary>
    static void LicencesRefused() =>
        Device.WaitFor(() => Dialogs.Showing.SingleOrDefault() is { Title: "Activation", Message: "You have to buy more licenses" });

    [Fact]
    public async Task KitchenList_IsRefusedForWantOfLicences()
    {
        var (server, kitchen) = await OpenKitchen();
        await using var _ = server;

        LicencesRefused();
        // The picked department is kept as id 2 even though the list was refused.
        Assert.Equal([2], kitchen.SelectedDepartments);
        Assert.False(kitchen.IsSettingsVisible);
        Assert.Empty(kitchen.Orders);
    }

    [Fact]
    public async Task KitchenBehindItsLicenceCheck_MarksItemsReady_AndDropsAnOrderSetReady()
    {
        var (server, kitchen) = await OpenKitchen();
        await using var _ = server;
        LicencesRefused();
        // Dismissing the refusal lets the next LicencesRefused find its dialog as the only one
        // showing.
        Dialogs.Answer("OK");

        // Behind the check: the display is handed the order as the list would have held it.
        var check = server.State.Orders.Single();
        // Maps the server's order to a kitchen paper with the same ids and table 3, carrying each
        // line's product, text and quantity.
        var paper = Mapper.MapKitchenToViewModel([new KitchenLOGAR { Id = check.ID, OrderNo = check.OrderNo, Id_TRAPEZI = 3,
            Items = [.. check.TRANS.Select(t => new KitchenTRANS { Id = t.Id, IdLOGAR = check.ID, IdAPOTH = t.idAPOTH, PERIG = t.perig, POSOT = t.posot })] }]).Single();
        kitchen.Orders.Add(paper);
        // Selecting the paper makes it the current order.
        kitchen.PaperSelectCommand.Execute(paper);
        Assert.Same(paper, kitchen.SelectedOrder);
        var item = paper.Items.Single();
        // One tap marks one piece ready.
        kitchen.PlusReadyCommand.Execute(item);

        Device.WaitFor(() => item.Ready == 1);
        // The server's line counts 1 of its 2 pieces ready.
        Assert.Equal(1m, check.TRANS.Single().kitchenready);
        // The server tells the order changed; fetching it again is refused as the list was.
        LicencesRefused();
        // Dismissed again so that only the display's own state remains to check.
        Dialogs.Answer("OK");
        using var counter = new FenleViaProxy(server.BaseUrl, "counter", "test", TimeSpan.FromSeconds(10));
        // A counter sets the whole order kitchen-ready, and the display drops the paper even
        // though fetches are refused.
        Assert.Equal("", await counter.SetOrderKitchenReadyAsync(check.OrderNo));
        Device.WaitFor(() => kitchen.Orders.Count == 0);
    }

    [Fact]
    public async Task KitchenTapsMergedIntoOneRequest_AllCountOnTheDisplay()
    {
        var (server, kitchen) = await OpenKitchen();
        await using var _ = server;
        LicencesRefused();
        Dialogs.Answer("OK");
        var check = server.State.Orders.Single();
        var paper = Mapper.MapKitchenToViewModel([new KitchenLOGAR { Id = check.ID, OrderNo = check.OrderNo, Id_TRAPEZI = 3,
            Items = [.. check.TRANS.Select(t => new KitchenTRANS { Id = t.Id, IdLOGAR = check.ID, IdAPOTH = t.idAPOTH, PERIG = t.perig, POSOT = t.posot })] }]).Single();
        kitchen.Orders.Add(paper);
        var item = paper.Items.Single();

        // Two quick taps are sent as one request for two ready pieces.
        kitchen.PlusReadyCommand.Execute(item);
        kitchen.PlusReadyCommand.Execute(item);
        // The server reaches 2 of the 2 pieces first, and then the display shows both.
        Device.WaitFor(() => check.TRANS.Single().kitchenready == 2m);
        Device.WaitFor(() => item.Ready == 2m);
    }
}

/*
 * Drives the order, failed-orders and product-search page models through their commands as a
 * waiter would, then checks what the server holds in server.State and what the page models show.
 * Each test starts its own server and app with Start, logs in, and opens a table through
 * OpenOrder. Device.WaitFor polls for results the models produce asynchronously. Dialogs.Answer
 * replies either to a dialog already showing or, when given beforehand, to the next one raised.
 * Changes made to server.State.Seed after login act on a catalogue the device has already
 * downloaded.
 */
using Android.Launcher;
using Android.StandIn;
using FenteTia.Models;
using LanvaVel.Models;
using LanvaVel.PageModels;
using LanvaVel.Pages;
using LanvaVel.ViewModels;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// Taking and sending an order, through the order page's models as the app pushes them, against the
// server stand-in on free loopback ports.
public class OrderJobTests
{
    [Fact]
    public async Task OrderTaken_CatalogueExtrasPluQntPareaCommentsDiscount_SentAsTaken()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");

        // Table 21 is on the yard floor, whose price list is the second column; four orangeades are left.
        var order = OpenOrder(launcher, main, 21, 2);
        // Table 21 reads prices from the second price column, so the sent line for product 20
        // carries 4.0 here, while the search test sees it at 3.5 on table 3.
        Assert.Equal("timhm2", order.CurrentPricelistColumn);
        Assert.Equal((ProductStockStatuses.InStock, ProductStockStatuses.NearEnd), (order.CurrentItems.Single(p => p.id == 10).StockStatus, order.CurrentItems.Single(p => p.id == 11).StockStatus));

        var shown = order.CurrentItems;
        order.SelectCategoryCommand.Execute(order.Categories.First(c => c.Id == 1));
        // The wait compares references: CurrentItems is replaced, not edited, when the new
        // category's products arrive.
        Device.WaitFor(() => order.CurrentItems != shown);
        order.ProductSelectCommand.Execute(order.CurrentItems.First(p => p.id == 1));
        Device.WaitFor(() => order.Extras.CurrentExtras.Count == 2);
        // Much is chosen before the tap, so milk goes on the line as "much", at 0.3 as the sent
        // line shows.
        order.Extras.MuchModifierCommand.Execute(null);
        order.Extras.ExtraCommand.Execute(order.Extras.CurrentExtras.First(e => e.Id == 2));

        order.KeyboardText = "301";
        order.PLUCommand.Execute(null);
        Device.WaitFor(() => order.OrderItems.Count == 2);
        order.QntItemCommand.Execute(null);
        order.PareaItemCommand.Execute(null);
        // A course past the last one (255) is refused, and the popup stays open.
        order.LongPressPiato.Execute(null);
        var course = OnScreen<PopUpPageModel>(launcher);
        course.InputValue = "300";
        course.OkCommand.Execute(null);
        Assert.Equal((byte)2, order.OrderItems[1].PIATO);
        course.CancelCommand.Execute(null);
        OnScreen<OrderPageModel>(launcher);

        // The command is started without awaiting, because it waits for the popup's OK, which is
        // pressed below.
        var commented = order.SetOrderCommentsCommand.ExecuteAsync(null);
        var comments = OnScreen<PopUpPageModel>(launcher);
        comments.InputValue = "χωρίς αλάτι";
        comments.OkCommand.Execute(null);
        await commented;

        // The answer is queued before the discount command so that the discount's choice dialog
        // takes it.
        Dialogs.Answer("Φοιτητική 10%");
        await order.EkptosiCommand.ExecuteAsync(null);

        order.SendOrderCommand.Execute(null);
        OnScreen<MainPageModel>(launcher);
        // The table's check is still open after the send, since timeclose stays null.
        var check = server.State.Orders.Single(o => o.IdTRAP == 21 && o.timeclose == null);
        Assert.Equal("χωρίς αλάτι", check.SXOLIA);
        var lines = check.TRANS.OrderBy(t => t.idAPOTH).ToArray();
        Assert.Equal(2, lines.Length);
        Assert.Equal((1, 1m, 3.0m, 0), (lines[0].idAPOTH, lines[0].posot, lines[0].timhm, lines[0].ypologar));
        Assert.Equal((20, 2m, 4.0m, 1, 2), (lines[1].idAPOTH, lines[1].posot, lines[1].timhm, lines[1].ypologar, lines[1].piato));
        var milk = ((TranstrExtendedModel)lines[0]).Extras.Single();
        Assert.Equal((L10n.Localize("Mutch"), 0.3m), (milk.Modif, milk.FPrice));
        // The discount covers the extra too: (3.0 + 0.3) × 0.9 = 2.97.
        Assert.Equal(Math.Round(3.3m * 0.9m, 2), lines[0].telaxia);
        // Two at 4.0 make 8.0, and 10% off leaves 7.20.
        Assert.Equal(8m * 0.9m, lines[1].telaxia);
    }

    [Fact]
    public async Task DefaultExtraTappedAgainWithAModifier_StaysOnceOnTheLineAndTicked()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        // This is set on the server's seed before the order page opens, so the device loads milk
        // as a default extra, already ticked.
        server.State.Seed.Categories.Single(c => c.Id == 1).Extras.Single(e => e.Id == 2).ChkDef = true;
        var order = OpenOrder(launcher, LogIn(launcher, "1111"), 3, 1);
        order.ProductSelectCommand.Execute(order.CurrentItems.First(p => p.id == 1));
        Device.WaitFor(() => order.Extras.CurrentExtras.Count == 2);
        var milk = order.Extras.CurrentExtras.Single(e => e.Id == 2);
        Assert.True(milk.IsChecked);

        // The default milk tapped goes on the line as "without"; tapped again with "much", it is that instead.
        order.Extras.ExtraCommand.Execute(milk);
        order.Extras.MuchModifierCommand.Execute(null);
        order.Extras.ExtraCommand.Execute(milk);
        // Assert.Same on the single extra shows that the second tap edits the existing extra
        // instead of adding another.
        Assert.Same(milk, Assert.Single(order.Extras.EditingItem.Extras));
        Assert.Equal((L10n.Localize("Mutch"), true), (milk.Modif, milk.IsChecked));
    }

    [Fact]
    public async Task ExtraTickedFreeThenUnticked_TickedAgainCostsItsPrice()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var order = OpenOrder(launcher, LogIn(launcher, "1111"), 3, 1);
        order.ProductSelectCommand.Execute(order.CurrentItems.First(p => p.id == 1));
        Device.WaitFor(() => order.Extras.CurrentExtras.Count == 2);
        var milk = order.Extras.CurrentExtras.Single(e => e.Id == 2);

        // The no-price modifier applies to the tap that follows it, so milk goes on at 0.
        order.Extras.NoPriceModifierCommand.Execute(null);
        order.Extras.ExtraCommand.Execute(milk);
        Assert.Equal(0m, milk.UPrice);
        order.Extras.ExtraCommand.Execute(milk);
        // Unticked and then ticked again without the modifier, milk is back at 0.3.
        order.Extras.ExtraCommand.Execute(milk);
        Assert.Equal((true, 0.3m), (milk.IsChecked, milk.UPrice));
    }

    [Fact]
    public async Task QuickAddWithAutoAddOff_PutsTheLineInTheCart_SendFollowsTheCart()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        App.Model.AppSettings.AutoAddOrderItemSetting = false;
        var order = OpenOrder(launcher, LogIn(launcher, "1111"), 3, 1);
        // The send button is found by its bound command, so its IsEnabled follows that command's
        // can-execute state.
        var send = launcher.CurrentPage.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Command == order.SendOrderCommand);
        Assert.False(send.IsEnabled);

        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 3));
        // With auto-add off, a quick add still puts the line straight into OrderItems.
        Assert.Equal(3, Assert.Single(order.OrderItems).idAPOTH);
        Assert.True(send.IsEnabled);
        // The line deleted, there is nothing to send.
        order.RemoveEditingItemCommand.Execute(order.OrderItems[0]);
        Assert.Empty(order.OrderItems);
        Assert.False(send.IsEnabled);
    }

    /// <summary>The order page for the table, its categories loaded and the category's products on show.</summary>
    static OrderPageModel OpenOrder(AndroidSystem launcher, MainPageModel main, int table, int category)
    {
        // A tap within a second of the last one is dropped: the waiter taps again until the page opens.
        Device.WaitFor(() => { main.TableCommand.Execute(table); return launcher.CurrentPage.BindingContext is OrderPageModel; });
        var order = (OrderPageModel)launcher.CurrentPage.BindingContext;
        // Both the categories and the price column arrive asynchronously after the page shows.
        Device.WaitFor(() => order.Categories?.Count > 0 && order.CurrentPricelistColumn != null);
        // The one order page keeps its model, and with it the products it showed last.
        var shown = order.CurrentItems;
        order.SelectCategoryCommand.Execute(order.Categories.First(c => c.Id == category));
        Device.WaitFor(() => order.CurrentItems != shown);
        return order;
    }

    [Fact]
    public async Task StockShort_ServerAsks_ConfirmedOrderResent_MarksFollow()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        // The stock signature last seen, which lives as long as the app's process, starts afresh.
        FenteTia.Common.RuntimeSettings.OrderRuntimeSettings.StockRemainingSignature = 0;
        var main = LogIn(launcher, "1111");
        var order = OpenOrder(launcher, main, 4, 3);
        Assert.Equal(ProductStockStatuses.NearEnd, order.CurrentItems.Single(p => p.id == 21).StockStatus);
        // Two presses before the add make the quantity 3, as the sent line shows below.
        order.QntItemCommand.Execute(null);
        order.QntItemCommand.Execute(null);
        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 21));

        order.SendOrderCommand.Execute(null);
        // The server answers the send with a question about stock, shown as one dialog that names
        // the short product.
        Device.WaitFor(() => Dialogs.Showing.Count == 1);
        Assert.Contains("Μουσακάς 2", Dialogs.Showing[0].Message);
        // Not sent when the waiter says no: the order stays on the page and nothing is kept for later.
        Dialogs.Answer("Cancel");
        Device.WaitFor(() => !order.IsWorking);
        Assert.Same(order, launcher.CurrentPage.BindingContext);
        Assert.Equal(0, App.Model.NumberFailedOrders);
        Assert.Empty(server.State.Orders);

        // This time the answer is queued before the send, so the confirmation is passed with OK
        // and the order goes through.
        Dialogs.Answer("OK");
        order.SendOrderCommand.Execute(null);
        OnScreen<MainPageModel>(launcher);
        Assert.Equal(3m, server.State.Orders.Single(o => o.IdTRAP == 4).TRANS.Single().posot);
        // The reply told of a new stock: the next order shows none left.
        Assert.Equal(ProductStockStatuses.OutOfStock, OpenOrder(launcher, main, 3, 3).CurrentItems.Single(p => p.id == 21).StockStatus);
    }

    [Fact]
    public async Task RefusedOrder_SavedOnTheDevice_ThenRetriedOrDeleted()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        // The cappuccino leaves the server's catalogue after the device downloaded it: orders for it are refused.
        var cappuccino = server.State.Seed.Products.Single(p => p.id == 3);
        server.State.Seed.Products.Remove(cappuccino);
        // Each send is refused and the order is kept on the device, so both tables end up in the
        // failed list.
        foreach (var table in new[] { 3, 4 })
        {
            var order = OpenOrder(launcher, main, table, 1);
            await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 3));
            Dialogs.Answer(L10n.Localize("OK"));
            order.SendOrderCommand.Execute(null);
            OnScreen<MainPageModel>(launcher);
        }
        // App.Model counts at once; the main page model's copy catches up later, hence the wait.
        Assert.Equal(2, App.Model.NumberFailedOrders);
        Device.WaitFor(() => main.NumberFailedOrders == 2);
        Assert.Empty(server.State.Orders);

        main.btnPendingOrdersCommand.Execute(null);
        var failed = OnScreen<FailedOrderPageModel>(launcher);
        Device.WaitFor(() => failed.FailedOrders.Count == 2);
        // Retried while the server still refuses it: kept, and no longer checked.
        failed.FailedOrders.Single(o => o.idTRAP == 3).IsChecked = true;
        // Two OK answers are queued for the dialogs this retry raises; the wait ends when the
        // failure message has been shown.
        Dialogs.Answer(L10n.Localize("OK"));
        Dialogs.Answer(L10n.Localize("OK"));
        failed.SendOrdersCommand.Execute(null);
        Device.WaitFor(() => !failed.IsWorking && Dialogs.Shown.Any(d => d.Message == L10n.Localize("FailedOrders_OrdersFailed")));
        Assert.Equal((2, false), (failed.FailedOrders.Count, failed.FailedOrders.Any(o => o.IsChecked)));

        // With the cappuccino back in the catalogue, table 3's order is accepted and leaves the
        // list, while table 4's stays.
        server.State.Seed.Products.Add(cappuccino);
        failed.FailedOrders.Single(o => o.idTRAP == 3).IsChecked = true;
        Dialogs.Answer(L10n.Localize("OK"));
        failed.SendOrdersCommand.Execute(null);
        Device.WaitFor(() => failed.FailedOrders.Count == 1 && !failed.IsWorking);
        Assert.Equal(3, server.State.Orders.Single().IdTRAP);

        // With the page's isChecked flag set, delete removes the order left for table 4 without
        // sending it; the server still holds only table 3's.
        failed.isChecked = true;
        failed.DeleteOrdersCommand.Execute(null);
        OnScreen<MainPageModel>(launcher);
        Device.WaitFor(() => main.NumberFailedOrders == 0);
        Assert.Equal(3, server.State.Orders.Single().IdTRAP);
    }

    [Fact]
    public async Task FailedOrderRetriedWithSuccess_LeavesTheListEmpty()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var cappuccino = server.State.Seed.Products.Single(p => p.id == 3);
        server.State.Seed.Products.Remove(cappuccino);
        var order = OpenOrder(launcher, main, 3, 1);
        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 3));
        Dialogs.Answer(L10n.Localize("OK"));
        order.SendOrderCommand.Execute(null);
        OnScreen<MainPageModel>(launcher);
        Device.WaitFor(() => main.NumberFailedOrders == 1);

        server.State.Seed.Products.Add(cappuccino);
        main.btnPendingOrdersCommand.Execute(null);
        var failed = OnScreen<FailedOrderPageModel>(launcher);
        Device.WaitFor(() => failed.FailedOrders.Count == 1);
        failed.isChecked = true;
        Dialogs.Answer(L10n.Localize("OK"));
        failed.SendOrdersCommand.Execute(null);
        Device.WaitFor(() => !failed.IsWorking && server.State.Orders.Count == 1);
        Assert.Empty(failed.FailedOrders);
    }

    [Fact]
    public async Task ServerDown_OneSendKeepsOneFailedOrder_AndSaysSo()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var order = OpenOrder(launcher, main, 3, 1);
        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 1));
        // Only the server's web app stops; the host itself is disposed at the end of the test.
        await server.App.StopAsync();

        Dialogs.Answer(L10n.Localize("OK"));
        order.SendOrderCommand.Execute(null);
        OnScreen<MainPageModel>(launcher);
        Assert.Equal(1, App.Model.NumberFailedOrders);
        // The first dialog reports the order as saved for later, its text ending with the
        // localized message and a full stop.
        Assert.EndsWith(L10n.Localize("Order_TheOrderSavedAndSendLater") + ".", Dialogs.Shown[0].Message);

        // With the failed orders' file unwritable, the order is not said to be saved.
        var file = Directory.GetFiles(AndroidDevice.DataFolder, "failedOrders.json", SearchOption.AllDirectories).Single();
        File.Delete(file);
        // A directory at the file's path makes writing the failed-orders file fail.
        Directory.CreateDirectory(file);
        order = OpenOrder(launcher, main, 3, 1);
        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 1));
        // Cancel is queued for the dialog this failed send raises; the message checked is the last
        // one shown.
        Dialogs.Answer(L10n.Localize("Cancel"));
        order.SendOrderCommand.Execute(null);
        OnScreen<MainPageModel>(launcher);
        Assert.Equal(L10n.Localize("SendOrderFailed"), Dialogs.Shown[^1].Message);
    }

    [Fact]
    public async Task OrderLineEdited_ProductSavedWithItsNewPrice()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var order = OpenOrder(launcher, main, 21, 1);
        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 2));

        order.ReviewItemChangeQntCommand.Execute(order.OrderItems.Single());
        var edit = OnScreen<OrderItemEditPageModel>(launcher);
        edit.EditItem.Description = "Freddo";
        edit.SelectPart("UnitPrice");
        edit.PartText = "4";
        Dialogs.Answer("OK");
        var save = launcher.CurrentPage.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Save");
        save.Command.Execute(null);
        Device.WaitFor(() => Dialogs.Shown.Any(d => d.Message == FenteTia.MultiLang.ActionCompleted));

        var product = server.State.Seed.Products.Single(p => p.id == 2);
        // Only timhm2 takes the new price, because table 21 reads the second column; timhm1 keeps
        // 3.0.
        Assert.Equal(("Freddo", 4m, 3.0m), (product.perig, product.timhm2, product.timhm1));
        await edit.OkCommand.ExecuteAsync(null);
        // OK on the edit page carries the new price back to the line: one item at 4 makes the
        // order sum 4.
        Assert.Equal((4m, 4m), (order.OrderItems.Single().UPrice, order.OrderSum));
    }

    [Fact]
    public async Task ProductSearchedFromTheCatalogue_PickedIntoTheOrder()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var order = OpenOrder(launcher, main, 3, 1);

        launcher.CurrentPage.GetVisualTreeDescendants().OfType<OrderMaster>().First().ShowProductSearchCommand.Execute(null);
        var search = OnScreen<ProductSearchPageModel>(launcher);
        // Typed on the search bar, which searches at each key.
        search.SearchTerm = "σουβ";
        Device.WaitFor(() => search.SearchResults.Count == 1);
        Assert.Equal("Φαγητά", search.SearchResults[0].CategoryDescription);

        search.ResultSelectedCommand.Execute(search.SearchResults.Single());
        // Picking a result returns to the same order page, where the product is added
        // asynchronously.
        OnScreen<OrderPageModel>(launcher);
        Device.WaitFor(() => order.OrderItems.Count == 1);
        Assert.Equal((20, 3.5m, (byte)2), (order.OrderItems[0].idAPOTH, order.OrderItems[0].UPrice, order.OrderItems[0].PIATO));
    }
}

/*
 * Runs the floors map, the tables keypad and a busy table's jobs end to end. OtherWaiterOrders
 * puts lines on a table through a second proxy, and OpenTable logs in and opens that table's
 * lines. Each test then drives the page models and checks the server's State, this device's table
 * states or the local printer's output. Dialog answers are queued on Dialogs before the command
 * that asks, and Type fills the pop-up that an already started command is waiting on. UsePrinter
 * registers a bonded Bluetooth printer as the local one, and Printed and LastPrintedHeight read
 * what it received from the device's capture file.
 */
using Android.Launcher;
using Android.StandIn;
using FenleViaServer;
using FenteTia.Models;
using FenteTia.Proxy;
using LanvaVel.PageModels;
using LanvaVel.ViewModels;
using LanvaVel.Views;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// The floors and tables, and a busy table's jobs, through the page models the app pushes from the launcher's
// start, against the server stand-in on free loopback ports. The pay-off itself is WaiterJobTests'.
public class TableJobTests
{
    /// <summary>Another waiter's device sends these lines (product, quantity, unit price, discount %) to the table, each priced
    /// as the order page sends it: the unit price after the discount.</summary>
    internal static async Task OtherWaiterOrders(FenleViaServerHost server, int tableId, params (int Product, decimal Qnt, decimal Price, decimal Discount)[] lines)
    {
        // The proxy acts as user 2 on a separate device id, so the lines are another waiter's. It
        // is disposed when the method returns.
        using var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" };
        // Each line is sent at its discounted unit price, with the percentage kept beside it. For
        // example, 9.00 at 10% goes out as 9 × (1 − 10/100) = 8.10, while 0% leaves the price
        // unchanged.
        var items = lines.Select(l => new ParagItemModel { idAPOTH = l.Product, sngPOSOT = l.Qnt, TIMHM = l.Price * (1 - l.Discount / 100), EKPTOSH_100 = l.Discount, guid = Guid.NewGuid().ToString() }).ToList();
        Assert.True((await other.DoParag2Async(tableId, items, new ParagExtraField { OrderGuid = Guid.NewGuid().ToString() })).IsReplyOK);
    }

    /// <summary>Logs in and opens the busy table's lines.</summary>
    static TableItemsPageModel OpenTable(AndroidSystem launcher, string password, int tableId)
    {
        var main = LogIn(launcher, password);
        // The main page drops a tap within a second of the last one (or of its start): tap until the table opens.
        for (var until = DateTime.UtcNow.AddSeconds(5); launcher.CurrentPage.BindingContext == main && DateTime.UtcNow < until; Thread.Sleep(300))
            main.TableCommand.Execute(tableId);
        // The loop above stops once the page changes or five seconds pass. The table's lines are
        // then awaited, not just the page.
        var items = OnScreen<TableItemsPageModel>(launcher);
        Device.WaitFor(() => items.Items.Count > 0 && !items.IsWorking);
        return items;
    }

    /// <summary>Types the value on the pop-up the command opened and waits for the command to finish.</summary>
    static async Task Type(AndroidSystem launcher, Task command, string value)
    {
        // The caller has already started the command, and it is waiting on this pop-up, so it can
        // only be awaited after OK.
        var pop = OnScreen<PopUpPageModel>(launcher);
        pop.InputValue = value;
        pop.OkCommand.Execute(null);
        await command;
    }

    /// <summary>A Bluetooth printer bonded with the tablet and set as its local printer.</summary>
    const string PrinterMac = "00:11:22:33:44:55";

    static void UsePrinter()
    {
        // The bonded device and LocalPrinterSetting share one address, which also names the
        // capture file that Printed and LastPrintedHeight read.
        AndroidDevice.Info.BondedBluetoothDevices.Add(new() { Address = PrinterMac, Name = "BT printer", Uuids = { "00001101-0000-1000-8000-00805f9b34fb" } });
        App.Model.AppSettings.LocalPrinterSetting = PrinterMac;
    }

    /// <summary>How many raster images (GS v 0) the local printer has printed.</summary>
    static int Printed()
    {
        var file = AndroidDevice.CaptureFile("bluetooth-" + PrinterMac);
        // With no capture file nothing has printed: the default span is empty and the count stays
        // 0.
        var data = File.Exists(file) ? File.ReadAllBytes(file).AsSpan() : default;
        int count = 0;
        // Each match moves the span past its four marker bytes, so every image is counted once.
        for (int at; (at = data.IndexOf(new byte[] { 0x1D, 0x76, 0x30, 0x00 })) >= 0; data = data[(at + 4)..])
            count++;
        return count;
    }

    /// <summary>The height in dots of the last raster image the local printer has printed.</summary>
    static int LastPrintedHeight()
    {
        var data = File.ReadAllBytes(AndroidDevice.CaptureFile("bluetooth-" + PrinterMac));
        var at = data.AsSpan().LastIndexOf(new byte[] { 0x1D, 0x76, 0x30, 0x00 });
        // The height is the two bytes six and seven past the marker's start, low byte first. For
        // example, bytes 0x40 and 0x01 give 64 + 1 × 256 = 320 dots.
        return data[at + 6] | data[at + 7] << 8;
    }

    [Fact]
    public async Task TablesMap_ShowsEachFloorsTables_InTheStatesTheServerPushes()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        // Floor 1 must be current in both the page model and the graphics view before any table
        // state is checked.
        Device.WaitFor(() => main.CurrentFlat?.Id == 1 && main.tablesView.GetCurrentFlat() == 1);
        Assert.IsType<TablesGraphicsView>(main.tablesView);

        // Nothing on this device asks: the notifications hub pushes each change to the table's view model.
        await OtherWaiterOrders(server, 3, (1, 1, 2.5m, 0));
        // An order turns table 3 Green; a DEPA receipt for it then turns it Blue.
        Device.WaitFor(() => App.Model.Tables[3].State == enumFREE.Green);
        using (var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" })
            Assert.True((await other.ReceiptAsync(new ReceiptModel { TableOrder = TableOrderId.FromTableId(3), ReceiptType = EkdoshType.DEPA })).IsReplyOK);
        Device.WaitFor(() => App.Model.Tables[3].State == enumFREE.Blue);

        await main.SwitchFlatCommand.ExecuteAsync(null);
        // Switching moves both the model and the view to floor 2, whose table 21 is then watched
        // the same way.
        Assert.Equal((2, 2), (main.CurrentFlat.Id, main.tablesView.GetCurrentFlat()));
        await OtherWaiterOrders(server, 21, (1, 1, 2.5m, 0));
        Device.WaitFor(() => App.Model.Tables[21].State == enumFREE.Green);
    }

    [Fact]
    public async Task TablesKeypadTurnedOn_TheMainPageShowsOnlyTheKeypad()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        // The keypad is turned on after login, while the main page still holds the graphics view.
        App.Model.AppSettings.ShowTablesOnKeyboardSetting = true;
        // The tables view is swapped as the main page comes back, and shown the next time it appears.
        for (var i = 0; i < 2; i++)
        {
            // The tap is repeated inside the wait until the order page opens, because the main
            // page can drop a tap.
            Device.WaitFor(() => { main.TableCommand.Execute(5); return launcher.CurrentPage.BindingContext is OrderPageModel; });
            await ((OrderPageModel)launcher.CurrentPage.BindingContext).PopPageCommand.ExecuteAsync(null);
            Device.WaitFor(() => main.tablesView is TablesOnKeyboardView);
        }
        // Exactly one tables view is in the page's visual tree, and it is the keypad the model
        // holds.
        Assert.Same(main.tablesView, Assert.Single(launcher.CurrentPage.GetVisualTreeDescendants().OfType<ITablesView>()));
    }

    [Fact]
    public async Task TablesKeypad_TypedBusyTable_OpensItsLines()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OtherWaiterOrders(server, 3, (1, 2, 2.5m, 0));
        // Here the setting is on before login, so the keypad is the main page's view from its
        // first appearance, with none of the round trips the previous test needs.
        App.Model.AppSettings.ShowTablesOnKeyboardSetting = true;
        var main = LogIn(launcher, "1111");
        var keypad = Assert.IsType<TablesOnKeyboardView>(main.tablesView);
        var keys = keypad.GetVisualTreeDescendants().OfType<Button>().ToList();
        // SendClicked raises the button's click the way a tap would.
        void Press(string key) => ((IButtonController)keys.First(b => b.Text == key)).SendClicked();

        Press("3");
        Assert.Equal("3", keypad.captionTable);
        // Digits build the table caption. OK is pressed repeatedly, like the taps in OpenTable,
        // until the lines page opens.
        for (var until = DateTime.UtcNow.AddSeconds(5); launcher.CurrentPage.BindingContext == main && DateTime.UtcNow < until; Thread.Sleep(300))
            Press("OK");

        var items = OnScreen<TableItemsPageModel>(launcher);
        Device.WaitFor(() => items.Items.Count == 1);
        // The table holds one line of 2 × 2.50 = 5.00.
        Assert.Equal(5m, items.TotalSum);
    }

    [Fact]
    public async Task BusyTableLines_QuantityPriceTreatDiscountExtrasAndDelete_ChangeOnTheServer()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OtherWaiterOrders(server, 3, (1, 2, 2.5m, 0), (20, 1, 3.5m, 0), (21, 1, 9m, 0), (10, 1, 2.5m, 0));
        var items = OpenTable(launcher, "3333", 3);
        // This is the server's one order; its TRANS lines are checked after each change.
        var check = server.State.Orders.Single();
        TransItemViewModel Line(int product) => items.Items.Single(i => i.idAPOTH == product);
        TranstrModel Sent(int product) => check.TRANS.Single(t => t.idAPOTH == product);

        await Type(launcher, items.PosotCommand.ExecuteAsync(Line(1)), "3");
        await Type(launcher, items.PriceCommand.ExecuteAsync(Line(1)), "2");
        Assert.Equal((3m, 6m), (Sent(1).posot, Sent(1).telaxia));

        items.SelectedItems.Add(Line(20));
        await items.KerasmaCommand.ExecuteAsync(null);
        Assert.Equal((0m, 3.5m), (Sent(20).telaxia, Sent(20).ekpt));

        items.SelectedItems.Add(Line(21));
        await Type(launcher, items.EkptosiCommand.ExecuteAsync(null), "10");
        Assert.Equal(8.1m, Sent(21).telaxia);

        // Extras added to a line already sent: Patates (1.50, ticked once) keep the line's 10% off.
        await items.EditItemCommand.ExecuteAsync(Line(21));
        Assert.True(items.IsExtrasVisible);
        // Extra 3 is ticked once, so the line becomes (9.00 + 1.50) × 0.9 = 9.45 and carries that
        // single extra.
        items.Extras.ExtraCommand.Execute(items.Extras.CurrentExtras.Single(e => e.Id == 3));
        await items.OkExtraCommand.ExecuteAsync(null);
        Assert.Equal((3, 9.45m), (Assert.Single(((TranstrExtendedModel)Sent(21)).Extras).Id, Sent(21).telaxia));
        Assert.False(items.IsExtrasVisible);

        items.SelectedItems.Add(Line(10));
        Dialogs.Answer(L10n.Localize("Yes"));
        await items.DeleteCommand.ExecuteAsync(null);
        Assert.DoesNotContain(check.TRANS, t => t.idAPOTH == 10);
        Assert.Equal((3, 6m + 9.45m), (items.Items.Count, items.TotalSum));
    }

    [Fact]
    public async Task BusyTable_SplitPartlyPaidMovedAndClosed()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        // Product 21 is sent at 9.00 with 10% off, so it costs 8.10.
        await OtherWaiterOrders(server, 3, (1, 2, 2.5m, 0), (21, 1, 9m, 10), (20, 1, 3.5m, 0));
        var items = OpenTable(launcher, "3333", 3);
        TransItemViewModel Line(int product) => items.Items.Single(i => i.idAPOTH == product);

        // The moussaka goes to a party of its own, shown alone, and its discounted price is what is paid.
        items.SelectedItems.Add(Line(21));
        await items.SplitItemsCommand.ExecuteAsync(null);
        Assert.True(items.HasParees);
        items.btnPAREAFilterCommand.Execute(null);
        // Two presses of the party filter leave only the new party's line on the list.
        items.btnPAREAFilterCommand.Execute(null);
        Assert.Equal(21, Assert.Single(items.Items).idAPOTH);
        items.SelectAllCommand.Execute(null);
        // Paying part of the table for the shown lines opens payment for 8.10 and that line alone;
        // Cancel returns to the same lines page.
        await items.MerikiEksoflisiCommand.ExecuteAsync(null);
        var pay = OnScreen<PayAndReceiptPageModel>(launcher);
        Device.WaitFor(() => !pay.IsBusy);
        Assert.Equal((8.1m, Line(21).Id), (pay.Total, Assert.Single(pay.InvoiceItems).IdTransTr));
        pay.CancelCommand.Execute(null);
        OnScreen<TableItemsPageModel>(launcher);

        // One more press of the filter shows all three lines again.
        items.btnPAREAFilterCommand.Execute(null);
        Device.WaitFor(() => items.Items.Count == 3 && !items.IsWorking);
        items.SelectedItems.Add(Line(1));
        // The move asks for a destination, answered with table 4's caption. Table 4 gets product
        // 1's line and two lines stay here.
        Dialogs.Answer(App.Model.Tables[4].Caption);
        await items.MoveItemsCommand.ExecuteAsync(null);
        Assert.Equal(1, server.State.Orders.Single(o => o.IdTRAP == 4).TRANS.Single().idAPOTH);
        Assert.Equal(2, items.Items.Count);

        Dialogs.Answer(L10n.Localize("Yes"));
        await items.CloseTableCommand.ExecuteAsync(null);
        OnScreen<MainPageModel>(launcher);
        // Closing frees table 3 on the server while table 4 stays busy, and the freed state then
        // reaches this device.
        Assert.Equal((enumFREE.FREE, enumFREE.Green), (server.State.TableState(3), server.State.TableState(4)));
        Device.WaitFor(() => App.Model.Tables[3].State == enumFREE.FREE);
    }

    [Fact]
    public async Task BusyTable_DraftBillAndReceipt_PrintOnTheLocalPrinter()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OtherWaiterOrders(server, 3, (1, 2, 2.5m, 0), (21, 1, 9m, 0));
        UsePrinter();
        var items = OpenTable(launcher, "3333", 3);

        await items.DraftPrintCommand.ExecuteAsync(null);
        // The draft prints one image and leaves the table Green. DEPA prints a second and turns it
        // Blue, and the receipt prints a third and frees it.
        Assert.Equal((1, enumFREE.Green), (Printed(), server.State.TableState(3)));
        await items.DEPACommand.ExecuteAsync(null);
        Assert.Equal((2, enumFREE.Blue), (Printed(), server.State.TableState(3)));
        await items.ReceiptCommand.ExecuteAsync(null);
        Assert.Equal((3, enumFREE.FREE), (Printed(), server.State.TableState(3)));
        var receipt = Assert.Single(server.State.Receipts);
        // The receipt completes for 2 × 2.50 + 9.00 = 14.00, and no dialog is shown along the way.
        Assert.Equal((ReceiptIssueStatus.Completed, 14m), (receipt.Status, receipt.Doc.Total));
        Assert.Empty(Dialogs.Shown);
    }

    [Fact]
    public async Task TablePaidOff_ConfirmCloseOn_AsksThenBackToTheTables()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OtherWaiterOrders(server, 3, (1, 2, 2.5m, 0));
        App.Model.AppSettings.ConfirmCloseOnPayoffSetting = true;
        var items = OpenTable(launcher, "3333", 3);

        // The queued Yes answers the close question that paying off now asks, after which the
        // tables come back.
        Dialogs.Answer(L10n.Localize("Yes"));
        await items.ReceiptCommand.ExecuteAsync(null);
        Assert.Equal(L10n.Localize("TableOrderState_PaidOffClose"), Assert.Single(Dialogs.Shown).Message);
        OnScreen<MainPageModel>(launcher);
    }

    [Fact]
    public async Task DraftAfterAPartialPayment_ListsOnlyTheUnpaidLines()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OtherWaiterOrders(server, 3, (1, 2, 2.5m, 0), (21, 1, 9m, 0));
        UsePrinter();
        App.Model.AppSettings.ShowChangeSetting = false;
        var items = OpenTable(launcher, "3333", 3);
        items.SelectedItems.Add(items.Items.Single(i => i.idAPOTH == 21));
        await items.MerikiEksoflisiCommand.ExecuteAsync(null);
        var pay = OnScreen<PayAndReceiptPageModel>(launcher);
        Device.WaitFor(() => !pay.IsBusy && pay.SelectedInvoiceType != null);
        await pay.PrintCommand.ExecuteAsync(null);
        Assert.Same(items, OnScreen<TableItemsPageModel>(launcher));
        Device.WaitFor(() => items.Items.Count(i => i.IsEKSOFLIMENO) == 1 && !items.IsWorking);

        // The whole table's draft is the unpaid line's alone.
        items.SelectedItems.Add(items.Items.Single(i => i.idAPOTH == 1));
        await items.DraftPrintCommand.ExecuteAsync(null);
        // Raster height stands for the draft's length, so the selected-line draft and the
        // whole-table draft must come out the same height.
        var unpaidLine = LastPrintedHeight();
        items.SelectedItems.Clear();
        await items.DraftPrintCommand.ExecuteAsync(null);
        Assert.Equal(unpaidLine, LastPrintedHeight());
    }

    [Fact]
    public async Task ReceiptsForAllTables_IssuedAndPrinted_TablesFree()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OtherWaiterOrders(server, 3, (1, 2, 2.5m, 0));
        await OtherWaiterOrders(server, 21, (21, 1, 9m, 0));
        UsePrinter();
        var main = LogIn(launcher, "3333");
        // Table 3 must show as busy on this device before receipts for all tables are asked for.
        Device.WaitFor(() => App.Model.Tables[3].State == enumFREE.Green);

        // The answers are queued in order: the sheet option, the confirmation, then OK on the
        // success message.
        Dialogs.Answer(L10n.Localize("PrintReceiptAll"));
        Dialogs.Answer(L10n.Localize("Yes"));
        Dialogs.Answer(L10n.Localize("OK"));
        await main.btnSettingsCommand.ExecuteAsync(null);

        Assert.Equal(L10n.Localize("MainPage_SuccessPrintReceiptAll"), Dialogs.Shown.Last().Message);
        Assert.Equal(2, Printed());
        // Two receipts complete, 2 × 2.50 = 5.00 for table 3 and 9.00 for table 21, and the
        // printer received two images.
        Assert.Equal([5m, 9m], server.State.Receipts.Where(r => r.Status == ReceiptIssueStatus.Completed).Select(r => r.Doc.Total).Order());
        Assert.Equal((enumFREE.FREE, enumFREE.FREE), (server.State.TableState(3), server.State.TableState(21)));
        Device.WaitFor(() => App.Model.Tables[3].State == enumFREE.FREE);
    }
}

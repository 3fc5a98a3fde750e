/*
 * Pays tables and take-away orders and manages customers through the pay, customers, change and
 * take-away page models, then checks the receipts, orders and customers held in server.State.
 * PayingTable3 is the common start: a second client sends an order for table 3 through
 * FenleViaProxy, then the app logs in as another user and walks from the table's items to its pay
 * page. Card payments go to a payment terminal. The terminal is set up by writing
 * payment-terminal.json in the device's data folder before paying and is read back with
 * PaymentApps.Load.
 */
using System.Text.Json;
using Android.Launcher;
using Android.StandIn;
using FenleViaServer;
using FenteTia.Models;
using FenteTia.Proxy;
using LanvaVel.PageModels;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// Paying with a receipt or an invoice, take-away orders and customers, through the page models the app
// pushes from the launcher's start, against the server stand-in on free loopback ports.
public class PayJobTests
{
    /// <summary>Table 3 holds two moussakas (18.00, 10% off: 16.20) another waiter sent; its pay page is on screen.</summary>
    static async Task<(FenleViaServerHost Server, AndroidSystem Launcher, PayAndReceiptPageModel Pay)> PayingTable3()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        // The other client, logged in as user 2, sends product 21 twice at 8.1, with fresh GUIDs
        // for the line and the order; its reply must be OK.
        using (var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" })
            Assert.True((await other.DoParag2Async(3, [new ParagItemModel { idAPOTH = 21, sngPOSOT = 2, TIMHM = 8.1m, EKPTOSH_100 = 10, guid = Guid.NewGuid().ToString() }],
                new ParagExtraField { OrderGuid = Guid.NewGuid().ToString() })).IsReplyOK);
        LogIn(launcher, "3333").TableCommand.Execute(3);
        var items = OnScreen<TableItemsPageModel>(launcher);
        Device.WaitFor(() => items.Items.Count == 1);
        items.EksoflisiCommand.Execute(null);
        var pay = OnScreen<PayAndReceiptPageModel>(launcher);
        // The pay page loads asynchronously, and a selected invoice type marks it as ready.
        Device.WaitFor(() => !pay.IsBusy && pay.SelectedInvoiceType != null);
        return (server, launcher, pay);
    }

    [Fact]
    public async Task InvoiceForACustomerPickedFromTheList_PaidInCashWithChange()
    {
        var (server, launcher, pay) = await PayingTable3();
        await using var _ = server;

        // The answer is queued for the document-type picker the invoice command opens, and it
        // picks type 2.
        Dialogs.Answer("Τιμολόγιο παροχής");
        pay.InvoiceSelectCommand.Execute(null);
        Device.WaitFor(() => pay.SelectedInvoiceType.Id == 2);
        pay.CustomerSelectCommand.Execute(null);
        var customers = OnScreen<CustomersPageModel>(launcher);
        customers.Filter = "Παπαδ";
        customers.SearchCommand.Execute(null);
        Device.WaitFor(() => customers.Customers.Count == 1);
        // A tap selects the row in the list, whose selection-changed command returns it.
        customers.SelectedCustomer = customers.Customers[0];
        Assert.Same(pay, OnScreen<PayAndReceiptPageModel>(launcher));
        Device.WaitFor(() => pay.SelectedCustomer.id == 2);

        // The cash row: its amount typed over on the keypad.
        pay.SelectedPayment = pay.PaymentTypes.First(p => p.tropEisprType == CreditCard.CreditPaymentType.Cash);
        // Backspace runs until the cash row's amount is empty, so the typed 50 replaces it.
        while (pay.SelectedPayment.AmountString.Length > 0)
            pay.BackspaceCommand.Execute(null);
        pay.NumberCommand.Execute("5");
        pay.NumberCommand.Execute("0");
        // 16.20 is due against 50 typed: the balance is 16.20 - 50 = -33.80 and the change is
        // 33.80.
        Assert.Equal((16.20m, -33.80m, 33.80m), (Math.Round(pay.Total, 2), Math.Round(pay.Balance, 2), Math.Round(pay.Changes, 2)));
        // The print command is not awaited here, because it stays pending while the change window
        // is open.
        var printing = pay.PrintCommand.ExecuteAsync(null);

        // The change window (on by default) opens on the cash paid; the amount given is typed on its keypad.
        OnScreen<DisplayChangePageModel>(launcher);
        var keys = launcher.CurrentPage.GetVisualTreeDescendants().OfType<Button>().ToList();
        // Keys are pressed through IButtonController.SendClicked, as a tap on the button would
        // press them.
        void Press(string key) => ((IButtonController)keys.First(b => b.Text == key)).SendClicked();
        Press("5");
        Press("0");
        Assert.Contains("Label: " + 16.20m.ToString("C2"), AndroidSystem.VisibleTexts(launcher.CurrentPage));
        Assert.Contains("Label: " + 33.80m.ToString("C2"), AndroidSystem.VisibleTexts(launcher.CurrentPage));
        // OK closes the change window and lets the print command finish.
        Press("OK");
        await printing;

        OnScreen<MainPageModel>(launcher);
        var receipt = Assert.Single(server.State.Receipts);
        Assert.Equal(ReceiptIssueStatus.Completed, receipt.Status);
        Assert.Equal((2, "ΤΠΥ", 33.80m), (receipt.Doc.customer.id, receipt.Doc.InvoiceNo.Type, Math.Round(receipt.Doc.ChangesAmount, 2)));
        var cash = Assert.Single(receipt.Doc.payments);
        // The cash payment is recorded at the amount due, 16.20, not the 50 handed over; the 33.80
        // goes in ChangesAmount.
        Assert.Equal((1, 16.20m), (cash.CardId, Math.Round(cash.Amount, 2)));
    }

    [Theory]
    [InlineData(1000, true)]
    [InlineData(5, false)]
    public async Task CardThroughThePaymentApp_WaitPopupSeesItPaidOrDeclined(int cardAvailable, bool paid)
    {
        var (server, launcher, pay) = await PayingTable3();
        await using var _ = server;
        App.Model.AppSettings.PaymentApp = "nbg1155";
        App.Model.AppSettings.PaymentAppTerminalId = "16000001";
        // Available is the terminal's funds: 1000 covers the 16.20 due, and 5 does not.
        File.WriteAllText(Path.Combine(AndroidDevice.DataFolder, "payment-terminal.json"),
            JsonSerializer.Serialize(new PaymentApps.Terminal { Available = cardAvailable }));

        pay.SelectedPayment = pay.PaymentTypes.First(p => p.tropEisprType == CreditCard.CreditPaymentType.Card);
        var printing = pay.PrintCommand.ExecuteAsync(null);
        // The wait popup must appear while the print command is still running.
        Device.WaitFor(() => launcher.CurrentPage is ContentPage { Content: LanvaVel.Views.PosPaymentWaitPopup });
        await printing;

        var receipt = Assert.Single(server.State.Receipts);
        var terminal = PaymentApps.Load();
        if (paid)
        {
            Assert.Equal(ReceiptIssueStatus.Completed, receipt.Status);
            var tx = Assert.Single(terminal.Transactions);
            // The transaction's reference is the receipt's Id as 32 hex digits with no hyphens, in
            // upper case.
            Assert.Equal((16.20m, receipt.Id.ToString("N").ToUpperInvariant()), (tx.Amount, tx.Reference));
            Assert.True(receipt.PosResult.Success);
            // Paid in full, table 3 is free again on the server.
            Assert.Equal(enumFREE.FREE, server.State.TableState(3));
            OnScreen<MainPageModel>(launcher);
        }
        else
        {
            Assert.Equal(ReceiptIssueStatus.Failed, receipt.Status);
            Assert.Empty(terminal.Transactions);
            Assert.Contains("insufficient funds", receipt.PosResult.Error);
            var items = OnScreen<TableItemsPageModel>(launcher);
            // When the card is declined, the app returns to the table's items with the whole 16.20
            // still due.
            Device.WaitFor(() => items.RemainingSum == 16.20m);
        }
    }

    [Fact]
    public async Task TakeAwayOrderSentAsAPacket_PaidAndANewOrderStarts()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        // The change window is off, so the print command below can be awaited directly.
        App.Model.AppSettings.ShowChangeSetting = false;
        // Sorted by name, the cappuccino is still listed for take-away, though not for the tables.
        App.Model.AppSettings.ProductsOrderingSetting = 2;
        server.State.Seed.Products.Single(p => p.id == 3).ShowPPC = false;
        var main = LogIn(launcher, "3333");

        // The settings command shows a menu dialog, and the queued Take Away answer picks that
        // button.
        Dialogs.Answer("Take Away");
        main.btnSettingsCommand.Execute(null);
        Assert.Contains("Take Away", Dialogs.Shown.Last().Buttons);
        var togo = OnScreen<TogoPageModel>(launcher);
        var order = togo.CurrentOrder;
        Device.WaitFor(() => order.Categories?.Count > 0);
        order.SelectCategoryCommand.Execute(order.Categories.First(c => c.Id == 1));
        Device.WaitFor(() => order.CurrentItems?.Count > 0);
        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 3));
        Dialogs.Answer("Φοιτητική 10%");
        await order.EkptosiCommand.ExecuteAsync(null);
        // 3.15 is the cappuccino after the 10% discount, so it is listed at 3.50.
        Assert.Equal(3.15m, order.OrderSum);
        togo.PacketCommand.Execute(null);

        var pay = OnScreen<PayAndReceiptPageModel>(launcher);
        Device.WaitFor(() => !pay.IsBusy && pay.SelectedInvoiceType != null);
        Assert.Equal(3.15m, pay.Total, 2);
        await pay.PrintCommand.ExecuteAsync(null);

        Assert.Same(togo, OnScreen<TogoPageModel>(launcher));
        // One order sits in ParkedOrders and it is not the one just paid; a fresh, empty order is
        // now current.
        Assert.NotSame(order, Assert.Single(togo.ParkedOrders));
        Assert.Empty(togo.CurrentOrder.OrderItems);
        var check = Assert.Single(server.State.Orders);
        Assert.Equal((ServiceTypes.TakeAway, 3), (check.ServiceType, Assert.Single(check.TRANS).idAPOTH));
        var receipt = Assert.Single(server.State.Receipts);
        // The receipt points to the take-away check through idlogar and is issued under the
        // fast-retail program.
        Assert.Equal((ReceiptIssueStatus.Completed, ProgramType.FastRetail, check.ID), (receipt.Status, receipt.Doc.program, receipt.Doc.idlogar));
    }

    [Fact]
    public async Task CustomerAddedFromTheVatRegistryAndEdited_IsSavedAndPicked()
    {
        var (server, launcher, pay) = await PayingTable3();
        await using var _ = server;
        pay.CustomerSelectCommand.Execute(null);
        var customers = OnScreen<CustomersPageModel>(launcher);
        // The test waits until every seeded customer is listed before adding one.
        Device.WaitFor(() => customers.Customers.Count == server.State.Seed.Customers.Count);

        customers.AddNewCommand.Execute(null);
        customers.SelectedCustomer.afm = "094019245";
        // Looking up the VAT number fills the name and, as the save below shows, the address; the
        // phone is then typed over the result.
        customers.SearchCustomerOnlineCommand.Execute(null);
        Device.WaitFor(() => customers.SelectedCustomer.lastname == "ΕΤΑΙΡΕΙΑ ΔΟΚΙΜΩΝ Α.Ε." && !customers.IsBusy);
        customers.SelectedCustomer.phone1 = "2109999999";
        customers.SaveEditingCommand.Execute(null);
        Device.WaitFor(() => !customers.IsEditing);

        var saved = server.State.Seed.Customers.Single(c => c.afm == "094019245");
        Assert.Equal(("Πανεπιστημίου 5", "2109999999"), (saved.address, saved.phone1));
        // After the save, the list shows only the new customer.
        Assert.Equal(saved.id, Assert.Single(customers.Customers).id);
        // The tap comes well after the half second the list lets pass once the save cleared its selection.
        await Task.Delay(1500);
        customers.SelectedCustomer = customers.Customers[0];
        Assert.Same(pay, OnScreen<PayAndReceiptPageModel>(launcher));
        Device.WaitFor(() => pay.SelectedCustomer.id == saved.id);
    }

    [Fact]
    public async Task CustomerForm_AVatNumberIsNeeded_UnknownToTheRegistryOrTaken()
    {
        var (server, launcher, pay) = await PayingTable3();
        await using var _ = server;
        pay.CustomerSelectCommand.Execute(null);
        var customers = OnScreen<CustomersPageModel>(launcher);
        customers.AddNewCommand.Execute(null);
        var typed = customers.SelectedCustomer;

        customers.SaveEditingCommand.Execute(null);
        customers.SearchCustomerOnlineCommand.Execute(null);
        // Both save and the online lookup refuse the empty VAT number, each with its own dialog.
        Device.WaitFor(() => Dialogs.Showing.Count == 2);
        Assert.All(Dialogs.Showing, d => Assert.Equal(L10n.Localize("YouMustProvideVatId"), d.Message));
        Dialogs.Answer("ΟΚ");
        Dialogs.Answer("ΟΚ");

        typed.afm = "123456789";
        customers.SearchCustomerOnlineCommand.Execute(null);
        Device.WaitFor(() => !customers.IsBusy);
        // A number the lookup does not know leaves the form as it is, with the same object still
        // selected.
        Assert.Same(typed, customers.SelectedCustomer);

        typed.afm = "094014201";
        // This number is already taken, so save is refused with a dialog that names it.
        customers.SaveEditingCommand.Execute(null);
        Device.WaitFor(() => Dialogs.Showing.Count == 1);
        Assert.Contains("094014201", Dialogs.Showing[0].Message);
        Dialogs.Answer("OK");
        Assert.True(customers.IsEditing);
        // The form stays open and no customer is added: the seed still holds its 2.
        Assert.Equal(2, server.State.Seed.Customers.Count);
    }

    [Fact]
    public async Task CustomerList_LoadMoreStaysWhileAFullPageComes_UntilTheLastCustomer()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        for (var i = 0; i < 250; i++)
            server.State.Seed.Customers.Add(new Customer { id = 100 + i, lastname = $"Pelatis {i:000}", afm = $"8{i:00000000}" });
        // The customers page is opened straight from the main page, with no pay page underneath.
        await LogIn(launcher, "3333").PushPageModel<CustomersPageModel>();
        var customers = OnScreen<CustomersPageModel>(launcher);
        Device.WaitFor(() => customers.Customers.Count == 100 && customers.IsLoadMoreVisible);

        customers.LoadMoreCommand.Execute(null);
        // Pages come in hundreds, and a full page of 100 keeps Load more shown.
        Device.WaitFor(() => customers.Customers.Count == 200 && !customers.IsBusy);
        Assert.True(customers.IsLoadMoreVisible);
        customers.LoadMoreCommand.Execute(null);
        // The third page brings only 52, fewer than a full page, so Load more hides.
        Device.WaitFor(() => customers.Customers.Count == 252 && !customers.IsBusy);
        Assert.False(customers.IsLoadMoreVisible);

        // The server gone, a search says so and the list shows no customer.
        await server.App.StopAsync();
        Dialogs.Answer("OK");
        customers.SearchCommand.Execute(null);
        Device.WaitFor(() => Dialogs.Shown.Count == 1 && !customers.IsBusy);
        Assert.Empty(customers.Customers);
    }

    [Fact]
    public async Task ReceiptNotIssued_ServerGone_TheWaiterIsTold()
    {
        var (server, launcher, pay) = await PayingTable3();
        await using var _ = server;
        App.Model.AppSettings.PaymentApp = "nbg1155";
        pay.SelectedPayment = pay.PaymentTypes.First(p => p.tropEisprType == CreditCard.CreditPaymentType.Card);
        // The server stops after the card row is chosen, so issuing the receipt fails.
        await server.App.StopAsync();

        Dialogs.Answer("OK");
        await pay.PrintCommand.ExecuteAsync(null);
        // Exactly one dialog is shown, and the app stays on the pay page.
        Assert.Single(Dialogs.Shown);
        Assert.Same(pay, OnScreen<PayAndReceiptPageModel>(launcher));
    }
}

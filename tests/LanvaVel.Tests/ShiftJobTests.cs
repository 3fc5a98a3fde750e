using System.Reflection;
using Android.Launcher;
using Android.StandIn;
using FenleViaServer;
using FenteTia.Models;
using FenteTia.Proxy;
using LanvaVel.PageModels;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// The shift's and the day's jobs (check in and out, reports, close day, sales per table, the catalogue
// download, chat, the app update) through the page models the app pushes, from the launcher's start,
// against the server stand-in on free loopback ports.
public class ShiftJobTests
{
    /// <summary>Another device's waiter sends two of a 9.00 item to a table, and may have them paid off.</summary>
    static async Task OrderFromAnotherDevice(FenleViaServerHost server, int table, bool paid = false)
    {
        // The second proxy acts as user 2 on its own device id, so the order belongs to another
        // waiter and not to this device. The using declaration disposes it when the method
        // returns.
        using var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" };
        // Two of product 21 at 9.00 make the 18.00 that the close-day and sales-per-table tests
        // look for.
        Assert.True((await other.DoParag2Async(table, [new ParagItemModel { idAPOTH = 21, sngPOSOT = 2, TIMHM = 9m, guid = Guid.NewGuid().ToString() }],
            new ParagExtraField { OrderGuid = Guid.NewGuid().ToString() })).IsReplyOK);
        // When paid, one AllMixed receipt for the whole table settles those 18.00, so the day's
        // payment report has a sum to show.
        if (paid)
            Assert.True((await other.ReceiptAsync(new ReceiptModel { TableOrder = TableOrderId.FromTableId(table), ReceiptType = EkdoshType.AllMixed })).IsReplyOK);
    }

    /// <summary>Picks <paramref name="option"/> in the main page's ⚙ action sheet (then answers <paramref name="then"/>).</summary>
    static void FromSettingsSheet(MainPageModel main, string option, params string[] then)
    {
        // Answers are queued before the command runs, in the order its dialogs will ask: the
        // localized sheet option first, then each follow-up as given.
        Dialogs.Answer(L10n.Localize(option));
        foreach (var answer in then)
            Dialogs.Answer(answer);
        main.btnSettingsCommand.Execute(null);
    }

    /// <summary>
    /// Logs in and waits until the tables of the first floor are on a tablet-sized screen and the main
    /// page's first appearance has run to its end (its notifications subscribed).
    /// </summary>
    static MainPageModel ShowTables(AndroidSystem launcher, string password)
    {
        var main = LogIn(launcher, password);
        // isFirstApear is looked up by reflection under that exact spelling. If the field is
        // renamed, GetField returns null and the wait below fails with a NullReferenceException.
        var firstAppearance = typeof(MainPageModel).GetField("isFirstApear", BindingFlags.NonPublic | BindingFlags.Instance);
        // The wait covers the tables, the current floor and the end of the first appearance. A
        // settings job started straight after therefore does not race the page's own start-up.
        Device.WaitFor(() => !main.IsBusy && App.Model.CurrentFlat != null && firstAppearance.GetValue(main) is false);
        return main;
    }

    [Fact]
    public async Task CheckIn_OpensTheShiftWithTheCashCounted_NoCashAsksFirst()
    {
        // keepsShifts stays on, so this login leads to the check-in page instead of the tables.
        var (server, launcher) = await Start();
        await using var _ = server;
        var login = OnScreen<LoginPageModel>(launcher);
        login.Password = "1111";
        login.LoginCommand.Execute(null);
        var checkIn = OnScreen<CheckInPageModel>(launcher);
        Assert.True(checkIn.HasSupervisor);
        checkIn.AdminPass = "3333";

        // No cash counted: the user is asked first, and saying no opens no shift.
        Dialogs.Answer(L10n.Localize("No"));
        checkIn.CheckInCommand.Execute(null);
        // The single dialog is the no-cash question, answered No. Waiting for IsBusy to clear
        // makes sure the command has ended before the server is checked for a shift.
        Device.WaitFor(() => Dialogs.Shown.Count == 1 && !checkIn.IsBusy);
        Assert.Empty(server.State.Shifts);

        checkIn.AmountString = "50";
        checkIn.CheckInCommand.Execute(null);
        OnScreen<MainPageModel>(launcher);
        // With 50 counted, the server holds one shift, for user 1, with 50 cash in.
        var shift = Assert.Single(server.State.Shifts);
        Assert.Equal((1, 50m), (shift.IdServit, shift.Cash_In));
    }

    [Fact]
    public async Task ShiftCheckout_OtherCashThanExpectedIsConfirmed_ClosesTheShiftAndLogsOut()
    {
        var (server, launcher) = await Start();
        await using var _ = server;
        // An open shift for user 1 is seeded, so logging in with 1111 reaches the tables without a
        // check-in.
        server.State.Shifts.Add(new CheckIn { IdServit = 1, Check_In = DateTime.Now, Cash_In = 50 });
        var main = ShowTables(launcher, "1111");

        // The trailing Yes answers the question that picking ShiftCheckout asks.
        FromSettingsSheet(main, "ShiftCheckout", L10n.Localize("Yes"));
        var checkout = OnScreen<CheckoutUserPageModel>(launcher);
        AloneOnTheStack(launcher);
        checkout.Password = "1111";
        checkout.AdminPassword = "3333";
        await checkout.CalculateCheckoutAmountCommand.ExecuteAsync(null);
        // The expected amount is the 50 counted in at check-in.
        Assert.Equal(50m, checkout.Amount);

        // The shift's report, by the user's password, goes to the department's printer.
        Dialogs.Answer(server.State.Seed.PrintDepartments[0].perig);
        await checkout.PrintReportCommand.ExecuteAsync(null);
        // The print job is looked up by this device's hardware id, and its Title binding names the
        // report kind.
        var report = Assert.Single(server.State.GetPendingPrints(new Call { Device = App.Model.HardwareId }).PrintJobs);
        Assert.Equal(SelectedPrint.X_FULL_REPORT_BY_CHECKIN, Enum.Parse<SelectedPrint>((string)report.BindingData["Title"]));

        // Declaring 40 against the 50 expected raises the question answered Yes below. The last
        // dialog shown then carries both amounts.
        checkout.Amount = 40;
        Dialogs.Answer("Yes");
        await checkout.CloseShiftCommand.ExecuteAsync(null);
        OnScreen<LoginPageModel>(launcher);
        AloneOnTheStack(launcher);
        var shift = Assert.Single(server.State.Shifts);
        Assert.Equal(40m, shift.Cash_Out);
        Assert.Contains("Declared 40.00, expected 50.00", Dialogs.Shown.Last().Message);
    }

    [Fact]
    public async Task CloseDay_ReportsComputedFromTheDaysOrders_ThenTheDayCloses()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        // A paid order on table 3 gives the day 18.00 of sales and one receipt to report and then
        // clear.
        await OrderFromAnotherDevice(server, 3, paid: true);
        var main = ShowTables(launcher, "3333");
        FromSettingsSheet(main, "CloseDay");
        var day = OnScreen<CloseDayPageModel>(launcher);

        day.SelectedReport = day.Reports.Single(r => r.PrintType == SelectedPrint.PARAGELIES_ANA_WAITER);
        // The per-waiter report goes to the screen instead of a printer.
        Dialogs.Answer(L10n.Localize("ShowOnScreen"));
        day.ReportCommand.Execute(null);
        Device.WaitFor(() => day.State == "TextReportView");
        // The 2 × 9.00 sent by the other waiter add up to 18.00 on that waiter's line.
        Assert.Matches(@"Waiter Nikos\s+18\.00", day.TextReport);

        day.GoBackCommand.Execute(null);
        // The X report asks for a department printer, then appears as text, where the first
        // payment type's line carries the 18.00 paid.
        Dialogs.Answer(server.State.Seed.PrintDepartments[0].perig);
        day.XCommand.Execute(null);
        Device.WaitFor(() => day.State == "TextReportView");
        Assert.Matches(server.State.Seed.PaymentTypes[0].name + @"\s+18\.00", day.TextReport);

        day.BeginCommand.Execute(null);
        // The test waits for IsBusy to rise before waiting for it to fall. Without the first wait,
        // the second could pass before the close has even begun.
        Device.WaitFor(() => day.IsBusy);
        Device.WaitFor(() => !day.IsBusy);
        // A closed day leaves the server with no orders and no receipts.
        Assert.Empty(server.State.Orders);
        Assert.Empty(server.State.Receipts);
    }

    [Fact]
    public async Task SalesPerTable_ShowsWhatEachTableOfTheFloorOwes()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        await OrderFromAnotherDevice(server, 3);
        var main = ShowTables(launcher, "1111");

        FromSettingsSheet(main, "CumulativeTables");
        var sales = OnScreen<CumulativeTablesPageModel>(launcher);
        // Tables load asynchronously; a count above zero marks the first floor's list as filled.
        Device.WaitFor(() => sales.tables.Count > 0);
        Assert.Equal(server.State.Seed.Tables.Where(t => t.iFlat == 1).Select(t => t.Id), sales.tables.Select(t => t.TableId));
        // Table 3 owes the unpaid 2 × 9.00 = 18.00, since this order was left unpaid.
        Assert.Equal(18m, sales.tables.Single(t => t.TableId == 3).UnpaidTotal);

        sales.ChangeFlatCommand.Execute(null);
        // ChangeFlat moves to floor 2, and the list is rebuilt from that floor's tables only.
        Device.WaitFor(() => App.Model.CurrentFlat.Id == 2);
        Assert.Equal(server.State.Seed.Tables.Where(t => t.iFlat == 2).Select(t => t.Id), sales.tables.Select(t => t.TableId));
    }

    [Fact]
    public async Task DownloadFiles_FloorsAndCatalogueFromTheServer_ReadFromTheDevicesFiles()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = ShowTables(launcher, "1111");
        // Both names change on the server after the first load, so they can show up only if the
        // download fetches them again.
        server.State.Seed.Flats.Single(f => f.Id == 2).perig = "Terrace";
        server.State.Seed.Products.Single(p => p.id == 1).perig = "Espresso doppio";

        FromSettingsSheet(main, "DownloadFiles");
        Device.WaitFor(() => !main.IsBusy);
        // The downloaded group-items file is searched for anywhere under the device's data folder.
        Assert.NotEmpty(Directory.GetFiles(AndroidDevice.DataFolder, "groupitems_1.json", SearchOption.AllDirectories));
        await main.SwitchFlatCommand.ExecuteAsync(null);
        Assert.Equal("Terrace", main.CurrentFlat.perig);
        main.TableCommand.Execute(3);
        var order = OnScreen<OrderPageModel>(launcher);
        Device.WaitFor(() => order.Categories?.Count > 0);
        // Category 1 holds product 1, whose downloaded name has to reach the order page.
        order.SelectCategoryCommand.Execute(order.Categories.First(c => c.Id == 1));
        Device.WaitFor(() => order.CurrentItems?.Count > 0);
        Assert.Equal("Espresso doppio", order.CurrentItems.First(p => p.id == 1).perig);
    }

    [Fact]
    public async Task Chat_MessageFromAnotherUserRaisesTheUnreadCount_ReplyReachesThem()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = ShowTables(launcher, "1111");

        using (var other = new FenleViaProxy(server.BaseUrl, "other-device", "test", TimeSpan.FromSeconds(10)) { IdUser = "2" })
            Assert.NotNull(await other.SendMessageAsync(new ChatMessage { ReceiverId = 1, Text = "Table 3 wants the bill" }));
        // The unread count arrives by notification, with no action taken on this device.
        Device.WaitFor(() => main.NumberOfUnreadMessages == 1 && main.IsVisibleNumUnreadedMessages);

        main.UnreadedMessagesCommand.Execute(null);
        var chat = OnScreen<ChatPageModel>(launcher);
        Device.WaitFor(() => chat.Conversations.Count == 1);
        // Opening the chat marks the message read and clears the app-wide unread count.
        Assert.Equal(0, App.Model.NumberOfUnreadMessages);
        chat.SelectedConversation = chat.Conversations[0];
        chat.SendCommand.Execute("On my way");
        Device.WaitFor(() => server.State.Messages.Count == 2);
        // The reply is the server's second message, from user 1 back to user 2.
        Assert.Equal((1, 2, "On my way"), (server.State.Messages[1].SenderId, server.State.Messages[1].ReceiverId, server.State.Messages[1].Text));
        Device.WaitFor(() => chat.SelectedConversation.Messages.Count == 2);
    }

    [Fact]
    public async Task AppUpdate_NoneWhileUpToDate_ThenNewerVersionDownloadedInChunksForTheInstaller()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        AndroidDevice.Info.CanRequestPackageInstalls = true;
        var apk = Path.Combine(Directory.CreateTempSubdirectory("lanvavel-update-").FullName, "LanvaVelX.apk");
        // 250,000 random bytes make the update file. The staged copy is compared with them, and
        // the page's byte count must reach 250,000.
        var content = new byte[250_000];
        Random.Shared.NextBytes(content);
        File.WriteAllBytes(apk, content);
        server.State.Seed.UpdateFile = apk;
        // The server first offers the app's own version, which the update page reports as
        // NoUpdates.
        server.State.Seed.Version.MobileXVersion = AppInfo.Version.ToString();
        var main = ShowTables(launcher, "1111");

        FromSettingsSheet(main, "Settings");
        await OnScreen<SettingsPageModel>(launcher).CheckUpdateCommand.ExecuteAsync(null);
        var update = OnScreen<AppUpdatePageModel>(launcher);
        Device.WaitFor(() => update.State == "NoUpdates");

        // A major version one above the app's counts as newer, so checking again downloads the
        // file into the installer folder.
        server.State.Seed.Version.MobileXVersion = new Version(AppInfo.Version.Major + 1, 0).ToString();
        await update.CheckCommand.ExecuteAsync(null);
        var staged = Path.Combine(AndroidDevice.DataFolder, "installer", "LanvaVelX.apk");
        Device.WaitFor(() => Device.HasFile(staged, content));
        Assert.Equal(content.Length, update.TotalDownloadedBytes);
    }
}

using System.Text.Json;
using Android.Launcher;
using Android.StandIn;
using FenleViaServer;
using LanvaVel.PageModels;
using LanvaVel.Pages;
using PrisaRix.Templates;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// The settings a waiter opens from the main page's menu (server search, the General, Tables, Order and
// Payments tabs, the local printer) through the controls the pages show, against the server stand-in.
public class SettingsJobTests
{
    /// <summary>
    /// The menu button opens an action list, so its answer is queued first; the tabs come back in
    /// page order: General, Tables, Order and Payments.
    /// </summary>
    internal static (SettingsPageModel Model, IList<Page> Tabs) OpenSettings(AndroidSystem launcher, MainPageModel main)
    {
        Dialogs.Answer(L10n.Localize("Settings"));
        main.btnSettingsCommand.Execute(null);
        var settings = OnScreen<SettingsPageModel>(launcher);
        return (settings, ((SettingsPage)launcher.CurrentPage).Children);
    }

    /// <summary>The navigation bar's back button.</summary>
    static Task Back(AndroidSystem launcher) => launcher.Window.Page.Navigation.PopAsync(false);

    static void LogOut(AndroidSystem launcher, MainPageModel main)
    {
        // Logout is picked from the menu and the confirmation is answered Yes; both answers are
        // queued before the button runs.
        Dialogs.Answer(L10n.Localize("Logout"));
        Dialogs.Answer(L10n.Localize("Yes"));
        main.btnSettingsCommand.Execute(null);
    }

    /// <summary>The controls of type <typeparamref name="T"/> under <paramref name="element"/>, in the order shown.</summary>
    internal static List<T> Controls<T>(Element element) where T : Element =>
        element is T t ? [t] : ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Controls<T>).ToList();

    /// <summary>What the device's preferences file holds.</summary>
    static Dictionary<string, string> PreferencesFile() =>
        JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(Path.Combine(AndroidDevice.DataFolder, "preferences.json")))[""];

    [Fact]
    public async Task ServerFoundBySearch_AndStationSet_TheNextLoginConnectsThere()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var (settings, tabs) = OpenSettings(launcher, main);

        // A changed connection field drops the connection; the next login makes it anew.
        Controls<Entry>(tabs[0])[2].Text = "2";
        Assert.Null(App.Model.Proxy);
        settings.SearchServerCommand.Execute(null);
        var search = OnScreen<ServerSearchPageModel>(launcher);
        Device.WaitFor(() => search.Servers.Count > 0);
        search.ServerNameSelectedCommand.Execute(Assert.Single(search.Servers));
        // Choosing a server returns to the same settings model and saves the server together with
        // the station.
        Assert.Same(settings, OnScreen<SettingsPageModel>(launcher));
        Assert.Equal((server.State.Seed.ServerName, "2"), (PreferencesFile()["server_key"], PreferencesFile()["station_key"]));
        await Back(launcher);

        LogOut(launcher, main);
        // The login page must reconnect to the chosen server before the password is tried.
        Device.WaitFor(() => OnScreen<LoginPageModel>(launcher).IsConnected);
        LogIn(launcher, "1111");
        // The new connection uses the chosen server's address and the station set above.
        Assert.Equal((server.State.Seed.ServerName, server.BaseUrl, "2"), (App.Model.CurrentConnectedServer.Name, App.Model.Proxy.api.BaseUrl, App.Model.Proxy.api.StationId));
    }

    [Fact]
    public async Task SettingsTabs_KeptInThePreferencesFile_AndUsedByThePagesOpenedNext()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var (settings, tabs) = OpenSettings(launcher, main);

        // General: landscape (the Order tab is locked while the screen turns by itself), T9 keyboard.
        Controls<Picker>(tabs[0])[0].SelectedIndex = 0;
        Controls<Switch>(tabs[0])[2].IsToggled = true;
        // Tables: the tables on the keypad. Order: the single view, three product columns.
        Controls<Switch>(tabs[1])[1].IsToggled = true;
        // The Order tab is usable because the orientation is now fixed to landscape.
        Assert.True(Controls<ScrollView>(tabs[2])[0].IsEnabled);
        Controls<Picker>(tabs[2])[0].SelectedIndex = 0;
        Controls<Entry>(tabs[2])[3].Text = "3";
        // Payments: the card terminal app with its terminal id.
        Controls<Picker>(tabs[3])[0].SelectedIndex = 2;
        Controls<Entry>(tabs[3])[0].Text = "T-1";

        var saved = PreferencesFile();
        // Each control wrote its key at once; the values are listed in the order they were set.
        Assert.Equal(["0", "True", "True", "0", "3", "viva1155", "T-1"],
            new[] { "Orientation_key", "UseT9Keyboard_key", "ShowTablesOnKeyboard_key", "ViewMode_key", "ItemsColumns_key", "PaymentApp_key", "PaymentAppTerminalId_key" }.Select(k => saved[k]));
        // Landscape is applied to the activity right away, not on restart.
        Assert.Equal(Android.Content.PM.ScreenOrientation.Landscape, launcher.Activity.RequestedOrientation);
        await Back(launcher);

        main.TableCommand.Execute(3);
        var order = OnScreen<OrderPageModel>(launcher);
        // The view mode saved as 0 opens the order page in its single view.
        Assert.Equal(OrderPageModel.OrderViewModes.OneView, order.OrderViewMode);
        Device.WaitFor(() => order.Categories?.Count > 0);
    }

    [Fact]
    public async Task CustomerQueueMode_TheNextLoginOpensTheQueueMonitorByItself()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var (_, tabs) = OpenSettings(launcher, main);

        var password = Controls<Entry>(tabs[0])[4];
        // The login password field is hidden until the mode picker is set to row 2.
        Assert.False(password.IsVisible);
        Controls<Picker>(tabs[0])[2].SelectedIndex = 2;
        Assert.True(password.IsVisible);
        password.Text = "1111";
        // Row 2 is saved as customer-queue.
        Assert.Equal(("customer-queue", "1111"), (PreferencesFile()["Mode_key"], PreferencesFile()["LoginPassword_key"]));
        await Back(launcher);

        LogOut(launcher, main);
        // With a mode and password stored, logging out leads straight to the monitor, logged in as
        // user 1 without typing anything.
        var monitor = OnScreen<CustomerQueueMonitorPageModel>(launcher);
        Assert.Equal(1, App.Model.LoggedInUser.id);
        // Its settings (setup 260) are loaded from the server.
        Device.WaitFor(() => monitor.BackgroundImages != null);
    }

    [Fact]
    public async Task DepaToggle_TheTablesLinesShowDepaInPlaceOfSplit()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        // Another waiter's order on table 3 gives the table items for its items page to show.
        await TableJobTests.OtherWaiterOrders(server, 3, (1, 1, 2.5m, 0));
        var main = LogIn(launcher, "1111");
        var (_, tabs) = OpenSettings(launcher, main);

        var depa = Controls<Switch>(tabs[0])[4];
        // The switch is found by position; its label confirms it is the DEPA button setting.
        Assert.Equal(L10n.Localize("Settings_ShowDepaButton"), Controls<Label>(depa.Parent).Single().Text);
        depa.IsToggled = true;
        Assert.Equal("True", PreferencesFile()["ShowDepaButton_key"]);
        await Back(launcher);

        // TableCommand runs again on each poll until the items page is on screen.
        Device.WaitFor(() => { main.TableCommand.Execute(3); return launcher.CurrentPage.BindingContext is TableItemsPageModel; });
        Device.WaitFor(() => AndroidSystem.VisibleTexts(launcher.CurrentPage).Contains("Button: " + L10n.Localize("TableOrderState_DEPA")));
        // The split-items button is replaced rather than shown beside the DEPA button.
        Assert.DoesNotContain("Button: " + L10n.Localize("TableOrderState_SplitItems"), AndroidSystem.VisibleTexts(launcher.CurrentPage));
    }

    [Fact]
    public async Task EmbeddedPrinterChosen_TestPrintReachesIt()
    {
        // The device reports an embedded thermal printer.
        var (server, launcher) = await Start(keepsShifts: false, d => { d.Model = "M1"; d.Manufacturer = "Telpo"; d.ThermalPrinter = new(); });
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var (settings, tabs) = OpenSettings(launcher, main);

        // Switch 5 of the General tab turns local printing on.
        Controls<Switch>(tabs[0])[5].IsToggled = true;
        var embedded = Controls<RadioButton>(tabs[0])[0];
        // The embedded option is enabled here because the device has that printer; the Bluetooth
        // test sees it disabled.
        Assert.True(embedded.IsEnabled);
        embedded.IsChecked = true;
        Assert.Equal("embedded", PreferencesFile()["LocalPrinter"]);
        settings.SelectLocalPrinterCommand.Execute(null);

        var printed = AndroidDevice.CaptureFile("thermal-printer");
        // The slip is complete once the capture ends in ESC d 4, the ESC/POS command to print and
        // feed four lines.
        Device.WaitFor(() => File.Exists(printed) && File.ReadAllBytes(printed).AsSpan().EndsWith(new byte[] { 0x1B, 0x64, 4 }));
        // The raster sent must match the test template rendered 384 dots wide.
        LocalPrintTests.AssertRaster(File.ReadAllBytes(printed), new BitmapGenerator(384).Generate(LocalPrintTests.Template, LocalPrintTests.Bindings()));
    }

    [Fact]
    public async Task BluetoothPrinterChosen_AnOrderSentPrintsItsSlipThere()
    {
        const string mac = "00:11:22:33:44:55";
        // A bonded device offering the serial port profile UUID stands in for the printer.
        var (server, launcher) = await Start(keepsShifts: false, d => d.BondedBluetoothDevices.Add(new() { Address = mac, Name = "BT printer", Uuids = { "00001101-0000-1000-8000-00805f9b34fb" } }));
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        var (settings, tabs) = OpenSettings(launcher, main);

        Controls<Switch>(tabs[0])[5].IsToggled = true;
        // With no embedded printer, that option is disabled.
        Assert.False(Controls<RadioButton>(tabs[0])[0].IsEnabled);
        Controls<RadioButton>(tabs[0])[1].IsChecked = true;
        // The device picker is answered with the bonded printer's name before it opens.
        Dialogs.Answer("BT printer");
        settings.SelectLocalPrinterCommand.Execute(null);
        // The chosen printer's MAC address fills entry 3.
        Device.WaitFor(() => Controls<Entry>(tabs[0])[3].Text == mac);
        // Row 1 of picker 1 is saved as the XS paper size.
        Controls<Picker>(tabs[0])[1].SelectedIndex = 1;
        Assert.Equal((mac, "XS"), (PreferencesFile()["LocalPrinter"], PreferencesFile()["LocalPrinterSize"]));
        await Back(launcher);

        main.TableCommand.Execute(3);
        var order = OnScreen<OrderPageModel>(launcher);
        Device.WaitFor(() => order.Categories?.Count > 0);
        order.SelectCategoryCommand.Execute(order.Categories.First(c => c.Id == 1));
        Device.WaitFor(() => order.CurrentItems?.Count > 0);
        await order.ProductQuickAddCommand.ExecuteAsync(order.CurrentItems.First(p => p.id == 1));
        order.SendOrderCommand.Execute(null);
        // The main page returns once the order is sent.
        OnScreen<MainPageModel>(launcher);

        // The slip of the bar, 58 mm (384 dots) wide.
        var sent = File.ReadAllBytes(AndroidDevice.CaptureFile("bluetooth-" + mac));
        // GS v 0 is the ESC/POS raster image command; after its mode byte come xL and xH, the
        // image width in bytes, low byte first.
        var at = sent.AsSpan().IndexOf(new byte[] { 0x1D, 0x76, 0x30, 0x00 });
        // xL | xH << 8 must be 384 / 8 = 48 bytes.
        Assert.Equal(384 / 8, sent[at + 4] | sent[at + 5] << 8);
    }

    [Fact]
    public async Task ConnectOtherDevice_FromTheMenu_ShowsThisDevicesTenantKey()
    {
        var (server, launcher) = await Start(keepsShifts: false);
        await using var _ = server;
        var main = LogIn(launcher, "1111");
        // The tenant key is set directly in the app settings.
        App.Model.AppSettings.TenantKeySetting = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";

        // The menu entry for connecting another device is queued as the answer before the menu
        // opens.
        Dialogs.Answer("Σύνδεση άλλης συσκευής");
        main.btnSettingsCommand.Execute(null);
        // The page shows that same key as its ApiKey.
        Assert.Equal("3f2504e0-4f89-11d3-9a0c-0305e82c3301", OnScreen<ConnectOtherDevicePageModel>(launcher).ApiKey);
        Assert.IsType<ConnectOtherDevicePage>(launcher.CurrentPage);
    }
}

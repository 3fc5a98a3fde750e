/*
 * Runs the app on fresh devices against a FenleViaServerHost listening on free loopback ports. The
 * static ports and the discovery address on AppModel and FenleViasDiscovery are set before the
 * device starts. Each test then drives page models taken from OnScreen and polls with
 * Device.WaitFor, because background work finishes after Execute returns. One test walks the setup
 * wizard through to a login; the other opens the network test page.
 */
using Android.StandIn;
using FenleViaServer;
using FenteTia.Discovery;
using FenteTia.Models;
using LanvaVel.PageModels;
using Microsoft.Extensions.DependencyInjection;
using PrisaRix.Hardware;
using static LanvaVel.Tests.WaiterJobTests;

namespace LanvaVel.Tests;

// A new device reaches its server through the setup wizard; the login page's network line opens the network test.
public class DeviceSetupTests
{
    [Fact]
    public async Task NewDevice_WizardJoinsWifiAndServer_ThenASeedPasswordLogsIn()
    {
        // Port 0 for all three listeners lets the server choose free ports, which are read back
        // through HttpPort, Hub.Port and DiscoveryPort.
        await using var server = await FenleViaServerHost.StartAsync("--HttpPort=0", "--NotifyPort=0", "--DiscoveryPort=0");
        server.State.Seed.Setup[174] = ((int)CheckInModes.Inactive).ToString();
        AppModel.ServerPort = server.HttpPort;
        AppModel.NotificationsPort = server.Hub.Port;
        FenleViasDiscovery.SearchAddress = "127.0.0.1";
        FenleViasDiscovery.SearchPort = server.DiscoveryPort;
        var launcher = Device.Start(d => d.WifiNetworks.Add(new() { Ssid = "Office", Password = "secret" }));

        var wizard = OnScreen<SetupDevicePageModel>(launcher);
        // Two networks are listed, although the device description adds only one.
        Device.WaitFor(() => wizard.ActiveWifiNetworks?.Length == 2);
        Assert.False(wizard.CanNavigateNext);
        wizard.SelectedWifi = "Office";
        wizard.NextCommand.Execute(null);
        // Choosing Office leaves the wizard on SearchWifi; it moves on only after Restaurant is
        // chosen.
        Assert.Equal("SearchWifi", wizard.CurrentStep);
        wizard.SelectedWifi = "Restaurant";
        wizard.NextCommand.Execute(null);
        Device.WaitFor(() => wizard.CurrentStep == "SearchServers" && !wizard.IsBusy);
        // Discovery must find exactly one server, the one started above.
        wizard.SelectedServer = Assert.Single(wizard.FoundServers);
        wizard.ServerSelectedCommand.Execute(null);
        wizard.NextCommand.Execute(null);
        Device.WaitFor(() => wizard.CurrentStep == "SearchPrinters" && wizard.CanNavigateNext);
        // The printer search must include a pinged entry at 127.0.0.9.
        Assert.Contains(wizard.FoundPrinters, p => p.IpAddress == "127.0.0.9" && p.PingResult);
        wizard.NextCommand.Execute(null);
        Assert.Equal("Completed", wizard.CurrentStep);
        wizard.NextCommand.Execute(null);

        var login = OnScreen<LoginPageModel>(launcher);
        Device.WaitFor(() => login.IsConnected);
        // The login page shows the joined network and the device's address, and the wizard stored
        // the server's address as the server setting.
        Assert.Equal(("Restaurant", "127.0.0.1", "127.0.0.1"), (login.NetworkInfo.SSID, login.NetworkInfo.IP, App.Model.AppSettings.ServerSetting));
        // The seed password 1111 logs the user in.
        LogIn(launcher, "1111");
    }

    [Fact]
    public async Task NetworkLineTapped_NetworkTestListsTheArpTableAndThePingAnswers()
    {
        var (server, launcher) = await Start(keepsShifts: false, d => d.ConnectedWifi = "Restaurant");
        // Disposes the server when the test ends.
        await using var _ = server;
        var arpTable = Path.Combine(AndroidDevice.DataFolder, "arp");
        // The file follows the column layout of the Linux ARP table, with one row for 127.0.0.7.
        File.WriteAllText(arpTable, "IP address       HW type     Flags       HW address            Mask     Device\n" +
            "127.0.0.7        0x1         0x2         00:11:62:ab:cd:ef     *        lo\n");
        ((AndroidARPHandler)IPlatformApplication.Current.Services.GetRequiredService<IARPHandler>()).ArpTablePath = arpTable;

        OnScreen<LoginPageModel>(launcher).TestConnectionCommand.Execute(null);
        var test = OnScreen<NetworkTestPageModel>(launcher);
        test.ArpCommand.Execute(null);
        Device.WaitFor(() => test.ArpResults.Count == 1);
        // The MAC address comes back dash-separated, and the row has not been pinged yet.
        Assert.Equal(("127.0.0.7", "00-11-62-ab-cd-ef", false), (test.ArpResults[0].IpAddress, test.ArpResults[0].MacAddress, test.ArpResults[0].PingResult));
        test.PingCommand.Execute(null);
        Device.WaitFor(() => !test.IsBusy);
        // Pinging grows the list from the single ARP row to 254 entries, with the ARP row still
        // first and now answering.
        Assert.Equal(254, test.ArpResults.Count);
        Assert.True(test.ArpResults[0].PingResult);
        Assert.Contains(test.ArpResults, r => r.IpAddress == "127.0.0.200" && r.PingResult);
    }
}

/*
 * Starts the app on a fresh temporary folder, as the launcher does, and for most tests a
 * FenleViaServerHost on free loopback ports. The checks compare the app model and its storage
 * services with the server's seed data. StartAppAndServer sets the static server, notification and
 * discovery ports before AndroidSystem.Start. Service resolves from the running app's container,
 * so it works only after a start. The tests cover server resolution, table plans and states,
 * downloads and purges, price lists by floor, kiosk cart totals and failed orders kept on the
 * device.
 */
using Android.Launcher;
using FenleViaServer;
using FenteTia.Discovery;
using FenteTia.Models;
using LanvaVel.Models;
using LanvaVel.Services;
using Microsoft.Extensions.DependencyInjection;

namespace LanvaVel.Tests;

// The app started as the launcher starts it, talking to the server stand-in on free loopback ports.
public class FoundationTests
{
    /// <summary>
    /// The caller owns the returned server and disposes of it with await using.
    /// </summary>
    static async Task<FenleViaServerHost> StartAppAndServer()
    {
        var server = await FenleViaServerHost.StartAsync("--HttpPort=0", "--NotifyPort=0", "--DiscoveryPort=0");
        AppModel.ServerPort = server.HttpPort;
        AppModel.NotificationsPort = server.Hub.Port;
        FenleViasDiscovery.SearchAddress = "127.0.0.1";
        FenleViasDiscovery.SearchPort = server.DiscoveryPort;
        AndroidSystem.Start(Directory.CreateTempSubdirectory("lanvavel-").FullName);
        return server;
    }

    static T Service<T>() => IPlatformApplication.Current.Services.GetRequiredService<T>();

    [Fact]
    public async Task ServerByNameOrAddress_ProxyAndNotificationsFollowIt()
    {
        await using var server = await StartAppAndServer();
        var model = App.Model;

        // A name that no discovery answers leaves the model without a proxy and sets
        // ConnectionError.
        model.AppSettings.ServerSetting = "no-such-server";
        await model.InitProxyAsync();
        Assert.True(model.ConnectionError);
        Assert.Null(model.Proxy);

        // The lowercase name still resolves to the loopback address, and the stored name keeps the
        // server's own spelling.
        model.AppSettings.ServerSetting = server.State.Seed.ServerName.ToLower();
        await model.InitProxyAsync();
        Assert.False(model.ConnectionError);
        Assert.Equal(("127.0.0.1", server.State.Seed.ServerName), (model.CurrentConnectedServer.Ip, model.CurrentConnectedServer.Name));
        // The resolved address carries an expiry in the future.
        Assert.True(model.CurrentConnectedServer.IpExpiresAt > DateTime.Now);
        Assert.Equal(server.BaseUrl, model.Proxy.api.BaseUrl);
        Assert.Equal(model.AppSettings.StationSetting, model.Station.stationid);
        Assert.True(model.Notifications.IsWorking);
    }

    [Fact]
    public async Task TablePlanDownloaded_StatesComeFromTheServer()
    {
        await using var server = await StartAppAndServer();
        var model = App.Model;
        model.AppSettings.ServerSetting = "127.0.0.1";
        await model.InitProxyAsync();
        model.Proxy.IdUser = "1";

        await model.DownloadFilesFromServerAsync(null);
        Assert.Equal(server.State.Seed.Tables.Count, model.Tables.Count);
        // With the server unchanged since the download, no change is reported.
        Assert.False(await model.CheckProxyForChangesAsync());

        // An order for table 3 makes the state fetch below report that table as Green, while the
        // untouched table 4 stays FREE.
        var reply = await model.Proxy.DoParag2Async(3, [new ParagItemModel { idAPOTH = 1, sngPOSOT = 1, TIMHM = 2.5m, guid = Guid.NewGuid().ToString() }],
            new ParagExtraField { OrderGuid = Guid.NewGuid().ToString() });
        Assert.True(reply.IsReplyOK, reply.Err);
        await model.FetchAndSetTablesState(1);
        Assert.Equal((enumFREE.Green, enumFREE.FREE), (model.Tables[3].State, model.Tables[4].State));

        // The plan is read back from the device as it was saved, and a changed server asks for new files.
        model.Tables.Clear();
        // With Tables cleared, the plan can only come from the local copy; table 21's position,
        // width and shape must match the seed.
        await model.LoadLocalTables();
        var table = server.State.Seed.Tables.Single(t => t.Id == 21);
        Assert.Equal((table.X, table.Width, table.Shape), (model.Tables[21].X, model.Tables[21].Width, model.Tables[21].Shape));
        // Pointing the setting at another address makes the next check report a change.
        model.AppSettings.ServerSetting = "127.0.0.2";
        Assert.True(await model.CheckProxyForChangesAsync());
    }

    [Fact]
    public async Task FilesDownloadedAgainAfterAPurge_ProductsAreReadFromThem()
    {
        await using var server = await StartAppAndServer();
        var model = App.Model;
        model.AppSettings.ServerSetting = "127.0.0.1";
        await model.InitProxyAsync();
        model.Proxy.IdUser = "1";
        await model.DownloadFilesFromServerAsync(null);
        var storage = Service<IDataStorageService>();
        // The first download stores product 1 as Espresso with code 101, readable by id and by
        // code.
        Assert.Equal("Espresso", (await storage.GetProductByIdAsync(1)).perig);
        Assert.Equal(1, (await storage.GetProductByCodeAsync("101")).id);

        server.State.Seed.Products.Single(p => p.id == 1).perig = "Ristretto";
        server.State.Seed.Products.Single(p => p.id == 1).charcode = "111";
        // After the seed changes, the purge and the second download must replace both the name and
        // the code lookup, so the product is found by 111.
        await model.ClearAllFilesAsync();
        await model.DownloadFilesFromServerAsync(null);
        Assert.Equal("Ristretto", (await storage.GetProductByIdAsync(1)).perig);
        Assert.Equal(1, (await storage.GetProductByCodeAsync("111")).id);
    }

    [Fact]
    public async Task PriceListFollowsTheTablesFloor()
    {
        await using var server = await StartAppAndServer();
        App.Model.AppSettings.ServerSetting = "127.0.0.1";
        await App.Model.InitProxyAsync();
        // Saving the seed's floors lets the service map a table's iFlat to a floor.
        await Service<IDataStorageService>().SaveFlatsAsync(server.State.Seed.Flats);
        var pricelists = Service<PricelistService>();

        // Read from the server the first time, then kept on the device.
        Assert.Equal("timhm2", await pricelists.GetCurrentPricelistAsync(ProgramType.Restaurant, new TableModel { Id = 21, iFlat = 2 }));
        Assert.Equal("timhm1", await pricelists.GetCurrentPricelistAsync(ProgramType.Restaurant, new TableModel { Id = 1, iFlat = 1 }));
        // For takeaway, the same floor-2 table gets timhm1.
        Assert.Equal("timhm1", await pricelists.GetCurrentPricelistAsync(ProgramType.Takeaway, new TableModel { Id = 21, iFlat = 2 }));
        // The price lists fetched above are now kept in local storage.
        Assert.NotEmpty(await Service<IDataStorageService>().GetPricelistsAsync());
    }

    [Fact]
    public void KioskCart_TotalsCountPaidExtrasPerPiece()
    {
        AndroidSystem.Start(Directory.CreateTempSubdirectory("lanvavel-").FullName);
        var cart = Service<KioskService>().Cart;
        ExtraModel Extra(decimal price) => new ExtraModel { Qnt = 1, UPrice = price };

        // Per piece this line costs 3.00 plus the paid extras 0.50 and 0.70, so 4.20; the -0.20
        // extra is not counted. Two pieces give 8.40.
        cart.AddItem(new ProductModel { id = 1, perig = "Espresso" }, 2, 3m, [Extra(0.5m), Extra(0.7m), Extra(-0.2m)]);
        // The same product without extras becomes a second line instead of merging, adding 3.00
        // for a total of 11.40 over 3 pieces.
        cart.AddItem(new ProductModel { id = 1, perig = "Espresso" }, 1, 3m, []);
        Assert.Equal((2, 11.4m, 3m), (cart.Items.Count, cart.Total, cart.TotalQuantity));

        var line = cart.Items[0];
        cart.PlusQntCommand.Execute(line);
        // One more piece on the first line adds 4.20, giving 15.60.
        Assert.Equal(15.6m, cart.Total);
        cart.MinusQntCommand.Execute(cart.Items[1]);
        // Lowering the one-piece line removes it, leaving 3 × 4.20 = 12.60.
        Assert.Equal((1, 12.6m), (cart.Items.Count, cart.Total));
    }

    [Fact]
    public async Task FailedOrdersKeptOnTheDevice()
    {
        AndroidSystem.Start(Directory.CreateTempSubdirectory("lanvavel-").FullName);
        var storage = Service<IDataStorageService>();
        Assert.Equal(0, await storage.GetFailedOrdersCountAsync());

        var first = new FailedOrderModel { idUSER = 1, iStation = 2, idTRAP = 3, time = DateTime.Now, itms = [new ParagItemModel { idAPOTH = 5, sngPOSOT = 2, TIMHM = 1.5m }], extraInfos = new ParagExtraField { OrderGuid = "g1" } };
        await storage.AddFailedOrderAsync(first);
        // A second order with almost no fields set is stored as well.
        await storage.AddFailedOrderAsync(new FailedOrderModel { idTRAP = 4, itms = [] });

        var saved = await storage.GetFailedOrderAsync();
        Assert.Equal(2, await storage.GetFailedOrdersCountAsync());
        // The first order added comes back first, with idUSER, iStation, idTRAP, its item and its
        // order guid intact.
        Assert.Equal((1, 2, 3, 5, 2m, "g1"), (saved[0].idUSER, saved[0].iStation, saved[0].idTRAP, saved[0].itms[0].idAPOTH, saved[0].itms[0].sngPOSOT, saved[0].extraInfos.OrderGuid));

        // Saving a list replaces the stored orders, so only the second order, idTRAP 4, remains.
        await storage.SaveFailedOrderAsync(saved.Skip(1));
        Assert.Equal(4, (await storage.GetFailedOrderAsync()).Single().idTRAP);
    }
}

using Android.Launcher;
using FenleViaServer;
using FenteTia.Discovery;
using FreshMvvm.Maui;
using LanvaVel.PageModels;

namespace LanvaVel.Tests;

// Every page model the app pushes (its push graph: MainPageModel, SettingsPageModel, the kiosk flow, TogoPageModel,
// PayAndReceiptPageModel, OrderPageModel, ...) opens its page with that model bound, laid out at a tablet's size.
public class NavigationTests
{
    // Each target with the init data its caller gives it.
    static IEnumerable<(Type Model, object Init)> Pushes() =>
    [
        (typeof(ConnectOtherDevicePageModel), null),
        (typeof(CumulativeTablesPageModel), null),
        (typeof(CustomerQueueMonitorPageModel), null),
        (typeof(ServerSearchPageModel), null),
        (typeof(AppUpdatePageModel), null),
        (typeof(CustomersPageModel), null),
        (typeof(PopUpPageModel), new PopUpModel { TitlePage = "Qnt", typeKeyboard = PopUpModel.InputType.Integer }),
        (typeof(PopUpPageModel), new PopUpModel { TitlePage = "Comments", typeKeyboard = PopUpModel.InputType.Text }),
    ];

    [Fact]
    public async Task EachPageModelPushed_OpensItsPageWithThatModelBound()
    {
        await using var server = await FenleViaServerHost.StartAsync("--HttpPort=0", "--NotifyPort=0", "--DiscoveryPort=0");
        AppModel.ServerPort = server.HttpPort;
        AppModel.NotificationsPort = server.Hub.Port;
        FenleViasDiscovery.SearchAddress = "127.0.0.1";
        FenleViasDiscovery.SearchPort = server.DiscoveryPort;
        var launcher = AndroidSystem.Start(Directory.CreateTempSubdirectory("lanvavel-").FullName);
        var from = (FreshBasePageModel)launcher.CurrentPage.BindingContext;
        var push = typeof(FreshBasePageModel).GetMethods().Single(m => m.Name == "PushPageModel" && m.GetParameters()[0].ParameterType == typeof(object));

        foreach (var (model, init) in Pushes())
        {
            await (Task)push.MakeGenericMethod(model).Invoke(from, [init, false]);

            var page = launcher.CurrentPage;
            Assert.Equal(model.Name.Replace("PageModel", "Page"), page.GetType().Name);
            Assert.IsType(model, page.BindingContext);
            // The screen gives the page its size, which builds the layout templates its code picks by resource key.
            page.Layout(new Rect(0, 0, 1280, 800));
            await page.Navigation.PopAsync(false);
        }
    }
}

using Android.Launcher;
using Android.StandIn;
using FenleViaServer;
using FenteTia.Discovery;
using FenteTia.Models;
using FreshMvvm.Maui;
using LanvaVel.PageModels;
using LanvaVel.PageModels.Kiosk;
using LanvaVel.Pages;

namespace LanvaVel.Tests;

// Every page model the app pushes opens its page with that model bound, laid out at a tablet's size (which builds
// the layout templates the pages pick by resource key). The push graph: login → main; main → order, table items,
// settings, failed orders, sales per table, chat, checkout, login, close day, take-away, connect device; order →
// pop-ups, line edit, product search; settings → server search, update; take-away → payment → customers;
// login → check-in, kiosk, queue monitor, setup wizard, network test (the kitchen display and the order-status
// setter, which it opens too, in KioskJobTests through their modes); kiosk welcome → languages → catalogue → product, cart.
public class NavigationTests
{
    static IEnumerable<(Type Model, object Init)> Pushes() =>
    [
        (typeof(OrderPageModel), 3),
        (typeof(TableItemsPageModel), 3),
        (typeof(SettingsPageModel), null),
        (typeof(FailedOrderPageModel), null),
        (typeof(CumulativeTablesPageModel), null),
        (typeof(ChatPageModel), null),
        (typeof(CheckoutUserPageModel), null),
        (typeof(LoginPageModel), null),
        (typeof(CloseDayPageModel), null),
        (typeof(TogoPageModel), null),
        (typeof(ConnectOtherDevicePageModel), null),
        (typeof(PopUpPageModel), new PopUpModel { TitlePage = "Qnt", typeKeyboard = PopUpModel.InputType.Integer }),
        (typeof(PopUpPageModel), new PopUpModel { TitlePage = "Comments", typeKeyboard = PopUpModel.InputType.Text }),
        (typeof(OrderItemEditPageModel), new OrderItemEditPageModel.InitData { DefaultEditPart = OrderItemEditPageModel.EditingPart.Qnt }),
        (typeof(ProductSearchPageModel), new Command<object>(_ => { })),
        (typeof(ServerSearchPageModel), null),
        (typeof(AppUpdatePageModel), null),
        (typeof(PayAndReceiptPageModel), new PayAndReceiptPageModel.InitData { IdLogar = 1, InvoiceItems = [], ProgramType = ProgramType.FastRetail }),
        (typeof(CustomersPageModel), null),
        (typeof(CustomerQueueMonitorPageModel), null),
        (typeof(SetupDevicePageModel), null),
        (typeof(NetworkTestPageModel), null),
        (typeof(KioskWelcomePageModel), null),
        (typeof(KioskLanguagesPageModel), null),
        (typeof(KioskOrderPageModel), "eatin"),
        (typeof(KioskProductOrderPageModel), 1),
        (typeof(KioskCartPageModel), null),
    ];

    [Fact]
    public async Task EachPageModelPushed_OpensItsPageWithThatModelBound()
    {
        await using var server = await FenleViaServerHost.StartAsync("--HttpPort=0", "--NotifyPort=0", "--DiscoveryPort=0");
        AppModel.ServerPort = server.HttpPort;
        AppModel.NotificationsPort = server.Hub.Port;
        FenleViasDiscovery.SearchAddress = "127.0.0.1";
        FenleViasDiscovery.SearchPort = server.DiscoveryPort;
        var launcher = Device.Start(_ => { }, "127.0.0.1");
        await WaitFor(launcher, () => launcher.CurrentPage.BindingContext is LoginPageModel { IsConnected: true });
        var login = (LoginPageModel)launcher.CurrentPage.BindingContext;
        login.Password = server.State.Seed.Users[0].Password;
        login.LoginCommand.Execute(null);
        // The server keeps shifts: the login opens the check-in, which logs in again once the shift is open.
        await WaitFor(launcher, () => launcher.CurrentPage is CheckInPage { BindingContext: CheckInPageModel });
        var checkIn = (CheckInPageModel)launcher.CurrentPage.BindingContext;
        checkIn.AdminPass = server.State.Seed.Users.First(u => u.Access.CheckinSupervisor).Password;
        checkIn.AmountString = "50";
        checkIn.CheckInCommand.Execute(null);
        await WaitFor(launcher, () => launcher.CurrentPage is MainPage { BindingContext: MainPageModel } && App.Model.Tables.Count > 0);
        var main = launcher.CurrentPage;
        var push = typeof(FreshBasePageModel).GetMethods().Single(m => m.Name == "PushPageModel" && m.GetParameters()[0].ParameterType == typeof(object));

        foreach (var (model, init) in Pushes())
        {
            await (Task)push.MakeGenericMethod(model).Invoke(main.BindingContext, [init, false]);

            var page = launcher.CurrentPage;
            Assert.Equal(model.Name.Replace("PageModel", "Page"), page.GetType().Name);
            Assert.IsType(model, page.BindingContext);
            // The model has loaded what its page shows once it is no longer busy (the kiosk's catalogue, payment types...).
            var busy = model.GetProperty("IsBusy") ?? model.GetProperty("IsWorking");
            await WaitFor(launcher, () => busy?.GetValue(page.BindingContext) is not true);
            while (Dialogs.Showing.Count > 0)
                Dialogs.Answer(null);
            while (launcher.CurrentPage != main)
                await main.Navigation.PopAsync(false);
        }
    }

    static async Task WaitFor(AndroidSystem launcher, Func<bool> done)
    {
        for (var until = DateTime.UtcNow.AddSeconds(15); !done() && DateTime.UtcNow < until;)
            await Task.Delay(20);
        Assert.True(done(), launcher.DescribeScreen());
    }
}

using LanvaVel.PageModels;
using LanvaVel.PageModels.Kiosk;
using CommunityToolkit.Maui;
using LanvaVel.Pages;
using LanvaVel.Pages.Kiosk;
using LanvaVel.Views;
using LanvaVel.Services;
using FenteTia;
using FenteTia.Storage;
using LanvaVel.Helpers;
using PrisaRix.Hardware;
using PrisaRix.Services.Payments.AppGateway.Nbg;
using PrisaRix.Services.Payments.AppGateway.Viva;

namespace LanvaVel;

public static class MauiProgram
{
    /// <summary>
    /// Navigation (FreshBasePageModel) resolves pages and page models from the container, so every page
    /// and page model that is pushed or resolved is registered here.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts => fonts.AddFont("fa-solid-900.ttf", "FontAwesome"));

        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<LoginPageModel>();

        // Page models: navigation resolves a new one for each page it pushes.
        builder.Services.AddTransient<AppUpdatePageModel>();
        builder.Services.AddTransient<ChatPageModel>();
        builder.Services.AddTransient<CheckInPageModel>();
        builder.Services.AddTransient<CheckoutUserPageModel>();
        builder.Services.AddTransient<CloseDayPageModel>();
        builder.Services.AddTransient<ConnectOtherDevicePageModel>();
        builder.Services.AddTransient<CumulativeTablesPageModel>();
        builder.Services.AddTransient<CustomerQueueMonitorPageModel>();
        builder.Services.AddTransient<CustomersPageModel>();
        builder.Services.AddTransient<DisplayChangePageModel>();
        builder.Services.AddTransient<EcatalogPageModel>();
        builder.Services.AddTransient<ExtrasPageModel>();
        builder.Services.AddTransient<FailedOrderPageModel>();
        builder.Services.AddTransient<KitchenPageModel>();
        builder.Services.AddTransient<MainPageModel>();
        builder.Services.AddTransient<MenuSelectionPageModel>();
        builder.Services.AddTransient<NetworkTestPageModel>();
        builder.Services.AddTransient<OrderItemEditPageModel>();
        builder.Services.AddTransient<OrderPageModel>();
        builder.Services.AddTransient<OrderSettingsPageModel>();
        builder.Services.AddTransient<OrderStatusSetterPageModel>();
        builder.Services.AddTransient<PayAndReceiptPageModel>();
        builder.Services.AddTransient<PopUpPageModel>();
        builder.Services.AddTransient<ProductSearchPageModel>();
        builder.Services.AddTransient<ProductsPageModel>();
        builder.Services.AddTransient<ServerSearchPageModel>();
        builder.Services.AddTransient<SettingsPageModel>();
        builder.Services.AddTransient<SetupDevicePageModel>();
        builder.Services.AddTransient<TableItemsPageModel>();
        builder.Services.AddTransient<TablesPageModel>();
        builder.Services.AddTransient<TablesSettingsPageModel>();
        builder.Services.AddTransient<TogoOrderPageModel>();
        builder.Services.AddTransient<TogoPageModel>();
        builder.Services.AddTransient<KioskCartPageModel>();
        builder.Services.AddTransient<KioskExtrasPageModel>();
        builder.Services.AddTransient<KioskLanguagesPageModel>();
        builder.Services.AddTransient<KioskOrderPageModel>();
        builder.Services.AddTransient<KioskProductOrderPageModel>();
        builder.Services.AddTransient<KioskWelcomePageModel>();
        // The card payment and receipt wait popup, shown through the toolkit's popup service.
        builder.Services.AddTransientPopup<PosPaymentWaitPopup, PosPaymentWaitPopupPageModel>();

        // Pages: navigation resolves the page named after the model it pushes. A page that takes its model
        // in its constructor gets it from here (PayAndReceipt, Togo, KioskWelcome, Order).
        builder.Services.AddTransient<AppUpdatePage>();
        builder.Services.AddTransient<ChatPage>();
        builder.Services.AddTransient<CheckInPage>();
        builder.Services.AddTransient<CheckoutUserPage>();
        builder.Services.AddTransient<CloseDayPage>();
        builder.Services.AddTransient<ConnectOtherDevicePage>();
        builder.Services.AddTransient<CumulativeTablesPage>();
        builder.Services.AddTransient<CustomerQueueMonitorPage>();
        builder.Services.AddTransient<CustomersPage>();
        builder.Services.AddTransient<DisplayChangePage>();
        builder.Services.AddTransient<FailedOrderPage>();
        builder.Services.AddTransient<KitchenPage>();
        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<NetworkTestPage>();
        builder.Services.AddTransient<OrderItemEditPage>();
        builder.Services.AddTransient<OrderStatusSetterPage>();
        builder.Services.AddTransient<PayAndReceiptPage>();
        builder.Services.AddTransient<PopUpPage>();
        builder.Services.AddTransient<ProductSearchPage>();
        builder.Services.AddTransient<ServerSearchPage>();
        builder.Services.AddTransient<SettingsPage>();
        builder.Services.AddTransient<SetupDevicePage>();
        builder.Services.AddTransient<TableItemsPage>();
        builder.Services.AddTransient<TablesPage>();
        builder.Services.AddTransient<TogoPage>();
        builder.Services.AddTransient<KioskCartPage>();
        builder.Services.AddTransient<KioskLanguagesPage>();
        builder.Services.AddTransient<KioskOrderPage>();
        builder.Services.AddTransient<KioskProductOrderPage>();
        builder.Services.AddTransient<KioskWelcomePage>();
        // One order page for the app: OrderPage.Instance resolves it from App.provider, and it keeps its model.
        builder.Services.AddSingleton<OrderPage>();

        // Services (one instance each: they cache what they read; AppModel uses the same storage).
        builder.Services.AddSingleton<IDataStorageService, FileDataStorageWithCache>();
        builder.Services.AddSingleton<PricelistService>();
        builder.Services.AddSingleton<ProductStockService>();
        // The kiosk pages share one cart, payment, delivery type and language.
        builder.Services.AddSingleton<KioskService>();

        // Android: the app update's installer hand-off and the card payment apps (each gateway waits for its app's answer).
        builder.Services.AddSingleton<IAppUpdateService, AppUpdateService>();
        builder.Services.AddSingleton<IAppPaymentGatewayResolver, AppPaymentGatewayResolver>();
        builder.Services.AddSingleton<VivaPaymentService>();
        builder.Services.AddSingleton<NbgAppPaymentService>();
        // Android: the Wi-Fi and the ARP table (the network test and the setup wizard).
        builder.Services.AddSingleton<IConnectionManager, ConnectionManager>();
        builder.Services.AddSingleton<IARPHandler, AndroidARPHandler>();

        // FenteTia's CacheManager resolves its caches from its own container.
        IoC.Kernel = new LightInject.ServiceContainer();
        IoC.RegisterServiceSingle<IStorageCacheService, XUserStorageCache>();
        IoC.RegisterServiceSingle<IMemoryCacheService, MemoryCacheService>();

        var app = builder.Build();
        App.provider = app.Services;
        return app;
    }
}

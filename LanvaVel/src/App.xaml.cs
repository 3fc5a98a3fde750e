using LanvaVel.PageModels;
using FreshMvvm.Maui;

namespace LanvaVel;

public partial class App : Application
{
    public static AppModel Model;
    /// <summary>
    /// The app's services, set by MauiProgram once the app is built.
    /// </summary>
    public static IServiceProvider provider;
    /// <summary>
    /// Model is assigned here, so static readers see null before App is constructed.
    /// </summary>
    public App()
	{
		InitializeComponent();
        Model = new AppModel();
        var page = new NavigationPage();
        MainPage = page;
        var login = FreshBasePageModel.ResolvePage<LoginPageModel>();
        // The push is not awaited; the login page appears after the constructor returns.
        page.PushAsync(login);
    }
}

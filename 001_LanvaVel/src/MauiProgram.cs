using LanvaVel.PageModels;
using LanvaVel.Pages;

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
            .ConfigureFonts(fonts => fonts.AddFont("fa-solid-900.ttf", "FontAwesome"));

        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<LoginPageModel>();

        return builder.Build();
    }
}

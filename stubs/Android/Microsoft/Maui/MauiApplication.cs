// Stands in for Microsoft.Maui.MauiApplication (MAUI's Android build): the Android application that
// builds the MAUI app in OnCreate and serves as IPlatformApplication.
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui;

public abstract class MauiApplication : Android.App.Application, IPlatformApplication
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
        Current = this;
        IPlatformApplication.Current = this;
    }

    public static MauiApplication Current { get; private set; }

    public IServiceProvider Services { get; protected set; }

    public IApplication Application { get; protected set; }

    protected abstract MauiApp CreateMauiApp();

    public override void OnCreate()
    {
        Android.StandIn.Essentials.Install(GetType().Assembly);
        var mauiApp = CreateMauiApp();
        Services = mauiApp.Services;
        Application = Services.GetRequiredService<IApplication>();
        // As MAUI's Android build does, the application gets its handler and context: elements not yet
        // on screen find their services (the animation manager) through it.
        var handler = new ApplicationHandler();
        handler.SetMauiContext(new MauiContext(Services));
        Application.Handler = handler;
        base.OnCreate();
    }

    sealed class ApplicationHandler() : Handlers.ElementHandler<IApplication, object>(new PropertyMapper<IApplication, ApplicationHandler>())
    {
        protected override object CreatePlatformElement() => new object();
    }
}

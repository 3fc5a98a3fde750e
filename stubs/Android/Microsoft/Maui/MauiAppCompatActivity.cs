// Stands in for Microsoft.Maui.MauiAppCompatActivity (MAUI's Android build): the activity that creates
// the app's window when it is created, puts it on screen and activates it when it resumes.
using Android.OS;

namespace Microsoft.Maui;

public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
{
    IWindow window;

    protected internal override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var platformApp = IPlatformApplication.Current;
        window = platformApp.Application.CreateWindow(new ActivationState(new MauiContext(platformApp.Services)));
        Android.StandIn.Screen.Show(window, platformApp.Services);
        window.Created();
    }

    protected internal override void OnResume()
    {
        base.OnResume();
        window.Activated();
    }
}

// Stands in for Android.App.Activity (Mono.Android): one screen with its window and lifecycle callbacks.
using Android.Content.PM;
using Android.OS;

namespace Android.App;

public class Activity : Android.Content.Context
{
    public Android.Views.Window Window { get; } = new();

    protected internal virtual void OnCreate(Bundle savedInstanceState)
    {
    }

    protected internal virtual void OnResume()
    {
    }

    public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
    }
}

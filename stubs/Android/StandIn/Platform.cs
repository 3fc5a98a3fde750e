// Stands in for the members of MAUI's Microsoft.Maui.ApplicationModel.Platform that only its Android
// build has: the application context and the activity in the foreground.
using Android.App;
using Android.Content;

namespace Android.StandIn;

public static class Platform
{
    public static Context AppContext => Android.App.Application.Context;

    public static Activity CurrentActivity => ActivityManager.Resumed;
}

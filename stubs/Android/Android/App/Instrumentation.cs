// Stands in for Android.App.Instrumentation (Mono.Android): the calls through which the system drives
// application and activity lifecycles.
using Android.OS;

namespace Android.App;

public class Instrumentation
{
    public void CallApplicationOnCreate(Application app) => app.OnCreate();

    public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

    public void CallActivityOnResume(Activity activity)
    {
        activity.OnResume();
        StandIn.ActivityManager.Resumed = activity;
    }
}

// Stands in for Android's activity manager: it resolves an intent to the activity that answers it (the
// named class of an explicit intent, else an activity whose [IntentFilter] matches the action, data
// scheme and host, and MIME type: the app's own, or those of the other apps on the device, in this
// stand-in), creates it and runs OnCreate on its own thread, as the activity starts after
// StartActivity has returned. It also answers runtime permission requests from device.json.
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.StandIn;

public static class ActivityManager
{
    /// <summary>The app's package name.</summary>
    internal static string AppPackage { get; set; }

    /// <summary>The activity in the foreground (MAUI's Platform.CurrentActivity).</summary>
    internal static Activity Resumed { get; set; }

    /// <summary>Activities of other apps: answer only while their app is installed (device.json's PaymentApps).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AppAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    internal static bool IsInstalled(string package) =>
        package == AppPackage || AndroidDevice.Info.PaymentApps.Contains(package);

    internal static void Start(Intent intent, Activity resultTo, int requestCode)
    {
        var type = Resolve(intent);
        var activity = (Activity)Activator.CreateInstance(type, nonPublic: true);
        activity.Intent = intent;
        activity.ResultTo = (resultTo, requestCode);
        Task.Run(() => new Instrumentation().CallActivityOnCreate(activity, null));
    }

    static Type Resolve(Intent intent)
    {
        if (intent.Component != null)
            return intent.Component.GetCustomAttribute<ActivityAttribute>() != null
                ? intent.Component
                : throw new ActivityNotFoundException($"Unable to find explicit activity class {intent.Component.FullName}; have you declared this activity in your AndroidManifest.xml?");
        var match = Activities().FirstOrDefault(t =>
            t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
                && (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme)
                && (f.DataHost == null || f.DataHost == intent.Data?.Host)
                && (f.DataMimeType == null || f.DataMimeType == intent.Type))
            && (t.GetCustomAttribute<AppAttribute>() is not { } app || IsInstalled(app.Name)));
        return match ?? throw new ActivityNotFoundException($"No Activity found to handle {intent}");
    }

    /// <summary>The activities declared by the assemblies loaded (the app, its libraries and this stand-in).</summary>
    static IEnumerable<Type> Activities() =>
        AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && (a == typeof(Activity).Assembly || a.GetReferencedAssemblies().Any(n => n.Name == typeof(Activity).Assembly.GetName().Name)))
            .SelectMany(a => a.GetTypes())
            .Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() != null);

    /// <summary>
    /// Answers a permission request as the user has: a permission device.json's GrantedPermissions lists
    /// is granted, any other denied.
    /// </summary>
    internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
    {
        var results = permissions.Select(activity.CheckSelfPermission).ToArray();
        Task.Run(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
    }
}

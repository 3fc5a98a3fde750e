// Stands in for Android.App.ApplicationAttribute and ActivityAttribute (Mono.Android): the manifest entries
// from which Android finds the application class and the launcher activity.
using Android.Content.PM;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string Theme { get; set; }
    public bool MainLauncher { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

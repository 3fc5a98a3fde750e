// Stands in for Android.App.ApplicationAttribute, ActivityAttribute and IntentFilterAttribute
// (Mono.Android): the manifest entries from which Android finds the application class, the activities,
// and which intents each activity answers.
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
    public bool Exported { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IntentFilterAttribute(string[] actions) : Attribute
{
    public string[] Actions { get; } = actions;
    public string DataScheme { get; set; }
    public string DataHost { get; set; }
    public string DataMimeType { get; set; }
}

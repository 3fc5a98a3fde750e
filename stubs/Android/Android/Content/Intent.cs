// Stands in for Android.Content.Intent and ActivityFlags (Mono.Android): a request to start an activity
// (a named class, or whatever answers its action, data and type) with its extras.
namespace Android.Content;

[Flags]
public enum ActivityFlags
{
    GrantReadUriPermission = 0x1,
    NewTask = 0x10000000,
}

public class Intent : Java.Lang.Object
{
    public const string ActionView = "android.intent.action.VIEW";

    readonly Dictionary<string, object> extras = new();

    public Intent()
    {
    }

    public Intent(string action) => Action = action;

    public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

    /// <summary>An intent for the activity class <paramref name="type"/> of the caller's own package.</summary>
    public Intent(Context packageContext, Type type) => Component = type;

    public string Action { get; set; }
    public Android.Net.Uri Data { get; private set; }
    public string Type { get; private set; }
    public ActivityFlags Flags { get; private set; }
    /// <summary>The activity class an explicit intent names.</summary>
    internal Type Component { get; }

    public Intent SetDataAndType(Android.Net.Uri data, string type)
    {
        Data = data;
        Type = type;
        return this;
    }

    public Intent SetFlags(ActivityFlags flags)
    {
        Flags = flags;
        return this;
    }

    public Intent AddFlags(ActivityFlags flags)
    {
        Flags |= flags;
        return this;
    }

    public Intent PutExtra(string name, string value)
    {
        extras[name] = value;
        return this;
    }

    public Intent PutExtra(string name, Java.Lang.Object value)
    {
        extras[name] = value;
        return this;
    }

    public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;

    public Java.Lang.Object GetParcelableExtra(string name) => extras.GetValueOrDefault(name) as Java.Lang.Object;

    public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component?.FullName} }}";
}

// Stands in for Android.Content.IntentFilter (Mono.Android): the actions a broadcast receiver listens for.
namespace Android.Content;

public class IntentFilter : Java.Lang.Object
{
    readonly List<string> actions = new();

    public IntentFilter(string action) => AddAction(action);

    public void AddAction(string action) => actions.Add(action);

    public bool HasAction(string action) => actions.Contains(action);
}

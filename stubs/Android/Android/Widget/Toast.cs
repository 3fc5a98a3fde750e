// Stands in for Android.Widget.Toast and ToastLength (Mono.Android): a short message over the screen.
// A shown toast is kept in Toast.Shown, the list of what the screen has shown.
namespace Android.Widget;

public enum ToastLength
{
    Long = 1,
}

public class Toast
{
    public static readonly List<string> Shown = new();

    readonly string text;

    Toast(string text) => this.text = text;

    public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new(text);

    public void Show()
    {
        lock (Shown)
            Shown.Add(text);
    }
}

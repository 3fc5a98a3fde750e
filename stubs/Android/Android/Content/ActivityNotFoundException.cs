// Stands in for Android.Content.ActivityNotFoundException (Mono.Android): no activity answers an intent.
namespace Android.Content;

public class ActivityNotFoundException : Exception
{
    public ActivityNotFoundException(string message) : base(message)
    {
    }
}

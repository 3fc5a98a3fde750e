// Stands in for Android.Content.Context (Mono.Android): the base of applications and activities.
namespace Android.Content;

public abstract class Context
{
}

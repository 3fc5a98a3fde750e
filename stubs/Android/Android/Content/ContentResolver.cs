// Stands in for Android.Content.ContentResolver (Mono.Android): access to content providers (the
// system settings, FileProvider content:// URIs).
namespace Android.Content;

public class ContentResolver : Java.Lang.Object
{
    /// <summary>Opens a content:// URI that a FileProvider handed out, or a file:// URI.</summary>
    public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(AndroidX.Core.Content.FileProvider.PathOf(uri));
}

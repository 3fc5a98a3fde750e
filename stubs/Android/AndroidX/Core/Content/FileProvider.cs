// Stands in for AndroidX.Core.Content.FileProvider (AndroidX Core): hands out content:// URIs for the
// app's files under the authority its manifest declares ("<package>.provider"), which other apps may
// read when the intent grants it.
using Android.Content;

namespace AndroidX.Core.Content;

public class FileProvider
{
    const string Root = "root";

    public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
    {
        if (authority != context.PackageName + ".provider")
            throw new ArgumentException($"Couldn't find meta-data for provider with authority {authority}");
        var relative = Path.GetRelativePath(Android.StandIn.AndroidDevice.DataFolder, file.AbsolutePath);
        return Android.Net.Uri.Parse($"content://{authority}/{Root}/{string.Join('/', relative.Split(Path.DirectorySeparatorChar).Select(System.Uri.EscapeDataString))}");
    }

    /// <summary>The file a content:// URI of this provider (or a file:// URI) names.</summary>
    internal static string PathOf(Android.Net.Uri uri) => uri.Scheme switch
    {
        "file" => uri.Path,
        "content" when uri.Path.StartsWith($"/{Root}/") => Path.Combine(Android.StandIn.AndroidDevice.DataFolder, uri.Path[(Root.Length + 2)..]),
        _ => throw new FileNotFoundException($"No content provider: {uri}"),
    };
}

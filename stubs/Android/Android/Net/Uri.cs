// Stands in for Android.Net.Uri (Mono.Android): a parsed URI (scheme, host, path, query parameters).
namespace Android.Net;

public class Uri : Java.Lang.Object
{
    readonly string text;

    Uri(string text) => this.text = text;

    public static Uri Parse(string uriString) => new(uriString);

    public static Uri FromFile(Java.IO.File file) => new(new System.Uri(file.AbsolutePath).AbsoluteUri);

    public string Scheme => text.IndexOf(':') is var i and > 0 ? text[..i] : null;

    public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.Host : null;

    public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : null;

    /// <summary>The decoded value of the first query parameter named <paramref name="key"/>, or null.</summary>
    public string GetQueryParameter(string key)
    {
        var q = text.IndexOf('?');
        if (q < 0)
            return null;
        foreach (var pair in text[(q + 1)..].Split('&'))
        {
            var eq = pair.IndexOf('=');
            var name = System.Uri.UnescapeDataString(eq < 0 ? pair : pair[..eq]);
            if (name == key)
                return eq < 0 ? "" : System.Uri.UnescapeDataString(pair[(eq + 1)..].Replace('+', ' '));
        }
        return null;
    }

    public override string ToString() => text;
}

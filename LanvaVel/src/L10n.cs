using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;

namespace LanvaVel;

/// <summary>
/// The app's texts, looked up by key in Resources/Strings/AppResources for the current UI culture.
/// A key with no text comes back as itself.
/// </summary>
public static class L10n
{
    static readonly ResourceManager resources = new("LanvaVel.Resources.Strings.AppResources", typeof(L10n).Assembly);
    static readonly ConcurrentDictionary<string, string> texts = new();

    public static string Localize(string key) =>
        texts.GetOrAdd(key, k => resources.GetString(k, CultureInfo.CurrentUICulture) ?? k);

    /// <summary>Forgets the texts looked up so far, so the next lookups follow a changed UI culture.</summary>
    public static void Reset() => texts.Clear();
}

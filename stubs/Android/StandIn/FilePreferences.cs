// Stands in for Android's SharedPreferences behind MAUI Essentials' Preferences: values are kept per
// shared name in preferences.json in the device's data folder.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Android.StandIn;

/// <summary>
/// Keeps preferences in memory per shared name (null becomes ""), loaded from preferences.json once
/// when constructed and rewritten whole after each change. Values are stored as invariant-culture
/// text (a DateTime as its ToBinary number) and converted back to the requested type by Get.
/// </summary>
sealed class FilePreferences : IPreferences
{
    readonly string file = Path.Combine(AndroidDevice.DataFolder, "preferences.json");
    readonly Dictionary<string, Dictionary<string, string>> stores;

    public FilePreferences()
    {
        stores = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
            : new();
    }

    Dictionary<string, string> Store(string sharedName)
    {
        var name = sharedName ?? "";
        if (!stores.TryGetValue(name, out var store))
            stores[name] = store = new();
        return store;
    }

    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(stores));

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (stores)
            return Store(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (stores)
        {
            Store(sharedName).Remove(key);
            Save();
        }
    }

    public void Clear(string sharedName = null)
    {
        lock (stores)
        {
            Store(sharedName).Clear();
            Save();
        }
    }

    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (stores)
        {
            if (value == null)
                Store(sharedName).Remove(key);
            else
                Store(sharedName)[key] = value switch
                {
                    DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                    DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                    _ => Convert.ToString(value, CultureInfo.InvariantCulture),
                };
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string text;
        lock (stores)
            if (!Store(sharedName).TryGetValue(key, out text))
                return defaultValue;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type == typeof(DateTime))
            return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
        if (type == typeof(DateTimeOffset))
            return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
        return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}

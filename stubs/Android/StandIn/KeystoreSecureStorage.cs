// Stands in for Android's SecureStorage behind MAUI Essentials: each value is encrypted with AES-GCM
// under a key the device keeps for the app (keystore.bin in the data folder, as the Android Keystore
// keeps it), and stored in the app's "<package>.microsoft.maui.essentials.preferences" shared
// preferences, as MAUI's Android implementation does.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Maui.Storage;

namespace Android.StandIn;

sealed class KeystoreSecureStorage : ISecureStorage
{
    static string SharedName => ActivityManager.AppPackage + ".microsoft.maui.essentials.preferences";

    static byte[] Key()
    {
        var file = Path.Combine(AndroidDevice.DataFolder, "keystore.bin");
        if (!File.Exists(file))
            File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(32));
        return File.ReadAllBytes(file);
    }

    public Task<string> GetAsync(string key)
    {
        var stored = Preferences.Default.Get<string>(key, null, SharedName);
        if (stored == null)
            return Task.FromResult<string>(null);
        var data = Convert.FromBase64String(stored);
        var plain = new byte[data.Length - 28];
        using var aes = new AesGcm(Key(), 16);
        aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);
        return Task.FromResult(Encoding.UTF8.GetString(plain));
    }

    public Task SetAsync(string key, string value)
    {
        var plain = Encoding.UTF8.GetBytes(value);
        var data = new byte[28 + plain.Length];
        RandomNumberGenerator.Fill(data.AsSpan(0, 12));
        using var aes = new AesGcm(Key(), 16);
        aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(28), data.AsSpan(12, 16));
        Preferences.Default.Set(key, Convert.ToBase64String(data), SharedName);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var had = Preferences.Default.ContainsKey(key, SharedName);
        Preferences.Default.Remove(key, SharedName);
        return had;
    }

    public void RemoveAll() => Preferences.Default.Clear(SharedName);
}

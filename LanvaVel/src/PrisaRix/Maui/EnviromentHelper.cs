/*
 * Android device helpers: one checks whether a package is installed by querying PackageManager on
 * a thread-pool thread. The other returns a device identifier: on API levels above 28 a GUID is
 * created once and kept in SecureStorage, and on older levels the system Android ID is used.
 */
using Android.OS;
using Microsoft.Maui.Storage;

namespace PrisaRix.Maui;
class EnviromentHelper
{
    public static async Task<bool> IsAppInstalled(string packageName)
    {
        return await Task.Run(() =>
        {
            var pm = Android.App.Application.Context.PackageManager;
            if (pm is null)
                return false;

            try
            {
                // GetPackageInfo throws NameNotFoundException for an unknown package, so reaching
                // the next line means the package exists. Flags 0 asks for no extra details.
                pm.GetPackageInfo(packageName, 0);
                return true;
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
            {
                return false;
            }
        });
    }
    public static async Task<string> GetDeviceIdAsync()
    {
        string deviceid;
        if ((int)Build.VERSION.SdkInt > 28)
        {
            deviceid = await SecureStorage.GetAsync("DEVICEUID");
            // Only the first call on a device finds no stored value, and that call saves the new
            // GUID so later calls return the same one.
            if (deviceid == null)
            {
                deviceid = Guid.NewGuid().ToString();
                await SecureStorage.SetAsync("DEVICEUID", deviceid);
            }
        }
        else
            deviceid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        // On the older path a null Android ID yields a fresh GUID that is not saved, so each such
        // call returns a different value.
        return deviceid ?? Guid.NewGuid().ToString();
    }
}

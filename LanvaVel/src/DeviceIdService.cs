/*
 * Returns the Android secure ID string, read through the application context's content resolver.
 */
namespace LanvaVel
{
    class DeviceIdService
    {
        public string GetDeviceID()
        {
            return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }
    }
}

// Stands in for Android.Provider.Settings (Mono.Android): system settings screens' actions and the
// secure settings (the device's Android id from device.json).
using Android.Content;

namespace Android.Provider;

public static class Settings
{
    public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";

    public static class Secure
    {
        public const string AndroidId = "android_id";

        public static string GetString(ContentResolver resolver, string name) =>
            name == AndroidId ? StandIn.AndroidDevice.Info.AndroidId : null;
    }
}

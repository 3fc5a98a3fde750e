using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Microsoft.Maui;

namespace LanvaVel
{
    /// <summary>
    /// These changes are handled in place, so rotating or switching theme does not recreate the
    /// activity.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : MauiAppCompatActivity
    {
        public static MainActivity Instance;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so code run during creation can reach it; it holds the
            // latest created activity.
            Instance = this;
            base.OnCreate(savedInstanceState);
            // Runs after base.OnCreate so MAUI platform helpers get the created activity and its
            // saved state.
#if ANDROID
            Microsoft.Maui.ApplicationModel.Platform.Init(this, savedInstanceState);
#endif
            Window.AddFlags(WindowManagerFlags.Fullscreen);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Forwarded so permission requests made through MAUI complete.
#if ANDROID
            Microsoft.Maui.ApplicationModel.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
#endif

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

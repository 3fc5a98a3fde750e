using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using LanvaVel.Helpers;
#if ANDROID
using Platform = Microsoft.Maui.ApplicationModel.Platform;
#else
// MAUI's Platform.AppContext and CurrentActivity exist only in its Android build.
using Platform = Android.StandIn.Platform;
#endif

namespace LanvaVel
{
    class AppUpdateService : IAppUpdateService
    {
        /// <summary>
        /// Permission requests only open system prompts and return at once, so the install can
        /// start before the user has answered them.
        /// </summary>
        public void ExecuteFile(string file)
        {
            CheckPermissions();

            InstallAPK(file);
        }

        static void CheckPermissions()
        {
            // The per-app "install unknown apps" setting exists only from API 26; older versions
            // rely on the global setting.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                if (!Platform.AppContext.PackageManager.CanRequestPackageInstalls())
                {
                    // Sends the user to this app's own settings page; the request code 1 is not
                    // read in this class.
                    Platform.CurrentActivity.StartActivityForResult(new Intent(
                        Android.Provider.Settings.ActionManageUnknownAppSources,
                        Android.Net.Uri.Parse($"package:{Platform.AppContext.PackageName}")),
                        1);
                }
            }

            if (Platform.AppContext.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                // Both storage permissions are requested together when read access is missing.
                Platform.CurrentActivity.RequestPermissions([
                    Android.Manifest.Permission.WriteExternalStorage,
                    Android.Manifest.Permission.ReadExternalStorage], 1);
            }


            // Runs even right after the request above, since that request has not been answered
            // yet.
            if (Platform.AppContext.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                Platform.CurrentActivity.RequestPermissions([
                    Android.Manifest.Permission.WriteExternalStorage], 1);
            }

        }

        public string GetDownloadFolder()
        {
            // App-specific external Documents folder; GetExternalFilesDir returns null when
            // external storage is unavailable.
            var docsFolder = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).AbsoluteFile.Path;

            return docsFolder;
        }


        void InstallAPK(string path)
        {
            const string MIME_TYPE = "application/vnd.android.package-archive";

            var javaFile = new Java.IO.File(path);

            // A missing file only shows a toast and nothing is installed.
            if (javaFile.Exists())
            {

                Intent runInstall = new Intent(Intent.ActionView);

                runInstall.SetDataAndType(uriFromFile(Platform.AppContext, javaFile), MIME_TYPE);

                // Needed because the activity is started from the application context rather than
                // from an activity.
                runInstall.AddFlags(ActivityFlags.NewTask);
                // Lets the package installer read the content URI handed out by the FileProvider.
                runInstall.AddFlags(ActivityFlags.GrantReadUriPermission);

                try
                {
                    // A device with no activity for the APK MIME type makes this throw, and the
                    // exception is swallowed, so the call fails silently.
                    Platform.AppContext.StartActivity(runInstall);
                }
                catch (ActivityNotFoundException)
                {
                }
            }
            else
            {
                Android.Widget.Toast.MakeText(Platform.AppContext, "installing", Android.Widget.ToastLength.Long).Show();
            }
                    }


        private static Android.Net.Uri uriFromFile(Context context, Java.IO.File file)
        {
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                // The authority must match "<package>.provider" as declared for the FileProvider
                // in the manifest.
                return FileProvider.GetUriForFile(context, Platform.AppContext.PackageName + ".provider", file);
            }
            else
            {
                return Android.Net.Uri.FromFile(file);
            }

        }
    }
}

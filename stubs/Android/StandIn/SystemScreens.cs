// Stands in for two system apps: the package installer, which takes an APK handed to it by an
// ACTION_VIEW intent and stages it for install in installer/ in the data folder, and the settings
// screen where the user allows the app to install unknown apps (asked as an alert, answered from
// Dialogs' queue).
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Maui.Controls.Internals;

namespace Android.StandIn;

[Activity]
[IntentFilter(new[] { Intent.ActionView }, DataMimeType = "application/vnd.android.package-archive")]
sealed class PackageInstallerScreen : Activity
{
    /// <summary>The APKs the installer took, oldest first (copies are in installer/).</summary>
    public static readonly List<string> Staged = new();

    protected internal override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        if (!AndroidDevice.Info.CanRequestPackageInstalls)
            Android.Widget.Toast.MakeText(this, "For your security, your tablet is not allowed to install unknown apps from this source.", Android.Widget.ToastLength.Long).Show();
        else if (Intent.Data.Scheme == "content" && !Intent.Flags.HasFlag(ActivityFlags.GrantReadUriPermission))
            Android.Widget.Toast.MakeText(this, "There was a problem while parsing the package.", Android.Widget.ToastLength.Long).Show();
        else
        {
            var folder = Path.Combine(AndroidDevice.DataFolder, "installer");
            Directory.CreateDirectory(folder);
            var staged = Path.Combine(folder, Path.GetFileName(Intent.Data.Path));
            using (var apk = ContentResolver.OpenInputStream(Intent.Data))
            using (var copy = File.Create(staged))
                apk.CopyTo(copy);
            lock (Staged)
                Staged.Add(staged);
        }
        Finish();
    }
}

[Activity]
[IntentFilter(new[] { Android.Provider.Settings.ActionManageUnknownAppSources })]
sealed class UnknownAppSourcesScreen : Activity
{
    protected internal override async void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var package = Intent.Data?.ToString().Replace("package:", "");
        if (await Dialogs.Alert(null, new AlertArguments("Install unknown apps", $"Allow from this source: {package}", "Allow", "Cancel")))
        {
            AndroidDevice.Info.CanRequestPackageInstalls = true;
            AndroidDevice.Save();
            SetResult(Result.Ok);
        }
        Finish();
    }
}

// Stands in for Android.Content.Context (Mono.Android): the base of applications and activities, through
// which the app reaches system services, other activities, broadcasts, its package and its files.
using Android.Content.PM;

namespace Android.Content;

public abstract class Context : Java.Lang.Object
{
    public const string AudioService = "audio";
    public const string BluetoothService = "bluetooth";
    public const string UsbService = "usb";
    public const string WifiService = "wifi";

    /// <summary>The system service registered under <paramref name="name"/>, or null.</summary>
    public Java.Lang.Object GetSystemService(string name) => StandIn.SystemServices.Get(name);

    /// <summary>Starts the activity the intent resolves to (ActivityNotFoundException when none does).</summary>
    public virtual void StartActivity(Intent intent) => StandIn.ActivityManager.Start(intent, null, 0);

    public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
    {
        StandIn.Broadcasts.Register(this, receiver, filter);
        return null;
    }

    public void UnregisterReceiver(BroadcastReceiver receiver) => StandIn.Broadcasts.Unregister(receiver);

    public PackageManager PackageManager { get; } = new();

    public string PackageName => StandIn.ActivityManager.AppPackage;

    public ContentResolver ContentResolver { get; } = new();

    /// <summary>The app's folder of <paramref name="type"/> (e.g. Documents) on external storage, created on first use.</summary>
    public Java.IO.File GetExternalFilesDir(string type)
    {
        var path = Path.Combine(StandIn.AndroidDevice.DataFolder, "external", "Android", "data", StandIn.ActivityManager.AppPackage, "files", type ?? "");
        Directory.CreateDirectory(path);
        return new Java.IO.File(path);
    }

    public Permission CheckSelfPermission(string permission) =>
        StandIn.AndroidDevice.Info.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
}

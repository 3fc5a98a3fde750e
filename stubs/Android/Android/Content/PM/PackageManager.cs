// Stands in for Android.Content.PM.PackageManager and PackageInfo (Mono.Android): the packages installed
// on the device (the app itself and the payment apps device.json lists) and the app's right to install
// packages.
namespace Android.Content.PM;

public class PackageManager : Java.Lang.Object
{
    public sealed class NameNotFoundException : Exception
    {
        public NameNotFoundException(string name) : base(name)
        {
        }
    }

    public PackageInfo GetPackageInfo(string packageName, int flags) =>
        StandIn.ActivityManager.IsInstalled(packageName)
            ? new PackageInfo { PackageName = packageName }
            : throw new NameNotFoundException(packageName);

    public bool CanRequestPackageInstalls() => StandIn.AndroidDevice.Info.CanRequestPackageInstalls;
}

public class PackageInfo : Java.Lang.Object
{
    public string PackageName { get; set; }
}

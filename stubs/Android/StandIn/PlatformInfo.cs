// Stands in for what Android reports to MAUI Essentials' DeviceInfo and AppInfo: the device facts from
// device.json and the app package's name and version (read from the app assembly, as Android reads
// them from the installed package).
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Android.StandIn;

sealed class AndroidDeviceInfo : IDeviceInfo
{
    public string Model => AndroidDevice.Info.Model;
    public string Manufacturer => AndroidDevice.Info.Manufacturer;
    public string Name => AndroidDevice.Info.Name;
    public string VersionString => AndroidDevice.Info.VersionString;
    public Version Version => Version.TryParse(VersionString, out var v) ? v : new Version(int.Parse(VersionString), 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Tablet;
    public DeviceType DeviceType => DeviceType.Physical;
}

sealed class AndroidAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => app.GetName().Name;
    public string Name => app.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? PackageName;
    public string VersionString => Version.ToString(3);
    public Version Version => app.GetName().Version;
    public string BuildString => Version.Build.ToString();
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

// Installs what the Android platform gives MAUI Essentials and Controls: Preferences, DeviceInfo, AppInfo,
// MainThread, Vibration, SecureStorage, the dispatcher and the named font sizes. MAUI keeps these hooks internal on net10.0, so
// they are reached by reflection.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

#pragma warning disable CS0612 // IFontNamedSizeService and NamedSize are obsolete but still what FontSize="Medium" resolves through

namespace Android.StandIn;

public static class Essentials
{
    const BindingFlags Hook = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

    static void Call(Type type, string method, params object[] args) =>
        (type.GetMethod(method, Hook) ?? throw new MissingMethodException(type.FullName, method)).Invoke(null, args);

    /// <param name="app">The app package's assembly (its name and version are what AppInfo reports).</param>
    public static void Install(Assembly app)
    {
        if (AndroidDevice.DataFolder == null)
            throw new InvalidOperationException("AndroidDevice.Open(dataFolder) must run first.");
        Call(typeof(Preferences), "SetDefault", new FilePreferences());
        Call(typeof(DeviceInfo), "SetCurrent", new AndroidDeviceInfo());
        Call(typeof(AppInfo), "SetCurrent", new AndroidAppInfo(app));
        ActivityManager.AppPackage = AppInfo.Current.PackageName;
        Call(typeof(Vibration), "SetDefault", new Vibrator());
        Call(typeof(SecureStorage), "SetDefault", new KeystoreSecureStorage());
        Call(typeof(MainThread), "SetCustomImplementation", () => true, (Action<Action>)(a => MainLooper.Instance.Dispatch(a)));
        DispatcherProvider.SetCurrent(MainLooper.Instance);
        DependencyService.Register<IFontNamedSizeService, FontNamedSizes>();
    }

    /// <summary>Android's sizes for the named font sizes ("Small", "Medium", ...).</summary>
    sealed class FontNamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };
    }
}

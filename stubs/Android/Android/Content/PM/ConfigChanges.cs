// Stands in for Android.Content.PM.ConfigChanges, Permission and ScreenOrientation (Mono.Android).
namespace Android.Content.PM;

/// <summary>
/// Defines only five of Android's configuration-change flags; others such as Keyboard and Locale
/// are missing in this stub.
/// </summary>
[Flags]
public enum ConfigChanges
{
    Orientation = 0x80,
    ScreenLayout = 0x100,
    UiMode = 0x200,
    ScreenSize = 0x400,
    SmallestScreenSize = 0x800,
}

public enum Permission
{
    Denied = -1,
    Granted = 0,
}

public enum ScreenOrientation
{
    Unspecified = -1,
    Landscape = 0,
    Portrait = 1,
    Sensor = 4,
}

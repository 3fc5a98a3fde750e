// Stands in for Android.Content.PM.ConfigChanges and Permission (Mono.Android).
namespace Android.Content.PM;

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
    Granted = 0,
}

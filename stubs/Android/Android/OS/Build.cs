// Stands in for Android.OS.Build and BuildVersionCodes (Mono.Android): the device's API level, from device.json.
namespace Android.OS;

public enum BuildVersionCodes
{
    S = 31,
}

public static class Build
{
    public static class VERSION
    {
        public static BuildVersionCodes SdkInt => (BuildVersionCodes)StandIn.AndroidDevice.Info.SdkInt;
    }
}

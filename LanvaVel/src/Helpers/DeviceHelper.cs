using Android.Content.PM;
#if ANDROID
using Platform = Microsoft.Maui.ApplicationModel.Platform;
#else
// MAUI's Platform.AppContext and CurrentActivity exist only in its Android build.
using Platform = Android.StandIn.Platform;
#endif

namespace LanvaVel.Helpers;

static class DeviceHelper
{
    /// <summary>
    /// 0 locks landscape, 1 locks portrait, and any other value lets the sensor decide.
    /// </summary>
    public static void SetDeviceOrientation(int value)
    {
        if (value == 0)
        {
            Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Landscape;
        }
        else if (value == 1)
        {
            Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Portrait;
        }
        else
        {
            Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Sensor;
        }
    }
}

using Android.Content.PM;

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
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Landscape;
        }
        else if (value == 1)
        {
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Portrait;
        }
        else
        {
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Sensor;
        }
    }
}

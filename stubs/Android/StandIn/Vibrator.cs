// Stands in for Android's vibrator behind MAUI Essentials' Vibration: the vibrations the motor made,
// oldest first (Vibrator.Vibrations).
using Microsoft.Maui.Devices;

namespace Android.StandIn;

public sealed class Vibrator : IVibration
{
    public static readonly List<TimeSpan> Vibrations = new();

    public bool IsSupported => true;

    public void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));

    public void Vibrate(TimeSpan duration)
    {
        lock (Vibrations)
            Vibrations.Add(duration);
    }

    public void Cancel()
    {
    }
}

// Stands in for the device's speaker: the sound effects and tones it played, oldest first.
namespace Android.StandIn;

public static class Speaker
{
    public static readonly List<string> Played = new();

    internal static void Play(string sound)
    {
        lock (Played)
            Played.Add(sound);
    }
}

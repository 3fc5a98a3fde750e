// Stands in for Android.Media.AudioManager, ToneGenerator and their enums (Mono.Android): the device's
// sound effects and tones. What the speaker plays is kept in Android.StandIn.Speaker.Played.
namespace Android.Media;

public enum SoundEffect
{
    KeypressSpacebar = 6,
    KeypressReturn = 8,
}

public enum Stream
{
    Music = 3,
}

public enum Tone
{
    PropBeep = 24,
    PropPrompt = 27,
}

public sealed class AudioManager : Java.Lang.Object
{
    public void PlaySoundEffect(SoundEffect effectType, float volume) => StandIn.Speaker.Play($"{effectType} volume {volume}");
}

public sealed class ToneGenerator : Java.Lang.Object
{
    readonly Stream stream;
    readonly int volume;

    public ToneGenerator(Stream streamType, int volume)
    {
        stream = streamType;
        this.volume = volume;
    }

    /// <summary>Starts the tone and returns at once; it stops after <paramref name="durationMs"/>.</summary>
    public bool StartTone(Tone toneType, int durationMs)
    {
        StandIn.Speaker.Play($"{toneType} {durationMs} ms on {stream} volume {volume}");
        return true;
    }
}

/*
 * Plays short feedback sounds: key and sale sounds are system sound effects from the AudioManager,
 * while scan and notification sounds are tones from one shared ToneGenerator.
 */
using Android.Content;
using Android.Media;

namespace LanvaVel
{
    class SoundService
    {
        /// <summary>
        /// Static, so setting it false silences every instance; each play method checks it first
        /// and returns without sound.
        /// </summary>
        public static bool SoundsEnabled = true;
        AudioManager audioService;
        ToneGenerator toneGen1 = new ToneGenerator(Android.Media.Stream.Music, 100);

        public SoundService()
        {
            Context context = global::Android.App.Application.Context;
            audioService = (AudioManager)context.GetSystemService(Context.AudioService);

        }




        public void PlayKeySound()
        {
            if (!SoundsEnabled) return;

            audioService.PlaySoundEffect(SoundEffect.KeypressReturn, 10f);

           

        }


        public void PlaySaleSound()
        {
            if (!SoundsEnabled) return;

            audioService.PlaySoundEffect(SoundEffect.KeypressSpacebar, 10f);
        }

        public void PlayBacodeScan()
        {
            if (!SoundsEnabled) return;

            toneGen1.StartTone(Tone.PropBeep, 150);
        }


        public void PlayNotification()
        {
            if (!SoundsEnabled) return;

            // Tone durations are in milliseconds, so this prompt lasts 1000 and the scan beep 150.
            toneGen1.StartTone(Tone.PropPrompt, 1000);

        }
    }
}

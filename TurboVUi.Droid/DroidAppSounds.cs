/*
 * Plays the app's short feedback sounds for push-to-talk and recording events. The constructor
 * loads seven raw clips into a one-stream SoundPool and measures each clip's length with
 * MediaPlayer, with a fixed fallback per clip. Each Play method starts its clip at full volume,
 * once, at normal speed, and then blocks the calling thread for the measured length, so the
 * caller's next step comes after the sound instead of overlapping it.
 */
using Android.Content;
using Android.Media;

using TurboVUiAppController;
using TurboVUiForms.Android;


namespace Droid
{
    public class DroidAppSounds : IAppSounds
    {
        private readonly SoundPool soundPool;
        private readonly int successSoundID;
        private readonly int failedSoundID;
        private readonly int audioGoSoundID;
        private readonly int audioStopSoundID;
        private readonly int preSuccessSoundID;
        private readonly int recordUnavailableSoundID;
        private readonly int recordingDoneSoundID;

        private readonly int successSoundDuration;
        private readonly int failedSoundDuration;
        private readonly int audioGoSoundDuration;
        private readonly int audioStopSoundDuration;
        private readonly int preSuccessSoundDuration;
        private readonly int recordUnavailableSoundDuration;
        private readonly int recordingDoneSoundDuration;

        public DroidAppSounds(Context context)
        {
            // The SoundPool builder needs API 21; older versions use the deprecated constructor on
            // the music stream. One stream means only one of these sounds plays at a time.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                soundPool = new SoundPool.Builder().SetMaxStreams(1).Build();
            }
            else
            {
                soundPool = OBSOLETE_CreateSoundPool();
            }

            // Load returns an ID at once while the clip decodes in the background; these IDs are
            // what Play takes.
            successSoundID = soundPool.Load(context, Resource.Raw.sound_success, 0);
            failedSoundID = soundPool.Load(context, Resource.Raw.sound_failed, 0);
            audioGoSoundID = soundPool.Load(context, Resource.Raw.audio_go, 0);
            audioStopSoundID = soundPool.Load(context, Resource.Raw.audio_stop, 0);
            preSuccessSoundID = soundPool.Load(context, Resource.Raw.pre_sound_success, 0);
            recordUnavailableSoundID = soundPool.Load(context, Resource.Raw.sound_recording_unavailable, 0);
            recordingDoneSoundID = soundPool.Load(context, Resource.Raw.sound_recording_done, 0);

            // The last argument is the fallback in milliseconds, used only when the clip cannot be
            // measured.
            successSoundDuration = getSoundDuration(context, Resource.Raw.sound_success,               160);
            failedSoundDuration = getSoundDuration(context, Resource.Raw.sound_failed,                500);
            audioGoSoundDuration = getSoundDuration(context, Resource.Raw.audio_go,                    400);
            audioStopSoundDuration = getSoundDuration(context, Resource.Raw.audio_stop,                400);
            preSuccessSoundDuration = getSoundDuration(context, Resource.Raw.pre_sound_success,        150);
            recordUnavailableSoundDuration = getSoundDuration(context, Resource.Raw.sound_recording_unavailable,500);
            recordingDoneSoundDuration = getSoundDuration(context, Resource.Raw.sound_recording_done,  150);
        }

        /// <summary>
        /// Returns the clip's length plus 100 ms, so a 300 ms clip gives 400. Any failure to create
        /// or read the player returns defaultValue unchanged, without the extra 100.
        /// </summary>
        private int getSoundDuration(Context context, int rawId, int defaultValue) {
            try
            {

                int rtnVal = defaultValue;
                using (MediaPlayer mpLoad = MediaPlayer.Create(context, rawId)) {
                    rtnVal = mpLoad.Duration;
                }
                return rtnVal + 100;
            }
            catch
            {
                return defaultValue;
            }
        }

        public SoundPool OBSOLETE_CreateSoundPool()
        {
            return new SoundPool(1, Stream.Music, 0);
        }

        public void PlayPTTSuccess()
        {
            // Arguments: left and right volume 1, priority 0, no loop, rate 1; the sleep then
            // holds the thread for the clip's measured length.
            soundPool.Play(successSoundID, 1, 1, 0, 0, 1);
            System.Threading.Thread.Sleep(successSoundDuration);
        }

        public void PlayPTTPreSuccess()
        {
            soundPool.Play(preSuccessSoundID, 1, 1, 0, 0, 1);
            System.Threading.Thread.Sleep(preSuccessSoundDuration);
        }

        public void PlayRecordingDone()
        {
            soundPool.Play(recordingDoneSoundID, 1, 1, 0, 0, 1);
            System.Threading.Thread.Sleep(recordingDoneSoundDuration);
        }

        public void PlayAudioGo()
        {
            soundPool.Play(audioGoSoundID, 1f, 1f, 0, 0, 1f);
            System.Threading.Thread.Sleep(audioGoSoundDuration);
        }

        public void PlayAudioStop()
        {
            soundPool.Play(audioStopSoundID, 1, 1, 0, 0, 1);
            System.Threading.Thread.Sleep(audioStopSoundDuration);
        }

        public void PlayPTTFailed()
        {
            soundPool.Play(failedSoundID, 1, 1, 0, 0, 1);
            System.Threading.Thread.Sleep(failedSoundDuration);
        }

        public void PlayPTTRecordUnavailable()
        {
            soundPool.Play(recordUnavailableSoundID, 1, 1, 0, 0, 1);
            System.Threading.Thread.Sleep(recordUnavailableSoundDuration);
        }
    }
}

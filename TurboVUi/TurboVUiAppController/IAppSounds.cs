/*
 * Declares the audio cues the controller plays around PTT presses, transmission start, recording
 * end and failures.
 */
namespace TurboVUiAppController
{
    public interface IAppSounds
    {
        void PlayAudioGo();
        void PlayAudioStop();

        void PlayPTTSuccess();
        void PlayPTTPreSuccess();

        void PlayRecordingDone();

        void PlayPTTFailed();
        void PlayPTTRecordUnavailable();
    }
}

/*
 * Factories that create an audio player or recorder for a given uid; the recorder factory also
 * reports whether it can create one and stops every recording.
 */
using ValneTia.Audio;

namespace DrabeLio.Core.Client
{
    public interface IAudioPlayerFactory
    {
        IAudioPlayer CreateAudioPlayer(string uid);
    }

    public interface IAudioRecorderFactory
    {
        IAudioRecorder CreateAudioRecorder(string uid);
        bool CanCreateRecorder { get; }

        void StopAllRecording();
    }
}

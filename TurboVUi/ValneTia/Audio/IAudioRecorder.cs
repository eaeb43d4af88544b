/*
 * A recorder delivers audio as byte arrays through AudioDataRecordedEvent, passing itself as
 * sender, and exposes its PCM format, start, stop and a started flag.
 */
using System;

namespace ValneTia.Audio
{
    public delegate void AudioDataRecorded(IAudioRecorder recorder, byte[] audioData);
    public interface IAudioRecorder : IDisposable
    {
        event AudioDataRecorded AudioDataRecordedEvent;
        PCMFormat PCMFormat { get; }

        void Start();
        void Stop();

        bool HasBeenStarted { get; }
    }
}

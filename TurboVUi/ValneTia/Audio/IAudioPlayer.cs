/*
 * Audio playback contract: callers write byte arrays to a player with a PCM format, a volume,
 * start and stop, and a done flag.
 */
using System;

namespace ValneTia.Audio
{
    public interface IAudioPlayer : IDisposable
    {
        PCMFormat PCMFormat { get; }
        double Volume { get; set; }

        void Write(byte[] audio);

        void Start();
        void Stop();

        bool isDone { get; }
    }
}

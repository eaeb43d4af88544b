// Stand-in for the audio devices of Mono.Android (Android.Media.AudioRecord, AudioTrack and the
// audio effects): the microphone reads raw 16-bit mono PCM from the file named by TURBOVUI_MIC,
// paced at the sample rate (silence when unset or past its end); the speaker appends what it plays
// to the file named by TURBOVUI_SPEAKER (discards when unset). The device has no audio effects.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1, VoiceCommunication = 7 }
    public enum ChannelIn { Mono = 16 }
    public enum ChannelOut { Mono = 4 }
    public enum Encoding { Pcm16bit = 2 }
    public enum State { Uninitialized = 0, Initialized = 1 }
    public enum AudioTrackMode { Static = 0, Stream = 1 }

    public class AudioRecord : Java.Lang.Object
    {
        private static int sessions;
        private readonly int sampleRate;
        private FileStream mic;
        private Stopwatch clock;
        private long bytesDelivered;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
            AudioSessionId = Interlocked.Increment(ref sessions);
            State = State.Initialized;
        }

        public State State { get; private set; }
        public int AudioSessionId { get; private set; }

        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            // Gives a tenth of a second of 16-bit mono whatever the channel and format, so 16000
            // Hz gives 3200 bytes; Android's minimum depends on the device.
            return sampleRateInHz / 10 * 2;
        }

        public void StartRecording()
        {
            string path = Environment.GetEnvironmentVariable("TURBOVUI_MIC");
            mic = string.IsNullOrEmpty(path) ? null : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            bytesDelivered = 0;
            clock = Stopwatch.StartNew();
        }

        /// <summary>
        /// Blocks until the sound of count bytes has been "heard", as a real microphone does.
        /// </summary>
        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (clock == null) return -3;
            long due = (long)((bytesDelivered + sizeInBytes) * 1000.0 / (sampleRate * 2));
            long wait = due - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
            Array.Clear(audioData, offsetInBytes, sizeInBytes);
            int read = 0;
            while (mic != null && read < sizeInBytes)
            {
                int n = mic.Read(audioData, offsetInBytes + read, sizeInBytes - read);
                if (n <= 0) break;
                read += n;
            }
            bytesDelivered += sizeInBytes;
            return sizeInBytes;
        }

        public void Stop()
        {
            clock = null;
            mic?.Dispose();
            mic = null;
        }

        public void Release()
        {
            Stop();
            State = State.Uninitialized;
        }
    }

    public class AudioTrack : Java.Lang.Object
    {
        private static readonly object speakerLock = new object();
        private bool playing;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            State = State.Initialized;
        }

        public State State { get; private set; }
        public float Volume { get; private set; } = 1;

        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
        {
            return sampleRateInHz / 10 * 2;
        }

        public void Play()
        {
            playing = true;
        }

        /// <summary>
        /// The gain is only stored: Write never scales the samples by it, unlike Android.
        /// </summary>
        public int SetVolume(float gain)
        {
            Volume = gain;
            return 0;
        }

        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            // A write before Play fails with -3 here, while Android's stream mode accepts writes
            // made before play.
            if (!playing) return -3;
            string path = Environment.GetEnvironmentVariable("TURBOVUI_SPEAKER");
            if (!string.IsNullOrEmpty(path))
            {
                lock (speakerLock)
                    using (var speaker = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        speaker.Write(audioData, offsetInBytes, sizeInBytes);
            }
            return sizeInBytes;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Release()
        {
            Stop();
            State = State.Uninitialized;
        }
    }
}

namespace Android.Media.Audiofx
{
    public class NoiseSuppressor : AudioEffect
    {
        public static bool IsAvailable { get { return false; } }
        public static NoiseSuppressor Create(int audioSession) { return null; }
    }

    public class AutomaticGainControl : AudioEffect
    {
        public static bool IsAvailable { get { return false; } }
        public static AutomaticGainControl Create(int audioSession) { return null; }
    }
}

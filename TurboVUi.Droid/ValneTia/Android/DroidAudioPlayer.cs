/*
 * Plays raw PCM through an Android AudioTrack that Start creates. Write first multiplies the
 * samples by a fixed gain and, if enabled, runs them through an AutomaticGainController, then
 * hands them to the track. Every use of the track happens under the sync lock, so Volume, Write,
 * Stop and Dispose may come from different threads. Audio written before Start or after Dispose
 * finds no track and is dropped.
 */
using System;
using Android.Media;
using ValneTia.Audio;

namespace ValneTia.Android
{
    /// <summary>
    /// Plays 16-bit mono PCM through a streaming AudioTrack on the voice-call stream. The playback
    /// gain (in millibels) and, when asked for, automatic gain control are applied to the samples;
    /// Volume sets the track's volume.
    /// </summary>
    public class DroidAudioPlayer : IAudioPlayer
    {
        private readonly int bufferSizeInBytes;
        private readonly float gain;
        private readonly AutomaticGainController gainController;
        private readonly object sync = new object();
        private AudioTrack track;
        private double volume = 1;
        private bool isStopped;

        public DroidAudioPlayer(PCMFormat format, int bufferSizeInBytes, int playbackGainmB, bool useAutomaticGainControl)
        {
            PCMFormat = format;
            this.bufferSizeInBytes = bufferSizeInBytes;
            // Millibels become an amplitude factor, 10^(mB/2000): 600 mB gives about 1.995 and
            // -600 about 0.501. 0 gives exactly 1, which makes Write skip scaling.
            gain = (float)Math.Pow(10, playbackGainmB / 2000.0);
            if (useAutomaticGainControl) gainController = new AutomaticGainController(0.01f, 0.5f, format.BitSize);
        }

        public PCMFormat PCMFormat { get; private set; }

        public double Volume
        {
            get { return volume; }
            set
            {
                lock (sync)
                {
                    volume = value;
                    // Before Start or after Dispose there is no track, but the value is still kept
                    // in volume and applied by Start.
                    track?.SetVolume((float)value);
                }
            }
        }

        /// <summary>
        /// True once the player has been stopped: what was written has gone to the track.
        /// </summary>
        public bool isDone { get { return isStopped; } }

        public void Start()
        {
            lock (sync)
            {
                // An existing track, even one halted by Stop, makes Start return at once; a new
                // track is built only after Dispose has cleared the field.
                if (track != null) return;
                int minimum = AudioTrack.GetMinBufferSize(PCMFormat.SampleRateInHz, ChannelOut.Mono, Encoding.Pcm16bit);
                track = new AudioTrack(Stream.VoiceCall, PCMFormat.SampleRateInHz, ChannelOut.Mono, Encoding.Pcm16bit, Math.Max(minimum, bufferSizeInBytes), AudioTrackMode.Stream);
                track.SetVolume((float)volume);
                track.Play();
                isStopped = false;
            }
        }

        public void Write(byte[] audio)
        {
            if (audio == null || audio.Length == 0) return;
            if (gain != 1f) audio = AudioUtil.NormToRaw(AudioUtil.Clamp(AudioUtil.ScaleAudio(AudioUtil.RawToNorm(audio, PCMFormat.BitSize), gain)), PCMFormat.BitSize);
            if (gainController != null) audio = gainController.ProcessSignal(audio);
            // Only the track write is locked and the sample processing above runs outside it, so
            // Dispose cannot release the track in the middle of a write.
            lock (sync)
            {
                track?.Write(audio, 0, audio.Length);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                track?.Stop();
                isStopped = true;
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                track?.Release();
                track = null;
                isStopped = true;
            }
        }
    }
}

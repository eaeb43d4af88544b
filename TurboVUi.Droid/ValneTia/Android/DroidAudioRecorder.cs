/*
 * Captures microphone audio with an Android AudioRecord. Start opens it, attaches the optional
 * platform effects to its session and starts a background thread. That thread reads fixed-size
 * buffers, scales them by the record gain and raises AudioDataRecordedEvent for each one. Stop
 * clears isRecording, waits for the thread, then disposes the effects and releases the recorder.
 * HasBeenStarted is set by a successful Start and never cleared, so a recorder that has been
 * stopped does not start again.
 */
using System;
using System.Threading;
using Android.Media;
using Android.Media.Audiofx;
using ValneTia.Audio;

namespace ValneTia.Android
{
    /// <summary>
    /// Records 16-bit mono PCM from the microphone and hands it on in buffers of the size the
    /// factory asks for, each raised as AudioDataRecordedEvent from the recording thread. The
    /// platform's noise suppressor and gain control are used when asked for and the device has
    /// them; the record gain (in millibels) is applied to the samples.
    /// </summary>
    public class DroidAudioRecorder : IAudioRecorder
    {
        public event AudioDataRecorded AudioDataRecordedEvent;

        private readonly int bufferSizeInBytes;
        private readonly bool useNoiseReduction;
        private readonly float gain;
        private readonly bool useAutomaticGainControl;
        private readonly object sync = new object();
        private AudioRecord record;
        private AudioEffect noiseSuppressor, gainControl;
        private Thread recordThread;
        private volatile bool isRecording;

        public DroidAudioRecorder(PCMFormat format, int bufferSizeInBytes, bool useNoiseReduction, int recordGainmB, bool useAutomaticGainControl)
        {
            PCMFormat = format;
            // Each read is at least one frame: with a FrameSize of 2 and a requested size of 0,
            // each read asks for 2 bytes.
            this.bufferSizeInBytes = Math.Max(format.FrameSize, bufferSizeInBytes);
            this.useNoiseReduction = useNoiseReduction;
            gain = (float)Math.Pow(10, recordGainmB / 2000.0);
            this.useAutomaticGainControl = useAutomaticGainControl;
        }

        public PCMFormat PCMFormat { get; private set; }
        public bool HasBeenStarted { get; private set; }

        /// <summary>
        /// A microphone that cannot be opened leaves HasBeenStarted false.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                if (HasBeenStarted) return;
                int minimum = AudioRecord.GetMinBufferSize(PCMFormat.SampleRateInHz, ChannelIn.Mono, Encoding.Pcm16bit);
                // The platform buffer holds two reads unless its minimum is larger: 640-byte reads
                // ask for 1280 bytes.
                record = new AudioRecord(AudioSource.VoiceCommunication, PCMFormat.SampleRateInHz, ChannelIn.Mono, Encoding.Pcm16bit, Math.Max(minimum, bufferSizeInBytes * 2));
                if (record.State != State.Initialized)
                {
                    // Releasing before returning leaves no recorder behind, and because
                    // HasBeenStarted stays false a later Start can try again.
                    record.Release();
                    record = null;
                    return;
                }
                if (useNoiseReduction && NoiseSuppressor.IsAvailable)
                {
                    noiseSuppressor = NoiseSuppressor.Create(record.AudioSessionId);
                    noiseSuppressor?.SetEnabled(true);
                }
                if (useAutomaticGainControl && AutomaticGainControl.IsAvailable)
                {
                    gainControl = AutomaticGainControl.Create(record.AudioSessionId);
                    gainControl?.SetEnabled(true);
                }
                record.StartRecording();
                isRecording = true;
                HasBeenStarted = true;
                recordThread = new Thread(RecordLoop) { IsBackground = true, Name = "DroidAudioRecorder" };
                // The recorder is passed as state, so the loop keeps its own reference while Stop
                // clears the field.
                recordThread.Start(record);
            }
        }

        private void RecordLoop(object state)
        {
            var source = (AudioRecord)state;
            while (isRecording)
            {
                // A fresh array is made for each read, so a handler that holds on to an earlier
                // buffer never sees it overwritten.
                byte[] buffer = new byte[bufferSizeInBytes];
                int read = source.Read(buffer, 0, buffer.Length);
                // The flag is checked again after the blocking read, so no data is raised once
                // Stop has cleared it; a zero or negative read also ends the loop.
                if (read <= 0 || !isRecording) break;
                // A short read is trimmed: 320 bytes read into a 640-byte buffer are raised as a
                // 320-byte array.
                if (read < buffer.Length) Array.Resize(ref buffer, read);
                if (gain != 1f) buffer = AudioUtil.NormToRaw(AudioUtil.Clamp(AudioUtil.ScaleAudio(AudioUtil.RawToNorm(buffer, PCMFormat.BitSize), gain)), PCMFormat.BitSize);
                AudioDataRecordedEvent?.Invoke(this, buffer);
            }
        }

        /// <summary>
        /// Safe to call more than once.
        /// </summary>
        public void Stop()
        {
            Thread thread;
            lock (sync)
            {
                if (!isRecording) return;
                isRecording = false;
                thread = recordThread;
            }
            // A Stop made from an event handler runs on the recording thread and would wait on
            // itself, so the join is skipped there. Otherwise Stop waits at most 2000 ms before
            // releasing the recorder.
            if (thread != Thread.CurrentThread) thread.Join(2000);
            lock (sync)
            {
                noiseSuppressor?.Dispose();
                gainControl?.Dispose();
                record.Stop();
                record.Release();
                record = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

/*
 * Keeps one GSM 6.10 converter per audio ID and direction, created lazily through IAudio with a
 * mono PCM format taken from the global audio settings. Convert looks up or creates the converter
 * under the dictionary's lock, then converts under the holder's own lock, so calls on the same
 * stream never overlap. A timer that fires at once and then every 20 seconds disposes and removes
 * converters idle for at least that long. The lastUsed stamp is what keeps a converter in use from
 * being reclaimed.
 */
using TurboVUi;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Shared
{
    /// <summary>
    /// Pairs a converter with the time it was last handed out or used. lastUsed starts at creation,
    /// so a new holder has a full idle period before cleanup can take it.
    /// </summary>
    public class ACMConvertStreamHolder
    {
        public IAudioFormatConverter stream;
        public DateTime lastUsed = DateTime.Now;

        public ACMConvertStreamHolder(IAudioFormatConverter stream)
        {
            this.stream = stream;
        }
    }
    public class MSGSMAudioManager
    {
        /// <summary>
        /// Serves both as the timer period and as the idle threshold, so an unused stream is
        /// removed between 20 and just under 40 seconds after its last use.
        /// </summary>
        private const int cleanupPeriodSecs = 20;
        private Timer timer;
        private IAudio audio;

        private Dictionary<AudioID, ACMConvertStreamHolder> gsmToPcmStreams = new Dictionary<AudioID, ACMConvertStreamHolder>();
        /// <summary>
        /// Encoders for ConvertMode.PCMToGSM, keyed by audio ID. gsmToPcmStreams holds decoders for
        /// every other mode.
        /// </summary>
        private Dictionary<AudioID, ACMConvertStreamHolder> pcmToGcmStreams = new Dictionary<AudioID, ACMConvertStreamHolder>();

        public MSGSMAudioManager(IAudio audio)
        {
            this.audio = audio;
            timer = new Timer(CleanupTask, null, 0, cleanupPeriodSecs * 1000);
        }

        private void CleanupTask(object obj)
        {
            CleanupStreamHash(this.pcmToGcmStreams);
            CleanupStreamHash(this.gsmToPcmStreams);
        }
        private void CleanupStreamHash(Dictionary<AudioID, ACMConvertStreamHolder> hash)
        {
            lock (hash)
            {
                var toRemove = new List<AudioID>();
                foreach (var aid in hash.Keys)
                {
                    var strmHolder = hash[aid];
                    // Idle for at least one full period, so the stream is disposed here and
                    // removed from the dictionary after the loop, because removing while iterating
                    // Keys would throw.
                    if (DateTime.Now.Subtract(strmHolder.lastUsed).TotalSeconds >= cleanupPeriodSecs)
                    {
                        strmHolder.stream.Dispose();
                        toRemove.Add(aid);
                    }
                }
                foreach (var aid in toRemove)
                {
                    hash.Remove(aid);
                }
            }
        }

        /// <summary>
        /// Converts data with the converter tied to aid and mode. The holder's lock serialises
        /// calls on one stream while different streams can run in parallel. A null aid throws.
        /// </summary>
        public byte[] Convert(AudioID aid, ConvertMode mode, byte[] data)
        {
            if (aid == null)
            {
                throw new ArgumentNullException("AudioID cannot be null.");
            }

            var strmHolder = GetACMConvertStreamHolder(aid, mode);
            if (strmHolder != null)
            {
                lock (strmHolder)
                {                    
                    strmHolder.lastUsed = DateTime.Now;                    
                    return strmHolder.stream.ConvertData(data);
                }
            }            
            else return new byte[0];
        }

        private ACMConvertStreamHolder GetACMConvertStreamHolder(AudioID aid, ConvertMode mode)
        {
            // Only PCMToGSM selects encoders; any other mode value decodes.
            var hash = (mode == ConvertMode.PCMToGSM) ? pcmToGcmStreams : gsmToPcmStreams;
            ACMConvertStreamHolder strmHolder = null;

            lock (hash)
            {
                if (hash.ContainsKey(aid))
                {
                    strmHolder = hash[aid];
                    // Marked used under the hash lock, so the cleanup pass cannot dispose it
                    // before Convert uses it.
                    strmHolder.lastUsed = DateTime.Now;
                }
                else
                {
                    // The format is mono PCM at the configured rate and sample size. It is read
                    // only when a stream is created, so later setting changes affect only new
                    // streams.
                    int samplesPerSecond = GlobalAudioSettings.AudioSettings.SamplesPerSecond;
                    short bitsPerSample = GlobalAudioSettings.AudioSettings.BitsPerSample;
                    var fmt = AudioFormat.CreatePCM(
                        samplesPerSecond,
                        1,
                        bitsPerSample);

                    if (mode == ConvertMode.PCMToGSM)
                        strmHolder = new ACMConvertStreamHolder(audio.GetGsm610Encoder(fmt));
                    else
                        strmHolder = new ACMConvertStreamHolder(audio.GetGsm610Decoder(fmt));

                    // Stored under the hash lock, so two concurrent first calls for the same ID
                    // end up sharing one converter.
                    hash[aid] = strmHolder;
                }
            }

            return strmHolder;
        }
    }
}

/*
 * Converts between 16-bit PCM and GSM with an encoder and decoder from GSMCodec for each audio ID.
 * The static OpenGSMAudioManager fronts one shared OpenGSMManager. Holders are created on first
 * use under the dictionary lock, and each conversion runs under its holder's lock. A timer that
 * fires every 20 seconds drops holders idle for at least 20 seconds, so a stream that comes back
 * after that starts again with fresh codec state.
 */
using GSMCodec;
using System;
using System.Collections.Generic;
using System.Threading;
using TurboVUi;

namespace Shared
{
    /// <summary>
    /// Both directions share one holder per ID, so an ID's encoder and decoder are created, kept
    /// and dropped together.
    /// </summary>
    public class OpenGSMStreamHolder
    {
        public GSMEncoder encoder = new GSMEncoder();
        public GSMDecoder decoder = new GSMDecoder();
        public DateTime lastUsed = DateTime.Now;
    }
    public class OpenGSMManager
    {
        private const int cleanupPeriodSecs = 20;
        private readonly Timer timer;

        private readonly Dictionary<AudioID, OpenGSMStreamHolder> codecStreams = new Dictionary<AudioID, OpenGSMStreamHolder>();

        public OpenGSMManager()
        {
            this.timer = new Timer(CleanupTask, null, 0, cleanupPeriodSecs * 1000);
        }

        private void CleanupTask(object obj)
        {
            CleanupStreamHash(this.codecStreams);
        }
        private void CleanupStreamHash(Dictionary<AudioID, OpenGSMStreamHolder> hash)
        {
            lock (hash)
            {
                var toRemove = new List<AudioID>();
                foreach (var aid in hash.Keys)
                {
                    var strmHolder = hash[aid];
                    // Holders idle for a full period are only removed from the dictionary; nothing
                    // is disposed.
                    if (DateTime.Now.Subtract(strmHolder.lastUsed).TotalSeconds >= cleanupPeriodSecs)
                    {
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
        /// Null data returns an empty array, and so does a null aid, because no holder is found for
        /// it.
        /// </summary>
        public byte[] Convert(AudioID aid, OpenGSMConvertDirection convertDir, byte[] data)
        {
            if (data != null)
            {
                var strmHolder = GetOpenGSMStreamHolder(aid);
                if (strmHolder != null)
                {
                    lock (strmHolder)
                    {
                        byte[] ret = null;
                        strmHolder.lastUsed = DateTime.Now;
                        switch (convertDir)
                        {
                            case OpenGSMConvertDirection.Encode:
                                // Reinterprets the bytes as 16-bit samples in machine byte order;
                                // for example, 320 bytes become 160 samples.
                                var shortArray = new short[data.Length / 2];
                                Buffer.BlockCopy(data, 0, shortArray, 0, data.Length);
                                ret = strmHolder.encoder.encode(shortArray);
                                break;
                            case OpenGSMConvertDirection.Decode:
                                var dataS = strmHolder.decoder.decode(data);
                                // Each decoded sample takes two bytes, so the output length is
                                // twice the sample count.
                                ret = new byte[dataS.Length * 2];
                                Buffer.BlockCopy(dataS, 0, ret, 0, ret.Length);
                                break;
                            default:
                                throw new ArgumentException("Unhandled conversion direction " + convertDir.ToString());
                        }

                        return ret;
                    }
                }
            }

            return new byte[0];
        }

        /// <summary>
        /// A null aid gives null, which Convert turns into an empty result.
        /// </summary>
        private OpenGSMStreamHolder GetOpenGSMStreamHolder(AudioID aid)
        {
            if (aid == null)
            {
                return null;
            }

            lock (codecStreams)
            {
                if (!codecStreams.ContainsKey(aid))
                {
                    codecStreams[aid] = new OpenGSMStreamHolder();
                }
                return codecStreams[aid];
            }
        }
    }
    public static class OpenGSMAudioManager
    {
        private static readonly OpenGSMManager manager;

        /// <summary>
        /// Creating the manager here starts its cleanup timer the first time the static class is
        /// used.
        /// </summary>
        static OpenGSMAudioManager()
        {
            manager = new OpenGSMManager();
        }

        public static byte[] Convert(AudioID aid, OpenGSMConvertDirection convertDir, byte[] data)
        {
            return manager.Convert(aid, convertDir, data);
        }
    }
}

/*
 * Wraps another audio player and decodes GSM-encoded buffers into 16-bit PCM bytes before passing
 * them on. Format, volume, done state, start, stop and disposal all forward to the wrapped player.
 * One GSMDecoder instance serves every Write call.
 */
using System;
using GSMCodec;

namespace ValneTia.Audio
{
    public class GSMDecoderAudioPlayer : IAudioPlayer, IDisposable
    {
        private IAudioPlayer _audioPlayer = null;

        private GSMDecoder decoder = null;
        public GSMDecoderAudioPlayer(IAudioPlayer AudioPlayer)
        {
            _audioPlayer = AudioPlayer;

            decoder = new GSMDecoder();
        }        

        public PCMFormat PCMFormat { get { return _audioPlayer.PCMFormat; } }

        public double Volume { get { return _audioPlayer.Volume; } set { _audioPlayer.Volume = value;  } }

        public bool isDone { get { return _audioPlayer.isDone; } }

        /// <summary>
        /// Disposes the player passed to the constructor, so this wrapper owns it.
        /// </summary>
        public void Dispose()
        {
            _audioPlayer.Dispose();
        }

        public void Start()
        {
            _audioPlayer.Start();
        }

        public void Stop()
        {
            _audioPlayer.Stop();
        }

        private byte[] decodeFromGSM(byte[] buffer)
        {
            short[] shorts = decoder.decode(buffer);
            byte[] outbuffer = new byte[shorts.Length*2];
            // BlockCopy copies the shorts' raw memory, so each sample becomes two bytes in the
            // machine's byte order.
            Buffer.BlockCopy(shorts, 0, outbuffer, 0, outbuffer.Length);

            return outbuffer;
        }

        public void Write(byte[] audio)
        {
            byte[] dsaudio = decodeFromGSM(audio);
            _audioPlayer.Write(dsaudio);
        }
    }
}

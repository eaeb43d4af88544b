using System;

namespace Shared
{
    public enum ConvertMode
    {
        PCMToGSM,
        GSMToPCM
    }

    public enum OpenGSMConvertDirection
    {
        Encode,
        Decode
    }

    /// <summary>
    /// One conversion stream of the platform's audio codecs (MSGSMAudioManager keeps one per
    /// stream and direction).
    /// </summary>
    public interface IAudioFormatConverter : IDisposable
    {
        byte[] ConvertData(byte[] data);
    }

    /// <summary>
    /// The platform's audio codecs, handed to MSGSMAudioManager by its owner.
    /// </summary>
    public interface IAudio
    {
        IAudioFormatConverter GetGsm610Encoder(AudioFormat pcmFormat);
        IAudioFormatConverter GetGsm610Decoder(AudioFormat pcmFormat);
    }

    public class AudioFormat
    {
        public int SamplesPerSecond { get; private set; }
        public int Channels { get; private set; }
        public short BitsPerSample { get; private set; }

        public static AudioFormat CreatePCM(int samplesPerSecond, int channels, short bitsPerSample)
        {
            return new AudioFormat { SamplesPerSecond = samplesPerSecond, Channels = channels, BitsPerSample = bitsPerSample };
        }
    }

    /// <summary>
    /// The PCM format audio is converted from and to: 11025 Hz, 16 bit, the app's only format.
    /// </summary>
    public static class GlobalAudioSettings
    {
        public static readonly AudioFormat AudioSettings = AudioFormat.CreatePCM(11025, 1, 16);
    }
}

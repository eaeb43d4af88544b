/*
 * Describes a PCM stream layout, validated at construction, and derives its byte sizes from it.
 */
using System;

namespace ValneTia.Audio
{
    public class PCMFormat
    {
        public int SampleRateInHz { get; private set; }
        public int BitSize { get; private set; }
        public int NumberChannels { get; private set; }

        public PCMFormat(int sampleRateInHz, int bitsize, int numberChannels)
        {
            // The bit size must be a positive multiple of 8: 16 passes, while 12 fails the check
            // below.
            if (bitsize < 8) throw new ArgumentException("illegal number of bits");
            if (sampleRateInHz < 1) throw new ArgumentException("sample rate must be greater than 0");
            if (numberChannels < 1) throw new ArgumentException("number channels must be greater than 0");
            if (bitsize % 8 != 0) throw new ArgumentException("bitsize must be a factor of 8");

            this.SampleRateInHz = sampleRateInHz;
            this.BitSize = bitsize;
            this.NumberChannels = numberChannels;
        }

        public int BytesPerSecond { get { return (FrameSize * SampleRateInHz); } }

        public int BytesPerSample { get { return (BitSize / 8); } }

        /// <summary>
        /// A frame is one sample for every channel. For 16-bit stereo that is 2 × 2 = 4 bytes, so
        /// at 8000 Hz BytesPerSecond is 32000.
        /// </summary>
        public int FrameSize { get { return (BytesPerSample * NumberChannels); } }

        public int EnsureIntegralNumberBytes(int numberBytes)
        {
            // Rounds down to whole frames: 10 bytes with a 4-byte frame gives 8.
            int remaining = numberBytes % FrameSize;

            return numberBytes - remaining;
        }
    }
}

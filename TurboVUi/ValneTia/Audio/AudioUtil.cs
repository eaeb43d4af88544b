/*
 * Converts raw 8- or 16-bit PCM bytes to floats centred on zero and back again. On those floats it
 * offers clamping, offsetting, scaling, peak and trough search, per-channel root mean square and
 * decibels. The byte form of NormalizeAudio runs RawToNorm, then the float NormalizeAudio, then
 * NormToRaw, which clamps to [-1, 1] before encoding. Clamp changes the array it is given and
 * returns that same array, while OffsetAudio and ScaleAudio return new arrays. The RMS and decibel
 * paths read the byte buffer as interleaved channels.
 */
using System;
using System.Linq;
using System.Text;

namespace ValneTia.Audio
{
    public static class AudioUtil
    {
        /// <summary>
        /// Clamps to the normalized range [-1, 1], modifying and returning the caller's array.
        /// </summary>
        public static float[] Clamp(float[] data)
        {
            return AudioUtil.Clamp(data, -1f, 1f);
        }

        public static float[] Clamp(float[] data, float min, float max)
        {
            // Equal min and max are allowed and pin every sample to that one value.
            if (min > max)
            {
                throw new Exception("Min > Max");
            }

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] > max)
                {
                    data[i] = max;
                }
                else if (data[i] < min)
                {
                    data[i] = min;
                }
            }
            return data;
        }

        public static float[] RawToNorm(byte[] data, int bits)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data cannot be null.");
            }
            if (bits != 8 && bits != 16)
            {
                throw new ArgumentOutOfRangeException("Illegal number of bits.");
            }

            if (bits == 8)
            {
                // 8-bit samples are unsigned with 128 as zero: byte 0 gives -1.0, byte 128 gives
                // 0, and byte 255 gives 127/128, about 0.992.
                float[] result = new float[data.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = (data[i] - 128f) / 128f; // -128 to +127 normalized to -1.0 to +1.0
                }
                return result;
            }
            else if (bits == 16)
            {
                // Each pair of bytes forms one sample, so the result holds half as many entries as
                // there are bytes.
                float[] result = new float[data.Length / 2];
                for (int i = 0; i < data.Length; i = i + 2)
                {
                    // BitConverter reads in the machine's byte order. +32767 maps to exactly 1.0,
                    // and -32768 maps to about -1.00003.
                    short val = BitConverter.ToInt16(data, i);

                    result[i / 2] = val / 32767f; // -32768 to +32767 normalized to -1.0 to +1.0
                }
                return result;
            }
            else
            {
                return null;
            }
        }

        public static byte[] NormToRaw(float[] data, int bits)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data cannot be null.");
            }
            if (bits != 8 && bits != 16)
            {
                throw new ArgumentOutOfRangeException("Illegal number of bits.");
            }

            // Clamping first keeps the casts below inside the byte and Int16 ranges. This also
            // writes the clamped values into the caller's array.
            data = AudioUtil.Clamp(data);

            if (bits == 8)
            {
                byte[] result = new byte[data.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    // The cast truncates: -1.0 gives 0, 0.0 gives 127.5 cut to 127, and 1.0 gives
                    // 255.
                    result[i] = (byte)(((data[i] + 1f) / 2f) * 255f); // maps -1.0 to +1.0 to 0 to 255
                }
                return result;
            }
            else if (bits == 16)
            {
                byte[] result = new byte[data.Length * 2];
                for (int i = 0; i < data.Length; i++)
                {
                    // Maps [-1, 1] onto [0, 65535] and then shifts by -32768. So -1.0 gives -32768
                    // and 1.0 gives 32767, while 0.0 gives 32767.5 - 32768 = -0.5, which the cast
                    // truncates to 0.
                    byte[] ret = BitConverter.GetBytes((Int16)(((data[i] + 1f) / 2f) * 65535f + Int16.MinValue));
                    // Bytes are stored in the order GetBytes returns them, which is the machine's
                    // byte order.
                    result[i * 2] = ret[0];
                    result[i * 2 + 1] = ret[1];
                }

                return result;
            }
            return null;
        }

        public static byte[] NormalizeAudio(byte[] wave, int bits)
        {
            if (bits != 8 && bits != 16)
            {
                throw new ArgumentException("Only 8 or 16 bits accepted.");
            }
            if (wave == null)
            {
                throw new ArgumentNullException("Wave cannot be null");
            }


            float[] floatWaves = RawToNorm(wave, bits);

            floatWaves = NormalizeAudio(floatWaves);

            byte[] normalWaves = NormToRaw(floatWaves, bits);

            return normalWaves;
        }

        public static float[] NormalizeAudio(float[] floats)
        {
            if (floats == null)
            {
                throw new ArgumentNullException("floats cannot be null");
            }
            // Centres the signal on the midpoint of its extremes, then scales it so the top
            // reaches 1. For max 0.5 and min -0.1, the midpoint is 0.2; the offset gives 0.3 and
            // -0.3, and a scale of 1/0.3 turns them into 1.0 and -1.0. An empty array gives
            // float.MinValue + float.MaxValue = 0 as the midpoint and a scale of 1, and comes back
            // empty.
            float max = GetMaxAmplitude(floats);
            float min = GetMinAmplitude(floats);
            float ranMax = (max + min) / 2.0f;


            // A constant signal has max equal to the midpoint; it is only centred, to silence.
            float scale = max > ranMax ? 1.0f / (max - ranMax) : 1.0f;

            floats = OffsetAudio(floats, -ranMax);

            floats = ScaleAudio(floats, scale);

            return floats;
        }

        public static float[] ScaleAudio(float[] normalizedAudio, float scale)
        {
            // Returns a new array and leaves the input unchanged.
            float[] result = new float[normalizedAudio.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = normalizedAudio[i] * scale;
            }
            return result;
        }

        public static float[] OffsetAudio(float[] normalizedAudio, float offset)
        {
            if (normalizedAudio == null)
            {
                throw new ArgumentNullException("Audio cannot be null.");
            }
            float[] result = new float[normalizedAudio.Length];

            for (int i = 0; i < normalizedAudio.Length; i++)
            {
                result[i] = normalizedAudio[i] + offset;
            }

            return result;
        }

        public static float GetMaxAmplitude(float[] normalizedAudio)
        {
            if (normalizedAudio == null)
            {
                throw new ArgumentNullException("Audio cannot be null.");
            }
            // Starting at float.MinValue means an empty array returns float.MinValue.
            float maxValue = float.MinValue;
            foreach (float sample in normalizedAudio)
            {
                maxValue = Math.Max(sample, maxValue);
            }

            return maxValue;
        }

        public static float GetMinAmplitude(float[] normalizedAudio)
        {
            if (normalizedAudio == null)
            {
                throw new ArgumentNullException("Audio cannot be null.");
            }
            // Starting at float.MaxValue means an empty array returns float.MaxValue.
            float minValue = float.MaxValue;
            foreach (float sample in normalizedAudio)
            {
                minValue = Math.Min(minValue, sample);
            }

            return minValue;
        }


        public static double[] GetRootMeanSquare(byte[] samples, int bitsPerSample, int numChannels)
        {
            // Keeps one accumulator per channel. Samples are taken as interleaved frames, so
            // audio[i + j] is channel j of the frame that starts at i.
            double[] sumSquared = new double[numChannels];

            float[] audio = RawToNorm(samples, bitsPerSample);

            // Counts whole frames, which is the number of samples per channel. For example, 8
            // bytes of 16-bit stereo give 4 floats, which is 2 per channel.
            int numberOfSamples = audio.Length / numChannels;

            for (int i = 0; i < audio.Length; i += numChannels)
            {
                for (int j = 0; j < numChannels; j++)
                {
                    float sample = audio[i + j];

                    // sum squared samples
                    sumSquared[j] += (sample * sample);
                }
            }
            for (int i = 0; i < sumSquared.Length; i++)
            {
                // square root of average of sum squared
                double average = sumSquared[i] / numberOfSamples;
                // For example, a channel holding 0.5 and -0.5 has a sum of squares of 0.5, an
                // average of 0.25 and an RMS of 0.5.
                sumSquared[i] = Math.Sqrt(average);
            }
            return sumSquared;
        }

        public static double[] GetDecibels(byte[] samples, int bitsPerSample, int numChannels)
        {
            double[] rootMeanSquared = GetRootMeanSquare(samples, bitsPerSample, numChannels);

            double[] decibels = new double[rootMeanSquared.Length];

            for (int i = 0; i < decibels.Length; i++)
            {
                // Gives decibels relative to a full scale of 1.0: RMS 0.5 gives 20 × log10(0.5),
                // about -6.02 dB, and RMS 1 gives 0 dB. A silent channel has RMS 0, and
                // Math.Log10(0) is negative infinity.
                double logres = Math.Log10(rootMeanSquared[i]);
                double dec = 20.0 * logres;
                decibels[i] = dec;
            }
            return decibels;
        }
    }
}

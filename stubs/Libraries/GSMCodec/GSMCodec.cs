// Stand-in for the GSMCodec library (GSM 06.10 full rate; no package of it is served, and a full
// codec would outgrow its callers). A plain codec with GSM's framing: 160 samples of 16-bit PCM make
// one 33-byte frame. The frame holds a shift and 32 samples, each the mean of 5 input samples scaled
// into a signed byte; the decoder scales them back and interpolates between them. Lossy (about
// 1.1 kHz of bandwidth at 11025 Hz), but the same signal.
using System;
using System.Collections.Generic;

namespace GSMCodec
{
    internal static class Frame
    {
        public const int Samples = 160;
        public const int Bytes = 33;
        public const int Step = 5;
        public const int Points = Samples / Step;
    }

    /// <summary>
    /// One per stream: samples left over from a call wait for the next one.
    /// </summary>
    public class GSMEncoder
    {
        private readonly List<short> pending = new List<short>();

        public byte[] encode(short[] pcm)
        {
            pending.AddRange(pcm);
            int frames = pending.Count / Frame.Samples;
            byte[] output = new byte[frames * Frame.Bytes];
            int[] points = new int[Frame.Points];
            for (int f = 0; f < frames; f++)
            {
                int peak = 0;
                for (int p = 0; p < Frame.Points; p++)
                {
                    int sum = 0;
                    for (int k = 0; k < Frame.Step; k++) sum += pending[f * Frame.Samples + p * Frame.Step + k];
                    points[p] = sum / Frame.Step;
                    peak = Math.Max(peak, Math.Abs(points[p]));
                }
                int shift = 0;
                while ((peak >> shift) > 127) shift++;
                int offset = f * Frame.Bytes;
                output[offset] = (byte)shift;
                for (int p = 0; p < Frame.Points; p++)
                    output[offset + 1 + p] = (byte)(sbyte)(points[p] >> shift);
            }
            pending.RemoveRange(0, frames * Frame.Samples);
            return output;
        }
    }

    /// <summary>
    /// One per stream: interpolation carries on from the last point of the previous frame.
    /// </summary>
    public class GSMDecoder
    {
        private readonly List<byte> pending = new List<byte>();
        private int lastPoint;

        public short[] decode(byte[] frames)
        {
            pending.AddRange(frames);
            int count = pending.Count / Frame.Bytes;
            short[] output = new short[count * Frame.Samples];
            for (int f = 0; f < count; f++)
            {
                int shift = pending[f * Frame.Bytes];
                for (int p = 0; p < Frame.Points; p++)
                {
                    int point = (sbyte)pending[f * Frame.Bytes + 1 + p] << shift;
                    for (int k = 0; k < Frame.Step; k++)
                    {
                        int value = lastPoint + (point - lastPoint) * (k + 1) / Frame.Step;
                        output[f * Frame.Samples + p * Frame.Step + k] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
                    }
                    lastPoint = point;
                }
            }
            pending.RemoveRange(0, count * Frame.Bytes);
            return output;
        }
    }
}

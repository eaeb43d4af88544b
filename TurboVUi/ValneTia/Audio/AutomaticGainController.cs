/*
 * Applies automatic gain to raw PCM buffers. ProcessSignal decodes bytes to floats, scales each
 * sample by a gain picked from a running window, clamps to [-1, 1] and encodes back at the same
 * bit depth. The window of the last 100 absolute sample values persists across calls, and so do
 * the smoothed average and peak. Consecutive buffers therefore share state, and one instance
 * carries one stream. The smoothed values rise at once to meet a new window value but fall by at
 * most 0.0005 per sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValneTia.Audio
{
    public class AutomaticGainController
    {
        private float _thresholdPercent;
        private float _targetPercent;
        private int _bits;

        /// <summary>
        /// Smoothed window average and peak, carried from sample to sample and from call to call;
        /// both start at 0.
        /// </summary>
        private float lastAverage = 0f;
        private float lastPeak = 0f;

        private List<float> window = new List<float>();

        public AutomaticGainController(float thresholdPercent, float targetPercent, int bits)
        {
            _thresholdPercent = thresholdPercent;
            _targetPercent = targetPercent;
            _bits = bits;
        }

        public byte[] ProcessSignal(byte[] inSignal)
        {
            byte[] output;
            float[] normalized = AudioUtil.RawToNorm(inSignal, _bits);

            float[] scaled = ScaleAudioUsingAutomaticGain(normalized);


            scaled = AudioUtil.Clamp(scaled, -1f, 1f);


            output = AudioUtil.NormToRaw(scaled, _bits);

            return output;
        }

        private float[] ScaleAudioUsingAutomaticGain(float[] normalizedAudio)
        {
            float[] outSamples = new float[normalizedAudio.Length];

            float desiredScale;
            float avg, peak;

            for (int i = 0; i < normalizedAudio.Length; i++)
            {

                AddToWindow(normalizedAudio[i]);

                avg = GetCurrentWindowAverage();
                if (avg >= lastAverage)
                {
                    lastAverage = avg;
                }
                else
                {
                    // A drop of 0.0005 or less leaves lastAverage unchanged. Larger drops lower it
                    // by 0.0005 per sample, so falling from 0.3 to 0.1 takes about 400 samples.
                    if (lastAverage - avg > .0005)
                    {
                        lastAverage -= .0005f;
                    }
                }


                peak = GetCurrentWindowMax();
                if (peak >= lastPeak)
                {
                    lastPeak = peak;
                }
                else
                {
                    // smooth it out
                    if (lastPeak - peak > .0005)
                    {
                        lastPeak -= .0005f;
                    }
                }

                // only scale when the average volume is above the threshold
                if (lastAverage > _thresholdPercent)
                {
                    if (lastPeak * lastAverage > 2)
                    {
                        desiredScale = (_targetPercent / lastPeak);
                    }
                    else
                    {
                        // For example, a target of 0.5 over an average of 0.1 gives a gain of 5.
                        // The same target over an average of 0.01 gives 50, which the limit below
                        // cuts to 20.
                        desiredScale = (_targetPercent / lastAverage);
                    }

                    // limit amplification
                    if (desiredScale > 20)
                    {
                        desiredScale = 20;
                    }
                    // limit attenuation
                    if (desiredScale < .05f)
                    {
                        desiredScale = .05f;
                    }

                    outSamples[i] = normalizedAudio[i] * desiredScale;
                }
                else
                {
                    // Below the threshold, samples pass through unchanged.
                    outSamples[i] = normalizedAudio[i];
                }
            }

            return outSamples;
        }

        private void AddToWindow(float addItem)
        {
            // Stores absolute values so the average measures level, rather than letting positive
            // and negative halves cancel.
            window.Add(Math.Abs(addItem));

            // Keeps only the newest 100 samples. The average and maximum are recomputed over the
            // whole window for every sample.
            while (window.Count > 100)
            {
                window.RemoveAt(0);
            }
        }

        private float GetCurrentWindowAverage()
        {
            if (window.Count > 0)
            {
                return window.Average();
            }
            else
                return 0;
        }

        private float GetCurrentWindowMax()
        {
            if (window.Count > 0)
            {
                return window.Max();
            }
            else
                return 0;
        }
    }
}

/*
 * Tracks signal quality for each analog input channel and writes the results back onto the
 * channel. AppendSamples creates a detector the first time a channel is seen and feeds it each
 * batch of samples. A batch marks clipping when any sample lies within 1% of the range span of
 * either limit. Line noise is marked when the RMS of the 35–70 Hz band-passed signal, over the
 * last half second, exceeds 0.6 times the RMS of the 10 Hz high-passed signal. The aggregate
 * queries return true when any tracked channel has the flag set.
 */
using System;
using System.Collections.Generic;
using MathNet.SignalProcessing.Filter;

namespace DF
{
    public class LineDetector
    {
        /// <summary>
        /// Holds one detector per channel; an entry is added on the first AppendSamples for that
        /// channel and is never removed.
        /// </summary>
        private Dictionary<AnalogInputBlockChannel, ChannelSignalQualityDetector> mData = new Dictionary<AnalogInputBlockChannel, ChannelSignalQualityDetector>();

        private class ChannelSignalQualityDetector
        {
            const float BUFFER_SEC = 0.5f;
            private List<float> inputBuffer = new List<float>();
            private List<float> inputBufferRaw = new List<float>();
            private OnlineFilter filterIIR_AC;
            private OnlineFilter filterIIR_BP;
            /// <summary>
            /// The sample rate and range are copied once at construction, so later changes on the
            /// channel do not reach an existing detector.
            /// </summary>
            private double Fs;
            private double RangeMax;
            private double RangeMin;
            private bool hasLineNoise = false;
			private bool hasClipping = false;
			private AnalogInputBlockChannel mChannel;

            public ChannelSignalQualityDetector(AnalogInputBlockChannel chan)
            {
				mChannel = chan;
                this.Fs = chan.PerChannelSampleRate;
                this.RangeMax = chan.RangeMax;
                this.RangeMin = chan.RangeMin;
                // Both filters are built as finite impulse response filters at the channel's
                // sample rate. They keep their state between batches, so filtering continues
                // smoothly across batch boundaries.
                filterIIR_AC = OnlineFilter.CreateHighpass(MathNet.SignalProcessing.Filter.ImpulseResponse.Finite, Fs, 10);
                filterIIR_BP = OnlineFilter.CreateBandpass(MathNet.SignalProcessing.Filter.ImpulseResponse.Finite, Fs, 35, 70);
            }

            public void AppendSamples(float[] p)
            {
				// Clipping is reset on every batch, so it reflects only the latest batch; line
				// noise reflects the whole half-second window.
				hasClipping = false;

                float _mysample;
                foreach (float mysample in p)
                {
                    _mysample = mysample;
                    // Example with the range -5..5 (span 10): a sample of 4.92 gives |4.92 - 5| /
                    // 10 = 0.008, which is below 0.01, so the batch counts as clipped.
                    if (Math.Abs(_mysample - RangeMax) / (RangeMax - RangeMin) < 0.01 || Math.Abs(_mysample - RangeMin) / (RangeMax - RangeMin) < 0.01)
                    {
                        hasClipping = true;
                    }

                    inputBufferRaw.Add((float)filterIIR_AC.ProcessSample(_mysample));
                    inputBuffer.Add((float)filterIIR_BP.ProcessSample(_mysample));
                }

                // The window is capped at 0.5 * Fs samples; at Fs = 2000 that is 1000. Both lists
                // get one entry per sample and are trimmed to the same cap, so they stay the same
                // length and index i is valid in both.
                while (inputBufferRaw.Count > BUFFER_SEC * Fs)
                {
                    inputBufferRaw.RemoveAt(0);
                }
                while (inputBuffer.Count > BUFFER_SEC * Fs)
                {
                    inputBuffer.RemoveAt(0);
                }

                double sum2 = 0, sum = 0;
                for (int i = 0; i < inputBuffer.Count; i++)
                {
                    sum += inputBuffer[i] * inputBuffer[i];
                    sum2 += inputBufferRaw[i] * inputBufferRaw[i];
                }
                // With no samples in the window both sums are 0/0, which is NaN. A NaN ratio makes
                // the comparison below false, so no line noise is reported.
                sum /= inputBuffer.Count;
                sum2 /= inputBufferRaw.Count;
                sum = Math.Sqrt(sum);
                sum2 = Math.Sqrt(sum2);

                hasLineNoise = sum / sum2 > 0.6;
				mChannel.LineError = hasLineNoise;
				mChannel.ClippingError = hasClipping;
            }

            public bool HasLineNoise()
            {
                return hasLineNoise;
            }

			public bool HasClipping()
			{
				return hasClipping;
			}
        }

        public void AppendSamples(AnalogInputBlockChannel chan, float[] p)
        {
            ChannelSignalQualityDetector detector;
            // The lock covers only the lookup and creation of the detector; the samples are
            // processed after the lock has been released.
            lock (this)
            {
                if (!mData.TryGetValue(chan, out detector))
                {
                    detector = new ChannelSignalQualityDetector(chan);
                    mData.Add(chan, detector);
                }
            }
            detector.AppendSamples(p);
        }

        public bool HasLineNoise()
        {
            // Returns false when no channel has been registered yet.
            foreach (KeyValuePair<AnalogInputBlockChannel, ChannelSignalQualityDetector> dir in mData)
            {
                if (dir.Value.HasLineNoise())
                    return true;
            }
            return false;
        }

		public bool HasClipping()
		{
			foreach (KeyValuePair<AnalogInputBlockChannel, ChannelSignalQualityDetector> dir in mData)
			{
				if (dir.Value.HasClipping())
					return true;
			}
			return false;
		}
    }
}

using System.Collections.Generic;

namespace SQ
{
    /// <summary>
    /// A channel handed to the signal-quality processing: its rate, input range (V), the channel
    /// object it stands for (aibc_chan, the key scores are asked by) and a description.
    /// </summary>
    public class SQ_AnalogInputBlockChannel
    {
        public double PerChannelSampleRate;
        public double RangeMin;
        public double RangeMax;
        public object aibc_chan;
        public string chan_desc;
    }

    /// <summary>
    /// Signal quality of every channel of a running acquisition, each worked out on its last second
    /// of data. Scores are read by the channel object; a channel with no data yet scores 0.
    /// Safe to feed from the acquisition thread while the display reads.
    /// </summary>
    public class SignalQualityProcessing
    {
        /// <summary>Percent of a channel's power at the mains frequency above which it has line noise.</summary>
        public static double LineNoiseThreshold = 20.0;

        /// <summary>Resting noise floor (V RMS) above which the baseline is too noisy.</summary>
        public static double NoiseBaselineThreshold = 15e-6;

        /// <summary>Percent of samples at the range limits above which a channel clips.</summary>
        public static double ClippingThreshold = 1.0;

        /// <summary>Percent of a channel's power below about 20 Hz above which it has motion artifacts.</summary>
        public static double MotionArtifactThreshold = 30.0;

        private readonly Dictionary<object, ChannelQuality> mChannels = new Dictionary<object, ChannelQuality>();

        public void AppendSamples(SQ_AnalogInputBlockChannel inChan, float[] inData,
            SQUtilities.SampleTime inT1, SQUtilities.SampleTime inT2)
        {
            lock (mChannels)
            {
                ChannelQuality q;
                if (!mChannels.TryGetValue(inChan.aibc_chan, out q))
                {
                    q = new ChannelQuality(1.0, 1.0);
                    mChannels.Add(inChan.aibc_chan, q);
                }
                q.Append(inData, inChan.PerChannelSampleRate, inChan.RangeMin, inChan.RangeMax, inT1.mInt, inT2.mInt);
            }
        }

        public void Flush()
        {
            lock (mChannels)
            {
                mChannels.Clear();
            }
        }

        public double LineScore(object inChan)
        {
            lock (mChannels)
            {
                ChannelQuality q = Find(inChan);
                return q == null ? 0 : q.LineScore;
            }
        }

        public double NoiseBaseline(object inChan)
        {
            lock (mChannels)
            {
                ChannelQuality q = Find(inChan);
                return q == null ? 0 : q.NoiseBaseline;
            }
        }

        public double ClippingScore(object inChan)
        {
            lock (mChannels)
            {
                ChannelQuality q = Find(inChan);
                return q == null ? 0 : q.ClippingScore;
            }
        }

        internal double MotionArtifactScore(object inChan)
        {
            lock (mChannels)
            {
                ChannelQuality q = Find(inChan);
                return q == null ? 0 : q.MotionScore;
            }
        }

        public bool HasLineScore(object inChan)
        {
            return LineScore(inChan) > LineNoiseThreshold;
        }

        public bool HasClipping(object inChan)
        {
            return ClippingScore(inChan) > ClippingThreshold;
        }

        public bool HasMotionArtifact(object inChan)
        {
            return MotionArtifactScore(inChan) > MotionArtifactThreshold;
        }

        private ChannelQuality Find(object inChan)
        {
            ChannelQuality q;
            return (inChan != null && mChannels.TryGetValue(inChan, out q)) ? q : null;
        }
    }
}

using System;

namespace DF.Trigno
{
    /// <summary>
    /// Serializable class to account for different sample rates between
    /// different Trigno EMG sensors.
    /// </summary>
    [Serializable]
    abstract public class ChannelTrigno : Channel
	{
        protected ChannelTrigno(int samplesPerFrame, int sampleSize, string unit) : base(unit)
        {
            // The frame interval is 13.5 ms for every sensor. For example, 2 samples per frame
            // gives about 148.15 Hz.
            FrameInterval = 13.5 / 1000.0; // this is the only constant between the two sensors
            SamplesPerFrame = samplesPerFrame;
            SampleSize = sampleSize;
            NativeSampleRate = SamplesPerFrame / FrameInterval;
        }
    }
}

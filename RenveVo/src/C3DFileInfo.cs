using System;
using System.Collections.Generic;

namespace RenveVo
{
    /// <summary>
    /// One group of channels sharing a sample rate, as written to one .c3d file: the channels, the
    /// index of each in the source file, and their samples once read.
    /// </summary>
    public class C3DFileInfo
    {
        private float mFrequency;
        private int mFrames;
        private List<DF.AnalogInputBlockChannel> mChannels = new List<DF.AnalogInputBlockChannel>();
        private List<int> mSourceIndexes = new List<int>();
        private float[][] mData;

        public C3DFileInfo(float frequency, int totalSamples)
        {
            mFrequency = frequency;
            mFrames = totalSamples;
        }

        public float Frequency
        {
            get { return mFrequency; }
        }

        public int Frames
        {
            get { return mFrames; }
        }

        public int ChannelNum
        {
            get { return mChannels.Count; }
        }

        public DF.AnalogInputBlockChannel ChannelAt(int slot)
        {
            return mChannels[slot];
        }

        /// <summary>
        /// The index in the source file of the channel in the given slot of this group.
        /// </summary>
        public int ChannelIndexAt(int slot)
        {
            return mSourceIndexes[slot];
        }

        public void AddChannel(DF.AnalogInputBlockChannel channel, int srcIndex)
        {
            mChannels.Add(channel);
            mSourceIndexes.Add(srcIndex);
        }

        public bool IsSameFrequency(float frequency)
        {
            return Math.Abs(frequency - mFrequency) <= 1e-6f * Math.Max(Math.Abs(frequency), Math.Abs(mFrequency));
        }

        /// <summary>
        /// One array per slot, each of Frames samples.
        /// </summary>
        public void AddData(float[][] data)
        {
            mData = data;
        }

        public float[][] Data
        {
            get { return mData; }
        }
    }
}

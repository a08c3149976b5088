using DF.HPFInterface;

namespace FileUtilComs
{
    /// <summary>
    /// Read access to the channel descriptions of an open HPF file, as the writers' header lines
    /// take them.
    /// </summary>
    public class HPFAccess
    {
        private HPFFileManager mHpfManager;

        public HPFAccess(HPFFileManager hpfManager)
        {
            mHpfManager = hpfManager;
        }

        public int GetChannelCount()
        {
            return mHpfManager.ChannelInfo.Count;
        }

        public double GetPerChannelSampleRate(int channel)
        {
            return mHpfManager.ChannelInfo[channel].PerChannelSampleRate;
        }

        public string GetChannelName(int channel)
        {
            return mHpfManager.ChannelInfo[channel].Name;
        }

        public string GetChannelUnit(int channel)
        {
            return mHpfManager.ChannelInfo[channel].Unit;
        }

        /// <summary>
        /// The channel's own number of samples: the file's sample count scaled by the channel's
        /// share of the base rate.
        /// </summary>
        public long GetChannelLastAvailibleTime(int channel)
        {
            return (long)(mHpfManager.ChannelInfo[channel].PerChannelBaseFrequencyDivider * mHpfManager.LastAvailableTime);
        }

        public double GetFirstAvailibleTime()
        {
            return mHpfManager.FirstAvailableTime;
        }

        public string GetStartTrigger(int channel)
        {
            return mHpfManager.ChannelInfo[channel].StartTrigger;
        }

        public string GetStopTrigger(int channel)
        {
            return mHpfManager.ChannelInfo[channel].StopTrigger;
        }
    }
}

namespace RenveVo
{
    /// <summary>
    /// The first section of a .shpf file: how many channels it holds and how many samples a frame
    /// carries (the sum of the channels' widths).
    /// </summary>
    public class ShpfHeader
    {
        public ShpfHeader()
        {
        }

        public ShpfHeader(int channelNum, int sampleNumPerFrame)
        {
            ChannelNum = channelNum;
            SampleNumPerFrame = sampleNumPerFrame;
        }

        public int ChannelNum { get; set; }
        public int SampleNumPerFrame { get; set; }
    }
}

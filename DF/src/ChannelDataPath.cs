using System.Collections.Generic;

namespace DF
{
    /// <summary>
    /// The runtime description of one path through the pipeline: where its channels come from
    /// (a subsystem or a stored dataset), the filters applied on each side of the storage
    /// manager and the output strips that show it. The blocks read it in MakeCDPConnections.
    /// </summary>
    public class ChannelDataPath
    {
        public delegate void InputBlockConfigureDelegate(ChannelDataPath inCDP, CDPInputBlock inBlock);
        public delegate void FilterStackConfigureDelegate(ChannelDataPath inCDP, CDPFilterStackBlock inBlock);

        public class CDPInputBlock
        {
            public InputSubsystemBase SS;
            public string[] ChanNames = new string[0];
            public InputBlockConfigureDelegate ConfigureCallback;
        }

        public class CDPStorageManagerBlock
        {
            public FileAccessRequestList FileAccessList { get; set; } = new FileAccessRequestList();
            public Base.DBDataset Dataset;
        }

        public class CDPOutputManagerBlock
        {
            public OMStripList StripList = new OMStripList();
        }

        private string mName;
        private int mNumChannels;
        private EDFChannelDataType mChannelType = EDFChannelDataType.eTimeSeries;

        public CDPInputBlock InputBlock = new CDPInputBlock();
        public CDPFilterStackBlock InputFilterStackBlock = new CDPFilterStackBlock();
        public CDPStorageManagerBlock StorageManagerBlock = new CDPStorageManagerBlock();
        public CDPFilterStackBlock OutputFilterStackBlock = new CDPFilterStackBlock();
        public CDPOutputManagerBlock OutputManagerBlock = new CDPOutputManagerBlock();

        /// <summary>
        /// A path fed by a subsystem: numChannels of its channels, or those named in
        /// InputBlock.ChanNames.
        /// </summary>
        public ChannelDataPath(string name, int numChannels, InputSubsystemBase ss)
        {
            mName = name;
            mNumChannels = numChannels;
            mChannelType = ss.ChannelType;
            InputBlock.SS = ss;
        }

        /// <summary>
        /// A path played back from a stored dataset through the storage manager.
        /// </summary>
        public ChannelDataPath(string name, int numChannels, Base.DBDataset dataset, EDFChannelDataType channelType)
        {
            mName = name;
            mNumChannels = numChannels;
            mChannelType = channelType;
            StorageManagerBlock.Dataset = dataset;
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public int NumChannels
        {
            get { return mNumChannels; }
        }

        public EDFChannelDataType ChannelType
        {
            get { return mChannelType; }
            set { mChannelType = value; }
        }

        public SensorBase Sensor { get; set; }

        public override string ToString()
        {
            return mName;
        }
    }
}

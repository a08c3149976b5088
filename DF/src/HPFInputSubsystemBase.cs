using Utilities;
using Base;

namespace DF
{
	/// <summary>
	/// This Input Subsystem needs to know a lot about hardware, and thus has some very HPFEMG MP series
	/// specific ties to the hardware.
	/// </summary>
	public class AnalogInputBlockChannel : InputBlockChannel
	{
        /// <summary>
        /// The defaults stay until the hardware setup assigns real values.
        /// </summary>
        DF.HPFInterface.HpfChannelType mHpfChannelType = DF.HPFInterface.HpfChannelType.randomDataChannel;
        DF.HPFInterface.ChannelDataType mStoredDataType = DF.HPFInterface.ChannelDataType.Float;

        /// <summary>
        /// An analog channel that records the hardware channel kind and the stored sample type, on
        /// top of the common input channel settings.
        /// </summary>
        public AnalogInputBlockChannel(AnalogInputSubsystemBase inOwnerSubsystem) : base (inOwnerSubsystem)
        {
        }
        
        // - - - Properties - - - -

        public DF.HPFInterface.HpfChannelType HpfChannelType
        {
            get { return mHpfChannelType; }
            set { mHpfChannelType = value; }
        }//HpfChannelType

        public DF.HPFInterface.ChannelDataType StoredDataType
        {
            get { return mStoredDataType; }
            set { mStoredDataType = value; }
        }//StoredDataType
    }//AnalogInputBlockChannel

    /// <summary>
    /// Adds nothing beyond its constructor, which ties the channel to an AVInputSS owner.
    /// </summary>
    public class AVInputBlockChannel : InputBlockChannel
    {
        public AVInputBlockChannel(AVInputSS inOwnerSubsystem)
            : base(inOwnerSubsystem)
        {
         }
    }//AVInputBlockChannel
}//namespace

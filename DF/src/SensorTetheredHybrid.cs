using System;
using System.Collections.Generic;
using Utilities;
using Base;
using DF.Trigno;
using System.Timers;
using System.ServiceModel;
using System.Drawing;

namespace DF
{
    /// <summary>
    /// Four-channel sensor with EMG on channel 0 and three accelerometer axes on channels 1 to 3.
    /// </summary>
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTetheredHybrid : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("EMG and ACC Sensor", "sEMG parallel-bar sensor with accelerometer");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }
        #endregion

        #region ctors, etc
        public SensorTetheredHybrid()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.hybrid_tethered;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName; 
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 4;
            NumChannels = 4;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";
            UserAssignedName = "EMG and ACC sensor 1";
            SensorDataType = ESensorDataType.EMG;
            CalibrationRepDuration = 5;

            Chans = new List<Channel>();
            channelTrignoEMG emg = new channelTrignoEMG(0, 16, 0, channelTrignoEMG.OpType.None, 0, 0, false);
            emg.Name = "EMG";
            emg.Type = ChannelTypes.EMG;
            emg.Unit = "V";
            emg.MinValue = -0.0055;
            emg.MaxValue = +0.0055;
            Chans.Add(emg);

            // Adds three identical ACC channels named "ACC"; they differ only by position, which
            // gives the axis.
            for (int i = 0; i < 3; i++)
            {
                ChannelTrignoLegacyAcc tc = new ChannelTrignoLegacyAcc(0, 10, 16);
                tc.Name = "ACC";
                tc.Type = ChannelTypes.ACC;
                tc.Unit = "g";
                // Each axis channel holds ±24 g, while the default display range is ±6 g.
                tc.MinValue = -24.0;
                tc.MaxValue = +24.0;
                Chans.Add(tc);
            }

        }

        #endregion

        #region filter handling
        public override StringList GetMatchingFilterList()
        {
            StringList oList = base.GetMatchingFilterList();

            foreach (SnapInInfo currFilter in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase currFilt = (DFFilterBase)currFilter.Instance;

                if (currFilt.ReqChannelType == EDFChannelDataType.eTimeSeries)
                    oList.Add(currFilt.Name);
            }

            return oList;
        }

        public override StringList GetMatchingSubsystemList()
        {
            StringList oList = base.GetMatchingSubsystemList();

            foreach (InputSubsystemBase currSS in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                // Only NI-DAQmx analog input subsystems are offered, not every time-series
                // subsystem.
                if (currSS is DaqMxAInSS )
                    oList.Add(currSS.Name);
            }

            return oList;

        }
        #endregion

        #region Units stuff

        /// <summary>
        /// Returns the Unit's name (including gravity constant).
        /// Sensors and ChannelInfo are the same in this regard.  Sensors must track Trigno
        /// descriptors, and channelInfo does not.
        /// </summary>
        /// <param name="chanIdx">Index for which channel we're interested in.</param>
        public override string GetBareUnits(int chanIdx)
        {
            // The unit depends on channel position and must match the channel order built in the
            // constructor.
            switch (chanIdx)
            {
                case 0:
                    return "Volts";
                case 1:
                case 2:
                case 3:
                    return "g";
                default:
                    // An index outside 0 to 3, such as the result of a failed lookup, gives "??"
                    // instead of throwing.
                    return "??";
            }
        }
        /// <summary>
        /// Returns the Unit's name (including gravity constant).
        /// Sensors and ChannelInfo are the same in this regard.  Sensors must track Trigno
        /// descriptors, and channelInfo does not.
        /// </summary>
        /// <param name="chan">The channel of interest.</param>
        public override string Units(ChannelBase chan)
        {
            return GetBareUnits( OwnedCDPDs.FindIndexGivenChan(chan) );
        }

        /// <summary>
        /// Returns the UnitsShort.
        /// Sensors and ChannelInfo are the same in this regard.  Sensors must track Trigno
        /// descriptors, and channelInfo does not.
        /// </summary>
        /// <param name="chan">The index of the Channel affected.</param>
        public override string UnitsShort(ChannelBase chan)
        {
            switch (OwnedCDPDs.FindIndexGivenChan(chan))
            {
                case 0:
                    return "V";
                case 1:
                case 2:
                case 3:
                    return "g";
                default:
                    return "??";
            }
        }

        /// <summary>
        /// Gives the channel's color should it be known.
        /// Sensors and ChannelInfo are the same in this regard.  Sensors must track Trigno
        /// descriptors, and channelInfo does not.
        /// </summary>
        /// <param name="chanIdx">Z-based index for the channel of interest.</param>
        public override Color ColorForChannel(int chanIdx)
        {
            // Color is chosen by channel index inside the sensor's color family.
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx);
        }
        #endregion


        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int index = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, index);
        }

        public override Boolean GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Allow dynamic adjust
            if (DefaultYMinList != null && DefaultYMaxList != null)
            {
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }
            else
            {
                // Channel 0 is EMG at ±2 mV; every other channel is ACC at ±6 g.
                if (chanIdx == 0)
                {
                    min = -0.0020000000;
                    max = 0.0020000000;
                    return true;
                }
                else
                {
                    min = -6.0;
                    max =  6.0;
                    return true;
                }
            }
        }

        #region Sensor Modes

        /// <summary>
        /// The channel may be placed only if the lowest hardware channel, counting the new one, is
        /// outside 6 to 8 and all channels form a consecutive run.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // first four channels must be consecutively allocated 
            int requestedChannel = chan.HardwareChannel;
            List <int> allocedChannels=new List<int>();
            allocedChannels.Add(requestedChannel);
            foreach (ChannelBase cb in chans)
            {
                // Tracks the lowest hardware channel in use, which is the sensor's start slot.
                requestedChannel=Math.Min(requestedChannel, cb.HardwareChannel);
                allocedChannels.Add(cb.HardwareChannel);
            }
            // For example, a start at 5 gives slots 5 to 8 and is accepted, while a start at 6 is
            // rejected.
            return (requestedChannel < 6 || requestedChannel > 8) && Utilities.Utilities.IsConsecutive(allocedChannels);
        }

        public override String[] GetSensorModes()
        {
            // Mode indices 0 and 1 line up with these labels, but GetGain does not change with the
            // mode.
            String[] modes = {"+/- 1.5 g","+/- 6 g"};
            return modes;
        }

        public override float GetGain(int mode, int chan)
        {
            switch (chan)
            {
                case 0:
                    // EMG gets a gain of 1000 and accelerometer channels get unity gain.
                    return 1000.0f;
                case 1:
                case 2:
                case 3:
                    return 1.0f;
                default:
                    return 1.0f;
            }
        }
        #endregion
    }
}

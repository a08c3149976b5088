/*
 * Defines a single-channel sensor for hand-built cables, plugged in through IEMGSnapIn. It mirrors
 * SensorDecomp's overrides for filters, subsystems and external gain, but its one channel spans ±5
 * V, the user may set its units, and its gain is 1. Its default plot range falls back to the
 * channel's own limits, and it does not override the channel-allocation check.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

using Base;
using Utilities;
using DF.Trigno;

namespace DF
{
    /// <summary>
    /// The user defined sensor is used to connect manually built cables
    /// </summary>
    [Serializable]
    [CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorUserDefined : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("User defined", "Evrelix custom sensor", 1);

        public SensorUserDefined()
            : base()
        {
            mDescription.Icon = Properties.Resources.user_defined_sensor;
            // The cast reads the explicitly implemented interface property, and the inherited
            // Description member is then given the long name.
            this.mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            UserSetUnits = true;
            mUnits = "Volts";
            mUnitsShort = "V";
            UserAssignedName = "User defined 1";
            SensorDataType = ESensorDataType.EMG;
            CalibrationRepDuration = 5;
            // Chans is not recreated here, so it must already be non-null after the base
            // constructor. The single channel is appended to it as index 0.
            channelTrignoEMG voltageChannel = new channelTrignoEMG(0, 16, 0, channelTrignoEMG.OpType.None, 0, 0, false);
            voltageChannel.Name = "EMG";
            voltageChannel.Type = ChannelTypes.EMG;
            voltageChannel.Unit = "V";
            voltageChannel.MinValue = -5;
            voltageChannel.MaxValue = 5;
            Chans.Add(voltageChannel);
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription;  }
        }
        public override Utilities.StringList GetMatchingFilterList()
        {
            Utilities.StringList allFilters = base.GetMatchingFilterList();
            // Every filter snap-in instance is cast to DFFilterBase, so a snap-in of another type
            // would throw. Only time-series filters are added.
            foreach (SnapInInfo info in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase filter = (DFFilterBase)info.Instance;
                // Only return filters that operate on a signal
                if ( filter.ReqChannelType == EDFChannelDataType.eTimeSeries )
                {
                    allFilters.Add(filter.Name);
                }
            }
            return allFilters;
        }
        public override Utilities.StringList GetMatchingSubsystemList()
        {
            Utilities.StringList allSubsystems = base.GetMatchingSubsystemList();

            foreach ( InputSubsystemBase subsystem in DFController.Get().DFHardwareInputBlock.SubsystemList )
            {
                if (subsystem.ChannelType == DF.EDFChannelDataType.eTimeSeries)
                {
                    allSubsystems.Add(subsystem.Name);
                }
            }
            return allSubsystems;
        }
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int cdpdIndex = this.OwnedCDPDs.FindIndexGivenChan(chan);
            // GetGain ignores both arguments and returns 1, so the external gain is unity whatever
            // CDPD index the channel has.
            chan.ExternalGain = this.GetGain(this.SensorSamplingMode, cdpdIndex);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Check local overrided list of options first
            if (DefaultYMinList != null && DefaultYMaxList != null)
            {
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }

            // or use the passed in values
            min = Chans[chanIdx].MinValue;
            // Without override lists, the range comes from the channel itself, so channel 0 gives
            // -5 to 5. chanIdx must be a valid index into Chans.
            max = Chans[chanIdx].MaxValue;
            return true;
        }
        //Get the common Gain value for an EMGChannel
        public override float GetGain(int mode, int chan)
        {
            return 1f;
        }
    }
}

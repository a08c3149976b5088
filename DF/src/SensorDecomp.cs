/*
 * Defines a four-channel time-series EMG sensor that plugs in through IEMGSnapIn. The constructor
 * sets the sensor's identity, units and channel count, and builds four EMG channels with a ±0.0055
 * V range. The overrides answer the framework's queries. They report which filters and input
 * subsystems fit, which are those using time-series data. They decide whether a set of hardware
 * channels is an acceptable allocation and give the default plot range. They also supply the gain
 * applied to each input channel, which GetGain fixes at 1000.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;

using Base;
using Utilities;
using DF.Trigno;

namespace DF
{
    /// <summary>
    /// The sEMG decomposition sensor, providing four EMG channels.
    /// </summary>
    [Serializable]
    [CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorDecomp : SensorBase, IEMGSnapIn 
    {
        SnapInDescription mDescription = new SnapInDescription("Decomposition sensor", "sEMG decomposition sensor", 1);

        public SensorDecomp() 
            : base()
        {
            mDescription.Icon = Properties.Resources.decomp_icon;
            // The interface property is implemented explicitly, so the cast is needed to read it.
            // The unqualified Description assigned next is the inherited SensorBase member, which
            // receives the long name.
            this.mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 4;
            NumChannels = 4;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";
            UserAssignedName = "Decomposition sensor";
            SensorDataType = ESensorDataType.EMG;
            CalibrationRepDuration = 5;

            // 4 new EMG channels
            Chans = new List<Channel>();
            // A new list replaces whatever the base constructor left in Chans, so the sensor holds
            // exactly these four channels. They are named dEMG.A through dEMG.D from the suffixes
            // here.
            String[] type = new string[] { "A", "B", "C", "D" };
            for (int i = 0; i < 4; ++i)
            {
                channelTrignoEMG EMGChannel = new channelTrignoEMG(0, 16, 0, channelTrignoEMG.OpType.None, 0, 0, false);
                EMGChannel.Name = "dEMG." + type[i];
                EMGChannel.Type = ChannelTypes.EMG;
                EMGChannel.Unit = "V";
                EMGChannel.MinValue = -0.0055;
                EMGChannel.MaxValue = 0.0055;
                Chans.Add(EMGChannel);
            }
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        public override Utilities.StringList GetMatchingFilterList()
        {
            Utilities.StringList allFilters = base.GetMatchingFilterList();
            // Appends to the base list every registered filter snap-in that requires time-series
            // input. Each snap-in instance must be a DFFilterBase or the cast throws. Names are
            // added without checking for ones the base already returned.
            foreach (SnapInInfo info in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase filter = (DFFilterBase)info.Instance;
                // Only return filters that operate on a signal
                if (filter.ReqChannelType == EDFChannelDataType.eTimeSeries)
                {
                    allFilters.Add(filter.Name);
                }
            }
            return allFilters;
        }

        public override Utilities.StringList GetMatchingSubsystemList()
        {
            Utilities.StringList allSubsystems = base.GetMatchingSubsystemList();

            // Only subsystems that deliver time-series data match this sensor's channel type.
            foreach (InputSubsystemBase subsystem in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (subsystem.ChannelType == DF.EDFChannelDataType.eTimeSeries)
                {
                    allSubsystems.Add(subsystem.Name);
                }
            }
            return allSubsystems;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Collects the candidate channel plus every already-allocated channel and tracks their
            // lowest hardware channel. For example, existing channels 5, 6 and 7 with new channel
            // 8 give firstChan 5 and the list [8, 5, 6, 7], which passes the start check. Existing
            // channels 2 and 3 with new channel 4 give firstChan 2, which is rejected before the
            // consecutiveness test.
            int firstChan = chan.HardwareChannel;
            var chanlist = new List<int>();
            chanlist.Add(chan.HardwareChannel);

            // find first hardware channel
            foreach (ChannelBase c in chans)
            {
               firstChan = Math.Min(firstChan, c.HardwareChannel);
               chanlist.Add(c.HardwareChannel);
            }

            // ensure that the first hardware channel is 1,5,9 or 13
            // and that the hardware channels are consecutive
            switch (firstChan)
            {
                case 1:
                case 5:
                case 9:
                case 13:
                    break;
                default:
                    return false;
            }
            return Utilities.Utilities.IsConsecutive(chanlist);

        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The gain is looked up by the channel's index among the owned CDPDs, but GetGain here
            // returns the same value for every mode and index.
            int cdpdIndex = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = this.GetGain(this.SensorSamplingMode, cdpdIndex);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Check local overrided list of options first
            if (DefaultYMinList != null && DefaultYMaxList != null)
            {
                // When both override lists are set, each must have an entry for chanIdx or the
                // indexing throws.
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }

            // or use the passed in values
            min = -0.002;
            // Without overrides, the default range is a fixed ±0.002, which is narrower than the
            // channels' ±0.0055 limits. The method returns true on both paths and does not use
            // reset.
            max = 0.002;
            return true;
        }

        //Get the common Gain value for an EMGChannel
        public override float GetGain(int mode, int chan)
        {
            return 1000;
        }
    }
}

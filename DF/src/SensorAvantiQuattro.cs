/*
 * Describes a single-channel EMG sensor to the acquisition framework. Two constructors set the
 * same channel count, units and data type and differ only in icon and starting sampling mode.
 * Filter and subsystem lists are the base lists extended with time-series entries, and channel
 * allocation and the default plot range go to shared sensor utilities. Units and names are read
 * from Chans after OwnedCDPDs maps a framework channel to its index, and the external gain comes
 * from a GetGain overload that takes only the channel index.
 */
namespace DF
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Utilities;
    using Base;
    using NationalInstruments.DAQmx;
    using DF.Properties;

    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorAvantiQuattro : SensorBase, IEMGSnapIn
    {
        /// <summary>
        /// Holds the display name, long description and version for the snap-in registry; each
        /// constructor sets the icon afterwards.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Quattro Sensor", "Four mini EMG heads", 1);
        
        public SensorAvantiQuattro()
        {
            mDescription.Icon = Resources.SensorType16;
            mName = ((IEMGSnapIn)this).Description.DisplayName;

            this.Description = ((IEMGSnapIn)this).Description.LongName;
            this.SensorChannelType = EDFChannelDataType.eTimeSeries;
            this.MaxNumChannels = 1;
            this.NumChannels = 1;
            this.VariableChannelCount = false;
            this.UserSetUnits = false;
            this.mUnits = "Volts";
            this.mUnitsShort = "V";

            this.UserAssignedName = "Quattro sensor 1";

            this.SensorDataType = SensorBase.ESensorDataType.EMG;

            this.CalibrationRepDuration = 5;

            SensorSamplingMode = 296;
        }

        /// <summary>
        /// Lets the caller choose the starting sampling mode and uses a different icon. Every other
        /// setting matches the parameterless constructor, so keeping the two aligned means editing
        /// both.
        /// </summary>
        public SensorAvantiQuattro( int mode )
        {
            mDescription.Icon = Resources.decomp_icon;
            mName = ((IEMGSnapIn)this).Description.DisplayName;

            this.Description = ((IEMGSnapIn)this).Description.LongName;
            this.SensorChannelType = EDFChannelDataType.eTimeSeries;
            this.MaxNumChannels = 1;
            this.NumChannels = 1;
            this.VariableChannelCount = false;
            this.UserSetUnits = false;
            this.mUnits = "Volts";
            this.mUnitsShort = "V";

            this.UserAssignedName = "Quattro sensor 1";

            this.SensorDataType = SensorBase.ESensorDataType.EMG;

            this.CalibrationRepDuration = 5;

            SensorSamplingMode = mode;
        }

        SnapInDescription IEMGSnapIn.Description { get { return mDescription; } }

        public override StringList GetMatchingFilterList()
        {
            StringList filters = base.GetMatchingFilterList();

            // Adds each registered filter that needs time-series input; the cast to DFFilterBase
            // throws if a registered filter is of another type.
            foreach (SnapInInfo item in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase dfFilterBase = (DFFilterBase)item.Instance;

                if (dfFilterBase.ReqChannelType == EDFChannelDataType.eTimeSeries)
                    filters.Add(dfFilterBase.Name);
            }

            return filters;
        }

        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        public override StringList GetMatchingSubsystemList()
        {
            StringList stringList = base.GetMatchingSubsystemList();

            // Adds every hardware subsystem that delivers time-series channels to the base list.
            foreach (InputSubsystemBase item in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (item.ChannelType == EDFChannelDataType.eTimeSeries)
                    stringList.Add(item.Name);
            }
            return stringList;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The channel's index among this sensor's channels picks the gain. The mode and
            // digital line states are passed along, but this class's GetGain ignores them.
            int index = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, index, this.dio_1, this.dio_2, this.dio_3);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The channel index is not passed on, so every channel gets the same default range.
            return SensorTrignoUtilities.GetDefaultYRange_Decomp(out min, out max, reset);
        }

        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            units = Chans[index].Unit;
            name = SensorTrignoUtilities.FormatStringForChannelName(Chans[index].Name, "", sensNum, false);

            return true;
        }

        public override string Units(ChannelBase chan)
        {
            // Reads the unit straight from Chans; UnitsShort reaches the same field through
            // GetChannelNameByIndex.
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        public override string UnitsShort(ChannelBase chan)
        {
            string units = "";
            string name = "";
            GetChannelNameByIndex(out name, out units, OwnedCDPDs.FindIndexGivenChan(chan), 0);
            return units;
        }

        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            // Only the channel index reaches the one-argument overload, so mode and d0 to d2 have
            // no effect here. Unlike the four-channel sensor, this does not write the mode back
            // into SensorSamplingMode.
            return GetGain(chan);
        }
    }
}

/*
 * Defines a four-channel force-sensitive-resistor adapter plug-in. Its channels are named FSR A-D
 * and displayed as percent on a fixed 0-100 axis. The constructor sets the icon, name and data
 * type, runs SensorTrignoUtilities.InitializeSensor for the rest of the setup, and then sets the
 * mode. Scaling uses one gain and one offset, the same for every mode and channel. Filter,
 * subsystem and allocation rules are shared through SensorTrignoUtilities.
 */
using System;
using System.Drawing;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    /// <summary>
    /// Force-sensitive resistor adapter with four channels shown as percent from 0 to 100.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoQuadFSR : SensorBase, IEMGSnapIn
    {
        #region Object Management and Initialization

        /// <summary>
        /// The explicit IEMGSnapIn.Description property returns this object.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Trigno FSR Adapter", "Trigno FSR Adapter Wireless Sensor", 1);

        public SensorTrignoQuadFSR()
        {
            // Set before InitializeSensor, so the icon is already in place when that call runs.
            mDescription.Icon = Properties.Resources.SensorTypeE;
            UserAssignedName = "Trigno FSR Adapter 1";
            SensorDataType = ESensorDataType.OTHER;

            // Unlike the analog adapter, the mode is set after initialization, so 0 wins over any
            // mode InitializeSensor sets.
            SensorTrignoUtilities.InitializeSensor(this);

            SensorSamplingMode = 0;
        }
        #endregion

        #region Custom Methods

        public override bool GetChannelNameByIndex(out string name, out string units, Int32 index, Int32 sensNum)
        {
            name = "";
            units = "%";
            switch (index)
            {
                // Index 2 on sensor 5 passes "FSR", "C" and 5; the joined form comes from
                // SensorTrignoUtilities.
                case 0: name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "A", sensNum, false); break;
                case 1: name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "B", sensNum, false); break;
                case 2: name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "C", sensNum, false); break;
                case 3: name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "D", sensNum, false); break;
                // Indices past 3 get a name made of the sensor number alone.
                default: name = sensNum.ToString() ?? ""; break;
            }
            return true;
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        /// <summary>
        /// Bare units stay Volts while the displayed units are percent; the gain and offset map the
        /// raw volts onto the percent scale.
        /// </summary>
        public override string GetBareUnits(Int32 chanIdx)
        {
            return "Volts";
        }

        public override string Units(ChannelBase chan)
        {
            // chan is not read, so every channel, and a null one, reports Percent.
            return "Percent";
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return "%";
        }

        public override Color ColorForChannel(Int32 chanIdx)
        {
            // The 4 matches the four FSR channels, spreading the family's colors over A-D.
            return Utilities.Utilities.MakeFamilyColor(ColorFamily, chanIdx, 4);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            Int32 i = this.OwnedCDPDs.FindIndexGivenChan(chan);
            // The looked-up index goes to GetGain, which ignores it.
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The axis is always 0 to 100, whatever chanIdx or reset is.
            min = 0.0;
            max = 100.0;

            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override string[] GetSensorModes()
        {
            // No modes are listed, so the mode written in the constructor is the only one this
            // adapter uses.
            return new string[] { };
        }

        public override float GetGain(Int32 mode, Int32 chan)
        {
            // Gain and offset are the same for every mode and channel.
            return 0.0325f;
        }

        public override float GetOffset(Int32 mode, Int32 chan)
        {
            // Returned for every mode and channel, as the partner of the constant gain above.
            return 1.674f;
        }
        #endregion
    }
}

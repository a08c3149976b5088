/*
 * Defines a ten-channel time-series sensor plug-in that answers every host query with fixed
 * values: Volts or V for units, a ±5 display range and a gain of 1, whatever the mode or channel.
 * The constructor fills the SensorBase fields from the snap-in description. After that, the host
 * asks the overrides for names, units, colors and gains by channel index. Filter lists, subsystem
 * lists and allocation checks are delegated to SensorTrignoUtilities, so this type follows the
 * same rules as the other adapters that call it. SensorSamplingMode is not overridden here, so
 * this type adds no action of its own to a mode change.
 */
using System;
using System.Drawing;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    #region SensorAvantiTest
    /// <summary>
    /// Test variant of the Avanti sensor; every channel reads in Volts with a fixed ±5 display
    /// range and unity gain.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorAvantiTest : SensorBase, IEMGSnapIn
    {

        #region Object Management and Initialization

        /// <summary>
        /// Field initializers run before the constructor body, so this object already exists when
        /// the constructor reads it back through IEMGSnapIn.Description.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Avanti Sensor", 
                                                                "Avanti Wireless Sensor", 
                                                                1);
        public SensorAvantiTest()
        {
            // Only the icon is changed on the shared description; its names stay as given in the
            // initializer above.
            mDescription.Icon = Properties.Resources.trigno_sensor;
            UserAssignedName = "Avanti TEST sensor 1";

            SensorDataType = ESensorDataType.EMG;
            // Strings are assigned by value here, so a later change to the description's names
            // does not update mName or Description.
            mName          = ((IEMGSnapIn)this).Description.DisplayName;
            Description    = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // The count is fixed at ten, but GetChannelNameByIndex names only indices 0-3, so
            // channels 4-9 get empty names.
            MaxNumChannels = 10;
            NumChannels = 10;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";

            IsAvanti = true;

            CalibrationRepDuration = 5;

            // Sets CurrentMode rather than SensorSamplingMode, so this type's sampling mode stays
            // at whatever the base gives it.
            CurrentMode = 26;
        }
        #endregion
        


        /// <summary>
        /// Only indices 0-3 get ADC A-D names; any other index yields an empty name but still
        /// returns true.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, Int32 index, Int32 sensNum)
        {
            name = "";
            units = "Volts";

            switch (index)
            {
                // For example, index 0 on sensor 3 passes "ADC", "A" and 3; the final spelling
                // comes from SensorTrignoUtilities.
                case 0: name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "A", sensNum, false); break;
                case 1: name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "B", sensNum, false); break;
                case 2: name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "C", sensNum, false); break;
                case 3: name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "D", sensNum, false); break;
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

        public override string GetBareUnits(Int32 chanIdx)
        {
            // chanIdx is ignored, so every index, including one past the channel count, reports
            // Volts.
            return "Volts";
        }

        public override string Units(ChannelBase chan)
        {
            // chan is never read, so a null channel still gets Volts.
            return "Volts";
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return "V";
        }

        public override Color ColorForChannel(Int32 chanIdx)
        {
            // The color depends only on ColorFamily and the index, so two sensors in the same
            // family give equal colors for equal indices.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        /// <summary>
        /// GetGain always returns 1 here, so the channel index found has no effect on the gain.
        /// </summary>
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            Int32 i = OwnedCDPDs.FindIndexGivenChan(chan);
            // The looked-up index is passed as the chan argument, and the current
            // SensorSamplingMode as the mode.
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The range ignores chanIdx and reset, so stored per-channel ranges are never
            // consulted.
            min = -5.0;
            max = 5.0;

            return true;
        }
        
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Allocation follows the shared SensorTrignoUtilities rule, not a rule specific to
            // this type.
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        /// <summary>
        /// Lists the same eight Avanti modes, although GetGain ignores the mode.
        /// </summary>
        public override string[] GetSensorModes()
        {
            return new string[]
            {
                "(Flex Mode) 22mV Range, 20-450Hz Bandwidth",
                "(Flex Mode) 22mV Range, 10-850Hz Bandwidth",
                "(Flex Mode) 11mV Range, 20-450Hz Bandwidth",
                "(Flex Mode) 11mV Range, 10-850Hz Bandwidth",
                "(Inertial Mode) +/-2.0g ACC, +/-250 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-4.0g ACC, +/-500 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-8.0g ACC, +/-1000 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-16.0g ACC, +/-2000 deg/s GYRO, +/-1000uT MAG"
            };
        }

        public override float GetGain(Int32 mode, Int32 chan)
        {
            // Both arguments are ignored; a gain of 1 leaves values unchanged whether it is
            // applied as a multiplier or a divisor.
            return 1.0f;
        }
    }
    #endregion
}

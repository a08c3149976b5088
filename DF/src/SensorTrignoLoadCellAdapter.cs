/*
 * Describes a single-channel load cell adapter that reports force in newtons. It builds on the
 * base sensor class and is exposed as a snap-in through its description. Setting the sampling mode
 * reconfigures the channels and hides all but the first. That mode selects the gain, while the
 * calibrated y-range follows CurrentMode.
 */
using Base;
using Utilities;
using DF.Properties;
using System;
using System.Drawing;

namespace DF
{
    [Serializable, CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoLoadCellAdapter : SensorTrigno, IEMGSnapIn
    {
        private SnapInDescription mDescription = new SnapInDescription("Trigno Load Cell Adapter", "Trigno Wireless Load Cell Adapter", 1);

        /// <summary>
        /// Assigns the sampling mode last, so the channel rebuild in the setter runs after the
        /// units and counts are set.
        /// </summary>
        public SensorTrignoLoadCellAdapter()
        {
            mDescription.Icon = Resources.SensorTypeG;
            UserAssignedName = "Trigno Load Cell Adapter 1";
            SensorDataType = ESensorDataType.FORCE;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;

            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Newtons";
            mUnitsShort = "N";
            CalibrationRepDuration = 5;
            SensorSamplingMode = 1;
        }

        /// <summary>
        /// The switch has only a default branch, so every index returns the same force name for
        /// sensNum with units N, and the result is always true.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            switch (index)
            {
                default:
                    units = "N";
                    name = SensorTrignoUtilities.FormatStringForChannelName("Force", "", sensNum, false);
                    break;
            }

            return true;
        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }

            // Every assignment, including a repeat of the current mode, rebuilds the channels
            // through ConfigSensor. Values above 3 become 0, so 4 selects mode 0.
            set
            {
                if (value > 3) value = 0;
                base.SensorSamplingMode = value;
                ConfigSensor();
                MaxNumChannels = 1;
                NumChannels = 1;
                // Disabling and hiding indexes 1 to 3 requires at least four channels in Chans
                // after ConfigSensor.
                Chans[1].Active = Chans[2].Active = Chans[3].Active = false;
                Chans[1].HideFromUser = Chans[2].HideFromUser = Chans[3].HideFromUser = true;
            }
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #region Virtual methods

        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        public override Color ColorForChannel(int chanIdx)
        {
            // Every channel uses the family color unchanged, whatever its index.
            return ColorFamily;
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int i = OwnedCDPDs.FindIndexGivenChan(chan);
            // GetGain ignores the channel position, so the gain depends only on the sampling mode.
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Stored defaults are used unless reset is requested or a list is missing. Otherwise a
            // calibrated sensor gets its range from CurrentMode: mode 2 gives ±500 and an unknown
            // mode gives ±250. An uncalibrated sensor falls back to ±5.
            if(DefaultYMinList != null && DefaultYMaxList != null && reset == false)
            {
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }

            if (CalibrationRecordKey != -1)
            {
                switch (CurrentMode)
                {
                    case 0:
                        min = -250.0;
                        max = 250.0;
                        break;
                    case 1:
                        min = -100.0;
                        max = 100.0;
                        break;
                    case 2:
                        min = -500.0;
                        max = 500.0;
                        break;
                    default:
                        min = -250.0;
                        max = 250.0;
                        break;
                }

                return true;
            }

            if (DefaultYMinList != null && DefaultYMaxList != null && reset == false)
            {
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }
            min = -5.0;
            max = 5.0;

            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        #endregion

        public override string[] GetSensorModes()
        {
            // Label positions match the GetGain cases; for example, index 1 is Gain x2000, and
            // mode 1 returns 2025.
            return new string[] { "Gain x1000", "Gain x2000", "Gain x500" };
        }

        public override float GetGain(int mode, int chan)
        {
            switch (mode)
            {
                case 0: // 40kg Load Cell (Gain 1000)
                    return 1015.0f;
                case 1: // 10kg Load Cell (Gain 2000)
                    return 2025.0f;
                case 2: // 5kg Load Cell (Gain 500)
                    return 506.0f;
            }
            // Modes outside 0 to 2 return a gain of 1.
            return 1.0f;
        }
    }
}

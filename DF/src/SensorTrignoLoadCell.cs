/*
 * Defines a single-channel force sensor plug-in that reports in Newtons. The constructor sets the
 * base fields and finishes by writing SensorSamplingMode. The overridden setter keeps the channel
 * count at one and deactivates Chans 1-3 on every write, including that first one. GetGain maps
 * the three modes listed by GetSensorModes to gains. GetDefaultYRange chooses between stored
 * ranges, a raw ±5 range when no calibration record is set, and a mode-based range once
 * calibrated. Names, filters, subsystems and allocation come from SensorTrignoUtilities.
 */
using System;
using System.Drawing;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    /// <summary>
    /// Load cell adapter exposing one force channel in Newtons.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoLoadCell : SensorBase, IEMGSnapIn
    {
        /// <summary>
        /// Read back in the constructor through IEMGSnapIn.Description to fill mName and
        /// Description.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Trigno Load Cell Adapter", "Trigno Wireless Load Cell Adapter", 1);

        #region Object Management and Initialization    
      
        public SensorTrignoLoadCell()
        {
            mDescription.Icon = Properties.Resources.SensorTypeG;
            UserAssignedName = "Trigno Load Cell Adapter 1";
            // FORCE marks this as a force sensor, unlike the OTHER type used by most of the
            // adapters.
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
            // This write runs the overridden setter during construction, so Chans must already
            // hold at least four entries when this line is reached.
            SensorSamplingMode = 1;
        }

        #endregion

        public override bool GetChannelNameByIndex(out string name, out string units, Int32 index, Int32 sensNum)
        {
            units = "N";
            // index is ignored, so every index gets the same "Force" name on a given sensor.
            name = SensorTrignoUtilities.FormatStringForChannelName("Force", "", sensNum, false);

            return true;
        }

        /// <summary>
        /// Any mode change forces the count back to one and deactivates Chans 1-3, which therefore
        /// must exist.
        /// </summary>
        public override int SensorSamplingMode
        {
            get { return base.SensorSamplingMode; }
            set
            {
                base.SensorSamplingMode = value;
                MaxNumChannels = 1;
                NumChannels = 1;
                Chans[1].Active = Chans[2].Active = Chans[3].Active = false;
            }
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

        public override Color ColorForChannel(Int32 chanIdx)
        {
            // Each channel gets the family color unchanged; with a single channel, no per-index
            // variation is needed.
            return this.ColorFamily;
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            Int32 i = OwnedCDPDs.FindIndexGivenChan(chan);
            // Only the mode affects the result; with SensorSamplingMode 1 every channel gets 2025.
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The stored lists are indexed directly by chanIdx, with no bounds check.
            Int32 i = chanIdx;

            // Stored ranges win unless reset is requested.
            if (DefaultYMinList != null && DefaultYMaxList != null && !reset)
            {
                min = DefaultYMinList[i];
                max = DefaultYMaxList[i];
                return true;
            }

            //Simply a RAW Mode
            if (CalibrationRecordKey == -1)
            {
                // A CalibrationRecordKey of -1 means no calibration, so channel 0 shows the raw ±5
                // span.
                if (i == 0)
                {
                    min = -5.0;
                    max = 5.0;
                    return true;
                }

                // An uncalibrated channel other than 0 falls back to the stored lists.
                min = DefaultYMinList[i];
                max = DefaultYMaxList[i];
                return true;
            }

            // Calibrated ranges follow CurrentMode, not SensorSamplingMode; any unknown mode falls
            // back to ±250.
            switch (CurrentMode)
            {
                // For example, CurrentMode 1 gives -100 to 100, and CurrentMode 2 gives -500 to
                // 500.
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
        
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Allocation follows the shared SensorTrignoUtilities rule.
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override string[] GetSensorModes()
        {
            // The position in this array is the mode number passed to GetGain, so reordering it
            // changes which gain each label selects.
            return new[]
                       {
                           "Gain x1000",
                           "Gain x2000",
                           "Gain x500"
                       };
        }

        /// <summary>
        /// Mode indices match GetSensorModes order: 0 is about x1000, 1 about x2000, 2 about x500.
        /// Other modes give 1.
        /// </summary>
        public override float GetGain(Int32 mode, Int32 chan)
        {
            switch (mode)
            {
                case 0:     return 1015.0f;
                case 1:     return 2025.0f;
                case 2:     return 506.0f;
                default:    return 1.0f;
            }
        }
    }
}

/*
 * Defines a one-channel trigger adapter plug-in that reads in Volts on a fixed ±5 axis. The
 * constructor sets the base fields and finishes with SensorSamplingMode = 0, whose override keeps
 * the channel count at one on every write. Every index gets the same "Trig" name. Gain and offset
 * are constants, so the single listed mode has no effect on scaling. Filter, subsystem and
 * allocation rules come from SensorTrignoUtilities.
 */
using System;
using System.Drawing;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    /// <summary>
    /// Trigger adapter with one voltage channel and a fixed ±5 display range.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoTrigger : SensorBase, IEMGSnapIn
    {

        #region Object Management and Initialization

        /// <summary>
        /// Read back in the constructor to set mName and Description.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Trigno Trigger Adapter", "Trigno Wireless Trigger Adapter", 1);

        public SensorTrignoTrigger()
        {
            mDescription.Icon = Properties.Resources.SensorTypeN;
            UserAssignedName = "Trigno Trigger Adapter 1";
            SensorDataType = ESensorDataType.OTHER;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "v";
            CalibrationRepDuration = 5;
            // Runs the override below during construction, so the channel limits are applied
            // immediately.
            SensorSamplingMode = 0;
        }

        #endregion
        #region Custom Methods

        public override Int32 SensorSamplingMode
        {
            get { return base.SensorSamplingMode; }
            set
            {
                base.SensorSamplingMode = value;
                MaxNumChannels = 1;
                NumChannels = 1;
                // Keeps a single channel by deactivating Chans 1-3 on every mode change; those
                // entries must exist.
                Chans[1].Active = Chans[2].Active = Chans[3].Active = false;
            }
        }

        public override bool GetChannelNameByIndex(out string name, out string units, Int32 index, Int32 sensNum)
        {
            units = "Volts";
            // index is ignored, so any index on one sensor gets the same "Trig" name.
            name = SensorTrignoUtilities.FormatStringForChannelName("Trig", "", sensNum, false);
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

        public override Color ColorForChannel(Int32 chanIdx)
        {
            // Passing chanIdx + 1 means channel 0 takes MakeACCColor's index 1.
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx + 1);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            Int32 i = OwnedCDPDs.FindIndexGivenChan(chan);
            // GetGain ignores both the mode and this index, so the result is always the same
            // constant.
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Fixed ±5, ignoring chanIdx, reset and any stored ranges.
            min = -5.0;
            max = 5.0;

            return true;
        }

        public override string[] GetSensorModes()
        {
            // The only entry is index 0, the mode the constructor writes.
            return new[] { "Default Mode" };
        }

        /// <summary>
        /// The gain matches the analog adapter's, but the offset is different.
        /// </summary>
        public override float GetGain(Int32 mode, Int32 chan)
        {
            return -0.321f;
        }

        public override float GetOffset(Int32 mode, Int32 chan)
        {
            // The offset is the same for every mode and channel.
            return -0.02329f;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Placement follows the shared SensorTrignoUtilities rule.
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        #endregion
    }
}

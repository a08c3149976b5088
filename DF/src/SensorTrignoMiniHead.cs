/*
 * Defines the sensor plug-in that reports EMG plus accelerometer data. The constructor sets its
 * identity, runs the shared initialization, then assigns sampling mode 2. That setter loads the
 * mode's configuration with SetConfig, builds the channels with ConfigSensor, and afterwards the
 * channel count is fixed at four. Units, ranges, filters and allocation checks are handed to the
 * shared SensorTrignoUtilities helpers. Each channel's gain is chosen from the current mode and
 * the channel's position among the owned CDPDs.
 */
using Base;
using Utilities;
using DF.Properties;
using System;
using System.Drawing;

namespace DF
{
    /// <summary>
    /// Plug-in for the mini EMG sensor: EMG plus accelerometer, with four channels pinned after
    /// configuration.
    /// </summary>
    [Serializable, CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoMiniHead : SensorTrigno, IEMGSnapIn
    {
        private SnapInDescription mDescription = new SnapInDescription("Trigno Mini Sensor", "Trigno Wireless Mini Sensor", 1);

        public SensorTrignoMiniHead()
        {
            mDescription.Icon = Resources.SensorTypeJ;
            UserAssignedName = "Trigno Mini sensor 1";
            SensorDataType = ESensorDataType.EMG;

            SensorTrignoUtilities.InitializeSensor(this);
            // The setter runs ConfigSensor. The fixed count of 4 is assigned after it, so it
            // overrides whatever ConfigSensor returned.
            SensorSamplingMode = 2;

            NumChannels = 4;
            VariableChannelCount = false;
            MaxNumChannels = 4;
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        public override int SensorSamplingMode
        {
            set
            {
                // There is no range check here, unlike the adapters, so any integer reaches the
                // base property and SetConfig. Reassigning the current mode after the first call
                // does nothing.
                if (value != base.SensorSamplingMode || Init == false)
                {
                    Init = true;
                    base.SensorSamplingMode = value;
                    // SetConfig runs before ConfigSensor so the channels are built for the new
                    // mode, and its result is kept as SlotCount.
                    SlotCount = SetConfig(SensorSamplingMode);
                    // On a later mode change, the count ConfigSensor returns stays in place,
                    // because only the constructor pins it back to 4.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
            get
            {
                return base.SensorSamplingMode;
            }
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

        public override string GetBareUnits(int chanIdx)
        {
            return SensorTrignoUtilities.GetBareUnits_EMG_ACC(chanIdx);
        }

        public override string Units(ChannelBase chan)
        {
            return SensorTrignoUtilities.Units_EMG_ACC(this, chan);
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return SensorTrignoUtilities.UnitsShort_EMG_ACC(this, chan);
        }

        public override Color ColorForChannel(int chanIdx)
        {
            // There is no offset here, so index 0 gets the family's first colour.
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // Position 0 in OwnedCDPDs gets the EMG gain of 300. A negative position gets a gain
            // of 1.
            int i = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            return SensorTrignoUtilities.GetDefaultYRange_EMG_ACC(this, out min, out max, chanIdx, false, reset);
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }
        #endregion


        public override string[] GetSensorModes()
        {
            // Mode 0 maps to a gain of 0.8 in GetGain. Mode 1 and every higher mode map to 0.206.
            return new string[] { "+/- 1.5 g", "+/- 6 g" };
        }

        /// <summary>
        /// Channel 0 is EMG at 300. Every other channel uses 0.8 in mode 0 and 0.206 in all other
        /// modes. A negative channel gives 1.
        /// </summary>
        public override float GetGain(int mode, int chan)
        {
            if (chan == 0)
            {
                // The EMG gain does not depend on the mode.
                return 300;
            }
            else if (chan > 0)
            {
                if (mode == 0)
                {
                    return (0.8f);
                }
                else
                {
                    return (0.206f);
                }
            }
            return 1.0f;
        }
    }
}

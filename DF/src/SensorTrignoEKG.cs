/*
 * Defines a sensor class, built on SensorTrigno, with one EKG channel followed by three
 * accelerometer axes. The constructor selects sampling mode 2 through the overridden setter, which
 * rebuilds the slot and channel layout before the shared InitializeSensor setup runs.
 * GetChannelNameByIndex labels channel 0 in volts and channels 1 to 3 in g. GetGain gives a fixed
 * scale for channel 0 and a mode-dependent one for the axes, and UpdateInputChanExternalGain
 * copies that scale onto each input channel. Units, Y range and allocation checks come from
 * SensorTrignoUtilities.
 */
using System;
using System.Linq;
using System.Drawing;
using Base;
using DF.Properties; // to get icon from resources
using Utilities;

namespace DF
{
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    public class SensorTrignoEKG : SensorTrigno, IEMGSnapIn
    {
        #region Boilerplate
        private SnapInDescription mDescription = new SnapInDescription("Trigno EKG Sensor",
            "Trigno Wireless EKG Sensor", 1);

        public SensorTrignoEKG()
            : base()
        {
            mDescription.Icon = Resources.SensorTypeF;
            UserAssignedName = "Trigno EKG sensor 1";
            SensorDataType = SensorBase.ESensorDataType.OTHER;
            // The mode is assigned before InitializeSensor, so the setter's SetConfig and
            // ConfigSensor calls have already run when the shared setup starts.
            SensorSamplingMode = 2;
            SensorTrignoUtilities.InitializeSensor(this);
        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // The rebuild happens when the mode changes or on the first assignment, while Init
                // is false. No channels are hidden afterwards, so every channel counted by
                // ConfigSensor stays available.
                if (value != base.SensorSamplingMode || !Init)
                {
                    Init = true;
                    base.SensorSamplingMode = value;

                    SlotCount = SetConfig(base.SensorSamplingMode);
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }
        #endregion

        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            name = "";
            // Units default to volts, and only the accelerometer cases change them to g. An index
            // past 3 is named with the sensor number alone, for example "5" for sensNum 5, and
            // keeps volts. The method returns true for every index.
            units = "Volts";

            switch (index)
            {
                case 0:
                    name = SensorTrignoUtilities.FormatStringForChannelName("EKG", "", sensNum, false);
                    break;
                case 1:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Acc", "X", sensNum, false);
                    units = "g";
                    break;
                case 2:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Acc", "Y", sensNum, false);
                    units = "g";
                    break;
                case 3:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Acc", "Z", sensNum, false);
                    units = "g";
                    break;
                default:
                    name = sensNum.ToString();
                    break;
            }
            return true;
        }
        #region IEMGSnapIn Members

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
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx);
        }
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The channel's position in OwnedCDPDs chooses between the EKG gain at position 0 and
            // the accelerometer gains for later positions.
            int sensorIdx = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, sensorIdx);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            return SensorTrignoUtilities.GetDefaultYRange_EMG_ACC(this, out min, out max, chanIdx, false, reset);
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override string[] GetSensorModes()
        {
            return new string[] { "+/- 1.5 g", "+/- 6 g" };
        }

        public override float GetGain(int mode, int chan)
        {
            float gain = 1.0F;

            // Channel 0 always gets 270, whatever the mode. A negative channel index keeps the
            // starting 1.0. For example, mode 1 on channel 3 returns 0.206.
            if (chan == 0)
            {
                gain = 270.0F;

            }
            else if (chan > 0)
            {
                // Mode 0 gives the axes 0.800; every other mode, including the mode 2 that the
                // constructor selects, gives 0.206.
                if (mode == 0)
                {
                    gain = 0.800F;
                }
                else
                {
                    gain = 0.206F;
                }
            }

            return gain;
        }



        #endregion
    }

}

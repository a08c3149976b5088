/*
 * Sets up a spring-contact sensor whose channel 0 is EMG and whose higher channels share an
 * accelerometer gain. The constructor sets the EMG data type, calls
 * SensorTrignoUtilities.InitializeSensor, and selects mode 2. The setter turns that mode into
 * channels through SetConfig and ConfigSensor. Units, bare units, Y ranges, filter lists,
 * subsystem lists and channel allocation checks are all delegated to SensorTrignoUtilities. Only
 * gains, mode labels and colours are decided here.
 */
using Base;
using DF.Properties;
using Utilities;
using System;
using System.Drawing;

namespace DF
{
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoSpringContact : SensorTrigno, IEMGSnapIn
    {
        readonly SnapInDescription mDescription = new SnapInDescription(
            "Trigno Spring-Contact Sensor",    //DisplayName
            "Trigno Wireless sensor with spring contacts",  //SensorDescription
            1         //SensorID
            );

        public SensorTrignoSpringContact() : base()
        {
            mDescription.Icon = Resources.SensorTypeB;
            UserAssignedName = "Trigno Spring-Contact sensor 1";

            // required for EMG.
            SensorDataType = SensorBase.ESensorDataType.EMG;

            SensorTrignoUtilities.InitializeSensor(this);
            // Assigned after InitializeSensor so the setter configures a fully initialised sensor.
            SensorSamplingMode = 2;
        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // Init forces the first assignment through even when the value matches the base.
                // Later assignments reconfigure only on a real change. SetConfig is called before
                // ConfigSensor because both are handed the same newly stored mode.
                if ((value != base.SensorSamplingMode) || (!Init))
                {
                    Init = true;
                    base.SensorSamplingMode = value;
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    NumChannels = MaxNumChannels = this.ConfigSensor();
                }
            }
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
            // Colours come from the ACC palette of ColorFamily, indexed by channel.
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
            // The channel's position in OwnedCDPDs is used as the gain index.
            chan.ExternalGain = GetGain(SensorSamplingMode, chanIdx);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The fifth argument is always false here. reset is passed through unchanged.
            return SensorTrignoUtilities.GetDefaultYRange_EMG_ACC(this, out min, out max, chanIdx, false, reset);
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override string[] GetSensorModes()
        {
            // The label index is the mode value GetGain tests: 0 picks the 1.5 g gain and anything
            // else the 6 g gain.
            return (new string[]{
                "+/- 1.5 g",
                "+/- 6 g"
            });
        }

        public override float GetGain(int mode, int chan)
        {

            // Channel 0 === EMG
            // Channel 1 - 3  === Acc XYZ
            if (chan == 0)
                return 300.0f;
            else if (chan > 0)
            {
                // Any mode other than 0, including the constructor's 2, returns 0.206. Index 0
                // always returns 300, and a negative index returns 1.0.
                if (mode == 0) // 1.5g
                    return 0.8f;
                else // 6g
                    return 0.206f;
            }
            else
                return 1.0f;
        }
        #endregion
    }
}

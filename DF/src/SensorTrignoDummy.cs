/*
 * Defines a test sensor class on SensorTrigno with fixed voltage units, a fixed ±5 Y range and a
 * gain of 1 for every mode and channel. The constructor applies only the icon, name, data type and
 * the shared InitializeSensor setup, and assigns no sampling mode. Filter and subsystem matching
 * and channel allocation checks are handed to SensorTrignoUtilities.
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
    [CompanyInfo(Name="Evrelix, Inc.", Url="www.Evrelix.example")]
    public class SensorTrignoDummy : SensorTrigno, IEMGSnapIn
    {
        private SnapInDescription mDescription = new SnapInDescription("Trigno TEST Sensor",
            "Trigno TEST Wireless sensor", 1);

        public SensorTrignoDummy()
            : base()
        {
            mDescription.Icon = Resources.trigno_sensor;
            UserAssignedName = "Trigno TEST sensor 1";
            SensorDataType = SensorBase.ESensorDataType.EMG;
            SensorTrignoUtilities.InitializeSensor(this);
        }

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }
        #endregion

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
            return "Volts";
        }

        public override string Units(ChannelBase chan)
        {
            return "Volts";
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return "V";
        }

        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int sensorIdx = this.OwnedCDPDs.FindIndexGivenChan(chan);
            // GetGain always returns 1, so the external gain is 1 whatever the mode or the
            // channel's position in OwnedCDPDs.
            chan.ExternalGain = GetGain(SensorSamplingMode, sensorIdx);
        }
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The range is the same for every channel index, the reset flag is ignored, and the
            // method always returns true.
            min = -5;
            max = 5;
            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }
        public override string[] GetSensorModes()
        {
            // The four labels only name the modes; no method in this class behaves differently by
            // mode.
            string[] myList = { "Mode 00", "Mode 01", "Mode 10", "Mode 11" };

            return myList;
        }

        public override float GetGain(int mode, int chan)
        {
            return 1;
        }

    }

}

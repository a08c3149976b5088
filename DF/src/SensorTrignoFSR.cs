/*
 * Defines a sensor class on SensorTrigno for a four-input force-sensor adapter, whose channels are
 * reported in percent over a 0 to 100 range. The constructor runs the shared InitializeSensor
 * setup and then sets sampling mode 0 through the inherited setter, which this class does not
 * override. GetGain and GetOffset return fixed values for every mode and channel, and
 * UpdateInputChanExternalGain copies that gain onto each input channel. Filter and subsystem
 * matching and allocation checks are handed to SensorTrignoUtilities.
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
    public class SensorTrignoFSR : SensorTrigno, IEMGSnapIn
    {
        #region Boilerplate
        private SnapInDescription mDescription = new SnapInDescription("Trigno FSR Adapter",
            "Trigno FSR Adapter Wireless Sensor", 1);

        public SensorTrignoFSR()
            : base()
        {
            mDescription.Icon = Resources.SensorTypeE;
            UserAssignedName = "Trigno FSR Adapter 1";
            SensorDataType = SensorBase.ESensorDataType.OTHER;
            SensorTrignoUtilities.InitializeSensor(this);
            SensorSamplingMode = 0;
        }
        #endregion
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            name = "";
            // Every index reports percent units. Indexes 0 to 3 become inputs A to D, and any
            // other index is named with the sensor number alone. The method always returns true.
            units = "%";

            switch (index)
            {
                case 0:
                    name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "A", sensNum, false);
                    break;
                case 1:
                    name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "B", sensNum, false);
                    break;
                case 2:
                    name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "C", sensNum, false);
                    break;
                case 3:
                    name = SensorTrignoUtilities.FormatStringForChannelName("FSR", "D", sensNum, false);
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
            // Bare units are volts, while Units and UnitsShort report percent for every channel.
            return "Volts";
        }

        public override string Units(ChannelBase chan)
        {
            return "Percent";
        }
        public override string UnitsShort(ChannelBase chan)
        {
            return "%";
        }
        public override Color ColorForChannel(int chanIdx)
        {
            // Passes a count of 4, the same as the number of inputs named in
            // GetChannelNameByIndex.
            return Utilities.Utilities.MakeFamilyColor(ColorFamily, chanIdx, 4);
        }
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int sensorIdx = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, sensorIdx);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The range is 0 to 100 for every channel, matching the percent units, and the reset
            // flag is ignored.
            min = 0;
            max = 100;
            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override string[] GetSensorModes()
        {
            // An empty array is returned, so this adapter has no mode labels.
            string[] myList = {};
            return myList;
        }
        public override float GetGain(int mode, int chan)
        {
            float gain = 1.0F;
            
            // The starting 1.0 is always replaced, so every mode and channel gets 0.0325.
            gain = 0.0325f; 
            
            return gain;
        }

        public override float GetOffset(int mode, int chan)
        {
            float offset = 1.0f;  
            
            // Likewise the starting 1.0 is overwritten, so the offset is 1.674 for every mode and
            // channel.
            offset = 1.674f;
            
            return offset;

            }
        

        #endregion
    }
}

/*
 * Defines an analog-input adapter snap-in on SensorTrigno with four channels in volts. Most of its
 * setup, as well as its filter, subsystem and allocation rules, is delegated to the static helpers
 * in SensorTrignoUtilities. Channel names are built per index from a letter A to D. Each input
 * channel's external gain comes from GetGain, which returns the same value for every mode and
 * channel.
 */
#region System using statements

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#endregion

#region Application using statements

using Base;


#endregion

namespace DF
{
    [CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    [Serializable()]
    public class SensorTrignoAnalogAdapter : SensorTrigno, IEMGSnapIn
    {
        #region Data

        /// <summary>
        /// Read back through the explicit Description property by InitializeSensor to fill the
        /// sensor's names.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Trigno Analog Input Adapter", "Trigno Wireless sensor for external analog inputs (+/- 5V)");
        /// <summary>
        /// Returns a SnapInDescription object that encapsulates a number of useful properties
        /// like the Icon and Name and LongName of the snapin.
        /// </summary>

        SnapInDescription IEMGSnapIn.Description => mDescription;
        #endregion

        /// <summary>
        /// InitializeSensor runs after the mode is assigned, so its four-channel, volts setup is
        /// what remains in place after the constructor.
        /// </summary>
        public SensorTrignoAnalogAdapter()
        {
            mDescription.Icon = DF.Properties.Resources.SensorTypeK;
            UserAssignedName = "Trigno Analog Input Adapter 1";
            SensorDataType = ESensorDataType.OTHER;
            SensorSamplingMode = 0;
            SensorTrignoUtilities.InitializeSensor(this);
        }

        /// <summary>
        /// Indexes 0 to 3 map to the letters A to D; e.g. index 2 on sensor 3 gives "Analog 3.C".
        /// Any other index yields just the sensor number. Units are always Volts and the result is
        /// always true.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            name = "";
            units = "Volts";
            switch (index)
            {
                case 0:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "A", sensNum, false);
                    break;
                case 1:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "B", sensNum, false);
                    break;
                case 2:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "C", sensNum, false);
                    break;
                case 3:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "D", sensNum, false);
                    break;

                default:
                    name = $"{sensNum}";
                    break;
            }
            return true;
        }

        public override Utilities.StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override Utilities.StringList GetMatchingSubsystemList()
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
            // Passes 4 as the family size, the same as the channel count InitializeSensor sets.
            return Utilities.Utilities.MakeFamilyColor(ColorFamily, chanIdx, 4);
        }


        /// <summary>
        /// Finds the channel's position among the sensor's owned channels and stores GetGain for
        /// the current mode. Since GetGain here ignores both arguments, every channel gets -0.321.
        /// </summary>
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, chanIdx);
        }

        /// <summary>
        /// Every channel gets ±5 regardless of reset or stored ranges.
        /// </summary>
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Analog Inputs
            min = -5.0;
            max = +5.0;
            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
           
        }
        public override string[] GetSensorModes()
        {
            // An empty array, so no sampling modes are offered for this adapter.
            string[] list = {};
            return list;
        }

        public override float GetGain(int mode, int chan)
        {
            return (float)(-0.321);
        }

        public override float GetOffset(int mode, int chan)
        {
            return 0.0f;
        }


    }
}

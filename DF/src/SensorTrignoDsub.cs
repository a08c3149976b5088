/*
 * Defines an analog input adapter plug-in. Its constructor sets the icon, display name, data type
 * and mode, then hands the rest of the setup to SensorTrignoUtilities.InitializeSensor. After
 * construction, the host asks for per-index channel names, Volts units, colors, a fixed ±5 V
 * display range and a constant gain and zero offset. None of these answers depend on the sampling
 * mode. Filter, subsystem and allocation rules come from SensorTrignoUtilities and are shared with
 * the other adapters.
 */
using System;
using System.Drawing;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    /// <summary>
    /// Analog input adapter with up to four ±5 V channels named Analog A-D.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoDsub : SensorBase, IEMGSnapIn
    {
        /// <summary>
        /// The long name records the ±5 V input span that GetDefaultYRange uses as its fixed
        /// display range.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Trigno Analog Input Adapter", "Trigno Wireless sensor for external analog inputs (+/- 5V)", 1);

        #region Object Management and Initialization       

        public SensorTrignoDsub()
        {
            mDescription.Icon = Properties.Resources.SensorTypeK;
            UserAssignedName = "Trigno Analog Input Adapter 1";
            SensorDataType = ESensorDataType.OTHER;
            // Set before InitializeSensor, which may overwrite fields assigned here.
            SensorSamplingMode = 0;

			// This constructor sets no channel count or units itself, so those come from this call
			// or from SensorBase.
			SensorTrignoUtilities.InitializeSensor(this);
		}
        #endregion
        #region Custom Methods

        public override bool GetChannelNameByIndex(out string name, out string units, Int32 index, Int32 sensNum)
        {
            name = "";
            units = "Volts";
            switch (index)
            {
                // Index 0 on sensor 2 passes "Analog", "A" and 2; SensorTrignoUtilities decides
                // how they are joined.
                case 0: name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "A", sensNum, false); break;
                case 1: name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "B", sensNum, false); break;
                case 2: name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "C", sensNum, false); break;
                case 3: name = SensorTrignoUtilities.FormatStringForChannelName("Analog", "D", sensNum, false); break;
                // Indices past 3 are named with just the sensor number.
                default: name = sensNum.ToString() ?? ""; break;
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

        public override Color ColorForChannel(Int32 chanIdx)
        {
            // The 4 matches the four named channels A-D, which spreads the family's colors across
            // them.
            return Utilities.Utilities.MakeFamilyColor(ColorFamily, chanIdx, 4);
		}

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The index found here is passed to GetGain, which ignores it, so every channel gets
            // the same gain.
            Int32 i = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The range ignores both chanIdx and reset, so stored per-channel ranges never apply
            // to this adapter.
            min = -5.0;
            max = 5.0;
            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Channel placement uses the shared SensorTrignoUtilities rule.
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        /// <summary>
        /// An empty mode list means this adapter offers no user-selectable mode.
        /// </summary>
        public override string[] GetSensorModes()
        {
            return new string[] { };
        }

        /// <summary>
        /// The same constant gain applies to every mode and channel.
        /// </summary>
        public override float GetGain(Int32 mode, Int32 chan)
        {
            return -0.321f;
        }

        public override float GetOffset(Int32 mode, Int32 chan)
        {
            // With a zero offset, only the constant gain takes part in scaling.
            return 0.0f;
        }

        #endregion
    }
}

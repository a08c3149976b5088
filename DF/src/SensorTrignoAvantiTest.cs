/*
 * Defines the Avanti wireless EMG sensor as a ten-channel sensor measured in volts and not set up
 * as a standard-config sensor. The constructor fixes the channel count, units and mode, and the
 * overrides return fixed units, gain, Y range and mode labels. Filter and subsystem lists come
 * from SensorTrignoUtilities. The main logic is CheckChannelAllocation, which accepts a channel
 * only when it and the channels already owned form one run that starts on a ten-channel boundary
 * within its bank.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Utilities;
using Base;

namespace DF
{
	/// <summary>
	/// This sensor provides the core functionality for working with the Avanti wireless sensor.
	/// </summary>
	[Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoAvantiTest : SensorBase, IEMGSnapIn
	{
        private SnapInDescription mDescription =
			new SnapInDescription("Avanti Sensor",
				"Avanti wireless sensor", 1);

		public SensorTrignoAvantiTest() : base()
		{			
			mDescription.Icon = DF.Properties.Resources.trigno_sensor;
			UserAssignedName = "Avanti TEST sensor 1";			

			SensorDataType = ESensorDataType.EMG;
			// mDescription is a field initializer, so it is already set when the constructor body
			// reads the display and long names from it here.
			mName = ((IEMGSnapIn)this).Description.DisplayName;
			Description = ((IEMGSnapIn)this).Description.LongName;
			// If the below is set to eTimeSeries, then the units are volts.
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 10;
            NumChannels = 10;
			VariableChannelCount = false;
			UserSetUnits = false;
			mUnits = "Volts";
			mUnitsShort = "V";
			IsAvanti = true;
			CalibrationRepDuration = 5;

			// Avanti is not a StandardConfig sensor, so set this to false.
			StandardConfig = false;
			
			CurrentMode = 26;
		}

        /// <summary>
        /// Indices 0 to 3 become ADC channels A to D for the given sensor number. Any other index
        /// leaves the name empty but still returns true, and the units are always Volts.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            name = string.Empty;
            units = "Volts";
            switch (index)
            {
                case 0:
                    name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "A", sensNum, false);
                    break;
                case 1:
                    name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "B", sensNum, false);
                    break;
                case 2:
                    name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "C", sensNum, false);
                    break;
                case 3:
                    name = SensorTrignoUtilities.FormatStringForChannelName("ADC", "D", sensNum, false);
                    break;
            }
            return true;
        }

		#region IEMGSnapIn
		SnapInDescription IEMGSnapIn.Description { get { return mDescription; } }
		#endregion

		public override StringList GetMatchingFilterList()
		{
			return SensorTrignoUtilities.GetMatchingFilterList();
		}

		public override StringList GetMatchingSubsystemList()
		{
			return SensorTrignoUtilities.GetMatchingSubsystemList();
		}
		
		public override string GetBareUnits(int chanIdx) { return "Volts"; }

		public override string Units(ChannelBase chan) { return "Volts"; }

		public override string UnitsShort(ChannelBase chan) { return "V"; }

		public override System.Drawing.Color ColorForChannel(int chanIdx)
		{
            // The colour depends only on the sensor's ColorFamily and the channel index.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
		}

		public override void UpdateInputChanExternalGain(InputBlockChannel chan)
		{
            // The channel's position among the owned channels is passed to GetGain with the
            // sampling mode. Because GetGain returns 1.0 here, ExternalGain always ends up as 1.
            int idx = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, idx);
		}

		/// <summary>
		/// Every channel gets the same -5 to 5 range, whatever the value of reset.
		/// </summary>
		public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
		{
			min = -5.0;
			max = 5.0;
			return true;
		}

		public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
		{
            // Standard-config sensors use the shared allocation rule. This sensor sets
            // StandardConfig to false in its constructor, so it normally takes the path below.
            if(StandardConfig)
            {
                return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
            }

			// Only the channel being added sets the bank. The hardware channels it already owns do
			// not affect which bank is used.
			int bank = 1;
			// HardwareChannel values above 288 are treated as the second bank, so the
			// start-of-block check below uses 289 as its base instead of 65.
			if (chan.HardwareChannel > 288)
			{
				bank = 2;
			}
			
            int firstHardwareChan = chan.HardwareChannel;
            List<int> chanIndexArr = new List<int>();
            chanIndexArr.Add(firstHardwareChan);
            // The lowest hardware channel found becomes the start of the run, and every channel is
            // collected so IsConsecutive can check the whole set. For example, owned channels 75
            // and 76 with a new channel 77 give a start of 75, and (75-65)%10 is 0, so the set
            // passes. A start of 70 gives 5 and fails.
            foreach (ChannelBase chanOwnedByThisCDPD in chans)
            {
                firstHardwareChan = Math.Min(firstHardwareChan, chanOwnedByThisCDPD.HardwareChannel);
                chanIndexArr.Add(chanOwnedByThisCDPD.HardwareChannel);
            }

            // First channel must be 65, 75, 85, ... in the first bank, or 289, 299, 309, ... in the second bank.
            return (firstHardwareChan - (bank == 1 ? 65 : 289)) % 10 == 0 && Utilities.Utilities.IsConsecutive(chanIndexArr) && firstHardwareChan >= 65;
		}

		public override string[] GetSensorModes() 
		{
			return new string[] {
                "(Flex Mode) 22mV Range, 20-450Hz Bandwidth",
                "(Flex Mode) 22mV Range, 10-850Hz Bandwidth",
                "(Flex Mode) 11mV Range, 20-450Hz Bandwidth",
                "(Flex Mode) 11mV Range, 10-850Hz Bandwidth",
                "(Inertial Mode) +/-2.0g ACC, +/-250 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-4.0g ACC, +/-500 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-8.0g ACC, +/-1000 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-16.0g ACC, +/-2000 deg/s GYRO, +/-1000uT MAG"
            };
		}


        /// <summary>
        /// Every mode and channel index gives a gain of 1.0.
        /// </summary>
        public override float GetGain(int mode, int chan)
        {
            return 1.0f;
        }
    }
}

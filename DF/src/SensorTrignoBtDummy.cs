/*
 * A test variant of the wireless sensor snap-in that gives fixed answers. Every unit is volts,
 * every gain is 1, the default Y range is ±5, and channel names exist only for indices 0 to 3. Its
 * constructor fills in identity defaults and sets CurrentMode to 26 but does not assign
 * SensorSamplingMode. Channel configuration therefore happens only when that property is assigned
 * later, which calls SetConfig and then the inherited ConfigSensor.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

using Base;
using Utilities;

namespace DF
{
	#region SensorTrignoBtDummy Class

	[Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoBtDummy : SensorTrigno, IEMGSnapIn
	{
		#region Static and Read Only Members

        /// <summary>
        /// Carries the same names as the Avanti sensor's description, so both report the same
        /// display and long name; only the icon assigned in the constructor differs.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Avanti Sensor", "Avanti Wireless Sensor", 1);
		#endregion Static and Read Only Members

		#region Constructor and Initialize Methods

		public SensorTrignoBtDummy()
		{
            mDescription.Icon = Properties.Resources.trigno_sensor;
           
			UserAssignedName = "Avanti TEST sensor 1";
			SensorDataType = ESensorDataType.EMG;

			mName = ((IEMGSnapIn)this).Description.DisplayName;
			Description = ((IEMGSnapIn)this).Description.LongName;
			SensorChannelType = EDFChannelDataType.eTimeSeries;
			MaxNumChannels = 10;
			NumChannels = 10;
			VariableChannelCount = false;

			UserSetUnits = false;
			mUnits = "Volts";
			mUnitsShort = "V";
            IsAvanti = true;
            CalibrationRepDuration = 5;
            CurrentMode = 26;
            IsBtGenSensor = true;
		}

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // Bug 8185 Starting too quickly after Trigno powers up will make the first DllGetSensorStatus call return incorrect
                //info about whether sensor is connected or not. Plotting app then doesn't enable the plot in Preview mode.
                //Limiting the SensorSamplingMode to only re-initialize the Sensor once helps.
                if (value != base.SensorSamplingMode || (!Init))
                {
                    // Same guard as the other sensors: the sensor is reconfigured on the first
                    // assignment and on every change of value. The inherited ConfigSensor's
                    // channel count becomes both NumChannels and MaxNumChannels.
                    Init = true;
                    base.SensorSamplingMode = value;
                    SlotCount = SetConfig(base.SensorSamplingMode); //Set slot count for bluetooth
                    this.NumChannels = this.MaxNumChannels = ConfigSensor();
                }
           }
        }
       
        #endregion

        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            name = "";
            units = "Volts";

            // Indices 0 to 3 map to ADC names with suffixes A to D; any other index leaves the
            // name empty but still returns true.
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

        #region IEMGSnapIn Members

        //..........................................................................

        SnapInDescription IEMGSnapIn.Description
        {
            get
            {
                return mDescription;
            }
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
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            //Just call main gain method, everything is contained in each Channel
            int chanIndex = OwnedCDPDs.FindIndexGivenChan(chan);
            // The two-argument GetGain override below returns 1 for every mode and channel, so
            // ExternalGain always becomes 1.
            chan.ExternalGain = GetGain(this.SensorSamplingMode, chanIndex);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The range is the same for every channel, and reset is ignored.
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
            // Eight fixed labels: four EMG range and bandwidth options followed by four inertial
            // range options.
            return new string[] { "(Flex Mode) 22mV Range, 20-450Hz Bandwidth", "(Flex Mode) 22mV Range, 10-850Hz Bandwidth",
             "(Flex Mode) 11mV Range, 20-450Hz Bandwidth", "(Flex Mode) 11mV Range, 10-850Hz Bandwidth",
             "(Inertial Mode) +/-2.0g ACC, +/-250 deg/s GYRO, +/-1000uT MAG",
             "(Inertial Mode) +/-4.0g ACC, +/-500 deg/s GYRO, +/-1000uT MAG",
             "(Inertial Mode) +/-8.0g ACC, +/-1000 deg/s GYRO, +/-1000uT MAG",
             "(Inertial Mode) +/-16.0g ACC, +/-2000 deg/s GYRO, +/-1000uT MAG"};
        }
        #endregion

       /// <summary>
       /// Unity gain regardless of mode or channel.
       /// </summary>
       public override float GetGain(int mode, int chan)
		{
			return 1.0f;
		}
    }
	#endregion //SensorTrignoBtDummy Class

}

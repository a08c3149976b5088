/*
 * Represents a wireless sensor of type 0 or 3, chosen at construction. The type decides the icon,
 * the default sampling mode, the list of selectable ranges and the gain table. Both constructors
 * set the dio flags before assigning SensorSamplingMode, whose setter reconfigures the sensor on
 * first assignment, and then call SensorTrignoUtilities.InitializeSensor. Unit, range and
 * channel-allocation queries go to shared EMG and accelerometer helpers. GetGain supplies a scale
 * factor per type, mode and channel, which UpdateInputChanExternalGain writes to each input
 * channel.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

using Base;
using Utilities;

namespace DF
{
	#region SensorTrignoDefault Class

	[Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoDefault : SensorTrigno, IEMGSnapIn
	{

		#region Static and Read Only Members

		private SnapInDescription mDescription = new SnapInDescription("Trigno Sensor", "Trigno Wireless Sensor", 1);

		#endregion Static and Read Only Members

		#region Constructor and Initialize Methods

		public SensorTrignoDefault()
		{
			mDescription.Icon = Properties.Resources.SensorTypeD;

			UserAssignedName = "Trigno sensor 1";
			// The parameterless constructor always produces type 0 with mode 1.
			mSensorType = 0;
			dio_1 = true;
			dio_2 = true;
			SensorSamplingMode = 1;
			SensorDataType = ESensorDataType.EMG;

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
                // Bug 8185 Starting too quickly after Trigno powers up will make the first DllGetSensorStatus call return incorrect
                //info about whether sensor is connected or not. Plotting app then doesn't enable the plot in Preview mode.
                //Limiting the SensorSamplingMode to only re-initialize the Sensor once helps.
				if (value != base.SensorSamplingMode || (!Init))
				{
					Init = true;
					base.SensorSamplingMode = value;
					SlotCount = SetConfig(base.SensorSamplingMode); //Set slot count for bluetooth
					this.NumChannels = this.MaxNumChannels = ConfigSensor();
				}
			}
		}

		#endregion  //Constructor and Initialize Methods

        /// <summary>
        /// Type code, 0 or 3; it selects the mode list, the gain table and the flag passed to the
        /// range helper.
        /// </summary>
        private int mSensorType;

        /// <summary>
        /// The two sensor type codes this class serves: 0, EMG with a fixed accelerometer, and 3,
        /// with a selectable range.
        /// </summary>
        public static class SensorTypeDef
        {
            public const int Emg = 0;
            public const int Analog = 3;
        }

        public SensorTrignoDefault( object data)
        {
            // A boxed int sets the type and must be 0 or 3, which is checked only by Trace.Assert.
            // Any other argument, including null, falls back to type 0.
            if (data is int)
            {
                mSensorType = (int)data;
                Trace.Assert(mSensorType == 0 || mSensorType == 3);
            }
            else
                mSensorType = 0;

            // Type 3 gets SensorTypeD and any other type gets SensorTypeA.
            mDescription.Icon = mSensorType == 3 ? Properties.Resources.SensorTypeD : Properties.Resources.SensorTypeA;

            UserAssignedName = "Trigno sensor 1";
            SensorDataType = ESensorDataType.EMG;

            // Defaults...
            
            if (mSensorType == 3)
            {
                // Type 3 starts in mode 3 and type 0 in mode 1. mSensorType and the dio flags are
                // already set when this first assignment runs the setter's reconfiguration.
                dio_1 = true;
                dio_2 = true;
                SensorSamplingMode = 3;
            }
            else
            {
                dio_1 = true;
                dio_2 = true;
                SensorSamplingMode = 1;
            }
          
            SensorTrignoUtilities.InitializeSensor(this);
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
        public override String GetBareUnits(int chanIdx)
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
            //Just call main gain method, everything is contained in each Channel
            int chanIndex = OwnedCDPDs.FindIndexGivenChan(chan);
			// Passes the current type so that GetGain chooses the matching gain table.
			chan.ExternalGain = GetGain(this.SensorSamplingMode, chanIndex, this.SensorType);
		}

        public override bool GetDefaultYRange(out double min, out double max, int chanIndex, bool reset)
		{
           // The helper's flag is true only for type 3.
           return SensorTrignoUtilities.GetDefaultYRange_EMG_ACC(this, out min, out max, chanIndex, mSensorType == 3, reset);
		}

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
		{
			return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
		}

        public override string[] GetSensorModes()
		{
			// Type 0 offers two ranges and type 3 offers four; the SensorType setter uses these
			// lengths to keep CurrentMode in bounds.
			if(mSensorType == 0)
				return new string[]{ "+/- 1.5 g", "+/- 6 g" };
			return new string[]{ "+/- 1.5 g", "+/- 4 g", "+/- 6 g", "+/- 9 g" };
		}
		#endregion

        #region SensorTrigno Members

        public int SensorType
        {
            get
            {
                return mSensorType;
            }
            set
            {
                // After a type change, CurrentMode resets to 0 if it no longer fits the new list.
                // For example, switching from type 3 in mode 3 to type 0, which has two modes,
                // resets it to 0, while mode 1 would be kept.
                mSensorType = value;
                if (CurrentMode >= GetSensorModes().Length)
                {
                    CurrentMode = 0;
                }
            }
        }

        #endregion

        #region IEMGSnapIn Members        


        public override float GetGain(int mode, int chan, int type)
		{
            // Channel 0 is scaled by 300 for both types. For type 0, the other channels get 0.8 in
            // mode 0 and 0.206 in any other mode, with channel 3 negated. For type 3, channels
            // above 0 use a four-entry table by mode. A type-3 mode outside 0 to 3, a negative
            // type-3 channel, or any other type falls through to 1.0.
            if (type == 0) //EMG
            {
                if (chan == 0)
                {
                    return 300.0f;
                }
                else if (chan == 3)
                {
                    if (mode == 0)
                        return -0.8f;
                    else
                        return -0.206f; //updated from -0.230f Bug#6115 //Added fourth axis to Trigno, can now return zeros from Emg data.
                }
                else
                {
                    if (mode == 0)
                        return 0.8f;
                    else
                        return 0.206f;
                }
            }
            else if (type == 3)//Trigno Avanti
            {
                if (chan == 0)
                {
                    return 300.0f;
                }
                else if (chan > 0)
                {
                    switch (mode)
                    {
                        case 0:
                            return 0.8f;
                        case 1:
                            return 0.308f; //updated from 0.249f
                        case 2:
                            return 0.206f; 
                        case 3:
                            return 0.0836f;
                    }
                }
            }
            return 1.0f;
		}

        #endregion IEMGSnapIn Members                
	}

	#endregion //SensorTrignoDefault Class
}

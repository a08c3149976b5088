/*
 * Sets up a snap-lead sensor whose channel 0 is EMG and whose higher channels share an
 * accelerometer gain. The constructor sets the EMG data type, runs the shared
 * SensorTrignoUtilities.InitializeSensor, and then selects mode 2. That assignment drives the
 * setter through SetConfig and ConfigSensor to size the channel list. Units, ranges, filter lists
 * and subsystem lists are delegated to SensorTrignoUtilities.
 */
using System;
using System.Drawing;
using Base;
using DF.Properties;
using Utilities;

namespace DF
{
	[Serializable]
	[CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoSnapLead : SensorTrigno, IEMGSnapIn
	{
		readonly SnapInDescription mDescription = new SnapInDescription(
			"Trigno Snap Lead Sensor",    //DisplayName
			"Trigno Wireless sensor with snap leads",  //SensorDescription
			1         //SensorID
			);

		public SensorTrignoSnapLead() : base()
		{
			mDescription.Icon = Resources.SensorTypeC;

			UserAssignedName = "Trigno Snap-Lead sensor 1";

			// required for EMG.
			SensorDataType = SensorBase.ESensorDataType.EMG;

            SensorTrignoUtilities.InitializeSensor(this);
			// InitializeSensor must run first; assigning the mode then builds the channels.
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
				// Runs SetConfig and ConfigSensor only when the mode changes or before the first
				// configuration. This makes the constructor's assignment of 2 build channels even
				// if the base already holds 2.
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
			// The colour comes from the ACC palette of ColorFamily, chosen by channel index.
			return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
		{
			int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
			// The gain is chosen by the current mode and the channel's position in OwnedCDPDs.
			chan.ExternalGain = GetGain(SensorSamplingMode, chanIdx);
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
			// The index of a label is the mode GetGain checks: 0 selects the 1.5 g gain and any
			// other value the 6 g gain.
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
				// Any value other than 0 takes the 6 g branch, so the constructor's mode 2 yields
				// 0.206. A negative channel index gets 1.0.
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

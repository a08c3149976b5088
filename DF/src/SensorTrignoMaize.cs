/*
 * Describes a wireless sensor with a fixed layout of sixteen EMG channels followed by three
 * inactive, hidden accelerometer channels. As in the other SensorTrigno types, assigning
 * SensorSamplingMode runs SetConfig and then ConfigSensor, which replaces Chans. Here the channel
 * parameters are constants, and only the RMS flag and sensor type come from the current
 * configuration. The other overrides answer name, unit, range and gain queries by indexing Chans
 * or by delegating to shared utilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Utilities;
using System.Drawing;
using DF.Trigno;

namespace DF
{
	[Serializable]
	[CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoMaize : SensorTrigno, IEMGSnapIn
	{
		private SnapInDescription mDescription = new SnapInDescription("Maize Sensor", "Maize Wireless Sensor", 1);

		public SensorTrignoMaize(int inMode)
		{
			ConstructMe();
			SensorSamplingMode = inMode;
		}
		public SensorTrignoMaize()
		{
			ConstructMe();
		}
		public void ConstructMe()
		{
			mDescription.Icon = DF.Properties.Resources.SensorTypeO;
			UserAssignedName = "Maize sensor 1";
			SensorDataType = ESensorDataType.EMG;
			mName = ((IEMGSnapIn)this).Description.DisplayName;
			Description = ((IEMGSnapIn)this).Description.LongName;
			SensorChannelType = EDFChannelDataType.eTimeSeries;
			MaxNumChannels = 16;
			// ConfigSensor runs here before any mode is assigned. When SensorSamplingMode is set
			// below, the setter runs it again and its count, 19 (16 EMG plus 3 accelerometer
			// channels), replaces both NumChannels and MaxNumChannels.
			NumChannels = ConfigSensor();
			VariableChannelCount = false;
			UserSetUnits = false;
			mUnits = "Volts";
			mUnitsShort = "V";
			IsAvanti = true;
			CalibrationRepDuration = 5;
			IsBtGenSensor = true;
			SensorSamplingMode = 901;
		}
		public override int SensorSamplingMode
		{
			get
			{
				return base.SensorSamplingMode;
			}
			set
			{
				// Rebuilds only on a changed mode or while Init is false; SetConfig comes first so
				// that ConfigSensor reads the new configuration's mode description.
				if ((value != base.SensorSamplingMode) || (Init == false))
				{
					Init = true;
					base.SensorSamplingMode = value;
					SlotCount = SetConfig(base.SensorSamplingMode);
					NumChannels = MaxNumChannels = ConfigSensor();
				}
			}
		}

		/// <summary>
		/// index counts active channels only, so the valid values are 0 to 15, the EMG channels;
		/// units is always V.
		/// </summary>
		public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
		{
			List<Channel> activeChans = Chans.Where(x => x.Active == true).ToList();
			units = "V";
			name = SensorTrignoUtilities.FormatStringForChannelName(activeChans[index].Name, "", sensNum, false);
			return true;
		}

		/// <summary>
		/// Rebuilds Chans with constant parameters; mBoundary is reset to an empty list and no
		/// boundaries are added here.
		/// </summary>
		public override int ConfigSensor()
		{
			Chans = new List<Channel>();
			mBoundary = new List<ByteBoundary>();

			bool isRms = false;
			string[] IMULabel = { "W", "X", "Y", "Z" };

			if (myConfig.modeDescription.Contains("RMS"))
			{
				isRms = true;
			}
			sensorType = (byte)SensorBase.GetTrignoSensorType(this);

			int kk = 0;
			for (int i = 0; i < 16; ++i)
			{
				var chan = new channelTrignoADS(
						7,// specifying ADS resolution in API config - (6->4.6- -4.6),(7->2.3- -2.3 V),(8->1.1- -1.1 V),(9-.55 - -.55 V),(10-.275 - -.275V),(11-.1375 - -.1375V), [NumBit(6,7,8,9,10,11), mV]
						16,// Num of points per sample
						0,
						channelTrignoADS.OpType.None,
						0x00,
						sensorType,
						isRms		);
				chan.Name = "EMG." + (kk).ToString();
				chan.Type = ChannelTypes.EMG;
				chan.Unit = "V";
				// The default Y range is ±2.75/50, which is -0.055 to 0.055 V.
				chan.MinValue = -1 * 2.75 / 50;
				chan.MaxValue = 2.75 / 50;
				chan.chanIndex = kk++;
				Chans.Add(chan);
			}
			for (int i = 0; i < 3; i++)
			{
				// The three accelerometer axes follow the EMG channels at chanIndex 16 to 18,
				// built from the constants 2, 16, 2; with a range of 2 their default Y range is ±3
				// g.
				var chan = new ChannelTrignoImAcc(2,16,2);
				chan.Name = "ACC." + IMULabel[i + 1];
				chan.Type = ChannelTypes.ACC;
				chan.Unit = "g";
				var range = 2;
				chan.Active = false; //custom hidden from user
				chan.HideFromUser = true; //custom hidden from user
				chan.MinValue = -1 * range * 1.5;
				chan.MaxValue = range * 1.5;
				chan.chanIndex = kk++;
				Chans.Add(chan);
			}

			return Chans.Count;
		}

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
			// Channels 0 to 15 are the sensor's 16 EMG channels.
			return chanIdx >= 0 && chanIdx < 16 ? "Volts" : "??";
		}

		/// <summary>
		/// A null channel reports the first EMG channel's unit; otherwise the channel's position in
		/// OwnedCDPDs indexes Chans.
		/// </summary>
		public override string Units(ChannelBase chan)
		{
			if (chan == null)
			{
				return Chans[0].Unit.ToString();
			}
			else
			{
				return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
			}
		}


		public override string UnitsShort(ChannelBase chan)
		{
			return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
		}


		public override Color ColorForChannel(int chanIdx)
		{
			return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
		}


		/// <summary>
		/// The mode and dio flags are passed but ignored by the GetGain override, which uses only
		/// the channel position found in OwnedCDPDs.
		/// </summary>
		public override void UpdateInputChanExternalGain(InputBlockChannel chan)
		{
			int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
			chan.ExternalGain = this.GetGain(SensorSamplingMode, chanIdx, dio_1, dio_2, dio_3);
		}

		public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
		{
			min = Chans[chanIdx].MinValue;
			max = Chans[chanIdx].MaxValue;
			return true;
		}

		public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
		{
			return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
		}

		public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
		{
			return GetGain(chan);
		}
	}
}

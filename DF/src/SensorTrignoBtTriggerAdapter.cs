/*
 * Describes a wireless trigger adapter sensor whose channel list and bit layout are rebuilt from a
 * mode-specific configuration. Assigning SensorSamplingMode drives the rebuild: it calls SetConfig
 * for the mode and then ConfigSensor. ConfigSensor reads myConfig attributes to create up to four
 * analog groups plus accelerometer, gyroscope, magnetometer and orientation channels, then records
 * ByteBoundary entries describing where each kind's samples sit in the packed bit stream. Chans
 * and mBoundary are replaced as a whole on each rebuild, so they stay in step with the current
 * mode. The remaining overrides answer per-channel queries (names, units, Y ranges, gain, colour)
 * by indexing into Chans or by delegating to SensorTrignoUtilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Utilities;
using System.Drawing;
using DF.Trigno;
using RfDictionary = DF.Trigno.AvantiConfig.RfDictionary;

namespace DF
{
	[Serializable]
	[CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoBtTriggerAdapter : SensorTrigno, IEMGSnapIn
	{
		/// <summary>
		/// Display and long names come from this description; ConstructMe copies them into mName
		/// and Description through the explicit IEMGSnapIn.Description property.
		/// </summary>
		private SnapInDescription mDescription = new SnapInDescription("Trigger Adapter", "Wireless Trigger Adapter", 1);

		public SensorTrignoBtTriggerAdapter(int inMode)
		{
			// ConstructMe already applies a default mode, so assigning inMode afterwards rebuilds
			// the channels only if it differs from that default, because the setter skips equal
			// values once Init is set.
			ConstructMe();
			SensorSamplingMode = inMode;
		}
		public SensorTrignoBtTriggerAdapter()
		{
			ConstructMe();
		}
		/// <summary>
		/// Sets fixed defaults and finishes by assigning SensorSamplingMode, which builds Chans and
		/// overwrites the provisional NumChannels and MaxNumChannels values of 10 with the count
		/// ConfigSensor returns.
		/// </summary>
		public void ConstructMe()
		{
			mDescription.Icon = DF.Properties.Resources.SensorTypeO;
			UserAssignedName = "Trigger adapter 1";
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
			IsBtGenSensor = true;
			SensorSamplingMode = 65;
		}
		/// <summary>
		/// Rebuilds only when the mode changes or Init is still false, so the first assignment
		/// builds channels even if the value equals the base's current mode.
		/// </summary>
		public override int SensorSamplingMode
		{
			get
			{
				return base.SensorSamplingMode;
			}
			set
			{
				if ((value != base.SensorSamplingMode) || (Init == false))
				{
					Init = true;
					base.SensorSamplingMode = value;
					// SetConfig must run before ConfigSensor because ConfigSensor builds every
					// channel from myConfig; the slot count SetConfig returns is kept in
					// SlotCount.
					SlotCount = SetConfig(base.SensorSamplingMode);
					NumChannels = MaxNumChannels = ConfigSensor();
				}
			}
		}

		/// <summary>
		/// Rebuilds Chans in a fixed order: analog groups A to D, then accelerometer, gyroscope,
		/// magnetometer and orientation, each present only when its Sample_Rate attribute is above
		/// zero. chanIndex follows creation order through kk, and the returned count includes
		/// inactive, hidden channels.
		/// </summary>
		public override int ConfigSensor()
		{
			Chans = new List<Channel>();
			mBoundary = new List<ByteBoundary>();

			bool isRms = false;
			string[] IMULabel = { "W", "X", "Y", "Z" };
			// A mode whose description contains RMS makes the analog channels RMS and gives their
			// boundaries QuadraticMean/ArithmeticMean decoding instead of the EMG pair.
			if (myConfig.modeDescription.Contains("RMS"))
			{
				isRms = true;
			}
			sensorType = (byte)SensorBase.GetTrignoSensorType(this);

			int kk = 0;
			if (myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
			{
				for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals]; i++)
				{
					// The fifth argument folds the two digital flags into one value: dio_1 adds 1
					// and dio_2 adds 3, giving 0, 1, 3 or 4 (both set gives 4).
					var chan = new channelTrignoAnalog(
						myConfig.Attributes[RfDictionary.Sample_Rate],
						myConfig.Attributes[RfDictionary.Sample_Size],
						myConfig.Attributes[RfDictionary.Op_Update_Rate],
						channelTrignoAnalog.OpType.None,
						((dio_1) ? 1:0) + ((dio_2) ? 3:0),
						sensorType,
						isRms						);
					chan.Name = "Trig";
					chan.Type = ChannelTypes.ANALOG;
					chan.Unit = "V";
					chan.MinValue = -5.0;
					chan.MaxValue = 5.0;
					chan.chanIndex = kk++;
					Chans.Add(chan);
				}
			}
			if (myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
			{
				for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_1]; i++)
				{
					var chan = new channelTrignoAnalog(
						myConfig.Attributes[RfDictionary.Sample_Rate_1],
						myConfig.Attributes[RfDictionary.Sample_Size_1],
						myConfig.Attributes[RfDictionary.Op_Update_Rate_1],
						channelTrignoAnalog.OpType.None,
						((dio_1) ? 1 : 0) + ((dio_2) ? 3 : 0),
						sensorType,
						isRms);
					chan.Name = "Trig.B";
					chan.Type = ChannelTypes.ANALOG;
					chan.MinValue = -5.0;
					chan.MaxValue = 5.0;
					chan.Unit = "V";
					chan.chanIndex = kk++;
					// Once a second analog group exists, the first channel is renamed from Trig to
					// Trig.A so the names tell the groups apart; repeating this on every pass has
					// the same effect.
					Chans[0].Name = "Trig.A";
					Chans.Add(chan);
				}
			}
			if (myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
			{
				for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_2]; i++)
				{
					var chan = new channelTrignoAnalog(
						myConfig.Attributes[RfDictionary.Sample_Rate_2],
						myConfig.Attributes[RfDictionary.Sample_Size_2],
						myConfig.Attributes[RfDictionary.Op_Update_Rate_2],
						channelTrignoAnalog.OpType.None,
						((dio_1) ? 1 : 0) + ((dio_2) ? 3 : 0),
						sensorType,
						isRms);
					chan.Name = "Trig.C";
					chan.Type = ChannelTypes.ANALOG;
					chan.MinValue = -5.0;
					chan.MaxValue = 5.0;
					chan.Unit = "V";
					chan.chanIndex = kk++;
					Chans.Add(chan);
				}
			}
			if (myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
			{
				for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_3]; i++)
				{
					var chan = new channelTrignoAnalog(
						myConfig.Attributes[RfDictionary.Sample_Rate_3],
						myConfig.Attributes[RfDictionary.Sample_Size_3],
						myConfig.Attributes[RfDictionary.Op_Update_Rate_3],
						channelTrignoAnalog.OpType.None,
						((dio_1) ? 1 : 0) + ((dio_2) ? 3 : 0),
						sensorType,
						isRms);
					chan.Name = "Trig.D";
					chan.Type = ChannelTypes.ANALOG;
					chan.MinValue = -5.0;
					chan.MaxValue = 5.0;
					chan.Unit = "V";
					chan.chanIndex = kk++;
					Chans.Add(chan);
				}
			}
			if (myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
			{
				// Modes above 7 use ChannelTrignoImAcc and modes up to 7 use
				// ChannelTrignoLegacyAcc; the gyroscope block below splits on the same threshold.
				if (SensorSamplingMode > 7)
				{
					for (int i = 0; i < 3; i++)
					{
						var chan = new ChannelTrignoImAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4], myConfig.Attributes[RfDictionary.Range_4]);
						chan.Name = "ACC." + IMULabel[i + 1];
						chan.Type = ChannelTypes.ACC;
						chan.Unit = "g";
						var range = myConfig.Attributes[RfDictionary.Range_4];
						// The default Y range is 1.5 times the configured range on each side, so a
						// Range_4 of 16 gives -24 to 24 g.
						chan.MinValue = -1 * range * 1.5;
						chan.MaxValue = range * 1.5;
						chan.chanIndex = kk++;
						Chans.Add(chan);
					}
				}
				else
				{
					for (int i = 0; i < 3; i++)
					{
						var chan = new ChannelTrignoLegacyAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4], myConfig.Attributes[RfDictionary.Range_4]);
						chan.Name = "ACC." + IMULabel[i + 1];
						chan.Type = ChannelTypes.ACC;
						chan.Unit = "g";
						var range = myConfig.Attributes[RfDictionary.Range_4];
						chan.MinValue = -1 * range * 1.5;
						chan.MaxValue = range * 1.5;
						chan.chanIndex = kk++;
						Chans.Add(chan);
					}
				}
			}
			if (myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
			{
				if (SensorSamplingMode <= 7)
				{
					for (int i = 0; i < 3; i++)
					{
						var chan = new ChannelTrignoImGyroUnsigned(myConfig.Attributes[RfDictionary.Sample_Rate_5], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5], myConfig.Attributes[RfDictionary.Range_5]);
						chan.Name = "GYRO." + IMULabel[i + 1];
						chan.Type = ChannelTypes.GYRO;
						chan.Unit = "°/s";
						var range = myConfig.Attributes[RfDictionary.Range_5];
						chan.MinValue = -1 * range * 1.5;
						chan.MaxValue = range * 1.5;
						chan.chanIndex = kk++;
						Chans.Add(chan);
					}
				}
				else
				{
					for (int i = 0; i < 3; i++)
					{
						var chan = new ChannelTrignoImGyro(myConfig.Attributes[RfDictionary.Sample_Rate_5], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5], myConfig.Attributes[RfDictionary.Range_5]);
						chan.Name = "GYRO." + IMULabel[i + 1];
						chan.Type = ChannelTypes.GYRO;
						chan.Unit = "°/s";
						var range = myConfig.Attributes[RfDictionary.Range_5];
						chan.MinValue = -1 * range * 1.5;
						chan.MaxValue = range * 1.5;
						chan.chanIndex = kk++;
						Chans.Add(chan);
					}
				}
			}
			if (myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
			{
				for (int i = 0; i < 3; i++)
				{
					var chan = new ChannelTrignoImMagnetometer(myConfig.Attributes[RfDictionary.Sample_Rate_6], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6] /*sampleSizePerAxis*/);
					chan.Name = "MAG." + IMULabel[i + 1];
					chan.Type = ChannelTypes.MAG;
					chan.Unit = "uT";
					chan.MinValue = -2000.0;
					chan.MaxValue = 2000.0;
					chan.chanIndex = kk++;
					Chans.Add(chan);
				}
			}
			if (myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
			{
				for (int i = 0; i < 4; i++)
				{
					var chan = new ChannelTrignoImOf(myConfig.Attributes[RfDictionary.Sample_Rate_7], myConfig.Attributes[RfDictionary.Element_Size_7], "Q");
					// With PryEnabled the first three elements are shown as pitch, roll and yaw in
					// degrees and the fourth is kept but made inactive and hidden; otherwise all
					// four are quaternion components W, X, Y, Z limited to ±2.
					if (PryEnabled)
					{
						chan.MinValue = -180.0;
						chan.MaxValue = 180.0;
						chan.Type = ChannelTypes.ORIENTATION;
						chan.Unit = "°";
						switch (i)
						{
							case 0:
								chan.Name = "Pitch";
								break;
							case 1:
								chan.Name = "Roll";
								break;
							case 2:
								chan.Name = "Yaw";
								break;
							case 3:
								chan.Name = "ORIENT." + IMULabel[i];
								chan.Active = false;
								chan.HideFromUser = true;
								break;
						}
					}
					else
					{
						chan.MinValue = -2.0;
						chan.MaxValue = 2.0;
						chan.Name = "ORIENT." + IMULabel[i];
						chan.Type = ChannelTypes.ORIENTATION;
						chan.Unit = "Q";
					}
					chan.chanIndex = kk++;
					Chans.Add(chan);
				}

				// One hidden, inactive accuracy channel follows the four orientation channels,
				// built with half the orientation element size, so its chanIndex is one past the
				// last orientation channel.
				var chankk = new ChannelTrignoImOfAccuracy(myConfig.Attributes[RfDictionary.Sample_Rate_7], myConfig.Attributes[RfDictionary.Element_Size_7] / 2, "Qa");
				chankk.Name = "ORIENTATION ACCURACY";
				chankk.Type = ChannelTypes.ACCURACY;
				chankk.Unit = "Qa";
				chankk.MinValue = -5.0;
				chankk.MaxValue = 5.0;
				chankk.Active = false;
				chankk.HideFromUser = true;
				chankk.chanIndex = kk++;
				Chans.Add(chankk);
			}

			// Second pass: walks Chans in order and lays their samples end to end as a bit stream.
			// sn is the current channel's position in Chans and advances once per channel,
			// including channels that add no boundary, so it matches chanIndex.
			int totalBitCount = 0;
			int sn = 0;
			int gyroRefSn = -1;
			int accRefSn = -1;
			int orienRefSn = -1;
			int sampSn = 0;
			int gyroSampSn = 0;
			int orienSampSn = 0;
			foreach (var c in Chans)
			{
				if (c is channelTrignoEMG || c is ChannelTrignoLegacyAnalog || c is channelTrignoAnalog)
				{
					for (int j = 0; j < c.SamplesPerFrame; ++j)
					{
						// Worked example with 12-bit samples: the first spans bits 0 to 11, byte 0
						// bit 0 to byte 1 bit 3; the next starts at totalBitCount 12, byte 1 bit
						// 4, and ends at bit 23, byte 2 bit 7.
						var startByte = totalBitCount / 8;
						var startBit = totalBitCount % 8;

						totalBitCount += c.SampleSize;

						var lastByte = (totalBitCount - 1) / 8;
						var lastBit = (totalBitCount - 1) % 8;

						if (isRms)
						{
							mBoundary.Add(new ByteBoundary(startByte, startBit, lastByte, lastBit, c.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, sn));
						}
						else
						{
							mBoundary.Add(new ByteBoundary(startByte, startBit, lastByte, lastBit, c.SampleSize, NativeSize.EMG, NativeOffset.EMG, sn));
						}
					}
				}
				// accRefSn holds the first accelerometer channel's position; each boundary targets
				// that position plus sampSn mod 3, so consecutive samples across all accelerometer
				// channels cycle over three channel indices starting there.
				if (c is ChannelTrignoImAcc || c is ChannelTrignoLegacyAcc)
				{
					if (accRefSn == -1)
					{
						accRefSn = sn;
					}
					for (int j = 0; j < c.SamplesPerFrame; ++j)
					{
						var startByte = totalBitCount / 8;
						var startBit = totalBitCount % 8;

						totalBitCount += c.SampleSize;

						var lastByte = (totalBitCount - 1) / 8;
						var lastBit = (totalBitCount - 1) % 8;

						mBoundary.Add(new ByteBoundary(startByte, startBit, lastByte, lastBit, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, ((sampSn % 3) + accRefSn)));
						sampSn++;
					}
				}
				// The gyroscope uses the same cycling scheme with its own counter and reference
				// position, independent of the accelerometer's.
				if ((c is ChannelTrignoImGyro) || (c is ChannelTrignoImGyroUnsigned))
				{
					if (gyroRefSn == -1)
					{
						gyroRefSn = sn;
					}
					for (int j = 0; j < c.SamplesPerFrame; ++j)
					{
						var startByte = totalBitCount / 8;
						var startBit = totalBitCount % 8;

						totalBitCount += c.SampleSize;

						var lastByte = (totalBitCount - 1) / 8;
						var lastBit = (totalBitCount - 1) % 8;

						mBoundary.Add(new ByteBoundary(startByte, startBit, lastByte, lastBit, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, ((gyroSampSn % 3) + gyroRefSn)));
						gyroSampSn++;
					}
				}
				if (c is ChannelTrignoImMagnetometer)
				{
					for (int j = 0; j < c.SamplesPerFrame; ++j)
					{
						var startByte = totalBitCount / 8;
						var startBit = totalBitCount % 8;

						totalBitCount += c.SampleSize;

						var lastByte = (totalBitCount - 1) / 8;
						var lastBit = (totalBitCount - 1) % 8;

						mBoundary.Add(new ByteBoundary(startByte, startBit, lastByte, lastBit, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, sn));
					}
				}
				// Only the first orientation channel emits boundaries, since orienRefSn is set
				// here. For each frame sample it lays out four elements mapped to orienRefSn+0 to
				// +3, then a 16-bit field mapped to orienRefSn+4, the position where the accuracy
				// channel was added. The channels after it only advance sn.
				if ((c is ChannelTrignoImOf) && (orienRefSn == -1))
				{
					orienRefSn = sn;
					for (int j = 0; j < c.SamplesPerFrame; ++j)
					{
						orienSampSn = 0;

						for (int i = 0; i < 4; i++)
						{
							var startByte = totalBitCount / 8;
							var startBit = totalBitCount % 8;
							totalBitCount += c.SampleSize;
							var lastByte = (totalBitCount - 1) / 8;
							var lastBit = (totalBitCount - 1) % 8;
							mBoundary.Add(new ByteBoundary(startByte, startBit, lastByte, lastBit, c.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, (orienSampSn + orienRefSn)));
							orienSampSn++;
						}

						{

							var startByte = totalBitCount / 8;
							var startBit = totalBitCount % 8;

							// This trailing field always advances the stream by 16 bits, whatever
							// c.SampleSize is.
							totalBitCount += 16;
							var lastByte = (totalBitCount - 1) / 8;
							var lastBit = (totalBitCount - 1) % 8;

							mBoundary.Add(new ByteBoundary(startByte, startBit, lastByte, lastBit, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, (orienSampSn + orienRefSn)));
						}
					}
				}
				++sn;
			}
			return Chans.Count;
		}

		/// <summary>
		/// index counts only active channels, so inactive ones such as the fourth orientation
		/// element under PryEnabled and the accuracy channel are skipped; units is always reported
		/// as V.
		/// </summary>
		public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
		{
			List<Channel> activeChans = Chans.Where(x => x.Active == true).ToList();
			units = "V";
			name = SensorTrignoUtilities.FormatStringForChannelName(activeChans[index].Name, "", sensNum, false);
			return true;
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

		/// <summary>
		/// Maps a position to units from a fixed table that does not consult Chans: 0 is Volts, 1
		/// to 3 g, 4 to 6 deg/sec, 7 to 9 uT, and any other index gives ??.
		/// </summary>
		public override string GetBareUnits(int chanIdx)
		{
			switch (chanIdx)
			{
				case 0: return "Volts";
				case 1:
				case 2:
				case 3: return "g";
				case 4:
				case 5:
				case 6: return "deg/sec";
				case 7:
				case 8:
				case 9: return "uT";
				default: return "??";
			}
		}

		/// <summary>
		/// A null channel reports the first channel's unit; otherwise the channel's position in
		/// OwnedCDPDs is used as an index into Chans.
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
		/// Gain is looked up by the channel's position in OwnedCDPDs; the mode and dio flags are
		/// passed along, but the GetGain override below ignores them.
		/// </summary>
		public override void UpdateInputChanExternalGain(InputBlockChannel chan)
		{
			int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
			chan.ExternalGain = this.GetGain(SensorSamplingMode, chanIdx, dio_1, dio_2, dio_3);
		}

		/// <summary>
		/// chanIdx indexes the full Chans list, inactive channels included, and yields the range
		/// ConfigSensor assigned.
		/// </summary>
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

		/// <summary>
		/// Drops the mode and digital flags and forwards only the channel index to the
		/// single-argument GetGain.
		/// </summary>
		public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
		{
			return GetGain(chan);
		}
	}
}

/*
 * Describes a four-head EMG sensor and turns its current sampling mode into a list of channels,
 * plus a bit-level layout of each incoming data frame. Setting SensorSamplingMode calls SetConfig
 * and then ConfigSensor. ConfigSensor first builds Chans from the per-block attributes in
 * myConfig. It then walks Chans in order and appends one ByteBoundary per sample to mBoundary.
 * Both lists are recreated on every ConfigSensor call, so channel indices and boundaries follow
 * the mode last loaded. The remaining overrides answer display queries such as units, names, Y
 * ranges and gains by indexing into Chans.
 */
using Base;
using DF.Properties;
using DF.Trigno;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Utilities;
using RfDictionary = DF.Trigno.AvantiConfig.RfDictionary;

namespace DF
{
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoQuattro : SensorTrigno, IEMGSnapIn
	{
		/// <summary>
		/// Returned through IEMGSnapIn.Description. ConstructMe copies its DisplayName and LongName
		/// into mName and Description and sets its Icon.
		/// </summary>
		readonly SnapInDescription mDescription = new SnapInDescription(
			"Quattro Sensor",    //DisplayName
			"Four mini EMG heads",  //SensorDescription
			1         //SensorID
			);

		/// <summary>
		/// All configuration, including the initial sampling mode, is done in ConstructMe.
		/// </summary>
		public SensorTrignoQuattro() : base()
        {
            ConstructMe();
		}

		/// <summary>
		/// ConstructMe applies its default mode first, which sets Init, so assigning inMode
		/// reconfigures again only when it differs from that default.
		/// </summary>
		public SensorTrignoQuattro(int inMode)
			: base()
		{
			ConstructMe();
            SensorSamplingMode = inMode;
		}

        public void ConstructMe()
		{
			// The description text must be read after the icon and before the channel defaults
			// because mName and Description are derived from it.
			mDescription.Icon = Resources.SensorType16;

			mName = ((IEMGSnapIn)this).Description.DisplayName;
			Description = ((IEMGSnapIn)this).Description.LongName;


            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // These single-channel values are replaced once the mode is applied: the setter stores
            // ConfigSensor's channel count in both NumChannels and MaxNumChannels.
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";
            UserAssignedName = "Quattro sensor 1";

            // required for EMG.
            SensorDataType = SensorBase.ESensorDataType.EMG;
            CalibrationRepDuration = 5;

			//Settings Specific to Trigno Sensors
            dio_2 = true;
            // Assigning the mode runs the setter, which calls ConfigSensor, so dio_2 has to be set
            // beforehand; ConfigSensor passes 3 instead of 0 to every EMG channel when dio_2 is
            // true.
            SensorSamplingMode = 296;
			dio_2 = true;
            IsBtGenSensor = true;
		}

		/// <summary>
		/// Channels are appended in a fixed order: EMG blocks A to D, then accelerometer,
		/// gyroscope, magnetometer and orientation. Each gets a chanIndex equal to its position in
		/// Chans. The layout pass further down depends on that order, because it hands out bit
		/// ranges in the same sequence.
		/// </summary>
		public override int ConfigSensor()
		{
			Chans = new List<Channel>();
			mBoundary = new List<ByteBoundary>();

			// Rectification is chosen when the mode description contains "RMS". It is passed to
			// every EMG channel and changes the ByteBoundary kind given to EMG samples.
			var useRectification = false;
			// ACC, GYRO and MAG use letters[i + 1] and so get X, Y and Z. Orientation uses
			// letters[i] and gets W to Z.
			var letters = new[] { "W", "X", "Y", "Z" };
			var modeDescription = myConfig.modeDescription;
			if (modeDescription.Contains("RMS"))
			{
				useRectification = true;
			}

			sensorType = (byte)GetTrignoSensorType(this);
			var index = 0;
			// Loads the attributes for the current mode into myConfig. Each block below is skipped
			// when its sample rate attribute is zero or negative.
			myConfig.LoadSampleModeInfo(SensorSamplingMode);

			// Block 0 adds one EMG.A channel per multiplexed signal. A Num_Mux_Signals of zero
			// adds none, even with a positive rate.
			if (myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
			{
				for (var i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals]; i++)
				{
					Channel c = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate],
						myConfig.Attributes[RfDictionary.Sample_Size],
						myConfig.Attributes[RfDictionary.Op_Update_Rate],
						channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, useRectification);
					c.Name = "EMG.A";
					c.Type = ChannelTypes.EMG;
					c.Unit = "V";
					c.MinValue = -0.0055;
					c.MaxValue = 0.0055;

					c.chanIndex = index++;
					Chans.Add(c);
				}
			}

			// Blocks 1 to 3 repeat the same pattern with their own numbered attributes and the
			// names EMG.B, EMG.C and EMG.D.
			if (myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
			{
				for (var i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_1]; i++)
				{
					var c = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate_1],
						myConfig.Attributes[RfDictionary.Sample_Size_1],
						myConfig.Attributes[RfDictionary.Op_Update_Rate_1],
						channelTrignoEMG.OpType.None,
						dio_2 ? 3 : 0, sensorType, useRectification);
					c.Name = "EMG.B";
					c.Type = ChannelTypes.EMG;
					c.MinValue = -0.0055;
					c.MaxValue = 0.0055;
					c.Unit = "V";

					c.chanIndex = index++;
					Chans.Add(c);
				}
			}

			if (myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
			{
				for (var i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_2]; i++)
				{
					var c = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate_2],
						myConfig.Attributes[RfDictionary.Sample_Size_2],
						myConfig.Attributes[RfDictionary.Op_Update_Rate_2],
						channelTrignoEMG.OpType.None,
						dio_2 ? 3 : 0, sensorType, useRectification);
					c.Name = "EMG.C";
					c.Type = ChannelTypes.EMG;
					c.MinValue = -0.0055;
					c.MaxValue = 0.0055;
					c.Unit = "V";

					c.chanIndex = index++;
					Chans.Add(c);
				}
			}

			if (myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
			{
				for (var i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_3]; i++)
				{
					var c = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate_3],
						myConfig.Attributes[RfDictionary.Sample_Size_3],
						myConfig.Attributes[RfDictionary.Op_Update_Rate_3],
						channelTrignoEMG.OpType.None,
						dio_2 ? 3 : 0, sensorType, useRectification);
					c.Name = "EMG.D";
					c.Type = ChannelTypes.EMG;

					c.MinValue = -0.0055;
					c.MaxValue = 0.0055;
					c.Unit = "V";

					c.chanIndex = index++;
					Chans.Add(c);
				}
			}

			// When block 4 is present it yields exactly three accelerometer channels. The plot
			// range is 1.5 times the configured range on each side, so a Range_4 of 16 gives -24
			// to 24.
			if (myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
			{
				for (var i = 0; i < 3; i++)
				{
					var c = new ChannelTrignoImAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4],
						myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
						myConfig.Attributes[RfDictionary.Range_4]);
					c.Name = "ACC." + letters[i + 1];
					c.Type = ChannelTypes.ACC;
					c.Unit = "g";

					var tempRange = myConfig.Attributes[RfDictionary.Range_4];
					c.MinValue = -1 * tempRange * 1.5;
					c.MaxValue = tempRange * 1.5;

					c.chanIndex = index++;
					Chans.Add(c);
				}
			}

			// The gyroscope block mirrors the accelerometer block, with the same 1.5-times margin
			// taken from Range_5.
			if (myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
			{
				for (var i = 0; i < 3; i++)
				{
					var c = new ChannelTrignoImGyro(myConfig.Attributes[RfDictionary.Sample_Rate_5],
						myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5],
						myConfig.Attributes[RfDictionary.Range_5]);
					c.Name = "GYRO." + letters[i + 1];
					c.Type = ChannelTypes.GYRO;
					c.Unit = "°/s";

					var tempRange = myConfig.Attributes[RfDictionary.Range_5];
					c.MinValue = -1 * tempRange * 1.5;
					c.MaxValue = tempRange * 1.5;

					c.chanIndex = index++;
					Chans.Add(c);
				}
			}

			// The three magnetometer channels get a fixed range of -2000 to 2000 rather than one
			// derived from the configuration.
			if (myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
			{
				for (var i = 0; i < 3; i++)
				{
					var c = new ChannelTrignoImMagnetometer(myConfig.Attributes[RfDictionary.Sample_Rate_6],
						myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6]);
					c.Name = "MAG." + letters[i + 1];
					c.Type = ChannelTypes.MAG;
					c.Unit = "uT";

					c.MinValue = -2000;
					c.MaxValue = 2000;

					c.chanIndex = index++;
					Chans.Add(c);
				}
			}

			// Block 7 adds four orientation channels followed by one accuracy channel. The layout
			// pass relies on the accuracy channel sitting directly after the fourth orientation
			// channel.
			if (myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
			{
				for (var i = 0; i < 4; i++)
				{
					var oF = new ChannelTrignoImOf(myConfig.Attributes[RfDictionary.Sample_Rate_7],
						myConfig.Attributes[RfDictionary.Element_Size_7], "Q");

					// With PryEnabled, the first three channels are shown as Pitch, Roll and Yaw
					// in degrees, and the fourth stays in the list but is inactive and hidden.
					// That keeps the channel count and indices the same in both presentations.
					// Without PryEnabled, the four channels are the W, X, Y and Z components in
					// the range -2 to 2.
					if (PryEnabled)
					{
						oF.MinValue = -180;
						oF.MaxValue = 180;
						oF.Type = ChannelTypes.ORIENTATION;
						oF.Unit = "°";

						switch (i)
						{
							case 0:
								oF.Name = "Pitch";
								break;
							case 1:
								oF.Name = "Roll";
								break;
							case 2:
								oF.Name = "Yaw";
								break;
							case 3:
								oF.Name = "ORIENT." + letters[i];
								oF.Active = false;
								oF.HideFromUser = true;
								break;
						}
					}
					else
					{
						oF.MinValue = -2;
						oF.MaxValue = 2;
						oF.Name = "ORIENT." + letters[i];
						oF.Type = ChannelTypes.ORIENTATION;
						oF.Unit = "Q";
					}

					oF.chanIndex = index++;
					Chans.Add(oF);
				}
				// The accuracy channel uses half of Element_Size_7 as its element size. It starts
				// inactive and hidden, so it is left out of the active list that GetDefaultYRange
				// indexes.
				var oFAccuracy = new ChannelTrignoImOfAccuracy(myConfig.Attributes[RfDictionary.Sample_Rate_7],
					myConfig.Attributes[RfDictionary.Element_Size_7] / 2, "Qa");

				oFAccuracy.Name = "ORIENTATION ACCURACY";
				oFAccuracy.Type = ChannelTypes.ACCURACY;
				oFAccuracy.Unit = "Qa";

				oFAccuracy.MinValue = -5;
				oFAccuracy.MaxValue = 5;

				oFAccuracy.Active = false;
				oFAccuracy.HideFromUser = true;

				oFAccuracy.chanIndex = index++;
				Chans.Add(oFAccuracy);
			}

			// bitPosition is a running bit offset into one frame, advanced by SampleSize for each
			// sample of each channel in Chans order. A sample's first bit becomes byte and bit as
			// bitPosition / 8 and bitPosition % 8, and its last bit is computed the same way from
			// bitPosition - 1. For example, a 16-bit sample at offset 12 starts at byte 1 bit 4
			// and ends at offset 27, which is byte 3 bit 3.
			var bitPosition = 0;
			var startByte = 0;
			var startBit = 0;
			var endByte = 0;
			var endBit = 0;
			// accIndex, gyroIndex and ofIndex remember the Chans position of the first channel in
			// each group, with -1 meaning not yet seen. accCount and gyroCount count samples so
			// they can be spread over three axes.
			var accIndex = -1;
			var gyroIndex = -1;
			var accCount = 0;
			var gyroCount = 0;
			var ofIndex = -1;
			// chanIndex tracks the current channel's position in Chans and is the target most
			// ByteBoundary entries point to.
			var chanIndex = 0;

			foreach (var channel in Chans)
			{
				if (channel is channelTrignoEMG ||
					channel is ChannelTrignoLegacyAnalog)
				{
					for (var i = 0; i < channel.SamplesPerFrame; ++i)
					{
						//figure left
						startByte = bitPosition / 8;
						startBit = bitPosition % 8;
						//update by sample size
						bitPosition += channel.SampleSize;

						//figure right
						endByte = (bitPosition - 1) / 8;
						endBit = (bitPosition - 1) % 8;

						// Rectified EMG samples get QuadraticMean sizing, while plain samples get
						// the EMG native size and offset. Both point at the current channel.
						if (useRectification)
						{
							mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
								channel.SampleSize,
								NativeSize.QuadraticMean,
								NativeOffset.ArithmeticMean, chanIndex));
						}
						else
						{
							mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
								channel.SampleSize,
								NativeSize.EMG,
								NativeOffset.EMG, chanIndex));
						}
					}
				}
				if (channel is ChannelTrignoImAcc)
				{
					if (accIndex == -1)
					{
						accIndex = chanIndex;
					}
					for (var i = 0; i < channel.SamplesPerFrame; ++i)
					{
						//figure left
						startByte = bitPosition / 8;
						startBit = bitPosition % 8;
						//update by sample size
						bitPosition += channel.SampleSize;

						//figure right
						endByte = (bitPosition - 1) / 8;
						endBit = (bitPosition - 1) % 8;

						// Samples from all three ACC channels are assigned round-robin from the
						// first ACC channel using accCount % 3. With two samples per frame, the X
						// channel's slots go to X then Y, the Y channel's go to Z then X, and the
						// Z channel's go to Y then Z.
						mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
							channel.SampleSize,
							NativeSize.EMG,
							NativeOffset.ArithmeticMean, (accIndex + (accCount % 3))));
						++accCount;
					}
				}
				if (channel is ChannelTrignoLegacyAcc ||
					channel is ChannelTrignoLegacyAnalogFSR)
				{
					for (var i = 0; i < channel.SamplesPerFrame; ++i)
					{
						//figure left
						startByte = bitPosition / 8;
						startBit = bitPosition % 8;
						//update by sample size
						bitPosition += channel.SampleSize;

						//figure right
						endByte = (bitPosition - 1) / 8;
						endBit = (bitPosition - 1) % 8;

						mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
							channel.SampleSize,
							NativeSize.EMG,
							NativeOffset.ArithmeticMean, chanIndex));
					}
				}
				if (channel is ChannelTrignoImGyro ||
					channel is ChannelTrignoImGyroUnsigned)
				{
					if (gyroIndex == -1)
					{
						gyroIndex = chanIndex;
					}
					for (var i = 0; i < channel.SamplesPerFrame; ++i)
					{
						//figure left
						startByte = bitPosition / 8;
						startBit = bitPosition % 8;
						//update by sample size
						bitPosition += channel.SampleSize;

						//figure right
						endByte = (bitPosition - 1) / 8;
						endBit = (bitPosition - 1) % 8;

						// Gyroscope samples are spread over the three gyro channels in the same
						// round-robin way, starting at gyroIndex and using gyroCount % 3.
						mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
							channel.SampleSize,
							NativeSize.EMG,
							NativeOffset.ArithmeticMean, (gyroIndex + (gyroCount % 3))));
						++gyroCount;
					}
				}
				if (channel is ChannelTrignoImMagnetometer)
				{
					for (var i = 0; i < channel.SamplesPerFrame; ++i)
					{
						//figure left
						startByte = bitPosition / 8;
						startBit = bitPosition % 8;
						//update by sample size
						bitPosition += channel.SampleSize;

						//figure right
						endByte = (bitPosition - 1) / 8;
						endBit = (bitPosition - 1) % 8;

						mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
							channel.SampleSize,
							NativeSize.EMG,
							NativeOffset.ArithmeticMean, chanIndex));
					}
				}
				if ((channel is ChannelTrignoImOf) &&
					(ofIndex == -1))
				{
					// Only the first orientation channel drives this branch, and later
					// ChannelTrignoImOf channels fall through because ofIndex is no longer -1. For
					// each of its samples, the four components are laid out in turn and mapped to
					// ofIndex through ofIndex + 3.
					ofIndex = chanIndex;
					for (var i = 0; i < channel.SamplesPerFrame; ++i)
					{
						var frameIndex = 0;
						for (var j = 0; j < 4; ++j)
						{
							//figure left
							startByte = bitPosition / 8;
							startBit = bitPosition % 8;
							//update by sample size
							bitPosition += channel.SampleSize;

							//figure right
							endByte = (bitPosition - 1) / 8;
							endBit = (bitPosition - 1) % 8;

							mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
								channel.SampleSize,
								NativeSize.QuadraticMean,
								NativeOffset.ArithmeticMean, (frameIndex + ofIndex)));
							++frameIndex;
						}
						//figure left
						startByte = bitPosition / 8;
						startBit = bitPosition % 8;
						//update by header length
						bitPosition += 16;

						//figure right
						endByte = (bitPosition - 1) / 8;
						endBit = (bitPosition - 1) % 8;

						mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit,
							channel.SampleSize,
							NativeSize.EMG,
							NativeOffset.ArithmeticMean, (frameIndex + ofIndex)));
					}
				}
				// Incremented for every channel, matched or not, so it stays equal to the
				// channel's position in Chans.
				++chanIndex;
			}
			// The count includes inactive and hidden channels.
			return Chans.Count;
		}

		public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // Reconfigures only when the mode changes or on the first assignment, which is
                // tracked by Init. The base value must be stored before ConfigSensor runs, because
                // ConfigSensor loads myConfig from SensorSamplingMode.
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
            // Extends the base list with the name of every registered filter plug-in that requires
            // eTimeSeries data. The cast to DFFilterBase throws if a plug-in instance is of
            // another type.
            StringList availFilterList = base.GetMatchingFilterList();
            foreach (var snapInfo in PlugInManager.Get().SnapInFilterList)
            {
                DF.DFFilterBase filter = (DF.DFFilterBase)snapInfo.Instance;
                if (filter.ReqChannelType == EDFChannelDataType.eTimeSeries)
                {
                    availFilterList.Add(filter.Name);
                }
            }

            return availFilterList;
        }

		public override Color ColorForChannel(int chanIdx)
		{
			// The colour comes from the IMU palette of ColorFamily, chosen by channel index.
			return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
		}

        public override StringList GetMatchingSubsystemList()
        {
            // Adds every hardware subsystem whose ChannelType is eTimeSeries to the base list.
            StringList availSubsystemList = base.GetMatchingSubsystemList();
            foreach (var subsystemSnapInfo in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                InputSubsystemBase subsystem = (InputSubsystemBase)subsystemSnapInfo;
                if (subsystem.ChannelType == EDFChannelDataType.eTimeSeries)
                {
                    availSubsystemList.Add(subsystem.Name);
                }
            }

            return availSubsystemList;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
		{
			// The gain index is the channel's position in OwnedCDPDs. The GetGain override below
			// uses only that index.
			int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, chanIdx, dio_1, dio_2, dio_3);
		}

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // chanIdx counts active channels only, so hidden inactive ones, such as the
            // orientation accuracy channel, are skipped when mapping it onto Chans. An index
            // beyond the active count throws ArgumentOutOfRangeException.
            var activeChans = Chans.Where(x => x.Active).ToList();
            max = activeChans[chanIdx].MaxValue;
            min = activeChans[chanIdx].MinValue;
            return true;
        }

		public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
		{
			// Unlike GetDefaultYRange, the index here counts every channel in Chans, inactive ones
			// included.
			units = Chans[index].Unit;
            name = SensorTrignoUtilities.FormatStringForChannelName(Chans[index].Name, "", sensNum, false);
			return true;
		}

        public override string Units(ChannelBase chan)
        {
            // A null channel falls back to the first channel's unit. Otherwise the unit is found
            // by the channel's position in OwnedCDPDs.
            if (chan == null)
            {
                return Chans[0].Unit.ToString();
            }
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        public override string UnitsShort(ChannelBase chan)
        {
            string result = "";
            string temp = "";
            // Calls GetChannelNameByIndex with sensor number 0 and discards the name, returning
            // that index's Unit string.
            GetChannelNameByIndex(out temp, out result, OwnedCDPDs.FindIndexGivenChan(chan), 0);
            return result;
        }

		public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
		{
			// The mode and the three dio flags are ignored, so the result depends only on the
			// channel index passed to the one-argument GetGain.
			return GetGain(chan);
		}

		#endregion

	}
}

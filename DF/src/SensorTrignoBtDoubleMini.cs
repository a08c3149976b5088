using Base;
using System;
using System.Collections.Generic;
using System.Linq;
using DF.Trigno;
using Utilities;
using static DF.Trigno.AvantiConfig;
using System.Drawing;
using DF;

namespace DF
{
    /// <summary>
    /// Encapsulates the algorithm required to interpret the byte stream for a Trigno Duo sensor. The descriptors specifically note "Mini" but 
    /// they are either a Trigno Mini or a regular Trigno. Other sensors in the fictionally expanded Trigno family have been created to 
    /// functionally represent various sensor configurations that are selectable by the user. Those sensors are all closessly related to core Trigno class 
    /// which has a generic approach for abstraction under the hood. 
    /// 
    /// Supported sensor functionality includes active signals that are: EMG, IMU (acc, gyro, mag), and orientation (quaternion).
    /// </summary>
    [Serializable]
    [CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = @"www.Evrelix.com")]
    public class SensorTrignoBtDoubleMini : SensorTrigno, IEMGSnapIn
    {
        private SnapInDescription mDescription = new SnapInDescription("Duo Sensor", "Wireless Duo Sensor", 1);

        public SensorTrignoBtDoubleMini(int inMode)
            : base()
        {
            ConstructMe();
            // ConstructMe has already configured mode 0xCF, so this assignment rebuilds the
            // channels only when inMode differs.
            SensorSamplingMode = inMode;
        }

        public SensorTrignoBtDoubleMini()
            : base()
        {
            ConstructMe();
        }
        public void ConstructMe()
        {
            mDescription.Icon = global::DF.Properties.Resources.SensorType27;
            UserAssignedName = "Duo sensor 1";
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
            CalibrationRepDuration = 5; // default value for channel calibration rep duration to be changed by sensor-level
            IsBtGenSensor = true;
            // dio_2 must be set before SensorSamplingMode, because the setter runs ConfigSensor,
            // which passes dio_2 into each EMG channel.
            dio_2 = true;
            SensorSamplingMode = 0xCF;
            dio_2 = true;
        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                //This sensor has the dio_2 pin always high.
                if (value != base.SensorSamplingMode || (!Init))
                {
                    Init = true;
                    // Order matters: the base mode must be stored before SetConfig reads it, and
                    // SetConfig must load myConfig before ConfigSensor rebuilds Chans and the
                    // boundaries from it.
                    base.SensorSamplingMode = value;
                    SlotCount = SetConfig(SensorSamplingMode);
                    // The channel count is fixed by the mode, so the current and maximum counts
                    // are kept equal.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            // index counts only active channels, so hidden impedance, orientation and accuracy
            // channels are skipped. An index past the active count throws.
            List<Channel> activeChans = Chans.Where(x => x.Active).ToList();
            units = @"V";
            // Units are always reported as volts here, whatever the channel type.
            name = SensorTrignoUtilities.FormatStringForChannelName(activeChans[index].Name, "", sensNum, false);
            return true;
        }

        #region IEMGSnapIn Implementation
        SnapInDescription IEMGSnapIn.Description { get { return mDescription; } }

        #endregion IEMGSnapInImplementation

        #region public override StringList GetMatchingFilterList()
        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }
        #endregion

        #region public override StringList GetMatchingSubsystemList()
        public override StringList GetMatchingSubsystemList()
        {
           return SensorTrignoUtilities.GetMatchingSubsystemList();
        }
        #endregion

        #region public override string GetBareUnits(int chanIdx)
        public override string GetBareUnits(int chanIdx)
        {
            // This assumes a fixed layout of two EMG channels, then three acceleration channels,
            // then three rotation-rate channels. Any other index gives "??", and this layout does
            // not follow the mode-driven order of Chans.
            switch (chanIdx)
            {
                case 0:
                case 1:
                    return @"Volts";
                case 2:
                case 3:
                case 4:
                    return @"g";
                case 5:
                case 6:
                case 7:
                    return @"deg/sec";
            }
            return @"??";
        }
        #endregion

        #region public override string Units(ChannelBase chan)
        public override string Units(ChannelBase chan)
        {
            // A null channel falls back to the first channel's unit, so Chans must not be empty.
            if (chan == null) { return Chans[0].Unit.ToString(); }

            // The owned channel's index is used directly as a position in Chans.
            return Chans[this.OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }
        #endregion

        #region public override string UnitsShort(ChannelBase chan)
        public override string UnitsShort(ChannelBase chan)
        {
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }
        #endregion

        #region public override Color ColorForChannel(int chanIdx)
        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }
        #endregion

        #region public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int idx = OwnedCDPDs.FindIndexGivenChan(chan);
            // The gain depends only on the channel position; the mode and dio flags are passed
            // through but ignored by this sensor.
            chan.ExternalGain = GetGain(this.SensorSamplingMode, idx, dio_1, dio_2, dio_3);
        }
        #endregion

        #region public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // chanIdx indexes all of Chans, including hidden channels, not just the active ones.
            min = Chans[chanIdx].MinValue;
            max = Chans[chanIdx].MaxValue;
            return true;
        }
        #endregion

        #region public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }
        #endregion

        #region public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        /// <summary>
        /// Duo has only one setting
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="chan"></param>
        /// <param name="d0"></param>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
           return GetGain(chan);
        }
        #endregion
         
        #region public override int ConfigSensor()
        /// <summary>
        /// This function handles the channel setup of the object based on the current sensor operating mode in a straightforward abstractable way. The secret here is to use the magic values
        /// the API provides in the property list as sensor attributes that govern the channel processing. Upon doing so this algorithm generalizes easily to all sensors 
        /// which have an equally generalized parser. For example, sample rates of zero indicate the pipeline is NOT active potentially allowing a pipeline to be completely off. This also ties increasingly naturally
        /// to the hardware level of all these sensors as the SOC processes in a similar way. Another example is the concept of calibration which splits the lists in terms of channels
        /// In summary, this approach means that instead of specifying each sensor differently on a per case basis as I first did coding each hard-coded channel... I instead rely the property list as a data driven approach
        /// that abstracts away sensor configuration details making adding new sensors to the programs capability a very fast way to expand existing capabilities. For example, all sensors 
        /// in the family can use this method and the sensor will work fully. The end result is smaller, cleaner, less buggy code that is extensible to new variations with little effort.
        /// </summary>
        /// <returns></returns>
        public override int ConfigSensor()
        {
            // The channel and boundary lists are rebuilt from scratch on every mode change, so old
            // channel objects are never reused.
            Chans = new List<Channel>();
            mBoundary = new List<ByteBoundary>();
            bool quadMeanMode = false;
            string[] eNumerators = { "W", "X", "Y", "Z" };
            // RMS is detected only from the mode description text. The flag affects both the EMG
            // channel objects and how their boundaries decode.
            if (myConfig.modeDescription.Contains("RMS"))
            {
                quadMeanMode = true;
            }
            // The sensor type is passed into every EMG channel and must be set before any channel
            // is created.
            sensorType = (byte)SensorBase.GetTrignoSensorType(this);
            // channel index is used by all channels so it is define externally at the top of the method in the family
            int ChannelIndex = 0;
            // Active pipeline 1, basic Trigno EMG (ChannelIndex 0)
            if (myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
            {
                Channel ec = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate], 
                    myConfig.Attributes[RfDictionary.Sample_Size], 
                    myConfig.Attributes[RfDictionary.Op_Update_Rate],
                    channelTrignoEMG.OpType.None,
                    dio_2 ? 3 : 0,
                    sensorType,
                    quadMeanMode)
                {
                    Name = @"EMG.A",
                    Type = ChannelTypes.EMG,
                    Unit = "V",
                    MinValue = -0.0055,
                    MaxValue = 0.0055,
                    chanIndex = ChannelIndex++
                };
                Chans.Add(ec);
            }
            // Active pipeline 2, basic Trigno IMPEDANCE (ChannelIndex 1)
            if (myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
            {
                Channel ec = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate_1],
                    myConfig.Attributes[RfDictionary.Sample_Size_1],
                    myConfig.Attributes[RfDictionary.Op_Update_Rate_1],
                    channelTrignoEMG.OpType.None,
                    dio_2 ? 3 : 0,
                    sensorType,
                    quadMeanMode)
                {
                    Name = @"Impedence.A",
                    Type = ChannelTypes.SKINIMP,
                    Unit = "V",
                    MinValue = -0.0055,
                    MaxValue = 0.0055,
                    Active = false,
                    HideFromUser = true,
                    chanIndex = ChannelIndex++
                };
                Chans.Add(ec);
            }
            // Active pipeline 3, basic Enhanced Trigno EMG (ChannelIndex 2)
            if (myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
            {
                Channel ec = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate_2],
                    myConfig.Attributes[RfDictionary.Sample_Size_2],
                    myConfig.Attributes[RfDictionary.Op_Update_Rate_2],
                    channelTrignoEMG.OpType.None,
                    dio_2 ? 3 : 0,
                    sensorType,
                    quadMeanMode)
                {
                    Name = @"EMG.B",
                    Type = ChannelTypes.EMG,
                    MinValue = -0.0055,
                    MaxValue = 0.0055,
                    Unit = "V",
                    chanIndex = ChannelIndex++
                };
                Chans.Add(ec);
            }
            // Active pipeline 4, basic Enhanced Trigno IMPEDANCE (ChannelIndex 3)
            if (myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
            {
                Channel ec = new channelTrignoEMG(myConfig.Attributes[RfDictionary.Sample_Rate_3],
                    myConfig.Attributes[RfDictionary.Sample_Size_3],
                    myConfig.Attributes[RfDictionary.Op_Update_Rate_3],
                    channelTrignoEMG.OpType.None,
                    dio_2 ? 3 : 0,
                    sensorType,
                    quadMeanMode)
                {
                    Name = @"Impedence.B",
                    Type = ChannelTypes.SKINIMP,
                    MinValue = -0.0055,
                    MaxValue = 0.0055,
                    Unit = "V",
                    Active = false,
                    HideFromUser = true,
                    chanIndex = ChannelIndex++
                };
                Chans.Add(ec);
            }
            // Active pipeline 5, accelerometer pipeline that outptus 3 channels
            if (myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
            {
                // eNumerators[i + 1] skips "W", so the three axes are named X, Y and Z.
                for (int i = 0; i < 3; i++)
                {
                    Channel ec = new ChannelTrignoImAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4],
                    myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
                    myConfig.Attributes[RfDictionary.Range_4])
                    {
                        Name = @"ACC." + eNumerators[i + 1],
                        Type = ChannelTypes.ACC,
                        Unit = "g",
                        chanIndex = ChannelIndex++
                    };
                    // Plot limits are 1.5 times the configured range. For example, a range of 16 g
                    // gives -24 to 24.
                    int maxManualRange = myConfig.Attributes[RfDictionary.Range_4];
                    ec.MinValue = -1 * maxManualRange * 1.5;
                    ec.MaxValue = 1.5 * maxManualRange; // full scale YMax
                    Chans.Add(ec);
                }
            }
            // Active pipeline 6, gyroscope pipeline that outptus 3 channels
            if (myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    Channel ec = new ChannelTrignoImGyro(myConfig.Attributes[RfDictionary.Sample_Rate_5],
                    myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5],
                    myConfig.Attributes[RfDictionary.Range_5])
                    {
                        Name = @"GYRO." + eNumerators[i + 1],
                        Type = ChannelTypes.GYRO,
                        Unit = @"°/s",
                        chanIndex = ChannelIndex++
                    };
                    int maxManualRange = myConfig.Attributes[RfDictionary.Range_5];
                    ec.MinValue = -1 * maxManualRange * 1.5;
                    ec.MaxValue = 1.5 * maxManualRange; // full scale YMax
                    Chans.Add(ec);
                }
            }
            // Active pipeline 7, magnetometer pipeline that outptus 3 channels
            if (myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    Channel ec = new ChannelTrignoImMagnetometer(myConfig.Attributes[RfDictionary.Sample_Rate_6],
                    myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6])
                    {
                        Name = @"MAG." + eNumerators[i + 1],
                        Type = ChannelTypes.MAG,
                        Unit = "uT",
                        MinValue = -2000,
                        MaxValue = 2000,
                        chanIndex = ChannelIndex++
                    };
                    Chans.Add(ec);
                }
            }
            // Active pipeline 8, orientation pipeline that outptus 4 full channels and outputs 1 accuracy channel
            if (myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
            {
                // Four channels are created per orientation pipeline, one per quaternion element
                // W, X, Y, Z, whether or not Euler display is on.
                for (int i = 0; i < 4; i++) // 4 Channel Pipeline
                {
                    ChannelTrignoImOf ec = new ChannelTrignoImOf(myConfig.Attributes[RfDictionary.Sample_Rate_7],
                    myConfig.Attributes[RfDictionary.Element_Size_7],
                    "Q");
                    if (PryEnabled)
                    {
                        // visible euler
                        ec.MinValue = -180;
                        ec.MaxValue = 180;
                        ec.Type = ChannelTypes.ORIENTATION;
                        ec.Unit = @"°";
                        switch (i)
                        {
                            case 0:
                                ec.Name = @"Pitch";
                                break;
                            case 1:
                                ec.Name = @"Roll";
                                break;
                            case 2:
                                ec.Name = @"Yaw";
                                break;
                            case 3:
                                ec.Name = @"ORIENT." + eNumerators[i];
                                ec.Active = false;
                                ec.HideFromUser = true;
                                break;
                        }
                    }
                    else
                    {
                        // hidden quaternion
                        ec.MinValue = -2;
                        ec.MaxValue = 2;
                        ec.Name = @"ORIENT." + eNumerators[i];
                        ec.Type = ChannelTypes.ORIENTATION;
                        ec.Unit = "Q";
                    }
                     ec.chanIndex = ChannelIndex++;
                    Chans.Add(ec);
                }
                // The accuracy element is read at half the configured orientation element size.
                ChannelTrignoImOfAccuracy ot = new ChannelTrignoImOfAccuracy(myConfig.Attributes[RfDictionary.Sample_Rate_7],
                    myConfig.Attributes[RfDictionary.Element_Size_7]/2,
                    "Qa")
                {
                    Name = "ORIENTATION ACCURACY",
                    Type = ChannelTypes.ACCURACY,
                    Unit = @"Qa",
                    MinValue = -5,
                    MaxValue = 5,
                    Active = false,
                    HideFromUser = true,
                    chanIndex = ChannelIndex++
                };
                Chans.Add(ot);
            }
            // Now build the boundary list
            int offsetBits = 0;
            int chanIndex = 0;
            int accelIndex = 0;
            int gyroIndex = 0;
            int accIndex = -1;
            int gyrIndex = -1;
            int orientationChanCount = 0;
            int orientChan = -1;
            // chanIndex advances once per entry in Chans, including hidden and inactive channels,
            // so each boundary's target index matches the channel's position in Chans and its
            // chanIndex.
            foreach (Channel ch in Chans)
            {
                if (ch is channelTrignoEMG || ch is ChannelTrignoLegacyAnalog)  // Could be wireless or legacy EMG
                {
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        // Sample bit position. Example with 12-bit samples: the second sample
                        // starts at offsetBits 12, which is byte 1 bit 4, and ends at bit 23,
                        // which is byte 2 bit 7.
                        int startByte = offsetBits / 8;
                        int startBit = offsetBits % 8;
                        offsetBits += ch.SampleSize;
                        int endByte = (offsetBits - 1) / 8;
                        int endBit = (offsetBits - 1) % 8;
                        // In RMS modes, EMG samples are decoded as quadratic-mean values instead
                        // of raw EMG.
                        if (quadMeanMode)
                        {
                            mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, ch.SampleSize,
                                            NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, chanIndex));
                        }
                        else
                        {
                            mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, ch.SampleSize,
                            NativeSize.EMG, NativeOffset.EMG, chanIndex));
                        }
                    }
                }
                if (ch is ChannelTrignoImAcc || ch is ChannelTrignoLegacyAcc)
                {
                    // accIndex keeps the Chans position of the first accelerometer channel.
                    // accelIndex counts samples across all accelerometer channels, so successive
                    // samples go round-robin to first, first+1 and first+2 (X, Y, Z), whichever
                    // channel object is being walked.
                    accIndex = (accIndex == -1) ? chanIndex : accIndex;
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        int startByte = offsetBits / 8;
                        int startBit = offsetBits % 8;
                        offsetBits += ch.SampleSize;
                        int endByte = (offsetBits - 1) / 8;
                        int endBit = (offsetBits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, ch.SampleSize,
                            NativeSize.EMG, NativeOffset.ArithmeticMean, (accelIndex % 3) + accIndex));
                        accelIndex++;
                    }
                }
                if (ch is ChannelTrignoImGyro || ch is ChannelTrignoImGyroUnsigned)
                {
                    // Same round-robin as the accelerometer: gyroscope samples are spread over the
                    // three GYRO channels starting at the first one's Chans position.
                    gyrIndex = (gyrIndex == -1) ? chanIndex : gyrIndex;
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        int startByte = offsetBits / 8;
                        int startBit = offsetBits % 8;
                        offsetBits += ch.SampleSize;
                        int endByte = (offsetBits - 1) / 8;
                        int endBit = (offsetBits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, ch.SampleSize,
                            NativeSize.EMG, NativeOffset.ArithmeticMean, (gyroIndex % 3) + gyrIndex));
                        gyroIndex++;
                    }
                }
                if (ch is ChannelTrignoImMagnetometer)
                {
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        int startByte = offsetBits / 8;
                        int startBit = offsetBits % 8;
                        offsetBits += ch.SampleSize;
                        int endByte = (offsetBits - 1) / 8;
                        int endBit = (offsetBits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, ch.SampleSize,
                            NativeSize.EMG, NativeOffset.ArithmeticMean, chanIndex));
                    }
                }
                // Only the first orientation channel emits boundaries. Each of its samples carries
                // all four quaternion elements plus the accuracy field. The other three
                // orientation channels, and the accuracy channel, add nothing here but still
                // advance chanIndex.
                if (ch is ChannelTrignoImOf && orientChan == -1)
                {
                    // this is the first of the complex channels so remember where we are
                    orientChan = chanIndex;
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        // Reset per sample so the four elements always map to orientChan+0..3.
                        orientationChanCount = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            int startByte = offsetBits / 8;
                            int startBit = offsetBits % 8;
                            offsetBits += ch.SampleSize;
                            int endByte = (offsetBits - 1) / 8;
                            int endBit = (offsetBits - 1) % 8;
                            mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, ch.SampleSize,
                                    NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, orientationChanCount + orientChan));
                            orientationChanCount++;
                        }
                        // The accuracy field is a fixed 16 bits after the four elements. It is
                        // routed to orientChan+4, the accuracy channel appended right after the
                        // four orientation channels.
                        int startByteAcc = offsetBits / 8;
                        int startBitAcc = offsetBits % 8;
                        offsetBits += 16;
                        int endByteAcc = (offsetBits - 1) / 8;
                        int endBitAcc = (offsetBits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByteAcc, startBitAcc, endByteAcc, endBitAcc, ch.SampleSize,
                                NativeSize.EMG, NativeOffset.ArithmeticMean, orientationChanCount + orientChan));
                    }
                }
                chanIndex++;
            }
            // The returned count includes hidden and inactive channels, and the setter uses it for
            // both NumChannels and MaxNumChannels.
            return Chans.Count;
        }
        #endregion


    }
}

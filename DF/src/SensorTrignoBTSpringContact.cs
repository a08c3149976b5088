/*
 * Models a Trigno Bluetooth spring-contact sensor as an EMG snap-in that turns the current
 * sampling mode into a list of channels and a matching list of bit-level byte boundaries.
 * Assigning SensorSamplingMode runs SetConfig and then ConfigSensor. ConfigSensor loads the mode's
 * attributes from myConfig and adds EMG, impedance, extra EMG, accelerometer, gyroscope,
 * magnetometer and orientation channels for each subsystem whose sample rate is positive. It then
 * lays their samples end to end into mBoundary. Both constructors go through ConstructMe, which
 * sets names, units and flags and then assigns a default mode. The remaining overrides answer
 * per-channel questions such as names, units, ranges, gain and colour by indexing into Chans or by
 * delegating to SensorTrignoUtilities.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;
using System.Data;
using DF.Properties;
using System.Drawing;
using Base;
using Utilities;
using DF.Trigno;
using RfDictionary = DF.Trigno.AvantiConfig.RfDictionary;



namespace DF
{
    /// <summary>
    /// Marked Serializable, so instances can go through .NET serialization. It inherits the Trigno
    /// channel and config machinery from SensorTrigno and exposes its snap-in description through
    /// IEMGSnapIn.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    public class SensorTrignoBtSpringContact : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// Returned by the explicit IEMGSnapIn.Description property. ConstructMe sets its icon and
        /// copies its display name and long name into mName and Description, so this field must be
        /// initialised before ConstructMe runs.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Spring-Contact Sensor", "Spring-Contact Wireless Sensor",  1 );

        /// <summary>
        /// Builds the sensor with the default mode from ConstructMe and then switches to inMode. If
        /// inMode differs from that default, the setter rebuilds the channel list a second time.
        /// </summary>
        public SensorTrignoBtSpringContact(int inMode)
        {

            // Must run first, because it sets dio_2 and the other flags that the mode setter and
            // ConfigSensor read.
            ConstructMe();
            //this overrides the mode set in constructMe
            this.SensorSamplingMode = inMode;
        }

        /// <summary>
        /// Uses the default mode that ConstructMe assigns.
        /// </summary>
        public SensorTrignoBtSpringContact() : base()
        {
            this.ConstructMe();
        }

        /// <summary>
        /// Shared by both constructors. The NumChannels and MaxNumChannels values of 10 set here
        /// are only provisional, because the mode assignment at the end makes the setter replace
        /// both with the real channel count from ConfigSensor.
        /// </summary>
        public void ConstructMe()
        {
            mDescription.Icon = Resources.SensorType19;
            this.UserAssignedName = "Spring-Contact sensor 1";
            this.SensorDataType = SensorBase.ESensorDataType.EMG;
            // Goes through the explicit interface cast because IEMGSnapIn.Description is
            // implemented explicitly and is shadowed by the Description property assigned on the
            // next line.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            this.Description = ((IEMGSnapIn)this).Description.LongName;
            this.SensorChannelType = EDFChannelDataType.eTimeSeries;
            this.MaxNumChannels = 10;
            this.NumChannels = 10;
            VariableChannelCount = false;

            UserSetUnits = false;
            mUnits = "Volts";
            this.mUnitsShort = "V";
            IsAvanti = true;
            this.CalibrationRepDuration = 5;
            this.IsBtGenSensor = true;

            dio_2 = true; //assume trigno type has this enabled at least since 2019

            // Assigning the mode calls the overridden setter, which builds the channels and
            // boundaries for that mode.
            this.SensorSamplingMode = 65;
            this.dio_2 = true; //assume anything with BT is imu since 2019
        }

        /// <summary>
        /// Changing the mode is the only path in this class that rebuilds Chans and mBoundary, so
        /// channel indexes used elsewhere are valid only for the mode most recently set.
        /// </summary>
        public override int SensorSamplingMode
        {
            get { return base.SensorSamplingMode; }
            set
            {
                // Do not worry if unchanged. Unchanged means initialization.
                if (value != base.SensorSamplingMode || !Init)   // enforce setting at least once
                {
                    Init = true;
                    base.SensorSamplingMode = value;
                    // SetConfig runs before ConfigSensor. Its return value becomes SlotCount, and
                    // ConfigSensor then reads the mode attributes through myConfig.
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    // Both counts are set to Chans.Count, which includes hidden and inactive
                    // channels.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }

        // Set the source flags
        public override int ConfigSensor()
        {
            // Both lists are replaced rather than cleared, so any earlier reference to the old
            // lists keeps the previous mode's layout.
            Chans = new List<Channel>();
            mBoundary = new List<ByteBoundary>();
            bool RMSNativeInt16 = false;
            // Any mode whose description contains "RMS" sets this flag. The flag goes to every
            // EMG-style channel and switches their byte boundaries to QuadraticMean /
            // ArithmeticMean instead of the EMG native size and offset.
            if (myConfig.modeDescription.Contains("RMS")) {
                RMSNativeInt16 = true;
            }
            // The same byte value is passed to every EMG-style channel created below.
            sensorType = (byte)GetTrignoSensorType(this);

            // Index 0 ("W") is used only by the first orientation element. The three-axis
            // subsystems use axis[i + 1], which gives X, Y and Z.
            string[] axis = new string[] { "W", "X", "Y", "Z" };
            // Each channel receives the next value, so chanIndex always equals the channel's
            // position in Chans.
            int ChannelCounter = 0;
            myConfig.LoadSampleModeInfo(this.SensorSamplingMode);

            // Each subsystem block runs only when its sample rate attribute is positive, and adds
            // Num_Mux_Signals channels for that subsystem. A mode with every rate at zero leaves
            // Chans empty, and the method returns 0.
            if (myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals]; i++)
                {
                    Channel chan = new channelTrignoEMG(
                        myConfig.Attributes[RfDictionary.Sample_Rate],
                        myConfig.Attributes[RfDictionary.Sample_Size],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate],
                        channelTrignoEMG.OpType.None,
                        this.dio_2 ? 3 : 0, //used to be if imu is enabled to set it to 3, now assumes imu on
                        sensorType,
                        RMSNativeInt16
                    );
                    // All EMG-style channels share a fixed plot range of ±0.0055 V, independent of
                    // the mode.
                    chan.Name = "EMG";
                    chan.Type = ChannelTypes.EMG;
                    chan.Unit = "V";
                    chan.MinValue = -0.0055;
                    chan.MaxValue = 0.0055;
                    chan.chanIndex = ChannelCounter++;
                    Chans.Add(chan);
                }
            }

            // embedded impedance
            if (myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
            {
                // Impedance channels are created inactive and hidden. They still occupy Chans
                // positions and byte boundaries, but active-only lookups such as
                // GetChannelNameByIndex skip them.
                for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_1]; i++)
                {
                    channelTrignoEMG chan = new channelTrignoEMG(
                        myConfig.Attributes[RfDictionary.Sample_Rate_1],
                        myConfig.Attributes[RfDictionary.Sample_Size_1],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate_1],
                        channelTrignoEMG.OpType.None,
                        this.dio_2 ? 3 : 0, //used to be if imu is enabled to set it to 3, now assumes imu on
                        sensorType,
                        RMSNativeInt16
                    );
                    chan.Type = ChannelTypes.EMG;
                    chan.MinValue = -0.0055;
                    chan.MaxValue = 0.0055;
                    chan.Unit = "V";
                    chan.Active = false;
                    chan.HideFromUser = true;
                    chan.Name = "Impedence";
                    chan.chanIndex = ChannelCounter++;
                    Chans.Add(chan);
                }
            }

            // add basic subsytem info if the basic subsytem is active
            if (myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_2]; i++)
                {
                    Channel chan = new channelTrignoEMG(
                        myConfig.Attributes[RfDictionary.Sample_Rate_2],
                        myConfig.Attributes[RfDictionary.Sample_Size_2],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate_2],
                        channelTrignoEMG.OpType.None,
                        this.dio_2 ? 3 : 0, //used to be if imu is enabled to set it to 3, now assumes imu on
                        sensorType,
                        RMSNativeInt16
                    );
                    chan.Name = "EMG.C";
                    chan.Type = ChannelTypes.EMG;
                    chan.MinValue = -0.0055;
                    chan.MaxValue = 0.0055;
                    chan.Unit = "V";
                    chan.chanIndex = ChannelCounter++;
                    Chans.Add(chan);
                }
            }

            // add tertiary subsystem if the tertiary subsystem is active
            if (myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_3]; i++)
                {
                    Channel chan = new channelTrignoEMG(
                        myConfig.Attributes[RfDictionary.Sample_Rate_3],
                        myConfig.Attributes[RfDictionary.Sample_Size_3],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate_3],
                        channelTrignoEMG.OpType.None,
                        this.dio_2 ? 3 : 0, //used to be if imu is enabled to set it to 3, now assumes imu on
                        sensorType,
                        RMSNativeInt16
                    );
                    chan.Name = "EMG.D";
                    chan.Type = ChannelTypes.EMG;
                    chan.MinValue = -0.0055;
                    chan.MaxValue = 0.0055;
                    chan.Unit = "V";
                    chan.chanIndex = ChannelCounter++;
                    Chans.Add(chan);
                }
            }

            // Everything from Here forward is IM

            // add imu subsystems:
            if (myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
            {
                // Modes above 7 use ChannelTrignoImAcc, and modes 7 and below use
                // ChannelTrignoLegacyAcc. Both always add exactly three axes.
                if (SensorSamplingMode > 7)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoImAcc chan = new ChannelTrignoImAcc(
                            myConfig.Attributes[RfDictionary.Sample_Rate_4], 
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4], 
                            myConfig.Attributes[RfDictionary.Range_4]);
                        chan.Name = "ACC." + axis[i + 1];
                        chan.Type = ChannelTypes.ACC;
                        chan.Unit = "g";
                        int range = myConfig.Attributes[RfDictionary.Range_4];
                        // The plot range is 1.5 times the configured range on each side. For
                        // example, a Range_4 of 16 gives −24 to 24 g.
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChannelCounter++;
                        Chans.Add(chan);
                    }
                } else {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoLegacyAcc chan = new ChannelTrignoLegacyAcc(
                            myConfig.Attributes[RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[RfDictionary.Range_4]);
                        chan.Name = "ACC." + axis[i + 1];
                        chan.Type = ChannelTypes.ACC;
                        chan.Unit = "g";
                        int range = myConfig.Attributes[RfDictionary.Range_4];
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChannelCounter++;
                        Chans.Add(chan);
                    }
                }
            }

            if (myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
            {
                // The split matches the accelerometer's but is written the other way round: modes
                // 7 and below use ChannelTrignoImGyroUnsigned, and higher modes use
                // ChannelTrignoImGyro.
                if (SensorSamplingMode <= 7)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoImGyroUnsigned chan = new ChannelTrignoImGyroUnsigned(
                            myConfig.Attributes[RfDictionary.Sample_Rate_5], 
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5], 
                            myConfig.Attributes[RfDictionary.Range_5]);
                        chan.Name = "GYRO." + axis[i + 1];
                        chan.Type = ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        int range = myConfig.Attributes[RfDictionary.Range_5];
                        // Uses the same 1.5× rule as the accelerometer. A Range_5 of 2000 gives
                        // ±3000 °/s.
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChannelCounter++;
                        Chans.Add(chan);
                    }
                } else {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoImGyro chan = new ChannelTrignoImGyro(
                            myConfig.Attributes[RfDictionary.Sample_Rate_5], 
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5], 
                            myConfig.Attributes[RfDictionary.Range_5]);
                        chan.Name = "GYRO." + axis[i + 1];
                        chan.Type = ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        int range = myConfig.Attributes[RfDictionary.Range_5];
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChannelCounter++;
                        Chans.Add(chan);
                    }
                }
            }


            // mag subsystem
            if (myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
            {
                // Magnetometer channels get a fixed ±2000 uT range, because no range attribute is
                // read for this subsystem.
                for (int i = 0; i < 3; i++)
                {
                    ChannelTrignoImMagnetometer chan = new ChannelTrignoImMagnetometer(
                        myConfig.Attributes[RfDictionary.Sample_Rate_6], 
                        myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6]);
                    chan.Name = "MAG." + axis[i + 1];
                    chan.Type = ChannelTypes.MAG;
                    chan.Unit = "uT";
                    chan.MinValue = -2000;
                    chan.MaxValue = 2000;
                    chan.chanIndex = ChannelCounter++;
                    Chans.Add(chan);
                }
            }

            if (myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
            {
                // Adds four quaternion elements, W, X, Y and Z in order, followed by one accuracy
                // channel.
                for (int i = 0; i < 4; i++)
                {
                    ChannelTrignoImOf chan = new ChannelTrignoImOf(
                        myConfig.Attributes[RfDictionary.Sample_Rate_7], 
                        myConfig.Attributes[RfDictionary.Element_Size_7],
                        "Q");
                    // With PryEnabled, the first three elements are relabelled Pitch, Roll and Yaw
                    // in degrees. The fourth element is deactivated and hidden, so users see three
                    // angles. Without it, all four elements stay visible as unitless quaternion
                    // parts with a ±2 range.
                    if (PryEnabled)
                    {
                        chan.MinValue = -180;
                        chan.MaxValue = 180;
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
                                chan.Name = "ORIENT." + axis[i];
                                chan.Active = false;
                                chan.HideFromUser = true;
                                break;
                        }
                    } else
                    {
                        chan.MinValue = -2;
                        chan.MaxValue = 2;
                        chan.Name = "ORIENT." + axis[i];
                        chan.Type = ChannelTypes.ORIENTATION;
                        chan.Unit = "Q";
                    }
                    chan.chanIndex = ChannelCounter++;
                    Chans.Add(chan);
                }

                // Built with half the quaternion element size. It is inactive and hidden, so it
                // exists in Chans and shifts subChan but does not appear among the active
                // channels.
                ChannelTrignoImOfAccuracy chanAcc = new ChannelTrignoImOfAccuracy(
                        myConfig.Attributes[RfDictionary.Sample_Rate_7],
                        myConfig.Attributes[RfDictionary.Element_Size_7]/2,
                        "Qa");
                chanAcc.Name = "ORIENTATION ACCURACY";
                chanAcc.Type = ChannelTypes.ACCURACY;
                chanAcc.Unit = "Qa";
                chanAcc.MinValue = -5;
                chanAcc.MaxValue = 5;
                chanAcc.Active = false;
                chanAcc.HideFromUser = true;

                chanAcc.chanIndex = ChannelCounter++;
                Chans.Add(chanAcc);
            }

            // now calculate the byte boundaries
            int numBits = 0;
            // This is the channel's position in Chans. It is advanced after every channel,
            // including channels that add no boundaries.
            int subChan = 0;
            int accIndex = 0;
            // A value of −1 means no accelerometer channel has been seen yet. It is set once, to
            // the Chans position of the first accelerometer channel.
            int offsetAcc = -1;
            int gyroIndex = 0;
            int offsetGyro = -1;
            int ofIndex = 0;
            int offsetOF = -1;

            foreach (Channel chan in Chans)

            {
                // The subsystem checks are separate ifs, not else-ifs. A channel that matches none
                // of them adds no boundary but still consumes a subChan number.
                if (chan is channelTrignoEMG || chan is ChannelTrignoLegacyAnalog)
                {
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int fb = numBits / 8;
                        int sb = numBits % 8;
                        numBits += chan.SampleSize;

                        int fb2 = (numBits - 1) / 8;
                        int sb2 = (numBits - 1) % 8;
                        if (RMSNativeInt16)
                        {
                            mBoundary.Add(new ByteBoundary(fb, sb, fb2, sb2, chan.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, subChan));
                        } else
                        {//all other cases
                            mBoundary.Add(new ByteBoundary(fb, sb, fb2, sb2, chan.SampleSize, NativeSize.EMG, NativeOffset.EMG, subChan));
                        }
                    }
                }
                if (chan is ChannelTrignoImAcc|| chan is ChannelTrignoLegacyAcc)
                {
                    // Accelerometer boundaries are numbered from the first accelerometer channel's
                    // position, and accIndex % 3 cycles through the three axes. For example, with
                    // one sample per frame and accelerometer channels at positions 2, 3 and 4, the
                    // boundaries get 2, 3 and 4.
                    if (offsetAcc == -1)
                        offsetAcc = subChan; 
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int fb = numBits / 8;
                        int sb = numBits % 8;
                        numBits += chan.SampleSize;

                        int fb2 = (numBits - 1) / 8;
                        int sb2 = (numBits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(fb, sb, fb2, sb2, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, accIndex % 3 + offsetAcc));
                        accIndex++;
                    }
                }

                // IF gyro
                if (chan is ChannelTrignoImGyro || chan is ChannelTrignoImGyroUnsigned)
                {
                    // Uses the same scheme as the accelerometer, with its own counter and offset,
                    // so gyroscope numbering starts at the first gyroscope channel's position.
                    if (offsetGyro == -1)
                        offsetGyro = subChan;
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int fb = numBits / 8;
                        int sb = numBits % 8;
                        numBits += chan.SampleSize;

                        int fb2 = (numBits - 1) / 8;
                        int sb2 = (numBits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(fb, sb, fb2, sb2, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, gyroIndex % 3 + offsetGyro));

                        gyroIndex++;
                    }
                }

                // If Mag
                if (chan is ChannelTrignoImMagnetometer)
                {
                    // Each magnetometer boundary is tagged with its own channel's position and
                    // does not use an offset or a modulo.
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int fb = numBits / 8;
                        int sb = numBits % 8;
                        numBits += chan.SampleSize;

                        int fb2 = (numBits - 1) / 8;
                        int sb2 = (numBits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(fb, sb, fb2, sb2, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, subChan));
                    }
                }

                // The offsetOF guard means boundaries for the whole orientation group are written
                // only at the first channel that passes this check. Later orientation channels add
                // none of their own, but they still advance subChan.
                if (chan is ChannelTrignoImOf && offsetOF == -1)
                {
                    offsetOF = subChan;

                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // Reset for each sample, so every frame sample repeats the same numbering:
                        // offsetOF + 0 through offsetOF + 3 for the elements, and offsetOF + 4 for
                        // the gap boundary.
                        ofIndex = 0;
                        for (int j = 0; j < 4; j++)  //0, 1, 2, 3, where 3 is the accuracy (TrignoImOfAccuracy) treated as a normal orientation, ch3 then appended with 16 empty bits to skip the TrignoImOfAccuracy chan
                        {
                            int fb = numBits / 8;
                            int sb = numBits % 8;
                            numBits += chan.SampleSize;

                            int fb2 = (numBits - 1) / 8;
                            int sb2 = (numBits - 1) % 8;
                            mBoundary.Add(new ByteBoundary(
                                fb, 
                                sb, 
                                fb2, 
                                sb2, 
                                chan.SampleSize,
                                NativeSize.QuadraticMean,
                                NativeOffset.ArithmeticMean,
                                ofIndex + offsetOF));
                            ofIndex++;
                        }
                        int fb3 = numBits / 8;
                        int sb3 = numBits % 8;
                        numBits += 16; //skip an extra 16 bits since this is where we should insert the TrignoImOfAccuracy that isn't available

                        int fb4 = (numBits - 1) / 8;
                        int sb4 = (numBits - 1) % 8;
                        // This fifth boundary spans the 16 bits skipped above, but it is given
                        // chan.SampleSize and the EMG native size rather than the orientation
                        // element settings.
                        mBoundary.Add(new ByteBoundary(fb3, sb3, fb4, sb4, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, ofIndex + offsetOF));
                    }
                }
                subChan++;
            }
            // This count includes hidden and inactive channels, and the mode setter stores it in
            // both NumChannels and MaxNumChannels.
            return Chans.Count;
        }

        /// <summary>
        /// The index counts only active channels, so hidden inactive ones (impedance, the fourth
        /// orientation element under PryEnabled, and orientation accuracy) are skipped. An index
        /// past the active count throws from the List indexer. The units output is always "V",
        /// whatever the channel is.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {

            List<Channel> activeChans = Chans.Where(x => x.Active == true).ToList();
            units = "V";
            name = DF.SensorTrignoUtilities.FormatStringForChannelName(activeChans[index].Name, "", sensNum, false);
            return true;
        }

        /// <summary>
        /// Implemented explicitly, so callers reach this description only through an IEMGSnapIn
        /// reference. The public Description set in ConstructMe is a different member.
        /// </summary>
        SnapInDescription IEMGSnapIn.Description
        {
            get
            {
                return this.mDescription;
            }
        }

        /// <summary>
        /// Delegates to the filter list shared by the Trigno sensors in SensorTrignoUtilities.
        /// </summary>
        public override Utilities.StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        /// <summary>
        /// Delegates to the subsystem list shared by the Trigno sensors in SensorTrignoUtilities.
        /// </summary>
        public override Utilities.StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }


        /// <summary>
        /// Uses a fixed layout that ignores the current mode and Chans: index 0 is Volts, 1–3 are
        /// g, 4–6 are deg/sec, 7–9 are uT, and any other index returns "??".
        /// </summary>
        public override string GetBareUnits(int chanIdx)
        {
            switch (chanIdx)
            {
                case 0:
                    return "Volts";
                case 1:
                case 2:
                case 3:
                    return "g";
                case 4:
                case 5:
                case 6:
                    return "deg/sec";
                case 7:
                case 8:
                case 9:
                    return "uT";

                default:
                    return "??";
            }
        }

        /// <summary>
        /// A null channel returns the first channel's unit, which throws if Chans is empty.
        /// Otherwise the channel's position in OwnedCDPDs is used directly as an index into Chans.
        /// </summary>
        public override string Units(ChannelBase chan)
        {
            if (chan == null)
                return Chans[0].Unit.ToString();
            else
                return Chans[this.OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        /// <summary>
        /// Resolves the position the same way as Units, but has no null branch and returns the full
        /// unit string as stored on the channel.
        /// </summary>
        public override string UnitsShort(ChannelBase chan)
        {
            return Chans[this.OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        /// <summary>
        /// The colour depends only on ColorFamily and the index, not on the channel's type or mode.
        /// </summary>
        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The gain lookup below ends in the GetGain override at the bottom of this class. That
            // override uses only chIdx, so the mode and dio flags passed here have no effect.
            int chIdx = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, chIdx, dio_1, dio_2, dio_3);
        }

        /// <summary>
        /// Returns the range fixed in ConfigSensor for that Chans position, and ignores reset.
        /// Because chanIdx indexes all channels, hidden ones included, the layout may not match the
        /// active-only indexing used by GetChannelNameByIndex.
        /// </summary>
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            min = Chans[chanIdx].MinValue;
            max = Chans[chanIdx].MaxValue;

            return true;
        }

        /// <summary>
        /// Delegates the allocation check to the shared SensorTrignoUtilities logic.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        /// <summary>
        /// Discards mode and the three flags and forwards only the channel index to the
        /// single-argument GetGain.
        /// </summary>
        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            return GetGain(chan);
        }
    }
}

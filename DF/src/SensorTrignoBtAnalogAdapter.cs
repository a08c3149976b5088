/*
 * Sets up a wireless sensor that carries external analog inputs and, in some sampling modes,
 * accelerometer, gyroscope, magnetometer and orientation data. Assigning SensorSamplingMode drives
 * everything: the setter calls SetConfig, then ConfigSensor, which loads the mode's attribute
 * table into myConfig. ConfigSensor then rebuilds Chans, one entry per data channel, and
 * mBoundary, the bit ranges each sample takes in the frame buffer. Chans and mBoundary are
 * replaced on every reconfiguration, and the query overrides further down (names, units, ranges,
 * gains) all index into Chans. So a mode must have been assigned before any of them is called, and
 * ConstructMe does this itself by assigning mode 244 as its last step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using Base;
using Utilities;

using RfDictionary = DF.Trigno.AvantiConfig.RfDictionary;

namespace DF
{
    /// <summary>
    /// System IO adapter for the Trigno Bluetooth platform IM DE Sensor
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoBtAnalogAdapter : SensorTrigno, IEMGSnapIn
    {
        // subclass Sensor with these static informataion fields:
        SnapInDescription mDescription = new SnapInDescription(
                   "Analog Input Adapter", // full long name
                   "Wireless sensor for external analog inputs (+/- 5V)", 1);


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inMode">Desired acquisition mode</param>
        public SensorTrignoBtAnalogAdapter(Int32 inMode)
        {

            // ConstructMe already sets mode 244 through the overridden setter, which also sets
            // Init. The assignment below therefore rebuilds the channels again only when inMode
            // differs from 244.
            ConstructMe();

            SensorSamplingMode = inMode;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SensorTrignoBtAnalogAdapter()
        {
            ConstructMe();
        }

        /// <summary>
        /// Construct Me
        /// </summary>
        public void ConstructMe()
        {

            // Set Icon
            mDescription.Icon = DF.Properties.Resources.SensorType25;

            // Set base name
            UserAssignedName = "Analog Input adapter 1";

            SensorDataType = ESensorDataType.EMG;

            // Both strings are read from mDescription through the explicit interface property, so
            // they follow the SnapInDescription built in the field initializer above.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;

            //Fixed values owned by the DataSource, must be fixed in advance
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // These ten-channel values are provisional. The SensorSamplingMode assignment at the
            // end of ConstructMe overwrites both with the count ConfigSensor returns.
            MaxNumChannels = 10;
            NumChannels = 10; // this number may change, but we use to allocate scope
            VariableChannelCount = false; 

            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";

            //require alywas be 'true' at the end of the base class property
            IsAvanti = true;

            CalibrationRepDuration = 5;

            // Bluetooth gen sensor
            IsBtGenSensor = true;

            // Always default to CircuIT mode
            SensorSamplingMode = 244;

        }

        /// <summary>
        /// Set/get the sampling mode for this sensor
        /// </summary>
        [XmlAttribute ("SensorSamplingMode")]
        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            // The Init test forces a full rebuild on the first assignment even when the value
            // equals the stored base value, for example when the mode is read back from the XML
            // attribute. SetConfig must stay before ConfigSensor, because ConfigSensor reads
            // myConfig.modeDescription before its own LoadSampleModeInfo call.
            set
            {
                // what if user hits OK without explicitly changing sampling mode
                if (value != base.SensorSamplingMode || Init == false)
                {
                    // Just in case we get reloaded and SSM is the initial
                    Init = true;

                    // reassign sampling mode
                    base.SensorSamplingMode = value;

                    // Configure the member attributes of the sample mode
                    SlotCount = SetConfig(SensorSamplingMode);

                    // Configure the data subsystem channels
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }


        /// <summary>
        /// Based on the sample mode configuration, sets up the chans and boundaries
        /// </summary>
        /// <returns></returns>
        public override int ConfigSensor()
        {
            // Both lists are replaced rather than cleared, so anything still holding the previous
            // lists keeps the previous layout.
            Chans = new List<Trigno.Channel>();
            mBoundary = new List<Trigno.ByteBoundary>();

            Boolean _isRMS = false;
            // Index 0 ("W") is used only by the four orientation components. The three-axis
            // sensors index with i + 1 and get X, Y and Z.
            String[] axisLabels = { "W", "X", "Y", "Z" };

            // The RMS decision is made once from the mode's description text. It sets the last
            // argument of every analog channel and selects the QuadraticMean/ArithmeticMean
            // boundaries for analog samples below.
            if (myConfig.modeDescription.Contains("RMS"))
            {
                _isRMS = true;
            }

            // set boolean flags to select appropriate conversions
            sensorType = (byte) SensorBase.GetTrignoSensorType(this);  // circuit

            // One counter runs across all groups, so each channel's chanIndex equals its position
            // in Chans.
            Int32 chanIndex = 0; // used to set chanIndex for each channel

            // Each group below is added only when its Sample_Rate attribute for this mode is
            // positive. A mode with every rate at zero yields no channels, and the method returns
            // 0.
            myConfig.LoadSampleModeInfo(SensorSamplingMode);

            if (myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
            {
                // The first analog slot adds Num_Mux_Signals channels. The fifth constructor
                // argument adds 1 for dio_1 and 3 for dio_2, giving 0, 1, 3 or 4.
                for (Int32 i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals]; i++)
                {
                    Trigno.Channel emg = new Trigno.channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate], myConfig.Attributes[RfDictionary.Sample_Size], myConfig.Attributes[RfDictionary.Op_Update_Rate], Trigno.channelTrignoAnalog.OpType.None, (dio_1 ? 1 : 0) + (dio_2 ? 3 : 0) , sensorType, _isRMS);
                    emg.Name = "Analog";
                    emg.Type = Trigno.ChannelTypes.ANALOG;
                    emg.Unit = "V";
                    emg.MinValue = -5;
                    emg.MaxValue = 5; 
                    emg.chanIndex = chanIndex;
                    chanIndex++;
                    Chans.Add(emg);
                }
            }

            // The second slot uses the _1 attributes. On each of its iterations Chans[0] is
            // renamed, so once a second slot exists the first analog channel reads "Analog.A"
            // beside "Analog.B".
            if (myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
            {
                for (Int32 j = 0; j < myConfig.Attributes[RfDictionary.Num_Mux_Signals_1]; j++)
                {
                    Trigno.channelTrignoAnalog emg = new Trigno.channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate_1], myConfig.Attributes[RfDictionary.Sample_Size_1], myConfig.Attributes[RfDictionary.Op_Update_Rate_1], Trigno.channelTrignoAnalog.OpType.None, (dio_1 ? 1 : 0) + (dio_2 ? 3 : 0), sensorType, _isRMS);
                    emg.Name = "Analog.B";
                    emg.Type = Trigno.ChannelTypes.ANALOG;
                    emg.MinValue = -5;
                    emg.MaxValue = 5;
                    emg.Unit = "V";
                    emg.chanIndex = chanIndex;
                    chanIndex++;
                    Chans[0].Name = "Analog.A";
                    Chans.Add(emg);
                }
            }

            // The third analog slot uses the _2 attributes and names its channels "Analog.C".
            if (myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
            {
                for (Int32 k = 0; k < myConfig.Attributes[RfDictionary.Num_Mux_Signals_2]; k++)
                {
                    Trigno.channelTrignoAnalog emg = new Trigno.channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate_2], myConfig.Attributes[RfDictionary.Sample_Size_2], myConfig.Attributes[RfDictionary.Op_Update_Rate_2], Trigno.channelTrignoAnalog.OpType.None, (dio_1 ? 1 : 0) + (dio_2 ? 3 : 0), sensorType, _isRMS);
                    emg.Name = "Analog.C";
                    emg.Type = Trigno.ChannelTypes.ANALOG;
                    emg.MinValue = -5;
                    emg.MaxValue = 5;
                    emg.Unit = "V";
                    emg.chanIndex = chanIndex;
                    chanIndex++;
                    Chans.Add(emg);
                }
            }

            // The fourth analog slot uses the _3 attributes and names its channels "Analog.D"; the
            // channel count for this slot comes from Num_Mux_Signals_3.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
            {
                for (Int32 i = 0; i < myConfig.Attributes[RfDictionary.Num_Mux_Signals_3]; i++)
                {
                    Trigno.channelTrignoAnalog emg = new Trigno.channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate_3], myConfig.Attributes[RfDictionary.Sample_Size_3], myConfig.Attributes[RfDictionary.Op_Update_Rate_3], Trigno.channelTrignoAnalog.OpType.None, (dio_1 ? 1 : 0) + (dio_2 ? 3 : 0), sensorType, _isRMS);
                    emg.Name = "Analog.D";
                    emg.Type = Trigno.ChannelTypes.ANALOG;
                    emg.MinValue = -5;
                    emg.MaxValue = 5;
                    emg.Unit = "V";
                    emg.chanIndex = chanIndex;
                    chanIndex++;
                    Chans.Add(emg);
                }
            }

            // The accelerometer always contributes exactly three channels. The displayed range is
            // 1.5 times the configured range: a Range_4 of 16 gives -24 to 24 g.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
            {
                // Modes above 7 use the ChannelTrignoImAcc conversion, while modes 7 and below use
                // ChannelTrignoLegacyAcc; the names, units and ranges are the same.
                if (SensorSamplingMode > 7)
                {
                    for (Int32 i = 0; i < 3; ++i)
                    {
                        Trigno.ChannelTrignoImAcc imu =
                            new Trigno.ChannelTrignoImAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4], myConfig.Attributes[RfDictionary.Range_4]);
                        imu.Name = "ACC." + axisLabels[i + 1];
                        imu.Type = Trigno.ChannelTypes.ACC;
                        imu.Unit = "g";
                        Int32 range = myConfig.Attributes[RfDictionary.Range_4];
                        imu.MinValue = -1 * range * 1.5;
                        imu.MaxValue = (range * 1.5);
                        imu.chanIndex = chanIndex;
                        chanIndex++;
                        Chans.Add(imu);
                    }
                }
                else
                {
                    for (Int32 i = 0; i < 3; ++i)
                    {
                        Trigno.ChannelTrignoLegacyAcc imu =
                            new Trigno.ChannelTrignoLegacyAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4], myConfig.Attributes[RfDictionary.Range_4]);
                        imu.Name = "ACC." + axisLabels[i + 1];
                        imu.Type = Trigno.ChannelTypes.ACC;
                        imu.Unit = "g";
                        Int32 range = myConfig.Attributes[RfDictionary.Range_4];
                        imu.MinValue = -1 * range * 1.5;
                        imu.MaxValue = (range * 1.5);
                        imu.chanIndex = chanIndex;
                        chanIndex++;
                        Chans.Add(imu);
                    }
                }
            }

            // The gyroscope adds three channels with the same 1.5 times margin on Range_5: a range
            // of 2000 shows as -3000 to 3000 °/s.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
            {
                for (Int32 i = 0; i < 3; ++i)
                {
                    Trigno.ChannelTrignoImGyro imu = new Trigno.ChannelTrignoImGyro(myConfig.Attributes[RfDictionary.Sample_Rate_5], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5], myConfig.Attributes[RfDictionary.Range_5]);
                    imu.Name = "GYRO." + axisLabels[i+1];
                    imu.Type = Trigno.ChannelTypes.GYRO;
                    imu.Unit = "°/s";
                    Int32 range = myConfig.Attributes[RfDictionary.Range_5];
                    imu.MinValue = -1 * range * 1.5;
                    imu.MaxValue = (range * 1.5);
                    imu.chanIndex = chanIndex;
                    chanIndex++;
                    Chans.Add(imu);
                }

            }

            // The magnetometer's three channels have a fixed display range that does not depend on
            // any range attribute.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
            {
                for (Int32 i = 0; i < 3; ++i)
                {
                    Trigno.ChannelTrignoImMagnetometer imu = new Trigno.ChannelTrignoImMagnetometer(myConfig.Attributes[RfDictionary.Sample_Rate_6], myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6]);
                    imu.Name = "MAG." + axisLabels[i+1];
                    imu.Type = Trigno.ChannelTypes.MAG;
                    imu.Unit = "uT";
                    imu.MinValue = -2000; //units in +/-2000uT
                    imu.MaxValue = 2000;
                    imu.chanIndex = chanIndex;
                    chanIndex++;
                    Chans.Add(imu);
                }
            }

            //Orientation
            if (myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
            {
                // Four quaternion components are created, labelled W, X, Y and Z when
                // pitch/roll/yaw is off. When PryEnabled is set, components 0 to 2 are relabelled
                // Pitch, Roll and Yaw in degrees. Component 3 keeps the name ORIENT.Z and is made
                // inactive and hidden.
                const int numOrient = 4;
                for (Int32 i = 0; i < numOrient; ++i)
                {
                            Trigno.ChannelTrignoImOf imu =
                                new Trigno.ChannelTrignoImOf(myConfig.Attributes[RfDictionary.Sample_Rate_7], myConfig.Attributes[RfDictionary.Element_Size_7], "Q");
                            if (PryEnabled)
                            {
                                imu.MinValue = -180; //units in euler degrees
                                imu.MaxValue = (180);
                                imu.Type = Trigno.ChannelTypes.ORIENTATION;
                                imu.Unit = "°";
                                switch (i)
                                {
                                    case 0:
                                        imu.Name = "Pitch";
                                        break;
                                    case 1:
                                        imu.Name = "Roll";
                                        break;
                                    case 2:
                                        imu.Name = "Yaw";
                                        break;
                                    case numOrient - 1:
                                        imu.Name = "ORIENT." + axisLabels[i];
                                        imu.Active = false;
                                        imu.HideFromUser = true;
                                        break;
                                }
                            }
                            else
                            {
                                imu.MinValue = -2; //units in Q
                                imu.MaxValue = (2);
                                imu.Name = "ORIENT." + axisLabels[i];
                                imu.Type = Trigno.ChannelTypes.ORIENTATION;
                                imu.Unit = "Q";
                            }
                            imu.chanIndex = chanIndex;
                            chanIndex++;
                            Chans.Add(imu);
                }

                // The accuracy channel is appended right after the four orientation channels, with
                // half the orientation element size. It is inactive and hidden, so it holds a
                // position in Chans but is skipped by GetChannelNameByIndex.
                Trigno.ChannelTrignoImOfAccuracy imuA = new Trigno.ChannelTrignoImOfAccuracy(myConfig.Attributes[RfDictionary.Sample_Rate_7], myConfig.Attributes[RfDictionary.Element_Size_7]/2, "Qa");
                imuA.Name = "ORIENTATION ACCURACY";
                imuA.Type = Trigno.ChannelTypes.ACCURACY;
                imuA.Unit = "Qa";
                imuA.MinValue = -5; //units in Q
                imuA.MaxValue = (5);
                imuA.Active = false;
                imuA.HideFromUser = true;
                imuA.chanIndex = chanIndex;
                chanIndex++;
                Chans.Add(imuA);
            }

            // Configure the interpretation of the sample buffer.
            Int32 sampleBufferBit = 0; //tracks total bit size 
            // sameSampleGroup is incremented once per channel at the bottom of the loop, so for
            // most channels it equals the channel's position in Chans.
            Int32 sameSampleGroup = 0; // tracks same sample group
            Int32 sameSampleAccCount = 0; // counts accelerometer samples
            Int32 sameSampleGyroCount = 0; // counts gyroscope samples
            // These -1 sentinels record the group of the first accelerometer or gyroscope channel
            // met; the tags of later samples are offset from it.
            Int32 sameSampleAcc = -1; // first group of the accelerometer
            Int32 sameSampleGyro = -1; // first group of the gyroscope
            Int32 offsetIND = 0;
            Int32 sameSampleOF = -1; // tracks same sample orientation

            // Boundaries are laid out in Chans order, and each sample takes SampleSize bits right
            // after the previous one with no padding. A channel's position in the buffer therefore
            // depends on every channel before it. Example: a 16-bit sample at bit 0 gives
            // byteStart 0, sampleBit 0, byteEnd 1, bitEnd 7. A following 12-bit sample starts at
            // bit 16 and ends at bit 27, so it spans byte 2 bit 0 to byte 3 bit 3.
            foreach (Trigno.Channel t in Chans)
            {
                // Analog channels add one boundary per sample in the frame, all tagged with the
                // channel's own group.
                if (t is Trigno.channelTrignoEMG || t is Trigno.ChannelTrignoLegacyAnalog || t is Trigno.channelTrignoAnalog)
                {
                    for (int i = 0; i < t.SamplesPerFrame; i++)
                    {
                        Int32 byteStart = sampleBufferBit/8;
                        Int32 sampleBit = sampleBufferBit%8;

                        sampleBufferBit += t.SampleSize;
                        Int32 byteEnd = (sampleBufferBit - 1)/8;
                        Int32 bitEnd = (sampleBufferBit - 1)%8;

                        if (_isRMS)
                        {
                            mBoundary.Add(new Trigno.ByteBoundary(byteStart, sampleBit, byteEnd, bitEnd, t.SampleSize,
                                                      Trigno.NativeSize.QuadraticMean, Trigno.NativeOffset.ArithmeticMean,
                                                      sameSampleGroup));
                        }
                        else
                        {
                            mBoundary.Add(new Trigno.ByteBoundary(byteStart, sampleBit, byteEnd, bitEnd, t.SampleSize,
                                                           Trigno.NativeSize.EMG, Trigno.NativeOffset.EMG,
                                                           sameSampleGroup));
                        }
                    }
                }
                // Accelerometer tags cycle through three consecutive groups starting at the first
                // accelerometer channel's group, counting samples rather than channels. With one
                // sample per frame, X, Y and Z get their own positions. With two per frame, X's
                // samples are tagged first and first + 1, and Y's samples first + 2 and first.
                if (t is Trigno.ChannelTrignoImAcc || t is Trigno.ChannelTrignoLegacyAcc)
                {
                    if (sameSampleAcc == -1)
                    {
                        sameSampleAcc = sameSampleGroup;
                    }

                    for (int i = 0; i < t.SamplesPerFrame; i++)
                    {
                        Int32 byteStart = sampleBufferBit / 8;
                        Int32 sampleBit = sampleBufferBit % 8;

                        sampleBufferBit += t.SampleSize;
                        Int32 byteEnd = (sampleBufferBit - 1) / 8;
                        Int32 bitEnd = (sampleBufferBit - 1) % 8;


                        mBoundary.Add(new Trigno.ByteBoundary(byteStart, sampleBit, byteEnd, bitEnd, t.SampleSize,
                                                         Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean,
                                                         (sameSampleAccCount % 3) + sameSampleAcc));
                        sameSampleAccCount++;
                    }

                }

                // Gyroscope samples are tagged by the same three-way cycle, anchored at the first
                // gyroscope channel's group.
                if (t is Trigno.ChannelTrignoImGyro || t is Trigno.ChannelTrignoImGyroUnsigned)
                {
                    if (sameSampleGyro == -1)
                    {
                        sameSampleGyro = sameSampleGroup;
                    }

                    for (int i = 0; i < t.SamplesPerFrame; i++)
                    {
                        Int32 byteStart = sampleBufferBit / 8;
                        Int32 sampleBit = sampleBufferBit % 8;

                        sampleBufferBit += t.SampleSize;
                        Int32 byteEnd = (sampleBufferBit - 1) / 8;
                        Int32 bitEnd = (sampleBufferBit - 1) % 8;


                        mBoundary.Add(new Trigno.ByteBoundary(byteStart, sampleBit, byteEnd, bitEnd, t.SampleSize,
                                                         Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean,
                                                         (sameSampleGyroCount % 3) + sameSampleGyro));
                        sameSampleGyroCount++;
                    }
                }

                // Magnetometer samples are tagged with their channel's own group and use the same
                // bit packing as the analog samples.
                if (t is Trigno.ChannelTrignoImMagnetometer)
                {

                    for (int i = 0; i < t.SamplesPerFrame; i++)
                    {
                        Int32 byteStart = sampleBufferBit / 8;
                        Int32 sampleBit = sampleBufferBit % 8;

                        sampleBufferBit += t.SampleSize;
                        Int32 byteEnd = (sampleBufferBit - 1) / 8;
                        Int32 bitEnd = (sampleBufferBit - 1) % 8;

                        mBoundary.Add(new Trigno.ByteBoundary(byteStart, sampleBit, byteEnd, bitEnd, t.SampleSize,
                                                         Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean,
                                                         sameSampleGroup));
                    }

                }

                // Only the first orientation channel lays out boundaries, because sameSampleOF is
                // set on entry. For each frame sample it adds four components tagged sameSampleOF
                // + 0 to 3, then one more field. The other three orientation channels and the
                // accuracy channel add no bits but still advance the group counter.
                if (t is Trigno.ChannelTrignoImOf && sameSampleOF == -1)
                {
                    sameSampleOF = sameSampleGroup;
                    for (int i = 0; i < t.SamplesPerFrame; ++i)
                    {
                        offsetIND = 0;
                        Int32 byteStart, sampleBit, byteEnd, bitEnd;
                        for (int j = 0; j < 4; ++j)
                        {
                            byteStart = sampleBufferBit / 8;
                            sampleBit = sampleBufferBit % 8;

                            sampleBufferBit += t.SampleSize;
                            byteEnd = (sampleBufferBit - 1) / 8;
                            bitEnd = (sampleBufferBit - 1) % 8;

                            
                            mBoundary.Add(new Trigno.ByteBoundary(byteStart, sampleBit, byteEnd, bitEnd, t.SampleSize,
                                                     Trigno.NativeSize.QuadraticMean,
                                                     Trigno.NativeOffset.ArithmeticMean, offsetIND + sameSampleOF));
                            offsetIND++;
                        }
                        byteStart = sampleBufferBit / 8;
                        sampleBit = sampleBufferBit % 8;

                        // The trailing field always advances the buffer by 16 bits whatever
                        // t.SampleSize is. Its tag, sameSampleOF + 4, is the position of the
                        // accuracy channel that follows the four orientation channels.
                        sampleBufferBit += 16;
                        byteEnd = (sampleBufferBit - 1) / 8;
                        bitEnd = (sampleBufferBit - 1) % 8;

                        mBoundary.Add(new Trigno.ByteBoundary(byteStart, sampleBit, byteEnd, bitEnd, t.SampleSize,
                                                         Trigno.NativeSize.EMG,
                                                         Trigno.NativeOffset.ArithmeticMean, offsetIND + sameSampleOF));
                    }
                }
                sameSampleGroup++; // group ID increments regardless of type
            }
            // The count includes hidden and inactive channels. The setter stores it in both
            // NumChannels and MaxNumChannels.
            return Chans.Count;

        }

        /// <summary>
        /// Get the name, including any prefixed information, for a specific channel in name, and
        /// units in units.
        /// </summary>
        /// <returns></returns>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            // The index counts active channels only, so it can differ from the Chans position once
            // a hidden orientation or accuracy channel comes before it. Units are reported as "V"
            // for every channel type.
            List<Trigno.Channel> activeChans = Chans.Where(x => x.Active).ToList();

            units = "V";
            name = SensorTrignoUtilities.FormatStringForChannelName(activeChans[index].Name, "", sensNum, false);
            return true;
        }


        // all derived classes must expose supported static properties and methods
        #region .. Interface supports Shared (Static) methods ..

        Base.SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        /// <summary>
        /// Static/virtual must use "new" keyword to "overshadow"
        /// </summary>
        /// <returns></returns>
        public override StringList GetMatchingFilterList()
        {
            // Filter and subsystem matching are shared with the other sensors of this family
            // through SensorTrignoUtilities.
            return SensorTrignoUtilities.GetMatchingFilterList();
        }
        /// <summary>
        /// Static/virtual must use "new" keyword to "overshadow"
        /// </summary>
        /// <returns></returns>
        public override StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        /// <summary>
        /// remove this constaint by making this method virtualabstract
        /// </summary>
        /// <param name="chanIdx"></param>
        /// <returns></returns>
        public override string GetBareUnits(Int32 chanIdx)

        {
            // The mapping is fixed by index and does not read Chans. It matches a layout of one
            // analog channel followed by three accelerometer, three gyroscope and three
            // magnetometer channels; any other index returns "??".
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
        /// mVarabstract
        /// </summary>
        /// <param name="chan"></param>
        /// <returns></returns>
        public override String Units(ChannelBase chan)
        {
            // Case where it's null. Use the first index.
            if (chan == null)
            {
                // With no channel given, the unit of the first built channel is reported.
                return Chans[0].Unit.ToString();
            }
            // else look it up
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        /// <summary>
        /// mVarabstract
        /// </summary>
        /// <param name="chan"></param>
        /// <returns></returns>
        public override String UnitsShort(ChannelBase chan)
        {
            // This returns the same Unit string as Units, but has no null branch.
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        /// <summary>
        /// required, otherwise just gray
        /// </summary>
        /// <param name="chanIdx"></param>
        /// <returns></returns>
        public override Color ColorForChannel(Int32 chanIdx)
        {
            // if not matched, will return gray
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        /// <summary>
        /// Update the external gain for a channel of data
        /// </summary>
        /// <param name="chan"></param>
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The channel's position in the owned channel list is used as the index into the gain
            // lookup. The mode and DIO flags passed with it are ignored by the GetGain override
            // below.
            int idx = OwnedCDPDs.FindIndexGivenChan(chan);

            chan.ExternalGain = GetGain(SensorSamplingMode, idx, dio_1, dio_2, dio_3);
        }

        /// <summary>
        /// The limits are the display ranges assigned in ConfigSensor. chanIdx is a position in
        /// Chans, hidden channels included, and the reset flag has no effect.
        /// </summary>
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            min = Chans[chanIdx].MinValue;
            max = Chans[chanIdx].MaxValue;
            return true;
        }

        /// <summary>
        /// Determine whether a user can place a given channel into the data set
        /// </summary>
        /// <returns>True if a channel is already placed that conflicts; false if it is allowed through</returns>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Conflict checking is delegated to the shared Trigno utility, which returns true when
            // a conflicting channel is already placed.
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        /// <summary>
        /// The mode and the three flags are ignored, and only the channel index is passed to the
        /// single-argument overload.
        /// </summary>
        public override float GetGain(Int32 mode, Int32 chan, bool d0, bool d1, bool d2)
        {
            return GetGain(chan);
        }

        #endregion

    }
}

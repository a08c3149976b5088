/*
 * Models a two-lead snap-on wireless sensor as a list of channels, plus a map of where each
 * channel's samples sit in the bits of a received frame. Setting SensorSamplingMode drives the
 * work: it stores the mode, records the slot count from SetConfig, and calls ConfigSensor.
 * ConfigSensor creates a channel for each data block that the mode's configuration gives a nonzero
 * sample rate, then walks those channels in order to fill mBoundary. The remaining overrides all
 * read the resulting Chans list by position, so channel order here fixes the indices used for
 * units, ranges, gains and names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using System.Drawing;
using Utilities;
using DF.Trigno;
using System.Windows.Forms;
using ConfigLoader = DF.Trigno.AvantiConfig;

namespace DF
{
    //=========================================================================================
    [Serializable()]
    //Here's the class definition for the source device (sensor).
    //Any object of this class will be used to represent a sensor such as a EvrelixBt.
    //This means that everything that's in SENSOR and SENSOR_DELSYSBT is definable by this class.
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoBtDoubleSnap : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// Explicitly returned through IEMGSnapIn.Description; ConstructMe copies its display and
        /// long names into the sensor's name fields.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Avanti Sensor", "Avanti Wireless Sensor", 1);

        //=====================================================================================
        public SensorTrignoBtDoubleSnap(int inMode)
        {
            // ConstructMe has already applied the default mode, so this second assignment
            // reconfigures only when inMode differs from that default.
            ConstructMe();
            SensorSamplingMode = inMode;
        }

        public SensorTrignoBtDoubleSnap()
        {
            ConstructMe();
        }

        /// <summary>
        /// Shared by both constructors; fixed properties are set first, because the
        /// SensorSamplingMode assignment near the end immediately builds channels from them.
        /// </summary>
        public void ConstructMe()
        {
            mDescription.Icon = DF.Properties.Resources.SensorTypeO;

            UserAssignedName = "Dual Snap-Lead sensor 1";
            SensorDataType = SensorBase.ESensorDataType.EMG;
            // The cast is needed because Description is implemented explicitly on the interface,
            // so it is not reachable through the class alone.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;

            // constructor for sensor (formerly sensor.init)
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // max number of channels on collection of devices (adjust per device)
            MaxNumChannels = 10;
            NumChannels = 10;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";
            IsAvanti = true;
            CalibrationRepDuration = 5;  // Five second repetitions are good for calibration -- see CST 177
            IsBtGenSensor = true;
            // dio_2 must already be true here, because the next assignment runs ConfigSensor,
            // which passes a dio_2-dependent argument into each EMG channel.
            dio_2 = true;

            SensorSamplingMode = 188;   // 20220428 - default to the A,B, ACCGYROON and Quat
            dio_2 = true;   // default to no dither on.   -- kind of silly, but this is before sensor assignment, so...

        }
        //================================================================================================

        public override int SensorSamplingMode
        {
            get { return base.SensorSamplingMode; }

            //called when sensor settings are configured before connection
            set
            {
                // The !Init test forces a full configuration on the first assignment, even when
                // the value matches what the base already holds; later assignments of an unchanged
                // mode do nothing.
                if ((value != base.SensorSamplingMode) || !Init)
                {
                    Init = true; // This is typically called when the sensor is configured, but this is also called whenever the sensor is constructed.
                    // The base value is stored before configuring, because ConfigSensor reads
                    // SensorSamplingMode through the getter to load the mode's sample information.
                    base.SensorSamplingMode = value;  // Update filter list appropriately
                    SlotCount = SetConfig(base.SensorSamplingMode);  // set # of packets.
                    // ConfigSensor returns the number of channels it built, hidden ones included,
                    // and both counts take that value.
                    NumChannels = MaxNumChannels = ConfigSensor();  // Configure the sensor / initialize the Chans()
                }

            }
        }

        //--------------------------------------------------------------------------------------------
        public override int ConfigSensor()
        {

            // Both lists are rebuilt from scratch, so any mode change discards all earlier
            // channels and boundaries.
            Chans = new List<Channel>();
            mBoundary = new List<ByteBoundary>();
            // Set when the mode description contains "RMS"; this switches the EMG channels and
            // their boundaries to RMS-style native size and offset handling.
            bool dorms = false;

            // Axis labels: orientation indexes 0–3 (W..Z), while the accelerometer, gyro and
            // magnetometer use 1–3 (X..Z).
            string[] loc = { "W", "X", "Y", "Z" };

            if (myConfig.modeDescription.Contains("RMS"))
            {
                dorms = true;
            }

            sensorType = (byte)SensorBase.GetTrignoSensorType((SensorBase)this);
            // The counter grows for every channel added, hidden ones too, so each chanIndex equals
            // that channel's position in Chans.
            int chanIndex = 0;  // an incrementor that assigns a "chanIndex" to a channel, so later we
                                // can look up channel names by chanIndex & sensNum.

            myConfig.LoadSampleModeInfo(SensorSamplingMode);

            // Each block is built only when its sample-rate attribute is above zero; an absent
            // block shifts the positions of every channel after it.
            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate] > 0)
            {
                Channel EMG_A = new channelTrignoEMG(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Size],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Op_Update_Rate], channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, dorms);
                EMG_A.Name = "EMG.A";
                EMG_A.Type = ChannelTypes.EMG;
                EMG_A.Unit = "V";

                // The fixed EMG display range is ±5.5 mV.
                EMG_A.MinValue = -5.5E-3;
                EMG_A.MaxValue = 5.5E-3;

                EMG_A.chanIndex = chanIndex++;

                Chans.Add(EMG_A);
            }

            /// In the snap sensor, if the sensor is configured for emg + impedance, and one of the 
            /// emg sensors is un-snapped, you get one of the sample size settings for emg forced to 16.
            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_1] > 0)
            {
                // The impedance block uses the same EMG channel class, so the boundary walk below
                // reserves bits for it as for EMG.
                Channel Imp_A = new channelTrignoEMG(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_1],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Size_1],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Op_Update_Rate_1], channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, dorms);
                Imp_A.Name = "Impedence.A";
                Imp_A.Type = ChannelTypes.SKINIMP;
                Imp_A.Unit = "V";

                Imp_A.MinValue = -5.5E-3;
                Imp_A.MaxValue = 5.5E-3;

                // The impedance channels stay in Chans and the frame layout but are inactive and
                // hidden, so lookups over active channels skip them.
                Imp_A.Active = false;
                Imp_A.HideFromUser = true;

                Imp_A.chanIndex = chanIndex++;

                Chans.Add(Imp_A);
            }

            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_2] > 0)
            {
                channelTrignoEMG EMG_B = new channelTrignoEMG(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_2],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Size_2],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Op_Update_Rate_2], channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, dorms);
                EMG_B.Name = "EMG.B";
                EMG_B.Type = ChannelTypes.EMG;
                EMG_B.MinValue = -5.5E-3;
                EMG_B.MaxValue = 5.5E-3;
                EMG_B.Unit = "V";
                EMG_B.chanIndex = chanIndex++;
                Chans.Add(EMG_B);
            }

            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_3] > 0)
            {
                Channel Imp_B = new channelTrignoEMG(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_3],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Size_3],
                                    myConfig.Attributes[ConfigLoader.RfDictionary.Op_Update_Rate_3], channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, dorms);
                Imp_B.Name = "Impedence.B";
                Imp_B.Type = ChannelTypes.SKINIMP;
                Imp_B.MinValue = -5.5E-3;
                Imp_B.MaxValue = 5.5E-3;
                Imp_B.Unit = "V";

                Imp_B.Active = false;
                Imp_B.HideFromUser = true;


                Imp_B.chanIndex = chanIndex++;
                Chans.Add(Imp_B);

            }

            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_4] > 0)
            {
                // One channel per axis, all sharing the block's rate, per-axis sample size and
                // range.
                for (int i = 0; i < 3; ++i)
                {
                    ChannelTrignoImAcc Acc = new ChannelTrignoImAcc(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_4],
                        myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Size_Per_Axis_4], myConfig.Attributes[ConfigLoader.RfDictionary.Range_4]);
                    Acc.Name = "ACC." + loc[i + 1];
                    Acc.Type = ChannelTypes.ACC;
                    Acc.Unit = "g";

                    int range = myConfig.Attributes[ConfigLoader.RfDictionary.Range_4];

                    // Display limits are 1.5 times the configured range; for example, a range of
                    // 16 gives −24 to 24 g.
                    Acc.MinValue = (-1 * range * 1.5);
                    Acc.MaxValue = range * 1.5;

                    Acc.chanIndex = chanIndex++;

                    Chans.Add(Acc);
                }
            }
            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_5] > 0)
            {
                for (int i = 0; i < 3; ++i)
                {
                    // Same per-axis pattern as the accelerometer, with its display range again 1.5
                    // times the configured range.
                    ChannelTrignoImGyro Gyro = new ChannelTrignoImGyro(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_5],
                        myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Size_Per_Axis_5], myConfig.Attributes[ConfigLoader.RfDictionary.Range_5]);
                    Gyro.Name = "GYRO." + loc[i + 1];
                    Gyro.Type = ChannelTypes.GYRO;
                    Gyro.Unit = "°/s";

                    int range = myConfig.Attributes[ConfigLoader.RfDictionary.Range_5];

                    Gyro.MinValue = (-1 * range * 1.5);
                    Gyro.MaxValue = range * 1.5;

                    Gyro.chanIndex = chanIndex++;

                    Chans.Add(Gyro);
                }

            }
            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_6] > 0)
            {
                for (int i = 0; i < 3; ++i)
                {
                    // Magnetometer axes take no range argument and use a fixed ±2000 µT display
                    // range.
                    ChannelTrignoImMagnetometer Mag = new ChannelTrignoImMagnetometer(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_6],
                        myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Size_Per_Axis_6]);
                    Mag.Name = "MAG." + loc[i + 1];
                    Mag.Type = ChannelTypes.MAG;

                    Mag.Unit = "uT";

                    Mag.MinValue = -2000.0;
                    Mag.MaxValue = 2000.0;

                    Mag.chanIndex = chanIndex++;

                    Chans.Add(Mag);

                }
            }
            if (myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_7] > 0)
            {
                // Four orientation elements are created; their meaning depends on PryEnabled.
                for (int i = 0; i < 4; i++)
                {
                    ChannelTrignoImOf Of;
                    Of = new ChannelTrignoImOf(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_7],
                        myConfig.Attributes[ConfigLoader.RfDictionary.Element_Size_7], "Q");
                    // With PryEnabled, the first three elements become pitch, roll and yaw in
                    // degrees within ±180, and the fourth is kept but inactive and hidden.
                    if (PryEnabled)
                    {
                        //################################################################
                        // New custom pitch, roll yaw channels
                        Of.MinValue = -180.0;
                        Of.MaxValue = 180.0;
                        Of.Type = ChannelTypes.ORIENTATION;
                        Of.Unit = "°";
                        switch (i)
                        {
                            case 0:
                                Of.Name = "Pitch";
                                break;
                            case 1:
                                Of.Name = "Roll";
                                break;
                            case 2:
                                Of.Name = "Yaw";
                                break;
                            case 3:
                                Of.Name = "ORIENT." + loc[i];
                                Of.Active = false;
                                Of.HideFromUser = true;
                                break;
                            default:
                                break;
                        }
                        //################################################################
                    }
                    else
                    {
                        // old Quaternion channels
                        Of.MinValue = -2.0;
                        // Without PryEnabled, all four elements are shown as quaternion components
                        // W, X, Y, Z in the range ±2.
                        Of.MaxValue = 2.0;
                        Of.Name = "ORIENT." + loc[i];
                        Of.Type = ChannelTypes.ORIENTATION;
                        Of.Unit = "Q";
                    }
                    Of.chanIndex = chanIndex++;
                    Chans.Add(Of);
                }
                //Here we make the orientation accuracy channel.
                ChannelTrignoImOfAccuracy OfAccuracy;
                // The accuracy channel is built with half the orientation element size, and it
                // lands at the position directly after the four orientation channels.
                OfAccuracy = new ChannelTrignoImOfAccuracy(myConfig.Attributes[ConfigLoader.RfDictionary.Sample_Rate_7],
                    myConfig.Attributes[ConfigLoader.RfDictionary.Element_Size_7] / 2, "Qa");
                OfAccuracy.Name = "ORIENTATION ACCURACY";
                OfAccuracy.Type = ChannelTypes.ACCURACY;
                OfAccuracy.Unit = "Qa";
                OfAccuracy.MinValue = -5.0;
                OfAccuracy.MaxValue = 5.0;
                OfAccuracy.Active = false;
                OfAccuracy.HideFromUser = true;
                OfAccuracy.chanIndex = chanIndex++;
                Chans.Add(OfAccuracy);
            }

            // bits is a running bit offset into one frame; each boundary records its start
            // byte/bit, its end byte/bit and the channel position it feeds.
            int bits = 0;
            int iterator = 0;
            int start = -1;  // accelerometer start bit
            int startGyro = -1; // gyro start bit
            int accCount = 0, gyroCount = 0; // counts of sublists of boundaries.
            int startOf = -1;  // orientation start bit
            int ofCount = 0; // counts of sublists of boundaries.

            // Boundaries are appended in Chans order, so the frame is read as the channels' blocks
            // packed back to back without padding.
            foreach (Channel chan in Chans)
            {
                if (chan is channelTrignoEMG || chan is ChannelTrignoLegacyAnalog)
                {

                    // Example: starting at bit 0 with 24-bit samples gives start byte 0 bit 0, end
                    // byte 2 bit 7; a following 12-bit sample runs from byte 3 bit 0 to byte 4 bit
                    // 3.
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int oldCurrentByte = bits / 8;
                        int oldCurrentBit = bits % 8;
                        bits += chan.SampleSize;
                        int endByte = (bits - 1) / 8;
                        int endBit = (bits - 1) % 8;
                        // The RMS choice applies to each sample of this channel, impedance
                        // channels included.
                        if (dorms)
                        {
                            mBoundary.Add(new ByteBoundary(oldCurrentByte, oldCurrentBit, endByte, endBit, chan.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, iterator));
                        }
                        else
                        {
                            mBoundary.Add(new ByteBoundary(oldCurrentByte, oldCurrentBit, endByte, endBit, chan.SampleSize, NativeSize.EMG, NativeOffset.EMG, iterator));

                        }

                    }
                }
                if (chan is ChannelTrignoImAcc || chan is ChannelTrignoLegacyAcc)
                {
                    // start holds the Chans position of the first accelerometer channel, and it
                    // anchors the 0..2 axis offsets below.
                    if (start == -1) start = iterator;

                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int oldCurrentByte = bits / 8;
                        int oldCurrentBit = bits % 8;
                        bits += chan.SampleSize;
                        int endByte = (bits - 1) / 8;
                        int endBit = (bits - 1) % 8;
                        // The axis tag cycles with accCount across all accelerometer samples, so
                        // successive samples are tagged start, start+1, start+2, start, …
                        // whichever accelerometer channel is being walked.
                        mBoundary.Add(new ByteBoundary(oldCurrentByte, oldCurrentBit, endByte, endBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean,
                           accCount % 3 + start)); ;
                        ++accCount;
                    }

                }
                if (chan is ChannelTrignoImGyro || chan is ChannelTrignoImGyroUnsigned)
                {
                    // Gyro boundaries follow the same cycling scheme as the accelerometer,
                    // anchored at the first gyro channel's position.
                    if (startGyro == -1) startGyro = iterator;

                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int oldCurrentByte = bits / 8;
                        int oldCurrentBit = bits % 8;
                        bits += chan.SampleSize;
                        int endByte = (bits - 1) / 8;
                        int endBit = (bits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(oldCurrentByte, oldCurrentBit, endByte, endBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean,
                                gyroCount % 3 + startGyro)); ;

                        ++gyroCount;
                    }

                }
                if (chan is ChannelTrignoImMagnetometer)
                {
                    // Magnetometer samples are tagged with the channel's own position and do not
                    // cycle.
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int oldCurrentByte = bits / 8;
                        int oldCurrentBit = bits % 8;
                        bits += chan.SampleSize;
                        int endByte = (bits - 1) / 8;
                        int endBit = (bits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(oldCurrentByte, oldCurrentBit, endByte, endBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean,
                            iterator));
                    }

                }
                // Only the first orientation channel triggers this branch; it lays out all four
                // elements per frame sample, so the other three orientation channels add no
                // boundaries.
                if (chan is ChannelTrignoImOf && startOf == -1)
                {
                    startOf = iterator;

                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // ofCount restarts at zero for each frame sample, so the four elements get
                        // tags startOf through startOf+3.
                        ofCount = 0;  // start squence for a frame
                        int oldCurrentByte, oldCurrentBit, endByte, endBit;
                        for (int j = 0; j < 4; j++)
                        {

                            oldCurrentByte = bits / 8;
                            oldCurrentBit = bits % 8;
                            bits += chan.SampleSize;
                            endByte = (bits - 1) / 8;
                            endBit = (bits - 1) % 8;
                            mBoundary.Add(new ByteBoundary(oldCurrentByte, oldCurrentBit, endByte, endBit, chan.SampleSize, NativeSize.QuadraticMean,
                                NativeOffset.ArithmeticMean, ofCount + startOf)); ;
                            ofCount++;
                        }
                        // The extra 16-bit field is tagged startOf+4, which is the position of the
                        // accuracy channel added right after the four orientation channels.
                        oldCurrentByte = bits / 8;
                        oldCurrentBit = bits % 8;
                        bits += 16;  // Adding 16 skips the rounding error byte
                        endByte = (bits - 1) / 8;
                        endBit = (bits - 1) % 8;
                        mBoundary.Add(new ByteBoundary(oldCurrentByte, oldCurrentBit, endByte, endBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean,
                                ofCount + startOf)); ;

                    }

                }
                // iterator advances once per channel, matching each channel's position in Chans
                // for the tags above.
                iterator++;


            }

            // The count includes inactive, hidden channels.
            return Chans.Count;

        }


        //----------------------------------------------------------------
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            // index counts only active channels, so the hidden impedance, orientation and accuracy
            // channels are not counted; units is always reported as "V".
            List<Channel> newLists = Chans.Where(x => x.Active == true).ToList();
            units = "V";
            name = SensorTrignoUtilities.FormatStringForChannelName(newLists[index].Name, "", sensNum, false);
            return true;
        }

        //-----------------------------------------------------------------
        SnapInDescription IEMGSnapIn.Description { get { return mDescription; } }

        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }


        //----------------------------------------------------------------------------
        public override string GetBareUnits(int chanIdx)
        {
            // A fixed table by channel position: 0 is volts, 1–3 g, 4–6 deg/sec, 7–9 µT, and any
            // other index gives "??".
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


        //-----------------------------------------------------------------------------
        public override string Units(ChannelBase chan)
        {
            // A null channel falls back to the unit of the first channel built.
            if (chan == null) return Chans[0].Unit.ToString();
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();

        }

        public override string UnitsShort(ChannelBase chan)
        {
            // The position returned by FindIndexGivenChan is used directly as an index into Chans.
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);

        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The position is passed to the five-argument GetGain, which ignores the mode and dio
            // flags and uses the position alone.
            int chanIndex = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, chanIndex, dio_1, dio_2, dio_3);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {

            // These are the display limits set per channel type in ConfigSensor; the reset flag
            // does not change the result.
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
            // Mode and the three flags are not used; the gain depends only on the channel
            // position.
            return GetGain(chan);
        }


    }
}

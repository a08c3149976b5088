/*
 * Models a wireless goniometer adapter as a snap-in sensor with mode-dependent channels. Both
 * constructors call ConstructMe, which sets a fixed identity, units and digital-input flags, then
 * assigns SensorSamplingMode; that setter calls SetConfig and ConfigSensor. ConfigSensor reads the
 * attributes loaded into myConfig for the mode and makes channels for each signal group with a
 * positive sample rate: analog goniometer inputs, accelerometer, gyroscope, magnetometer and
 * orientation. It then walks Chans to compute a ByteBoundary for every sample's bit position in
 * the packed frame. The remaining overrides answer per-channel queries from Chans, or from
 * positions found through OwnedCDPDs.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using Base;
using Utilities;
using DF.Trigno;
using static DF.Trigno.AvantiConfig;

namespace DF
{
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoBtGoniometerAdapter : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// Snap-in identity returned by the explicit IEMGSnapIn.Description. ConstructMe sets its
        /// icon and copies its display and long names into mName and Description.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Goniometer Adapter", "Wireless Goniometer Adapter", 1);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inMode">The current sampling mode</param>
        public SensorTrignoBtGoniometerAdapter(int inMode)
        {
            // ConstructMe already assigns mode 377, so this second assignment rebuilds the
            // channels only when inMode differs. Init is already true by then, so passing 377
            // changes nothing.
            ConstructMe();
            SensorSamplingMode = inMode;
        }

        /// <summary>
        /// The default constructor
        /// </summary>
        public SensorTrignoBtGoniometerAdapter()
        {                      
            // The sensor stays in the mode ConstructMe assigns, 377.
            ConstructMe();                                                                
        }

        /// <summary>
        /// Sets up the sensor's initial state
        /// </summary>
        public void ConstructMe()
        {
            mDescription.Icon = Properties.Resources.SensorType23;
            UserAssignedName = "Goniometer adapter 1";
            SensorDataType = SensorDataType = SensorBase.ESensorDataType.OTHER; 
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;

            SensorChannelType = EDFChannelDataType.eTimeSeries;

            // These two counts are placeholders: the mode assignment below replaces both with the
            // channel count ConfigSensor returns.
            MaxNumChannels = 2;
            NumChannels = 2;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "degrees";
            mUnitsShort = @"°";

            IsAvanti = true;
            IsBtGenSensor = true;


            // The flags must be set before the mode assignment, because ConfigSensor folds them
            // into each analog channel as dio_1*1 + dio_2*2, which is 0 + 2 = 2 here.
            dio_1 = false;
            dio_2 = true;

            // This assignment is the first, with Init still false, so the setter always builds
            // Chans and mBoundary here even if the base already holds 377.
            SensorSamplingMode = 377;
            dio_1 = false;
            dio_2 = true;



        }

        /// <summary>
        /// Mode changes rebuild the whole channel layout, so anything holding old channel indices
        /// must be refreshed after a mode change.
        /// </summary>
        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // The rebuild runs when the value changes or on the very first assignment (Init
                // false). A repeat of the current mode after that is ignored.
                if (value != base.SensorSamplingMode || !Init)
                {
                    Init = true;
                    // The base value is stored before SetConfig and ConfigSensor, because
                    // ConfigSensor reads SensorSamplingMode back to pick channel classes.
                    base.SensorSamplingMode = value;
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    // The count includes hidden and inactive channels, so NumChannels can exceed
                    // what the user sees.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }

        }


        /// <summary>
        /// Builds the channel list and the byte boundaries for the current sampling mode
        /// </summary>
        public override int ConfigSensor()
        {
            // Both lists are replaced on every call, so channel and boundary objects from a
            // previous mode are dropped, not reused.
            Chans = new List<Channel>();
            mBoundary = new List<ByteBoundary>();
            bool bv2 = false;
            string[] axisLetters = new string[] { "W", "X", "Y", "Z" };

            myConfig.modeDescription.Contains("skin");
            // An "RMS" mode sets bv2. It goes to every analog channel and makes their boundaries
            // use QuadraticMean/ArithmeticMean instead of the EMG pair.
            if (myConfig.modeDescription.Contains("RMS")) { bv2 = true; }

            sensorType = (byte)SensorBase.GetTrignoSensorType(this);
            int chanCt = 0;
            int index = 0;

            // Every Attributes lookup below reads the values this call loads for the current mode.
            myConfig.LoadSampleModeInfo(SensorSamplingMode);

            // Group 0 gives the primary goniometer inputs, one channel per multiplexed signal,
            // each limited to ±0.003 V.
            if (myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
            {
                for (int ii = 0; ii < myConfig.Attributes[RfDictionary.Num_Mux_Signals]; ii++)
                {
                    // The digital-input argument is the dio_1/dio_2 bit sum (2 with ConstructMe's
                    // flags).
                    Channel c = new channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate],
                        myConfig.Attributes[RfDictionary.Sample_Size],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate],
                        channelTrignoAnalog.OpType.None,
                        ((dio_1) ? 1 : 0) + ((dio_2) ? 2 : 0),
                        sensorType,
                        bv2);

                    c.Name = "Goni";
                    c.Type = ChannelTypes.ANALOG;
                    c.Unit = "V";
                    c.MinValue = -.003;
                    c.MaxValue = .003;
                    c.chanIndex = index++;
                    chanCt++;
                    Chans.Add(c);
                }
            }
            // Group 1 channels are named Goni.C, created inactive and hidden. They rename Chans[0]
            // to Goni.A, which needs group 0 to have added at least one channel first.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
            {
                for (int ii = 0; ii < myConfig.Attributes[RfDictionary.Num_Mux_Signals_1]; ii++)
                {
                    Channel c = new channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate_1],
                        myConfig.Attributes[RfDictionary.Sample_Size_1],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate_1],
                        channelTrignoAnalog.OpType.None,
                        ((dio_1) ? 1 : 0) + ((dio_2) ? 2 : 0),
                        sensorType,
                        bv2);

                    c.Name = "Goni.C";
                    c.Type = ChannelTypes.ANALOG;
                    c.MinValue = -.003;
                    c.MaxValue = .003;
                    c.Unit = "V";
                    chanCt++;
                    c.chanIndex = index++;
                    Chans[0].Name = "Goni.A";
                    c.Active = false;
                    c.HideFromUser = true;
                    Chans.Add(c);


                }
            }
            // Group 2 follows the same pattern as group 1 with the name Goni.D: inactive, hidden,
            // and Chans[0] renamed to Goni.A.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
            {
                for (int ii = 0; ii < myConfig.Attributes[RfDictionary.Num_Mux_Signals_2]; ii++)
                {

                    Channel c = new channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate_2],
                        myConfig.Attributes[RfDictionary.Sample_Size_2],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate_2],
                        channelTrignoAnalog.OpType.None,
                        ((dio_1) ? 1 : 0) + ((dio_2) ? 2 : 0),
                        sensorType,
                        bv2);
                    c.Name = "Goni.D";
                    c.Type = ChannelTypes.ANALOG;
                    c.MinValue = -.003;
                    c.MaxValue = .003;
                    c.Unit = "V";
                    Chans[0].Name = "Goni.A";
                    c.chanIndex = index++;
                    c.Active = false;
                    c.HideFromUser = true;

                    Chans.Add(c);
                }
            }
            // Group 3's Goni.B channels stay active and visible. With one signal per group, Chans
            // ends up ordered Goni.A, Goni.C, Goni.D, Goni.B.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
            {
                for (int ii = 0; ii < myConfig.Attributes[RfDictionary.Num_Mux_Signals_3]; ii++)
                {
                    Channel c = new channelTrignoAnalog(myConfig.Attributes[RfDictionary.Sample_Rate_3],
                        myConfig.Attributes[RfDictionary.Sample_Size_3],
                        myConfig.Attributes[RfDictionary.Op_Update_Rate_3],
                        channelTrignoAnalog.OpType.None,
                        ((dio_1) ? 1 : 0) + ((dio_2) ? 2 : 0),
                        sensorType,
                        bv2);
                    c.Name = "Goni.B";
                    c.Type = ChannelTypes.ANALOG;
                    c.MinValue = -.003;
                    c.MaxValue = .003;
                    c.Unit = "V";
                    c.chanIndex = index++;
                    Chans.Add(c);


                }
            }
            // Modes above 7 use one accelerometer channel class, modes 7 and below the legacy one.
            // Either way three axes get the names X, Y and Z, because the index is offset past W.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
            {
                if (SensorSamplingMode > 7)
                {
                    for (int ii = 0; ii < 3; ii++)
                    {
                        ChannelTrignoImAcc c = new ChannelTrignoImAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[RfDictionary.Range_4]);
                        c.Name = "ACC." + axisLetters[ii + 1];
                        c.Type = ChannelTypes.ACC;
                        c.Unit = "g";
                        int range = myConfig.Attributes[RfDictionary.Range_4];
                        // Plot limits are 1.5 times the configured range: a range of 16 gives −24
                        // to 24 g.
                        c.MinValue = -1 * range * 1.5;
                        c.MaxValue = range * 1.5;
                        c.chanIndex = index++;
                        Chans.Add(c);
                    }
                }
                else
                {
                    for (int ii = 0; ii < 3; ii++)
                    {
                        ChannelTrignoLegacyAcc c = new ChannelTrignoLegacyAcc(myConfig.Attributes[RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[RfDictionary.Range_4]);
                        c.Name = "ACC." + axisLetters[ii + 1];
                        c.Type = ChannelTypes.ACC;
                        c.Unit = "g";
                        int range = myConfig.Attributes[RfDictionary.Range_4];
                        c.MinValue = -1 * range * 1.5;
                        c.MaxValue = range * 1.5;
                        c.chanIndex = index++;
                        Chans.Add(c);
                    }

                }
            }
            // The mode test is the reverse of the accelerometer's: modes 7 and below get the
            // unsigned gyro class. A range of 2000 gives limits of ±3000 °/s.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
            {
                if (SensorSamplingMode <= 7)
                {
                    for (int ii = 0; ii < 3; ii++)
                    {
                        ChannelTrignoImGyroUnsigned c = new ChannelTrignoImGyroUnsigned(myConfig.Attributes[RfDictionary.Sample_Rate_5],
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5],
                            myConfig.Attributes[RfDictionary.Range_5]);

                        c.Name = "GYRO." + axisLetters[ii + 1];
                        c.Type = ChannelTypes.GYRO;
                        c.Unit = @"°/s";
                        int range = myConfig.Attributes[RfDictionary.Range_5];
                        c.MinValue = -1 * range * 1.5;
                        c.MaxValue = range * 1.5;
                        c.chanIndex = index++;
                        Chans.Add(c);
                    }
                }
                else
                {
                    for (int ii = 0; ii < 3; ii++)
                    {
                        ChannelTrignoImGyro c = new ChannelTrignoImGyro(myConfig.Attributes[RfDictionary.Sample_Rate_5],
                            myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5],
                            myConfig.Attributes[RfDictionary.Range_5]);

                        c.Name = "GYRO." + axisLetters[ii + 1];
                        c.Type = ChannelTypes.GYRO;
                        c.Unit = @"°/s";
                        int range = myConfig.Attributes[RfDictionary.Range_5];
                        c.MinValue = -1 * range * 1.5;
                        c.MaxValue = range * 1.5;
                        c.chanIndex = index++;
                        Chans.Add(c);
                    }
                }
            }
            // The magnetometer uses fixed ±2000 uT limits whatever the mode's range attributes
            // hold.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
            {
                for (int ii = 0; ii < 3; ii++)
                {
                    ChannelTrignoImMagnetometer c = new ChannelTrignoImMagnetometer(myConfig.Attributes[RfDictionary.Sample_Rate_6],
                        myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6]);
                    c.Name = "MAG." + axisLetters[ii + 1];
                    c.Type = ChannelTypes.MAG;
                    c.Unit = "uT";
                    c.MinValue = -2000;
                    c.MaxValue = 2000;
                    c.chanIndex = index++;
                    Chans.Add(c);
                }
            }
            // Four quaternion components, W to Z. Here axisLetters is indexed without the +1
            // shift, so W is included.
            if (myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
            {
                for (int ii = 0; ii < 4; ii++)
                {
                    ChannelTrignoImOf c = new ChannelTrignoImOf(myConfig.Attributes[RfDictionary.Sample_Rate_7],
                        myConfig.Attributes[RfDictionary.Element_Size_7], "Q");
                    // With PryEnabled, the first three components are named Pitch, Roll and Yaw
                    // with ±180° limits, and the fourth is kept as a hidden, inactive ORIENT.W
                    // channel. Otherwise all four are unit quaternion values limited to ±2.
                    if (PryEnabled)
                    {
                        c.MinValue = -180;
                        c.MaxValue = 180;
                        c.Type = ChannelTypes.ORIENTATION;
                        c.Unit = "°";

                        switch (ii)
                        {
                            case 0:
                                c.Name = "Pitch";
                                break;
                            case 1:
                                c.Name = "Roll";
                                break;
                            case 2:
                                c.Name = "Yaw";
                                break;
                            case 3:
                                c.Name = "ORIENT." + axisLetters[ii];
                                c.Active = false;
                                c.HideFromUser = true;
                                break;
                            default:
                                break;
                        }

                    }
                    else
                    {
                        c.MinValue = -2;
                        c.MaxValue = 2;
                        c.Name = "ORIENT." + axisLetters[ii];
                        c.Type = ChannelTypes.ORIENTATION;
                        c.Unit = "Q";
                    }
                    c.chanIndex = index++;
                    Chans.Add(c);
                }
                // The accuracy channel gets half of Element_Size_7 (32 would give 16). It is
                // inactive and hidden and is placed after the four orientation channels.
                ChannelTrignoImOfAccuracy oA = new ChannelTrignoImOfAccuracy(myConfig.Attributes[RfDictionary.Sample_Rate_7],
                        myConfig.Attributes[RfDictionary.Element_Size_7] / 2, "Qa");
                oA.Name = "ORIENTATION ACCURACY";
                oA.Type = ChannelTypes.ACCURACY;
                oA.Unit = "Qa";
                oA.MinValue = -5;
                oA.MaxValue = 5;
                oA.Active = false;
                oA.HideFromUser = true;
                oA.chanIndex = index++;
                Chans.Add(oA);
            }

            // figure out the Byte offsets for each channel


            int loc = 0;      // in bits
            // offset is the position in Chans of the channel being visited; each boundary records
            // which channel its sample belongs to.
            int offset = 0;   // in number of channels
            int accct = 0;
            // -1 marks "first channel of this kind not yet seen". Once seen, the variable holds
            // that channel's position so later samples can be spread from it.
            int IMCount = -1;
            int ImuGCount = -1;
            int FrameCt = 0;
            int frameCount = 0;
            int landmarkCt = -1;

            foreach (Channel c in Chans)
            {
                // Each sample gets its own boundary. Example with SampleSize 16 from loc 0: start
                // byte 0 bit 0, loc becomes 16, end byte 15/8 = 1 bit 15%8 = 7. The next sample
                // starts at byte 2 bit 0.
                if (c is channelTrignoEMG || c is ChannelTrignoLegacyAnalog || c is channelTrignoAnalog)
                {
                    // each channel must be analyzed separately
                    for (int tt = 0; tt < c.SamplesPerFrame; tt++)
                    {
                        int startByte = loc / 8;        // in the first byte
                        int startBit = loc % 8;         // in the first bit
                        // loc only grows, so the channel order in Chans is the bit order in the
                        // frame.
                        loc += c.SampleSize;

                        int endByte = (loc - 1) / 8;
                        int endBit = (loc - 1) % 8;


                        if (bv2)
                        {
                            mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, c.SampleSize,
                                    NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, offset));

                        }
                        else
                            mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, c.SampleSize,
                            NativeSize.EMG, NativeOffset.EMG, offset));


                    }
                }
                // Accelerometer samples go to the first accelerometer position plus a running
                // count mod 3. With IMCount 4 and one sample per axis channel, the targets are 4,
                // 5, 6. accct carries across all three accelerometer channels.
                if (c is ChannelTrignoImAcc || c is ChannelTrignoLegacyAcc)
                {
                    if (IMCount == -1)
                    {
                        IMCount = offset;
                    }
                    for (int tt = 0; tt < c.SamplesPerFrame; tt++)
                    {
                        int startByte = loc / 8;
                        int startBit = loc % 8;
                        loc += c.SampleSize;
                        int endByte = (loc - 1) / 8;
                        int endBit = (loc - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, c.SampleSize,
                                    NativeSize.EMG, NativeOffset.ArithmeticMean, ((accct % 3) + IMCount)));
                        accct++;
                    }
                }
                // Gyro samples use the same cycling rule with their own start, ImuGCount, and
                // their own running counter, FrameCt.
                if (c is ChannelTrignoImGyro || c is ChannelTrignoImGyroUnsigned)
                {
                    if (ImuGCount == -1)
                    {
                        ImuGCount = offset;
                    }
                    for (int tt = 0; tt < c.SamplesPerFrame; tt++)
                    {
                        int startByte = loc / 8;
                        int startBit = loc % 8;
                        loc += c.SampleSize;
                        int endByte = (loc - 1) / 8;
                        int endBit = (loc - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, c.SampleSize,
                                    NativeSize.EMG, NativeOffset.ArithmeticMean, ((FrameCt % 3) + ImuGCount)));
                        FrameCt++;
                    }

                }
                // Magnetometer samples map straight to the channel being visited.
                if (c is ChannelTrignoImMagnetometer)
                {
                    for (int tt = 0; tt < c.SamplesPerFrame; tt++)
                    {
                        int startByte = loc / 8;
                        int startBit = loc % 8;
                        loc += c.SampleSize;
                        int endByte = (loc - 1) / 8;
                        int endBit = (loc - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, c.SampleSize,
                                    NativeSize.EMG, NativeOffset.ArithmeticMean, offset));
                    }

                }
                // Only the first orientation channel lays out boundaries, and it lays out the
                // whole block. For each frame sample it places the four components and then a
                // 16-bit field. Later channels that pass this test are skipped because landmarkCt
                // is no longer -1.
                if (c is ChannelTrignoImOf && landmarkCt == -1)
                {
                    landmarkCt = offset;

                    for (int tt = 0; tt < c.SamplesPerFrame; tt++)
                    {
                        frameCount = 0;
                        int startByte, startBit, endByte, endBit;
                        for (int ii = 0; ii < 4; ii++)
                        {

                            startByte = loc / 8;
                            startBit = loc % 8;
                            loc += c.SampleSize;
                            endByte = (loc - 1) / 8;
                            endBit = (loc - 1) % 8;
                            mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, c.SampleSize,
                                        NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, frameCount + landmarkCt));
                            frameCount++;
                        }
                        // The trailing field always advances loc by 16 bits. It targets landmarkCt
                        // + 4, so with landmarkCt 10 it lands on 14, the position after the four
                        // components.
                        startByte = loc / 8;
                        startBit = loc % 8;
                        loc += 16;
                        endByte = (loc - 1) / 8;
                        endBit = (loc - 1) % 8;
                        mBoundary.Add(new ByteBoundary(startByte, startBit, endByte, endBit, c.SampleSize,
                                    NativeSize.EMG, NativeOffset.ArithmeticMean, frameCount + landmarkCt));
                    }
                }
                // offset advances once per channel, even for channels that added no boundaries, so
                // it stays in line with Chans positions.
                offset++;
            }
            // The count includes hidden and inactive channels; the mode setter stores it in both
            // NumChannels and MaxNumChannels.
            return Chans.Count;
        }

        /// <summary>
        /// Get the name of the channel corresponding to the passed-in index
        /// </summary>
        /// <param name="name">the string to return with the name</param>
        /// <param name="index">which channel's name are we looking for?</param>
        /// <returns></returns>
        public override bool GetChannelNameByIndex(out string name,
            out string units, int index, int sensNum)
        {

            // index counts active channels only, so hidden ones are skipped. With one signal in
            // each of groups 0 to 3, active index 1 is Goni.B. An index past the active count
            // throws from the list indexer.
            List<Channel> activeChanList = (from channel in Chans where channel.Active select channel).ToList();

            // units is always "V" for every channel, including motion channels.
            units = "V";

            name = SensorTrignoUtilities.FormatStringForChannelName(activeChanList[index].Name, "", sensNum, false);

            return true;
        }

        #region interface IEMGSnapIn

        SnapInDescription IEMGSnapIn.Description
        {
            // Returns the instance built at field initialization, so the icon set in ConstructMe
            // is visible through it.
            get { return mDescription; }

        }

        public override StringList GetMatchingFilterList()
        {
            // The filter list comes from the shared utility, the same for every mode.
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override StringList GetMatchingSubsystemList()
        {
            // The subsystem list comes from the shared utility as well.
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        /// <summary>
        /// Units here come from a fixed table by index and do not consult Chans. Indices with no
        /// entry return "??".
        /// </summary>
        public override string GetBareUnits(int chanIdx)
        {
            switch (chanIdx)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return "Degrees";
                case 4:
                case 6:
                case 5:
                    return "deg/sec";
                case 8:
                case 9:
                case 7:
                    return "uT";
                default:
                    return "??";

            }
        }

        public override string Units(ChannelBase chan)
        {
            // A null channel reports the first channel's unit.
            if (chan == null)
            {
                return Chans[0].Unit.ToString();
            }
            else
            {
                // OwnedCDPDs gives the channel's position, which is used directly as an index into
                // Chans, so both must list channels in the same order.
                return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
            }
        }

        public override string UnitsShort(ChannelBase chan)
        {
            // For the first four positions, "°" is returned only when not calibrating and
            // KnownPositions is set. Otherwise, and for all other positions, the channel's own
            // unit is used.
            switch (OwnedCDPDs.FindIndexGivenChan(chan))
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    if (DoingCalibration || KnownPositions == null)
                        return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
                    else
                        return mUnitsShort;
                default:
                    return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
            }


        }

        public override Color ColorForChannel(int chanIdx)
        {
            // The color is chosen from the sensor's color family and the channel index.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // Gain is looked up by the channel's position. The GetGain override below ignores the
            // mode and dio flags passed here.
            int index = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, index, dio_1, dio_2, dio_3);

        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            switch (chanIdx)
            {
                // The first four channels show ±90 once CalibrationRecordKey is set (not -1).
                // Otherwise they use their own limits, ±0.003 for the analog inputs.
                case 0: case 1: case 2: case 3:
                    if (CalibrationRecordKey != -1)
                    {
                        min = -90; max = 90;
                    }
                    else
                    { min = Chans[chanIdx].MinValue; max = Chans[chanIdx].MaxValue; }
                    return true;
                default:
                    // Other channels use the stored per-index defaults unless reset is requested
                    // or either list is null. In those cases they fall back to ±5. All paths
                    // return true.
                    if (DefaultYMinList != null && DefaultYMaxList != null && !reset)
                    {
                        min = DefaultYMinList[chanIdx];
                        max = DefaultYMaxList[chanIdx];
                        return true;
                    }
                    else
                    {
                        min = -5; max = 5;
                        return true;
                    }
            }
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Allocation checks go to the shared utility unchanged.
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }


        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            // Mode and the three flags are dropped; only the channel index reaches the
            // single-argument overload.
            return GetGain(chan);
        }

        #endregion
    }
}

/*
 * Describes a wireless EKG sensor by turning its sampling mode into a list of channels and a
 * bit-level map of where each sample sits in a data frame. Both constructors call ConstructMe,
 * which sets the fixed defaults and the flags ConfigSensor reads, then assigns a mode. Assigning
 * the mode runs SetConfig and then ConfigSensor. ConfigSensor rebuilds the shared Chans and
 * mBoundary lists from myConfig's attributes for that mode. The remaining overrides answer units,
 * names, ranges and gains by reading Chans.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Base;
using Utilities;

#endregion

namespace DF
{
    #region Class SensorTrignoBtEKG

    /// <summary>
    /// This class implementes a Avanti or Wireless Avanti EKG Sensor
    /// </summary>

    [Serializable()]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoBtEKG : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// Returned through IEMGSnapIn.Description; ConstructMe sets its Icon and copies its
        /// DisplayName and LongName into mName and Description.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("EKG Sensor", "EKG Wireless Sensor", 1);

        #region Constructors/Destructors/Initialization

        /// <summary>
        /// Constructor that starts the sensor in the given sampling mode
        /// </summary>
        /// <param name="inMode">Sampling mode</param>

        public SensorTrignoBtEKG(int inMode)
        {
            // ConstructMe already assigns mode 65, so the channel layout is built once with that
            // mode and rebuilt only if inMode differs.
            ConstructMe();
            SensorSamplingMode = inMode;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SensorTrignoBtEKG()
        {
            // Leaves the sensor in mode 65, the mode ConstructMe assigns.
            ConstructMe();
        }

        /// <summary>
        /// The flags and units must be set before SensorSamplingMode is assigned, because that
        /// assignment runs ConfigSensor, which reads dio_2 and the mode. The count of 10 given to
        /// NumChannels and MaxNumChannels is replaced by ConfigSensor's result whenever the mode
        /// setter reconfigures.
        /// </summary>
        public void ConstructMe()
        {
            mDescription.Icon = Properties.Resources.SensorType21;
            UserAssignedName = "EKG sensor 1";
            SensorDataType = ESensorDataType.EMG;
            // The cast is needed because Description is implemented explicitly for IEMGSnapIn. The
            // Description assigned on the next line is a different, inherited member.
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
            // Must be true before the mode is assigned: ConfigSensor passes 3 to every analog
            // channel when it is set, and 0 otherwise.
            dio_2 = true;
            SensorSamplingMode = 65;
            dio_2 = true;
        }

        /// <summary>
        /// Set the sampling mode for the sensor
        /// </summary>
        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // The Init test makes the first assignment reconfigure even when the value equals
                // the base's current mode. Later assignments of the same mode do nothing.
                if (value != base.SensorSamplingMode || !Init)
                {
                    Init = true;
                    base.SensorSamplingMode = value;
                    // SlotCount is set from the new mode before ConfigSensor rebuilds the
                    // channels.
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    // ConfigSensor returns Chans.Count, hidden and inactive channels included, and
                    // that count becomes both limits.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }
        /// <summary>
        /// This function determines all of the header and data frame info
        /// </summary>
        /// <returns>number of channels </returns>
        public override int ConfigSensor()
        {
            // Build new channel lists
            Chans = new List<DF.Trigno.Channel>();
            // Both lists are rebuilt from scratch on every call, so no channel or boundary from an
            // earlier mode is kept.
            mBoundary = new List<DF.Trigno.ByteBoundary>();

            bool IsRMSTrigger = false;
            // IMU triplets take indices 1 to 3 (X, Y, Z). The four orientation elements take
            // indices 0 to 3 (W to Z).
            string[] sensorLocation = { "W", "X", "Y", "Z" };
            // A mode description containing "RMS" marks every analog channel as an RMS trigger and
            // makes their boundaries use QuadraticMean sizing.
            bool IsEmgSka = myConfig.modeDescription.Contains("RMS");

            if (IsEmgSka)
            {
                IsRMSTrigger = true;
            }

            sensorType = (byte)DF.SensorBase.GetTrignoSensorType(this);

            // Runs across all groups, so each channel's chanIndex equals its position in Chans.
            int channelIndex = 0;

            // Each group below is created only when its Sample_Rate attribute for this mode is
            // above zero; its count comes from the matching Num_Mux_Signals attribute, or is fixed
            // at 3 or 4.
            myConfig.LoadSampleModeInfo(SensorSamplingMode);
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate] > 0) // emg channels
            {
                for (int i = 0; i < myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals]; i++)
                {
                    DF.Trigno.Channel ch = new DF.Trigno.channelTrignoEMG(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Op_Update_Rate],
                        DF.Trigno.channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType, IsRMSTrigger);
                    ch.Name = "EKG";
                    ch.Type = DF.Trigno.ChannelTypes.EMG;
                    ch.Unit = "V";
                    // These bounds are what GetDefaultYRange later returns for the channel.
                    ch.MinValue = -.0055; ch.MaxValue = .0055;
                    ch.chanIndex = channelIndex++;
                    Chans.Add(ch);
                }
            }
            // Impedance channels are always created inactive and hidden, so GetChannelNameByIndex
            // skips them. They still take a slot in Chans and in the frame map.
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_1] > 0) // skin channels
            {
                for (int i = 0; i < myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_1]; i++)
                {
                    DF.Trigno.channelTrignoEMG ch = new DF.Trigno.channelTrignoEMG(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_1],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_1],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_1],
                        DF.Trigno.channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType, IsRMSTrigger);
                    ch.Type = DF.Trigno.ChannelTypes.SKINIMP;
                    ch.MinValue = -.0055; ch.MaxValue = .0055;
                    ch.Unit = "V";
                    ch.Active = false;
                    ch.HideFromUser = true;
                    ch.Name = "Impedence";
                    if (SensorSamplingMode > 29 && SensorSamplingMode < 40) // disable  impedance in buffered modes
                    {
                        ch.Active = false;
                        ch.HideFromUser = true;
                    }
                    ch.chanIndex = channelIndex++;
                    Chans.Add(ch);
                }
            }
            // Third analog group: more EKG channels built from the _2 attributes.
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_2] > 0) // Channel EM.C 
            {
                for (int i = 0; i < myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_2]; i++)
                {
                    DF.Trigno.channelTrignoEMG ch = new DF.Trigno.channelTrignoEMG(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_2],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_2],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_2],
                        DF.Trigno.channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType, IsRMSTrigger);
                    ch.Name = "EKG.C";
                    ch.Type = DF.Trigno.ChannelTypes.EMG;
                    ch.MinValue = -.0055; ch.MaxValue = .0055;
                    ch.Unit = "V";
                    ch.chanIndex = channelIndex++;
                    Chans.Add(ch);
                }
            }
            // Fourth analog group, built from the _3 attributes.
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_3] > 0) // Channel EM.D
            {
                for (int i = 0; i < myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_3]; i++)
                {
                    DF.Trigno.channelTrignoEMG ch = new DF.Trigno.channelTrignoEMG(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_3],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_3],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_3],
                        DF.Trigno.channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType, IsRMSTrigger);
                    ch.Name = "EKG.D";
                    ch.Type = DF.Trigno.ChannelTypes.EMG;
                    ch.MinValue = -.0055; ch.MaxValue = .0055;
                    ch.Unit = "V";

                    ch.chanIndex = channelIndex++;
                    Chans.Add(ch);
                }
            }
            // Modes above 7 use ChannelTrignoImAcc and the rest use the legacy class. In both
            // cases the display range is 1.5 times Range_4: a range of 16 gives -24 to 24 g.
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_4] > 0) // accelerometer
            {
                if (SensorSamplingMode > 7)                                               //  generation two channels
                {
                    for (int i = 0; i < 3; i++)
                    {
                        DF.Trigno.Channel ch = new DF.Trigno.ChannelTrignoImAcc(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_4]); ;
                        ch.Name = "ACC." + sensorLocation[i + 1];
                        ch.Type = DF.Trigno.ChannelTypes.ACC;
                        ch.Unit = "g";
                        var val = myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_4];
                        ch.MinValue = -1 * val * 1.5; ;
                        ch.MaxValue = val * 1.5;
                        ch.chanIndex = channelIndex++;
                        Chans.Add(ch);
                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        DF.Trigno.Channel ch = new DF.Trigno.ChannelTrignoLegacyAcc(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_4]); ;
                        ch.Name = "ACC." + sensorLocation[i + 1];
                        ch.Type = DF.Trigno.ChannelTypes.ACC;
                        ch.Unit = "g";
                        var val = myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_4];
                        ch.MinValue = -1 * val * 1.5; ;
                        ch.MaxValue = val * 1.5;
                        ch.chanIndex = channelIndex++;
                        Chans.Add(ch);
                    }
                }
            }
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_5] > 0) // gyroscope
            {
                // The split is the reverse of the accelerometer's: modes up to 7 use the unsigned
                // gyro class. The range again has 1.5 times headroom.
                if (SensorSamplingMode <= 7) //gen 2 un-signed gyroscope channels
                {
                    for (int i = 0; i < 3; i++)
                    {
                        DF.Trigno.Channel ch = new DF.Trigno.ChannelTrignoImGyroUnsigned(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_5],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_5]); ;
                        ch.Name = "GYRO." + sensorLocation[i + 1];
                        ch.Type = DF.Trigno.ChannelTypes.GYRO;
                        ch.Unit = "°/s";
                        var val = myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_5];
                        ch.MinValue = -1 * val * 1.5; ;
                        ch.MaxValue = val * 1.5;
                        ch.chanIndex = channelIndex++;
                        Chans.Add(ch);
                    }
                }
                else//gen 1 signed gyroscope channels
                {
                    for (int i = 0; i < 3; i++)
                    {
                        DF.Trigno.Channel ch = new DF.Trigno.ChannelTrignoImGyro(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_5],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                            myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_5]); ;
                        ch.Name = "GYRO." + sensorLocation[i + 1];
                        ch.Type = DF.Trigno.ChannelTypes.GYRO;
                        ch.Unit = "°/s";
                        var val = myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Range_5];
                        ch.MinValue = -1 * val * 1.5; ;
                        ch.MaxValue = val * 1.5;
                        ch.chanIndex = channelIndex++;
                        Chans.Add(ch);
                    }
                }
            }
            // The range is fixed at ±2000 uT, whatever the configured range.
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_6] > 0) // magnetometer
            {
                for (int i = 0; i < 3; i++)
                {
                    DF.Trigno.Channel ch = new DF.Trigno.ChannelTrignoImMagnetometer(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_6],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_6]); ;
                    ch.Name = "MAG." + sensorLocation[i + 1];
                    ch.Type = DF.Trigno.ChannelTypes.MAG;
                    ch.Unit = "uT";
                    ch.MinValue = -2000; ;
                    ch.MaxValue = 2000;
                    ch.chanIndex = channelIndex++;
                    Chans.Add(ch);
                }
            }
            // Adds four quaternion-element channels and then one accuracy channel, so the accuracy
            // channel always directly follows the four in Chans.
            if (myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_7] > 0) // orientation / pry
            {
                for (int i = 0; i < 4; i++)
                {
                    DF.Trigno.ChannelTrignoImOf ch = new DF.Trigno.ChannelTrignoImOf(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_7],
                        myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Element_Size_7], "Q");
                    // With PryEnabled, the first three elements are shown as Pitch, Roll and Yaw
                    // in ±180°, and the fourth is hidden. Otherwise all four are shown as
                    // quaternion parts in ±2.
                    if (PryEnabled)
                    {
                        ch.MinValue = -180; ;
                        ch.MaxValue = 180;
                        ch.Type = DF.Trigno.ChannelTypes.ORIENTATION;
                        ch.Unit = "°";

                        switch (i)
                        {
                            case 0: ch.Name = "Pitch";break;
                            case 1: ch.Name = "Roll";         break;
                            case 2: ch.Name = "Yaw";          break;
                            case 3: ch.Name = "ORIENT." + sensorLocation[i];
                                    ch.Active = false;
                                    ch.HideFromUser = true;break;
                        }
                    }
                    else
                    {
                        ch.MinValue = -2; ;
                        ch.MaxValue = 2;
                        ch.Name = "ORIENT." + sensorLocation[i];
                        ch.Type = DF.Trigno.ChannelTypes.ORIENTATION;
                        ch.Unit = "Q";
                    }
                    ch.chanIndex = channelIndex++;
                    Chans.Add(ch);
                }

                // Its element size is half of Element_Size_7. It is hidden and inactive but still
                // counted in Chans.
                var och = new DF.Trigno.ChannelTrignoImOfAccuracy(myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Sample_Rate_7],
                    myConfig.Attributes[DF.Trigno.AvantiConfig.RfDictionary.Element_Size_7] / 2, "Qa");
                och.Name = "ORIENTATION ACCURACY";
                och.Type = DF.Trigno.ChannelTypes.ACCURACY;
                och.Unit = "Qa";
                och.MinValue = -5;
                och.MaxValue = 5;
                och.Active = false;
                och.HideFromUser = true;
                och.chanIndex = channelIndex++;
                Chans.Add(och);

            }

            // Build mBoundaries from channels
            //
            int ptr = 0;
            // Incremented once per channel at the bottom of the loop, so it equals the current
            // channel's position in Chans. It tags each boundary with its channel. ptr is a
            // running bit cursor across the whole frame.
            int sensor = 0;
            // Counters of accelerometer and gyro samples, used to rotate the tag across the three
            // axis channels.
            int sensorAcc = 0;
            int sensorGyro = 0;
            // bnc, bng and bnOrient hold the Chans position of the first accelerometer, gyro and
            // orientation channel; -1 means none has been seen yet.
            int bnc = -1;
            int bng = -1;
            int bno = 0;
            int bnOrient = -1;

            // The order of Chans fixes the bit order of the frame, so changing the order in which
            // channels are created above changes the map.
            foreach (var ch in Chans)
            {
                // Analog channels
                if (ch is DF.Trigno.channelTrignoEMG || ch is DF.Trigno.ChannelTrignoLegacyAnalog)
                {
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        // Worked example: with ptr = 20 and SampleSize 16, the sample starts at
                        // byte 2 bit 4. ptr becomes 36, so it ends at byte 4 bit 3, since (36-1)/8
                        // = 4 and 35 % 8 = 3.
                        int tmpSB = ptr / 8;
                        int tmpSBBP = ptr % 8;            // bit pointer
                        ptr += ch.SampleSize;
                        int tmpEB = (ptr - 1) / 8;
                        int tmpEBBP = (ptr - 1) % 8;      // bit pointer

                        // The RMS flag decides both the size and the offset kind for every analog
                        // sample.
                        if (IsRMSTrigger)
                        {
                            mBoundary.Add(new DF.Trigno.ByteBoundary(tmpSB, tmpSBBP, tmpEB, tmpEBBP,
                                                                    ch.SampleSize, DF.Trigno.NativeSize.QuadraticMean, DF.Trigno.NativeOffset.ArithmeticMean, sensor));
                        }
                        else
                        {
                            mBoundary.Add(new DF.Trigno.ByteBoundary(tmpSB, tmpSBBP, tmpEB, tmpEBBP,
                                                                    ch.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.EMG, sensor));
                        }
                    }
                }

                // Accelorometer Channels
                if (ch is DF.Trigno.ChannelTrignoImAcc || ch is DF.Trigno.ChannelTrignoLegacyAcc)
                {
                    // Set only on the first accelerometer channel, so all three axes share one
                    // base position.
                    if (bnc == -1)
                    {
                        bnc = sensor;
                    }
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        int tmpSB = ptr / 8;
                        int tmpSBBP = ptr % 8;            // bit pointer
                        ptr += ch.SampleSize;
                        int tmpEB = (ptr - 1) / 8;
                        int tmpEBBP = (ptr - 1) % 8;      // bit pointer

                        // The tag rotates through bnc, bnc+1 and bnc+2 per sample, not per
                        // channel. With bnc = 5 and two samples per frame on each axis, the six
                        // samples are tagged 5, 6, 7, 5, 6, 7.
                        mBoundary.Add(new DF.Trigno.ByteBoundary(tmpSB, tmpSBBP, tmpEB, tmpEBBP,
                                                                ch.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, sensorAcc % 3 + bnc));
                        sensorAcc += 1;
                    }
                }

                // Gyro channels
                if (ch is DF.Trigno.ChannelTrignoImGyro || ch is DF.Trigno.ChannelTrignoImGyroUnsigned)
                {
                    // Same scheme as the accelerometer: the first gyro channel fixes bng, and
                    // sensorGyro % 3 rotates the tag over the three gyro channels.
                    if (bng == -1)
                    {
                        bng = sensor;
                    }
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        int tmpSB = ptr / 8;
                        int tmpSBBP = ptr % 8;                        // bit pointer
                        ptr += ch.SampleSize;
                        int tmpEB = (ptr - 1) / 8;
                        int tmpEBBP = (ptr - 1) % 8;                  // bit pointer

                        mBoundary.Add(new DF.Trigno.ByteBoundary(tmpSB, tmpSBBP, tmpEB, tmpEBBP,
                                                                ch.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, sensorGyro % 3 + bng));
                        sensorGyro += 1;
                    }
                }

                // Magnetometer Channels
                if (ch is DF.Trigno.ChannelTrignoImMagnetometer)
                {
                    // Magnetometer samples are tagged with their own channel position, not
                    // rotated.
                    for (int i = 0; i < ch.SamplesPerFrame; i++)
                    {
                        int tmpSB = ptr / 8;
                        int tmpSBBP = ptr % 8;                        // bit pointer
                        ptr += ch.SampleSize;
                        int tmpEB = (ptr - 1) / 8;
                        int tmpEBBP = (ptr - 1) % 8;                  // bit pointer

                        mBoundary.Add(new DF.Trigno.ByteBoundary(tmpSB, tmpSBBP, tmpEB, tmpEBBP,
                                                                ch.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, sensor));
                    }
                }

                // Orientation channels
                if (ch is DF.Trigno.ChannelTrignoImOf && bnOrient == -1)
                {
                    bnOrient = sensor;
                    for (int j = 0; j < ch.SamplesPerFrame; j++)
                    {
                        // Reset for each frame sample, so the four elements are tagged bnOrient to
                        // bnOrient+3. The accuracy slot gets bnOrient+4, which is the accuracy
                        // channel's position because it directly follows the four.
                        bno = 0;
                        int tmpSB, tmpSBBP, tmpEB, tmpEBBP;
                        for (int i = 0; i < 4; i++)
                        {
                            tmpSB = ptr / 8;
                            tmpSBBP = ptr % 8;                  // bit pointer
                            ptr += ch.SampleSize;
                            tmpEB = (ptr - 1) / 8;
                            tmpEBBP = (ptr - 1) % 8;            // bit pointer
                            mBoundary.Add(new DF.Trigno.ByteBoundary(tmpSB, tmpSBBP, tmpEB, tmpEBBP,
                                                                    ch.SampleSize, DF.Trigno.NativeSize.QuadraticMean, DF.Trigno.NativeOffset.ArithmeticMean, bno + bnOrient));
                            bno += 1;
                        }

                        tmpSB = ptr / 8;
                        tmpSBBP = ptr % 8;            // bit pointer
                        // The accuracy slot always advances the cursor by 16 bits, whatever the
                        // element size.
                        ptr += 16;
                        tmpEB = (ptr - 1) / 8;
                        tmpEBBP = (ptr - 1) % 8;      // bit pointer
                        mBoundary.Add(new DF.Trigno.ByteBoundary(tmpSB, tmpSBBP, tmpEB, tmpEBBP,
                                                                ch.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, bno + bnOrient));
                    }
                }

                // Counts every channel, including those that add no boundaries, so tags stay
                // aligned with positions in Chans.
                sensor += 1;
            }
            return Chans.Count;
        }

        /// <summary>
        /// index counts only active channels: hidden impedance, hidden accuracy and inactive ones
        /// are skipped. So index 0 is the first active channel, and an index past the active count
        /// throws from the list indexer. units is always reported as "V".
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            var avChan = Chans.Where(x => x.Active).ToList();
            units = "V";
            name = SensorTrignoUtilities.FormatStringForChannelName(avChan[index].Name, "", sensNum, false);
            return true;
        }


        #endregion Constructors/Destructors/Initialization


        #region IntegratedSensor Abstracts



        #region IEMGSnapIn Overides

        /// <summary>
        /// Reachable only through an IEMGSnapIn reference, which is why ConstructMe casts this
        /// before reading it.
        /// </summary>
        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion IEMGSnapIn Overides



        /// <summary>
        /// Both filter and subsystem lists come from the shared Trigno utilities, not from this
        /// sensor's channels.
        /// </summary>
        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        /// <summary>
        /// A fixed table by index that does not consult Chans: 0 is Volts, 1 to 3 are g, 4 to 6 are
        /// deg/sec, 7 to 9 are uT, and any other index gives "??".
        /// </summary>
        public override string GetBareUnits(int chanIdx)
        {
            switch (chanIdx)
            {
                case 0: return "Volts";
                case 1: return "g";
                case 2: return "g";
                case 3: return "g";
                case 4: return "deg/sec";
                case 5: return "deg/sec";
                case 6: return "deg/sec";
                case 7: return "uT";
                case 8: return "uT";
                case 9: return "uT";
                default: return "??";
            }
        }
        /// <summary>
        /// Gets the units for the given channel
        /// </summary>
        /// <param name="chan">input channel needing units</param>
        /// <returns>string containing units</returns>
        public override string Units(ChannelBase chan)
        {
            // With no channel given, the unit of the first channel in Chans is returned.
            if (chan == null)
            {
                return (Chans[0]).Unit.ToString();
            }
            // Depends on the index found among the owned channels lining up with the order of
            // Chans.
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString(); ;
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }


        public override System.Drawing.Color ColorForChannel(int chanIdx)
        {
            // The colour depends only on ColorFamily and the index, not on channel type.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            var idx = OwnedCDPDs.FindIndexGivenChan(chan);
            // The gain is stored on the input channel. The GetGain override below ignores every
            // argument except the index.
            chan.ExternalGain = GetGain(SensorSamplingMode, idx, dio_1, dio_2, dio_3);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // chanIdx indexes all of Chans, hidden channels included, and returns the bounds
            // ConfigSensor assigned.
            min = Chans[chanIdx].MinValue;
            max = Chans[chanIdx].MaxValue;
            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Allocation checks are delegated to the shared Trigno utilities.
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }


        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            // Forwards to the single-argument GetGain, so the mode and the three flags do not
            // affect the result.
            return GetGain(chan);
        }

        #endregion
    }
    #endregion DF_Sensor_Trigno_Bt_EKG
}

/*
 * Defines a wireless sensor type whose analog channels report 0–100 percent, optionally alongside
 * accelerometer, gyroscope, magnetometer and orientation channels, all derived from its sampling
 * mode. Assigning SensorSamplingMode, which construction does last with mode 244, calls SetConfig
 * and then ConfigSensor. ConfigSensor rebuilds Chans from the per-slot attributes in myConfig and
 * fills mBoundary, the bit ranges that locate each sample inside one frame and the channel it
 * feeds. NumChannels and MaxNumChannels are then set to the number of channels built. The
 * remaining overrides answer name, unit, colour, gain and plot-range queries by indexing into
 * Chans, often via OwnedCDPDs.FindIndexGivenChan, or delegate to SensorTrignoUtilities.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    /// <summary>
    /// Both constructors run ConstructMe after the base constructor, so the defaults set there take
    /// precedence over whatever the base class set.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoBtFSR : SensorTrigno,IEMGSnapIn
    {
        /// <summary>
        /// Builds the default configuration and then applies inMode. Passing the mode already in
        /// effect leaves the channel list as ConstructMe built it, while a different mode rebuilds
        /// it through the overridden setter.
        /// </summary>
        public SensorTrignoBtFSR(int inMode)
            : base()
        {
            this.ConstructMe();
            this.SensorSamplingMode = inMode;
        }
        public SensorTrignoBtFSR()
            : base()
        {
            this.ConstructMe();
        }

        /// <summary>
        /// The 10-channel counts set here are provisional. The final assignment to
        /// SensorSamplingMode goes through the overridden setter, which replaces NumChannels and
        /// MaxNumChannels with the count ConfigSensor returns. mDescription is a field initializer,
        /// so it already exists when this runs from either constructor.
        /// </summary>
        public void ConstructMe() 
        {
            mDescription.Icon = DF.Properties.Resources.SensorType20;
            UserAssignedName = "FSR adapter 1";
            SensorDataType = ESensorDataType.EMG;
            // Read through the explicit IEMGSnapIn implementation because the class's own
            // Description member is a different one, assigned on the next line.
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
            // Kept last so the channel rebuild it triggers runs after the other defaults are in
            // place.
            SensorSamplingMode = 244;
        }

        /// <summary>
        /// Carries the display name and long name that ConstructMe copies into mName and
        /// Description; ConstructMe also sets its icon.
        /// </summary>
        Base.SnapInDescription mDescription =
       new Base.SnapInDescription(
           "FSR Adapter",
           "FSR Adapter Wireless Sensor",
           1);

        /// <summary>
        /// Explicit interface implementation, reachable only through an IEMGSnapIn reference, which
        /// is how ConstructMe reads it.
        /// </summary>
        Base.SnapInDescription Base.IEMGSnapIn.Description
        {
            get
            {
                return this.mDescription;
            }
        }

        /// <summary>
        /// Assigning this property is what rebuilds the channel layout, so every mode change passes
        /// through SetConfig and ConfigSensor.
        /// </summary>
        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // Current init is to know if we come from Db or not... in this scenario we want a reset, not the default
                if (value != base.SensorSamplingMode ||
                    !Init) // Init false on after construction and after clone
                {
                    // Set before the rebuild so that a later assignment of the same mode is
                    // ignored until Init is cleared again.
                    Init = true;
                    base.SensorSamplingMode = value;
                    // SetConfig runs first and its result becomes SlotCount; ConfigSensor then
                    // rebuilds Chans and mBoundary for the new mode.
                    SlotCount = SetConfig(this.SensorSamplingMode);
                    // Both counts follow the rebuilt list. For example, a mode with a single
                    // multiplexed signal in slot A and no other slots gives 1.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }

        /// <summary>
        /// Rebuilds Chans and mBoundary and returns the channel count. Channels are appended in a
        /// fixed order: analog slots A to D, then accelerometer, gyroscope and magnetometer, then
        /// orientation plus its accuracy channel. chanIndex follows that order, so a channel's
        /// position in Chans equals its chanIndex. A slot contributes only when its sample-rate
        /// attribute is positive. The second pass walks Chans in the same order and lays each
        /// sample's bits back to back within the frame.
        /// </summary>
        public override int ConfigSensor()
        {

            Chans = new List<DF.Trigno.Channel>();
            // create list of boundaries to separate channel bytes from sensor buffer
            mBoundary = new List<DF.Trigno.ByteBoundary>();

            // Becomes true when the mode description contains "RMS". It is passed to every analog
            // channel and selects the QuadraticMean/ArithmeticMean boundary kinds instead of the
            // EMG pair.
            bool quadraticmean = false;

            // Index 0 (W) is used only for quaternion names; the three-axis sensors start at index
            // 1, giving X, Y and Z.
            string[] axisSuffix = new string[] {"W","X","Y","Z"};

            if (myConfig.modeDescription.Contains("RMS"))
            {
                quadraticmean = true;
            }
            sensorType = (byte)DF.SensorBase.GetTrignoSensorType(this);

            // Calculate total bytes for one frame of data. This will be used to determine
            // position of each channel within the frame of data(e.g. in sample-mode 33, 
            // channels at index 0-3 will be auxiliary, and the channels at index 4-9 will be EMG).
            int index = 0;
            // Every slot check below reads the attributes loaded here for the current mode.
            myConfig.LoadSampleModeInfo(this.SensorSamplingMode);
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate] > 0)
            {
                // Slot A adds one channel per multiplexed signal, all named FSR.A. The gain
                // argument is 0 with neither dio flag set, 1 with dio_1, 3 with dio_2 and 4 with
                // both.
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals]; i++) 
                {
                    channelTrignoAnalog c = new channelTrignoAnalog(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate],
                                                                channelTrignoAnalog.OpType.None,
                                                                (dio_1?1:0)+(dio_2?3:0),//Gain
                                                                sensorType,
                                                                quadraticmean);
                    c.Name = "FSR.A";
                    c.Type = ChannelTypes.ANALOG;
                    c.Unit = "%";
                    c.MinValue = 0;
                    // The 0–100 range becomes the default plot range that GetDefaultYRange returns
                    // for this channel.
                    c.MaxValue = 100;
                    c.chanIndex = index++;

                    Chans.Add(c);
                }
            }

            // Slot B repeats slot A using the _1 attributes. Slots C and D below do the same with
            // the _2 and _3 attributes.
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_1] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_1]; i++) 
                {
                    channelTrignoAnalog c = new channelTrignoAnalog(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_1],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_1],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_1],
                                                                channelTrignoAnalog.OpType.None,
                                                                (dio_1 ? 1 : 0) + (dio_2 ? 3 : 0),//Gain
                                                                sensorType,
                                                                quadraticmean);
                    c.Name = "FSR.B";
                    c.Type = ChannelTypes.ANALOG;
                    c.MinValue = 0;
                    c.MaxValue = 100;
                    c.Unit = "%";
                    c.chanIndex = index++;

                    Chans.Add(c);
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_2] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_2]; i++)
                {
                    channelTrignoAnalog c = new channelTrignoAnalog(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_2],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_2],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_2],
                                                                channelTrignoAnalog.OpType.None,
                                                                (dio_1 ? 1 : 0) + (dio_2 ? 3 : 0),//Gain
                                                                sensorType,
                                                                quadraticmean);
                    c.Name = "FSR.C";
                    c.Type = ChannelTypes.ANALOG;
                    c.MinValue = 0;
                    c.MaxValue = 100;
                    c.Unit = "%";
                    c.chanIndex = index++;

                    Chans.Add(c);
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_3] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_3]; i++)
                {
                    channelTrignoAnalog c = new channelTrignoAnalog(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_3],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_3],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_3],
                                                                channelTrignoAnalog.OpType.None,
                                                                (dio_1 ? 1 : 0) + (dio_2 ? 3 : 0),//Gain
                                                                sensorType,
                                                                quadraticmean);
                    c.Name = "FSR.D";
                    c.Type = ChannelTypes.ANALOG;
                    c.MinValue = 0;
                    c.MaxValue = 100;
                    c.Unit = "%";
                    c.chanIndex = index++;

                    Chans.Add(c);
                }
            }

            // Slot 4 is the accelerometer and always adds three channels, X, Y and Z, whatever its
            // mux count. Modes above 7 use ChannelTrignoImAcc and modes up to 7 use
            // ChannelTrignoLegacyAcc; both get the same names, units and layout.
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4] > 0)
            {
                if (SensorSamplingMode > 7){
                    for (int i = 0; i<3 ; i++) 
                    {
                        ChannelTrignoImAcc c = new ChannelTrignoImAcc(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Range_4]);
                        c.Name = "ACC." + axisSuffix[i+1];
                        c.Type = ChannelTypes.ACC;
                        c.Unit = "g"; 
                        int fRange = myConfig.Attributes[AvantiConfig.RfDictionary.Range_4];
                        // The plot range is 1.5 times the configured range on either side of zero;
                        // a range of 16, for example, gives -24 to 24.
                        c.MinValue = -1*fRange*1.5;
                        c.MaxValue =    1*fRange*1.5;
                        c.chanIndex = index++;

                        Chans.Add(c);
                    }
                }else {
                    for (int i = 0; i<3 ; i++) 
                    {
                        ChannelTrignoLegacyAcc c = new ChannelTrignoLegacyAcc(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Range_4]);
                        c.Name = "ACC." + axisSuffix[i+1];
                        c.Type = ChannelTypes.ACC;
                        c.Unit = "g"; 
                        int fRange = myConfig.Attributes[AvantiConfig.RfDictionary.Range_4];
                        c.MinValue =-1*fRange*1.5;
                        c.MaxValue =1*fRange*1.5 ;
                        c.chanIndex = index++;

                        Chans.Add(c);
                    }
                }             
                
            }
            // Slot 5 is the gyroscope and uses the same mode threshold of 7 as the accelerometer.
            // Modes up to 7 use ChannelTrignoImGyroUnsigned and higher modes use
            // ChannelTrignoImGyro.
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5] > 0)
            {
                if (SensorSamplingMode <= 7)
                {
                    for (int i = 0; i<3 ; i++) 
                    {
                        ChannelTrignoImGyroUnsigned c = new ChannelTrignoImGyroUnsigned(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Range_5]);
                        c.Name = "GYRO." + axisSuffix[i+1];
                        c.Type = ChannelTypes.GYRO;
                        c.Unit = "°/s"; 
                        int fRange = myConfig.Attributes[AvantiConfig.RfDictionary.Range_5];
                        c.MinValue = -1*fRange*1.5;
                        c.MaxValue =    1*fRange*1.5;
                        c.chanIndex = index++;

                        Chans.Add(c);
                    }
                }
                else
                {
                    for (int i = 0; i<3 ; i++) 
                    {
                        ChannelTrignoImGyro c = new ChannelTrignoImGyro(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                                                                       myConfig.Attributes[AvantiConfig.RfDictionary.Range_5]);
                        c.Name = "GYRO." + axisSuffix[i+1];
                        c.Type = ChannelTypes.GYRO;
                        c.Unit = "°/s"; 
                        int fRange = myConfig.Attributes[AvantiConfig.RfDictionary.Range_5];
                        c.MinValue = -1 * fRange * 1.5;
                        c.MaxValue = 1 * fRange * 1.5;
                        c.chanIndex = index++;

                        Chans.Add(c);
                    }
                }
            }
            // Slot 6 adds three magnetometer channels with a fixed ±2000 plot range; no range
            // attribute is read.
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_6] > 0)
            {
                for (int i = 0; i<3 ; i++) 
                {
                    ChannelTrignoImMagnetometer c = new ChannelTrignoImMagnetometer (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_6],
                                                                   myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_6]);
                    c.Name = "MAG." + axisSuffix[i+1];
                    c.Type = ChannelTypes.MAG;
                    c.Unit = "uT";
                    c.MinValue = -2000;
                    c.MaxValue = 2000;
                    c.chanIndex = index++;

                    Chans.Add(c);
                }
            }
            // Slot 7 adds four orientation channels followed by one accuracy channel. The accuracy
            // channel's chanIndex is therefore the first orientation index plus 4, which the
            // boundary pass relies on when it targets the accuracy field.
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7] > 0)
            {
                for (int i = 0 ; i < 4 ; i++) 
                {
                    ChannelTrignoImOf c = new ChannelTrignoImOf(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7], 
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Element_Size_7],
                                                                "Q");
                    // With PryEnabled, the first three channels show pitch, roll and yaw in
                    // degrees. The fourth is kept for layout as ORIENT.Z but is inactive and
                    // hidden. Otherwise all four are quaternion elements W, X, Y and Z in the
                    // range -2 to 2.
                    if (PryEnabled == true)
                    {
                        c.MinValue = -180;
                        c.MaxValue = 180;
                        c.Type = ChannelTypes.ORIENTATION;
                        c.Unit = "°";
                        switch (i)
                        {
                            case 0: c.Name = "Pitch";
                                break;
                            case 1: c.Name = "Roll";
                                break;
                            case 2: c.Name = "Yaw";
                                break;
                            case 3: c.Name = "ORIENT." + axisSuffix[i]; c.Active = false; c.HideFromUser = true;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        c.MinValue = -2;
                        c.MaxValue = 2;
                        c.Name = "ORIENT." + axisSuffix[i];
                        c.Type = ChannelTypes.ORIENTATION;
                        c.Unit = "Q";
                    }

                    c.chanIndex = index++;

                    Chans.Add(c);
                }

                // Inactive and hidden, so GetChannelNameByIndex skips it, but it still takes a
                // chanIndex and a place in Chans.
                ChannelTrignoImOfAccuracy acc = new ChannelTrignoImOfAccuracy(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Element_Size_7]/2, "Qa"); //element size is in bits, Qa are in bytes
                                                                                                             
                acc.Name = "ORIENTATION ACCURACY";
                acc.Type = ChannelTypes.ACCURACY;
                acc.Unit = "Qa";
                acc.MinValue = -5;
                acc.MaxValue = 5;
                acc.Active = false;
                acc.HideFromUser = true;
                acc.chanIndex = index++;

                Chans.Add(acc);
            }
            // Parse configuration to properly allocate and determine the placement of every channel
            int tempPosition = 0;
            // Counts channels in Chans order, so it equals each channel's chanIndex; it is the
            // target channel written into most boundaries.
            int channelIndex = 0;
            // A value of -1 marks that no channel of that kind has been seen yet.
            int accIndex = -1;
            int gyroIndex = -1;
            int accAxesCount = 0;
            int gyroAxesCount = 0;
            int orientIdx = -1;
            int orientAxesCount = 0;

            foreach (DF.Trigno.Channel c in Chans)
            {
                // EMG
                if (c is channelTrignoEMG || c is ChannelTrignoLegacyAnalog || c is channelTrignoAnalog)
                {
                    // Each sample takes SampleSize bits starting where the previous one ended. For
                    // example, 12-bit samples starting at position 0 run from byte 0 bit 0 to byte
                    // 1 bit 3, and the next one starts at byte 1 bit 4. 16-bit samples take bytes
                    // 0–1, then bytes 2–3.
                    for (int i = 0; i < c.SamplesPerFrame; i++)
                    {
                        int startByte = tempPosition / Constants.BITS_PER_BYTE;
                        int startBitInByte = tempPosition % Constants.BITS_PER_BYTE;
                        tempPosition+= c.SampleSize;
                        int endByte = (tempPosition - 1) / Constants.BITS_PER_BYTE;
                        int endBitInEndByte = (tempPosition - 1) % Constants.BITS_PER_BYTE;
                        if (quadraticmean)
                        {
                            mBoundary.Add(new DF.Trigno.ByteBoundary(startByte, startBitInByte,
                            endByte, endBitInEndByte, c.SampleSize, DF.Trigno.NativeSize.QuadraticMean, DF.Trigno.NativeOffset.ArithmeticMean, channelIndex));
                        }
                        else
                        {
                            mBoundary.Add(new DF.Trigno.ByteBoundary(startByte, startBitInByte,
                                endByte, endBitInEndByte, c.SampleSize,DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.EMG, channelIndex));
                        }
                    }
                }
                //ACC
                if (c is ChannelTrignoImAcc || c is ChannelTrignoLegacyAcc)
                {
                    // Each accelerometer sample targets accIndex plus its running count mod 3, so
                    // samples cycle X, Y, Z across all three channel objects. With 2 samples per
                    // frame each, the X, Y and Z objects emit boundaries for +0,+1, then +2,+0,
                    // then +1,+2.
                    if (accIndex == -1)
                    {
                        accIndex = channelIndex;
                    }
                    for (int i = 0; i < c.SamplesPerFrame; i++)
                    {
                        int startByte = tempPosition / Constants.BITS_PER_BYTE;
                        int startBitInByte = tempPosition % Constants.BITS_PER_BYTE;
                        tempPosition += c.SampleSize;
                        int endByte = (tempPosition - 1) / Constants.BITS_PER_BYTE;
                        int endBitInEndByte = (tempPosition - 1) % Constants.BITS_PER_BYTE;

                        mBoundary.Add(new DF.Trigno.ByteBoundary(startByte, startBitInByte,
                            endByte, endBitInEndByte, c.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, accAxesCount % 3 + accIndex));
                        accAxesCount++;
                    }
                }
                //GYRO
                if (c is ChannelTrignoImGyro || c is ChannelTrignoImGyroUnsigned)
                {
                    // Uses the same round-robin mapping as the accelerometer, with its own counter
                    // and base index.
                    if (gyroIndex == -1)
                    {
                        gyroIndex = channelIndex;
                    }
                    for (int i = 0; i < c.SamplesPerFrame; i++)
                    {
                        int startByte = tempPosition / Constants.BITS_PER_BYTE;
                        int startBitInByte = tempPosition % Constants.BITS_PER_BYTE;
                        tempPosition += c.SampleSize;
                        int endByte = (tempPosition - 1) / Constants.BITS_PER_BYTE;
                        int endBitInEndByte = (tempPosition - 1) % Constants.BITS_PER_BYTE;

                        mBoundary.Add(new DF.Trigno.ByteBoundary(startByte, startBitInByte,
                            endByte, endBitInEndByte, c.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, gyroAxesCount % 3 + gyroIndex));
                        gyroAxesCount++;
                    }
                }
                //MAG
                if (c is ChannelTrignoImMagnetometer)
                {
                    // Each magnetometer channel maps its own samples to itself, so the axes are
                    // laid out one block after another rather than interleaved.
                    for (int i = 0; i < c.SamplesPerFrame; i++)
                    {
                        int startByte = tempPosition / Constants.BITS_PER_BYTE;
                        int startBitInByte = tempPosition % Constants.BITS_PER_BYTE;
                        tempPosition += c.SampleSize;
                        int endByte = (tempPosition - 1) / Constants.BITS_PER_BYTE;
                        int endBitInEndByte = (tempPosition - 1) % Constants.BITS_PER_BYTE;

                        mBoundary.Add(new DF.Trigno.ByteBoundary(startByte, startBitInByte,
                            endByte, endBitInEndByte, c.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, channelIndex));
                    }
                }
                //OF
                if (c is ChannelTrignoImOf && orientIdx == -1)
                {
                    // Only the first orientation channel lays out data, covering all four
                    // quaternion elements and the accuracy field. The orientIdx check skips the
                    // other three, while channelIndex still advances past them.
                    orientIdx = channelIndex;
                    for (int i = 0; i < c.SamplesPerFrame; i++)//currently should always be 1 sample per frame
                    {
                        // Reset for each sample so that its four elements target orientIdx+0 to
                        // +3.
                        orientAxesCount = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            //get byte info for each of 4 quaternion elements
                            int startByte = tempPosition / Constants.BITS_PER_BYTE;
                            int startBitInByte = tempPosition % Constants.BITS_PER_BYTE;
                            tempPosition += c.SampleSize;
                            int endByte = (tempPosition - 1) / Constants.BITS_PER_BYTE;
                            int endBitInEndByte = (tempPosition - 1) % Constants.BITS_PER_BYTE;
                            mBoundary.Add(new DF.Trigno.ByteBoundary(startByte, startBitInByte,
                            endByte, endBitInEndByte, c.SampleSize, DF.Trigno.NativeSize.QuadraticMean, DF.Trigno.NativeOffset.ArithmeticMean, orientAxesCount + orientIdx));
                            orientAxesCount++;
                        }

                        //add accuracy info byte boundary - accuracy channel added in config section
                        int startByteAcc = tempPosition / Constants.BITS_PER_BYTE;
                        int startBitInByteAcc = tempPosition % Constants.BITS_PER_BYTE;
                        // The accuracy field takes a fixed 16 bits and targets orientIdx+4, the
                        // accuracy channel appended right after the four orientation channels.
                        tempPosition += 16;
                        int endByteAcc = (tempPosition - 1) / Constants.BITS_PER_BYTE;
                        int endBitInEndByteAcc = (tempPosition - 1) % Constants.BITS_PER_BYTE;
                        mBoundary.Add(new DF.Trigno.ByteBoundary(startByteAcc, startBitInByteAcc,
                        endByteAcc, endBitInEndByteAcc, c.SampleSize, DF.Trigno.NativeSize.EMG, DF.Trigno.NativeOffset.ArithmeticMean, orientAxesCount + orientIdx));
                    }
                }
                // Advanced for every channel, including those that add no boundary, so it stays
                // aligned with chanIndex.
                channelIndex++;
            }
            // The setter stores this count in both NumChannels and MaxNumChannels.
            return Chans.Count;

        }

        /// <summary>
        /// index counts only active channels, so inactive ones are skipped, such as the hidden
        /// fourth orientation channel in PRY mode and the accuracy channel. An index at or past the
        /// active count makes the list indexer throw. The stored name is formatted with the sensor
        /// number by the shared utility.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            List<Channel> channels = Chans.Where(x => x.Active).ToList<Channel>();
            units = ("V");
            name =  SensorTrignoUtilities.FormatStringForChannelName(channels[index].Name, "", sensNum, false);
            return true;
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
       /// Get nominal units. Overload for string array usage.
       /// </summary>
        public override string GetBareUnits(int chanIdx)
        {
            // A fixed table by position, independent of Chans and of the mode: 0 gives Volts, 1–3
            // give g, 4–6 give deg/sec and 7–9 give uT; any other index gives "??".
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
        /// Maps chan to its position through OwnedCDPDs and returns that entry's unit from Chans,
        /// so the owned channel order is taken to match Chans order. A null chan gives the unit of
        /// whichever channel was built first.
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
            // Uses the same lookup as Units but has no null branch.
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        public override System.Drawing.Color ColorForChannel(int chanIdx)
        {
            // The colour depends only on ColorFamily and the channel's position.
            return Utilities.Utilities.MakeImuColor(this.ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The five-argument GetGain is the override below, which ignores the mode and the
            // three flags and passes only the index on.
            int index = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = this.GetGain(SensorSamplingMode, index, dio_1, dio_2, dio_3);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Returns the range that ConfigSensor set, such as 0–100 for analog channels or
            // ±1.5×range for accelerometer and gyroscope channels. reset is not used, and the
            // method always returns true.
            min = Chans[chanIdx].MinValue;
            max = Chans[chanIdx].MaxValue;
            return true;
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        /// <summary>
        /// Only chan reaches the one-argument GetGain; mode, d0, d1 and d2 have no effect on the
        /// result.
        /// </summary>
        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            return GetGain(chan);
        }
    }
}

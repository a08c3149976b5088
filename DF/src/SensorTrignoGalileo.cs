/*
 * Describes a multi-slot wireless EMG sensor whose channels and frame layout are derived from the
 * current sampling mode. Setting SensorSamplingMode, which the constructor does, calls SetConfig
 * and then ConfigSensor. ConfigSensor reads per-slot attributes from myConfig and builds Chans in
 * a fixed order: EMG slots, then accelerometer, gyroscope, magnetometer and orientation. It then
 * walks Chans to build mBoundary, the list of bit ranges that each sample occupies in a frame. The
 * remaining overrides answer host queries (units, names, colours, gains, Y ranges, matching
 * filters and subsystems) from Chans or from fixed index tables. GetGain writes
 * SensorSamplingMode, so calling it with a different mode rebuilds both lists.
 */
using System;
using System.Collections.Generic;
using Base;
using System.Drawing;
using Utilities;
using DF.Trigno;
using DF.Properties;
using RfDictionary = DF.Trigno.AvantiConfig.RfDictionary;

namespace DF
{
    #region SensorTrignoGalileo
    /// <summary>
    /// Registered as an EMG snap-in; the channel list and frame layout are rebuilt whenever the
    /// sampling mode changes.
    /// </summary>
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    [Serializable]
    public class SensorTrignoGalileo : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// Shared descriptor returned through the explicit IEMGSnapIn.Description. The constructor
        /// sets its icon and copies its display and long names into the sensor's name and
        /// description.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Galileo Sensor", "Wireless sEMG decomposition sensor", 1);
        /// <summary>
        /// Order matters here. The SensorSamplingMode assignment runs the overriding setter, which
        /// calls SetConfig and ConfigSensor. NumChannels and MaxNumChannels set before it are
        /// therefore replaced by the built channel count. The SlotCount returned by SetConfig is
        /// overwritten by the later SlotCount = 4.
        /// </summary>
        public SensorTrignoGalileo()
            : base()
        {
            mDescription.Icon = Resources.SensorType17;
            // The cast is needed because Description is implemented explicitly for IEMGSnapIn.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 4;
            NumChannels = MaxNumChannels;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";
            UserAssignedName = "Galileo sensor 1";
            SensorDataType = ESensorDataType.EMG;
            CalibrationRepDuration = 5;
            // dio_2 is read by ConfigSensor, where it chooses 3 or 0 for each EMG channel, and by
            // UpdateInputChanExternalGain, where it selects the 300 gain. It must be true before
            // the mode assignment below runs ConfigSensor.
            dio_2 = true;
            // Runs a full reconfiguration through the SensorSamplingMode setter, building Chans
            // and mBoundary for this mode.
            this.SensorSamplingMode = 296;
            dio_2 = true;
            IsMultiSlot = true;
            SlotCount = 4;
            IsBtGenSensor = true;
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get
            {
                return mDescription;
            }
        }

        /// <summary>
        /// Rebuilds Chans and mBoundary from scratch for the current SensorSamplingMode and returns
        /// the channel count. Channels get consecutive chanIndex values in the order they are
        /// added, and the second pass relies on that same order to lay out the frame bit by bit. A
        /// slot whose sample rate attribute is zero or less adds neither channels nor boundaries.
        /// </summary>
        public override Int32 ConfigSensor()
        {
            Chans = new List<Channel>();
            mBoundary = new List<ByteBoundary>();
            bool isRMS = false;

            // ChanLetter is indexed from 1 for the three-axis sensors (X, Y, Z) and from 0 for the
            // four quaternion elements (W to Z).
            string[] ChanLetter = new string[] { "W", "X", "Y", "Z" };
            string[] SensorDesignation = new string[] { "A", "B", "C", "D" }; // for use on multi slot sensor only to designate which sub-sensor a channel is part of

            // Any mode whose description contains RMS makes every EMG channel an RMS channel and
            // switches its boundaries to QuadraticMean sizing further down.
            if (this.myConfig.modeDescription.Contains("RMS"))
            {
                isRMS = true;
            }

            sensorType = (byte)SensorBase.GetTrignoSensorType(this);
            int iNumChan = 0; // chan index counter

            // Must run before the Attributes reads below, which depend on the mode loaded here.
            this.myConfig.LoadSampleModeInfo(SensorSamplingMode);

            // Slot 0 adds one EMG channel per multiplexed signal, all named dEMG.A. Slots 1 to 3
            // repeat this pattern with their own attributes and the letters B, C and D.
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate] > 0)
            {
                for (int chani = 0; chani < myConfig.Attributes[RfDictionary.Num_Mux_Signals]; chani++)
                {
                    Channel newChan = new channelTrignoEMG(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate],
                        this.myConfig.Attributes[RfDictionary.Sample_Size],
                        this.myConfig.Attributes[RfDictionary.Op_Update_Rate],
                        channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType,
                        isRMS);
                    newChan.Name = "dEMG" + "." + SensorDesignation[0];
                    newChan.Type = ChannelTypes.EMG;
                    newChan.Unit = "V";
                    // ±5.5 mV display range, the same for every EMG slot.
                    newChan.MinValue = -5.5 * 1E-3;
                    newChan.MaxValue = 5.5 * 1E-3;

                    // iNumChan runs across all slots, so each channel's chanIndex equals its
                    // position in Chans.
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
            }
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate_1] > 0)
            {
                for (int chani = 0; chani < myConfig.Attributes[RfDictionary.Num_Mux_Signals_1]; chani++)
                {
                    channelTrignoEMG newChan = new channelTrignoEMG(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate_1],
                        this.myConfig.Attributes[RfDictionary.Sample_Size_1],
                        this.myConfig.Attributes[RfDictionary.Op_Update_Rate_1],
                        channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType,
                        isRMS);
                    newChan.Name = "dEMG" + "." + SensorDesignation[1];
                    newChan.Type = ChannelTypes.EMG;
                    newChan.MinValue = -5.5 * 1E-3;
                    newChan.MaxValue = 5.5 * 1E-3;
                    newChan.Unit = "V";
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
            }
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate_2] > 0)
            {
                for (int chani = 0; chani < myConfig.Attributes[RfDictionary.Num_Mux_Signals_2]; chani++)
                {
                    channelTrignoEMG newChan = new channelTrignoEMG(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate_2],
                        this.myConfig.Attributes[RfDictionary.Sample_Size_2],
                        this.myConfig.Attributes[RfDictionary.Op_Update_Rate_2],
                        channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType,
                        isRMS);
                    newChan.Name = "dEMG" + "." + SensorDesignation[2];
                    newChan.Type = ChannelTypes.EMG;
                    newChan.MinValue = -5.5 * 1E-3;
                    newChan.MaxValue = 5.5 * 1E-3;
                    newChan.Unit = "V";
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
            }
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate_3] > 0)
            {
                for (int chani = 0; chani < myConfig.Attributes[RfDictionary.Num_Mux_Signals_3]; chani++)
                {
                    channelTrignoEMG newChan = new channelTrignoEMG(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate_3],
                        this.myConfig.Attributes[RfDictionary.Sample_Size_3],
                        this.myConfig.Attributes[RfDictionary.Op_Update_Rate_3],
                        channelTrignoEMG.OpType.None,
                        dio_2 ? 3 : 0,
                        sensorType,
                        isRMS);
                    newChan.Name = "dEMG" + "." + SensorDesignation[3];
                    newChan.Type = ChannelTypes.EMG;
                    newChan.MinValue = -5.5 * 1E-3;
                    newChan.MaxValue = 5.5 * 1E-3;
                    newChan.Unit = "V";
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
            }
            // Slots 4 to 6 always add exactly three axis channels each; no multiplex count
            // attribute is read for them.
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate_4] > 0)
            {
                for (int chani = 0; chani < 3; chani++)
                {
                    ChannelTrignoImAcc newChan = new ChannelTrignoImAcc(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate_4],
                        this.myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_4],
                        this.myConfig.Attributes[RfDictionary.Range_4]);
                    newChan.Name = "ACC." + ChanLetter[chani + 1];
                    newChan.Type = ChannelTypes.ACC;
                    newChan.Unit = "g";
                    // The display range is 1.5 times the configured range, so a range of 16 gives
                    // -24 to 24 g.
                    int range = this.myConfig.Attributes[RfDictionary.Range_4];
                    newChan.MinValue = -1 * range * 1.5;
                    newChan.MaxValue = range * 1.5;
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
            }
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate_5] > 0)
            {
                for (int chani = 0; chani < 3; chani++)
                {
                    ChannelTrignoImGyro newChan = new ChannelTrignoImGyro(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate_5],
                        this.myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_5],
                        this.myConfig.Attributes[RfDictionary.Range_5]);
                    newChan.Name = "GYRO." + ChanLetter[chani + 1];
                    newChan.Type = ChannelTypes.GYRO;
                    newChan.Unit = "°/s";
                    // Same 1.5 factor as the accelerometer: a range of 2000 gives -3000 to 3000
                    // °/s.
                    int range = this.myConfig.Attributes[RfDictionary.Range_5];
                    newChan.MinValue = -1 * range * 1.5;
                    newChan.MaxValue = range * 1.5;
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
            }
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate_6] > 0)
            {
                for (int chani = 0; chani < 3; chani++)
                {
                    ChannelTrignoImMagnetometer newChan = new ChannelTrignoImMagnetometer(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate_6],
                        this.myConfig.Attributes[RfDictionary.Sample_Size_Per_Axis_6]);
                    newChan.Name = "MAG." + ChanLetter[chani + 1];
                    newChan.Type = ChannelTypes.MAG;
                    newChan.Unit = "uT";
                    // The magnetometer range is fixed at ±2000 uT and takes no range attribute.
                    newChan.MinValue = -2000;
                    newChan.MaxValue = 2000;
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
            }
            // Slot 7 adds four quaternion channels followed by one accuracy channel, so a full
            // orientation block is five consecutive entries in Chans.
            if (this.myConfig.Attributes[RfDictionary.Sample_Rate_7] > 0)
            {
                for (int chani = 0; chani < 4; chani++)
                {
                    ChannelTrignoImOf newChan = new ChannelTrignoImOf(
                        this.myConfig.Attributes[RfDictionary.Sample_Rate_7],
                        this.myConfig.Attributes[RfDictionary.Element_Size_7],
                        "Q");
                    // With PryEnabled, the first three elements are shown as pitch, roll and yaw
                    // in degrees. The fourth is still added, but inactive and hidden, so the
                    // channel count stays at four. Otherwise all four are raw quaternion elements
                    // in ±2.
                    if (PryEnabled)
                    {
                        newChan.MinValue = -180;
                        newChan.MaxValue = 180;
                        newChan.Type = ChannelTypes.ORIENTATION;
                        newChan.Unit = "°";
                        switch (chani)
                        {
                            case 0:
                                newChan.Name = "Pitch";
                                break;
                            case 1: newChan.Name = "Roll";
                                break;
                            case 2: newChan.Name = "Yaw";
                                break;
                            case 3: newChan.Name = "ORIENT." + ChanLetter[chani];
                                newChan.Active = false;
                                newChan.HideFromUser = true;
                                break;
                        }
                    }
                    else
                    {
                        newChan.MinValue = -2.0;
                        newChan.MaxValue = 2.0;
                        newChan.Name = "ORIENT." + ChanLetter[chani];
                        newChan.Type = ChannelTypes.ORIENTATION;
                        newChan.Unit = "Q";
                    }
                    newChan.chanIndex = iNumChan++;
                    Chans.Add(newChan);
                }
                // The accuracy channel is built with half the element size and starts inactive and
                // hidden.
                ChannelTrignoImOfAccuracy ch = new ChannelTrignoImOfAccuracy(
                    this.myConfig.Attributes[RfDictionary.Sample_Rate_7],
                    this.myConfig.Attributes[RfDictionary.Element_Size_7] / 2,
                    "Qa");
                ch.Name = "ORIENTATION ACCURACY";
                ch.Type = ChannelTypes.ACCURACY;
                ch.Unit = "Qa";
                ch.MinValue = -5;
                ch.MaxValue = 5;
                ch.Active = false;
                ch.HideFromUser = true;
                ch.chanIndex = iNumChan++;
                Chans.Add(ch);
            }

            // Second pass: each boundary records the first and last byte and bit of one sample.
            // For a 16-bit sample at boffset 0, chanFirst and bitFirst are 0, boffset becomes 16,
            // chanLast is 1 and bitLast is 7. A 12-bit sample after it spans byte 2 bit 0 to byte
            // 3 bit 3.
            int boffset = 0;  // tracks the bits of the frame [0...n]
            // chantype advances once per channel at the end of the loop, so it always equals the
            // current channel's index in Chans.
            int chantype = 0;
            int accSampleCount = 0; // counts the ACC samples laid out so far
            int gyroSampleCount = 0; // counts the GYRO samples laid out so far
            int chanOffsetAsc = -1; // channel type of the first ACC channel
            int chanOffsetGyr = -1; // channel type of the first GYRO channel
            int chanOffsetOFBase = 0;  // index of the element within the orientation quaternion
            int chanOffsetOFTotal = -1; // set to the channel type of the first ORIENT channel

            // This looks horrible but it thankfully only iterates once per chan rather than once per stuff-inside-that-chan (i.e. samples, elements, etc.)
            // so we are only looping how ever many channels there are, not ALL of all the samples, elements and stuff.
            foreach (Channel c in Chans)
            {
                // use c# is syntax to check the type of the current channel and only create the boundary if its an EMG chan
                if (c is channelTrignoEMG || c is ChannelTrignoLegacyAnalog)
                {
                    // One boundary per sample in the frame, each targeting the EMG channel's own
                    // index.
                    for (int sampi = 0; sampi < c.SamplesPerFrame; sampi++)
                    {
                        int chanFirst = boffset / 8;
                        int bitFirst = boffset % 8;
                        boffset += c.SampleSize;
                        int chanLast = (boffset - 1) / 8;
                        int bitLast = (boffset - 1) % 8;
                        // RMS samples use QuadraticMean sizing with an ArithmeticMean offset;
                        // plain EMG uses the EMG pair.
                        if (isRMS)
                        {
                            mBoundary.Add(new ByteBoundary(chanFirst, bitFirst, chanLast, bitLast, c.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, chantype));
                        }
                        else
                        {
                            mBoundary.Add(new ByteBoundary(chanFirst, bitFirst, chanLast, bitLast, c.SampleSize, NativeSize.EMG, NativeOffset.EMG, chantype));
                        }
                    }
                }
                if (c is ChannelTrignoImAcc)
                {
                    // The first ACC channel's index becomes the base for all three axes.
                    if (chanOffsetAsc == -1)
                    {
                        chanOffsetAsc = chantype;
                    }
                    // Samples are assigned round-robin across the three axes rather than to the
                    // channel being iterated. With two samples per frame on each ACC channel, the
                    // first channel yields targets base and base+1, the second base+2 and base,
                    // the third base+1 and base+2. Each axis therefore gets two boundaries, in X,
                    // Y, Z interleaved order.
                    for (int sampi = 0; sampi < c.SamplesPerFrame; sampi++)
                    {
                        int chanFirst = boffset / 8;
                        int bitFirst = boffset % 8;
                        boffset += c.SampleSize;
                        int chanLast = (boffset - 1) / 8;
                        int bitLast = (boffset - 1) % 8;
                        mBoundary.Add(new ByteBoundary(chanFirst, bitFirst, chanLast, bitLast, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, (accSampleCount % 3) + chanOffsetAsc));
                        accSampleCount++;
                    }
                }
                // These legacy types get plain per-sample boundaries mapped to their own index.
                if (c is ChannelTrignoLegacyAcc || c is ChannelTrignoLegacyAnalogFSR)
                {
                    for (int sampi = 0; sampi < c.SamplesPerFrame; sampi++)
                    {
                        int chanFirst = boffset / 8;
                        int bitFirst = boffset % 8;
                        boffset += c.SampleSize;
                        int chanLast = (boffset - 1) / 8;
                        int bitLast = (boffset - 1) % 8;
                        mBoundary.Add(new ByteBoundary(chanFirst, bitFirst, chanLast, bitLast, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, chantype));
                    }
                }
                if (c is ChannelTrignoImGyro ||
                    c is ChannelTrignoImGyroUnsigned)
                {
                    // Same round-robin axis mapping as the accelerometer, starting from the first
                    // gyroscope channel's index.
                    if (chanOffsetGyr == -1)
                    {
                        chanOffsetGyr = chantype;
                    }
                    for (int sampi = 0; sampi < c.SamplesPerFrame; sampi++)
                    {
                        int chanFirst = boffset / 8;
                        int bitFirst = boffset % 8;
                        boffset += c.SampleSize;
                        int chanLast = (boffset - 1) / 8;
                        int bitLast = (boffset - 1) % 8;
                        mBoundary.Add(new ByteBoundary(chanFirst, bitFirst, chanLast, bitLast, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, (gyroSampleCount % 3) + chanOffsetGyr));
                        gyroSampleCount++;
                    }
                }
                // Magnetometer samples map to their own channel, with no axis interleaving.
                if (c is ChannelTrignoImMagnetometer)
                {
                    for (int sampi = 0; sampi < c.SamplesPerFrame; sampi++)
                    {
                        int chanFirst = boffset / 8;
                        int bitFirst = boffset % 8;
                        boffset += c.SampleSize;
                        int chanLast = (boffset - 1) / 8;
                        int bitLast = (boffset - 1) % 8;
                        mBoundary.Add(new ByteBoundary(chanFirst, bitFirst, chanLast, bitLast, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, chantype));
                    }
                }
                // Only the first orientation channel lays out the whole quaternion block; the
                // other quaternion channels only advance chantype. Each sample adds four elements
                // targeting base to base+3, then a 16-bit accuracy element. That element targets
                // base+4, which is the accuracy channel's index because it follows the four
                // quaternion channels in Chans.
                if (c is ChannelTrignoImOf && chanOffsetOFTotal == -1)
                {
                    chanOffsetOFTotal = chantype;
                    for (int sampi = 0; sampi < c.SamplesPerFrame; sampi++)
                    {
                        // Reset for each sample, so every sample's four elements target the same
                        // four channels.
                        chanOffsetOFBase = 0;
                        for (int chani = 0; chani < 4; chani++)
                        {
                            int chanFirst = boffset / 8;
                            int bitFirst = boffset % 8;
                            boffset += c.SampleSize;
                            int chanLast = (boffset - 1) / 8;
                            int bitLast = (boffset - 1) % 8;
                            mBoundary.Add(new ByteBoundary(chanFirst, bitFirst, chanLast, bitLast, c.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, chanOffsetOFBase + chanOffsetOFTotal));
                            chanOffsetOFBase++;
                        }
                        // the 16 bit accuracy element follows the quaternion
                        int chanFirst2 = boffset / 8;
                        int bitFirst2 = boffset % 8;
                        // Advances by a fixed 16 bits, whatever the quaternion element size.
                        boffset += 16;
                        int chanLast2 = (boffset - 1) / 8;
                        int bitLast2 = (boffset - 1) % 8;
                        mBoundary.Add(new ByteBoundary(chanFirst2, bitFirst2, chanLast2, bitLast2, c.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, chanOffsetOFBase + chanOffsetOFTotal));
                    }
                }
                chantype++;  // increment the channel type, must be included outside all the channel if statements
            }

            // Returns the number of channels, not boundaries; the mode setter stores it in both
            // NumChannels and MaxNumChannels.
            return Chans.Count;
        }


        #region Overrides
        /// <summary>
        /// Reconfigures only when the mode changes, or on the first assignment while Init is still
        /// false. Init is set before SetConfig and ConfigSensor run. SlotCount comes from SetConfig
        /// and both channel counts from ConfigSensor.
        /// </summary>
        public override int SensorSamplingMode
        {
            get { return base.SensorSamplingMode; }
            set
            {
                if (value != base.SensorSamplingMode || !this.Init)
                {
                    this.Init = true;
                    base.SensorSamplingMode = value;
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }

        /// <summary>
        /// Extends the base list with the name of every registered filter plug-in that requires
        /// time-series channels, the type this sensor declares.
        /// </summary>
        public override StringList GetMatchingFilterList()
        {
            StringList stringList = base.GetMatchingFilterList();
            foreach (SnapInInfo item in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase filter = ((DFFilterBase)item.Instance);
                if (filter.ReqChannelType == EDFChannelDataType.eTimeSeries)
                {
                    stringList.Add(filter.Name);
                }
            }

            return stringList;
        }

        /// <summary>
        /// Extends the base list with the name of every hardware input subsystem whose channel type
        /// is time series.
        /// </summary>
        public override StringList GetMatchingSubsystemList()
        {
            StringList list = base.GetMatchingSubsystemList();
            foreach (InputSubsystemBase inputBase in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (inputBase.ChannelType == EDFChannelDataType.eTimeSeries)
                {
                    list.Add(inputBase.Name);
                }
            }
            return list;
        }

        /// <summary>
        /// Allocation checks are delegated to the shared Trigno helper.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
           return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }


        /// <summary>
        /// Finds the channel's position among the owned channels and stores the gain for that
        /// position under the current mode, passing the three dio flags. With dio_2 true, the first
        /// four positions get 300.
        /// </summary>
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int celli = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = this.GetGain(this.SensorSamplingMode, celli, this.dio_1, this.dio_2, this.dio_3);
        }

        /// <summary>
        /// Default Y ranges are delegated to the shared helper for decomposition sensors.
        /// </summary>
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            return SensorTrignoUtilities.GetDefaultYRange_AvantiDecomp(this, out min, out max, chanIdx, reset);
        }

        /// <summary>
        /// Fixed table by index, independent of Chans: 0 to 3 give Volts, 4 to 6 give g, 7 to 9
        /// give deg/sec, and any other index gives ??.
        /// </summary>
        public override string GetBareUnits(int chanIdx)
        {
            switch (chanIdx)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return "Volts";
                case 4:
                case 5:
                case 6:
                    return "g";
                case 7:
                case 8:
                case 9:
                    return "deg/sec";
                default:
                    return "??";
            }
        }


        /// <summary>
        /// Units and UnitsShort both return the full Unit string of the matched channel through
        /// GetChannelNameByIndex, with sensor number 0.
        /// </summary>
        public override string Units(ChannelBase chan)
        {
            string units = "";
            string name = "";
            this.GetChannelNameByIndex(out name, out units, this.OwnedCDPDs.FindIndexGivenChan(chan), 0);
            return units;
        }

        public override string UnitsShort(ChannelBase chan)
        {
            string units = "";
            string name = "";
            this.GetChannelNameByIndex(out name, out units, this.OwnedCDPDs.FindIndexGivenChan(chan), 0);
            return units;
        }

        /// <summary>
        /// Each index gets its colour from the sensor's colour family through the IMU colour
        /// helper.
        /// </summary>
        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeImuColor(base.ColorFamily, chanIdx);
        }

        /// <summary>
        /// Out-of-range indices, negative ones included, fall back to channel 0 before the empty
        /// check, so a non-empty list always yields an entry. With no channels, it returns false
        /// with units V and an empty name.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            if (index >= this.Chans.Count || index < 0)
            {
                index = 0;
            }
            if (Chans.Count == 0)
            {
                units = "V";
                name = "";
                return false;
            }
            units = Chans[index].Unit;
            name = SensorTrignoUtilities.FormatStringForChannelName(Chans[index].Name, "", sensNum, false);
            return true;
        }

        /// <summary>
        /// Assigning SensorSamplingMode first means a mode different from the current one rebuilds
        /// Chans and mBoundary as a side effect. Positions below 4, negative ones included, get 300
        /// when d1 is set and 150 otherwise. Positions 4 to 6 get 16384, 7 to 9 get 131, and any
        /// other position gets 1.
        /// </summary>
        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            SensorSamplingMode = mode;
            if (chan < 4)
            {
                if (d1)
                {
                    return 300f;
                }
                else
                {
                    return 150f;
                }
            }
            switch (chan)
            {
                case 4:
                case 5:
                case 6:
                    return 16384f;
                case 7:
                case 8:
                case 9:
                    return 131f;
                default:
                    return 1;
            }

        }

        #endregion

    }
    #endregion
}

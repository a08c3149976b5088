/*
 * Describes a two-channel goniometer adapter sensor that reports angles in degrees. It builds on
 * the base sensor class and is exposed as a snap-in through its description. Setting the sampling
 * mode drives the setup: it stores the mode, takes the slot count from SetConfig, rebuilds the
 * channel list and byte boundaries in ConfigSensor, then limits the visible channels to two.
 * UpdateChannelNames renames the owned channel descriptions through GetChannelNameByIndex. Gain
 * and y-range queries depend on the current mode and on whether a calibration record is set, and
 * CheckChannelAllocation decides which hardware channel blocks the adapter may occupy.
 */
using Base;
using Utilities;
using DF.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DF
{
    [Serializable, CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoGoniometerAdapter : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// ConstructMe copies the display name and long name given here into mName and Description.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Trigno Goniometer Adapter", "Trigno Wireless Goniometer Adapter", 1);

        /// <summary>
        /// Runs the default setup, which already applies mode 1, then applies inMode. The setter
        /// only reconfigures again if the clamped inMode differs, so inMode 1 adds no work, while
        /// inMode 7 is clamped to 0 and rebuilds the channels.
        /// </summary>
        public SensorTrignoGoniometerAdapter(int inMode)
        {
            ConstructMe();
            SensorSamplingMode = inMode;
        }

        public SensorTrignoGoniometerAdapter()
        {
            ConstructMe();
        }

        /// <summary>
        /// Fills in the identity, units and the fixed two-channel layout first, and assigns the
        /// sampling mode last so that the channel rebuild in the setter runs after these fields are
        /// in place.
        /// </summary>
        public void ConstructMe()
        {
            mDescription.Icon = Resources.SensorTypeH;
            UserAssignedName = "Trigno Goniometer Adapter 1";
            SensorDataType = ESensorDataType.OTHER;
            // The cast reaches the explicitly implemented snap-in description; the unqualified
            // Description on the next line is a separate member that receives the long name.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 2;
            NumChannels = 2;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "degrees";
            mUnitsShort = "°";
            CalibrationRepDuration = 5;
            SensorSamplingMode = 1;
        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }

            set
            {
                // Values above 3 reset to mode 0, while 0 to 3 pass through unchanged, so 5
                // becomes 0 and 3 stays 3.
                if (value > 3)
                {
                    value = 0;
                }

                // Once Init is true, assigning the current mode again skips reconfiguration and
                // leaves the channel list and boundaries untouched.
                if(value != base.SensorSamplingMode || Init == false)
                {
                    Init = true;
                    base.SensorSamplingMode = value;
                    SlotCount = SetConfig(SensorSamplingMode);
                    // ConfigSensor rebuilds Chans and the byte boundaries for the new mode. Its
                    // channel count is assigned first but is replaced straight away by the fixed
                    // count of two, so only the first two channels are exposed.
                    NumChannels = MaxNumChannels = ConfigSensor();
                    MaxNumChannels = 2;
                    NumChannels = 2;
                    // Switching off and hiding indices 1 and 2 requires ConfigSensor to have
                    // produced at least three channels; with fewer, the list indexer throws an
                    // out-of-range exception.
                    Chans[1].Active = Chans[2].Active = false;
                    Chans[1].HideFromUser = Chans[2].HideFromUser = true;
                }
            }
        }

        /// <summary>
        /// Index 0 gives the A name and index 1 the B name for sensor number sensNum, and any other
        /// index yields an empty name. Units are always degrees and the result is always true.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            name = "";
            units = "°";

            switch (index)
            {
                case 0:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Goni", "A", sensNum, false);
                    break;
                case 1:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Goni", "B", sensNum, false);
                    break;
                default:
                    name = "";
                    break;
            }

            return true;
        }

        public override int ConfigSensor()
        {
            Chans = new List<Trigno.Channel>();
            mBoundary = new List<Trigno.ByteBoundary>();

            // Only entries 1 to 3 are read below, so the three channels of the second group are
            // named Goni.C, Goni.D and Goni.B in that order.
            string[] suffix = { "A", "C", "D", "B" };

            // chanIndex numbering runs across both groups. With two multiplexed signals, the
            // analog channels get 0 and 1 and the three that follow get 2, 3 and 4.
            int data_index = 0;
            {
                // A zero sample rate skips this group. Otherwise the multiplexed signal count sets
                // how many analog channels are created, each named Goni.A with a ±5 V range.
                if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate] > 0)
                {
                    for (int i = 0; i < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals]; i++)
                    {
                        Trigno.Channel c = new Trigno.ChannelTrignoLegacyAnalog(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size], myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate],
                            Trigno.ChannelTrignoLegacyAnalog.OpType.None, SensorSamplingMode, sensorType);

                        c.Name = "Goni.A";
                        c.Type = Trigno.ChannelTypes.ANALOG;
                        c.Unit = "V";
                        c.MinValue = -5.0;
                        c.MaxValue = 5.0;
                        c.chanIndex = data_index++;
                        Chans.Add(c);
                    }

                }

                // The second group is created only when Sample_Rate_4 is positive; it always adds
                // three channels and uses the per-axis sample size.
                if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4] > 0)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Trigno.ChannelTrignoLegacyAnalogFSR c = new Trigno.ChannelTrignoLegacyAnalogFSR(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4], myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate],
                            Trigno.ChannelTrignoLegacyAnalogFSR.OpType.None, SensorSamplingMode, sensorType);

                        c.Name = "Goni." + suffix[i+1];
                        c.Type = Trigno.ChannelTypes.ANALOG;
                        c.Unit = "V";
                        c.MinValue = -5.0;
                        c.MaxValue = 5.0;
                        c.chanIndex = data_index++;
                        Chans.Add(c);
                    }
                }
            }
            // BitIndex is the running bit offset into one frame. Every sample of every channel
            // takes SampleSize bits and records its first and last byte and bit. With 12-bit
            // samples starting at offset 0, the first sample spans byte 0 bit 0 to byte 1 bit 3,
            // and the next begins at byte 1 bit 4 and ends at byte 2 bit 7.
            int BitIndex = 0;
            int ByteIndex = 0;
            // data_index_emg counts channels, not samples, and is passed as the data index for
            // most boundaries, so all samples of one channel share that channel's position in
            // Chans.
            int data_index_emg = 0;
            int data_index_acc = 0;
            int data_index_gyro = 0;
            int start_index_acc = -1;
            int start_index_gyro = -1;

            // Boundaries are appended in Chans order, sample by sample, so the frame layout
            // depends on the order in which the channels were added above.
            for (int i = 0; i < Chans.Count; ++i)
            {
                // standard channels or range of bits
                if (Chans[i] is Trigno.channelTrignoEMG
                 || Chans[i] is Trigno.ChannelTrignoLegacyAnalog)
                {
                    for (int j = 0; j < Chans[i].SamplesPerFrame; ++j)
                    {
                        int batchByteIndexStart = BitIndex / 8;
                        int batchBitIndexStart = BitIndex % 8;

                        BitIndex += Chans[i].SampleSize;

                        int batchByteIndexEnd = (BitIndex - 1) / 8;
                        int batchBitIndexEnd = (BitIndex - 1) % 8;

                        // add new byte boundary
                        mBoundary.Add(new Trigno.ByteBoundary
                        (batchByteIndexStart, batchBitIndexStart,
                        batchByteIndexEnd, batchBitIndexEnd,
                        Chans[i].SampleSize,
                        Trigno.NativeSize.EMG, Trigno.NativeOffset.EMG, data_index_emg));
                    }
                }

                // accelerometer
                if (Chans[i] is Trigno.ChannelTrignoImAcc)
                {
                    // The first accelerometer channel fixes the base index, and later samples
                    // cycle through three slots from it. With a base of 2 and six samples, the
                    // indices are 2, 3, 4, 2, 3, 4.
                    if (start_index_acc == -1)
                    {
                        start_index_acc = data_index_emg;
                    }
                    for (int j = 0; j < Chans[i].SamplesPerFrame; ++j)
                    {
                        int batchByteIndexStart = BitIndex / 8;
                        int batchBitIndexStart = BitIndex % 8;

                        BitIndex += Chans[i].SampleSize;

                        int batchByteIndexEnd = (BitIndex - 1) / 8;
                        int batchBitIndexEnd = (BitIndex - 1) % 8;

                        // add new byte boundary
                        mBoundary.Add(new Trigno.ByteBoundary
                        (batchByteIndexStart, batchBitIndexStart,
                        batchByteIndexEnd, batchBitIndexEnd,
                        Chans[i].SampleSize,
                        Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, (data_index_acc % 3) + start_index_acc));

                        ++data_index_acc;
                    }
                }

                if (Chans[i] is Trigno.ChannelTrignoLegacyAcc
                 || Chans[i] is Trigno.ChannelTrignoLegacyAnalogFSR)
                {

                    for (int j = 0; j < Chans[i].SamplesPerFrame; ++j)
                    {
                        int batchByteIndexStart = BitIndex / 8;
                        int batchBitIndexStart = BitIndex % 8;

                        BitIndex += Chans[i].SampleSize;

                        int batchByteIndexEnd = (BitIndex - 1) / 8;
                        int batchBitIndexEnd = (BitIndex - 1) % 8;

                        // add new byte boundary
                        mBoundary.Add(new Trigno.ByteBoundary
                        (batchByteIndexStart, batchBitIndexStart,
                        batchByteIndexEnd, batchBitIndexEnd,
                        Chans[i].SampleSize,
                        Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, data_index_emg));
                    }
                }

                // gyroscope
                if (Chans[i] is Trigno.ChannelTrignoImGyro || Chans[i] is Trigno.ChannelTrignoImGyroUnsigned)
                {
                    // Gyroscope samples use the same three-slot cycle, with their own counter and
                    // base index.
                    if (start_index_gyro == -1)
                    {
                        start_index_gyro = data_index_emg;
                    }
                    for (int j = 0; j < Chans[i].SamplesPerFrame; ++j)
                    {
                        int batchByteIndexStart = BitIndex / 8;
                        int batchBitIndexStart = BitIndex % 8;

                        BitIndex += Chans[i].SampleSize;

                        int batchByteIndexEnd = (BitIndex - 1) / 8;
                        int batchBitIndexEnd = (BitIndex - 1) % 8;

                        // add new byte boundary
                        mBoundary.Add(new Trigno.ByteBoundary
                        (batchByteIndexStart, batchBitIndexStart,
                        batchByteIndexEnd, batchBitIndexEnd,
                        Chans[i].SampleSize,
                        Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, (data_index_gyro % 3) + start_index_gyro));

                        ++data_index_gyro;
                    }
                }

                // magnetometer
                if (Chans[i] is Trigno.ChannelTrignoImMagnetometer)
                {
                    for (int j = 0; j < Chans[i].SamplesPerFrame; ++j)
                    {
                        int batchByteIndexStart = BitIndex / 8;
                        int batchBitIndexStart = BitIndex % 8;

                        BitIndex += Chans[i].SampleSize;

                        int batchByteIndexEnd = (BitIndex - 1) / 8;
                        int batchBitIndexEnd = (BitIndex - 1) % 8;

                        // add new byte boundary
                        mBoundary.Add(new Trigno.ByteBoundary
                        (batchByteIndexStart, batchBitIndexStart,
                        batchByteIndexEnd, batchBitIndexEnd,
                        Chans[i].SampleSize,
                        Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, data_index_emg));
                    }
                }

                // orientation
                if (Chans[i] is Trigno.ChannelTrignoImOf)
                {
                    // Orientation samples differ from the other kinds only in using the
                    // quadratic-mean native size.
                    for (int j = 0; j < Chans[i].SamplesPerFrame; ++j)
                    {
                        int batchByteIndexStart = BitIndex / 8;
                        int batchBitIndexStart = BitIndex % 8;

                        BitIndex += Chans[i].SampleSize;

                        int batchByteIndexEnd = (BitIndex - 1) / 8;
                        int batchBitIndexEnd = (BitIndex - 1) % 8;

                        // add new byte boundary
                        mBoundary.Add(new Trigno.ByteBoundary
                        (batchByteIndexStart, batchBitIndexStart,
                        batchByteIndexEnd, batchBitIndexEnd,
                        Chans[i].SampleSize,
                        Trigno.NativeSize.QuadraticMean, Trigno.NativeOffset.ArithmeticMean, data_index_emg));
                    }
                }

                // orientation accuracy
                if (Chans[i] is Trigno.ChannelTrignoImOfAccuracy)
                {
                    for (int j = 0; j < Chans[i].SamplesPerFrame; ++j)
                    {
                        int batchByteIndexStart = BitIndex / 8;
                        int batchBitIndexStart = BitIndex % 8;

                        BitIndex += Chans[i].SampleSize;

                        int batchByteIndexEnd = (BitIndex - 1) / 8;
                        int batchBitIndexEnd = (BitIndex - 1) % 8;

                        // add new byte boundary
                        mBoundary.Add(new Trigno.ByteBoundary
                        (batchByteIndexStart, batchBitIndexStart,
                        batchByteIndexEnd, batchBitIndexEnd,
                        Chans[i].SampleSize,
                        Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, data_index_emg));
                    }
                }
                // Advanced once per channel after all the type checks, including for channels that
                // match none of them, so the indices stay aligned with positions in Chans.
                ++data_index_emg;
            }
            return Chans.Count;
        }

        /// <summary>
        /// Copies the owned descriptions, clears the owner list and re-adds each one after renaming
        /// it, which keeps the original order. Names come from GetChannelNameByIndex with a running
        /// index, so the first description gets the A name, the second the B name, and any beyond
        /// that an empty name. The result is always false.
        /// </summary>
        public override bool UpdateChannelNames()
        {
            bool updateSQP = false;

            // save existing CDPList
            List<CDPDescription> oldLC = new List<CDPDescription>();
            foreach(CDPDescription cdpd in OwnedCDPDs)
            {
                oldLC.Add(cdpd);
            }

            OwnedCDPDs.Clear();

            int chanNum = 0;
            // A sensor name containing this text starts the running index at 1, so the first
            // description receives the B name and the second an empty one.
            if(this.Name.Contains("Personal Monitor ACC"))
            {
                chanNum = 1;
            }

            foreach (CDPDescription cdpd in oldLC)
            {
                string units = "";
                string newName = "";
                GetChannelNameByIndex(out newName, out units, chanNum++, (int)Number);

                InputBlockChannel inputChan = cdpd.IChan;
                cdpd.Name = cdpd.ChanName = newName;

                inputChan.Name = newName;
                cdpd.IChan.Unit = units;

                OwnedCDPDs.Add(cdpd);
            }

            return updateSQP;
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #region Virtual methods

        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx + 1);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The position of chan among the owned descriptions is passed as the channel, but
            // GetGain ignores it, so every channel of this sensor receives the same gain for the
            // current mode.
            int i = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        /// <summary>
        /// The first two channels get ±90 when a calibration record key is set and ±5 otherwise,
        /// which matches the raw ±5 range of the analog channels. Higher indices read the stored
        /// default lists, and reset is not consulted.
        /// </summary>
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            if(chanIdx <= 1)
            {
                if (CalibrationRecordKey != -1)
                {
                    min = -90.0;
                    max = 90.0;
                }
                else
                {
                    min = -5.0;
                    max = 5.0;
                }

                return true;
            }
            min = DefaultYMinList[chanIdx];
            max = DefaultYMaxList[chanIdx];
            return true;
        }

        /// <summary>
        /// Finds the lowest and highest hardware channel over the existing list and chan. The block
        /// must start at 1, 11, 21 and so on, start no later than three below the subsystem's
        /// available count, and, if the list is not empty, end exactly three above the start. For
        /// example, channels 11 to 14 with 32 available give 11 ≤ 29 and 14 = 11 + 3, so the result
        /// is true; a list ending at 13 gives false.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            int StartCh = chan.HardwareChannel;

            int tot = chan.HardwareChannel;
            foreach (ChannelBase c in chans)
            {
                StartCh = Math.Min(StartCh, c.HardwareChannel);
                tot = Math.Max(tot, c.HardwareChannel);
            }
            return (((StartCh - 1) % 10 == 0) && (StartCh <= ((chan.OwnerSubsystem.NumAvailableChannels) - 3)) && ((chans.Count == 0) || (tot == (StartCh + 3))));
        }

        #endregion

        /// <summary>
        /// Label positions are the mode numbers used by GetGain: 0 is Gain x1800 and gives 1813, 1
        /// is Gain x2200 and gives 2221, and 2 is Gain x1400 and gives 1413.
        /// </summary>
        public override string[] GetSensorModes()
        {
            return new string[] { "Gain x1800", "Gain x2200", "Gain x1400" };
        }

        /// <summary>
        /// The channel argument is not used, and any mode outside 0 to 2 returns a gain of 1.
        /// </summary>
        public override float GetGain(int mode, int chan)
        {
            switch (mode)
            {
                case 0:
                    return 1813f;
                case 2:
                    return 1413f;
                case 1:
                    return 2221f;
            }
            return 1.0f;
        }
    }
}

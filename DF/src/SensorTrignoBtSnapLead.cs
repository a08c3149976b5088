/*
 * Models a wireless EMG sensor that builds its channel list and the bit layout of its data frames
 * from a sampling-mode configuration. Setting SensorSamplingMode calls SetConfig and then
 * ConfigSensor, which rebuilds Chans and mBoundary from the attribute table in myConfig. Chans is
 * the shared state: the unit, range, name and gain queries below index into it. Because of that,
 * every lookup depends on the channel order ConfigSensor produces, and on the mode having been set
 * at least once.
 */
#region Using Directives
using Base;
using DF.Trigno;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Utilities;
#endregion

namespace DF
{
    /// <summary>
    /// Sensor class whose defaults come from ConstructMe. Both constructors call ConstructMe first,
    /// so a mode is always configured before the instance is used.
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    public class SensorTrignoBtSnapLead : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// Supplies the display and long names that ConstructMe copies into mName and Description,
        /// and holds the icon assigned there.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Snap-Lead Sensor", "Snap-Lead Wireless Sensor", 1);

        public SensorTrignoBtSnapLead(int inMode)
        {
            // Runs the default setup, which already configures mode 65. The assignment after it
            // rebuilds the channels only if inMode differs from 65.
            ConstructMe();
            SensorSamplingMode = inMode;
        }
        public SensorTrignoBtSnapLead()
        {
            ConstructMe();
        }

        /// <summary>
        /// Sets the fixed identity, units and flags, then assigns mode 65, which triggers the first
        /// full channel build.
        /// </summary>
        public void ConstructMe()
        {
            mDescription.Icon = DF.Properties.Resources.SensorType18;
            UserAssignedName = "Snap-Lead sensor 1";

            SensorDataType = SensorBase.ESensorDataType.EMG;
            mName = (this as IEMGSnapIn).Description.DisplayName;
            Description = (this as IEMGSnapIn).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // These counts are provisional: the SensorSamplingMode setter replaces both with the
            // number of channels ConfigSensor creates.
            MaxNumChannels = 10;
            NumChannels = 10;
            VariableChannelCount = false;
            UserSetUnits = false;

            mUnits = "Volts";
            mUnitsShort = "V";

            IsAvanti = true;
            CalibrationRepDuration = 5;
            IsBtGenSensor = true;

            // dio_2 must be set before the mode assignment, because ConfigSensor passes 3 (dio_2
            // true) or 0 to every EMG-type channel it creates.
            dio_2 = true;

            // Because Init is still false, this assignment always runs the setter's
            // reconfiguration, even if the base already holds 65.
            SensorSamplingMode = 65;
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
                // Reconfigures when the mode changes, or on the first assignment through the Init
                // flag. Without the Init check, an initial value equal to the base default would
                // leave Chans unbuilt.
                if ((value != base.SensorSamplingMode) || (Init == false))
                {
                    Init = true;

                    base.SensorSamplingMode = value;
                    // SetConfig runs before ConfigSensor, which reads myConfig for the mode's
                    // attributes.
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    // The number of channels built becomes both the current and the maximum count,
                    // so neither can exceed the channel list.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }

        /// <summary>
        /// Rebuilds Chans and mBoundary from scratch and returns the channel count. Channels are
        /// added in a fixed group order: EMG, impedance, EMG.C, EMG.D, accelerometer, gyroscope,
        /// magnetometer, orientation, accuracy. A group is skipped when its Sample_Rate attribute
        /// is zero, and chanIndex runs 0, 1, 2… across all groups.
        /// </summary>
        public override int ConfigSensor()
        {
            Chans = new List<Channel>();
            mBoundary = new List<ByteBoundary>();


            bool rms = false;
            string[] orientationW = { "W", "X", "Y", "Z" };

            // A mode description containing "RMS" switches every EMG-type channel to rms and
            // changes how their boundaries are tagged in the layout pass below.
            if (myConfig.modeDescription.Contains("RMS"))
            {
                rms = true;
            }
            
            sensorType = (byte)SensorBase.GetTrignoSensorType(this);
            int ChanIndex = 0;
            
            // Loads the attribute table for the current mode. All the Sample_Rate, Num_Mux_Signals
            // and size values read below come from it.
            myConfig.LoadSampleModeInfo(SensorSamplingMode);

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate] > 0)
            {
                // One channel is created per multiplexed signal in this group. A Num_Mux_Signals
                // of zero adds nothing even when the rate is nonzero.
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals]; i++)
                {
                    Channel chan = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate],
                                        channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, rms);
                    chan.Name = "EMG";
                    chan.Type = ChannelTypes.EMG;
                    chan.Unit = "V";
                    chan.MinValue = -.00055 * 10;
                    chan.MaxValue = .00055 * 10;
                    chan.chanIndex = ChanIndex++;
                    Chans.Add(chan);
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_1] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_1]; i++)
                {
                    channelTrignoEMG chan = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_1],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_1],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_1],
                                        channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, rms);
                    chan.Type = ChannelTypes.EMG;
                    chan.MinValue = -.00055 * 10;
                    chan.MaxValue = .00055 * 10;
                    chan.Unit = "V";
                    // Impedance channels are created and laid out in the frame but are inactive
                    // and hidden. GetChannelNameByIndex therefore skips them.
                    chan.Active = false; // impedence
                    chan.HideFromUser = true;
                    chan.Name = "Impedence";
                    chan.chanIndex = ChanIndex++;
                    Chans.Add((channelTrignoEMG)chan);
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_2] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_2]; i++)
                {
                    channelTrignoEMG chan = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_2],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_2],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_2],
                                        channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, rms);
                    chan.Name = "EMG.C";
                    chan.Type = ChannelTypes.EMG;
                    chan.MinValue = -.00055 * 10;
                    chan.MaxValue = .00055 * 10;
                    chan.Unit = "V";
                    chan.chanIndex = ChanIndex++;
                    Chans.Add((channelTrignoEMG)chan);
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_3] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_3]; i++)
                {
                    channelTrignoEMG chan = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_3],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_3],
                                        myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_3],
                                        channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, rms);

                    chan.Name = "EMG.D";
                    chan.Type = ChannelTypes.EMG;
                    chan.MinValue = -.00055 * 10;
                    chan.MaxValue = .00055 * 10;
                    chan.Unit = "V";
                    chan.chanIndex = ChanIndex++;
                    Chans.Add((channelTrignoEMG)chan);
                }
            }


            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4] > 0)
            {
                // The mode number decides the channel type. Modes above 7 use ChannelTrignoImAcc,
                // and 7 or below use the legacy accelerometer class.
                if (SensorSamplingMode > 7)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoImAcc chan = new ChannelTrignoImAcc(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Range_4]);
                        // orientationW[i + 1] skips "W", so the three axes are named X, Y and Z.
                        chan.Name = "ACC." + orientationW[i + 1];
                        chan.Type = ChannelTypes.ACC;
                        chan.Unit = "g";
                        Int32 range = (Int32)myConfig.Attributes[AvantiConfig.RfDictionary.Range_4];
                        // The display range is 1.5 times the configured range. For example, a
                        // Range_4 of 16 gives -24 to 24 g.
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChanIndex++;
                        Chans.Add((ChannelTrignoImAcc)chan);
                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoLegacyAcc chan = new ChannelTrignoLegacyAcc(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Range_4]);

                        chan.Name = "ACC." + orientationW[i + 1];
                        chan.Type = ChannelTypes.ACC;
                        chan.Unit = "g";
                        Int32 range = (Int32)myConfig.Attributes[AvantiConfig.RfDictionary.Range_4];
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChanIndex++;
                        Chans.Add((ChannelTrignoLegacyAcc)chan);
                    }
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5] > 0)
            {
                // The test is reversed compared with the accelerometer. Modes of 7 or below get
                // the unsigned gyroscope class, and modes above 7 get the signed one.
                if (SensorSamplingMode <= 7)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoImGyroUnsigned chan = new ChannelTrignoImGyroUnsigned(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Range_5]);

                        chan.Name = "GYRO." + orientationW[i + 1];
                        chan.Type = ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        Int32 range = (Int32)myConfig.Attributes[AvantiConfig.RfDictionary.Range_5];
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChanIndex++;
                        Chans.Add((ChannelTrignoImGyroUnsigned)chan);

                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoImGyro chan = new ChannelTrignoImGyro(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Range_5]);

                        chan.Name = "GYRO." + orientationW[i + 1];
                        chan.Type = ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        Int32 range = (Int32)myConfig.Attributes[AvantiConfig.RfDictionary.Range_5];
                        // Same 1.5× scaling as the accelerometer. A Range_5 of 2000 gives -3000 to
                        // 3000 °/s.
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = ChanIndex++;
                        Chans.Add((ChannelTrignoImGyro)chan);
                    }
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_6] > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    Channel chan = new ChannelTrignoImMagnetometer(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_6],
                                                                    myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_6]);
                    chan.Name = "MAG." + orientationW[i + 1];
                    chan.Type = ChannelTypes.MAG;
                    chan.Unit = "uT";
                    chan.MinValue = -2000;
                    chan.MaxValue = 2000;
                    chan.chanIndex = ChanIndex++;
                    Chans.Add((ChannelTrignoImMagnetometer)chan);
                }
            }

            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7] > 0)
            {
                // Four orientation channels are always created, indexed W, X, Y, Z through
                // orientationW[i] directly.
                for (int i = 0; i < 4; i++)
                {
                    ChannelTrignoImOf chan;
                    chan = new ChannelTrignoImOf(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7],
                                                        myConfig.Attributes[AvantiConfig.RfDictionary.Element_Size_7], "Q");

                    // With PryEnabled, the first three channels are shown as Pitch, Roll and Yaw
                    // in degrees (±180). The fourth stays in the list so the frame layout is
                    // unchanged, but it is inactive and hidden.
                    if (PryEnabled) // Change Setting via "Use Pry"
                    {
                        chan.MinValue = -180;
                        chan.MaxValue = 180;
                        chan.Type = ChannelTypes.ORIENTATION;
                        chan.Unit = "°";
                        switch (i)
                        {
                            case 0: chan.Name = "Pitch"; break;
                            case 1: chan.Name = "Roll"; break;
                            case 2: chan.Name = "Yaw"; break;
                            case 3: chan.Name = "ORIENT." + orientationW[i]; chan.Active = false; chan.HideFromUser = true; break;
                        }
                    }
                    else
                    {
                        chan.MinValue = -2.0;
                        chan.MaxValue = 2.0;
                        chan.Name = "ORIENT." + orientationW[i];
                        chan.Type = ChannelTypes.ORIENTATION;
                        chan.Unit = "Q";
                    }

                    chan.chanIndex = ChanIndex++;
                    Chans.Add((ChannelTrignoImOf)chan);
                }

                // The accuracy channel gets half of Element_Size_7. It is added directly after the
                // four orientation channels, so its index is always the first orientation index
                // plus 4.
                ChannelTrignoImOfAccuracy chanOfA = new ChannelTrignoImOfAccuracy(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7],
                                                                   myConfig.Attributes[AvantiConfig.RfDictionary.Element_Size_7] / 2, "Qa");
                chanOfA.Name = "ORIENTATION ACCURACY";
                chanOfA.Type = ChannelTypes.ACCURACY;
                chanOfA.Unit = "Qa";
                chanOfA.MinValue = -5.0;
                chanOfA.MaxValue = 5.0;
                chanOfA.Active = false;
                chanOfA.HideFromUser = true;
                chanOfA.chanIndex = ChanIndex++;
                Chans.Add(chanOfA);
            }


            // calculate the boundary information
            int sro = 0, cn = 0, acc_ind = -1, gyr_ind = -1, ac = 0, go = 0, or_ind = -1, ind_o = 0;
            foreach (Channel chan in Chans)
            {
                if ((chan is channelTrignoEMG) || (chan is ChannelTrignoLegacyAnalog))
                {
                    // Each sample becomes one boundary entry giving start byte and bit, end byte
                    // and bit, and the target channel. For example, sro 16 with a 12-bit sample
                    // gives start byte 2 bit 0, sro 28, and end byte 3 bit 3.
                    for (int i = 0; i < chan.SamplesPerFrame; ++i)
                    {
                        int bnum = sro / 8;
                        int bsamp = sro % 8;
                        sro += chan.SampleSize;
                        int enum2 = (sro - 1) / 8;
                        int esamp = ((sro - 1) % 8);

                        // Under an RMS mode, EMG samples are tagged QuadraticMean/ArithmeticMean
                        // instead of the EMG native size and offset.
                        if (rms)
                        {
                            mBoundary.Add(new ByteBoundary(bnum, bsamp, enum2, esamp,
                                                                    chan.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, cn));
                        }
                        else
                        {
                            mBoundary.Add(new ByteBoundary(bnum, bsamp, enum2, esamp,
                                                                    chan.SampleSize, NativeSize.EMG, NativeOffset.EMG, cn));
                        }

                    }
                }

                if ((chan is ChannelTrignoImAcc) || (chan is ChannelTrignoLegacyAcc))
                {
                    // The target channel comes from a running count across all accelerometer
                    // samples modulo 3, not from the channel being iterated. With SamplesPerFrame
                    // 2, the six entries go to acc_ind+0, 1, 2, 0, 1, 2, matching interleaved X,
                    // Y, Z samples.
                    if (acc_ind == -1) acc_ind = cn;

                    for (int i = 0; i < chan.SamplesPerFrame; ++i)
                    {
                        int bnum = sro / 8;
                        int bsamp = sro % 8;
                        sro += chan.SampleSize;
                        int enum2 = (sro - 1) / 8;
                        int esamp = ((sro - 1) % 8);

                        mBoundary.Add(new ByteBoundary(bnum, bsamp, enum2, esamp,
                                                                chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, (ac % 3) + acc_ind));

                        ac++;
                    }
                }

                if ((chan is ChannelTrignoImGyro) || (chan is ChannelTrignoImGyroUnsigned))
                {
                    // Same interleaved mapping as the accelerometer, using go and the first
                    // gyroscope channel's index.
                    if (gyr_ind == -1) gyr_ind = cn;

                    for (int i = 0; i < chan.SamplesPerFrame; ++i)
                    {
                        int bnum = sro / 8;
                        int bsamp = sro % 8;
                        sro += chan.SampleSize;
                        int enum2 = (sro - 1) / 8;
                        int esamp = ((sro - 1) % 8);

                        mBoundary.Add(new ByteBoundary(bnum, bsamp, enum2, esamp,
                                                                chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, (go % 3) + gyr_ind));
                        go++;
                    }
                }

                if (chan is ChannelTrignoImMagnetometer)
                {
                    for (int i = 0; i < chan.SamplesPerFrame; ++i)
                    {
                        int bnum = sro / 8;
                        int bsamp = sro % 8;
                        sro += chan.SampleSize;

                        int enum2 = (sro - 1) / 8;
                        int esamp = ((sro - 1) % 8);

                        mBoundary.Add(new ByteBoundary(bnum, bsamp, enum2, esamp,
                            chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, cn));
                    }
                }

                // Only the first orientation channel produces boundaries, and it writes all four
                // components itself. The or_ind guard keeps the other three orientation channels
                // from adding them again.
                if ((chan is ChannelTrignoImOf) && (or_ind == -1))
                {
                    or_ind = cn;

                    for (int i = 0; i < chan.SamplesPerFrame; ++i)
                    {
                        ind_o = 0;
                        // ind_o runs 0 to 3 and maps the components onto the four orientation
                        // channels starting at or_ind.
                        for (int j = 0; j < 4; ++j)
                        {
                            Int32 bnum = sro / 8;
                            Int32 bsamp = sro % 8;
                            sro += chan.SampleSize;
                            Int32 enum2 = (sro - 1) / 8;
                            Int32 esamp = ((sro - 1) % 8);

                            mBoundary.Add(new ByteBoundary(bnum, bsamp, enum2, esamp,
                                chan.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, ind_o + or_ind));
                            ind_o++;
                        }
                        // special case for Accuracy 
                        {
                            Int32 bnum = sro / 8;
                            Int32 bsamp = sro % 8;
                            // The accuracy field always advances 16 bits, whatever the channel's
                            // SampleSize. After the loop ind_o is 4, so the entry targets the
                            // accuracy channel at or_ind + 4.
                            sro += 2 * 8;   // two bytes
                            Int32 enum2 = (sro - 1) / 8;
                            Int32 esamp = ((sro - 1) % 8);

                            mBoundary.Add(new ByteBoundary(bnum, bsamp, enum2, esamp,
                                chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, ind_o + or_ind));
                        }
                    }
                }

                // cn advances for every channel, including those no branch matched, so it stays
                // equal to the channel's position in Chans.
                cn++;
            }

            return Chans.Count;
        }

        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            // index counts only active channels, so hidden entries (impedance, the fourth
            // orientation channel under PryEnabled, accuracy) are skipped. An index at or past the
            // active count throws ArgumentOutOfRangeException from the list indexer.
            var ChansActive = Chans.Where(x => x.Active).ToList(); // Hide channels from user

            // units is always reported as "V" here, whichever channel is named.
            units = "V";
            name = SensorTrignoUtilities.FormatStringForChannelName(ChansActive[index].Name, "", sensNum, false);
            return true;
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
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
        /// A fixed table by position that does not read Chans. Any index above 9 or below 0 returns
        /// "??".
        /// </summary>
        public override string GetBareUnits(int chanIdx)
        {
            switch (chanIdx)
            {
                case 0: return "Volts";
                case 1:
                case 2:
                case 3: return "g";
                case 4:
                case 5:
                case 6: return "deg/sec";
                case 7:
                case 8:
                case 9: return "uT";
                default: return "??";
            }
        }

        public override string Units(ChannelBase chan)
        {
            // A null channel falls back to the unit of the first channel in Chans.
            if (chan == null)
            {
                return Chans[0].Unit.ToString();
            }

            // The channel's position in OwnedCDPDs is used directly as an index into Chans, so the
            // two lists must stay in the same order.
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return (Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString());
        }

        public override System.Drawing.Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The gain depends on the channel's position within OwnedCDPDs, passed along with the
            // current mode and the three dio flags.
            int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);

            chan.ExternalGain =
                GetGain(this.SensorSamplingMode, chanIdx, dio_1, dio_2, dio_3);
        }

        /// <summary>
        /// Returns the MinValue and MaxValue assigned in ConfigSensor. chanIdx indexes the full
        /// Chans list, hidden channels included, and reset is not used.
        /// </summary>
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            min = (Chans[chanIdx].MinValue);
            max = (Chans[chanIdx].MaxValue);
            return true;
        }
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        /// <summary>
        /// Ignores mode and the three flags and forwards only the channel index to the
        /// single-argument overload.
        /// </summary>
        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            return GetGain(chan);
        }
    }
}

/*
 * Describes one wireless EMG and inertial sensor whose channel set and bitstream layout are
 * rebuilt from a per-mode configuration. Assigning SensorSamplingMode, either for the first time
 * or with a new value, stores the mode and gets a slot count from SetConfig. It then calls
 * ConfigSensor, which builds the channel list from the sample-rate groups enabled in myConfig and,
 * in the same pass, records a ByteBoundary for every packed sample. The resulting channel count
 * becomes both NumChannels and MaxNumChannels. Names, units, ranges and gains are then answered by
 * indexing into that same Chans list, so they depend on ConfigSensor having run for the current
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

using Base;
using Utilities;
namespace DF
{
	#region SensorTrignoAvanti Class

	[Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoAvanti : SensorTrigno, IEMGSnapIn
	{

		#region Static and Read Only Members
		/// <summary>
		/// Display name and long name that ConstructMe copies into mName and Description through
		/// the explicit IEMGSnapIn.Description property; ConstructMe also sets its Icon.
		/// </summary>
		private SnapInDescription mDescription = new SnapInDescription("Avanti Sensor", "Avanti Wireless Sensor", 1);
		#endregion Static and Read Only Members

		#region Constructor and Initialize Methods

		//..........................................................................

		//Create a sensor with a mode passed from elsewhere
		public SensorTrignoAvanti(int inMode)
		{
			// ConstructMe ends by assigning mode 65, so the sensor is fully configured once before
			// inMode is applied; the setter then rebuilds the channels only if inMode differs from
			// 65.
			ConstructMe();
			SensorSamplingMode = inMode;
		}

		//..........................................................................
		
        public SensorTrignoAvanti()
        {
            ConstructMe();
        }

        //..........................................................................

        public void ConstructMe()
        {
            // Sets fixed identity and unit defaults, then assigns sampling mode 65. The channel
            // counts of 10 written here are provisional, because the mode setter replaces
            // NumChannels and MaxNumChannels with the count returned by ConfigSensor. Both
            // constructors call this method, and since it is public, calling it again re-assigns
            // mode 65.
            mDescription.Icon = Properties.Resources.SensorTypeO;

            UserAssignedName = "Avanti sensor 1";
            SensorDataType = ESensorDataType.EMG;

            // Reads the description back through the explicit interface, which works here because
            // the field initializer has already created mDescription.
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
            IsBtGenSensor = true; //DTSPS-618
            dio_2 = true;

            // Assigning the mode runs the setter and therefore ConfigSensor, so dio_2 must already
            // be true at this point: ConfigSensor passes 3 instead of 0 to every EMG-class channel
            // when dio_2 is set.
            SensorSamplingMode = 65;
            dio_2 = true;

        }
        //..........................................................................

		public override int SensorSamplingMode
		{
			get
			{
				return base.SensorSamplingMode;
			}
			set
			{
                // Bug 8185 Starting too quickly after Trigno powers up will make the first DllGetSensorStatus call return incorrect
                //info about whether sensor is connected or not. Plotting app then doesn't enable the plot in Preview mode.
                //Limiting the SensorSamplingMode to only re-initialize the Sensor once helps.
				if (value != base.SensorSamplingMode || (!Init))
				{
					// The guard lets the first assignment through even when it equals the stored
					// mode, and afterwards skips repeats of the same value, so reconfiguration
					// happens once per distinct mode. Init is set before the base mode, the slot
					// count and the channel list are refreshed, in that order, because
					// ConfigSensor reads the new SensorSamplingMode.
					Init = true;
					base.SensorSamplingMode = value;
					SlotCount = SetConfig(base.SensorSamplingMode); //Set slot count for bluetooth
					// The count returned by ConfigSensor includes hidden and inactive channels and
					// becomes both the current and the maximum count.
					this.NumChannels = this.MaxNumChannels = ConfigSensor();
				}
			}
		}

		//..........................................................................

        public override int ConfigSensor()
        {
            // Rebuilds Chans and mBoundary from scratch. Channels are appended in a fixed order:
            // EMG, impedance, EMG.C, EMG.D, accelerometer, gyroscope, magnetometer, orientation
            // and orientation accuracy. Each group is added only when its sample-rate attribute is
            // above zero. The second pass lays the samples out bit by bit in that same order, so
            // changing the creation order changes how a frame is decoded. Returns the total number
            // of channels, including hidden ones.
            Chans = new List<Trigno.Channel>();
            mBoundary = new List<Trigno.ByteBoundary>();

            bool isRMS = false;
            // Axis suffixes: the three-axis groups use X to Z through axes[i + 1], and W appears
            // only on the first quaternion element when PryEnabled is off.
            string[] axes = { "W", "X", "Y", "Z" };

            // In an RMS mode, the EMG samples get QuadraticMean and ArithmeticMean as their native
            // size and offset in the boundary pass, instead of the EMG pair. The flag is also
            // handed to every EMG-class channel.
            if (myConfig.modeDescription.Contains("RMS"))
            {
                isRMS = true;
            }

            sensorType = (Byte)GetTrignoSensorType(this);

            //Create channels
            int chanIndex = 0;
            // Group 0 adds Num_Mux_Signals EMG channels built from the group's rate, sample size
            // and update rate, each with a fixed display range of ±5.5e-3 V.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals]; i++)
                {
                    Trigno.Channel chan = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate],
                            Trigno.channelTrignoEMG.OpType.None,
                            dio_2?(Byte)3:(Byte)0,
                            sensorType,
                            isRMS);
                    chan.Name = "EMG";
                    chan.Type = Trigno.ChannelTypes.EMG;
                    chan.Unit = "V";
                    chan.MinValue = -5.5e-3;
                    chan.MaxValue = 5.5e-3;
                    // chanIndex runs across all groups, so each channel's index equals its
                    // position in Chans.
                    chan.chanIndex = chanIndex++;
                    Chans.Add(chan);
                }
            }

            // Group 1 adds impedance channels that are always inactive and hidden in every mode.
            // They still take part in the byte layout, but GetChannelNameByIndex skips them.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_1] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_1]; i++)
                {
                    Trigno.channelTrignoEMG chan = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_1],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_1],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_1],
                            Trigno.channelTrignoEMG.OpType.None,
                            dio_2?(byte)3:(byte)0,
                            sensorType,
                            isRMS);
                    chan.Type = Trigno.ChannelTypes.SKINIMP;
                    chan.MinValue = -5.5e-3;
                    chan.MaxValue = 5.5e-3;
                    chan.Unit = "V";
                    chan.Active = false;
                    chan.HideFromUser = true;
                    chan.Name = "Impedence";

                    if (SensorSamplingMode > 29 && SensorSamplingMode < 40 && this != null)
                    {
                        chan.Active = false;
                        chan.HideFromUser = true;                      
                    }

                    chan.chanIndex = chanIndex++;
                    Chans.Add(chan);
                }
            }

            // Group 2 (EMG.C) channels are visible except in modes 30 to 39 inclusive. In those
            // modes they stay in the list and in the layout but are marked inactive and hidden.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_2] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_2]; i++)
                {
                    Trigno.channelTrignoEMG chan = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_2],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_2],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_2],
                            Trigno.channelTrignoEMG.OpType.None,
                            dio_2?(byte)3:(byte)0,
                            sensorType,
                            isRMS);
                    chan.Name = "EMG.C";
                    chan.Type = Trigno.ChannelTypes.EMG;
                    chan.MinValue = -5.5e-3;
                    chan.MaxValue = 5.5e-3;
                    chan.Unit = "V";

                    if (SensorSamplingMode > 29 && SensorSamplingMode < 40 && this != null)
                    {
                        chan.Active = false;
                        chan.HideFromUser = true;
                    }

                    chan.chanIndex = chanIndex++;
                    Chans.Add(chan);
                }
            }

            // Group 3 (EMG.D) follows the same pattern as EMG.C, including the hiding in modes 30
            // to 39.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_3] > 0)
            {
                for (int i = 0; i < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_3]; i++)
                {
                    Trigno.channelTrignoEMG chan = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_3],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_3],
                            myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_3],
                            Trigno.channelTrignoEMG.OpType.None,
                            dio_2?(byte)3:(byte)0,
                            sensorType,
                            isRMS);
                    chan.Name = "EMG.D";
                    chan.Type = Trigno.ChannelTypes.EMG;
                    chan.MinValue = -5.5e-3;
                    chan.MaxValue = 5.5e-3;
                    chan.Unit = "V";
                    
                    if (SensorSamplingMode > 29 && SensorSamplingMode < 40 && this != null)
                    {
                        chan.Active = false;
                        chan.HideFromUser = true;
                    }

                    chan.chanIndex = chanIndex++;
                    Chans.Add(chan);
                }
            }

            // Group 4 always adds exactly three accelerometer axes, X, Y and Z, regardless of any
            // mux count. Modes above 7 use ChannelTrignoImAcc and modes 7 and below use the legacy
            // class; both get the same names, units and limits.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4] > 0)
            {
                if (SensorSamplingMode > 7) //New accelerometer
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Trigno.ChannelTrignoImAcc chan = new Trigno.ChannelTrignoImAcc(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4]);

                        chan.Name = "ACC." + axes[i + 1];
                        chan.Type = Trigno.ChannelTypes.ACC;
                        chan.Unit = "g";
                        int rangeValue = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4];
                        // Display limits are 1.5 times the configured range on each side; for
                        // example, a Range_4 of 16 gives -24 to 24 g.
                        chan.MinValue = -1 * rangeValue * 1.5;
                        chan.MaxValue = rangeValue * 1.5;
                         
                        chan.chanIndex = chanIndex++;
                        Chans.Add(chan);
                    }
                }
                else //Legacy accelerometer
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Trigno.ChannelTrignoLegacyAcc chan = new Trigno.ChannelTrignoLegacyAcc(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4]);

                        chan.Name = "ACC." + axes[i + 1];
                        chan.Type = Trigno.ChannelTypes.ACC;
                        chan.Unit = "g";
                        int rangeValue = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4];
                        chan.MinValue = -1 * rangeValue * 1.5;
                        chan.MaxValue = rangeValue * 1.5;

                        chan.chanIndex = chanIndex++;
                        Chans.Add(chan);
                    }
                }
            }

            // Group 5 adds three gyroscope axes. It uses the unsigned class for modes 7 and below
            // and the signed class above 7.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_5] > 0)
            {
                if (SensorSamplingMode <= 7)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Trigno.ChannelTrignoImGyroUnsigned chan = new Trigno.ChannelTrignoImGyroUnsigned(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_5],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5]);

                        chan.Name = "GYRO." + axes[i + 1];
                        chan.Type = Trigno.ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        int rangeValue = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5];
                        // As with the accelerometer, the limits are 1.5 times the range; for
                        // example, a Range_5 of 2000 gives -3000 to 3000 °/s.
                        chan.MinValue = -1 * rangeValue * 1.5;
                        chan.MaxValue = rangeValue * 1.5;

                        chan.chanIndex = chanIndex++;
                        Chans.Add(chan);
                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Trigno.ChannelTrignoImGyro chan = new Trigno.ChannelTrignoImGyro(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_5],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                                                                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5]);

                        chan.Name = "GYRO." + axes[i + 1];
                        chan.Type = Trigno.ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        int rangeValue = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5];
                        chan.MinValue = -1 * rangeValue * 1.5;
                        chan.MaxValue = rangeValue * 1.5;

                        chan.chanIndex = chanIndex++;
                        Chans.Add(chan);
                    }
                }
            }

            // Group 6 adds three magnetometer axes with fixed limits of ±2000 uT; their
            // constructor takes no range argument.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_6] > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    Trigno.ChannelTrignoImMagnetometer chan = new Trigno.ChannelTrignoImMagnetometer(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_6],
                                                                myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_6]);

                    chan.Name = "MAG." + axes[i + 1];
                    chan.Type = Trigno.ChannelTypes.MAG;
                    chan.Unit = "uT";
                    chan.MinValue = -2000;
                    chan.MaxValue = 2000;

                    chan.chanIndex = chanIndex++;
                    Chans.Add(chan);
                }
            }

            // Group 7 adds four quaternion element channels followed by one accuracy channel, five
            // entries in all.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_7] > 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    Trigno.ChannelTrignoImOf chan = new Trigno.ChannelTrignoImOf(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_7],
                                                                myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Element_Size_7], "Q");
                    // With PryEnabled, the first three elements are shown as pitch, roll and yaw
                    // in degrees, and the fourth, named ORIENT.Z because axes[3] is Z, is hidden.
                    // Otherwise all four are shown as ORIENT.W to ORIENT.Z with limits of ±2 in Q
                    // units.
                    if (PryEnabled)
                    {
                        chan.MinValue = -180;
                        chan.MaxValue = 180;
                        chan.Type = Trigno.ChannelTypes.ORIENTATION;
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
                                chan.Name = "ORIENT." + axes[i];
                                chan.Active = false;
                                chan.HideFromUser = true;
                                break;
                        }
                    }
                    else
                    {
                        chan.MinValue = -2;
                        chan.MaxValue = 2;
                        chan.Name = "ORIENT." + axes[i];
                        chan.Type = Trigno.ChannelTypes.ORIENTATION;
                        chan.Unit = "Q";
                    }

                    chan.chanIndex = chanIndex++;
                    Chans.Add(chan);
                }
                // The accuracy channel is created with half of Element_Size_7 as its size. It is
                // inactive, hidden and always the last entry in Chans.
                Trigno.ChannelTrignoImOfAccuracy orientationAccuracyChannel = new Trigno.ChannelTrignoImOfAccuracy(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_7],
                                                                myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Element_Size_7] / 2, "Qa");
                orientationAccuracyChannel.Name = "ORIENTATION ACCURACY";
                orientationAccuracyChannel.Type = Trigno.ChannelTypes.ACCURACY;
                orientationAccuracyChannel.Unit = "Qa";
                orientationAccuracyChannel.MinValue = -5;
                orientationAccuracyChannel.MaxValue = 5;
                orientationAccuracyChannel.Active = false;
                orientationAccuracyChannel.HideFromUser = true;
                orientationAccuracyChannel.chanIndex = chanIndex++;
                Chans.Add(orientationAccuracyChannel);
            }

            //Map channels to byte stream
            int eNative = 0;
            // byteIndex is the running bit offset within a frame. eNative is the current channel's
            // position in Chans and advances once per channel at the end of the loop. Each offset
            // records the eNative of the first channel of its kind, with -1 meaning that kind has
            // not been seen yet.
            int byteIndex = 0;
            int emgAccCounter = 0;
            int gyroCounter = 0;
            
            int accOffset = -1;
            int gyroOffset = -1;
            int orientOffset = -1;
            int orientCounter = 0;

            foreach (Trigno.Channel chan in Chans)
            {
                // EMG and legacy analog channels emit one boundary per sample per frame, each
                // tagged with the channel's own eNative.
                if (chan is Trigno.channelTrignoEMG || chan is Trigno.ChannelTrignoLegacyAnalog)
                {
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // Every branch uses the same step. The start byte and bit come from the
                        // current bit offset, the offset then advances by SampleSize, and the end
                        // byte and bit come from the last bit used. For example, a 16-bit sample
                        // at offset 0 spans byte 0 bit 0 to byte 1 bit 7, and the next sample
                        // starts at byte 2 bit 0; a 12-bit sample at 0 ends at byte 1 bit 3, and
                        // the next starts at byte 1 bit 4.
                        int iByteIdx = byteIndex / 8;
                        int iBitIdx = byteIndex % 8;
                        byteIndex += chan.SampleSize;
                        int iByteIdxEnd = (byteIndex - 1) / 8;
                        int iBitIdxEnd = (byteIndex - 1) % 8;

                        if (isRMS)
                        {
                            mBoundary.Add(new Trigno.ByteBoundary(iByteIdx, iBitIdx, iByteIdxEnd, iBitIdxEnd, chan.SampleSize, Trigno.NativeSize.QuadraticMean, Trigno.NativeOffset.ArithmeticMean, eNative));
                        }
                        else
                        {
                            mBoundary.Add(new Trigno.ByteBoundary(iByteIdx, iBitIdx, iByteIdxEnd, iBitIdxEnd, chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.EMG, eNative));
                        }
                    }
                }
                
                // Accelerometer samples are tagged with accOffset plus a counter taken modulo 3,
                // and the counter keeps running across the axis channels. With one sample per
                // frame, X, Y and Z therefore map to accOffset, accOffset+1 and accOffset+2.
                if (chan is Trigno.ChannelTrignoImAcc || chan is Trigno.ChannelTrignoLegacyAcc)
                {
                    if (accOffset == -1)
                    {
                       accOffset = eNative;
                    }
                    
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        int iByteIdx = byteIndex / 8;
                        int iBitIdx = byteIndex % 8;
                        byteIndex += chan.SampleSize;
                        int iByteIdxEnd = (byteIndex - 1) / 8;
                        int iBitIdxEnd = (byteIndex - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(iByteIdx, iBitIdx, iByteIdxEnd, iBitIdxEnd,
                            chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, emgAccCounter % 3 + accOffset));

                        emgAccCounter++;
                    }
                }

                // The first operand is always false inside an instance method, so this loop runs
                // only for ChannelTrignoLegacyAnalogFSR channels, tagging each sample with the
                // channel's eNative.
                if (chan is Trigno.ChannelTrignoLegacyAcc && this == null || chan is Trigno.ChannelTrignoLegacyAnalogFSR) //Don't put legacy acc in series here
                {
                    for (int j = 0; j < chan.SamplesPerFrame; j++)
                    {
                        int iByteIdx = byteIndex / 8;
                        int iBitIdx = byteIndex % 8;
                        byteIndex += chan.SampleSize;
                        int iByteIdxEnd = (byteIndex - 1) / 8;
                        int iBitIdxEnd = (byteIndex - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(iByteIdx, iBitIdx, iByteIdxEnd, iBitIdxEnd,
                            chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, eNative));

                    } 
                }

                // Gyroscope samples use the same modulo-3 tagging as the accelerometer, starting
                // from gyroOffset and using their own counter.
                if (chan is Trigno.ChannelTrignoImGyro || chan is Trigno.ChannelTrignoImGyroUnsigned)
                {
                    if (gyroOffset == -1)
                    {
                        gyroOffset = eNative;
                    }

                    for (int j = 0; j < chan.SamplesPerFrame; j++)
                    {
                        int iByteIdx = byteIndex / 8;
                        int iBitIdx = byteIndex % 8;
                        byteIndex += chan.SampleSize;
                        int iByteIdxEnd = (byteIndex - 1) / 8;
                        int iBitIdxEnd = (byteIndex - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(iByteIdx, iBitIdx, iByteIdxEnd, iBitIdxEnd,
                            chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean,  gyroCounter % 3 + gyroOffset));

                        gyroCounter++;
                    }
                }
                
                // Magnetometer samples are tagged with their own channel's eNative rather than
                // with a shared offset.
                if (chan is Trigno.ChannelTrignoImMagnetometer)
                {
                    for (int j = 0; j < chan.SamplesPerFrame; j++)
                    {
                        int iByteIdx = byteIndex / 8;
                        int iBitIdx = byteIndex % 8;
                        byteIndex += chan.SampleSize;
                        int iByteIdxEnd = (byteIndex - 1) / 8;
                        int iBitIdxEnd = (byteIndex - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(iByteIdx, iBitIdx, iByteIdxEnd, iBitIdxEnd,
                            chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, eNative));

                    }
                }
                
                // Only the first quaternion channel produces boundaries. For each of its samples,
                // it emits all four elements, tagged orientOffset to orientOffset+3, and then a
                // 16-bit accuracy field tagged orientOffset+4. The other three element channels
                // and the accuracy channel add nothing here but still advance eNative, so the
                // accuracy channel's eNative is orientOffset+4, matching that tag.
                if (chan is Trigno.ChannelTrignoImOf && orientOffset == -1)
                {
                    orientOffset = eNative;
                    for (int j = 0; j < chan.SamplesPerFrame; j++)
                    {
                        //Create 4, 4byte variables
                        orientCounter = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            int iByteIdx = byteIndex / 8;
                            int iBitIdx = byteIndex % 8;
                            byteIndex += chan.SampleSize;
                            int iByteIdxEnd = (byteIndex - 1) / 8;
                            int iBitIdxEnd = (byteIndex - 1) % 8;
                            mBoundary.Add(new Trigno.ByteBoundary(iByteIdx, iBitIdx, iByteIdxEnd, iBitIdxEnd,
                                chan.SampleSize, Trigno.NativeSize.QuadraticMean, Trigno.NativeOffset.ArithmeticMean, orientCounter + orientOffset));

                            orientCounter++;
                        }

                        //Create 1, 16bit value on the end to contain the accuracy
                        int iByteIdx_ = byteIndex/8;
                        int iBitIdx_ = byteIndex%8;
                        // The accuracy field always takes 16 bits of the frame, whatever the
                        // channel's SampleSize.
                        byteIndex += 16;
                        int iByteIdxEnd_ = (byteIndex - 1) / 8;
                        int iBitIdxEnd_ = (byteIndex - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(iByteIdx_, iBitIdx_, iByteIdxEnd_, iBitIdxEnd_,
                            chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, orientCounter + orientOffset));                            
                    }
                }
                
                // Advances once per channel, whether or not the channel produced boundaries, so
                // eNative stays equal to the channel's position in Chans.
                eNative++;
            }

            return Chans.Count;
        }

		//..........................................................................

        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            // index counts active channels only. Inactive entries are skipped: impedance,
            // orientation accuracy, the fourth element under PryEnabled, and EMG.C and EMG.D in
            // modes 30 to 39. An index at or past the active count makes the list indexer throw.
            // units is always V.
            List<Trigno.Channel> ChanInfo = Chans.Where(x => x.Active == true).ToList();

            units = "V";
            name = SensorTrignoUtilities.FormatStringForChannelName(ChanInfo[index].Name, "", sensNum, false);
            return true;
        }

		#endregion

        #region IEMGSnapIn Members

        //..........................................................................

        SnapInDescription IEMGSnapIn.Description
        {
            get
            {
                return mDescription;
            }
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
        /// A fixed table by index that is not read from Chans: volts for 0, g for 1 to 3, deg/sec
        /// for 4 to 6, uT for 7 to 9, and ?? for anything else.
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

        public override string Units(ChannelBase chan)
        {
            // A null channel falls back to the first entry in Chans. Otherwise, the channel's
            // position among OwnedCDPDs is used as an index into the full Chans list, hidden
            // channels included.
            if (chan == null)
            {
                return Chans[0].Unit.ToString();
            }
            else
            {
                return this.Chans[this.OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
            }
        }
        public override string UnitsShort(ChannelBase chan)
        {
            // Unlike Units, this has no null branch and always looks the channel up through
            // OwnedCDPDs.
            return this.Chans[this.OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }
        public override Color ColorForChannel(int chanIdx)
        {
            // Colours come from the IMU palette within ColorFamily, chosen by channel index.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            //Just call main gain method, everything is contained in each Channel
            int chanIndex = OwnedCDPDs.FindIndexGivenChan(chan);
            // Passes the mode and all three dio flags, but the GetGain override at the end of the
            // class ignores them and uses only the channel index.
            chan.ExternalGain = GetGain(this.SensorSamplingMode, chanIndex, dio_1, dio_2, dio_3);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {      
                // Limits come straight from the channel built by ConfigSensor, indexed over all of
                // Chans; reset is not used, and the result is always true.
                min = Chans[chanIdx].MinValue;
                max = Chans[chanIdx].MaxValue;
                return true;
        }
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        #endregion

        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            // Forwards to the single-argument GetGain, dropping the mode and all three flags.
            return GetGain(chan);
        }
    }
	#endregion //SensorTrignoAvanti Class
}

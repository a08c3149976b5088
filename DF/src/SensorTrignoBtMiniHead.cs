/*
 * Builds a sensor's channel list and the bit layout of its data frame from a numeric sampling
 * mode. Assigning SensorSamplingMode drives the whole path: the setter stores the mode, calls
 * SetConfig for the slot count, then ConfigSensor. ConfigSensor reads per-group attributes from
 * myConfig, appends EMG, impedance, accelerometer, gyroscope, magnetometer and orientation
 * channels in that order, and then walks the list to record a ByteBoundary for each sample. Chans
 * and mBoundary are rebuilt on every configuration, and the unit, range, name and gain lookups
 * further down index into Chans, so they depend on a configuration having run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Base;
using Utilities;

using Trigno = DF.Trigno;

namespace DF {

    /// <summary>
    /// A class to represent Trigno Mini Sensors connected to Comhead and communicating via Bluetooth
    /// This is Evrelix's proprietary Bluetooth and not universal Bluetooth
    /// this class is roughly the same as SensorComHead
    /// </summary>
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoBtMiniHead : SensorTrigno, IEMGSnapIn {
        #region Data members
        /// <summary>
        /// Description object exposed through the explicit IEMGSnapIn.Description; ConstructMe sets
        /// its icon and copies its display name and long name into mName and Description, so this
        /// field initializer must run before ConstructMe, which C# guarantees.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Mini Sensor", "Mini Wireless Sensor", 1);
        #endregion
		
        #region Constructors
        /// <summary>
        /// An initial constructor that specifies the sensor's sampling mode
        /// </summary>
        public SensorTrignoBtMiniHead(int inMode) {
			// ConstructMe already sets the mode to 65 and marks Init true, so this assignment
			// reconfigures the sensor only when inMode differs from 65; passing 65 leaves the
			// configuration from ConstructMe in place.
			ConstructMe();
            SensorSamplingMode = inMode;
        }
        /// <summary>
        /// A constructor for instantiating without a mode; this also called from the implicit serialization constructor
        /// </summary>
        public SensorTrignoBtMiniHead() {
			// The sensor ends up configured for mode 65, because ConstructMe assigns that mode
			// through the overriding setter.
			ConstructMe();
        }
        /// <summary>
        /// A method to initialize the sensor when it is created
        /// </summary>
        public void ConstructMe() {
			mDescription.Icon = DF.Properties.Resources.SensorType24;
            UserAssignedName = "Mini sensor 1";
            SensorDataType = ESensorDataType.EMG;
            // Name and description are read through the interface member, which returns
            // mDescription.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // These counts are provisional; the mode assignment below replaces both with the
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

            // dio_2 must be set before the mode assignment, because ConfigSensor passes 3 when
            // dio_2 is true (0 otherwise) to every EMG channel it constructs.
            dio_2 = true;
            // Goes through the overriding setter, so it runs SetConfig and ConfigSensor; on the
            // first call Init is false, so the rebuild happens even if the stored mode already
            // equals 65.
            SensorSamplingMode = 65;
            // Initialize our variables to reasonable values for this sensor type.

            // Since the normal constructors call this one, it is important that this method can be called
            // more than once per sensor instantiation.
            dio_2 = true;
		}
        #endregion
       #region Trigno methods
		
        #region Properties
        /// <summary>
        /// Changing the mode rebuilds channels and frame boundaries, so every caller that sets it
        /// replaces the contents of Chans and mBoundary.
        /// </summary>
        public override int SensorSamplingMode {
            get {
                return base.SensorSamplingMode;
            }
            set {
                // Don't do anything early on if the new mode value is the same as the current value.
                if (value != base.SensorSamplingMode || Init == false) {
                    Init = true; // We always want to update the "config" data structure when the mode changes.
                    base.SensorSamplingMode = value;
                    // SetConfig runs before ConfigSensor, which reads myConfig and then the slot
                    // layout it produces.
                    SlotCount = SetConfig(SensorSamplingMode);
                    // Both counts become Chans.Count, which includes hidden channels such as
                    // impedance and the orientation accuracy channel.
                    NumChannels = MaxNumChannels = ConfigSensor();
                    
                }
            }
        }     

        #endregion

        #region Other methods
        /// <summary>
        /// Each channel group is added only when its Sample_Rate attribute is positive, so a zero
        /// rate adds nothing for that group. nextChanIndex keeps counting across groups, so
        /// chanIndex matches each channel's position in Chans. Returns the total channel count.
        /// </summary>
        public override int ConfigSensor() {
            // First, create the channels
            Chans = new List<Trigno.Channel>();
            mBoundary = new List<Trigno.ByteBoundary>();

            // RmsMode is true only when the mode description contains "RMS" (case-sensitive); it
            // goes to every EMG channel and picks QuadraticMean scaling for their boundaries.
            bool RmsMode = false;
            // Index 0 is used only for the quaternion channels; the accelerometer, gyroscope and
            // magnetometer loops use n + 1, giving X, Y and Z.
            String[] Axis = new String[]{"W", "X", "Y", "Z"};
            
            if (myConfig.modeDescription.Contains("RMS")) {
                RmsMode = true;
            }
            
            sensorType = (byte)GetTrignoSensorType(this);
            int nextChanIndex = 0;
            // Fills myConfig.Attributes, which every branch below reads.
            myConfig.LoadSampleModeInfo(SensorSamplingMode);

            // Primary EMG group: one channel per multiplexed signal, each with a fixed range of
            // -0.0055 to 0.0055 V.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate] > 0) {
                for (int n = 0; n < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals]; n++) {
                    Trigno.Channel chan = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate],
                        Trigno.channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, RmsMode);
                    chan.Name = "EMG";
                    chan.Type = Trigno.ChannelTypes.EMG;
                    chan.Unit = "V";
                    chan.MinValue = -0.0055;
                    chan.MaxValue = 0.0055;
                    chan.chanIndex = nextChanIndex++;
                    Chans.Add(chan);
                }
            }

            // Impedance channels are created inactive and hidden, but they still take a chanIndex
            // and a place in Chans, so every later channel's position shifts by their count.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_1] > 0) {
                for (int n = 0; n < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_1]; n++) {
                    Trigno.channelTrignoEMG impchannel = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_1],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_1],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_1],
                        Trigno.channelTrignoEMG.OpType.None, dio_2 ? 3 : 0,
                         sensorType, RmsMode);
                    impchannel.Type = Trigno.ChannelTypes.EMG;
                    impchannel.Unit = "V";
                    impchannel.Active = false;
                    impchannel.HideFromUser = true;
                    impchannel.Name = "Impedence";
                    impchannel.MinValue = -0.0055;
                    impchannel.MaxValue = 0.0055;
                    impchannel.chanIndex = nextChanIndex++;
                    Chans.Add(impchannel);
                }
            }

            // Third EMG-type group, labelled "EMG.C"; it is built like the primary group.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_2] > 0) {
                for (int n = 0; n < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_2]; n++) {
                    Trigno.channelTrignoEMG chan = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_2],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_2],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_2],
                        Trigno.channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, RmsMode);
                    chan.Name = "EMG.C";
                    chan.Type = Trigno.ChannelTypes.EMG;
                    chan.MinValue = -0.0055;
                    chan.MaxValue = 0.0055;
                    chan.Unit = "V";
                    chan.chanIndex = nextChanIndex++;
                    Chans.Add(chan);
                }
            }

            // Fourth EMG-type group, labelled "EMG.D".
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_3] > 0) {
                for (int n = 0; n < myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Num_Mux_Signals_3]; n++) {
                    Trigno.channelTrignoEMG chan = new Trigno.channelTrignoEMG(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_3],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_3],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Op_Update_Rate_3],
                        Trigno.channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, RmsMode);
                    chan.Name = "EMG.D";
                    chan.Type = Trigno.ChannelTypes.EMG;
                    chan.MinValue = -0.0055;
                    chan.MaxValue = 0.0055;
                    chan.Unit = "V";
                    chan.chanIndex = nextChanIndex++;
                    Chans.Add(chan);
                }
            }

            // Always three accelerometer channels, whatever the mux count; modes above 7 use
            // ChannelTrignoImAcc and modes 7 or below use ChannelTrignoLegacyAcc.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4] > 0) {
                if (SensorSamplingMode > 7) {
                    for (int n = 0; n < 3; n++) {

                        Trigno.ChannelTrignoImAcc chan = new Trigno.ChannelTrignoImAcc(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4]);
                        chan.Name = "ACC." + Axis[n + 1];
                        chan.Type = Trigno.ChannelTypes.ACC;
                        chan.Unit = "g";
                        double range = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4];
                        // The default plot range is 1.5 times the configured range; for example a
                        // Range_4 of 16 gives -24 to 24 g.
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = nextChanIndex++;
                        Chans.Add(chan);
                    }
                } else {
                    for (int n = 0; n < 3; n++) {
                        Trigno.ChannelTrignoLegacyAcc chan = new Trigno.ChannelTrignoLegacyAcc(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_4],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4]);
                        chan.Name = "ACC." + Axis[n + 1];
                        chan.Type = Trigno.ChannelTypes.ACC;
                        chan.Unit = "g";
                        double range = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_4];
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = nextChanIndex++;
                        Chans.Add(chan);
                    }
                }
            }

            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_5] > 0) {
                // The mode test is reversed from the accelerometer's: modes 7 or below get the
                // unsigned gyroscope class, higher modes the signed one. The range again spans 1.5
                // times Range_5, so 2000 gives -3000 to 3000.
                if (SensorSamplingMode <= 7) {
                    for (int n = 0; n < 3; n++) {
                        Trigno.ChannelTrignoImGyroUnsigned chan = new Trigno.ChannelTrignoImGyroUnsigned(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_5],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5]);
                        chan.Name = "GYRO." + Axis[n + 1];
                        chan.Type = Trigno.ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        double range = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5];
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = nextChanIndex++;
                        Chans.Add(chan);
                    }
                } else {
                    for (int n = 0; n < 3; n++) {
                        Trigno.ChannelTrignoImGyro chan = new Trigno.ChannelTrignoImGyro(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_5],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                        myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5]);
                        chan.Name = "GYRO." + Axis[n + 1];
                        chan.Type = Trigno.ChannelTypes.GYRO;
                        chan.Unit = "°/s";
                        double range = myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Range_5];
                        chan.MinValue = -1 * range * 1.5;
                        chan.MaxValue = range * 1.5;
                        chan.chanIndex = nextChanIndex++;
                        Chans.Add(chan);
                    }
                }
            }

            // Magnetometer channels take no range attribute; their default plot range is fixed at
            // -2000 to 2000 uT.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_6] > 0) {
                for (int n = 0; n < 3; n++) {
                    Trigno.ChannelTrignoImMagnetometer chan = new Trigno.ChannelTrignoImMagnetometer(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_6],
                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Size_Per_Axis_6]);
                    chan.Name = "MAG." + Axis[n + 1];
                    chan.Type = Trigno.ChannelTypes.MAG;
                    chan.Unit = "uT";
                    chan.MinValue = -2000;
                    chan.MaxValue = 2000;
                    chan.chanIndex = nextChanIndex++;
                    Chans.Add(chan);
                }

            }
            // Four quaternion channels followed by one accuracy channel. With PryEnabled the first
            // three are labelled Pitch, Roll and Yaw in degrees and the fourth, "ORIENT.Z", is
            // hidden and inactive; otherwise they are ORIENT.W, X, Y and Z in the range -2 to 2.
            if (myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_7] > 0) {

                for (int n = 0; n < 4; n++) {
                    Trigno.ChannelTrignoImOf chan = new Trigno.ChannelTrignoImOf(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_7],
                    myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Element_Size_7], "Q");
                    if (PryEnabled) {
                        chan.MinValue = -180;
                        chan.MaxValue = 180;
                        chan.Type = Trigno.ChannelTypes.ORIENTATION;
                        chan.Unit = "°";
                        switch (n) {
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
                                chan.Name = "ORIENT." + Axis[n];
                                chan.Active = false;
                                chan.HideFromUser = true;
                                break;
                        }
                    } else {
                        chan.MinValue = -2;
                        chan.MaxValue = 2;
                        chan.Name = "ORIENT." + Axis[n];
                        chan.Type = Trigno.ChannelTypes.ORIENTATION;
                        chan.Unit = "Q";
                    }
                    chan.chanIndex = nextChanIndex++;
                    Chans.Add(chan);

                }


                // The accuracy channel is built with half of Element_Size_7 and is always hidden
                // and inactive.
                Trigno.ChannelTrignoImOfAccuracy ch = new Trigno.ChannelTrignoImOfAccuracy(myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Sample_Rate_7],
                myConfig.Attributes[Trigno.AvantiConfig.RfDictionary.Element_Size_7]/2, "Qa");
                ch.Name = "ORIENTATION ACCURACY";
                ch.Type = Trigno.ChannelTypes.ACCURACY;
                ch.Unit = "Qa";
                ch.MinValue = -5;
                ch.MaxValue = 5;
                ch.Active = false;
                ch.HideFromUser = true;
                ch.chanIndex = nextChanIndex++;
                Chans.Add(ch);
                
            }
            // byteUsed is a running bit offset into the frame. Each sample spans SampleSize bits,
            // with start byte and bit taken from offset / 8 and offset % 8 and the end from the
            // last bit used. For example, 12-bit samples from offset 0 give byte 0 bit 0 to byte 1
            // bit 3, and the next starts at byte 1 bit 4.
            int byteUsed = 0, slotNum = 0,
                indexGyro=0, numAccChans=0,
                Accstart=-1, Gyrostart=-1, Orstart=-1, PryUsed=0;
            // slotNum advances once per channel, so it equals the channel's position in Chans; EMG
            // and magnetometer boundaries use it directly.
            foreach (Trigno.Channel chan in Chans) {
                // Impedance channels are also channelTrignoEMG, so they get boundaries here even
                // though they are hidden.
                if (chan is Trigno.channelTrignoEMG || chan is Trigno.ChannelTrignoLegacyAnalog) {
                    for (int k = 0; k < chan.SamplesPerFrame; k++) {
                        int byteStart = byteUsed / 8;
                        int bitStart = byteUsed % 8;
                        byteUsed += chan.SampleSize;
                        int byteEnd = (byteUsed - 1) / 8;
                        int bitEnd = (byteUsed - 1) % 8;
                        if (RmsMode) mBoundary.Add(new Trigno.ByteBoundary(byteStart, bitStart, byteEnd, bitEnd, chan.SampleSize, Trigno.NativeSize.QuadraticMean, Trigno.NativeOffset.ArithmeticMean, slotNum));
                        else mBoundary.Add(new Trigno.ByteBoundary(byteStart, bitStart, byteEnd, bitEnd, chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.EMG, slotNum));
                    }
                }
                // Accstart holds the slot of the first accelerometer channel. The sample counter
                // runs across all accelerometer samples, so the slot cycles as Accstart + count %
                // 3; with Accstart 2, the first, second and third samples map to slots 2, 3 and 4,
                // and the fourth maps back to 2.
                if (chan is Trigno.ChannelTrignoImAcc || chan is Trigno.ChannelTrignoLegacyAcc) {
                    if (Accstart == -1) Accstart = slotNum;
                    for (int k = 0; k < chan.SamplesPerFrame; k++) {
                        int byteStart = byteUsed / 8;
                        int bitStart = byteUsed % 8;

                        byteUsed += chan.SampleSize;

                        int byteEnd = (byteUsed-1) / 8;
                        int bitEnd = (byteUsed - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(byteStart, bitStart, byteEnd, bitEnd, chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, numAccChans % 3 + Accstart));
                        numAccChans++;
                    }
                }
                // Gyroscope samples cycle through slots from Gyrostart in the same way as the
                // accelerometer.
                if (chan is Trigno.ChannelTrignoImGyro || chan is Trigno.ChannelTrignoImGyroUnsigned) {
                    if (Gyrostart == -1) Gyrostart = slotNum;
                    for (int k = 0; k < chan.SamplesPerFrame; k++) {
                        int byteStart = byteUsed / 8;
                        int bitStart = byteUsed % 8;

                        byteUsed += chan.SampleSize;

                        int byteEnd = (byteUsed - 1) / 8;

                        int bitEnd = (byteUsed - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(byteStart, bitStart, byteEnd, bitEnd, chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, indexGyro % 3 + Gyrostart));
                        indexGyro++;
                    }
                }
                if (chan is Trigno.ChannelTrignoImMagnetometer) {
                    for (int k = 0; k < chan.SamplesPerFrame; k++) {
                        int byteStart = byteUsed / 8;
                        int bitStart = byteUsed % 8;

                        byteUsed += chan.SampleSize;

                        int byteEnd = (byteUsed - 1) / 8;
                        int bitEnd = (byteUsed - 1) % 8; 
                        mBoundary.Add(new Trigno.ByteBoundary(byteStart, bitStart, byteEnd, bitEnd, chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, slotNum));
                    }
                }
                // Only the first orientation channel passes this test. For each of its samples it
                // lays out all four quaternion components in slots Orstart to Orstart + 3, then a
                // 16-bit field in slot Orstart + 4, which is the accuracy channel's position. The
                // other three quaternion channels add nothing because Orstart is already set.
                if (chan is Trigno.ChannelTrignoImOf && Orstart == -1) {
                    Orstart = slotNum;                    
                    for (int k = 0; k < chan.SamplesPerFrame; k++) {
                        PryUsed = 0;
                        for (int i = 0; i < 4; i++) {
                            int byteStart = byteUsed / 8;
                            int bitStart = byteUsed % 8;

                            byteUsed += chan.SampleSize;

                            int byteEnd = (byteUsed - 1) / 8;
                            int bitEnd = (byteUsed - 1) % 8;

                            mBoundary.Add(new Trigno.ByteBoundary(byteStart, bitStart, byteEnd, bitEnd, chan.SampleSize, Trigno.NativeSize.QuadraticMean, Trigno.NativeOffset.ArithmeticMean, PryUsed + Orstart));
                            PryUsed++;
                        }

                        int byteStarta = byteUsed / 8;
                        int bitStarta = byteUsed % 8;

                        byteUsed += 16;

                        int byteEnda = (byteUsed - 1) / 8;
                        int bitEnda = (byteUsed - 1) % 8;
                        mBoundary.Add(new Trigno.ByteBoundary(byteStarta, bitStarta, byteEnda, bitEnda, chan.SampleSize, Trigno.NativeSize.EMG, Trigno.NativeOffset.ArithmeticMean, PryUsed + Orstart));

                    }
                }
                // Incremented for every channel, including those that add no boundary, so slot
                // numbers stay equal to positions in Chans.
                slotNum++;
            }

            // Matches the number of channels created, hidden ones included.
            return Chans.Count;
        }
        /// <summary>
        /// index counts only active channels, so hidden impedance and orientation channels are
        /// skipped; an index past the last active channel throws ArgumentOutOfRangeException from
        /// the list indexer. units is always "V", and the method returns true whenever it does not
        /// throw.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum) {
            List<Trigno.Channel> temp = Chans.Where(x => x.Active == true).ToList();

            units = "V";
            name = SensorTrignoUtilities.FormatStringForChannelName(temp[index].Name, "", sensNum, false);

            return true;
        }
        #endregion
        #endregion 

        #region Implementation of ISnapInEMG
        /// <summary>
        /// Explicit implementation; code reaches it by casting to IEMGSnapIn, as ConstructMe does.
        /// </summary>
        SnapInDescription IEMGSnapIn.Description {
            get { return mDescription; }
        }
        #endregion

		/// <summary>
		/// Passes straight through to the shared utility list.
		/// </summary>
		public override Utilities.StringList GetMatchingFilterList() {
			return SensorTrignoUtilities.GetMatchingFilterList();
		}
		public override Utilities.StringList GetMatchingSubsystemList() {
			return SensorTrignoUtilities.GetMatchingSubsystemList();
		}
		/// <summary>
		/// Fixed table by position, independent of Chans: 0 is Volts, 1 to 3 g, 4 to 6 deg/sec, 7
		/// to 9 uT, and any other index "??".
		/// </summary>
		public override string GetBareUnits(int chanIdx) {
            switch (chanIdx) {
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
        public override string Units(DF.ChannelBase chan) {
            // A null channel reports the first channel's unit; otherwise OwnedCDPDs maps the
            // channel to its index in Chans.
            if (chan == null) return Chans[0].Unit.ToString();
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }
        /// <summary>
        /// Uses the same index mapping as Units and returns the same full unit string.
        /// </summary>
        public override string UnitsShort(DF.ChannelBase chan) {
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }


        /// <summary>
        /// Should be only called for the ones that have already been created and have non-zero colors
        /// </summary>
        public override Color ColorForChannel(int chanIdx) {
            // The color comes only from ColorFamily and the index, not from the channel's type.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }
		public override void UpdateInputChanExternalGain(InputBlockChannel chan) {
            // The gain is looked up by the channel's index among owned channels, combined with the
            // current mode and dio flags.
            int whichChan = OwnedCDPDs.FindIndexGivenChan(chan);
			chan.ExternalGain = GetGain(SensorSamplingMode, whichChan, dio_1, dio_2, dio_3);
		}
        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset) {
            // chanIdx indexes Chans directly, hidden channels included, unlike
            // GetChannelNameByIndex; an EMG channel gives -0.0055 to 0.0055.
            min = Chans[chanIdx].MinValue;
            max = Chans[chanIdx].MaxValue;
            return true;
        }
		/// <summary>
		/// Allocation checking is delegated to the shared utilities.
		/// </summary>
		public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan) {
			return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
		}

        /// <summary>
        /// mode and the three flags are not used; the result depends only on chan, via the
        /// single-argument overload.
        /// </summary>
        public override float GetGain(int mode, int chan, bool d0, bool d1, bool d2) {
            return GetGain(chan);
        }
    }
}

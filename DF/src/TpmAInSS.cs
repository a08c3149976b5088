/*
 * Runs a 16-pod monitor base as an analog input subsystem with 73 fixed channels: 64 pod channels
 * in groups of four, three internal accelerometer axes and six GPS values. ConfigChannelsAndCDS
 * creates the channels. AllocResources runs SetupChannelList, which picks sample rates, sets pod
 * pins and builds the mask, buffers and filters that PopulateRunInfo, StartSS and
 * ReadPendingFrames use, so it has to run before them. StartSS starts a background thread that
 * calls ReadPendingFrames every few hundred milliseconds. Each call drains frames from the TPM
 * object into one array per enabled stream, hands them on and advances CurrentTime. StopSS sets a
 * flag that the thread sees at its next check.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using NationalInstruments.Analysis.Dsp.Filters;

using Utilities;
using TPMSupport;

namespace DF
{
    /// <summary>
    /// Acts as its own time provider and as the only subsystem it can give start and stop triggers
    /// to.
    /// </summary>
    public class TpmAInSS : AnalogInputSubsystemBase, ITimeProvider, IStartTriggerProvider, IStopTriggerProvider
    {
        #region Protected and private memvers
        /// <summary>
        /// Static, so the check for another program holding the base runs only for the first
        /// instance created in this process, and later constructions skip it.
        /// </summary>
        private static bool runOnce = false;

        private Thread mReadThread;
        /// <summary>
        /// The reader loop runs until this is true. StartSS clears it before starting the thread,
        /// and StopSS sets it.
        /// </summary>
        private bool mReadThreadExiting;
        private TPM m_hwControl;

        private bool mAskForSync = true;

        /// <summary>
        /// Number of configured pod channels (hardware channels 1-64). It sizes mFrameData, lenData
        /// and the first block of the Data arrays in ReadPendingFrames.
        /// </summary>
        private int mChannelCount;  
        /// <summary>
        /// True when the controller rate was exactly 2000 Hz in SetupChannelList. ReadPendingFrames
        /// clears it when GetDataloggerData returns true.
        /// </summary>
        private bool mUpsampling;
        private bool mOldFirmware;
        /// <summary>
        /// Holds one lowpass filter per mask position up to the rounded-up pod limit. The filters
        /// exist only when upsampling, and StartSS resets them so each run begins from a fresh
        /// filter state.
        /// </summary>
        private IirFilterBase[] filterUpsample;
        private bool mUseGps;
        /// <summary>
        /// Is 0 when no internal accelerometer channel is configured, otherwise the sensor's
        /// CurrentMode plus one, so mode 0 (2g) becomes 1 and still counts as enabled.
        /// </summary>
        private int mInternalAccMode;

        /// <summary>
        /// Holds one flag per pod slot, with the index equal to hardware channel minus 1, for 64 in
        /// all. Config receives the mask and its length divided by 4, which is 16 pods.
        /// </summary>
        private bool[] mChannelMask;
        public static string DeviceName = "Trigno Personal Monitor";

        private bool mStartTrigger;
        private bool mStopTrigger;
        /// <summary>
        /// Holds one frame list per configured pod channel, in the order the TPM object fills them.
        /// The lists are emptied after every batch and also on every paused read.
        /// </summary>
        private List<Frame>[] mFrameData;
        private List<Frame> mGpsData;
        private List<AccFrame> mAccData;

        private bool mUseDataloggerData;

        private LineDetector mLineDetector;
        /// <summary>
        /// Has one entry per configured channel of this subsystem, in InternalChannelList order: 1
        /// for rates above 1000 Hz, else 0. ReadPendingFrames indexes it by pod-channel position to
        /// choose which arrays to upsample.
        /// </summary>
        private List<int> activeChannels;

        static Logger logger = new Logger("TpmInputSS");
        #endregion

        #region Properties
        /// <summary>
        /// Hides the base member and returns the TPM instance that OpenSubsystem creates.
        /// </summary>
        public new TPM HWControl
        {
            get
            {
                return m_hwControl;
            }
        }

        public bool AskForSync
        {
            get { return mAskForSync; }
            set { mAskForSync = value; }
        }

        #endregion

        #region Constructor and Destruct
        /// <summary>
        /// Trigno PM.  Only one instance at a time.
        /// </summary>
        /// <param name="inOwnerBlock"></param>
        public TpmAInSS(DFBlockBase inOwnerBlock)
            : base(EDFChannelDataType.eTimeSeries, inOwnerBlock)
        {
            SubsystemType = EInputSubsystemType.eHardwareAin;

            mDeviceName = "Trigno PM";

            
            // Throws before any connection is opened if another program already talks to the base.
            // This check only happens on the first construction.
            if (!runOnce && TPM.InstanceRunning())
            {
                throw new TpmSSException("Did not load Trigno PM hardware.  Another program is already communicating with the base.");
            }
            runOnce = true;

            // OpenSubsystem connects and sets mNumAvailableChannels, which ConnectedSensorType and
            // ConfigChannelsAndCDS rely on.
            OpenSubsystem();
        }

        /// <summary>
        /// Close resources
        /// </summary>
        public override void ReleaseResources()
        {
            base.ReleaseResources();

            // Monitor mode is stopped and the status window closed before disconnecting. During a
            // refresh, Disconnect receives false.
            if (m_hwControl != null)
            {
                m_hwControl.StopMonitorMode();
                m_hwControl.CloseStatusWindow();
                m_hwControl.Disconnect(!InRefresh);
            }
        }
        #endregion

        #region Public Interface (ITimeProvider)

        public override EDFInputChannelType InputChannelType
        {
            get
            {
                return mInputChannelType;
            }
            set
            {
                // The setter ignores the value given and always stores SingleEnded, the only type
                // this subsystem reports support for.
                mInputChannelType = EDFInputChannelType.SingleEnded;
            }
        }
        public override bool SupportsSingleEnded
        {
            get
            {
                return true;
            }
        }
        public override bool SupportsDifferential
        {
            get
            {
                return false;
            }
        }

        public override Tuple<Type, object>[] ConnectedSensorType
        {
            get
            {
                // The array is sized to mNumAvailableChannels (73). Entries 64-66 are the internal
                // accelerometer axes, and entries 67-72 are filled only when the base reports GPS,
                // so otherwise they stay null.
                Tuple<Type,object>[] retType = new Tuple<Type, object>[mNumAvailableChannels];

                // EMG channels
                for (int x = 0; x < 16 * 4; x++)
                {
                    // Each group of four entries shares one pod, because x/4 picks the pod:
                    // entries 4 to 7 all query pod 1's sensor type, while x itself is the index
                    // among all 64.
                    retType[x] = new Tuple<Type, object>(SensorBase.GetTrignoSensorType(x, m_hwControl.GetSensorType(x/4), 0), m_hwControl.GetSensorType(x/4));
                }
                // Internal accelerometer
                retType[64] = new Tuple<Type, object>(typeof(SensorTpmAcc), null);
                retType[65] = new Tuple<Type, object>(typeof(SensorTpmAcc), null);
                retType[66] = new Tuple<Type, object>(typeof(SensorTpmAcc), null);
                // GPS
                if (m_hwControl.GetGPSStatus() > 0) {
                    retType[67] = new Tuple<Type, object>(typeof(SensorGPS), null);
                    retType[68] = new Tuple<Type, object>(typeof(SensorGPS), null);
                    retType[69] = new Tuple<Type, object>(typeof(SensorGPS), null);
                    retType[70] = new Tuple<Type, object>(typeof(SensorGPS), null);
                    retType[71] = new Tuple<Type, object>(typeof(SensorGPS), null);
                    retType[72] = new Tuple<Type, object>(typeof(SensorGPS), null);
                }
                
                return retType;
            }
        }
        private bool mLastClippingState;
        public override bool ClippingState
        {
            get
            {
                // mLineDetector is created in StartSS, so this property relies on a run having
                // started. The cached value is updated whenever it differs, so the result always
                // equals the detector's current answer.
                bool tmpState = mLineDetector.HasClipping();
                if (tmpState != mLastClippingState)
                {
                    mLastClippingState = tmpState;
                }
                return mLastClippingState;
            }
        }

        private bool mLastLineState;
        public override bool LineState
        {
            get
            {
                // Follows the same pattern as ClippingState: it reads the detector that StartSS
                // creates, and the value returned is always the detector's current line-noise
                // answer.
                bool tmpState = mLineDetector.HasLineNoise();
                if (tmpState != mLastLineState)
                {
                    mLastLineState = tmpState;
                }
                return mLastLineState;
            }
        }
		
		public override bool SupportsSmartSensors
        {
            get
            {
                return true;
            }
        }
		#endregion

        #region Protected and private methods

        private void OpenSubsystem()
        {
            // Goes through the property setter, which forces SingleEnded whatever is passed.
            InputChannelType = EDFInputChannelType.SingleEnded;

            // Open conneciton to base
            m_hwControl = new TPM();
            // The handler is attached before Init, so any disconnect raised while connecting
            // already reaches it.
            m_hwControl.DeviceDisconnected += m_hwControl_DeviceDisconnected;
            // Init receives the owner block's refresh flag.
            m_hwControl.Init(((DFInputBlock)OwnerBlock).InRefresh, true);

            // Number of channels equals the number of pods. Current VC package only has capacity for 16, and UI to go with that.
            // Last accelerometer is port 15, software says 64 channels.
            int NUM_PORTS = 16;

            
            // 16 pods times 4 slots gives 64 pod channels. Then come 3 internal accelerometer axes
            // (hardware 65-67) and 6 GPS values (hardware 68-73), 73 in all.
            mNumAvailableChannels = NUM_PORTS * 4 + 3 + 6;
        }

        /// <summary>
        /// Because this is device/thread that is automatically doing stuff, if the user is in the middle of doing something, such as selecting
        /// which kind of sensor is plugged in, what will ultimately happen when we call the function is a throw of an argument exception, as the 
        /// setup gets messed up.  Therefore, we will not even allow the disconnect to proceed unless we catch.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_hwControl_DeviceDisconnected(object sender, TPM.DisconnectedEventArgs e)
        {
            // A user-requested disconnect is ignored. An internal one rebuilds the hardware
            // subsystem list, and a hardware disconnect removes this subsystem from that list. Any
            // other reason does nothing.
            if (e.DisconnectReason == TPM.DisconnectedEventArgs.Reason.UserRequested)
            {
                return;
            }

            if (e.DisconnectReason == TPM.DisconnectedEventArgs.Reason.ProgramInternal)
            {
                DFController.Get().DFHardwareInputBlock.RefreshSubsystemList(null);
            }
            else if (e.DisconnectReason == TPM.DisconnectedEventArgs.Reason.HardwareDisconnect)
            {
                // Remove item from input device menu
                DFController.Get().DFHardwareInputBlock.SubsystemList.Remove(this);
            }

        }

        private void SetupChannelList()
        {
            // Tracks the highest zero-based mask index used by a pod channel, and is later rounded
            // up to whole pods.
            int multiChMax = 0;

            mChannelCount = 0;
            mUpsampling = false;
            filterUpsample = null;
            mUseGps = false;
            mInternalAccMode = 0;

            // The first pass counts pod channels and notes GPS and internal accelerometer use. If
            // several accelerometer channels are configured, the last one's mode is kept.
            foreach (InputBlockChannel tpmChannel in MyConfiguredChannels())
            {
                // Channel numbers <= 64 are EMG channels
                if (tpmChannel.HardwareChannel <= 64)
                {
                    mChannelCount++;
                    multiChMax = Math.Max(multiChMax, tpmChannel.HardwareChannel - 1);
                }

                // Check for GPS and Internal Acc Modes
                SensorBase tpmSensor = tpmChannel.OwnerCDPs[0].Sensor;
                if (tpmSensor is SensorGPS) {
                    mUseGps = true;
                }
                else if (tpmSensor is SensorTpmAcc)
                {
                    mInternalAccMode = tpmSensor.CurrentMode+1;
                }
            }

            // The buffers are rebuilt on every setup, so a run starts empty and sized to the
            // current channel set.
            mFrameData = new List<Frame>[mChannelCount];
            for (int x = 0; x < mChannelCount; x++)
            {
                mFrameData[x] = new List<Frame>();
            }
            mGpsData = new List<Frame>();
            mAccData = new List<AccFrame>();

            // Rounds up to whole pods. For example, index 5 gives (5/4+1)*4 = 8, which covers
            // pods 1 and 2. The mask itself covers all 16 pods, as the TPM reads it.
            multiChMax = (multiChMax / 4 + 1) * 4;
            mChannelMask = new bool[16 * 4];
            for (int x = 0; x < multiChMax; x++)
            {
                mChannelMask[x] = false;
            }
            foreach (InputBlockChannel tpmChannel in MyConfiguredChannels())
            {
                if (tpmChannel.HardwareChannel <= 64) {
                    mChannelMask[tpmChannel.HardwareChannel - 1] = true;
                }
            }

            bool HighSampleRate = false;
            bool LowSampleRate = false;
            // Indices 0, 4, 8 and so on are the first slot of each pod (hardware 1, 5, 9, named
            // EMG). Any such slot in use raises the high-rate flag.
            for (int ch = 0; ch < multiChMax; ch += 4)
            {
                HighSampleRate |= mChannelMask[ch];     // Any EMG/ACC
            }
            // The other three slots of each pod (named ACC X/Y/Z) raise the low-rate flag.
            // Example: with only hardware channel 6, multiChMax is 8 and mask[5] is true, so High
            // is false and Low is true, and the rate becomes 148.148 Hz.
            for (int ch = 0; ch < multiChMax; ch++)
            {
                if ((ch)%4!=0) LowSampleRate |= mChannelMask[ch]; // Any EMG
            }

            // Check for upsampling mode
            if (DFController.Get().SampleRate == 2000) {
                mUpsampling = true;
            }

            // A first-slot channel sets the high rate, or keeps 2000 when upsampling. Otherwise
            // any other pod slot or the internal accelerometer sets 148.148 Hz, and otherwise GPS
            // alone sets 1 Hz. With none of these, the rate is left unchanged.
            if (HighSampleRate)
            {
                if (!mUpsampling)
                    DFController.Get().SampleRate = 1925.92592592592593;
                else
                    DFController.Get().SampleRate = 2000;
            }
            else if (LowSampleRate || mInternalAccMode > 0)
            {
                DFController.Get().SampleRate = 148.148148148148148;
            }
            else if (mUseGps)
            {
                DFController.Get().SampleRate = 1;
            }
            
            // The subsystem rate is the controller rate chosen above, and ReadPendingFrames
            // divides by it when it advances time.
            this.PerChannelSampleRate = DFController.Get().SampleRate;

            double perSSMax = 0;

            // Also sort out which channels are operating at which rates, so we can sync them.
            foreach (InputBlockChannel tpmChannel in MyConfiguredChannels())
            {
                // Channels 1-64 follow from above.
                if (tpmChannel.HardwareChannel <= 64)
                {
                    // Hardware channel modulo 4 picks the slot. Channel 5 gives 1, the first slot,
                    // which runs at the controller rate. Channels 6, 7 and 8 give 2, 3 and 0 and
                    // run at 148.148 Hz.
                    int x = tpmChannel.HardwareChannel%4;
                    switch (x) {
                        case 1:
                            tpmChannel.PerChannelSampleRate = DFController.Get().SampleRate;
                            break;
                        case 0:
                        case 2:
                        case 3:
                            tpmChannel.PerChannelSampleRate = 148.148148148148148;
                            break;
                    }
                    tpmChannel.RequestedPerChannelSampleRate = DFController.Get().SampleRate;
                    perSSMax = Math.Max(tpmChannel.PerChannelSampleRate, perSSMax);
                    DFController.Get().SampleRate = perSSMax;
                }
                // Internal ACC
                else if (tpmChannel.HardwareChannel > 64 && tpmChannel.HardwareChannel < 68)
                {
                    // Internal accelerometer axes (hardware 65-67) always run at the low rate.
                    tpmChannel.PerChannelSampleRate = 148.148148148148148;
                    tpmChannel.RequestedPerChannelSampleRate = 148.148148148148148;
                }
                // GPS
                else if (tpmChannel.HardwareChannel >= 68)
                {
                    // GPS channels (hardware 68 and up) deliver one value per GPS frame, recorded
                    // as 1 Hz.
                    tpmChannel.PerChannelSampleRate = 1;
                    tpmChannel.RequestedPerChannelSampleRate = DFController.Get().SampleRate;
                }
            }


            if (mUpsampling)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eInfo, "Data is being upsampled to 2000 Hz.  Actual rate 1926 Hz.");
                // There is one filter per mask index up to multiChMax, which is never below
                // mChannelCount, so indexing by pod-channel position stays in range. The arguments
                // are order 4, a 2000 Hz sample rate and a 950 Hz cutoff.
                filterUpsample = new ButterworthLowpassFilter[multiChMax];
                for (int x = 0; x < multiChMax; x++) {
                    filterUpsample[x] = new ButterworthLowpassFilter(4, 2000, 950);
                }
            }

            // Each non-accelerometer sensor ORs its bits for its pod into these two masks, and the
            // combined masks go to the hardware in one call after the loop.
            ushort setPins = 0;
            ushort clrPins = 0;

            // Based on sensors, lets all digital pins appropriately.
            foreach (InputBlockChannel tpmChannel in MyConfiguredChannels())
            {
                // endpt is the zero-based pod index: hardware channels 5 to 8 all give 1.
                SensorBase tpmSensor = tpmChannel.OwnerCDPs[0].Sensor;
                // This could be an accelerometer, a EMG, etc.
                // Just pass off to the Sensor to do what it needs.
                int endpt = (int)Math.Floor((tpmChannel.HardwareChannel - 1.0) / 4.0);
                // Internal accelerometer channels set no pins. Their mode instead picks the
                // ExternalGain applied to the channel, and an unknown mode leaves the gain
                // unchanged.
                if (tpmSensor is SensorTpmAcc)
                {
                    switch (tpmSensor.CurrentMode)
                    {
                        case 0: // 2g
                            tpmChannel.ExternalGain = 0.8;
                            break;
                        case 1: // 6g
                            tpmChannel.ExternalGain = 0.363;
                            break;
                        case 2: // 16g
                            tpmChannel.ExternalGain = 0.200;
                            break;
                        case 3: // 16g, aggressive damping
                            tpmChannel.ExternalGain = 0.0985;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    tpmSensor.ConfigTrignoDigitalPinsForTpm(tpmChannel, endpt, ref setPins, ref clrPins);
                }
            }

            // Set all the digital IO pins in a batch.
            m_hwControl.SetDigitalIOPins(setPins, clrPins);

        }        

        #region Base Overrides

        public override void OneTimeInitSS()
        {
            base.OneTimeInitSS();

            Name = DeviceName;
            this.Description = "Stream data from Evrelix Trigno Personal Monitor system";
        }

        /// <summary>
        /// With this set, Start and Stop are not sent to the base, and the reader polls every 500
        /// ms. Frames come from GetDataloggerData, and the end-of-run checks are skipped.
        /// </summary>
        public void UseDataloggerData(bool use) {
            mUseDataloggerData = use;
            m_hwControl.UsingDataloggerData = use;
        }

        /// <summary>
        /// Update the internal lists of channels (and sensor data sources indirectly)
        /// </summary>
        public override void ConfigChannelsAndCDS()
        {
            // Appends 73 data source and channel pairs in hardware order: pods, then internal
            // accelerometer, then GPS.
            base.ConfigChannelsAndCDS();

            // Create the CDSs first, and in order
            for (int hwChanNumber = 0; hwChanNumber < 64; hwChanNumber++)
            {
                TpmCDS cds = new TpmCDS(OwnerBlock);
                cds.OwnerSS = this;

                int zeroBasedChanNum = hwChanNumber;
                // (hw+1)%4 gives the slot. For hwChanNumber 5, 6%4 is 2, which is ACC X, and the
                // pod is ceil(6/4) = 2, so the name is "TPM ACC X 2".
                switch ((hwChanNumber + 1) % 4)
                {
                    case 1:
                        cds.Name = "TPM EMG " + ((int)Math.Ceiling((zeroBasedChanNum + 1) / 4.0)).ToString() + " (data source)";
                        break;
                    case 2:
                        cds.Name = "TPM ACC X " + ((int)Math.Ceiling((zeroBasedChanNum + 1) / 4.0)).ToString() + " (data source)";
                        break;
                    case 3:
                        cds.Name = "TPM ACC Y " + ((int)Math.Ceiling((zeroBasedChanNum + 1) / 4.0)).ToString() + " (data source)";
                        break;
                    case 0:
                        cds.Name = "TPM ACC Z " + ((int)Math.Ceiling((zeroBasedChanNum + 1) / 4.0)).ToString() + " (data source)";
                        break;
                }              

                // Pod sources span plus or minus 1.65, matching the channel range set below.
                cds.MinY = -1.65f;
                cds.MaxY = 1.65f;


                cds.MinMaxCalculationType = EMinMaxCalculation.eFromHardware;
                OwnerBlock.InternalCDSList.Add(cds);


                TrignoAnalogInputBlockChannel bc = new TrignoAnalogInputBlockChannel(this);

                // Description and InternalChannelIdentifier use the zero-based index, while
                // HardwareChannel is one-based, so index 5 is hardware channel 6.
                bc.Description = "Channel " + zeroBasedChanNum + " on " + DeviceName;


                bc.Creator = EChannelCreator.eSourceChan;
                bc.Enabled = true;
                bc.Configured = true;
                bc.ExternalGain = 1.0;
                bc.ExternalOffset = 0;
                bc.FlowType = EChannelFlowType.eContinuous;

                bc.HardwareChannel = hwChanNumber + 1;

                bc.InternalGain = 1;
                bc.InternalOffset = 0;
                bc.LocalChannelDataSource = cds;
                bc.InternalChannelIdentifier = DeviceName + " Ch" + hwChanNumber.ToString();

                switch ((hwChanNumber+1)%4) {
                    case 1:
                        bc.Name = "TPM EMG " + ((int)Math.Ceiling((bc.HardwareChannel) / 4.0)).ToString();
                        break;
                    case 2:
                        bc.Name = "TPM ACC X " + ((int)Math.Ceiling((bc.HardwareChannel) / 4.0)).ToString();
                        break;
                    case 3:
                        bc.Name = "TPM ACC Y " + ((int)Math.Ceiling((bc.HardwareChannel) / 4.0)).ToString();
                        break;
                    case 0:
                        bc.Name = "TPM ACC Z " + ((int)Math.Ceiling((bc.HardwareChannel) / 4.0)).ToString();
                        break;
                }
               
                // Number is the list count before Add, so these channels are numbered
                // consecutively after any already present.
                bc.Number = OwnerBlock.InternalChannelList.Count;
                bc.SourceChannel = null;
                bc.Type = EDFChannelDataType.eTimeSeries;


                bc.RangeMin = -1.65;
                bc.RangeMax = 1.65;

                // -1 marks the rate as unset until SetupChannelList assigns rates to configured
                // channels.
                bc.PerChannelSampleRate = -1;
                bc.RequestedPerChannelSampleRate = -1;

                bc.OriginChannel = bc;

                OwnerBlock.InternalChannelList.Add(bc);
            }
            // Internal Acc
            for (int hwChanNumber = 64; hwChanNumber < (64 + 3); hwChanNumber++)
            {
                TpmCDS cds = new TpmCDS(OwnerBlock);
                cds.OwnerSS = this;

                int zeroBasedChanNum = hwChanNumber;

                // (hw-64)%3 maps indices 64, 65 and 66 to X, Y and Z.
                switch ((hwChanNumber - 64) % 3)
                {
                    case 0:
                        cds.Name = "TPM Internal ACC X " + " (data source)";
                        break;
                    case 1:
                        cds.Name = "TPM Internal ACC Y " + " (data source)";
                        break;
                    case 2:
                        cds.Name = "TPM Internal ACC Z " + " (data source)";
                        break;
                }

                cds.MinY = -1.65f;
                cds.MaxY = 1.65f;


                cds.MinMaxCalculationType = EMinMaxCalculation.eFromHardware;
                OwnerBlock.InternalCDSList.Add(cds);


                TrignoAnalogInputBlockChannel bc = new TrignoAnalogInputBlockChannel(this);

                bc.Description = "Channel " + zeroBasedChanNum + " on " + DeviceName;


                bc.Creator = EChannelCreator.eSourceChan;
                bc.Enabled = true;
                bc.Configured = true;
                bc.ExternalGain = 1.0;
                bc.ExternalOffset = 0;
                bc.FlowType = EChannelFlowType.eContinuous;

                bc.HardwareChannel = hwChanNumber + 1;

                bc.InternalGain = 1;
                bc.InternalOffset = 0;
                bc.LocalChannelDataSource = cds;
                bc.InternalChannelIdentifier = DeviceName + " Ch" + hwChanNumber.ToString();

                switch ((hwChanNumber - 64) % 3)
                {
                    case 0:
                        bc.Name = "TPM Internal ACC X ";
                        break;
                    case 1:
                        bc.Name = "TPM Internal ACC Y ";
                        break;
                    case 2:
                        bc.Name = "TPM Internal ACC Z ";
                        break;
                }

                bc.Number = OwnerBlock.InternalChannelList.Count;
                bc.SourceChannel = null;
                bc.Type = EDFChannelDataType.eTimeSeries;


                bc.RangeMin = -1.65;
                bc.RangeMax = 1.65;

                bc.PerChannelSampleRate = -1;
                bc.RequestedPerChannelSampleRate = -1;

                bc.OriginChannel = bc;

                OwnerBlock.InternalChannelList.Add(bc);
            }
            // GPS
            for (int hwChanNumber = 67; hwChanNumber < mNumAvailableChannels; hwChanNumber++)
            {
                // This loop runs from index 67 to mNumAvailableChannels (73), giving six GPS
                // values whose source and channel ranges are set per value.
                TpmCDS cds = new TpmCDS(OwnerBlock);
                cds.OwnerSS = this;

                int zeroBasedChanNum = hwChanNumber;

                switch (hwChanNumber - 67)
                {
                    case 0:
                        cds.Name = "Latitude" + " (data source)";
                        cds.MinY = -90f;
                        cds.MaxY = 90f;
                        break;
                    case 1:
                        cds.Name = "Longitude" + " (data source)";
                        cds.MinY = -180f;
                        cds.MaxY = 180f;
                        break;
                    case 2:
                        cds.Name = "Altitude" + " (data source)";
                        cds.MinY = -1000f;
                        cds.MaxY = 15000f;
                        break;
                    case 3:
                        cds.Name = "Error (Lat.)" + " (data source)";
                        cds.MinY = -90f;
                        cds.MaxY = 90f;
                        break;
                    case 4:
                        cds.Name = "Error (Long.)" + " (data source)";
                        cds.MinY = -180f;
                        cds.MaxY = 180f;
                        break;
                    case 5:
                        cds.Name = "Error (Alt.)" + " (data source)";
                        cds.MinY = -1000f;
                        cds.MaxY = 15000f;
                        break;
                }


                cds.MinMaxCalculationType = EMinMaxCalculation.eFromHardware;
                OwnerBlock.InternalCDSList.Add(cds);


                // GPS uses the plain analog channel type, not the pod channel type.
                AnalogInputBlockChannel bc = new AnalogInputBlockChannel(this);

                bc.Description = "Channel " + zeroBasedChanNum + " on " + DeviceName;


                bc.Creator = EChannelCreator.eSourceChan;
                bc.Enabled = true;
                bc.Configured = true;
                bc.ExternalGain = 1.0;
                bc.ExternalOffset = 0;
                bc.FlowType = EChannelFlowType.eContinuous;

                bc.HardwareChannel = hwChanNumber + 1;

                bc.InternalGain = 1;
                bc.InternalOffset = 0;
                bc.LocalChannelDataSource = cds;
                bc.InternalChannelIdentifier = DeviceName + " Ch" + hwChanNumber.ToString();

                switch (hwChanNumber - 67)
                {
                    case 0:
                        bc.Name = "Latitude";
                        bc.RangeMin = -90;
                        bc.RangeMax = 90;
                        break;
                    case 1:
                        bc.Name = "Longitude";
                        bc.RangeMin = -180;
                        bc.RangeMax = 180;
                        break;
                    case 2:
                        bc.Name = "Altitude";
                        bc.RangeMin = -1000;
                        bc.RangeMax = 15000;
                        break;
                    case 3:
                        bc.Name = "Error (Lat.)";
                        bc.RangeMin = -90;
                        bc.RangeMax = 90;
                        break;
                    case 4:
                        bc.Name = "Error (Long.)";
                        bc.RangeMin = -180;
                        bc.RangeMax = 180;
                        break;
                    case 5:
                        bc.Name = "Error (Alt.)";
                        bc.RangeMin = -1000;
                        bc.RangeMax = 15000;
                        break;
                }                

                bc.Number = OwnerBlock.InternalChannelList.Count;
                bc.SourceChannel = null;
                bc.Type = EDFChannelDataType.eTimeSeries;


                

                bc.PerChannelSampleRate = -1;
                bc.RequestedPerChannelSampleRate = -1;

                bc.OriginChannel = bc;

                OwnerBlock.InternalChannelList.Add(bc);
            }

        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Allocate resources for a subsystem
        /// </summary>
        public override void AllocResources()
        {
            // Must run before PopulateRunInfo and StartSS, since it creates the mask, buffers and
            // filters they read.
            SetupChannelList();
        }

        public override DFChannelList AllocChannels(int inCount, int inStartingChannel, SensorBase forSensor)
        {
            // Any other sensor type raises an exception before channels are assigned.
            if (!forSensor.IsTrignoSensorType() && !(forSensor is SensorUserDefined) && !(forSensor is SensorGPS) && !(forSensor is SensorTpmAcc))
            {
                throw new Exception("The Trigno Personal Monitor subsystem can only contain Trigno sensors.");
            }
            // The GPS channels follow the 16 pods and the internal accelerometer.
            if (forSensor is SensorGPS)
                inStartingChannel = Math.Max(inStartingChannel, 68);
            // Example: a GPS request starting at 1 is moved to 68, the first GPS hardware channel
            // number.
            return base.AllocChannels(inCount, inStartingChannel, forSensor);
        }

        /// <summary>
        /// Call just prior to Start the actual subsystem.  During this call you should put your software into the running state,
        /// but return without actually taking any wake-worthy actions that would make the software run for real.  Typically,
        /// your subsystem will poll for a Trigger in the Start call.  It should not, use its callbacks or start asynchronous
        /// software or hardware to actual start running utnil ProceedWithStart is called.
        /// </summary>
        public override void StartSS()
        {
            // pod counts every configured channel of this subsystem, not only pod channels. With
            // none, the method returns without calling base.StartSS, starting the thread or
            // starting the base.
            int pod = 0;
            activeChannels = new List<int>();
            foreach (ChannelBase channelBase in OwnerBlock.InternalChannelList)
            {
                InputBlockChannel inputChannel = (InputBlockChannel)channelBase;
                if (inputChannel.Configured && inputChannel.OwnerSubsystem == this) pod++;
                // Entries follow InternalChannelList order, which ConfigChannelsAndCDS fills in
                // hardware order.
                if (inputChannel.Configured && inputChannel.OwnerSubsystem == this && inputChannel.PerChannelSampleRate > 1000)
                {
                    activeChannels.Add(1);
                }
                else if (inputChannel.Configured && inputChannel.OwnerSubsystem == this)
                {
                    activeChannels.Add(0);
                }
            }
            if (pod == 0) return;

            // A new detector per run drops the line and clipping state of the previous run.
            mLineDetector = new LineDetector();
            if (mUpsampling) {
                foreach (IirFilterBase filter in filterUpsample) {
                    filter.Reset();
                }
            }

            base.StartSS();

            // Time is reset before the reader thread starts, because ReadPendingFrames only adds
            // to it.
            CurrentTime = Utilities.SampleTime.Zero;
            mReadThreadExiting = false;
            mReadThread = new Thread(readThread);
            // As a background thread it does not keep the process alive on exit.
            mReadThread.IsBackground = true;
            mReadThread.Priority = ThreadPriority.AboveNormal;
            mReadThread.Name = "TpmDataReader";
            mReadThread.Start();

            DFController.Get().FirstAvailableDateTime = new TimeImagerInfo(mPerChannelSampleRate, DateTime.Now);

            if (!mUseDataloggerData)
            {
                // The base is started only after the reader thread exists. With datalogger data,
                // no start is sent.
                m_hwControl.Start();
            }
        }

        public override void StopSS()
        {
            base.StopSS();

            // The thread is not joined. It leaves after its current sleep, and any read that is
            // under way discards its frames once it sees the flag.
            mReadThreadExiting = true;

            // Clears the shared line and clipping readouts when the run stops.
            LowerAppReadout.Get().LineClippingReadout.Line = false;
            LowerAppReadout.Get().LineClippingReadout.Clipping = false;

            if (!mUseDataloggerData)
            {
                m_hwControl.Stop();
            }
        }

        #endregion

        #region Thread related        
        private void readThread()
        {
            // The first poll comes one second after the thread starts.
            Thread.Sleep(1000);

            Stopwatch timer = new Stopwatch();

            while (!mReadThreadExiting)
            {
                // Stopping the timer here measures the previous read, because it was restarted
                // just before ReadPendingFrames. On the first pass it was never started, so it
                // reads 0.
                timer.Stop();
                long sleeptime ;

                // The period shrinks by the time the read took: Typical with a 40 ms read sleeps
                // 110 ms. A read longer than the period gives a negative value and no sleep.
                switch (DFController.Get().TimeVisible)
                {
                    case DFController.EFuzzyTimeInterval.Huge:
                        sleeptime = 600 - timer.ElapsedMilliseconds;
                        break;

                    case DFController.EFuzzyTimeInterval.Long:
                        sleeptime = 300 - timer.ElapsedMilliseconds;
                        break;

                    default:
                    case DFController.EFuzzyTimeInterval.Typical:
                        sleeptime = 150 - timer.ElapsedMilliseconds;
                        break;

                    case DFController.EFuzzyTimeInterval.Tiny:
                        sleeptime = 100 - timer.ElapsedMilliseconds;
                        break;
                }

                if (mUseDataloggerData)
                {
                    // Datalogger replay polls every 500 ms whatever the visible span or read time.
                    sleeptime = 500;
                }
                

                if (sleeptime >= 0)
                {
                    Thread.Sleep((int)sleeptime);
                }

                timer.Reset();
                timer.Start();

                // Checked again after the sleep, so no read starts once StopSS has set the flag.
                if (!mReadThreadExiting)
                {
                    ReadPendingFrames();
                }

            }
        }

        /// <summary>
        /// Call refresh on the devices to check for any new data and update the pods in the software.
        /// </summary>
        public void ReadPendingFrames()
        {


            // While paused or stopping, frames are still pulled from the TPM object and then
            // dropped, so they are not delivered later.
            if (DFController.Get().IsPaused || mReadThreadExiting) {
                // Call polling functions, and then ignore the results
                m_hwControl.GetData(mFrameData);
                m_hwControl.GetGPSData(mGpsData);
                m_hwControl.GetACCData(mAccData);

                // Clear EMG data.  GPS and Internal ACC can be discarded until the mode changes in the UI.
                foreach (List<Frame> frameData in mFrameData) {
                    frameData.Clear();
                }
                mGpsData.Clear();
                mAccData.Clear();

                return;
            }


            bool stopNow = false;

            if (!mUseDataloggerData)
            {
                // A false result from any poll sets stopNow, and || then skips the later polls.
                // The stop itself happens at the end, after this batch is delivered.
                stopNow = !m_hwControl.GetData(mFrameData);
                stopNow = stopNow || !m_hwControl.GetGPSData(mGpsData);
                stopNow = stopNow || !m_hwControl.GetACCData(mAccData);

            } else {
                // A single call fills both pod and accelerometer buffers. A true result turns
                // upsampling off for the rest of the run.
                mOldFirmware = m_hwControl.GetDataloggerData(mFrameData, mAccData);
                if (mOldFirmware) {
                    mUpsampling = false;
                }
            }

            // lenData[ch] is the sample total over all frames of pod channel ch, and longest is
            // their maximum. Frames of 27 and 27 on one channel and 27 on another give 54 and 27,
            // so longest is 54.
            int[] lenData = new int[mChannelCount];
            int longest = 0;
            for (int ch = 0; ch < mChannelCount; ch++)
            {
                foreach (Frame frame in mFrameData[ch])
                {
                    lenData[ch] += frame.data.Length;
                }
                longest = Math.Max(longest, lenData[ch]);
            }
            // Returns early when there is no data for any enabled stream. Frames already fetched
            // stay in mFrameData, mAccData and mGpsData and go out with the next batch.
            if ((longest == 0 && mInternalAccMode == 0 && !mUseGps) ||
                (mAccData.Count == 0 && mInternalAccMode > 0) ||
                (mGpsData.Count == 0 && mUseGps)
                ) return;

            // Receiving data clears the controller's waiting-for-trigger state.
            DFController.Get().WaitingForTrigger = false;

            // Note, using inputscan, so can have empty data.
            float[][] Data;
            // Pod channels come first, then 3 accelerometer axes if enabled, then 6 GPS values if
            // enabled. Two pod channels with both extras give 11 arrays: 0-1 for pods, 2-4 for the
            // accelerometer and 5-10 for GPS.
            Data = new float[mChannelCount + (mInternalAccMode > 0 ? 3 : 0) + (mUseGps ? 6 : 0)][];

            
            for (int ch = 0; ch < mChannelCount; ch++) {
                Data[ch] = new float[lenData[ch]];
                int i = 0;
                foreach (Frame frame in mFrameData[ch]) {
                    for (int j = 0; j < frame.data.Length; j++) {
                        // The TPM gives the pods' samples in volts already.
                        Data[ch][i + j] = frame.data[j];
                    }
                    i += frame.data.Length;
                }

                // Only full-rate channels (activeChannels 1) go through the filter, and
                // UpsampleEMG's result replaces the raw array.
                if (mUpsampling && activeChannels[ch] == 1) {
                    Data[ch] = TPM.UpsampleEMG(Data[ch],filterUpsample[ch], activeChannels[ch]);
                }
            }


            // Each axis array is sized from axis 0's frame lengths, so all three axes need the
            // same sample count in every frame.
            int accSampleCount = 0;
            if (mInternalAccMode > 0) {
                foreach (AccFrame afr in mAccData) {
                    accSampleCount += afr.data[0].Length;
                }
                for (int j = 0; j < (mInternalAccMode > 0 ? 3 : 0); j++) {
                    Data[j + mChannelCount] = new float[accSampleCount];
                    int ctr = 0;
                    foreach (AccFrame afr in mAccData) {
                        for (int k = 0; k < afr.data[j].Length; k++) {
                            // Scales raw 16-bit counts to 0-3.3 V: 65535 gives 3.3, and 32768
                            // gives about 1.65.
                            Data[j + mChannelCount][ctr + k] = (float)afr.data[j][k] * 3.3f / 65535.0f;
                        }
                        ctr += afr.data[j].Length;
                    }
                }
            }
            // Each GPS frame yields one sample per value. frame.data[j] becomes output j, in the
            // same order as the six GPS channels.
            for (int j = 0; j < (mUseGps ? 6 : 0); j++) {
                Data[j + mChannelCount + (mInternalAccMode > 0 ? 3 : 0)] = new float[mGpsData.Count];
                int ctr = 0;
                foreach (Frame frame in mGpsData) {
                    Data[j + mChannelCount + (mInternalAccMode > 0 ? 3 : 0)][ctr] = (float)frame.data[j];
                    ctr++;
                }
            }


            // Trying to clear these doesn't seem to have much of an impact
            // For this device, still a lot of memory allocation going on
            // Probably that's getting these things from the device
            // And maybe GC costs.  Don't know.  It's fast enough.
            foreach (List<Frame> frameData in mFrameData)
            {
                // Pod buffers are cleared before handing on, while GPS and accelerometer lists are
                // cleared only after the time advance, because mGpsData.Count is still read there.
                frameData.Clear();
            }

            // Hands all stream arrays to the base class in one call.
            HandleInputBufferDone(Data);


            // We don't have a callback for each SS to know it's advanced the time, so we will advance the time of the ss, 
            // then manually populate the data buffers
            if (longest > 0)
            {
                // Time advances by the longest pod batch, times controller rate over subsystem
                // rate. When those two rates are equal, 54 samples advance time by 54. Without pod
                // data, the accelerometer count is used, then the GPS count.
                CurrentTime += new Utilities.SampleTime(longest * (DFController.Get().SampleRate / PerChannelSampleRate));
            }
            else if (mInternalAccMode > 0)
            {
                CurrentTime += new Utilities.SampleTime(accSampleCount * (DFController.Get().SampleRate / PerChannelSampleRate));
            }
            else if (mUseGps)
            {
                CurrentTime += new Utilities.SampleTime(mGpsData.Count * (DFController.Get().SampleRate / PerChannelSampleRate));
            }
            mGpsData.Clear();
            mAccData.Clear();


            // Listeners are told the new time only after the batch has been handed on.
            DFController.Get().RaiseTimeAdvancedRunning(this, CurrentTime);

            // Only live runs stop themselves, either when the time passes LastAvailableTime or
            // after a failed poll.
            if (!mUseDataloggerData)
            {
                // Also, since we only synch on this cycle, we will check to see if time is up here, too.  
                if (CurrentTime > DFController.Get().LastAvailableTime)
                {
                    DFController.Get().StopDF();
                }

                if (stopNow)
                {
                    DFController.Get().StopDF();
                }
            }
        }
        #endregion

        #endregion

        #region ITimeProvider Members

        public void TimeProviderName()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IStartTriggerProvider Members

        public override void PopulateRunInfo()
        {
            mStartTrigger = false;
            mStopTrigger = false;
            base.PopulateRunInfo();
            bool connected;

            if (PerChannelSampleRate < 300)
            {
                // Config receives the pod channel count, the pod count (64/4 = 16), the mask, both
                // trigger flags, GPS use, the accelerometer mode and whether the run is live.
                connected = m_hwControl.Config((short)mChannelCount, this.mChannelMask.Length / 4, this.mChannelMask, mStartTrigger, mStopTrigger, mUseGps, mInternalAccMode, !mUseDataloggerData);
            }
            else
            {
                connected = m_hwControl.Config((short)mChannelCount, this.mChannelMask.Length / 4, this.mChannelMask, mStartTrigger, mStopTrigger, mUseGps, mInternalAccMode, !mUseDataloggerData);
            }

            // A false result from Config is reported as a cancelled session and ends setup with
            // TpmSSException.
            if (!connected)
            {
                throw new TpmSSException("User cancelled recording session.");
            }

        }
        public string StartTriggerProviderName()
        {
            return Name + " (start trigger)";
        }
        public bool CanProvideStartTriggerFor(InputSubsystemBase ss)
        {
            // Triggers are offered only to this subsystem itself.
            return ss == this;
        }
        public bool SetupStartTrigger(InputSubsystemBase ssToTrigger)
        {
            if (ssToTrigger != this)
                return false;

            mStartTrigger = true;
            return true;
        }

        #endregion

        #region IStopTriggerProvider Members

        public string StopTriggerProviderName()
        {
            return Name + " (stop trigger)";
        }
        public bool CanProvideStopTriggerFor(InputSubsystemBase ss)
        {
            return ss == this;
        }
        public bool SetupStopTrigger(InputSubsystemBase ssToTrigger)
        {
            if (ssToTrigger != this)
                return false;
            // A stop trigger is accepted only after a start trigger has been set up.
            if (!mStartTrigger)
                return false;

            mStopTrigger = true;
            return true;
        }

        #endregion
    }
}

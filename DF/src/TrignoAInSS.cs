/*
 * Streams sensor data from the connected bases through a WS instance as an analog input subsystem.
 * Construction counts bases and available channels, ConfigChannelsAndCDS builds 400 starter
 * channels per base, and AllocResources runs SetupChannelList, which collects the distinct
 * configured sensors and sets each channel's rate, digital pins and gain, plus the 2000 Hz
 * upsampling filters when needed. StartSS launches a background thread that repeatedly calls
 * ReadPendingFrames. That method parses raw frames per sensor slot, may upsample, may convert
 * quaternions to roll, pitch and yaw, and passes packed per-channel arrays to
 * HandleInputBufferDone before advancing CurrentTime. StopSS sets a flag that the thread polls,
 * and the class also acts as its own start and stop trigger provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using DF.Trigno;
using NationalInstruments.Analysis.Dsp.Filters;
using Utilities;

namespace DF
{
    public class TrignoAInSS : AnalogInputSubsystemBase, ITimeProvider, IStartTriggerProvider, IStopTriggerProvider {
        /// <summary>
        /// The background reader created by StartSS; a reader thread keeps looping only while it is
        /// still the thread stored here, so starting a new one retires the old.
        /// </summary>
        private System.Threading.Thread mReadThread;
        /// <summary>
        /// Set by StopSS and polled by readThread and ReadPendingFrames to end reading and discard
        /// pending frames.
        /// </summary>
        private bool mReadThreadExiting;

        public TrignoAInSS(DFBlockBase inOwnerBlock)
            : base(EDFChannelDataType.eTimeSeries, inOwnerBlock) {
            SubsystemType = EInputSubsystemType.eHardwareAin;
            mDeviceName = "Trigno";
            // runOnce is static, so only the first construction in the process checks
            // WS.InstanceRunning; later constructions skip the check even if that first one threw.
            if (!runOnce && WS.InstanceRunning()) {
                throw new TrignoSSException("Did not load Trigno hardware.  Another program is already communicating with the base.");
            }
            runOnce = true;
            OpenSubsystem();
            m_hwControl.ReportSensorUsageInfo();
        }

        /// <summary>
        /// Base resources are released first, then the WS calls run in order: StopBase, close the
        /// status window, write flash sensor data, save usage info. They are skipped when no WS
        /// instance was created.
        /// </summary>
        public override void ReleaseResources() {
            base.ReleaseResources();
            if (m_hwControl != null) {
                m_hwControl.StopBase();
                m_hwControl.CloseStatusWindow();
                m_hwControl.WriteFlashSensorData();
                m_hwControl.SaveSensorUsageInfo();
            }
        }

        private WS m_hwControl;
        public WS HWControl {
            get {
                return m_hwControl;
            }
        }

        /// <summary>
        /// True when the controller sample rate was 2000 at SetupChannelList time; it drives the
        /// per-channel rate choice and filter use in ReadPendingFrames.
        /// </summary>
        private bool mUpsampling;

        public override EDFInputChannelType InputChannelType {
            get {
                return mInputChannelType;
            }
            // The given value is ignored; the channel type is forced to SingleEnded, matching
            // SupportsDifferential returning false.
            set {
                mInputChannelType = EDFInputChannelType.SingleEnded;
            }
        }

        public override bool SupportsSingleEnded {
            get {
                return true;
            }
        }

        public override bool SupportsDifferential {
            get {
                return false;
            }
        }

        /// <summary>
        /// Each 25-channel block maps to one sensor slot (t = i / 25), and all 25 entries share one
        /// tuple. For example, with 50 available channels, entries 0-24 describe slot 0 and entries
        /// 25-49 describe slot 1.
        /// </summary>
        public override Tuple<Type, object>[] ConnectedSensorType {
            get {
                Tuple<Type, object>[] sensorTypes = new Tuple<Type, object>[mNumAvailableChannels];
                for (int i = 0; i < mNumAvailableChannels; i += MAX_CHANS_PER_SEN) {
                    int t = i / MAX_CHANS_PER_SEN;
                    Tuple<Type, object> type = new Tuple<Type, object>(SensorBase.GetTrignoSensorType(i, m_hwControl.GetSensorType(t), m_hwControl.GetSensorFirmware(t)), m_hwControl.GetSensorType(t));
                    for (int j = 0; j < MAX_CHANS_PER_SEN; j++) {
                        sensorTypes[i + j] = type;
                    }
                }
                return sensorTypes;
            }
        }
        public override bool SupportsSmartSensors {
            get {
                return true;
            }
        }

        private int mBaseCount;

        /// <summary>
        /// Channel count is the sum over bases of GetFlash(i) * 25. If WS reports
        /// needFirmwareUpdate, the method returns before Init and the count is left unchanged.
        /// </summary>
        private void OpenSubsystem() {
            InputChannelType = EDFInputChannelType.SingleEnded;
            mBaseCount = BaseComms.CountConnectedBases();
            m_hwControl = new WS();
            if (m_hwControl.needFirmwareUpdate) {
                return;
            }
            m_hwControl.Init();
            mNumAvailableChannels = 0;
            for (int i = 0; i < mBaseCount; i++) {
                // Two bases with 4 and 3 sensors give 4*25 + 3*25 = 175 channels; the standard
                // count tracks the running total.
                int numSensors = HWControl.GetFlash(i);
                mNumAvailableChannels += numSensors * MAX_CHANS_PER_SEN;
                mNumStandardChannels = mNumAvailableChannels;
            }
        }

        public const int MAX_CHANS_PER_SEN = 25;


        List<SensorBase> sensors;

        public bool needUpdate = false;

        /// <summary>
        /// Runs from AllocResources and rebuilds the sensor list from scratch, so a reconfiguration
        /// leaves no state from the previous run.
        /// </summary>
        private void SetupChannelList() {
            sensors = new List<SensorBase>();
            ConfiguredChannels = GetConfiguredChannelList();
            mUpsampling = false;
            filterUpsample = null;
            bool needSynch = false;
            mRealChannelCount = 0;//Count of real channels, not virtual sensor channels
            foreach (InputBlockChannel ch in MyConfiguredChannels()) {
                // The index walks ConfiguredChannels in step with the foreach, which relies on
                // both lists sharing the same order.
                InputBlockChannel bch = ConfiguredChannels[mRealChannelCount];
                SensorBase sensor = bch.OwnerCDPs[0].Sensor;
                if (bch == sensor.OwnedCDPDs[0].IChan) {
                    needSynch = needSynch || sensor.OwnedCDPDs[0].IChan.Allocated;
                }
                sensors.Add(sensor);
                mRealChannelCount++;
            }

            // Several configured channels can belong to one sensor, so each sensor would otherwise
            // appear once per channel.
            IEnumerable<SensorBase> uniqueSensors = sensors.Distinct();//interesting, we got duplicate sensors without this.
            sensors = uniqueSensors.ToList();
            mActiveChansCount = sensors.Sum(x => x.Chans.Where(y => y.Active).Count());


            // This total sizes the upsampling filter array, one filter per sensor channel, whether
            // or not the channel is EMG or analog.
            int totalNumberChannels = sensors.Sum(sensor => sensor.NumChannels);

            // if samplerate is 2000, then we need to upsample where appropriate
            mUpsampling = (DFController.Get().SampleRate == 2000);

            // Rate per channel is SamplesPerFrame / 0.0135; 27 samples per frame gives 2000 Hz.
            // When upsampling, EMG and analog channels are forced to 2000 and other channels keep
            // the computed rate.
            double maxPerChannelSampleRate = 0;
            foreach (SensorBase sensor in sensors) {
                if (sensor is SensorTrignoMaize) {
                    for (int i = 0; i < sensor.OwnedCDPDs.Count; i++) {
                        if (!mUpsampling)
                            sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate = sensor.Chans[i].SamplesPerFrame / 0.0135;
                        else if (sensor.Chans[i].Type == ChannelTypes.ANALOG || sensor.Chans[i].Type == ChannelTypes.EMG)
                            sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate = 2000;
                        else
                            sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate = sensor.Chans[i].SamplesPerFrame / 0.0135;
                        sensor.OwnedCDPDs[i].IChan.RequestedPerChannelSampleRate = sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate;
                        maxPerChannelSampleRate = Math.Max(sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate, maxPerChannelSampleRate);
                    }
                }
                else {
                    for (int i = 0; i < sensor.OwnedCDPDs.Count; i++) {
                        if (!mUpsampling)
                            sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate = sensor.Chans[i].SamplesPerFrame / 0.0135;
                        else if (sensor.Chans[i].Type == ChannelTypes.ANALOG || sensor.Chans[i].Type == ChannelTypes.EMG)
                            sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate = 2000;
                        else
                            sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate = sensor.Chans[i].SamplesPerFrame / 0.0135;
                        sensor.OwnedCDPDs[i].IChan.RequestedPerChannelSampleRate = sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate;
                        maxPerChannelSampleRate = Math.Max(sensor.OwnedCDPDs[i].IChan.PerChannelSampleRate, maxPerChannelSampleRate);
                    }
                }
            }

            // The controller rate and this subsystem's rate both become the fastest channel rate,
            // which ReadPendingFrames later uses when advancing time.
            DFController.Get().SampleRate = PerChannelSampleRate = maxPerChannelSampleRate;
            if (mUpsampling) {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eQuery, "Data is being upsampled to 2000 Hz.");
                // Each filter is a 4th-order Butterworth lowpass built for 2000 Hz sampling with a
                // 950 Hz cutoff.
                filterUpsample = new ButterworthLowpassFilter[totalNumberChannels];
                for (int i = 0; i < totalNumberChannels; i++) {
                    filterUpsample[i] = new ButterworthLowpassFilter(4, 2000, 950);
                }
            }

            // One pin mask and one direction mask per base; ConfigTrignoDigitalPins accumulates
            // each channel's bits into its base's entries by reference before they are sent per
            // base.
            ushort[] allDigitalChannels = new ushort[mBaseCount];
            ushort[] allDirectionChannels = new ushort[mBaseCount];
            for (int i = 0; i < sensors.Count; i++) {

                int j = 0;

                foreach (CDPDescription cdpd in sensors[i].OwnedCDPDs) {
                    // Second-base hardware channels are numbered above 400. For example, channel
                    // 427 gives base 1, offset 27 and slot 27 / 25 = 1.
                    int pbase = (cdpd.IChan.HardwareChannel > 400) ? 1 : 0;
                    int offset = cdpd.IChan.HardwareChannel;
                    if (pbase == 1) {
                        offset -= 400;
                    }
                    int slot = offset / MAX_CHANS_PER_SEN;
                    ((SensorTrigno)sensors[i]).ConfigTrignoDigitalPins(cdpd.IChan, slot, ref allDigitalChannels[pbase], ref allDirectionChannels[pbase]);
                    // The gain comes from the sensor channel at the same position as the CDP
                    // description, so OwnedCDPDs and Chans are assumed to line up.
                    cdpd.IChan.ExternalGain = sensors[i].Chans[j++].scaleFactor;
                }
            }
            for (int i = 0; i < allDigitalChannels.Length; i++) {
                m_hwControl.SetDigitalIOPins(i, allDigitalChannels[i], allDirectionChannels[i]);
            }
            // Only the first entry of the settings list is used, and it is applied with index 0
            // only.
            WSSettings o = Trigno.WSSettingsManager.Get().Settings[0];
            m_hwControl.SetAoFields(0, o.AoHf, o.AoLf1, o.AoLf2, o.AoLf3);

            foreach (SensorBase sensor in sensors) {
                // Numbering is 1-based from the first hardware channel. Hardware channel 51 gives
                // p = 50 and Number 50 / 25 + 1 = 3. A user-defined sensor also adds a tenth per
                // channel inside the slot, so p = 52 gives 2 + 0.2 + 1 = 3.2.
                int p = sensor.OwnedCDPDs[0].IChan.HardwareChannel - 1;
                sensor.Number = (sensor is SensorUserDefined)?(p / MAX_CHANS_PER_SEN + (p % MAX_CHANS_PER_SEN) * .1):(p / MAX_CHANS_PER_SEN);
                sensor.Number = sensor.Number + 1;
            }
        }

        public override void OneTimeInitSS() {
            base.OneTimeInitSS();
            // The label depends only on how many bases OpenSubsystem counted; any count other than
            // 1 or 2 falls through to the generic name.
            if (mBaseCount == 1) {
                Name = "Trigno Wireless System";
                Description = "Stream data from Evrelix Trigno systems";
            }
            else if (mBaseCount == 2) {
                Name = "Tandem Trigno Wireless System";
                Description = "Stream data from two Evrelix Trigno systems in tandem";
            }
            else {
                Name = "Unknown Trigno Wireless System";
                Description = "Stream data from Evrelix Trigno systems";
            }
        }

        /// <summary>
        /// Builds 400 channels for the first base, and another 400 when more than 400 are
        /// available. Each channel gets its own TrignoCDS and is marked configured at full range of
        /// -1.65 to 1.65.
        /// </summary>
        public override void ConfigChannelsAndCDS() {
            base.ConfigChannelsAndCDS();
            int numHwTypes = 1;
            if (mNumAvailableChannels > 400) {
                numHwTypes = 2;
            }
            for (int j = 0; j < numHwTypes; j++) {
                for (int i = 0; i < 400; i++) {
                    TrignoCDS cds = new TrignoCDS(OwnerBlock);
                    cds.OwnerSS = this;
                    // k is the global index across bases, while i stays local to the base.
                    int k = i;
                    if (j > 0) {
                        k = i + (400) * j;
                    }

                    // The name gives the 1-based sensor slot and the channel within it. For
                    // example, k = 26 gives "CHAN 2.1", and base 1 with i = 0 gives k = 400 and
                    // "CHAN 17.0".
                    cds.Name = "CHAN " + (int)(Math.Ceiling((k + 1) / 25.0)) + "." + (i % MAX_CHANS_PER_SEN) + " (data source)";
                    cds.MinY = -1.65f;
                    cds.MaxY = 1.65f;
                    cds.MinMaxCalculationType = EMinMaxCalculation.eFromHardware;
                    OwnerBlock.InternalCDSList.Add(cds);

                    AnalogInputBlockChannel ich = new AnalogInputBlockChannel(this);
                    ich.Description = "Channel " + k + " on " + DeviceName;
                    ich.Creator = EChannelCreator.eSourceChan;
                    ich.Enabled = true;
                    ich.Configured = true; // starter channels are always configured as seen on sysview
                    ich.ExternalGain = 1;
                    ich.ExternalOffset = 0;
                    ich.FlowType = EChannelFlowType.eContinuous;
                    // Hardware channels are 1-based, and the second base is shifted by 25 * 16 =
                    // 400, so its first channel is 401, the value SetupChannelList tests with ">
                    // 400".
                    ich.HardwareChannel = i + 1 + (j * MAX_CHANS_PER_SEN * 16);
                    ich.InternalGain = 1;
                    ich.InternalOffset = 0;
                    ich.LocalChannelDataSource = cds;
                    ich.InternalChannelIdentifier = DeviceName + " Ch" + k;
                    ich.Name = "CHAN " + (int)(Math.Ceiling((k + 1) / 25.0)) + "." + (i % MAX_CHANS_PER_SEN);
                    ich.Number = OwnerBlock.InternalChannelList.Count;
                    ich.SourceChannel = null;
                    ich.Type = EDFChannelDataType.eTimeSeries;
                    ich.RangeMin = -1.65;
                    ich.RangeMax = 1.65;
                    // Rates of -1 act as placeholders until SetupChannelList assigns the real
                    // per-channel rate.
                    ich.PerChannelSampleRate = -1;
                    ich.RequestedPerChannelSampleRate = -1;
                    ich.OriginChannel = ich;
                    OwnerBlock.InternalChannelList.Add(ich);
                }
            }
        }

        public override string ToString() {
            return Name;
        }

        public override void AllocResources() {
            SetupChannelList();
        }

        public override DFChannelList AllocChannels(int inCount, int inStartingChannel, SensorBase forSensor) {
            // User-defined sensors are the only non-Trigno type allowed; every other type throws
            // before any channel is allocated.
            if (!forSensor.IsTrignoSensorType() && !(forSensor is SensorUserDefined)) {
                throw new Exception("The Trigno subsystem can only contain Trigno sensors.");
            }

            return base.AllocChannels(inCount, inStartingChannel, forSensor);
        }

        /// <summary>
        /// Shared across instances so the running-instance check in the constructor happens once
        /// per process.
        /// </summary>
        static bool runOnce = false;

        static Logger logger = new Logger("TrignoInputSS");

        public override void StartSS() {
            // Before we do anything, do we have any sensors enabled?  If not, we should just return without even trying.

            int numEnabledChannels = 0;
            foreach (ChannelBase cb in OwnerBlock.InternalChannelList) {
                InputBlockChannel ch = cb as InputBlockChannel;
                if (ch.Configured && ch.OwnerSubsystem == this) // this check is necessary for DAQ cards that have multiple SS
                {
                    numEnabledChannels++;
                }
            }
            if (numEnabledChannels == 0) {
                return;
            }

            // Filter state is cleared so samples from a previous run do not feed into the new one.
            if (mUpsampling) {
                foreach (IirFilterBase filter in filterUpsample) {
                    filter.Reset();
                }
            }
            base.StartSS();
            // Time restarts at zero and the exit flag is cleared before the thread starts, so the
            // new reader does not stop immediately.
            CurrentTime = SampleTime.Zero;
            mReadThreadExiting = false;

            mReadThread = new System.Threading.Thread(new System.Threading.ThreadStart(readThread));
            mReadThread.IsBackground = true;
            mReadThread.Priority = System.Threading.ThreadPriority.AboveNormal;
            mReadThread.Name = "TrignoDataReader";
            mReadThread.Start();

            // The reader is already running, but it sleeps one second before its first read, so
            // the base is started within that window.
            DFController.Get().FirstAvailableDateTime = new TimeImagerInfo(mPerChannelSampleRate, DateTime.Now);

            m_hwControl.Start();
        }

        public override void StopSS() {
            base.StopSS();
            // The flag makes the reader loop end on its next check; StopBase then keeps a pending
            // read from blocking it, and the base returns to monitor mode.
            mReadThreadExiting = true;
            // The read thread might be pended on a read, so kill the base
            LowerAppReadout.Get().LineClippingReadout.Line = false;
            LowerAppReadout.Get().LineClippingReadout.Clipping = false;
            m_hwControl.StopBase();
            m_hwControl.StartMonitorMode();
        }

        private void readThread() {
            // The initial one-second delay gives StartSS time to start the base before the first
            // read.
            System.Threading.Thread.Sleep(1000);
            System.Threading.Thread me = System.Threading.Thread.CurrentThread;

            System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
            // The loop aims at a fixed period that depends on the visible time span: 600, 300, 100
            // or 150 ms. Time spent in the previous read is subtracted, so a 40 ms read in the
            // default case leaves a 110 ms sleep, and a read longer than the period skips the
            // sleep.
            while (!mReadThreadExiting && mReadThread == me) {
                s.Stop();
                long wait;
                switch (DFController.Get().TimeVisible) {
                    case DFController.EFuzzyTimeInterval.Huge:
                        wait = 600 - s.ElapsedMilliseconds;
                        break;

                    case DFController.EFuzzyTimeInterval.Long:
                        wait = 300 - s.ElapsedMilliseconds;
                        break;

                    case DFController.EFuzzyTimeInterval.Tiny:
                        wait = 100 - s.ElapsedMilliseconds;
                        break;

                    default:
                        wait = 150 - s.ElapsedMilliseconds;
                        break;
                }
                if (wait > 0) {
                    System.Threading.Thread.Sleep((int)wait);
                }
                s.Reset();
                s.Start();
                // The flags are checked again after the sleep, so a stop that arrives during the
                // sleep does not trigger one more read.
                if (!mReadThreadExiting && mReadThread == me) {
                    ReadPendingFrames();
                }
            }
        }

        public void ReadPendingFrames() {
            // One frame list per slot index; sensorNum below indexes it directly.
            List<Frame>[] frameBuffers = new List<Frame>[128];

            for (int i = 0; i < frameBuffers.Length; i++) {
                frameBuffers[i] = new List<Frame>();
            }
            // While paused or stopping, pending frames are still read, then thrown away so they do
            // not pile up for later.
            if (DFController.Get().IsPaused || mReadThreadExiting) {
                // flush
                m_hwControl.GetRawData(frameBuffers, sensors);
                foreach (List<Frame> frameList in frameBuffers) {
                    frameList.Clear();
                }
                return;
            }
            // GetRawData returning false marks a stop trigger; the data is still processed, and
            // the run is stopped at the end.
            bool trigger = !m_hwControl.GetRawData(frameBuffers, sensors);
            int curSamples = 0;
            int filterIndex = 0;
            foreach (SensorBase sensor in sensors) {
                // The 0-based slot index comes from the sensor's first hardware channel. Slots
                // 0-15 belong to the first base and 16 and up to the second.
                int sensorNum = (sensor.OwnedCDPDs[0].IChan.HardwareChannel - 1) / MAX_CHANS_PER_SEN;
                // Slot 17, for example, comes from hardware channel 427 ((427 - 1) / 25 = 17) and
                // maps to base 1.
                int basenum = (sensorNum < 16) ? 0 : 1;
                m_hwControl.sensors[sensorNum].sensorNumber = sensorNum;
                if (sensor.IsMultiSlot && Math.Floor(sensorNum / (double)MAX_CHANS_PER_SEN) > 0) {
                    return;
                }
                // Each read replaces the sensor's per-channel sample lists, which the parse calls
                // then fill.
                sensor.mData = new List<List<float>>();
                foreach (Channel t in sensor.Chans) {
                    sensor.mData.Add(new List<float>());
                }
                int sensorSamples;
                if (sensor is SensorTrignoMaize) {
                    WS.ParseADSFrame(frameBuffers[sensorNum], sensor.mData, sensor, m_hwControl.trigger[basenum], sensor.SensorSamplingMode, out sensorSamples);
                }
                else {
                    WS.ParseFrame(frameBuffers[sensorNum], sensor.mData, sensor, m_hwControl.trigger[basenum], sensor.SensorSamplingMode, out sensorSamples);
                }
                // curSamples keeps the largest sample count of any sensor in this read; if every
                // sensor parsed zero samples, the method returns before any data or time is
                // posted.
                curSamples = Math.Max(curSamples, sensorSamples);
                if (mUpsampling) {
                    int i = 0;
                    foreach (Channel ch in sensor.Chans) {
                        if (ch.Type == ChannelTypes.EMG || ch.Type == ChannelTypes.ANALOG) {
                            // filterIndex runs across all sensors in list order, so each EMG or
                            // analog channel keeps using the same filter from read to read and its
                            // state carries over.
                            sensor.mData[i] = WS.UpsampleEMG(sensor.Chans[i].SamplesPerFrame, sensor.mData[i], filterUpsample[filterIndex++]);
                        }
                        i++;
                    }
                }
            }


            if (curSamples == 0) {
                return;
            }

            // Data has arrived, so the trigger wait is cleared on the hardware control, the
            // controller and the readout.
            m_hwControl.TriggerHandled();
            DFController.Get().WaitingForTrigger = false;
            LowerAppReadout.Get().waitingForTrigger = false;

            //create list of active channels from each sensor
            //we need this so we don't screw with indexes in the DF stuff
            float[][] activeData = new float[mNumAvailableChannels][];
            // fillCount packs only active outputs one after another; an array sized to all
            // available channels leaves unused entries null.
            int fillCount = 0;
            for (int i = 0; i < sensors.Count; i++) {
                bool hasSplotted = false;
                for (int j = 0; j < sensors[i].Chans.Count; j++) {
                    if (sensors[i].Chans[j].Active) {
                        // With orientation and PRY enabled, EMG channels are copied as they are.
                        // The first ImOf channel becomes three outputs, roll, pitch and yaw, and
                        // later ImOf channels add nothing.
                        if (sensors[i].OrientationEnabled && sensors[i].PryEnabled) {
                            if (sensors[i].Chans[j] is channelTrignoEMG) {
                                activeData[fillCount] = activeData[fillCount] = new float[sensors[i].mData[j].Count];
                                for (int k = 0; k < sensors[i].mData[j].Count; k++) {
                                    activeData[fillCount][k] = sensors[i].mData[j][k];
                                }
                                fillCount++;
                            }
                            else if (sensors[i].Chans[j] is ChannelTrignoImOf && !hasSplotted) {
                                activeData[fillCount] = new float[sensors[i].mData[j].Count];
                                activeData[fillCount + 1] = new float[sensors[i].mData[j].Count];
                                activeData[fillCount + 2] = new float[sensors[i].mData[j].Count];
                                //do SPLOT:
                                //pull out quaternion data
                                for (int k = 0; k < sensors[i].mData[j].Count; k++) {
                                    float quatW = sensors[i].mData[j][k];
                                    // Channels j to j+3 are read as W, X, Y, Z, with the vector
                                    // part negated. The identity quaternion (1, 0, 0, 0) gives m11
                                    // = m33 = 1 and the other terms 0, so roll, pitch and yaw are
                                    // all 0 degrees.
                                    float quatX = -sensors[i].mData[j + 1][k];
                                    float quatY = -sensors[i].mData[j + 2][k];
                                    float quatZ = -sensors[i].mData[j + 3][k];
                                    //convert to roll pitch yaw
                                    double m11 =  2 * (quatW * quatW) - 1 + 2 * (quatX * quatX);
                                    double m21 =  2 * (quatX * quatY - quatW * quatZ);
                                    double m31 =  2 * (quatX * quatZ + quatW * quatY);
                                    double m32  = 2 * (quatY * quatZ - quatW * quatX);
                                    double m33  = 2 * (quatW * quatW) -1 + 2 * (quatZ * quatZ);
                                    double Casted_roll_x_or = Math.Atan2(m32,m33)* (180 / Math.PI);
                                    // Pitch uses atan(m31 / sqrt(1 - m31^2)), which equals
                                    // asin(m31) for m31 inside [-1, 1], and is then negated.
                                    double Casted_pitch_y_or = -Math.Atan(m31/Math.Sqrt(1.0-m31*m31))* (180 / Math.PI);
                                    double Casted_yaw_z_or = Math.Atan2(m21,m11)* (180 / Math.PI);
                                    //send it back down the pipe
                                    activeData[fillCount][k] = (float)Casted_roll_x_or;
                                    activeData[fillCount + 1][k] = (float)Casted_pitch_y_or;
                                    activeData[fillCount + 2][k] = (float)Casted_yaw_z_or;
                                }
                                fillCount += 3;
                                hasSplotted = true;
                            }
                        }
                        else if (sensors[i].Chans[j].Active) {
                            activeData[fillCount] = new float[sensors[i].mData[j].Count];
                            for (int k = 0; k < sensors[i].mData[j].Count; k++) {
                                if (sensors[i].Chans[j].Type == ChannelTypes.EMG || sensors[i].Chans[j].Type == ChannelTypes.ANALOG) {
                                    activeData[fillCount][k] = sensors[i].mData[j][k];
                                }
                                else {

                                    activeData[fillCount][k] = sensors[i].mData[j][k];
                                }
                            }
                            fillCount += 1;
                        }
                        curSamples = Math.Max(curSamples, activeData[fillCount-1].Length);
                    }
                }
            }

            HandleInputBufferDone(activeData);

            // Time advances by the sample count scaled by controller rate over subsystem rate, a
            // factor of 1 while both hold the value SetupChannelList gave them.
            CurrentTime += new SampleTime(curSamples * (DFController.Get().SampleRate / this.PerChannelSampleRate));
            DFController.Get().RaiseTimeAdvancedRunning(this, CurrentTime);
            // The run stops once time passes the last available time, or after a read in which
            // GetRawData signalled a trigger.
            if (CurrentTime > DFController.Get().LastAvailableTime) {
                DFController.Get().StopDF();
            }
            if (trigger) {
                DFController.Get().StopDF();
            }
        }

        public void TimeProviderName() {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both trigger flags are cleared before the base call, so values from an earlier run reach
        /// Config only if they are set again. A false result from Config throws, which ends the
        /// session setup.
        /// </summary>
        public override void PopulateRunInfo() {
            mStartTrigger = false;
            mStopTrigger = false;
            base.PopulateRunInfo();

            if (!m_hwControl.Config(sensors, mStartTrigger, mStopTrigger)) {
                throw new TrignoSSException("User cancelled recording session.");
            }
        }

        private int mRealChannelCount = 0;//stores count of influenced channels.  uses this instead of growing variable so this is auto-reset

        private int mActiveChansCount;
        private bool mStartTrigger;
        private bool mStopTrigger;

        public string StartTriggerProviderName() {
            return Name + " (start trigger)";
        }

        /// <summary>
        /// This subsystem only triggers itself; any other subsystem is refused.
        /// </summary>
        public bool CanProvideStartTriggerFor(InputSubsystemBase ss) {
            return (ss == this);
        }

        /// <summary>
        /// A request for another subsystem returns false and leaves the flag untouched.
        /// </summary>
        public bool SetupStartTrigger(InputSubsystemBase ssToTrigger) {
            if (ssToTrigger != this) {
                return false;
            }

            mStartTrigger = true;

            return true;
        }

        public string StopTriggerProviderName() {
            return Name + " (stop trigger)";
        }

        public bool CanProvideStopTriggerFor(InputSubsystemBase ss) {
            return (ss == this);
        }

        /// <summary>
        /// Same rule as the start trigger: only this subsystem, with the flag read later by
        /// PopulateRunInfo.
        /// </summary>
        public bool SetupStopTrigger(InputSubsystemBase ssToTrigger) {
            if (ssToTrigger != this) {
                return false;
            }

            mStopTrigger = true;

            return true;
        }
        /// <summary>
        /// One lowpass filter per sensor channel when upsampling; it is null otherwise, and StartSS
        /// only touches it when mUpsampling is set.
        /// </summary>
        IirFilterBase[] filterUpsample;
    }

    public class TrignoCDS : InputChannelDataSource {
        public TrignoCDS(DFBlockBase ownerBlock)
                    : base(ownerBlock) {
            Name = "Trigno Channel Data Source";
            // The logger is a static field of the base class, so each new TrignoCDS replaces the
            // logger shared by every InputChannelDataSource.
            InputChannelDataSource.logger = new Logger("TrignoCDS");
        }
    }
}

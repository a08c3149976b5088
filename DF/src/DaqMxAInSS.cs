using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Base;
using NationalInstruments.DAQmx;
using Utilities;
using System.Drawing;

namespace DF
{
    public partial class DaqMxAInSS:AnalogInputSubsystemBase,ITimeProvider,IStartTriggerProvider,IStopTriggerProvider
    {  // Public methods and properties
        #region Member variables
        /// <summary>
        /// Continuous analog input task; SetupChannelList recreates it on each allocation, so any
        /// reader built on its stream must be made after that.
        /// </summary>
        Task mAITask;
        /// <summary>
        /// Output task driving the port0/line2 line, used only to pulse the stop trigger.
        /// </summary>
        Task mDOTask;
        Task mDITask;
        /// <summary>
        /// Counter task counting rising edges on pfi4; SetupStopTrigger builds it, and
        /// PopulateRunInfo or ReleaseResources disposes it.
        /// </summary>
        Task mStopITask;
        AnalogMultiChannelReader mReader;
        DigitalSingleChannelWriter mDOWriter;
        DigitalMultiChannelReader mDIReader;
        CounterReader mStopTrigReader;
        /// <summary>
        /// Passed to every BeginReadMultiSample call the read thread issues.
        /// </summary>
        AsyncCallback mCallback;

        Thread mReadThread;
        /// <summary>
        /// Each Set releases one pass of the read loop; being auto-reset, one signal yields at most
        /// one read.
        /// </summary>
        AutoResetEvent mReadThreadSignal;
        /// <summary>
        /// Checked before waiting and again after the pacing sleep, so StopSS can end the loop
        /// without a last read being queued.
        /// </summary>
        bool mReadThreadExiting;
        Device mDevice;

        /// <summary>
        /// Null until the physical channels are first inspected; after that the result is cached.
        /// </summary>
        bool? mSupportsSingleEnded;
        bool? mSupportsDifferential;

        /// <summary>
        /// Last polled states, compared on each poll so markers are added only on changes; StopSS
        /// resets both to false.
        /// </summary>
        bool mLastLineState;
        bool mLastClippingState;

        #endregion
        #region Construction
        /// <summary>
        /// The device is loaded during construction, so construction fails with DaqMxSSException if
        /// it cannot be opened or has no analog inputs.
        /// </summary>
        public DaqMxAInSS(string inDeviceName, DFBlockBase inOwnerBlock):base(EDFChannelDataType.eTimeSeries,inOwnerBlock)
        {
            SubsystemType = EInputSubsystemType.eHardwareAin;
            mDeviceName = inDeviceName;
            OpenSubsystem();
        }
        #endregion
        #region Properties
        public Device Device
        {
            get { return mDevice; }
            set { mDevice = value; }
        }
        public override EDFInputChannelType InputChannelType
        {
            get { return mInputChannelType; }
            set
            {  // Only allow the change if the hardware supports it.
                // Any other requested value, including a type the hardware cannot wire, leaves the
                // current type unchanged without an error.
                if (value == EDFInputChannelType.Differential && SupportsDifferential || value == EDFInputChannelType.SingleEnded && SupportsSingleEnded)
                    mInputChannelType = value;
            }
        }


        public  override bool SupportsSingleEnded
        {
            get
            {
                // True only if every analog input physical channel lists RSE among its terminal
                // configurations; a single channel without it makes the result false, and a device
                // with no channels gives true.
                if (mSupportsSingleEnded == null)
                {
                    Device d = DaqSystem.Local.LoadDevice(DeviceName);
                    mSupportsSingleEnded = true;
                    foreach (string chan in d.AIPhysicalChannels)
                        mSupportsSingleEnded = mSupportsSingleEnded.Value &&
                            (DaqSystem.Local.LoadPhysicalChannel(chan).AITerminalConfigurations & PhysicalChannelAITerminalConfigurations.Rse) == PhysicalChannelAITerminalConfigurations.Rse;
                }
                return mSupportsSingleEnded.Value;
            }
        }
        public  override bool SupportsDifferential
        {
            get
            {
                // Same rule as the single-ended check, applied to the differential configuration.
                if (mSupportsDifferential == null)
                {
                    Device d = DaqSystem.Local.LoadDevice(DeviceName);
                    mSupportsDifferential = true;
                    foreach (string chan in d.AIPhysicalChannels)
                        mSupportsDifferential = mSupportsDifferential.Value &&
                            (DaqSystem.Local.LoadPhysicalChannel(chan).AITerminalConfigurations & PhysicalChannelAITerminalConfigurations.Differential) == PhysicalChannelAITerminalConfigurations.Differential;
                }
                return mSupportsDifferential.Value;
            }
        }
        public override double MaximumSamplingRate
        {
            // Splits the device's aggregate multi-channel rate across all available inputs, e.g.
            // 48000 samples/s over 4 channels gives 12000 per channel, as if every input were
            // scanned.
            get { return DaqSystem.Local.LoadDevice(DeviceName).AIMaximumMultiChannelRate / NumAvailableChannels; }
        }
        #endregion

        #region Methods
        //Called in the constructor: sets up the input channel using the base class method, 
        //create the task, check what kind of cable child2 is using for the device, 
        //and initialize the configured channel
        private void OpenSubsystem()
        {
            try
            {
                // Only the device load and task creation are wrapped here; their driver errors
                // become DaqMxSSException, which also shows the message to the user.
                Device = DaqSystem.Local.LoadDevice(DeviceName);
                //mAITask
                mAITask = new Task("AIN on " + DeviceName);
            }
            catch (DaqException e)
            {
                throw new DaqMxSSException(e.Message);
            }

            // Product number 29051 gets a fixed count of 4 channels and a cable probe, and it
            // skips the generic channel count below.
            if (Device.ProductNumber == 29051) // USB-6009
            {
                // The probe reads live inputs; a failed probe stops construction with an error.
                if (!IsDifferentialCable(Device))
                    throw new DaqMxSSException("Driver detected a USB-6009 with an obsolete cable and disabled the device.  Contact Evrelix for an upgraded cable.");
                
                    mNumAvailableChannels = 4;
                InputChannelType = EDFInputChannelType.SingleEnded;
                return;
            }

            // Other devices expose every analog input physical channel the driver reports.
            int aiChannels = Device.AIPhysicalChannels.Length;
            if (aiChannels <= 0)
                throw new DaqMxSSException("Device " + DeviceName + " has no Analog Input channels.");

            mNumAvailableChannels = aiChannels;
            //In this case, we know the type to be single-ended, because there is no other type
            InputChannelType = EDFInputChannelType.SingleEnded;
        }

        // The 6009 for the hand controller must be differential or harm could be done.  We check the 
        // adapter cable to see if it is a differential USB or a single-ended USB
        //It creates a temporary task with 4 channels, reads 100 samples of.. something, and returns if
        //the cable is differential or not.
        static bool IsDifferentialCable(Device device)
        {
            // Temporary task with inputs ai4 through ai7 as RSE over ±5 V, separate from mAITask.
            Task task=new Task();
            task.AIChannels.CreateVoltageChannel(device.DeviceID + "/ai4:7", "", AITerminalConfiguration.Rse, -5.0, 5.0, AIVoltageUnits.Volts);

            AnalogMultiChannelReader aiMCReader=new AnalogMultiChannelReader(task.Stream);
            // Reads 100 samples about 1 ms apart; any single reading above 0.7 V on any of the
            // four inputs returns false at once, otherwise true after all 100 readings.
            for (int i=0;i<100;++i)
            {
                Thread.Sleep(1);
                double[] values=aiMCReader.ReadSingleSample();
                for (int j=0;j<4;++j)
                {
                    if (values[j]>0.7)
                    {
                        // The task is disposed on both exits so these inputs are released for the
                        // main acquisition task.
                        task.Dispose();
                        return false;
                    }
                }
            }
            task.Dispose();
            return true;
        }


        /// <summary>
        /// Unreserves and disposes each task that exists, after the base class releases its own
        /// resources.
        /// </summary>
        public override void ReleaseResources()
        {
            base.ReleaseResources();
            if (mAITask!=null)
            {
                mAITask.Control(TaskAction.Unreserve);
                mAITask.Dispose();
            }
            if (mDOTask!=null)
            {
                mDOTask.Control(TaskAction.Unreserve);
                mDOTask.Dispose();
            }
            if (mDITask!=null)
            {
                mDITask.Control(TaskAction.Unreserve);
                mDITask.Dispose();
            }
            if (mStopITask!=null)
            {
                mStopITask.Control(TaskAction.Unreserve);
                mStopITask.Dispose();
            }
        }

        #region Allocate Resources Sub-methods
        //Called in AllocResource: sets up the parameters for the task
        //Finds the sampling rate, trigger output
        private void SetupChannelList()
        {
            try
            {
                if (mAITask != null)
                    mAITask.Control(TaskAction.Unreserve);  // Release the holds on the tasks
                
                // Rebuilds the task from scratch so channels from an earlier allocation do not
                // accumulate.
                mAITask.Dispose();
                mAITask = new Task("AIN on " + DeviceName);

                // Add the channels to the task object
                foreach (InputBlockChannel ch in MyConfiguredChannels())
                {//For each channel we have available
                    // Terminal choice per channel: product 29051 is wired differential even when
                    // single-ended is selected, other devices use RSE for single-ended, and
                    // differential is used otherwise.
                    if (InputChannelType == EDFInputChannelType.SingleEnded)
                    {
                        if (Device.ProductNumber == 29051)
                        {
                            mAITask.AIChannels.CreateVoltageChannel(ch.InternalChannelIdentifier, ch.Description,
                                AITerminalConfiguration.Differential, ch.RangeMin, ch.RangeMax, AIVoltageUnits.Volts);
                        }
                        else
                        {
                            // These are RSE on the hand controller
                            mAITask.AIChannels.CreateVoltageChannel(ch.InternalChannelIdentifier, ch.Description,
                                AITerminalConfiguration.Rse, ch.RangeMin, ch.RangeMax, AIVoltageUnits.Volts);
                        }
                    }
                    else
                    {  // InputChannelType == DEFChannelType.eDifferential, all DAQmx devices support differential
                        mAITask.AIChannels.CreateVoltageChannel(ch.InternalChannelIdentifier, ch.Description,
                            AITerminalConfiguration.Differential, ch.RangeMin, ch.RangeMax, AIVoltageUnits.Volts);
                    }
                }
                // With no configured channels the empty task gets no timing; StartSS also returns
                // early in that case.
                if (mAITask.AIChannels.Count == 0)
                    return;

                // Verifying first lets the task report a maximum sample clock rate for its current
                // channel set.
                mAITask.Control(TaskAction.Verify);  // Prevent weirdness with querying Task object.
                double actualSS = mAITask.Timing.SampleClockMaximumRate;

                // The rate used is the lower of the controller's requested rate and the task
                // maximum, e.g. requested 2000 with a maximum of 1250 gives 1250.
                actualSS = Math.Min(DFController.Get().SampleRate, actualSS);

                foreach (InputBlockChannel ch in MyConfiguredChannels())
                {
                    ch.PerChannelSampleRate = actualSS;  // For DAQmx this is always known
                    ch.RequestedPerChannelSampleRate = DFController.Get().SampleRate;
                }

                this.PerChannelSampleRate = actualSS;

                // Writes the clamped rate back, so later readers of the controller rate see what
                // the hardware can actually do.
                DFController.Get().SampleRate = actualSS;
                mAITask.Timing.ConfigureSampleClock("", actualSS, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples);
                // Buffer sized for five seconds, e.g. 1000 samples/s gives 5000 samples per
                // channel.
                mAITask.Timing.SamplesPerChannel = (long)(actualSS * 5.0); // 5 seconds worth of samples
                mAITask.Control(TaskAction.Verify);  // Must have to touch hardware
            }
            catch (DaqException e)
            {
                throw new DaqMxSSException(e.Message);
            }
        }

        //Finds the trigger output
        void SetupTriggerOutputs()
        {  // pfi 0 is always "Start Trigger Output" for DAQmx.
            // Routes the start trigger to pfi0; the commit below tests whether the hardware
            // accepts that export.
            mAITask.ExportSignals.StartTriggerOutputTerminal = "pfi0";
            mAITask.Control(TaskAction.Verify);
            try
            {
                mAITask.Control(TaskAction.Commit);
            }
            catch (DaqException)  
            {  // Commit will validate  OK on a 6009  but Start fails on the 6009 so things are caught here
                // The export is cleared and the task recommitted before throwing, so the task
                // stays committed without the export.
                mAITask.ExportSignals.StartTriggerOutputTerminal = "";
                mAITask.Control(TaskAction.Verify);
                mAITask.Control(TaskAction.Commit);
                throw new DaqMxSSException("Card does not support a start trigger output.");
            }

            // Stop Trigger OUT is requires that we are able to reference a DIO line as an out put, so we look.
            string[] doLineNames = DaqSystem.Local.LoadDevice(DeviceName).DOLines;
            string stopTrigLine = null;
            // Picks the device DO line whose name ends in port0/line2, ignoring case; if several
            // match, the last one wins.
            foreach (string name in doLineNames)  // This is what we need for a DIO channel name.
                if (name.EndsWith("port0/line2", StringComparison.CurrentCultureIgnoreCase))
                    stopTrigLine = name;

            if (stopTrigLine != null)
            {  // We export the stop trigger event to line 2 of PFI 0 for reading through the handcontroller
                if (mDOTask!=null)
                {
                    mDOTask.Control(TaskAction.Unreserve);
                    mDOTask.Dispose();
                }
                // Any earlier output task is released first; the new one is started here so
                // OutputStopTrigger only has to write at stop time.
                mDOTask = new Task("Stop Trig OUT on " + DeviceName);
                mDOTask.DOChannels.CreateChannel(stopTrigLine, "", ChannelLineGrouping.OneChannelForEachLine);
                mDOTask.Control(TaskAction.Verify);
                mDOTask.Control(TaskAction.Commit);
                mDOWriter = new DigitalSingleChannelWriter(mDOTask.Stream);
                mDOTask.Start();
            }
            else
                throw new DaqMxSSException("Card does not support a stop trigger output.");
        }
        
        //Finds lines and clipping inputs on DIO-0/1 ports 0 and 1
        public void SetupLineAndClippingInputs()
        {
            if (mDITask!=null)
            {
                mDITask.Control(TaskAction.Unreserve);
                mDITask.Dispose();
            }
            // Each line is its own channel, so a read returns a two-by-one array: row 0 is line0
            // and row 1 is line1.
            mDITask = new Task("Line Clipping IN on " + DeviceName);
            string doLine = string.Format("/{0}/port0/line0,/{0}/port0/line1", DeviceName);
            mDITask.DIChannels.CreateChannel(doLine, "", ChannelLineGrouping.OneChannelForEachLine);
            mDITask.Control(TaskAction.Verify);
            mDITask.Control(TaskAction.Commit);
            mDIReader = new DigitalMultiChannelReader(mDITask.Stream);
            mDITask.Start();
        }
        #endregion
        public override bool LineState
        {
            get
            {//We ignore the clipping state
                // Each get does a fresh hardware read of both lines; on a change it adds a violet
                // marker for on or a turquoise one for off, tagged with the current dataset key
                // and CurrentTime.
                bool[,] st = mDIReader.ReadSingleSampleMultiLine();
                if (st[0, 0] != mLastLineState)
                {//If the state changed, set the user marker
                    mLastLineState = st[0, 0];
                    DFController.Get().DFFeedbackBlock.AddUserMarker(new DBUserMarkItem(DFController.Get().DFStorageManagerBlock.CurrentDataset.Key, "Line " + (mLastLineState ? "on" : "off"), "", "", CurrentTime, false, mLastLineState ? Color.Violet : Color.Turquoise));
                }
                return mLastLineState;
            }
        }
        public override bool ClippingState
        {//Exactly the same thing we did for line
            get
            {
                // Uses row 1 (line1); both on and off markers are sky blue.
                bool[,] st = mDIReader.ReadSingleSampleMultiLine();
                if (st[1, 0] != mLastClippingState)
                {
                    mLastClippingState = st[1, 0];
                    DFController.Get().DFFeedbackBlock.AddUserMarker(new DBUserMarkItem(DFController.Get().DFStorageManagerBlock.CurrentDataset.Key, "Clipping " + (mLastClippingState ? "on" : "off"), "", "", CurrentTime, false, Color.SkyBlue));
                }
                return mLastClippingState;
            }
        }
        public override void OneTimeInitSS()
        {
            base.OneTimeInitSS();
            Device d = DaqSystem.Local.LoadDevice(DeviceName);
            // Name combines product type and device name; ToString returns it.
            Name = d.ProductType + " (" + DeviceName + ")";
            Description = "Stream data from NI-DAQmx supported devices";
        }

        //Called in OpenDataAcg: sets up the required number of channels, input channel data source and analog input block channels
        public override void ConfigChannelsAndCDS()
        {
            base.ConfigChannelsAndCDS();
            // One data source and one block channel per available input, numbered from 1 in names
            // but from 0 in the hardware identifier, e.g. i = 0 gives "Ch1" and "<device>/ai0".
            for (int i = 0; i < mNumAvailableChannels; ++i)
            {  // How many channels from this system?
                DaqMxCDS cds = new DaqMxCDS(OwnerBlock);
                Device d = DaqSystem.Local.LoadDevice(DeviceName);
                cds.OwnerSS = this;
                cds.Name = "Ch" + (i + 1).ToString() + " (" + DeviceName + ") (data source)";
                cds.MinY = -5.0f;
                cds.MaxY = 5.0f;
                cds.MinMaxCalculationType = EMinMaxCalculation.eFromHardware;
                OwnerBlock.InternalCDSList.Add(cds);

                AnalogInputBlockChannel blockChan = new AnalogInputBlockChannel(this);
                blockChan.Description = "Channel " + (i + 1).ToString() + " on " + DeviceName;
                blockChan.Creator = EChannelCreator.eSourceChan;
                blockChan.Enabled = true;
                blockChan.Configured = true;
                blockChan.ExternalGain = 1.0;
                blockChan.ExternalOffset = 0.0;
                blockChan.FlowType = EChannelFlowType.eContinuous;
                blockChan.HardwareChannel = i + 1;
                blockChan.InternalGain = 1.0;
                blockChan.InternalOffset = 0.0;
                blockChan.LocalChannelDataSource = cds;
                blockChan.InternalChannelIdentifier = DeviceName + "/ai" + i.ToString();
                blockChan.Name = "Ch" + (i + 1).ToString() + " (" + DeviceName + ")";
                // Number is the list count before the add, so channels get consecutive indexes
                // across every subsystem sharing the block.
                blockChan.Number = OwnerBlock.InternalChannelList.Count;
                blockChan.SourceChannel = null;
                blockChan.Type = EDFChannelDataType.eTimeSeries;
                blockChan.RangeMin = -5.0;
                blockChan.RangeMax = 5.0;

                // -1 marks the rate as not yet known; SetupChannelList assigns the actual rate.
                blockChan.PerChannelSampleRate = -1;
                blockChan.RequestedPerChannelSampleRate = -1;
                blockChan.OriginChannel = blockChan;

                OwnerBlock.InternalChannelList.Add(blockChan);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /*override allocate resources: sets up the channel list, creates the task, turns on
         DIO, selects line and clipping inputs, and sets up trigger outputs*/
        public override void AllocResources()
        {
            // Order matters: SetupChannelList replaces mAITask, and SetupTriggerOutputs then
            // exports and commits on that new task.
            SetupChannelList();
            SetupLineAndClippingInputs();
            SetupTriggerOutputs();
        }

        //Checks what kind of sensor exists and returns channel list
        public override DFChannelList AllocChannels(int inCount, int inStartingChannel, SensorBase forSensor)
        {
            // Trigno sensors are refused here; every other sensor goes to the base allocation.
            if (forSensor is SensorTrigno)
                throw new Exception("Trigno sensors can only be added to the Trigno subsystem.");
            return base.AllocChannels(inCount, inStartingChannel, forSensor);
        }

        //Sets the channel configurations, then instantiates,setups events, callback function, and run
        public override void StartSS()
        {
            int configChans = 0;
            // Counts configured channels owned by this subsystem; with none, no reader, thread or
            // task start happens.
            foreach (ChannelBase ch in OwnerBlock.InternalChannelList)
            {
                InputBlockChannel chan = ch as InputBlockChannel;
                if (chan.Configured && chan.OwnerSubsystem == this)
                    ++configChans;
            }
            if (configChans == 0)
                return;

            //Base SS is possible child1 of Input SS--starting is blocked if not configured
            base.StartSS();
            CurrentTime = SampleTime.Zero;

            try
            {
                // The reader is built on the stream of the task that the last allocation created.
                mReader = new AnalogMultiChannelReader(mAITask.Stream);
                mCallback=ReadCallBack;
                // Callbacks are delivered through the synchronization context of the thread that
                // created the reader.
                mReader.SynchronizeCallbacks = true;

                // The signal starts unset, so the new thread blocks until the task has been
                // started below.
                mReadThreadSignal=new AutoResetEvent(false);
                mReadThreadExiting=false;
                mReadThread=new Thread(readThread);
                mReadThread.IsBackground=true;
                mReadThread.Priority=ThreadPriority.AboveNormal;
                mReadThread.Name="DaqMxDataReader";

                mReadThread.Start();

                // Records the wall-clock start time together with the per-channel rate.
                DFController.Get().FirstAvailableDateTime = new TimeImagerInfo(mPerChannelSampleRate, DateTime.Now);

                // If the task is already running, this returns without starting it or signalling,
                // so the new thread keeps waiting.
                if (!mAITask.IsDone)
                    return;
                mAITask.Start();

                // The first signal lets the read thread issue its first read.
                mReadThreadSignal.Set();
            }
            catch (DaqException e)
            {
                throw new DaqMxSSException(e.Message);
            }
        }
        public override void StopSS()
        {
            base.StopSS();
            // Null means StartSS never reached thread creation.
            if (mReadThreadSignal==null)
                return;  // Not read thread reliably waiting
            try
            {
                // The flag is set before the signal, so the woken thread sees it and exits without
                // issuing another read.
                mReadThreadExiting=true;
                mReadThreadSignal.Set();  // Do not process this read
                mAITask.Stop();
                // Pulsed after the task stops and before waiting for it to finish.
                OutputStopTrigger();  // Trigger DIO stop event to the stop trigger card
                mAITask.WaitUntilDone();
                // Join can take up to one pacing interval, about 600 ms at most, because the
                // thread may be sleeping.
                mReadThread.Join();
            }
            catch (DaqException e)
            {
                throw new DaqMxSSException(e.Message);
            }
            // Reset so the first poll of the next run compares against off.
            mLastLineState=false;
            mLastClippingState=false;

            LowerAppReadout.Get().LineClippingReadout.Line = false;
            LowerAppReadout.Get().LineClippingReadout.Clipping = false;
        }
        void OutputStopTrigger()
        {
            if (mDOWriter!=null)
            {
                // Low, high, low: one rising edge, after which the line rests low again.
                mDOWriter.WriteSingleSampleSingleLine(true, false);
                mDOWriter.WriteSingleSampleSingleLine(true, true);
                mDOWriter.WriteSingleSampleSingleLine(true, false);
            }
        }
        static Logger logger = new Logger("DaqMxInputSS");  // Copy as template

        /// <summary>
        /// Paces reads by the visible time span: at least 600, 300, 100 or 150 ms between read
        /// starts, counted from when the previous read was issued; e.g. default with 40 ms elapsed
        /// sleeps 110 ms, and over 150 ms elapsed gives no sleep.
        /// </summary>
        void readThread()
        {
            Stopwatch swatch=new Stopwatch();
            while (!mReadThreadExiting)
            {
                mReadThreadSignal.WaitOne();
                // On the first pass the stopwatch has never run, so elapsed is 0 and a full
                // interval is slept.
                swatch.Stop();
                long waitTime;
                switch (DFController.Get().TimeVisible)
                {
                    case DFController.EFuzzyTimeInterval.Huge: waitTime=600-swatch.ElapsedMilliseconds; break;
                    case DFController.EFuzzyTimeInterval.Long: waitTime=300-swatch.ElapsedMilliseconds; break;
                    case DFController.EFuzzyTimeInterval.Tiny: waitTime=100-swatch.ElapsedMilliseconds; break;
                    default:waitTime=150-swatch.ElapsedMilliseconds;break;
                }
                if (waitTime>0)Thread.Sleep((int)waitTime);
                swatch.Reset();
                swatch.Start();
                if (!mReadThreadExiting)
                    mReader.BeginReadMultiSample(-1, mCallback, null);
            }
        }
        public  void TimeProviderName()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void PopulateRunInfo()
        {
            // Drops the stop counter task and its reader before the base class fills in run info.
            if (mStopITask!=null)
            {
                mStopITask.Control(TaskAction.Unreserve);
                mStopITask.Dispose();
            }
            mStopITask=null;
            mStopTrigReader=null;
            base.PopulateRunInfo();
        }

        #region IStartTriggerProvider Members

        public string StartTriggerProviderName()
        {
            return Name + " (start trigger)";
        }

        public bool CanProvideStartTriggerFor(InputSubsystemBase ss)
        {
            // This subsystem can only trigger itself.
            return ss==this;
        }

        public bool SetupStartTrigger(InputSubsystemBase ssToTrigger)
        {
            if (ssToTrigger!=this)
                return false;
            
            // Arms the analog task to start on a rising edge at pfi3.
            mAITask.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("pfi3", DigitalEdgeStartTriggerEdge.Rising); // Broken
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
            return ss==this;
        }

        public bool SetupStopTrigger(InputSubsystemBase ssToTrigger)
        {
            if (ssToTrigger!=this)
                return false;

            Device device = DaqSystem.Local.LoadDevice(DeviceName);

            // Counter ctr0 counts rising edges on pfi4 upward from 0 and is started at once, so
            // edges are counted from setup onward.
            mStopITask=new Task("Stop Trigger IN on " + DeviceName);
            string ctrName = string.Format("/{0}/ctr0", DeviceName);
            string srcName = string.Format("/{0}/pfi4", DeviceName);

            mStopITask.CIChannels.CreateCountEdgesChannel(ctrName, "", CICountEdgesActiveEdge.Rising, 0, CICountEdgesCountDirection.Up);
            mStopITask.CIChannels[0].CountEdgesTerminal=srcName;
            mStopTrigReader=new CounterReader(mStopITask.Stream);
            mStopITask.Start();

            return true;
        }

        #endregion
        #endregion
    }
    /// <summary>
    /// Data source for one hardware input; it differs from its base only in its name and logger.
    /// </summary>
    public class DaqMxCDS:InputChannelDataSource
    {
       public DaqMxCDS(DFBlockBase ownerBlock):base(ownerBlock)
       {
           Name="DaqMx Channel Data Source";
           logger=new Logger("DaqMxCDS");
       }
    }
}

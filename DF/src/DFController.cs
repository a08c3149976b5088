using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Base;
using Utilities;

namespace DF
{
    /// <summary>
    /// DFController is the top level interface to the Dataflow subsystem.
    /// Users of dataflow generally go through this class, except for certain info
    /// that is owned by the test, or download subsystem, etc.
    /// </summary>
    /// <remarks>
    ///**** Design note: ****
    ///This class is a singleton: there is exactly one instance of it in each application. 
    ///This is because the pipeline configuration contains information about the state of 
    ///the overall system. For example, cach CDP tracks the disk space it has consumed. The
    ///cache manager and its top level policies are manifested in code in this class. In 
    ///addition, the current values of configurable parameters in the
    ///system (such as sample rate and number of channels) are imbedded here in order to 
    ///avoid passing them down into child objects (like every filter.)
    ///Although the singleton design pattern restricts the number of instances of the class
    ///to one, most of the information this class contains is available throuigh static 
    ///accessor methods for the convenience of other code.
    /// </remarks>
    public class DFController : IOwnedBySequencer
    {
        private static readonly DFController instance = new DFController();
        
        #region Name constants
        //Strings common to all signal categories. 
        public const string kNameCDS = " (data source)";
        public const string kNameStorage = "storage";
        public const string kNameOutput = "output";
        public const string kNameFilter = "filter";
        public const string kNameSep = "->";
        #endregion
        
        private const int kDefaultRate = 2000;

        /// <summary>
        /// This block accepts data from the hardware(s) currently being used for data collection,
        /// combines any data of like SampleType into Channels, and then merges the channels into
        /// the OutputList. See DFInputBlock.ProcessData for details.
        /// Any missing data will be zeroed by DFInputBlock.
        /// </summary>
        private DFInputBlock mDFHardwareInputBlock;
        private DFStream mInputToStackStream;

        /// <summary>
        /// This block can contain any number of user-selectable filters which can be programatically
        /// placed in front of or behind the storage manager. Even simple template filters change the
        /// format of data. For example the RMS filter would convert 2000 floats/sec to 1 double 
        /// every interval. Extremely compute intensive filters are not appropriate for placement 
        /// in the pipeline, where the average throughput has to be sustained.
        /// </summary>
        private DFFilterStack mDFInputFilterStackBlock;
        private DFStream mInputFSToStorageStream;

        /// <summary>
        /// Storage manager supports writing a SignalGroup to a group of CacheFiles.
        /// </summary>
        private DFStorageManager mDFStorageManagerBlock;
        private DFStream mStorageToOutputFSStream;

        /// <summary>
        /// This block can contain any number of user-selectable filters which can be programatically
        /// placed in front of or behind the storage manager. Even simple template filters change the
        /// format of data. For example the RMS filter would convert 2000 floats/sec to 1 double 
        /// every interval. Extremely compute intensive filters are not appropriate for placement 
        /// in the pipeline, where the average throughput has to be sustained.
        /// </summary>
        private DFFilterStack mDFOutputFilterStackBlock;
        private DFStream mOutputFSToOutputStream;

        /// <summary>
        /// The output manager also work with the SignalGroup and CacheFile entities to read data.
        /// It also creates and optionally writes expanded data and prepares transferred data for 
        /// feedback mechanisms.
        /// </summary>
        private DFOutputManager mDFOutputManagerBlock;
        private DFFeedback mDFFeedbackBlock;

        /// <summary>
        /// Test being run, if any. This is not used by the pipeline yet.
        /// </summary>
        private TestDefinitionBase mCurrentTest = null;

        /// <summary>
        /// ChannelDataPathList is the intermediate config data structure used in communications
        /// between the remote UIs and the dataflow system. It's also the data structure used
        /// to write config data to the back of the data file.
        /// Indirectly, simple experiments (especially the preview experiment but also the 
        /// various 'Sample Scope' UIs) use this interface to request Channel Data Paths without
        /// any user interaction. 
        /// </summary>
        private ChannelDataPathList mCDPList;
        private EventDefinitionList mEDList;

        /// <summary>
        /// Time provider instance for playback which is stopping the player at the completion
        /// of the first event.
        /// </summary>
        private ITimeProvider mCurrentTimeProvider = null;

        /// <summary>
        /// Requested playback duration for showing data. Set to 0 to play until stop is requested.
        /// </summary>
        private double mRequestPlayDuration = 0.0;

        /// <summary>
        /// Is this a preview run?
        /// </summary>
        private bool mThisIsPreviewRun = false;

        /// <summary>
        /// Folder where sample data will be writtent his run.
        /// </summary>
        private string mThisRunSampleDataPath = AppPrefs.Get().Prefs.SampleDataPath[0];
        private string mThisRunAVDataPath = AppPrefs.Get().Prefs.AVDataPath;

        #region Time management
        /// <summary>
        /// Sample rate the pipeline is configured for, in Hz.
        /// </summary>
        private double mSampleRate = kDefaultRate;

        /// <summary>
        /// The DFController's notion of current time. This is in samples.
        /// </summary>
        private SampleTime mCurrentDFTime = new SampleTime(0);

        /// <summary>
        /// Time in samples for the first data sample available to be displayed.
        /// </summary>
        private SampleTime mFirstAvailableTime = new SampleTime(0);

        /// <summary>
        /// Time in samples for the last data sample available to be displayed.
        /// </summary>
        private SampleTime mLastAvailableTime = new SampleTime(kDefaultRate * 100); // 100 seconds

        /// <summary>
        /// Time in samples for the estimated data duration
        /// </summary>
        private SampleTime mEstimatedTime = new SampleTime(100);

        /// <summary>
        /// Format for displaying the time
        /// </summary>
        private SampleTime.SampleTimeDisplayFormat mSampleTimeFormat = SampleTime.SampleTimeDisplayFormat.Seconds;

        /// <summary>
        /// Translation between samples and wall clock time
        /// </summary>
        protected TimeImagerInfo mFirstAvailableDateTime = new TimeImagerInfo(kDefaultRate, DateTime.Now);

        #region Chart plotter mode.
        /// <summary>
        /// Tick frequency in Hz.
        /// </summary>
        private int mFrameRate = 10;  // Starts off 100 msectick.

        /// <summary>
        /// In Sample terms, how wide is the jump between repaints.
        /// Though effort is made to avoid overlapping redraws, they do
        /// sometimes occur. This value should be set so that at peak drawing 
        /// loads, you can still contractually achieve the nominal frame rate.
        /// This means at 100Hz support and typical signal lead counts, 
        /// painting a 10 msec (100Hz) window should take no longer than 5 msec.
        /// If it takes 9 msec, you'll notice some oscillatory sweep velocity 
        /// artifacts and possibly sluggish response.
        /// </summary>
        private int mTimeTickWidthMs = 100;  // Starts off representing 100 msec.

        private SampleTime mCurrentTimeTickTime = SampleTime.Zero;  // Current time represented by curr frame.

        /// <summary>
        /// Indicates scale of range covered by examplars
        /// </summary>
        private EFuzzyTimeInterval mTimeVisible = EFuzzyTimeInterval.Typical;
        #endregion
        #endregion

        #region transient data
        /// <summary>
        /// Whether there is active data flowing or not.
        /// </summary>
        private bool mDataFlowing = false;

        /// <summary>
        /// Whether data flow is suspended
        /// </summary>
        private bool mIsPaused = false;

        /// <summary>
        /// Whether or not pipeline has received INI info from TestSequencer.
        /// </summary>
        private bool mPreppedForRun = false;

        /// <summary>
        /// To block concurrent entries into StopAll()
        /// </summary>
        private bool mbStoppingDf = false;

        /// <summary>
        /// Whether we're waiting for trigger to send more data
        /// </summary>
        private bool mWaitingForTrigger = false;
		
        #endregion

        #region access methods
        /// <summary>
        /// Get singleton handle on this class.
        /// </summary>
        public static DFController Get()
        {
            return instance;
        }
        #endregion

        /// <summary>
        /// Create a singleton global instance of this class. Called once
        /// when the application starts.
        /// </summary>
        static DFController()
        {
            logger = new Logger("DFController");
        }

		/// <summary>
		/// Hardware input block at the head of the pipeline.
		/// </summary>
		public DFInputBlock DFHardwareInputBlock { get { return mDFHardwareInputBlock; } }
        public DFStream InputToStackStream { get { return mInputToStackStream; } }
        public DFFilterStack DFInputFilterStackBlock { get { return mDFInputFilterStackBlock; } }
        public DFStream InputFSToStorageStream { get { return mInputFSToStorageStream; } }
        public DFStorageManager DFStorageManagerBlock { get { return mDFStorageManagerBlock; } set { mDFStorageManagerBlock = value; } }
        public DFStream StorageToOutputFSStream { get { return mStorageToOutputFSStream; } }
        public DFFilterStack DFOutputFilterStackBlock { get { return mDFOutputFilterStackBlock; } }
        public DFStream OutputFSToOutputStream { get { return mOutputFSToOutputStream; } }
        public DFOutputManager DFOutputManagerBlock { get { return mDFOutputManagerBlock;  } set { mDFOutputManagerBlock = value; } }
        public DFFeedback DFFeedbackBlock { get { return mDFFeedbackBlock; } set { mDFFeedbackBlock = value; } }


        /// <summary>
        /// Path to write sample data this run to
        /// </summary>
        public string ThisRunSampleDataPath { get { return mThisRunSampleDataPath; } set { mThisRunSampleDataPath = value; } }
        public string ThisRunAVDataPath { get { return mThisRunAVDataPath; } set { mThisRunAVDataPath = value; } }

        /// <summary>
        /// Test being run, if any. This is not used by the pipeline yet.
        /// </summary>
        public TestDefinitionBase CurrentTest { get { return mCurrentTest; } set { mCurrentTest = value; } }

        /// <summary>
        /// This is the CDPList used to communicate with the dataflow system. The data
        /// here is copied over at the dataflow routing stage, so you can't just insert
        /// items here as a way of doing dataflow.
        /// </summary>
        public ChannelDataPathList CDPList { get { return mCDPList; } }

        /// <summary>
        /// Events of interest -- Not use by pipeline yet
        /// </summary>
        public EventDefinitionList EDList { get { return mEDList; } set { mEDList = value; } }

        /// <summary>
        /// ITimeProvider object for playback. Not used by the pipeline yet.
        /// </summary>
        public ITimeProvider CurrentTimeProvider { get { return mCurrentTimeProvider; } set { mCurrentTimeProvider = value; } }

        /// <summary>
        /// The rate the pipeline is configured for.
        /// </summary>
        public double SampleRate
        {
            get { return mSampleRate; }
            set
            {
                mSampleRate = value;
                try                
                {
                    // The pipeline may run at a non-integer rate. Whole rates show exactly, e.g.
                    // "2000 Hz", while a rate like 1999.7 shows as "approx. 2000 Hz".
                    if( mSampleRate == Utilities.Utilities.RoundI(mSampleRate) )
                        LowerAppReadout.Get().LabelSamplesPerSec.Text = mSampleRate.ToString() + " Hz";
                    else
                        LowerAppReadout.Get().LabelSamplesPerSec.Text = "approx. " + Utilities.Utilities.RoundI(mSampleRate) + " Hz";
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The requested play length of this run.
        /// </summary>
        public double RequestPlayDuration { get { return mRequestPlayDuration; } set { mRequestPlayDuration = value; } }

        /// <summary>
        /// Controller's notion of the current pipeline time.
        /// </summary>
        public SampleTime CurrentDFTime { get { return mCurrentDFTime; } set { mCurrentDFTime = value; } }

        /// <summary>
        /// If true, trigger machinery is not started even if it is enabled on the test run.
        /// This is preview mode which allows config selection/test prior to triggering
        /// trials.
        /// </summary>
        public bool ThisIsPreviewRun { get { return mThisIsPreviewRun; } set { mThisIsPreviewRun = value; } }

        /// <summary>
        /// Utility property that makes it easier to write code that plays back data.
        /// </summary>
        public SampleTime FirstAvailableTime { get { return mFirstAvailableTime; } set { mFirstAvailableTime = value; } }

        /// <summary>
        /// Utility property that makes it easier to write code that plays back data.
        /// </summary>
        public SampleTime LastAvailableTime { get { return mLastAvailableTime; } set { mLastAvailableTime = value; } }

        /// <summary>
        /// Utility property that makes it a little easier to write code that plays back data.
        /// </summary>        
        public SampleTime EstimatedTime { get { return mEstimatedTime; } set { mEstimatedTime = value; } }

        /// <summary>
        /// Utility property that makes it easier to write code that plays back data.
        /// </summary>
        public SampleTime.SampleTimeDisplayFormat SampleTimeFormat { get { return mSampleTimeFormat; } set { mSampleTimeFormat = value; } }

        /// <summary>
        /// For drawing lines over graphs and axis labels
        /// </summary>
        public virtual TimeImagerInfo FirstAvailableDateTime { get { return mFirstAvailableDateTime; } set { mFirstAvailableDateTime = value; } }


        public int FrameRate { get { return mFrameRate; } set { mFrameRate = value; } }
        public bool ChartPlotterMode { get { return mChartPlotterMode; } }
        public int TimeTickWidthMs { get { return mTimeTickWidthMs; } set { mTimeTickWidthMs = value; } }
        public SampleTime CurrentTimeTickTime { get { return mCurrentTimeTickTime; } set { mCurrentTimeTickTime = value; } }
        public bool DataFlowing { get { return mDataFlowing; } set { mDataFlowing = value; } }
        public bool ReadyToPlay
        {
            get
            {
                bool a = false;
                if (CurrentTest != null)
                    a = CurrentTest.ReadyToGo;
                return (!DataFlowing & a);
            }
        }
        public bool ReadyToPause { get { return DataFlowing; } }
        public bool IsPaused { get { return mIsPaused; } }
        public bool WaitingForTrigger { get { return mWaitingForTrigger; } set { mWaitingForTrigger = value; } }
        public bool ReadyToStop { get { return DataFlowing; } }
        public EFuzzyTimeInterval TimeVisible { get { return mTimeVisible; } set { mTimeVisible = value; } }

        private DF.SignalCache.CacheManager mDFCacheManager = null;
        public DF.SignalCache.CacheManager DFCacheManager { get { return mDFCacheManager; } }

        private bool mDFResampleBusy = false;
        public bool DFResampleBusy { get { return mDFResampleBusy; } set { mDFResampleBusy = value; } }
        private bool mDFFilterBusy = false;
        public bool DFFilterBusy { get { return mDFFilterBusy; } set { mDFFilterBusy = value; } }
        public bool DFBusy { get { return mDFFilterBusy || mDFResampleBusy; } }

        #region CDS time callbacks
        public delegate void CDSTimeAdvancedEventDelegate(object sender, TimeAdvancedEventArgs e);
        public event CDSTimeAdvancedEventDelegate CDSNewTimeAdvanced;

        /// <summary>
        /// Check for registrants
        /// </summary>
        public bool IsRegistered(CDSTimeAdvancedEventDelegate inDel)
        {
            if (CDSNewTimeAdvanced == null)
                return false;

            // Registrations are matched on the target method only, not on the target object. Two
            // instances subscribing the same handler method therefore count as one registrant.
            foreach (Delegate d in CDSNewTimeAdvanced.GetInvocationList())
            {
                if (d.Method.Equals(inDel.Method))
                    return true;
            }
            return false;
        }
        public void RaiseTimeAdvancedRunning(ITimeProvider inSender, SampleTime inNewTime)
        {
            RaiseTimeAdvanced(inSender, inNewTime, ETimeAdvancedState.eTARunning);
        }
        public void RaiseTimeAdvancedStopping(object inSender, SampleTime inNewTime)
        {
            RaiseTimeAdvanced(inSender, inNewTime, ETimeAdvancedState.eTAStopping);
        }
        public void RaiseTimeAdvancedStarting(object inSender, SampleTime inNewTime)
        {
            RaiseTimeAdvanced(inSender, inNewTime, ETimeAdvancedState.eTAStarting);
        }

        /// <summary>
        /// Time advanced event forces controller's time into the range
        /// of all event sources and raises its own time advanced event
        /// </summary>
        protected void RaiseTimeAdvanced(object inSender, SampleTime inNewTime, ETimeAdvancedState inNewState)
        {
            TimeAdvancedEventArgs args = new TimeAdvancedEventArgs();

            // A starting run always resets the controller clock to zero whatever time is passed
            // in. Other states only move it forward, so CurrentDFTime never goes backwards during
            // a run.
            if (inNewState == ETimeAdvancedState.eTAStarting)
            {
                CurrentDFTime = SampleTime.Zero;                
            }
            else if (inNewTime > CurrentDFTime)
                CurrentDFTime = inNewTime;

            // Listeners receive the time as the sender reported it, even when it was older than
            // CurrentDFTime and so left the controller clock unchanged.
            args.NewCurrentSampleTime = inNewTime;
            args.State = inNewState;

            // The readouts are updated before listeners are notified, so any listener that reads
            // the progress label sees the new time.
            UpdateDFTimeReadouts(args);
            if (CDSNewTimeAdvanced != null)
                CDSNewTimeAdvanced(inSender, args);
        }

        public class TimeAdvancedEventArgs
        {
            public SampleTime NewCurrentSampleTime;
            public ETimeAdvancedState State;
        }

        protected void UpdateDFTimeReadouts(TimeAdvancedEventArgs e)
        {  
            ETimeAdvancedState state = e.State;
            switch (state)
            {
                case ETimeAdvancedState.eTAStarting:
                case ETimeAdvancedState.eTARunning:
                {
                    string s;
                    TimeImagerInfo tlapi;

                    // The readout is built from a fresh imager anchored at today's midnight, so
                    // the Duration format shows elapsed run time rather than wall-clock time.
                    tlapi = new TimeImagerInfo((double)(DFController.Get().SampleRate), DateTime.Today);

                    s = SampleTime.FormatTimeString(DFController.Get().CurrentDFTime, tlapi, SampleTime.SampleTimeDisplayFormat.Duration);
                    String strLabel;
                    // The label only marks the run as real time in chart plotter mode. Otherwise
                    // the same time is shown wrapped as "Non-realtime (...)".
                    if (!this.ChartPlotterMode)
                        strLabel = "Non-realtime (" + s + ")";
                    else
                        strLabel = s + " (h:m:s)";
                    LowerAppReadout.Get().ProgressBarLabelText = strLabel;
                    LowerAppReadout.Get().ShowSqButton = true;
                    LowerAppReadout.Get().ShowSqLabel = true;
                }
                break;

                case ETimeAdvancedState.eTAStopping:
                {
                    string s;
                    TimeImagerInfo tlapi;

                    tlapi = new TimeImagerInfo((double)(DFController.Get().SampleRate), DateTime.Today);

                    s = SampleTime.FormatTimeString(DFController.Get().CurrentDFTime, tlapi, SampleTime.SampleTimeDisplayFormat.Duration);
                    LowerAppReadout.Get().ProgressBarLabelText = "Stopped  (" + s + ")";
                    LowerAppReadout.Get().ShowSqButton = false;
                    LowerAppReadout.Get().ShowSqLabel = false;
                }
                break;
            }
        }

        #endregion

        public event TimeTickEventDelegate TimeTick;

        /// <summary>
        /// Check for time tick registrants
        /// </summary>
        public bool IsRegistered(TimeTickEventDelegate inDel)
        {
            if (TimeTick == null)
                return false;

            // Registrations are matched on the method only, as in the time-advanced check, so the
            // handler's instance is ignored.
            foreach (Delegate d in TimeTick.GetInvocationList())
            {
                if (d.Method.Equals(inDel.Method))
                    return true;
            }
            return false;
        }
        public void RaiseTimeTick(object inSender, ETimeTickFunction inTickType, SampleTime inNewTime)
        {
            // One args object is reused for every tick and overwritten in place. A listener that
            // keeps the args past its handler will see later tick values.
            mTimeTickArgs.mNewCurrentTickTime = inNewTime;
            mTimeTickArgs.mTickType = inTickType;

            if (TimeTick != null)
                TimeTick(inSender, mTimeTickArgs);
        }

        #region startup/shutdown stuff
        /// <summary>
        /// Receive first of three init notifications.
        /// </summary>
        void IOwnedBySequencer.InitPhase1(SequencerBase inSeq)
        {
            // Phase 1 builds the configuration lists and the cache manager before the pipeline is
            // wired, because the standard events in phase 3 and the CDP routing need these lists
            // to exist.
            mCDPList = new ChannelDataPathList();
            mEDList = new EventDefinitionList();

            mDFCacheManager = new DF.SignalCache.CacheManager();

            ConnectPipelineTopology();

            // The tick handler is attached once here, at startup. Starting and stopping ticks
            // later only starts and stops the timer, so handlers never stack up across runs.
            mTimeTicker.Tick += new EventHandler(mTimeTicker_Tick);
        }

        /// <summary>
        /// Receive second of three init notifications.
        /// </summary>
        void IOwnedBySequencer.InitPhase2()
        {
        }
        
        /// <summary>
        /// Receive third of three init notifications.
        /// </summary>
        void IOwnedBySequencer.InitPhase3()
        {
            // This runs in phase 3 because EDList is only created in phase 1.
            AddStandardEvents();
        }

        private void AddStandardEvents()
        {
            AddUniqueEventDefinition( new EventDefinition( EEventType.eGTRV1,
                true, "Above 1v", "Sample value is above 1v",
                1.0f, 0.0f ) );
            AddUniqueEventDefinition( new EventDefinition( EEventType.eLEQV1,
                true, "Less than -1v", "Sample value is below -1v",
                -1.0f, 0.0f ) );
            AddUniqueEventDefinition( new EventDefinition( EEventType.eSineAtV1, 
                true, "60 Hz detected", "Strong 60 Hz component in signal", 
                60.0f, 0.0f ) );
            AddUniqueEventDefinition( new EventDefinition( EEventType.ePosSlope ,
                false, "Positive slope", "The signal trends upward",
                0.0f, 0.0f ) );
            AddUniqueEventDefinition( new EventDefinition( EEventType.eNegSlope,
                false, "Negative slope", "The signal trends downward",
                0.0f, 0.0f ) );
        }

        /// <summary>
        /// Connect blocks in dataflow pipeline. This is all of the connection points
        /// currently supported.
        /// </summary>
        protected void ConnectPipelineTopology()
        {
            // Get things hooked up in this order:
            // feedback, first: the time axes of the output containers made below draw its user
            // marks when they paint
            mDFFeedbackBlock = new DFFeedback();
            // hardware input block
            mDFHardwareInputBlock = new DFInputBlock();
            // Each block is wired in both directions before the next block is created. The block
            // gets its InStream, the stream gets its OutputBlock, and FirstInit runs after
            // InStream is set, so every block can see its upstream side during initialisation.
            mInputToStackStream = new DFStream();
            mDFHardwareInputBlock.BlockName = "Hardware input block";
            mDFHardwareInputBlock.FirstInit(this);
            mDFHardwareInputBlock.AddOutputStream(mInputToStackStream);
            mInputToStackStream.InputBlock = mDFHardwareInputBlock;

            // input filter stack
            mDFInputFilterStackBlock = new DFFilterStack();
            mDFInputFilterStackBlock.BlockName = "Input Filter Stack";
            mDFInputFilterStackBlock.InStream = mInputToStackStream;
            mInputToStackStream.OutputBlock = mDFInputFilterStackBlock;
            mDFInputFilterStackBlock.FirstInit(this);
            mInputFSToStorageStream = new DFStream();
            mDFInputFilterStackBlock.AddOutputStream(mInputFSToStorageStream);
            mInputFSToStorageStream.InputBlock = mDFInputFilterStackBlock;

            // storage manager
            mDFStorageManagerBlock = new DFStorageManager();
            mDFStorageManagerBlock.BlockName = "Storage Manager";
            mDFStorageManagerBlock.InStream = mInputFSToStorageStream;
            mInputFSToStorageStream.OutputBlock = mDFStorageManagerBlock;
            mDFStorageManagerBlock.FirstInit(this);
            mStorageToOutputFSStream = new DFStream();
            mDFStorageManagerBlock.AddOutputStream(mStorageToOutputFSStream);
            mStorageToOutputFSStream.InputBlock = mDFStorageManagerBlock;

            // output filter stack
            mDFOutputFilterStackBlock = new DFFilterStack();
            mDFOutputFilterStackBlock.BlockName = "Output Filter Stack";
            mDFOutputFilterStackBlock.InStream = mStorageToOutputFSStream;
            mStorageToOutputFSStream.OutputBlock = mDFOutputFilterStackBlock;
            mDFOutputFilterStackBlock.FirstInit(this);
            mOutputFSToOutputStream = new DFStream();
            mDFOutputFilterStackBlock.AddOutputStream(mOutputFSToOutputStream);
            mOutputFSToOutputStream.InputBlock = mDFOutputFilterStackBlock;

            // output manager
            mDFOutputManagerBlock = new DFOutputManager();
            mDFOutputManagerBlock.BlockName = "Output Manager";
            mDFOutputManagerBlock.InStream = mOutputFSToOutputStream;
            mOutputFSToOutputStream.OutputBlock = mDFOutputManagerBlock;
            mDFOutputManagerBlock.FirstInit(this);

        }

        /// <summary>
        /// Only allow one instance in this list for a given (DataType,(int)ChannelFunction) combo.
        /// </summary>
        /// <param name="inCDP">CDP to add, if unique.</param>
        public void AddCDP(ChannelDataPath inCDP)
        {
            // Uniqueness is checked by Name only, even though the summary mentions a type and
            // function combo. A duplicate name throws, and the list is left unchanged.
            foreach (ChannelDataPath cdp in CDPList)
            {
                if (cdp.Name == inCDP.Name)
                {
                    throw (new Exception("Duplicate CDPs not allowed"));
                }
            }
            CDPList.Add(inCDP);
        }

        public void AddUniqueEventDefinition(EventDefinition inED)
        {
            // Duplicates are dropped silently, using EventDefinition.Equals. Calling this again
            // with the same definitions, as phase 3 does, adds nothing.
            foreach (EventDefinition e in EDList)
            {
                if (e.Equals(inED))
                    return;
            }
            EDList.Add(inED);
        }

        /// <summary>
        /// Returns the stored instance that equals the argument, or null when there is none, so
        /// callers can share the registered object rather than their own copy.
        /// </summary>
        public EventDefinition MatchED(EventDefinition inED)
        {
            foreach (EventDefinition e in EDList)
            {
                if (e.Equals(inED))
                    return e;
            }
            return null;
        }

        /// <summary>
        /// Delete all lists used to configure the dataflow subsystem.
        /// </summary>
        public void ClearConfigurationLists()
        {
            // Only the CDP list is cleared here. Event definitions survive, and so do filters
            // already added to the input filter stack.
            CDPList.Clear();
        }
        #endregion

        #region dataflow routing and time management activities
        /// <summary>
        /// Put pipeline blocks in a state such that they are ready to do work.
        /// This is called after the InitializationPipelineConfiguration data is
        /// received by the controller. It's function is to allocate buffers, do
        /// init-type stuff, etc.
        /// Note that this function only gets called when the pipeline will actually 
        /// be used. Important preliminary config steps such as where to write data
        /// and whether to run at all are not done here -- they're done upon command
        /// to start.
        /// </summary>
        public void PrepForRun()
        {
            // reinit synchers to be empty.
            SynchManager.Get().ClearAllSynchers();

            // Each input channel that has noise options enabled gets its own FilterSqEmg in the
            // input filter stack. The same filter is also recorded on the CDP. The filter's
            // instance name lists the enabled jobs, e.g. "Remove Mean, Line noise rejection".
            foreach (ChannelDataPath cdp in CDPList)
            {
                foreach (string channelID in cdp.InputBlock.ChanNames)
                {
                    // The cast and the indexer assume that every channel named by a CDP already
                    // exists in the hardware block's channel list. A missing channel fails here.
                    InputBlockChannel blockChan = (InputBlockChannel)Get().DFHardwareInputBlock.InternalChannelList[channelID, cdp.InputBlock.SS];

                    if (blockChan.AcCouple || blockChan.LineNoiseReject || blockChan.MotionArtifactSupress)
                    {
                        List<string> noiseJobs = new List<string>();
                        if (blockChan.AcCouple) noiseJobs.Add("Remove Mean");
                        if (blockChan.LineNoiseReject) noiseJobs.Add("Line noise rejection");
                        if (blockChan.MotionArtifactSupress) noiseJobs.Add("Motion artifact suppression");

                        FilterSqEmg minputFilter = new FilterSqEmg();
                        FilterSqEmg filter = (FilterSqEmg)Get().DFInputFilterStackBlock.AddFilter(minputFilter);
                        filter.AcCouple = blockChan.AcCouple;
                        filter.LineNoiseReject = blockChan.LineNoiseReject;
                        filter.MotionArtifactSupress = blockChan.MotionArtifactSupress;
                        filter.InstanceName = String.Join(", ", noiseJobs.ToArray());

                        cdp.InputFilterStackBlock.FilterInstances.Add(filter);
                    }
                }
            }
            
            // Channel configuration is propagated down the pipeline before any block preps, so
            // each block allocates its buffers for the final channel set, which includes the
            // filters added above.
            mDFHardwareInputBlock.PropagateChannelConfig();

            // Pass 1
            mDFHardwareInputBlock.PrepForRun();
            mDFInputFilterStackBlock.PrepForRun();
            mDFStorageManagerBlock.PrepForRun();
            mDFOutputFilterStackBlock.PrepForRun();
            mDFOutputManagerBlock.PrepForRun();

            mPreppedForRun = true;

            // inform everyone of the new time, which could be anything.
            TimeAdvancedEventArgs args;
            args = new TimeAdvancedEventArgs();
            // The readouts are reset to a stopped state at time zero so the UI does not show the
            // previous run's time before the new run starts.
            args.State = ETimeAdvancedState.eTAStopping;
            args.NewCurrentSampleTime = new SampleTime(0);
            UpdateDFTimeReadouts(args);
        }

        /// <summary>
        /// Physically start dataflow. This means starting the deck manager or the deck manager and
        /// wave manager.
        /// </summary>
        public virtual bool StartDF()
        {
            bool rtn = false;
            try
            {
                SignalUtilities.ClearSigCharCache();

                LogCollectionStart();

                DumpFilterStacks();

                this.TimeVisible = EFuzzyTimeInterval.Typical;
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eSevInformational, 
                    "Starting dataflow with " + CDPList.Count + " channel data path(s) at " + this.SampleRate + 
                    " Hz for " + this.RequestPlayDuration + " sec.");
                
                // Reset pipeline's notion of current time before UIs try to access it.
                this.CurrentDFTime = SampleTime.Min(SampleTime.Zero, FirstAvailableTime);
                // A play duration of 0 means play until stop, and keeps the previous
                // LastAvailableTime. Otherwise the duration is converted to samples, e.g. 10 s at
                // 2000 Hz ends at 20000.
                if (RequestPlayDuration != 0.0)
                    LastAvailableTime = new SampleTime(RequestPlayDuration * SampleRate);
                // DataFlowing is set before the blocks start so that StopDF in the catch below
                // will tear down a half-started pipeline. StopDF does nothing while DataFlowing is
                // false.
                DataFlowing = true;
                mIsPaused = false;
                RaiseTimeAdvancedStarting(this, FirstAvailableTime);

                // Start everybody.

                mDFHardwareInputBlock.PopulateRunInfo();

                // Blocks are started from downstream to upstream. Every consumer is running before
                // the hardware at the head begins to produce data.
                mDFOutputManagerBlock.StartDF();

                mDFOutputFilterStackBlock.StartDF();

                mDFStorageManagerBlock.StartDF();

                mDFInputFilterStackBlock.StartDF();

                mDFHardwareInputBlock.StartDF();

                rtn = true;
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Acquisition was not started." + Environment.NewLine + "Reason: " + e.Message,
                                "EMGworks",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // A failure at any point stops whichever blocks did start. The method then returns
                // false rather than throwing.
                StopDF();
                rtn = false;
            }
            return rtn;
        }

        public virtual void PauseOrResumeDF()
        {
            // One call toggles between paused and running. Pausing only changes the label and the
            // tick handler. The pipeline blocks are not told to pause.
            mIsPaused = !mIsPaused;
            if (IsPaused)
            {
                string s;
                TimeImagerInfo tlapi;

                tlapi = new TimeImagerInfo((double)(DFController.Get().SampleRate), DateTime.Today);
                // The paused label uses the TimeOfDay format from a midnight-based imager, while
                // the running label uses Duration.
                s = SampleTime.FormatTimeString(DFController.Get().CurrentDFTime, tlapi, SampleTime.SampleTimeDisplayFormat.TimeOfDay);
                LowerAppReadout.Get().ProgressBarLabelText = "Paused (" + s + ")";
            }
        }

        private void LogCollectionStart()
        {
        }

        private void DumpFilterStacks()
        {
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eSevInformational, "Filters in the Input Filter Stack:");
            foreach (DF.DFFilterBase f in DFInputFilterStackBlock.FilterList)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eSevInformational, "  " + f.DisplayName +
                    ", Enabled: " + f.BlockEnabled + ", Channels: " + f.InternalChannelList.Count);
            }
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eSevInformational, "Filters in the Output Filter Stack:");
            foreach (DF.DFFilterBase f in DFOutputFilterStackBlock.FilterList)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eSevInformational, "  " + f.DisplayName +
                    ", Enabled: " + f.BlockEnabled + ", Channels: " + f.InternalChannelList.Count);
            }
        }

        /// <summary>
        /// Physically stop dataflow.
        /// </summary>
        public virtual void StopDF()
        {
            // The flag stops re-entry, for example when a block's StopDF or a listener calls back
            // into StopDF. Because of the DataFlowing check, a second stop on a run that is
            // already stopped does nothing.
            if (mbStoppingDf || !this.DataFlowing)
                return;
            mbStoppingDf = true;
            try
            {
            // Leave chart plotter mode in any case (note we don't enter chart plotter
            // mode ever -- we leave it on -- which  means that we should never go in 
            // and out of the mode on the same run. Where'd this design come from?
            LeaveChartPlotterMode();
            // Unlike StartDF, blocks are stopped from upstream to downstream. The source is halted
            // first so that later blocks can drain what they already received.
            mDFHardwareInputBlock.StopDF();
            mDFInputFilterStackBlock.StopDF();
            mDFStorageManagerBlock.StopDF();
            mDFOutputFilterStackBlock.StopDF();
            mDFOutputManagerBlock.StopDF();

            // Kick up the user end states on the current, fresh run.
            RaiseTimeAdvancedStopping(this, CurrentDFTime);

            TellTestDataStopped(CurrentTest);
            }
            finally
            {
                DataFlowing = false;
                mbStoppingDf = false;
            }
        }
        private delegate void CallTestDelegate(TestDefinitionBase inTest);
        private void TellTestDataStopped(TestDefinitionBase inTest)
        {
            if (inTest == null)
            {
                return;
            }
            else
            {
                inTest.HandleStoppedDF();
            }
        }

        public virtual void CleanupAfterPrepForRun()
        {
            // Cleanup also removes every time and tick listener, so UI parts must subscribe again
            // for the next prepped run.
            mPreppedForRun = false;
            ClearAllTimeListeners();
            // Teardown runs from downstream to upstream, the reverse of PrepForRun.
            mDFOutputManagerBlock.CleanupAfterPrepForRun();
            mDFOutputFilterStackBlock.CleanupAfterPrepForRun();
            mDFStorageManagerBlock.CleanupAfterPrepForRun();
            mDFInputFilterStackBlock.CleanupAfterPrepForRun();
            mDFHardwareInputBlock.CleanupAfterPrepForRun();
        }

        /// <summary>
        /// Cancel/discard the current run. This cancels any outstanding writes to a cache file,
        /// and returns the pipeline such that no checked data is available.
        /// </summary>
        public virtual void CancelDF()
        {
            mDFHardwareInputBlock.CancelDF();
            mDFInputFilterStackBlock.CancelDF();
            mDFStorageManagerBlock.CancelDF();
            mDFOutputFilterStackBlock.CancelDF();
            mDFOutputManagerBlock.CancelDF();

            // The test hears about the cancel before the stop. When data is flowing, StopDF then
            // also calls HandleStoppedDF on it.
            if (CurrentTest != null) CurrentTest.HandleCanceledDF();
            // StopDF returns early if no data is flowing, so cancelling an idle pipeline only runs
            // the block cancels and notifies the test.
            StopDF();
        }

        /// <summary>
        /// Remove listener from time references.
        /// </summary>
        public void ClearAllTimeListeners()
        {
            // Setting the event fields to null drops every subscriber at once, including any that
            // are not tied to the current run.
            CDSNewTimeAdvanced = null;
            TimeTick = null;
        }

        /// <summary>
        /// Get set to run constant framerate dataflow. This must be called on the UI thread so 
        /// that the timer being created is associated with that thread instead of the comm thread.
        /// </summary>
        public void EnterChartPlotterMode()
        {
            // The mode flag is set before ticking starts so that listeners handling the start tick
            // already see ChartPlotterMode as true.
            mChartPlotterMode = true;
            StartTimeTicking();
        }

        /// <summary>
        /// Disable constant framerate dataflow.
        /// </summary>
        public void LeaveChartPlotterMode()
        {
            StopTimeTicking();
            mChartPlotterMode = false;
        }
        /// <summary>
        /// Now the controller is providing the time ticks
        /// </summary>
        protected void StartTimeTicking()
        {
            // Reset counters for this run. This resets the clocks so jitters don't
            // accumulate.
            mTickCount = 0;
            // Frame rate is converted to a timer period in ms, e.g. 10 Hz gives 100 ms. A
            // FrameRate of 0 would make this division produce infinity.
            mTimeTicker.Interval = (int)(1000 * (1.0 / this.FrameRate));
            this.TimeTickWidthMs = mTimeTicker.Interval;
            mTii = new TimeImagerInfo(DFController.Get().SampleRate, DateTime.Now);
            CurrentTimeTickTime = CurrentDFTime;
            // Samples advanced per tick, e.g. 2000 Hz / 10 fps = 200 samples.
            mTimeTickDelta = ((double)(DFController.Get().SampleRate)) / FrameRate;
            // Broadcast start incase we're already in chart plotter mode.
            RaiseTimeTick(this, ETimeTickFunction.eTTStartTicks, CurrentTimeTickTime);
            // Start ticking
            mTimeTicker.Start();
        }

        protected void StopTimeTicking()
        {
            // Stop is broadcast only when the timer was actually running, so StopDF calling this
            // on a run that is not ticking raises no eTTStopTicks.
            if (mTimeTicker.Enabled)
            {
                mTimeTicker.Stop();
                // Broadcast stop
                RaiseTimeTick(this, ETimeTickFunction.eTTStopTicks, CurrentTimeTickTime);
                mTii = null;
            }
        }
        /// <summary>
        /// Advance the tick time, never behind the pipeline time, and raise a time tick.
        /// Ticks are skipped while paused or waiting for a trigger.
        /// </summary>
        protected void mTimeTicker_Tick(object sender, EventArgs e)
        {
            if (IsPaused) return;
            if (WaitingForTrigger) return;
            // Tick time is computed from the tick count, not added up from previous ticks, so
            // rounding does not build up. For example, tick 3 at a delta of 200 is always sample
            // 600.
            mTickCount++;
            CurrentTimeTickTime = new SampleTime(Utilities.Utilities.RoundI(mTickCount * mTimeTickDelta));
            // When the pipeline gets ahead of the timer, the tick jumps to pipeline time. Ticks
            // never report a time earlier than CurrentDFTime.
            CurrentTimeTickTime = SampleTime.Max(CurrentTimeTickTime, CurrentDFTime);

            RaiseTimeTick(this, ETimeTickFunction.eTTTick, CurrentTimeTickTime);
        }

        /// <summary>
        /// Dump the channel lists of every block along the pipeline.
        /// </summary>
        public void DumpDFPipeline(Logger logger)
        {
            // Follows only the first output stream of each block from the hardware block. The loop
            // ends at the first block that has no output streams, which is the output manager.
            DFStream stream = DFHardwareInputBlock.OutStreamList[0];
            do
            {
                stream.InputBlock.InternalChannelList.DumpChannelList(true, logger, "  ICL");
                if (stream.OutputBlock.OutStreamList.Count > 0)
                    stream = stream.OutputBlock.OutStreamList[0];
                else
                    stream = null;
            } while (stream != null);
        }

        public class TimeTickEventArgs
        {
            public SampleTime mNewCurrentTickTime; // Yes, I know:  tacit and not actually enforced
            public ETimeTickFunction mTickType;
        }

        public delegate void TimeTickEventDelegate(object sender, TimeTickEventArgs e);

        public enum EFuzzyTimeInterval { Tiny, Typical, Long, Huge };

        private System.Windows.Forms.Timer mTimeTicker = new System.Windows.Forms.Timer();

        private TimeTickEventArgs mTimeTickArgs = new TimeTickEventArgs();

        private bool mChartPlotterMode = false;

        /// <summary>
        /// Translate frame rate into sample delta per frame
        /// </summary>
        private double mTimeTickDelta;

        /// <summary>
        /// Tick count per run
        /// </summary>
        private long mTickCount;

        private TimeImagerInfo mTii;

        private static Logger logger;

        public enum ETimeTickFunction
        {
            eTTStartTicks,      // Time ticks for the first time in this run/mode
            eTTStopTicks,       // No more time ticks
            eTTTick             // A regular time tick
        }


        public enum ETimeAdvancedState
        {
            eTAStarting,
            eTARunning,
            eTAStopping
        }

        #endregion
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime;
using Utilities;
using Base;
using DF.SignalCache;


namespace DF
{
    ///<summary>
    ///Derive from this class and PipelineOutputContainerBase to make a new output type. For example,
    /// see the "WaveformDisplayWithLabels" example in DFBlocksLib
    ///</summary>
	public class PipelineOutputBase : DFBlockBase, Base.IParameterizedBlock
    {
        private const int WHEEL_DELTA = 120;
        private new static Utilities.Logger loggerData = new Utilities.Logger("PipelineOutputBaseData");
        protected TimeAxis mThisTimeAxis;

        #region CDS Handling delegates

        //These delegates are required to nicely marshall the CDS handling events to the UI thread
        //(via the object's Invoke mechanism.) The UI thread will then call the UI-specific
        //event-handling routines in their own thread.

        private delegate void ChannelDataSource_DataReadyEventCallback(object sender, DataUser.DataReadyEventArgs e);
        #endregion


        #region ctors
        public PipelineOutputBase()
        {
            InitializeComponent();
            CommonInit();
            SetStyle(ControlStyles.Selectable, true);
        }


        void CommonInit()
        {
            mPortList = new POPortList();
            mDrawingParameters = new Base.DrawingParameters();
            this.Enter += new EventHandler(PO_Enter);
            this.MouseWheel += new MouseEventHandler(PipelineOutputBase_MouseWheel);
        }

        void PipelineOutputBase_MouseWheel(object sender, MouseEventArgs e)
        {
            // One detent is 120 units, so a Delta of 240 scrolls two tick widths and a positive
            // delta moves later in time. Integer division drops partial deltas, so fine-grained
            // wheels smaller than 120 scroll nothing.
            int clicks = (e.Delta / WHEEL_DELTA);
            Utilities.SampleTime lss = ThisTimeAxis.TickmarkWidth * clicks;
            ((HandledMouseEventArgs)e).Handled = true;
            ThisTimeAxis.MoveTime(ThisTimeAxis.LeftTime + lss, false, true);
        }
        #endregion

        #region overrides
        public override object Clone()
        {
            PipelineOutputBase retVal = (PipelineOutputBase)base.Clone();
            retVal.TemplateID = TemplateID;
            // Settings are copied through GetParameters/SetParameters; a subclass that returns
            // null copies nothing.
            retVal.SetParameters(GetParameters());
            return retVal;
        }
        #endregion

        #region Public Properties

        public string POName
        {
            get
            {
                return ((IEMGSnapIn)this).Description.SnapinName;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string InstanceName
        {
            get { if (String.IsNullOrEmpty(mInstanceName)) return POName; return mInstanceName; }
            set { mInstanceName = value; }
        } string mInstanceName = "";

        public int InstanceNumber
        {
            get { return BlockIDNumber; }
        }

        public int TemplateID 
        {
            get { return mTemplateIndex; }
            set { mTemplateIndex = value; }
        } int mTemplateIndex = -1;

        public TimeAxis ThisTimeAxis
        {
            get { return mThisTimeAxis; }
            set { mThisTimeAxis = value; }
        }

        public virtual Control MarkerTailSurface
        {
            get { return this; }
        }

        public bool SupportMarkerTails
        {
            get { return mSupportMarkerTails; }
            set { mSupportMarkerTails = value; }
        } bool mSupportMarkerTails = true;

        public POPortList PortList
        {
            get { return mPortList; }
            set { mPortList = value; }
        } POPortList mPortList;

        public Base.DrawingParameters DrawingParameters
        {
            get { return mDrawingParameters; }
            // Setting the parameters relays the panel straight away.
            set { mDrawingParameters = value; DoLayout(); }
        } Base.DrawingParameters mDrawingParameters;

        public SampleValueAxis BandYAxis
        {
            get { return mBandYAxis; }
            set { mBandYAxis = value; }
        } protected SampleValueAxis mBandYAxis;

        public PipelineOutputContainerBase ParentPOC
        {
            get { return mParentPOC; }
            set { mParentPOC = value; }
        } PipelineOutputContainerBase mParentPOC;

		public POPort MainPort
		{
			get { return mMainPort; }
			set { mMainPort = value; }
		} POPort mMainPort;

		public int MinHeight
		{
			get { return mMinHeight; }
			set { mMinHeight = value; }
		} int mMinHeight = 20;

		public bool ShowYReadouts
		{
			get { return mShowYReadouts; }
			set { mShowYReadouts = value; }
		} bool mShowYReadouts = true;

		public bool ShowFullYAxis
		{
			get { return mShowFullYAxis; }
			set { mShowFullYAxis = value; }
		} bool mShowFullYAxis = true;

		public int LeftMatterWidth
		{
			get { return mLeftMatterWidth; }
			set { mLeftMatterWidth = value; }
		} int mLeftMatterWidth = kLeftMatterWidth;

		public bool DrawEvents
		{
			get { return mDrawEvents; }
			set { mDrawEvents = value; }
		} bool mDrawEvents = true;

        public const int kLeftMatterWidth = 210;


        public object POMaximizeButton { get { return mPOMaximizeButton; } set { mPOMaximizeButton = value; } }  private object mPOMaximizeButton;
        public object POShowYMarkersButton { get { return mPOShowYMarkersButton; } set { mPOShowYMarkersButton = value; } } private object mPOShowYMarkersButton;
        public object POGetYMarkersButton { get { return mPOGetYMarkersButton; } set { mPOGetYMarkersButton = value; } } private object mPOGetYMarkersButton;
        public object POFocusButton { get { return mPOFocusButton; } set { mPOFocusButton = value; } } private object mPOFocusButton;
        public object POYLinkZoomButton { get { return mPOYLinkZoomButton; } set { mPOYLinkZoomButton = value; } } private object mPOYLinkZoomButton;

        public bool ShowBandToolStrip
        {
            get { return mShowBandToolStrip; }
            set { mShowBandToolStrip = value; }
        } bool mShowBandToolStrip = true;

        public bool ISFocusPO
        {
            get { return ContainsFocus; }
        }

        public byte[] RestoredParameterStream
        {
            get { return mRestoredParameterStream; }
            set { mRestoredParameterStream = value; }
        } byte[] mRestoredParameterStream;

        public bool ShowMarkersGradient
        {
            get { return mShowMarkersGradient; }
            set { mShowMarkersGradient = value; }
        } bool mShowMarkersGradient;

        #endregion

		#region Public Functions
		public override string ToString()
        {
            return InstanceName;
        }
		//This function is called regularly.
		//Return null if you don't need the strings saved.
		public virtual byte[] SerializeParameters()
        {
            return Utilities.Utilities.SerializeOneObject(GetParameters());
        }

        //Called assoon as I can get the settings stream
        public virtual void DeserializeParameters(byte[] inFromThisStream)
        {
            mDeserializedParameters = Utilities.Utilities.DeserializeStream(inFromThisStream);
            // The deserialized object is kept in a field as well as being passed to SetParameters.
            SetParameters(mDeserializedParameters);
        } object mDeserializedParameters;

        ///<summary>
        ///For user created PO, Return one object with all the parameters inside of it 
        /// that need to be serialized. This is called either if the user closes a setup and
        /// saves it, or if the DisplayParamsUI method calls it to find parameters to persist. 
        /// This object will appear later in your SetParameters method.
        ///<returns>NULL if you don't need to save parameters </returns>
        ///</summary>
        public virtual ObjectList GetParameters()
        {
            return null;
        }

        ///<summary>
        ///For user created PO, Set the objects in your blocks so that they reflect the settings
        /// in this object. These must be the same types as the types you returned from
        /// GetParameters() above.
        /// This is called before your DisplayParametersUI is called, after deserizliation
        /// has completed.
        ///<param name="inTopObj">If not NULL, the object(s) that came from GetParameters</param>
        ///</summary>
        public virtual void SetParameters(object inTopObj)
        {
        }

		//This returns true if the two streams are equal without considering the things in
		//the streams that we know might naturally change over time. (e.g., if the list is
		//changed when you click OK, but you've clicked CANCEL, you won't want to restore the
		//new list. Here's the good spot to determine what's "the same" and what is different
		//enough to inspect more.
		//If we can't detmine simply, ask the simplest form is to just compare the streams.
		public virtual bool ParameterStreamsEqual(byte[] inA, byte[] inB)
        {
            return Utilities.Utilities.CompareStreamsAsObjects(inA, inB);
        }
		#region New Interface Stuff

		public virtual void UpdateUIFromParameters()
		{
			return;
		}

        public virtual bool CanDisplayParameters()
        {
            return false;
        }


        public virtual void DisplayParametersUI(Base.IParameterizedBlockUIHost inHost)
        {
        }

        public virtual void DoneDisplayParameters()
        {
        }

        #endregion

		/// <summary>
		/// This is where a PO could post a dataset to a subclass of channelmanager to configure the channels
		/// </summary>
        public virtual void InitInstance()
        {
        }
#endregion
        
        /// <summary>
        /// Called if the user deletes this POI
        /// </summary>
        public virtual void UnhookFromOutputManager()
        {
            ClearAllChannelStuff();
            return;
        }

        public override void PrepForRun()
        {
            base.PrepForRun();
        }

        public override void StartDF()
        {
            // Data logging is buffered only while the flow is running and goes back to unbuffered
            // on stop.
            loggerData.UseBuffering = true;
            base.StartDF();
        }

        public override void StopDF()
        {
            loggerData.UseBuffering = false;
            base.StopDF();
            // Repaints the whole panel and its children once data stops so the final state is
            // drawn.
            Invalidate(true);
        }

		public override void CleanupAfterPrepForRun()
        {
			base.CleanupAfterPrepForRun();
            // Disconnects from the data sources before clearing the strips, because unhooking
            // walks MainPort.Strips to find the channels.
            UnhookFromCDSs();

            foreach (POPort poi in PortList)
                poi.Strips.Clear();
        }

		public override void RemoveAllCDSListeners()
        {
            base.RemoveAllCDSListeners();
            if (MainPort != null)
            {
                foreach (OMStrip chan in MainPort.Strips)
                {
                    OutputManagerChannel outputChannel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(chan);
                    outputChannel.ChannelDataSource.CDSNewTimeAvailable -= ChannelDataSource_CDSNewTimeAvailable;
                    chan.DataUser.CDSDataReady -= ChannelDataSource_CDSDataReady;
                }
            }
        }

        public override void HookInputCDSs()
        {
            base.HookInputCDSs();

			// The handlers are checked with IsRegistered before subscribing, so calling
			// HookInputCDSs again does not add a second subscription.
			DataUser.DUDataReadyEventDelegate cdd = new DataUser.DUDataReadyEventDelegate(ChannelDataSource_CDSDataReady);
            ChannelDataSource.CDSTimeAvailableEventDelegate cttd = new ChannelDataSource.CDSTimeAvailableEventDelegate(ChannelDataSource_CDSNewTimeAvailable);

            foreach (OMStrip chan in MainPort.Strips)
            {
                OutputManagerChannel outputChannel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(chan);
                if (!outputChannel.ChannelDataSource.IsRegistered(cttd))
                    outputChannel.ChannelDataSource.CDSNewTimeAvailable += cttd;
                if (!chan.DataUser.IsRegistered(cdd))
                {
                    chan.DataUser.CDSDataReady += cdd;
                }
            }
        }

        public void ChannelDataSource_CDSDataReady(object sender, DataUser.DataReadyEventArgs e)
        {
            //We can get this after the UI has been shut down. If that is the case, we don't want to 
            // refer to the UI to process this (like a beginInvoke() call might do.)
            // We want to get the data eagerly, so we handle this here.
            if (IsDisposed || Disposing)
            {
                return;
            }

            //The output manager resamples on pool threads, so the data can come in off the UI
            // thread: it is handed to the UI thread, where the band draws.
            if (InvokeRequired)
            {
                BeginInvoke(new ChannelDataSource_DataReadyEventCallback(ChannelDataSource_CDSDataReady), sender, e);
                return;
            }
            DataUser du = ((DataUser)sender);
            ChannelDataSource cds = du.ChannelDataSource;
            HandleDataReady(e, cds, du);
        }

        protected virtual void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
        {
        }

        protected void ChannelDataSource_CDSNewTimeAvailable(object sender, ChannelDataSource.TimeAvailableEventArgs e)
        {
			ChannelDataSource cds = (ChannelDataSource)sender;
            HandleTimeAvailable(e, cds);
        }

        protected virtual void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
        }

        internal POPort PortFor(EDFChannelDataType inChannelType)
        {
            foreach (POPort poi in PortList)
            {
                if (poi.ChanType == inChannelType)
                    return poi;
            }
            return null;
        }

		protected virtual void LoadAllData(Utilities.SampleTime inNewLeft, Utilities.SampleTime inNewRight, int inDataZoomFactor)
        {
			SampleTime newFrom = inNewLeft;
			SampleTime newTo = inNewRight;
            // Empty or reversed ranges load nothing. The range is then clipped to the visible axis
            // and the current flow time, so future samples are never requested.
            if (newFrom >= newTo)
                return;

			newFrom = SampleTime.Max(newFrom, ThisTimeAxis.LeftTime);
			newTo = SampleTime.Min(newTo, DFController.Get().CurrentDFTime);
			newTo = SampleTime.Min(newTo, ThisTimeAxis.RightTime);
			
            if ((long)(newTo - newFrom) <= 0)
                return;
            
            foreach (OMStrip chan in MainPort.Strips)
            {
                OutputManagerChannel outputChannel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(chan);
                //This scales the timing from wall time down to sample numbers.
                double chanLySampleRate = ((InputBlockChannel)(outputChannel.OriginChannel)).PerChannelSampleRate / DFController.Get().SampleRate;

                //inDataZoomFactor comes from the DZ factor slider. 
                //The PerChanLY had better be greater than the DZ setting.
                int desiredLY = Math.Max((int)(inDataZoomFactor * chanLySampleRate), 1);
                outputChannel.ChannelDataSource.LoadData(outputChannel, newFrom * chanLySampleRate, newTo * chanLySampleRate, desiredLY);
            }
        }

        #region ValueAxis Options

        #region AutoZoom

        public virtual void DoAutoZoomY()
        {
            //Calculate a new Y axis based on the data we've got now
            double big = double.MaxValue;
            double little = double.MinValue;
            SampleTime left = ThisTimeAxis.LeftTime;
            SampleTime right = SampleTime.Min(ThisTimeAxis.RightTime, DFController.Get().CurrentDFTime);

            //Include each channel's data in the computation.
            foreach (OMStrip chan in MainPort.Strips)
            {
                OutputManagerChannel outputChannel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(chan);
                //This scales the timing from wall time down to sample numbers.
                double chanLySampleRate = ((InputBlockChannel)(outputChannel.OriginChannel)).PerChannelSampleRate / DFController.Get().SampleRate;
                SignalUtilities.SignalCharacteristicData newSCD = SignalUtilities.CalculateSignalCharacteristics(left * chanLySampleRate, right * chanLySampleRate, outputChannel);
                big = Math.Min(big, newSCD.mMinSampleValue);
                little = Math.Max(little, newSCD.mMaxSampleValue);
            }

            //minimum delta we need for meaningful graphing.
            if (big >= little)
                return;

            // Pads each side by 1/20 of the span; a range from 0 to 100 becomes -5 to 105.
            double wid = (little - big) / 20.0;
            big -= wid;
            little += wid;

            //Set the new axis up.
            BandYAxis.ZoomToFit(big, little, true);
        }
        #endregion
        #endregion

        public virtual void SetupYAxis()
        {
        }

        #region TimeAxis Handling

        public virtual void SetCollapseLeftArea(bool inCollapsed)
        {
        }

        public virtual void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
        }

        public virtual void UpdateNonCurveData(bool inForceUpdate)
        {
        }

        #endregion

        #region UI Events

        //If we've got it, we want to draw it. We're not waiting around for invals to come back.
        protected virtual void PO_Enter(object sender, EventArgs e)
        {
            // ParentPOC must be set before the panel takes focus. The old and the new focus panel
            // are both redrawn so the focus highlight moves.
            PipelineOutputBase oldFocus = ParentPOC.FocusPO;
            ParentPOC.FocusPO = this;
            if (oldFocus != null)
                oldFocus.Invalidate(true);
            Invalidate(true);
        }

        public virtual void DoPaint(PaintEventArgs inArgs)
        {
        }

        //Called when the parent view is sized or after any visibility or membership changes
        public virtual void DoLayout()
        {
        }
        #endregion

        #region IDisposable Members

		public virtual void DoneWithBand()
        {
        }

        #endregion

        public virtual void FinalInit()
        {
        }

        //POIs are long lived. When the POC decides to remove one, it Dispose()s it, so we may want to do something.
        protected override void Dispose(bool disposing)
        {
            // Channel links are cleared on every Dispose call, including finalizer calls where
            // disposing is false.
            ClearAllChannelStuff();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
// 
// PipelineOutputBase
// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.BlockName = "PipelineOutputBase";
			this.Size = new System.Drawing.Size(519, 397);
			this.ResumeLayout(false);
		}
		#endregion

    }
}

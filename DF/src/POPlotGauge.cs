using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.ComponentModel;
using Utilities;
using Base;
using DF.SignalCache;

namespace DF
{
   [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
   [ToolboxItem(true)]
   public partial class POPlotGauge : PipelineOutputBase, IEMGSnapIn
   {
      #region Variables and Constants
      private static Logger logger = new Logger("GaugePlotting");
      private static Logger loggerData = new Logger("GaugePlottingData");     
      public const string ksPOPlotGauge = "POPlotGauge";
      private SnapInDescription mDescription = new SnapInDescription("POPlotGauge", "Pipeline Output time series curve(s) gauge display");

      private IGaugesPanel mGaugePanel;

      //used by parameter setting user interface
      private IParameterizedBlockUIHost mInHost;
      private System.Windows.Forms.ToolTip mToolTip;
      private System.ComponentModel.IContainer components;
      private object updateSync = new object();
      #endregion
        #region Functions
        #region Constructors / Destructor
        /// <summary>
        /// constructor
        /// </summary>
        public POPlotGauge()
        {
            CommonInit();
        }

        /// <summary>
        /// Used to clone a POPlotter object.   Decendents of POPlotter should
        /// implement Clone in the following way:   Create on object "a" that represents the
        /// typed object, ie.g POPlotter a = (POPlotter) base.Clone().  Then 
        /// do here what you want to do to configure the clone.
        /// </summary>
        public override object Clone()
        {
            // The clone gets its own designer setup, port and port list instead of sharing those
            // copied by base.Clone.
            POPlotGauge a = (POPlotGauge)base.Clone();
            a.CommonInit();
            return a;
        }

        /// <summary>
        /// also end of constructor
        /// </summary>
        private void CommonInit()
        {
            // Designer setup must run before the port is created so the control's size and name
            // are in place first.
            InitializeComponent();
            // The main port takes time-series channels; the 8 and 0 are passed as they stand to
            // POPort.
            MainPort = new POPort("Time Series", EDFChannelDataType.eTimeSeries, 8, 0);
            PortList.Add(MainPort);

            //We don't create our MainPort InputCDS and BandYAxis because we don't need them.

            BandYAxis = null;
            // Minimum height in pixels for the block in its band.
            MinHeight = 50;
            //doesn't need this for now -- we don't support View Markers
            SupportMarkerTails = false;
            GaugePanel = new GaugesPanel();
        }
        #endregion
            #region Properties

        /// <summary>
        /// Inherited.   Used to homoginize the property grid entry for
        /// display of the description.
        /// </summary>
        SnapInDescription IEMGSnapIn.Description
        {
            get
            {
                return mDescription;
            }
        }

        /// <summary>
        /// Gets or sets the reference to the GaugesPanel associated with this plot.
        /// </summary>
        public IGaugesPanel GaugePanel
        {
            get
            {
                return mGaugePanel;
            }
            set
            {
                // For Control only objects (i.e generic UserControls) we need to handle specially
                Control c = value as Control;
                
                // This needs to be called within a semaphore some how.   Do it in the 
                // Start function of the DF.
                mGaugePanel = value;
                // Clearing first keeps only one panel hosted; a second assignment would otherwise
                // stack the old and new panels as sibling controls.
                this.Controls.Clear();
                // The value is added even when it is not a Control, in which case c is null;
                // GaugePanelControl then returns null and FinalInit and DoLayout dereference it.
                this.Controls.Add(c);
            }
        }

        /// <summary>
        /// Gets a handle to the GaugePanel if it's a Control.  Returns Null if not.
        /// </summary>
        public System.Windows.Forms.Control GaugePanelControl
        {
            get
            {
                return mGaugePanel as Control;
            }
        }

        #endregion
        #region Methods
        #region Public Methods

        /// <summary>
        /// Overloaded from LifecycleManager.  Auto save and Auto Restore use this
        /// function to get a collection of values that should be restores to their 
        /// pre-run values.
        /// </summary>
        /// <returns></returns>
        public override ObjectList GetParameters()
        {
            ObjectList ol = new ObjectList();

            //Add parameters one at a time in the order that you want to restore them in.
            ol.Add(Height);

            return ol;
        }

        /// <summary>
        /// Overloaded from LifecycleManager.  Used to restore parameters.  Used by AutoSave and
        /// AutoRestore.
        /// </summary>
        /// <param name="inTopObj"></param>
        public override void SetParameters(object inTopObj)
        {
            base.SetParameters(inTopObj);
            // The list must hold values in the order GetParameters added them; Height is first, so
            // index 0 is read back as an int.
            ObjectList ol = (inTopObj as ObjectList);

            int i = 0;
            // A null or non-ObjectList argument makes ol null and this indexing throws.
            Height = (int)ol[i++];
        }

        /// <summary>
        /// Inherited.   Called when the host app needs to present the parameter UI for this 
        /// pipeline block.    This object should cerate all the parameter display gadgets and 
        /// manage their life time.   There is a "mInHost.Close" function that may be called
        /// by an IEMGHost when the user accepts or rejects the changes.
        /// </summary>
        /// <param name="inHost">Host in which we should open our UI</param>
        public override void DisplayParametersUI(IParameterizedBlockUIHost inHost)
        {
            //Stash a copy of the host for use later
            mInHost = inHost;

            //GO ahead an clear the panel, otherwise the host does it after this function returns
            mInHost.HostPanel.Controls.Clear();
        }

        /// <summary>
        /// Overloaded method.   Used to indicate that the block is starting a pipeline run.   It
        /// must execute every time a Run is started.   
        /// </summary>
        public override void StartDF()
        {
            base.StartDF();

            // StartDF runs on every run start, so the static gauge values are re-applied each
            // time.
            for (int c = 0; c < MainPort.Strips.Count; c++)
            {
                UpdateStaticGaugeValues(c);
            }
        }

        /// <summary>
        /// Overloaded method.   Used to indicate that the block should update whatever it is
        /// displaying that is not plot data without requireing any additional data for that
        /// update.   For isx: gauge readouts, text box contentent, etc.   Scope floats in gauges.
        /// This will be called a lot of you put it in a timer, so design accordingly.
        /// </summary>
        /// <param name="inForceUpdate">The caller would like the block to make sure that 
        /// the display is up to date.   Most blocks should ignor this as this function is 
        /// typically only by things that issue it as a side effect of other actions.   
        /// The functionalities of this function do not filestone speed.   Additional 
        /// optimizations can be built into the pipeline block to avoid excessive updating,
        /// like recording the last timestamp at which you updated, or identifying some 
        /// other difference in the way the data to update was configured.   Why update
        /// twice?</param>
        public override void UpdateNonCurveData(bool inForceUpdate)
        {
            SampleTime time = SampleTime.Zero;

            // In chart plotter mode the gauges are refreshed only from HandleDataReady, where the
            // time comes from the data span, so here only a repaint is forced.
            if (!(DFController.Get().ChartPlotterMode))
            {
                // Gets the cti value to send to the update gauges function
                time = ThisTimeAxis.CTI.Time;

                //This function calls the UpdateGaugeValues function that updates the gauges
                UpdateGauges(time);
            }            

            // Force an update
            this.Invalidate(true);
            // Update paints synchronously after Invalidate, so the new gauge values show before
            // this call returns rather than on a later message loop pass.
            this.Update();
        }

        #region BPLabel
        private void UpdateGauges(SampleTime inTime)
        {
            SampleTime time = inTime;
            // One gauge update is made per strip of the main port at the same time value, indexed
            // from 0.
            for (int c = 0; c < MainPort.Strips.Count; c++)
            {

                //loop calls the function to update gauges
                UpdateGaugeValues(time, c);
            }

        }
        private void bandPlotArea1_MouseHover(object sender, EventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// This method this overloaded.   It called once after the block has been created.
        /// All initialization of the block that requies knowing it's time base, resolution,
        /// or having it report production of data back the the DF controller should be performed
        /// here.
        /// </summary>
        public override void FinalInit()
        {
            // Action, once inserted into band make sure it is filling it's container
            GaugePanelControl.Dock = System.Windows.Forms.DockStyle.Fill;

            // Do an initial layout
            DoLayout();

            // Outside chart plotter mode an initial load over the current axis span is requested
            // once the block has been created.
            if (!(DFController.Get().ChartPlotterMode))
            {
                LoadAllData();
            }

            // Force an update of all children
            this.Invalidate();

            // The tooltip is created here rather than in CommonInit, so it does not exist until
            // FinalInit has run.
            mToolTip = new System.Windows.Forms.ToolTip();
            mToolTip.Hide(this);            
        }
        /// <summary>
        /// This method is overloaded.   It is called after the pipeline has been built and 
        /// initialized and before the 'run' has actually started.  It must be idempotent to AUTOGO
        /// runs in the GUI.   It always executes before StartDF which is called on entering the 
        /// data streaming state.   Could be a good place to hook to the input MultiCDS if you
        /// want to know the MultiCDS configuration.
        /// </summary>
        public override void PrepForRun()
        {
            base.PrepForRun();

            //Hook up the inputCDS
            HookInputCDSs();

            // The gauges must be configured from the strips before the static values are set
            // below, so each strip index from 0 to Strips.Count - 1 has a gauge to write to.
            GaugePanel.ConfigureGauges(MainPort.Strips);

            // Static values are set here and again in StartDF, so both the pre-run state and each
            // started run show them even if only one of the two runs.
            for (int c = 0; c < MainPort.Strips.Count; c++)
            {
                UpdateStaticGaugeValues(c);
            }

        }

   
        /// <summary>
        /// To be able to perform work requiring a a graphic context.... like init, you can
        /// grab the thread in this function and call the function you want initialization in.
        /// </summary>
       
        delegate void EventMgr_DataReadyEventCallback(DataUser.DataReadyEventArgs e);
        public void EventMgr_DataReadyEvent(DataUser.DataReadyEventArgs e)
        {
            // The callback is only marshalled onto the UI thread; when already on that thread it
            // returns without doing anything further.
            if (this.InvokeRequired)
            {
                EventMgr_DataReadyEventCallback d = new 
                    EventMgr_DataReadyEventCallback(EventMgr_DataReadyEvent);

                // Invoke blocks the calling thread until the UI thread has run the re-entered
                // call, which then finds InvokeRequired false.
                this.Invoke(d, new object[] { e });
            }
        }

        /// <summary>
        /// Overloaded - use this to turn off things that are included in FinalShutdown that 
        /// ARE NOT blockspecific when returning to File mode in the GUI.
        /// </summary>
        public override void DoneWithBand()
        {

        }

        /// <summary>
        /// Overloaded.   Needed to catch Up operations on CDSs to which you are connected.
        /// Also needed to implement pseudo-real-time and quasi-realtime block that are not
        /// driven back dirctly ansyscronously by the ChannelDataSource of reference.   For
        /// example, displays that are driven by other displays such as 'MAV Bar' and gauges.
        /// </summary>
        public override void HookInputCDSs()
        {
            base.HookInputCDSs();
        }

        /// <summary>
        /// Overloaded.   Used to disconnect from input CDSs.   Needs to handle Stop and
        /// CleanUp to make sure it removes event handlers.  CleanUp is called from C++
        /// to make sure that C++ no longer holds a refrerence to this object.  The C++ 
        /// does not componentize the object and thus cannot provoke a Dispose.
        /// </summary>
        public override void UnhookFromCDSs()
        {
            base.UnhookFromCDSs();
        }

        #region event handlers

        /// <summary>
        /// Overloaded.   Needed for plotter that are communicating a global time directly from
        /// Channel Data Sources.   This event is 'outside-in'.   This function will be called
        /// some time before HandleDataReady (above) as the first indicator that there is
        /// something to plot.    This is an energy saving dilemma:  could do multiple loads 
        /// of data for multiple lanes and lose 2/3 of the effort, or could burn up all the
        /// CPU's by consuming muliple lanes from call backs for each lane.   It is safe to
        /// update UI here becasue we know data is going to be requested.  The data request
        /// should be asyc, so that we don't wait for it, more responsive.
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">additional info</param>
        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            base.HandleTimeAvailable(e, cds);

            // requests data sync
            foreach (DataUser du in cds.DataUsers)
            {
                // Every data user of the source is asked for the new span at the axis zoom factor,
                // so the matching HandleDataReady calls follow and update the gauges.
                du.LoadData(e.mChannel, e.mT1, e.mT2, ThisTimeAxis.DataZoomFactor);
            }
        }

        /// <summary>
        /// Overloaded.   Needed for plotter that are communicating a global time directly from
        /// Channel Data Sources.   This event is 'outside-in'.   This function will be called
        /// some time after HandleTimeAvailable as the second indicator that there is
        /// something to plot.    For this plotter, it happens 'sync'.
        /// If it happens asynch, Control.Invoke can be used.   
        /// See MSDN: Control.InvokeRequired Property
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="e">additional info</param>
        protected override void HandleDataReady(DF.SignalCache.DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
        {
            base.HandleDataReady(e, cds, du);
            SampleTime time = SampleTime.Zero;
			if (DFController.Get().ChartPlotterMode)
            {
                // In chart plotter mode the gauge time is the midpoint of the delivered span: for
                // mT1 = 10 s and mT2 = 14 s it is 10 + (14 - 10) / 2 = 12 s. Otherwise the time
                // cursor (CTI) drives the gauges, so data arriving outside the cursor still
                // refreshes them at the cursor.
                time = (e.mT1 + ((e.mT2 - e.mT1) / 2d));
            }
            else
            {
                // Gets the cti value to send to the update gauges function
                time = ThisTimeAxis.CTI.Time;
            }

            //This function call is necessary for the gauges to update
			UpdateGauges(time);
        }
        #endregion

        /// <summary>
        /// Overloaded.   Mandatory.   The block should be prepared to recieve new
        /// time span with in which to make its data requests.   The UI of the block
        /// should also be reset in terms of its axis.    Blocks can track the PlotArea
        /// for clues about whether this request as been completed.   This is a two phase
        /// notification.   This is an initiation.
        /// </summary>
        /// <param name="e">Contains the time axis data for use with CDSs</param>
        public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
            // TimeAxisChanged can arrive before a time axis is attached; without this check the
            // LeftTime and RightTime reads below would throw.
            if (ThisTimeAxis == null)
            {
                return;
            }
            //Gets the new left and right sample times given in the TimeAxisChangedEventArgs
            SampleTime newLeft = ThisTimeAxis.LeftTime;
            SampleTime newRight = ThisTimeAxis.RightTime;

            // In chart plotter mode no load is requested on an axis change; data then reaches the
            // gauges only through HandleDataReady.
            if (!(DFController.Get().ChartPlotterMode))
            {
                // Loads all Data
                LoadAllData(newLeft, newRight, ThisTimeAxis.DataZoomFactor);
            }
        }

        /// <summary>
        /// Overloaded.   To receive notification that the block should draw in the window.
        /// Just because the data never gets there does not mean it should not draw in this
        /// sense.  Drawing is complete for this block when both TimeAxisChanged (above) finishes
        /// and DoPaint finishes becasue they need to happen in either order.
        /// </summary>
        public override void DoLayout()
        {
            //Turns off painting while changes are being made
            this.SuspendLayout();

            //GO configure static values (cloridn, title, axis labels , etc.)
            UpdateNonCurveData(true);

            //resumes the laying out of elements
            this.ResumeLayout(true);

            // Force an update of all children
            GaugePanelControl.Invalidate(true);
            this.Invalidate(true);
        }

        /// <summary>
        /// Standard Passthrough to base class.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        /// <summary>
        /// Uses the internal TA to convenient function for passing a load data request to a
        /// ChannelDataSourece.
        /// </summary>
        private void LoadAllData()
        {
            LoadAllData(ThisTimeAxis.LeftTime, ThisTimeAxis.RightTime, ThisTimeAxis.DataZoomFactor);
        }


        /// <summary>
        /// Overloaded.   Required to load data into internal state based on a bandshifting
        /// action.   Gets called now by timeaxischanged event handler.  In the future we 
        /// would like TimeAxisChanged to be sent by a third party state manager.   That will
        /// just call this direcly with the new state.
        /// </summary>
        /// <param name="inNewLeft">Where you want your data window to start</param>
        /// <param name="inNewRight">Where you want your data window to end</param>
        protected override void LoadAllData(SampleTime inNewLeft, SampleTime inNewRight, int inDataZoomFactor)
        {
            

        }

        /// <summary>
        /// Overloaded.   Paints the block's background, focus rectangle and name.
        /// </summary>
        /// <param name="inArgs"></param>
        public override void DoPaint(PaintEventArgs inArgs)
        {
            // The brushes and font made on each paint are never disposed, so every repaint
            // allocates new GDI objects.
            Brush b = new SolidBrush(DrawingParameters.BackgroundColor);
            // Location is in parent coordinates, so the filled rectangle is offset by the
            // control's own position within its parent.
            inArgs.Graphics.FillRectangle(b, new Rectangle(this.Location, this.Size));

            // Draw focus rectangle
            if (this.ContainsFocus)
                ControlPaint.DrawFocusRectangle(inArgs.Graphics, this.DisplayRectangle);

            Font f = new Font("Arial", 10);

            Brush brush = new SolidBrush(Color.Black);

            // The block name is drawn at a fixed 50,50 pixel offset whatever the control size.
            inArgs.Graphics.DrawString("POPlotGauge " + InstanceName, f, brush, new Point(50, 50));
        }

        /// <summary>
        /// Overridden.   Provides a way to dispose all of  your windows resources at once.
        /// When a componentized object is put on a user surface, it's components container 
        /// will call Dispose on that object when the user surface is disposed.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class, so only the base disposal runs unless it
            // is set elsewhere.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Usefull function for initializing windows Controls in particular.   This 
        /// functions are emitted into a the generic file InitializeComponent.Designer.cs
        /// which populates the partail class this. (.cs).   For specialized control
        /// there is occasionally a specialized implementation required that is not 
        /// practical to put in the Properties windows to perform design-time drag and drop.
        /// This is occasionally still necessary.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // POPlotGauge
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Name = ksPOPlotGauge;
            this.Size = new System.Drawing.Size(741, 104);
            this.ResumeLayout(false);

        }
        #endregion
        #region Private Methods

        #endregion
            #endregion
        #endregion
    }

    //The GaugeList is a strongly typed collection of gauges, each gauge is for 
    //gauging the value of a time series plot at the CTI
    public class GaugeList : List<Infragistics.Win.UltraWinGauge.UltraGauge>
    {
        public GaugeList() : base() { }
    }
}

/*
 * Hosts a list of plot bands for pipeline outputs inside a container whose time axis stays hidden
 * and zero-height, so the band area gets the full height. PrepForRun drives setup in order. It
 * restores the designer's axis, runs base and axis preparation, rebuilds one band per output in
 * POList, wires layout, time-axis and resize-timer events, and runs each band's final
 * initialisation. After that, time-axis changes are forwarded to the bands. Layout events,
 * band-area layout events and a deferred resize timer all lead into LayoutKids, which guards
 * against reentry and sets each band's left margin, axis display and toolstrip.
 */
using System;
using System.Resources;
using System.ComponentModel;

using Utilities;
using Base;
using System.Windows.Forms;

namespace DF
{
    /// <summary>
    /// Pipeline output container that shows its plot bands without a visible time axis.
    /// </summary>
    public class SubjectCurvePOC : PipelineOutputContainerBase
    {
        public const string ksSubjectCurvePOC = "SubjectCurvePOC";

        private static Logger logger = new Logger("POCControl");
        private static Logger loggerData = new Logger("PlottingData");

        public SubjectCurvePOC()
        {
            // InitializeComponent must run first because it creates timeAxis1 and BandListArea,
            // which InitUIStuff and every later method use.
            InitializeComponent();
            Name = ksSubjectCurvePOC;
            InstanceName = ksSubjectCurvePOC;

            InitUIStuff();
        }

        public override object Clone()
        {
            return (SubjectCurvePOC)(base.Clone());
        }

        public override TimeAxis TimeAxis
        {
            get { return timeAxis1; }
        }

        private void InitUIStuff()
        {
            // The axis is detached from its scrollbar, zoom control and marker readout window, and
            // markers are hidden, so it has no companion controls.
            TimeAxis = timeAxis1;
            TimeAxis.TimeSB = null;
            TimeAxis.TimeZoomControl = null;
            TimeAxis.MarkerReadoutWindow = null;
            ShowGrids = true;
            TimeAxis.ShowMarkers = false;
        }

        private void WireInEvents()
        {
            // Each handler is detached before it is attached, so a repeated PrepForRun fires it once.
            Layout -= new LayoutEventHandler(PlotDisplayCtrl_Layout);
            Layout += new LayoutEventHandler(PlotDisplayCtrl_Layout);
            BandListArea.Layout -= new LayoutEventHandler(BandListArea_Layout);
            BandListArea.Layout += new LayoutEventHandler(BandListArea_Layout);

            TimeAxis.TimeAxisChanged -= new TimeAxis.TimeAxisChangedEventHandler(MainTimeAxis_TimeAxisChanged);
            TimeAxis.TimeAxisChanged += new TimeAxis.TimeAxisChangedEventHandler(MainTimeAxis_TimeAxisChanged);
            mResizeTimer.Tick -= new EventHandler(mResizeTimer_Tick);
            mResizeTimer.Tick += new EventHandler(mResizeTimer_Tick);
        }

        void mResizeTimer_Tick(object sender, EventArgs e)
        {
            mResizeTimer.Stop();
            LayoutKids();
        }

        private void MainTimeAxis_TimeAxisChanged(object sender, TimeAxisChangedEventArgs e)
        {
            // Only scroll, zoom and marker changes are forwarded; a readouts-only change skips the
            // bands. Controls in the band list that are not PipelineOutputBase are skipped.
            if (e.mLeftTimeChanged || e.mZoomChanged || e.mMarkerChanged)
            {
                for (int i = 0; i < BandListArea.BandControls.Count; ++i)
                {
                    // Do not call TimeAxisChanged for Dynamic Band
                    if ((BandListArea.BandControls[i] as PipelineOutputBase) != null)
                    {
                        ((PipelineOutputBase)BandListArea.BandControls[i]).TimeAxisChanged(e);
                    }
                }

                UpdateReadouts();
                // do not call Invalidate() until the delayed out stuff is complete...
                // it will make it think the cache as changed when it hasn't.
            }
            else if (e.mUpdateReadouts)
            {
                UpdateReadouts();
            }
        }

        public void UpdateReadouts()
        {
        }

        public override void InitUICommandHandlers()
        {
            // Base command handlers are created only on the first call. Repeated calls reuse
            // LocalCommands and only attach menus that are still missing.
            if (LocalCommands == null)
            {
                base.InitUICommandHandlers();
            }
            foreach (PipelineOutputBase po in POList)
            {
                if (po.BandYAxis != null)
                {
                    if (po.BandYAxis.ContextMenu == null)
                    {
                        // Each band's Y axis gets a menu of the Y zoom commands drawn from
                        // LocalCommands.
                        po.BandYAxis.ContextMenuStrip = CommandManagement.CommandManager.MakeContextMenu(
                            LocalCommands,
                            "ZoomInY",
                            "ZoomOutY",
                            "ZoomFullInY",
                            "ZoomFullOutY",
                            "ZoomAutoY");
                    }
                }
            }
            if (TimeAxis.ContextMenu == null)
            {
                // The time axis gets the matching set of time zoom commands.
                TimeAxis.ContextMenuStrip = CommandManagement.CommandManager.MakeContextMenu(
                    LocalCommands,
                    "ZoomInTime",
                    "ZoomOutTime",
                    "ZoomFullInTime",
                    "ZoomFullOutTime");
            }
        }

        private void BandListArea_Layout(object sender, LayoutEventArgs e)
        {
            // Fix for #13482
            // Do not do layout unless LMB is released, i.e. dock change is complete.
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.None)
            {
                LayoutKids();
            }
        }

        private void PlotDisplayCtrl_Layout(object sender, LayoutEventArgs e)
        {
            LayoutKids();
        }

        protected override void OnResize(EventArgs e)
        {
            // Resizes that happen while this control or the main window is being disposed are
            // ignored.
            if (Disposing)
            {
                return;
            }
            if (Sysout.MF != null && Sysout.MF.Disposing)
            {
                return;
            }
            base.OnResize(e);

           // Layout is deferred to the timer's Tick handler, which stops the timer and runs
           // LayoutKids once. That handler is attached by WireInEvents during PrepForRun.
           mResizeTimer.Interval = 200;
           mResizeTimer.Start();
        }

        /// <summary>
        /// Called when filter is added to plot band
        /// </summary>
        /// <param name="inPO"></param>
        public override void AddPO(PipelineOutputBase inPO)
        {
            // The larger Y-axis font is set before the base adds the output.
            inPO.BandYAxis.FontSize = 16;
            base.AddPO(inPO);
        }

        public override void PrepForRun()
        {
            TimeAxis = timeAxis1; // read in from binary deserialization
            base.PrepForRun();
            TimeAxis.PrepForRun();

            // Bands are rebuilt before events are wired. FinalInit runs last, once every band is
            // in BandListArea and the handlers are attached.
            MakeAllDrawingBands();
            WireInEvents();
            FinalBandsPrep();
        }

        #region Layout code

        bool mInLayout;

        private void LayoutKids()
        {
            // Setting sizes and calling DoLayout can raise Layout events that lead back here. The
            // flag makes those nested calls return at once.
            if (mInLayout) return;
            mInLayout = true;
            this.SuspendLayout();

            // For example, a width of 712 gives the hidden axis a size of 587 by 0 at (100, 0),
            // and the band area starts at y 0 with width 712 and the control's full height. leftW
            // becomes every band's left margin.
            int wid = ClientRectangle.Width;
            int leftW = 100;
            int rightW = wid;
            int botH = 25;
            int axisH = 0;

            // Undocking overrides the designer's top docking, so the explicit zero height is kept.
            TimeAxis.Dock = DockStyle.None;
            TimeAxis.Visible = false;
            TimeAxis.Size = new System.Drawing.Size(wid - leftW - botH, axisH);
            TimeAxis.Location = new System.Drawing.Point(leftW, 0);

            BandListArea.Location = new System.Drawing.Point(0, TimeAxis.Size.Height);
            BandListArea.Size = new System.Drawing.Size(rightW, this.Size.Height - TimeAxis.Size.Height);

            for (int i = 0; i < BandListArea.BandControls.Count; ++i)
            {
                if ((BandListArea.BandControls[i] as PipelineOutputBase) != null)
                {
                    PipelineOutputBase plot = (PipelineOutputBase)BandListArea.BandControls[i];
                    plot.BorderStyle = BorderStyle.None;

                    plot.ShowFullYAxis = true;
                    plot.ShowYReadouts = false;
                    plot.ShowBandToolStrip = false;
                    plot.LeftMatterWidth = leftW;

                    plot.DoLayout();
                }
            }

            // Layout resumes only after every band is configured, and then Update makes the band
            // area repaint synchronously.
            this.ResumeLayout();
            BandListArea.Invalidate(true);
            BandListArea.Update();
            this.Invalidate(true);
            UpdateReadouts();

            mInLayout = false;
            return;
        }
        #endregion

        /// <summary>
        /// Zooms all plots to full
        /// </summary>
        public override void ZoomAllBandsFullOutY()
        {
            // Each band's Y axis is reset to zoom factor 1. Controls that are not
            // PipelineOutputBase, or that have no Y axis, are left alone.
            for (int i = 0; i < BandListArea.BandControls.Count; ++i)
            {
                if ((BandListArea.BandControls[i] as PipelineOutputBase) != null)
                {
                    PipelineOutputBase po = (PipelineOutputBase)BandListArea.BandControls[i];
                    if (po.BandYAxis != null)
                    {
                        po.BandYAxis.SetZoomFactor(1, false, false, true);
                    }
                }
            }
        }

        public override void POCFitAllPlotsExecute(object sender)
        {
            base.POCFitAllPlotsExecute(sender);
            // After the base fit, the bands are given equal size; if there is no band area, the
            // method stops after the base call.
            if (BandListArea == null) return;
            BandListArea.EqualSize();
        }

        /// <summary>
        /// Destroy all allocated drawing bands and create new ones for each output in the output list
        /// </summary>
        private void MakeAllDrawingBands()
        {
            this.SuspendLayout();
            BandListArea.SuspendLayout();
            // Old bands are released before the list is cleared, because afterwards they are no
            // longer reachable from BandListArea.
            DoneWithBands();
            BandListArea.BandControls.Clear();
            TimeAxis.MarkerTailControls.Clear();

            for (int i = 0; i < POList.Count; ++i)
            {
                PipelineOutputBase po = POList[i];
                // Each output is tied to this container and its time axis. Its marker tail surface
                // is registered at the same position as its band.
                po.ParentPOC = this;
                po.ThisTimeAxis = TimeAxis;
                BandListArea.BandControls.Add(po);
                TimeAxis.MarkerTailControls.Add(po.MarkerTailSurface);
            }
            // RebuildControls runs while layout is suspended, so the band area is laid out once
            // when layout resumes.
            BandListArea.RebuildControls();
            BandListArea.ResumeLayout();
            this.ResumeLayout();
            this.Invalidate(true);
        }

        private void DoneWithBands()
        {
            for (int i = 0; i < BandListArea.BandControls.Count; ++i)
            {
                if ((BandListArea.BandControls[i] as PipelineOutputBase) != null)
                {
                    ((PipelineOutputBase)BandListArea.BandControls[i]).DoneWithBand();
                }
            }
        }

        public void ResetForNewAcquire()
        {
        }

        private void FinalBandsPrep()
        {
            // FinalInit is called on each PipelineOutputBase band in list order.
            for (int i = 0; i < BandListArea.BandControls.Count; ++i)
            {
                PipelineOutputBase po = BandListArea.BandControls[i] as PipelineOutputBase;
                if (po != null)
                {
                    po.FinalInit();
                }
            }
        }

        #region Designer

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal; the base call always
            // runs.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.timeAxis1 = new DF.TimeAxis();
            this.BandListArea = new DF.BandListControl();
            this.SuspendLayout();
            // 
            // timeAxis1
            // 
            this.timeAxis1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.timeAxis1.Dock = System.Windows.Forms.DockStyle.Top;
            this.timeAxis1.InitialVisibleTimeMs = 5000D;
            this.timeAxis1.Location = new System.Drawing.Point(0, 0);
            this.timeAxis1.LockLRDelta = false;
            this.timeAxis1.MarkerReadoutWindow = null;
            this.timeAxis1.Name = "timeAxis1";
            this.timeAxis1.PlayheadRelativePosition = 0.85D;
            this.timeAxis1.SampleTimeFormat = ((Utilities.SampleTime.SampleTimeDisplayFormat)(Base.AppPrefs.Get().Prefs.SampleTimeFormat));
            this.timeAxis1.ScopeMode = true;
            this.timeAxis1.Size = new System.Drawing.Size(712, 20);
            this.timeAxis1.TabIndex = 1;
            this.timeAxis1.TimeImagerInfo = null;
            this.timeAxis1.TimeSB = null;
            this.timeAxis1.TimeZoomControl = null;
            this.timeAxis1.ZoomFactor = 0.5D;
            // 
            // BandListArea
            // 
            this.BandListArea.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.BandListArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BandListArea.Location = new System.Drawing.Point(0, 20);
            this.BandListArea.Name = "BandListArea";
            this.BandListArea.Size = new System.Drawing.Size(712, 442);
            this.BandListArea.TabIndex = 3;
            // 
            // SubjectCurvePOC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.BandListArea);
            this.Controls.Add(this.timeAxis1);
            this.Name = "SubjectCurvePOC";
            this.Size = new System.Drawing.Size(712, 462);
            this.ResumeLayout(false);
        }

        #endregion
        #endregion Designer

        private int kBandMargin = 5;
        private System.Windows.Forms.Timer mWaitCursorTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Defers layout after a resize. OnResize starts it, and its Tick handler is attached in
        /// WireInEvents.
        /// </summary>
        private System.Windows.Forms.Timer mResizeTimer = new System.Windows.Forms.Timer();
        #region Members

        private System.ComponentModel.IContainer components;

        private TimeAxis timeAxis1;
        private BandListControl BandListArea;
        #endregion Members
    }
}

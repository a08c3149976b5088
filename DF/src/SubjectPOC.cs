using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using Timer = System.Windows.Forms.Timer;


using Utilities;
using Base;

// Dec 2011 - The APO Controls are not geometry managed - yet - but PlotDisplayCtrl (this, sounds odd, sorry) is.
// Layout is annoyingly complex via command call, leading to using a timer

namespace DF
{
    /// <summary>
    /// A container for exactly one pipeline output, with a hidden time axis that still drives it.
    /// </summary>
    public class SubjectPOC : PipelineOutputContainerBase
    {
        public const string ksSubjectPOC = "SubjectPOC";

        private static Logger logger = new Logger("POCControl");
        private static Logger loggerData = new Logger("PlottingData");

        /// <summary>
        /// Guards LayoutKids against re-entry from the layout events it sets off itself.
        /// </summary>
        bool mInLayout = false;

        private System.ComponentModel.IContainer components = null;
        private TimeAxis timeAxis1;

        private Timer mWaitCursorTimer = new Timer();
        private Timer mResizeTimer = new Timer();

        /// <summary>
        /// Constructor
        /// </summary>
        public SubjectPOC() : base()
        {
            InitializeComponent();
            Name = ksSubjectPOC;
            InstanceName = ksSubjectPOC;
            InitUIStuff();
        }

        /// <summary>
        /// Type-Safe Clone operation
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return(SubjectPOC)base.Clone();
        }

        public override TimeAxis TimeAxis { get { return timeAxis1; } }//TimeAxis

        /// <summary>
        /// Only the first PO is used; any further entries in POList are ignored.
        /// </summary>
        public PipelineOutputBase TheOnePO
        {
            get
            {
                if (POList.Count > 0)
                    return POList[0];
                return null;
            }
        }

        private void InitUIStuff()
        {

            TimeAxis = timeAxis1;
            // These are nulled both here and in the designer code so the axis never draws its
            // scroll bar, zoom or readout.
            TimeAxis.TimeSB = null;// hide it: no longer used
            TimeAxis.TimeZoomControl = null;// unused(?): overal zoom controlled by scroll bar
            TimeAxis.MarkerReadoutWindow = null;
            // let the time axis control the grids
            ShowGrids = true;
            TimeAxis.ShowMarkers = false;
        }

        private void WireInEvents()
        {
            // This runs on every PrepForRun, so each handler is detached before it is attached
            // and every event fires its handler once.
            this.Layout -= new LayoutEventHandler(PlotDisplayCtrl_Layout);
            this.Layout += new LayoutEventHandler(PlotDisplayCtrl_Layout);
            this.TimeAxis.TimeAxisChanged -= new TimeAxis.TimeAxisChangedEventHandler(MainTimeAxis_TimeAxisChanged);
            this.TimeAxis.TimeAxisChanged += new TimeAxis.TimeAxisChangedEventHandler(MainTimeAxis_TimeAxisChanged);
            mResizeTimer.Tick -= new EventHandler(mResizeTimer_Tick);
            mResizeTimer.Tick += new EventHandler(mResizeTimer_Tick);
        }

        void mResizeTimer_Tick(object sender, EventArgs e)
        {
            // The timer is one-shot: stopping it first means a burst of resizes leads to a single
            // layout pass.
            mResizeTimer.Stop();
            LayoutKids();
        }

 
        private void MainTimeAxis_TimeAxisChanged(object sender, TimeAxisChangedEventArgs e)
        {
            // A change in position, zoom or marker reaches the PO; a change that only asks for
            // readouts skips the PO.
            if (e.mLeftTimeChanged || e.mZoomChanged || e.mMarkerChanged)
            {
                if (TheOnePO != null)
                    TheOnePO.TimeAxisChanged(e);

                UpdateReadouts();
            }
            else
            {
                if (e.mUpdateReadouts)
                    UpdateReadouts();
            }//e
        }//MainTimeAxis_TimeAxisChanged

        /// <summary>
        /// Must be defined b/c don't want readout updates that can be computation heavy on
        /// all those little mouse moves during marker selects - let "survey scope" decide.
        /// </summary>
        public void UpdateReadouts()
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                // This should never be true more than 1 time (but could be 0 if the layout is screwed up...)
                if (Controls[i] is PipelineOutputBase)
                {
                    ((PipelineOutputBase)Controls[i]).UpdateNonCurveData(false);
                }
            }//i
        }//UpdateReadouts


        private void PlotDisplayCtrl_Layout(object sender, LayoutEventArgs e)
        {
            LayoutKids();
        }//OnLayout

        protected override void OnControlAdded(ControlEventArgs e)
        {
            // ignore calls when closing the window

            if (Disposing)
            {
                return;
            }

            if ((Sysout.MF != null) && Sysout.MF.Disposing)
            {
                // closing the app...
                return;
            }
            // let the base class do it
            base.OnControlAdded(e);

            // after all the messages that may pile up this message from the base class
            mResizeTimer.Interval = 200;
            mResizeTimer.Start();

        }//OnControlAdded
        // these can be called in rapid succession if doing an app dimensional resize
        // or rdmarkers so we just set a flag to cause the timer to run, this will
        // let resizes go buy without lengthy operations.
        // Of course, all this gets us only half-way there
        protected override void OnResize(EventArgs e)
        {
            // ignore calls when closing the window
            if (Disposing)
            {
                return;
            }

            if ((Sysout.MF != null) && Sysout.MF.Disposing)
            {
                // closing the app...
                return;
            }

            // let the base class do it
            base.OnResize(e);

            // always doesthis to let the timer handle the eventual call
            // so a resize doesn' make us spin for extended periods - the timer
            // will restart if a new resize happens first
            mResizeTimer.Interval = 200;
            mResizeTimer.Start();

        }//OnResize
        public override void AddPO(PipelineOutputBase inPO)
        {
            // Set before the base adds the PO, so the font is in place before the band is wired
            // in.
            inPO.BandYAxis.FontSize = 16;
            base.AddPO(inPO);
        }

        // A PO plays fast and loose with the property wizard - this isn't
        // at central dispatch as it needs to be early to allow many others to use it.
        public override void PrepForRun()
        {
            // The axis is assigned again before the base prepares, because the base may have
            // swapped it while running.
            TimeAxis = timeAxis1;

            base.PrepForRun();

            TimeAxis.PrepForRun();
            // The bands must exist before events are wired and before FinalInit, which attaches
            // them to the pipeline.
            MakeAllDrawingBands();

            WireInEvents();

            FinalBandsPrep();
        }//PrepForRun

        /// <summary>
        /// Walks POList, creates drawing bands for each and adds them to ym Controls collection
        /// </summary>
        private void MakeAllDrawingBands()
        {

            DoneWithOldBands();//sets visible = false for all found (how could this be?)

            SuspendLayout();
            // and some at the end: for meter band - some types must always be at the end
            foreach (Control C in Controls)
            {
                if (C is PipelineOutputBase)
                {
                    Controls.Remove(C);
                    // Removing an item while enumerating Controls would break the enumerator, so
                    // the loop stops at the first PO. Any further ones stay.
                    break;
                }
            }// remove any leftover stragglers, regardless of band order (they should all be one)
            {
                // its a list, just one in our case. We will cope with any count
              if (TheOnePO != null)
                {
                  
                    PipelineOutputBase aPO = TheOnePO;
                    aPO.ParentPOC = this;
                    aPO.ThisTimeAxis = TimeAxis;
                    Controls.Add(aPO);
                }
            }//po processing

            ResumeLayout();
        }//MakeAllDrawingBands


        private void DoneWithOldBands()
        {
            for (int i = 0; i < Controls.Count; i++)
            {
                // This should never be true more than 1 time (but could be 0 if the layout is screwed up...)
                if (Controls[i] is PipelineOutputBase)
                {
                    ((PipelineOutputBase)Controls[i]).DoneWithBand();
                }
            }//i
        }//DoneWithOldBands
        /// <summary>
        /// rollup all kids in absolute layout mode
        /// this "contains" marker readout AND timeaxis, so we add their height to our request limit
        /// </summary>
        private void LayoutKids()
        {
            // Calls to ResumeLayout and Invalidate below can raise Layout again, and this flag
            // keeps that from recursing.
            if (mInLayout)
                return;

            mInLayout = true;
            SuspendLayout();

            // Despite its name, this holds the client width.
            int yClientArea = ClientRectangle.Width;
            int yLeftMatterOrig = 100;
            int usableWidth = yClientArea;
            int usableHeight = 0;

            // Add(Insert?) the other kids

            #region Time Axis (BARELY) Placement

            // This just moves the Time Axis control halfway invisibly, while it still does its
            // *business*. The drawing gets properly handled in the marker readout, if present,
            // else in the individual bands.
            TimeAxis.Dock = DockStyle.None; // they layout themselves to be invisible
            TimeAxis.Visible = false;

            TimeAxis.Location = new Point(0, 0);
            // Height 0 together with Visible false keeps the axis working without taking any
            // space.
            TimeAxis.Size = new Size(yClientArea, usableHeight);
            TimeAxis.DoLayout();
            #endregion TOP BAND PLACEMENT

            if (TheOnePO != null)
            {
                PipelineOutputBase aPO = TheOnePO;
                {
                    aPO.Dock = DockStyle.None;
                    // TimeAxis.Height is whatever DoLayout left it at; the PO starts one pixel
                    // below it.
                    aPO.Location = new Point(0, TimeAxis.Height + 1);
                    // usableHeight is 0, so the PO fills the client height less 1.
                    aPO.Size = new Size(usableWidth, this.ClientRectangle.Height - usableHeight - 1);
                    aPO.BorderStyle = BorderStyle.None; // we draw our own

                    aPO.ShowFullYAxis = false;	// single lines, 0-1, on and off only
                    aPO.ShowYReadouts = false;
                    aPO.LeftMatterWidth = yLeftMatterOrig;

                    // do not vertically reposition, as it will be handled w the rest of the bands
                    aPO.Anchor = AnchorStyles.None; // cut arbitrarily: 1/2 below cut tine (dubious marker...)
                    aPO.DoLayout();
                }
            }//PO processing


            ResumeLayout();
            Invalidate(true);

            // Readouts are refreshed after layout because the resize can leave them stale.
            UpdateReadouts(); // to put the readouts back in action...

            // This is not reset if anything above throws, and then every later layout is skipped.
            mInLayout = false;
        }//LayoutKids


        private void DoneWithBands()
        {
            if (TheOnePO != null)
                TheOnePO.DoneWithBand();
        }

        /// <summary>
        /// This lets bands complete construction
        /// and more importantly, wire themselves
        /// to the Pipeline "exactly"
        /// </summary>
        private void FinalBandsPrep()
        {
            if (TheOnePO != null)
                TheOnePO.FinalInit();
        }//FinalBandsPrep

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.timeAxis1 = new DF.TimeAxis();
            this.SuspendLayout();
            // 
            // timeAxis1
            // 
            this.timeAxis1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.timeAxis1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.timeAxis1.Location = new System.Drawing.Point(328, 0);
            this.timeAxis1.MarkerReadoutWindow = null;
            this.timeAxis1.Name = "timeAxis1";
            this.timeAxis1.PlayheadRelativePosition = 0.85;
            this.timeAxis1.ShowMarkers = false;
            this.timeAxis1.Size = new System.Drawing.Size(357, 39);
            this.timeAxis1.TabIndex = 1;
            this.timeAxis1.TimeImagerInfo = null;
            this.timeAxis1.TimeSB = null;
            this.timeAxis1.TimeZoomControl = null;
            this.timeAxis1.Visible = false;
            // 
            // SubjectPOC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.timeAxis1);
            this.Name = "SubjectPOC";
            this.Size = new System.Drawing.Size(712, 462);
            this.ResumeLayout(false);

        }
        #endregion
    }//SubjectPOC
}//namespace

/*
 * Draws one vertical bar per strip of the single time-series input port, and each bar's height is
 * its channel's value at the newest sample. FinalInit must run first: it sets the Y range and
 * allocates the per-strip value and event arrays that SetValue and PaintOneStrip index by strip
 * position. In chart plotter mode, HandleDataReady reads each incoming block's last value and
 * passes it to SetValue, which repaints only the pixel band that changed. The panel's Paint
 * handler then calls DoPaint, which draws the background, the grid, the high bar, each strip with
 * its optional peak line and labels, and the axis marker tails. Settings round-trip through
 * GetParameters and SetParameters as a positional list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Base;
using DF.SignalCache;
using Microsoft.Win32;
using Utilities;

namespace DF
{
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com"), ToolboxItem(true)]
    public class POBarGraph : PipelineOutputBase, IEMGSnapIn
    {
        /// <summary>
        /// Name used as the key of this snap-in's description.
        /// </summary>
        public const string ksPOBarGraph = "POBarGraph";
        SnapInDescription mDescription = new SnapInDescription(ksPOBarGraph, "Pipeline Output time series curve plotter");
        /// <summary>
        /// Name of the one input port that CommonInit creates.
        /// </summary>
        public const string ksPlotTimeSeries = "Time Series";

        /// <summary>
        /// Pixel gap that GetBandDimensions puts between bars and at the panel edges.
        /// </summary>
        int mSpacing = 15;
        bool mShowHighBar = false;
        bool mShowDragBar = false;
        /// <summary>
        /// Sample value at which DoPaint draws a horizontal line across the panel when ShowHighBar
        /// is set.
        /// </summary>
        float mHighBarValue;
        /// <summary>
        /// Sample value pushed into the axis top marker (TM) when the drag bar is shown.
        /// </summary>
        float mDragBarValue = 1.0F;
        bool mShowPeakBar = false;
        /// <summary>
        /// Milliseconds a peak line stays visible; it becomes the peak timer's Interval in
        /// FinalInit.
        /// </summary>
        int mPeakBarDuration = 1000;
        /// <summary>
        /// It is used as a fraction: with the default 0.05 and an axis range of 10, a peak line
        /// appears once a bar falls more than 0.5 below its peak.
        /// </summary>
        float mPeakDecayThreshold = 0.05F; // a percentage of the range


        /// <summary>
        /// When set, HandleDataReady samples this event's state and PaintOneStrip writes its name
        /// inside bars where it is active.
        /// </summary>
        EventDefinition mEDToShow;

        /// <summary>
        /// Set by DisplayParametersUI; every UI handler calls SetDirty on it, so the editor must be
        /// shown before those handlers fire.
        /// </summary>
        IParameterizedBlockUIHost mInHost;

        /// <summary>
        /// Per-strip time of the last sample shown; allocated in StartDF and used by
        /// HandleDataReady to drop blocks that end earlier.
        /// </summary>
        SampleTime[] mLastDisplayedTime;

        /// <summary>
        /// Height in pixels of a strip label; PaintOneStrip remeasures it on each paint and
        /// SetValue widens its repaint area by it. It is 20 until the first labeled paint.
        /// </summary>
        int mLabelHeight = 20;
        /// <summary>
        /// One field shared by all strips, holding how the most recently painted label was drawn;
        /// SetValue reads it to decide whether the zero-line label band must also repaint.
        /// </summary>
        LabelDrawMode mLabelDrawMode = LabelDrawMode.Unknown;

        System.Drawing.Point mTimeAxisPositionOffset = new System.Drawing.Point(0, 0);
        System.Drawing.Point mYAxisPositionOffset = new System.Drawing.Point(0, 0);
        /// <summary>
        /// 11-pixel sans-serif font for strip labels and event names.
        /// </summary>
        Font mDefaultFont = new Font(System.Drawing.FontFamily.GenericSansSerif, 11, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        /// <summary>
        /// Faint contrast of the background, set in DoLayout and used by DrawHGrid, so the grid
        /// color follows the last layout.
        /// </summary>
        Color mGridColor;

        /// <summary>
        /// Label placements: on the zero line in the background color, on the zero line in the
        /// strip's font color, or floating beside a short bar; Unknown until the first labeled
        /// paint.
        /// </summary>
        private enum LabelDrawMode
        {
            BGColorBaseline, FGColorBaseline, FGColorFloating, Unknown
        };


        /// <summary>
        /// Set by OnResize and cleared by DoPaint and FinalInit.
        /// </summary>
        protected bool mResizedRecently = false;

        /// <summary>
        /// Both loggers are switched to buffered output for a run by StartDF and back by StopDF.
        /// </summary>
        private static Logger logger = new Logger("Plotting");
        private static Logger loggerData = new Logger("BarGraphData");

        /// <summary>
        /// Latest value per strip, indexed like MainPort.Strips; allocated in FinalInit and written
        /// only by SetValue.
        /// </summary>
        private float[] mCurrentValues;
        /// <summary>
        /// Event state per strip, stored alongside the value in SetValue.
        /// </summary>
        private bool[] mCurrentEventStates;

        // Used for Peaks
        private float[] mPeakValues;

        /// <summary>
        /// Cursor and marker times from the last readout rebuild, letting UpdateNonCurveData skip
        /// unchanged redraws.
        /// </summary>
        SampleTime mPreviousCTITime = new SampleTime(0), mPreviousLTime = new SampleTime(0), mPreviousRTime = new SampleTime(0);

        /// <summary>
        /// Forms timer raising Tick on the UI thread; a peak line is drawn only while it is
        /// enabled.
        /// </summary>
        System.Windows.Forms.Timer mPeakTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Created in FinalInit, so UpdateNonCurveData checks it for null when it runs earlier.
        /// </summary>
        private ToolTip mToolTip;

        /// <summary>
        /// Bar fill and label style, read from application preferences here and again at each
        /// StartDF.
        /// </summary>
        Base.EBarPlotStyle mBarPlotStyle = Base.AppPrefs.Get().Prefs.BarPlotStyle;

        public POBarGraph()
        {
            CommonInit();
        }

        public override object Clone()
        {
            return (POBarGraph)base.Clone();
        }

        /// <summary>
        /// InitializeComponent must run first: every later line uses the axis, panel and buttons it
        /// creates.
        /// </summary>
        private void CommonInit()
        {
            InitializeComponent();

            // initialize the port list;
            MainPort = new POPort(ksPlotTimeSeries, EDFChannelDataType.eTimeSeries, 16, 0);

            // Registering the port in PortList is what lets strips attach to it.
            PortList.Add(MainPort);

            MinHeight = 100;
            DrawingParameters tempd = new DrawingParameters();

            // The designer's axis becomes this band's Y axis; its change events only invalidate
            // the control.
            BandYAxis = sampleValueAxis2;
            BandYAxis.SetZoomFactor(1, false, false, true);
            BandYAxis.YAxisChanged += new SampleValueAxis.YChangedEventHandler(ThisYAxis_YAxisChanged);

            // Adding the bar panel lets the axis marker tails extend across the bars; DoPaint
            // draws them through PaintMarkerTails.
            BandYAxis.MarkerTailControls.Add(barPanel);

            // A 3-pixel crimson line becomes the look of the top marker, which serves as the drag
            // bar.
            tempd.FGLineColor = System.Drawing.Color.Crimson;
            tempd.FGLineThickness = 3;

            // Only the top marker's tail spans the panel; the bottom marker's tail is hidden.
            BandYAxis.TM.ShowTails = true;
            BandYAxis.ShowMarkersWhilePlotting = true;

            BandYAxis.TM.DP = tempd;
            BandYAxis.BM.ShowTails = false;
            barPanel.Paint += new PaintEventHandler(barPanel_Paint);

            mResizedRecently = false;
            SupportMarkerTails = true;


            // Hands the designer buttons to the base class under its common button properties.
            POMaximizeButton = maxButton;
            POYLinkZoomButton = yLinkZoomButton;
            POFocusButton = focusButton;

          
            // Y markers are not user-toggled here; FinalInit's tooltip on this button says so.
            showYMarkersButton.Enabled = false;
        }

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        /// <summary>
        /// Gap in pixels used by GetBandDimensions; read on each layout calculation.
        /// </summary>
        public int Spacing
        {
            get
            {
                return mSpacing;
            }
            set
            {
                mSpacing = value;
            }
        }

        public bool ShowHighBar
        {
            get
            {
                return mShowHighBar;
            }
            set
            {
                mShowHighBar = value;
            }
        }

        public bool ShowDragBar
        {
            get
            {
                return mShowDragBar;
            }
            set
            {
                mShowDragBar = value;
            }
        }

        public float HighBarValue
        {
            get
            {
                return mHighBarValue;
            }
            set
            {
                mHighBarValue = value;
            }
        }

        /// <summary>
        /// The setter moves the axis top marker at once when the drag bar is shown; otherwise the
        /// value is only stored until PrepForRun applies it.
        /// </summary>
        public float DragBarValue
        {
            get
            {
                return mDragBarValue;
            }
            set
            {
                mDragBarValue = value;
                if (this.ShowDragBar)
                {
                    BandYAxis.ShowMarkers = EShowYMarkers.eShowTM;
                    BandYAxis.TM.Value = DragBarValue;
                }
            }
        }

        public bool ShowPeakBar
        {
            get
            {
                return mShowPeakBar;
            }
            set
            {
                mShowPeakBar = value;
            }
        }

        public int PeakBarDuration
        {
            get
            {
                return mPeakBarDuration;
            }
            set
            {
                mPeakBarDuration = value;
            }
        }

        public float PeakDecayThreshold
        {
            get
            {
                return mPeakDecayThreshold;
            }
            set
            {
                mPeakDecayThreshold = value;
            }
        }

        /// <summary>
        /// Event whose active state is written inside bars; null turns that off.
        /// </summary>
        public EventDefinition EDToShow
        {
            get { return mEDToShow; }
            set { mEDToShow = value; }
        }

        public override string ToString()
        {
            return "POBarGraph." + InstanceNumber.ToString();
        }

        /// <summary>
        /// Rebuilds the readout panel: instance name, then for each strip with a channel its number
        /// and name, units and the value at the cursor time. It returns early when readouts are
        /// hidden, or, unless forced, when the cursor and both markers have not moved. The tooltip
        /// collects each channel's full name and dataset.
        /// </summary>
        public override void UpdateNonCurveData(bool inForceUpdate)
        {
            if (!ShowYReadouts)
                return;

            TextPanel readoutsPanel = YReadoutsPanel;
            string s;
            // Text color contrasting with the background, used for the instance name line.
            Color textColor = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, .5);
            string theToolTipText = "";

            // if caller wants to update even if the times haven't changed, they will pass true in
            if (!inForceUpdate && mPreviousCTITime == ThisTimeAxis.CTI.Time
                && mPreviousLTime == ThisTimeAxis.LM.Time && mPreviousRTime == ThisTimeAxis.RM.Time)
                return;

            // The times are cached before the rebuild, so the next unforced call with the same
            // times does nothing.
            mPreviousCTITime = ThisTimeAxis.CTI.Time;
            mPreviousLTime = ThisTimeAxis.LM.Time;
            mPreviousRTime = ThisTimeAxis.RM.Time;


            readoutsPanel.ResetPanel();
            readoutsPanel.WrapText = true;

            s = InstanceName;
            readoutsPanel.AppendText(s, textColor);

            foreach (OMStrip theStrip in MainPort.Strips)
            {
                OutputManagerChannel theChannel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(theStrip);
                // The sensor is taken from the channel's first owner CDP and is used only when a
                // channel exists.
                SensorBase se = theChannel != null ? theChannel.OwnerCDPs[0].Sensor : null;
                Color textColor2 = theStrip.DrawingParameters.FGFontColor;
                float value = 0;

                if (theChannel != null)
                {
                    s = "Chan: " + theChannel.Number.ToString() + ", " + theChannel.DisplayName;
                    readoutsPanel.AppendText(s, theStrip.DrawingParameters.FGFontColor);

                    theToolTipText += theChannel.FullDisplayName;

                    if (theChannel.OwnerCDPs[0].StorageManagerBlock.Dataset != null)
                    {
                        theToolTipText += "\n " + theChannel.OwnerCDPs[0].StorageManagerBlock.Dataset.ToString();
                    }

                    s = se.Units(theChannel);
                    readoutsPanel.AppendText(s, theStrip.DrawingParameters.FGFontColor);

                    // The readout is the channel's value at the cursor time, formatted by the axis
                    // from volts.
                    value = theChannel.ChannelDataSource.GetValueAt(ThisTimeAxis.CTI.Time);
                    s = "  C: " + BandYAxis.FormatValueStringFromVolts(value, theChannel);
                    readoutsPanel.AppendText(s, textColor2);
                }
            }

            readoutsPanel.Update();

            if (mToolTip != null)
                mToolTip.SetToolTip(readoutsPanel, theToolTipText);

        }

        /// <summary>
        /// After the base preparation and hooking the data sources, the drag bar setting decides
        /// the axis markers: the top marker at DragBarValue, or none.
        /// </summary>
        override public void PrepForRun()
        {
            base.PrepForRun();

            // must hook up CDSs there must be at least one curve on this plot... if not, we should never get here...
            HookInputCDSs();

            if (ShowDragBar)
            {
                BandYAxis.ShowMarkers = EShowYMarkers.eShowTM;
                BandYAxis.TM.Value = DragBarValue;
            }
            else
            {
                this.BandYAxis.ShowMarkers = EShowYMarkers.eShowNone;
            }
        }

        override public void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }


        /// <summary>
        /// Sets the Y range, allocates per-strip state, sets up peak tracking, lays out the control
        /// and adds tooltips. It must precede any SetValue or paint that uses the arrays.
        /// </summary>
        public override void FinalInit()
        {
            if (MainPort.Strips.Count == 0)
            {
                // With no strips the axis falls back to the range 0 to 1.
                BandYAxis.SetNewSampleValues(0, 1, true);
            }
            else
            {
                double bandMin = double.MaxValue, bandMax = double.MinValue;
                double axisMin = double.MaxValue, axisMax = double.MinValue;
                // The first strip's channel supplies the axis's nominal sensor and channel, and
                // each strip's default range below is asked of that one sensor.
                OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);

                BandYAxis.NominalSensor = chan.OwnerCDPs[0].Sensor;
                BandYAxis.NominalOMChannel = chan;

                foreach (OMStrip os in MainPort.Strips)
                {
                    chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(os);
                    // A sensor without a default range (a synthesized waveform) lies in the range
                    // of its input channel.
                    if (!BandYAxis.NominalSensor.GetDefaultYRange(out bandMin, out bandMax, os.SenChanIndex, false))
                    {
                        bandMin = ((InputBlockChannel)chan.OriginChannel).RangeMin;
                        bandMax = ((InputBlockChannel)chan.OriginChannel).RangeMax;
                    }

                    // bandMin is overwritten before bandMax is computed, so the original is kept
                    // to measure the unpadded range. A range of 0 to 10 pads by half its width on
                    // each side and becomes -5 to 15.
                    double originalMin = bandMin;
                    bandMin = Math.Round(bandMin - 0.5 * (bandMax - bandMin), 6);
                    bandMax = Math.Round(bandMax + 0.5 * (bandMax - originalMin), 6);
                    // axisMin and axisMax start at the opposite extremes, so the first strip's
                    // padded range always replaces them.
                    axisMin = Math.Min(axisMin, bandMin);
                    axisMax = Math.Max(axisMax, bandMax);
                }

                // Every pass through the loop overwrites bandMin and bandMax with one strip's
                // range, and the axis receives the range that takes in every strip's.
                BandYAxis.SetNewSampleValues(axisMin, axisMax, true);
            }

            // Arrays are sized to the current strip count and zeroed; SetValue and PaintOneStrip
            // index them by strip position.
            mCurrentValues = new float[MainPort.Strips.Count];
            mCurrentEventStates = new bool[MainPort.Strips.Count];
            for (int i = 0; i < MainPort.Strips.Count; i++)
            {
                mCurrentValues[i] = 0;
                mCurrentEventStates[i] = false;
            }
            // User painting with double buffering, to avoid flicker when bars repaint often.
            SetStyle(System.Windows.Forms.ControlStyles.UserPaint
                | System.Windows.Forms.ControlStyles.Selectable
                | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint
                | System.Windows.Forms.ControlStyles.DoubleBuffer
                , true);

            // StopPeakDisplay does nothing while the timer is stopped, so the new peak array keeps
            // its zeros until the first paint raises them.
            if (ShowPeakBar)
            {
                // make some stuff for the peaks
                mPeakValues = new float[MainPort.Strips.Count];
                mPeakTimer.Tick += new EventHandler(mPeakTimer_Tick);
                mPeakTimer.Interval = PeakBarDuration;
                StopPeakDisplay();

                this.Invalidate(true);
            }
            else
            {
                // Detaches the tick handler when peaks are off; removing a handler that is not
                // attached does nothing.
                mPeakTimer.Tick -= new EventHandler(mPeakTimer_Tick);
            }

            // must do this before the first time DoLayout() is called
            if (!ShowFullYAxis)
                ShowYReadouts = false;

            DoLayout();
            this.Invalidate(true);
            mResizedRecently = false;

            // The readout panel's background follows the band's drawing parameters.
            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;

            // tool tips
            this.mToolTip = new System.Windows.Forms.ToolTip();
            mToolTip.SetToolTip(maxButton, maxButton.Text);
            mToolTip.SetToolTip(showYMarkersButton, "No Y markers for Bar Graph");
            mToolTip.SetToolTip(yLinkZoomButton, yLinkZoomButton.Text);
            mToolTip.SetToolTip(focusButton, focusButton.Text);

        }

        /// <summary>
        /// The peak display time has run out: the peak values are reset and the control repaints
        /// without peak lines.
        /// </summary>
        void mPeakTimer_Tick(object sender, EventArgs e)
        {
            StopPeakDisplay();
            this.Invalidate(true);
        }

        /// <summary>
        /// A running timer is not restarted, so a peak line stays up for PeakBarDuration from the
        /// first qualifying drop even while the bar keeps falling.
        /// </summary>
        protected void StartPeakDisplay()
        {
            if (mPeakTimer.Enabled)
                return;

            mPeakTimer.Start();
            this.Invalidate(true);
        }
        /// <summary>
        /// Resets every strip's peak, not just one, to the axis's first sample value, so on the
        /// next paint each bar at or above that value becomes its own new peak.
        /// </summary>
        protected void StopPeakDisplay()
        {
            if (!mPeakTimer.Enabled)
                return;

            mPeakTimer.Stop();
            for (int i = 0; i < mPeakValues.Length; i++)
                mPeakValues[i] = (float)BandYAxis.FirstSampleValue;
        }

        /// <summary>
        /// Ten entries in a fixed order that SetParameters reads back by position; adding or moving
        /// one means changing both methods together.
        /// </summary>
        public override ObjectList GetParameters()
        {
            ObjectList retVal = new ObjectList();
            retVal.Add(BandYAxis.ZoomFactor);
            retVal.Add(BandYAxis.BottomSampleValue);
            retVal.Add(this.Height);

            retVal.Add(ShowHighBar);
            retVal.Add(ShowPeakBar);
            retVal.Add(PeakDecayThreshold);
            retVal.Add(HighBarValue);
            retVal.Add(EDToShow);
            retVal.Add(ShowDragBar);
            retVal.Add(DragBarValue);

            return retVal;
        }

        /// <summary>
        /// Reads the entries by position with direct casts, so a list in another order or shorter
        /// than ten fails at a cast or index. ShowDragBar is set before DragBarValue so the value's
        /// setter can place the top marker.
        /// </summary>
        public override void SetParameters(object inTopObj)
        {
            base.SetParameters(inTopObj);

            ObjectList inObj = inTopObj as ObjectList;
            int i = 0;
            BandYAxis.SetZoomFactor((double)inObj[i++], false, false, true);
            BandYAxis.GoToSampleValue((double)inObj[i++], false, false);
            Height = (int)inObj[i++];

            ShowHighBar = (bool)inObj[i++];
            ShowPeakBar = (bool)inObj[i++];
            PeakDecayThreshold = (float)inObj[i++];
            HighBarValue = (float)inObj[i++];
            EDToShow = (EventDefinition)inObj[i++];

            ShowDragBar = (bool)inObj[i++];
            DragBarValue = (float)inObj[i++];
        }

        /// <summary>
        /// Moves the parameter group into the host panel and fills its controls from the current
        /// settings. The host is stored first because these assignments can fire the change
        /// handlers, and those call SetDirty on it.
        /// </summary>
        public override void DisplayParametersUI(IParameterizedBlockUIHost inHost)
        {
            mInHost = inHost;

            mInHost.HostPanel.Controls.Clear();
            mInHost.HostPanel.Controls.Add(this.uiTopControl);
            this.uiTopControl.Dock = DockStyle.Fill;

            showHighBarCheckBox.Checked = ShowHighBar;
            showPeakCheckBox.Checked = ShowPeakBar;
            drawEventsCheckBox.Checked = DrawEvents;
            showDragBarCheckBox.Checked = ShowDragBar;

            decayThresholdTextBox.Text = PeakDecayThreshold.ToString();
            highBarTextBox.Text = HighBarValue.ToString();
            dragBarTextBox.Text = DragBarValue.ToString();
        }

        /// <summary>
        /// Parses each text change; on a parse failure the box flashes, an error is shown and the
        /// property keeps its old value. float.Parse uses the current culture, and partial entries
        /// such as "-" also raise the error.
        /// </summary>
        private void decayThresholdTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                PeakDecayThreshold = float.Parse(decayThresholdTextBox.Text);
                mInHost.SetDirty();
            }
            catch (Exception ex)
            {
                Sysout.FlashControl(decayThresholdTextBox);
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, "Value is incorrect, please update it it and try again\r\n\r\n" + ex.Message);
            }
        }

        private void highBarTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                HighBarValue = float.Parse(highBarTextBox.Text);
                mInHost.SetDirty();
            }
            catch (Exception ex)
            {
                Sysout.FlashControl(highBarTextBox);
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, "Value is incorrect, please update it it and try again\r\n\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Checkbox handlers copy the new state to the property and mark the host dirty.
        /// </summary>
        private void drawEventsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            DrawEvents = drawEventsCheckBox.Checked;
            mInHost.SetDirty();
        }

        private void showPeakCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ShowPeakBar = showPeakCheckBox.Checked;
            mInHost.SetDirty();
        }

        private void showHighBarCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ShowHighBar = showHighBarCheckBox.Checked;
            mInHost.SetDirty();
        }

        private void showDragBarCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ShowDragBar = showDragBarCheckBox.Checked;
            mInHost.SetDirty();
        }

        /// <summary>
        /// Same parse-or-report handling as the other text boxes; a parsed value also moves the top
        /// marker when the drag bar is shown.
        /// </summary>
        private void dragBarTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                DragBarValue = float.Parse(dragBarTextBox.Text);
                mInHost.SetDirty();
            }
            catch (Exception ex)
            {
                Sysout.FlashControl(dragBarTextBox);
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, "Value is incorrect, please update it it and try again\r\n\r\n" + ex.Message);
            }

        }

        /// <summary>
        /// Only changes from this band's own axis trigger a full repaint.
        /// </summary>
        void ThisYAxis_YAxisChanged(object sender, YAxisChangedEventArgs e)
        {
            if (sender == BandYAxis)
            {
                this.Invalidate(true);
            }
        }

        public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
        }

        public override void DoneWithBand()
        {
            UnhookFromCDSs();
        }

        public override void HookInputCDSs()
        {
            base.HookInputCDSs();
        }
        public override void UnhookFromCDSs()
        {
            base.UnhookFromCDSs();
        }

        /// <summary>
        /// Resets each strip's last displayed time to zero, so the first block of the run is never
        /// skipped, and rereads the bar style so preference changes take effect at each start.
        /// </summary>
        public override void StartDF()
        {
            base.StartDF();

            loggerData.UseBuffering = true;
            logger.UseBuffering = true;

            mLastDisplayedTime = new SampleTime[MainPort.Strips.Count];
            for (int i = 0; i < mLastDisplayedTime.Length; i++)
                mLastDisplayedTime[i] = SampleTime.Zero;

            mBarPlotStyle = AppPrefs.Get().Prefs.BarPlotStyle;

        }

        /// <summary>
        /// Every bar is set to zero; SetValue invalidates only those bars that were not already
        /// zero.
        /// </summary>
        public override void StopDF()
        {
            base.StopDF();
            // now color it all zero'd out

            loggerData.UseBuffering = false;
            logger.UseBuffering = false;

            for (int i = 0; i < MainPort.Strips.Count; i++)
            {
                SetValue(i, 0, false);
            }
        }

        /// <summary>
        /// In chart plotter mode, each data user of the source is asked to load the newly available
        /// span at the time axis's data zoom.
        /// </summary>
        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            base.HandleTimeAvailable(e, cds);

            // Note: this only applies in chart plotter mode where we aren't acquiring data
            if (DFController.Get().ChartPlotterMode)
            {
                foreach (SignalCache.DataUser du in cds.DataUsers)
                    du.LoadData(e.mChannel, e.mT1, e.mT2, ThisTimeAxis.DataZoomFactor);
            }

        }

        /// <summary>
        /// Outside chart plotter mode every bar is zeroed and nothing is read. Otherwise the value
        /// and event state at the block's last sample go to the strip's bar.
        /// </summary>
        protected override void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
        {
            base.HandleDataReady(e, cds, du);
            // check our strips...
            if (MainPort.Strips.Count == 0)
                return;

            if (!DFController.Get().ChartPlotterMode)
            {
                for (int i = 0; i < MainPort.Strips.Count; i++)
                    SetValue(i, 0, false);
                return;
            }

            // find the CDP for the owner,
            OMStrip theStrip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, du);
            OutputManagerChannel oc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(theStrip);
            if (oc == null)
                return;

            // we're going to update up to the time after the last sample...
            SampleTime rightSampleTime = e.mT2 + SampleTime.MinusOne;

            // Now make sure that we aren't updating ourselves recursively...
            for (int i = 0; i < MainPort.Strips.Count; i++)
            {
                if (DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[i]) == e.mChannel)
                {
                    if (rightSampleTime < mLastDisplayedTime[i])
                    {
                        // get out, we've already updated the plotter past this point
                        return;
                    }

                    mLastDisplayedTime[i] = rightSampleTime;

                    break;
                }
            }

            float valueToSet = 0;
            int indexToSetInList = MainPort.Strips.IndexOf(theStrip);
            valueToSet = oc.ChannelDataSource.GetValueAt(rightSampleTime);

            bool stateToSet = false;
            // Without an event definition the state stays false, so no event name is drawn.
            if (EDToShow != null)
                stateToSet = oc.ChannelDataSource.GetEventStateAt(EDToShow, rightSampleTime);

            SetValue(indexToSetInList, valueToSet, stateToSet);
        }

        /// <summary>
        /// Stores the value and requests a repaint of only the band between the old and new bar
        /// ends. It returns true when the value changed and false otherwise, and the event state is
        /// stored only when the value changes.
        /// </summary>
        public bool SetValue(int inIndex, float inValue, bool inEventState)
        {
            if (mCurrentValues[inIndex] != inValue)
            {
                // The old end's pixel must be read before the value is overwritten.
                int oldPosInPixels = BandYAxis.SampleValueToYPos(mCurrentValues[inIndex]);
                mCurrentValues[inIndex] = inValue;
                mCurrentEventStates[inIndex] = inEventState;

                int yuppBound, ylowBound, xboundsWidth;
                // The first out value is the bar's left x and the third its width.
                GetBandDimensions(inIndex, out yuppBound, out ylowBound, out xboundsWidth);

                int newPosInPixels = BandYAxis.SampleValueToYPos(inValue);
                int pixelZeroPos = BandYAxis.SampleValueToYPos(0);

                int upper = Math.Max(oldPosInPixels, newPosInPixels);
                int lower = Math.Min(oldPosInPixels, newPosInPixels);

                // The rectangle spans both bar ends plus one label height above. For example, ends
                // at pixels 200 and 150 with a 20-pixel label give y 130 and height 70.
                Region invalidRegion = new Region(new Rectangle(yuppBound, lower - mLabelHeight, xboundsWidth, upper - lower + mLabelHeight));

                // this is because when in the baseline mode we're drawing text around the zero point of the plot...
                if (mBarPlotStyle == EBarPlotStyle.SolidClearBaseline || mBarPlotStyle == EBarPlotStyle.ShadedClearBaseline)
                {
                    // In the baseline styles the label near the zero line changes with the bar, so
                    // that band repaints when a negative value meets a recorded mode other than
                    // FGColorBaseline, or a positive value meets a mode other than
                    // BGColorBaseline. A zero value never adds it.
                    if ((inValue < 0 && mLabelDrawMode != LabelDrawMode.FGColorBaseline)
                        || (inValue > 0 && mLabelDrawMode != LabelDrawMode.BGColorBaseline))
                    {
                        invalidRegion.Union(new Rectangle(yuppBound, pixelZeroPos - mLabelHeight, xboundsWidth, 2 * mLabelHeight));
                    }
                }

                barPanel.Invalidate(invalidRegion, true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing until the axes, panel and time axis parent exist. The left panel gets
        /// LeftMatterWidth; the bar panel takes the rest. In the left panel, readouts take the
        /// width left after 15 pixels and the axis minimum, and the axis fills what remains. For
        /// example, 200 with a 60-pixel minimum leaves 125 for readouts and 75 for the axis.
        /// </summary>
        public override void DoLayout()
        {
            if (ThisTimeAxis == null || BandYAxis == null || barPanel == null || ThisTimeAxis.Parent == null)
                return;

            // The parameter group is shown only in a host panel through DisplayParametersUI, never
            // on the band itself.
            this.Controls.Remove(this.uiTopControl);

            this.SuspendLayout();

            barPanel.BackColor = DrawingParameters.BackgroundColor;
            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;
            YReadoutsPanel.Name = "Band Readouts";

            mGridColor = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, 0.1);

            int timeAreaWidth = 15;
            int yAreaWidth = LeftMatterWidth;

            int accumulatedPosition = 0;
            bool showABandToolStrip = ShowBandToolStrip || ShowYReadouts;

            // Place the left panel
            leftPanel.Size = new System.Drawing.Size(yAreaWidth, this.Height);
            leftPanel.Location = new Point(0, 0);

            // place the plot panel
            barPanel.Size = new System.Drawing.Size((this.Width - yAreaWidth), this.Height);
            barPanel.Location = new Point(yAreaWidth, 0);

            // handle cases of hiding stuff...
            if (showABandToolStrip)
            {
                readoutAndButtonPanel.Visible = true;
                readoutAndButtonPanel.Location = new System.Drawing.Point(0, 0);
                readoutAndButtonPanel.Size = new Size(leftPanel.Size.Width - timeAreaWidth - BandYAxis.MinimumWidth, readoutAndButtonPanel.Size.Height);

                // Forced, since the panel was just resized even if no times moved.
                UpdateNonCurveData(true);
                accumulatedPosition += readoutAndButtonPanel.Size.Width;

            }
            else
            {
                readoutAndButtonPanel.Visible = false;
                readoutAndButtonPanel.Location = new System.Drawing.Point(0, 0);
                // A 1-pixel panel keeps the axis offset at 1 when readouts and buttons are hidden.
                readoutAndButtonPanel.Size = new Size(1, 1);
                accumulatedPosition += readoutAndButtonPanel.Size.Width;

            }

            if (ShowBandToolStrip)
            {
                YReadoutsPanel.Size = new Size(readoutAndButtonPanel.Size.Width, readoutAndButtonPanel.Size.Height - bandButtonPanel.Height - 1);
                YReadoutsPanel.Location = new Point(readoutAndButtonPanel.Location.X, bandButtonPanel.Height);
                bandButtonPanel.Visible = true;
            }
            else
            {
                YReadoutsPanel.Size = readoutAndButtonPanel.Size;
                YReadoutsPanel.Location = readoutAndButtonPanel.Location;
                bandButtonPanel.Visible = false;
            }

            if (ShowFullYAxis)
            {
                BandYAxis.Size = new Size(yAreaWidth - accumulatedPosition, leftPanel.Height);
                BandYAxis.Location = new Point(accumulatedPosition, 0);
                BandYAxis.DoLayout();
            }
            else
            {
                // Without the full Y axis the axis is made 2 pixels narrower.
                BandYAxis.Size = new Size(yAreaWidth - accumulatedPosition - 2, leftPanel.Height);
                BandYAxis.Location = new Point(accumulatedPosition, 0);
                BandYAxis.DoLayout();
            }

            this.ResumeLayout(true);
        }

        /// <summary>
        /// Every resize relays out the control at once.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            mResizedRecently = true;

            DoLayout();
        }
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Loads the span currently shown on the time axis at its data zoom.
        /// </summary>
        private void LoadAllData()
        {
            LoadAllData(ThisTimeAxis.LeftTime, ThisTimeAxis.RightTime, ThisTimeAxis.DataZoomFactor);
        }
        protected override void LoadAllData(SampleTime inNewLeft, SampleTime inNewRight, int inDataZoomFactor)
        {
            base.LoadAllData(inNewLeft, inNewRight, inDataZoomFactor);
        }

        private void barPanel_Paint(object sender, PaintEventArgs e)
        {
            DoPaint(e);
        }

        /// <summary>
        /// Paint order matters: background, grid, high bar, then bars with labels, and marker tails
        /// last so they lie on top. Only the clip rectangle is cleared, and the high bar spans its
        /// width from x = 0.
        /// </summary>
        public override void DoPaint(PaintEventArgs inArgs)
        {
            Graphics g = inArgs.Graphics;
            Brush backBrush = new SolidBrush(DrawingParameters.BackgroundColor);

            int theWSize = inArgs.ClipRectangle.Width;

            Pen hbPen = new Pen(DrawingParameters.FGLineColor);
            g.FillRectangle(backBrush, inArgs.ClipRectangle);

            // draw h grid
            if (DrawingParameters.PlotHGrid && ParentPOC.ShowGrids)
                DrawHGrid(g);

            if (ShowHighBar)
            {
                Pen hbPen2 = new Pen(DrawingParameters.FGColor, 2);
                // The pixel of HighBarValue on the axis, shifted by the Y offset.
                int drawH = BandYAxis.SampleValueToYPos(this.HighBarValue) - mYAxisPositionOffset.Y;
                g.DrawLine(hbPen, new Point(0, drawH), new Point(theWSize, drawH));
            }



            for (int i = 0; i < MainPort.Strips.Count; i++)
            {
                PaintOneStrip(g, inArgs.ClipRectangle, i);
            }

            BandYAxis.PaintMarkerTails(barPanel, g);

            mResizedRecently = false;
        }


        /// <summary>
        /// The bar width is the area's share per strip minus Spacing, capped at 200, and the group
        /// of bars is centered. Example: width 415, Spacing 15, 4 strips: width = min(200, 400/4 -
        /// 15) = 85; strip 0 starts at (415-340-60-4)/2 + 15 = 20, and each next strip 100 further
        /// right.
        /// </summary>
        private void GetBandDimensions(int inStripIdx, out int left, out int right, out int width)
        {
            int numStrips = MainPort.Strips.Count;
            int areaWidth = barPanel.Width;

            width = Math.Min(200, (areaWidth - Spacing) / numStrips - Spacing);
            left = (areaWidth - (numStrips * width) - (numStrips * Spacing) - numStrips) / 2 + Spacing + (width + Spacing) * inStripIdx;
            right = left + width;
        }
        /// <summary>
        /// Draws one bar from the zero line to its value, with optional peak line, sensor label and
        /// event name. It returns before drawing when FinalInit has not yet allocated the values.
        /// </summary>
        private void PaintOneStrip(Graphics g, Rectangle clipRect, int inStripIndex)
        {
            OMStrip os = MainPort.Strips[inStripIndex];

            int xwidth, xleft, xright;
            GetBandDimensions(inStripIndex, out xleft, out xright, out xwidth);

            float curValue = 0;

            if (mCurrentValues == null)
                return;

            curValue = mCurrentValues[inStripIndex];

            if (ShowPeakBar)
            {
                // A value at or above the peak resets peak display for all strips and becomes this
                // strip's peak. A drop larger than PeakDecayThreshold times the axis range starts
                // the timer: with peak 8, range 10 and threshold 0.05, a value below 7.5 shows the
                // line.
                if (curValue >= mPeakValues[inStripIndex])
                {
                    StopPeakDisplay();
                    mPeakValues[inStripIndex] = curValue;
                }
                else
                {
                    if (mPeakValues[inStripIndex] - curValue > PeakDecayThreshold * BandYAxis.WholeSampleValueRange)
                        StartPeakDisplay();
                }

                if (mPeakTimer.Enabled)
                {
                    Pen penToUse = new Pen(os.DrawingParameters.FGColor, 2);
                    int value = BandYAxis.SampleValueToYPos(mPeakValues[inStripIndex]);
                    g.DrawLine(penToUse, xleft, value, xright, value);
                }

            }

            // The bar runs between the value's pixel and the zero pixel, whichever side of zero
            // the value lies on.
            int posInPixels = BandYAxis.SampleValueToYPos(curValue);
            int pixelZeroPos = BandYAxis.SampleValueToYPos(0);
            int upper = Math.Max(posInPixels, pixelZeroPos);
            int lower = Math.Min(posInPixels, pixelZeroPos);

            Rectangle R = new Rectangle(xleft, lower, xright - xleft, upper - lower);
            // Clipping to the invalidated area keeps repaints from SetValue small; a bar outside
            // it ends up empty and is not filled.
            R.Intersect(clipRect);

            if (R.Height > 0 && R.Width > 0)
            {
                Brush fillBrush;

                // Shaded styles use a horizontal gradient from a lighter to a darker version of
                // the strip color; other styles use the plain color.
                if (mBarPlotStyle == EBarPlotStyle.ShadedClearBaseline || mBarPlotStyle == EBarPlotStyle.ShadedClearFilled)
                {
                    fillBrush = new LinearGradientBrush(R, Utilities.Utilities.Lighten(os.DrawingParameters.FGColor, .2)
                        , Utilities.Utilities.Darken(os.DrawingParameters.FGColor, .2), LinearGradientMode.Horizontal);
                }
                else
                {
                    fillBrush = new SolidBrush(os.DrawingParameters.FGColor);
                }

                g.FillRectangle(fillBrush, R);
                fillBrush.Dispose();
            }

            // now the labels so we can report the sensor name- gotta do this late so we can get it our of the way as necessary
            if (mBarPlotStyle == EBarPlotStyle.SolidClearBaseline || mBarPlotStyle == EBarPlotStyle.ShadedClearBaseline)
            {
                SensorBase se = DFController.Get().DFOutputManagerBlock.GetChanForStrip(os).OwnerCDPs[0].Sensor;
                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;

                // The label height comes from the sensor name wrapped to the bar width and is kept
                // in the shared field that SetValue reads.
                mLabelHeight = (int)(g.MeasureString(se.UserAssignedName, mDefaultFont, xright - xleft).Height);

                // When the zero pixel is the smaller of the two ends, the name sits just before
                // the zero line in the strip's font color; SetValue pairs this mode with negative
                // values.
                if (lower == pixelZeroPos)
                {
                    mLabelDrawMode = LabelDrawMode.FGColorBaseline;

                    using (SolidBrush textBrush = new SolidBrush(os.DrawingParameters.FGFontColor))
                    {
                        g.DrawString(se.UserAssignedName, mDefaultFont, textBrush,
                            new Rectangle(xleft, pixelZeroPos - mLabelHeight, xright - xleft, mLabelHeight),
                            format);
                    }
                }
                else if (upper - lower < mLabelHeight)
                {
                    mLabelDrawMode = LabelDrawMode.FGColorFloating;

                    using (SolidBrush textBrush = new SolidBrush(os.DrawingParameters.FGFontColor))
                    {
                        g.DrawString(se.UserAssignedName, mDefaultFont, textBrush,
                            new Rectangle(xleft, lower - mLabelHeight, xright - xleft, mLabelHeight),
                            format);
                    }
                }
                else
                {
                    // Otherwise the name sits inside the bar at the zero line, in the background
                    // color so it stands out from the fill.
                    mLabelDrawMode = LabelDrawMode.BGColorBaseline;

                    using (SolidBrush textBrush = new SolidBrush(DrawingParameters.BackgroundColor))
                    {
                        g.DrawString(se.UserAssignedName, mDefaultFont, textBrush,
                            new Rectangle(xleft, pixelZeroPos - mLabelHeight, xright - xleft, mLabelHeight),
                            format);
                    }
                }
            }


            // The event name is written vertically inside the clipped bar, in a text color chosen
            // for the strip color.
            if (mEDToShow != null && mCurrentEventStates[inStripIndex])
            {
                string edText = mEDToShow.Name;

                using (SolidBrush textBrush = new SolidBrush(Utilities.Utilities.CalcTextColor(os.DrawingParameters.FGColor)))
                {
                    StringFormat sf = new StringFormat(StringFormatFlags.DirectionVertical);

                    g.DrawString(edText, mDefaultFont, textBrush, R, sf);
                }
            }

        }

        /// <summary>
        /// Draws a line across the control's width at each tick from the axis's first to last
        /// sample value. For example, first 0, last 10 and tick 2 give lines at 0, 2, 4, 6, 8 and
        /// 10.
        /// </summary>
        private void DrawHGrid(Graphics g)
        {
            Pen gridPen = new Pen(mGridColor);
            Rectangle inClipRect = new Rectangle(new Point(0, 0), this.Size);

            int hAdjust = 0;
            int yAdjust = 0;

            int hSize = this.Size.Width + hAdjust;
            int clipDrawH = 0 + hAdjust;
            int drawH;
            for (double drawYValue = BandYAxis.FirstSampleValue; drawYValue <= BandYAxis.LastSampleValue; drawYValue += BandYAxis.TickmarkWidth)
            {
                drawH = BandYAxis.SampleValueToYPos(drawYValue) - yAdjust - mYAxisPositionOffset.Y;
                g.DrawLine(gridPen, new Point(0, drawH), new Point(hSize, drawH));
                clipDrawH++;
            }
        }



        /// <summary>
        /// Channel links are cleared and the peak timer disposed on both dispose paths; designer
        /// components only when disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ClearAllChannelStuff();
            mPeakTimer.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }



        /// <summary>
        /// Creates and wires the designer controls; DoLayout later replaces most sizes and
        /// positions set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.barPanel = new BarGraphPanel();
            this.uiTopControl = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.dragBarTextBox = new System.Windows.Forms.TextBox();
            this.showDragBarCheckBox = new System.Windows.Forms.CheckBox();
            this.drawEventsCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.highBarTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.decayThresholdTextBox = new System.Windows.Forms.TextBox();
            this.showPeakCheckBox = new System.Windows.Forms.CheckBox();
            this.showHighBarCheckBox = new System.Windows.Forms.CheckBox();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.readoutAndButtonPanel = new System.Windows.Forms.Panel();
            this.bandButtonPanel = new System.Windows.Forms.Panel();
            this.focusButton = new Base.SmallButton();
            this.showYMarkersButton = new Base.SmallButton();
            this.yLinkZoomButton = new Base.SmallButton();
            this.maxButton = new Base.SmallButton();
            this.YReadoutsPanel = new TextPanel();
            this.sampleValueAxis2 = new SampleValueAxis();
            this.uiTopControl.SuspendLayout();
            this.leftPanel.SuspendLayout();
            this.readoutAndButtonPanel.SuspendLayout();
            this.bandButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // barPanel
            // 
            this.barPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.barPanel.Location = new System.Drawing.Point(323, 7);
            this.barPanel.Name = "barPanel";
            this.barPanel.Size = new System.Drawing.Size(64, 315);
            this.barPanel.TabIndex = 0;
            // 
            // uiTopControl
            // 
            this.uiTopControl.Controls.Add(this.label3);
            this.uiTopControl.Controls.Add(this.dragBarTextBox);
            this.uiTopControl.Controls.Add(this.showDragBarCheckBox);
            this.uiTopControl.Controls.Add(this.drawEventsCheckBox);
            this.uiTopControl.Controls.Add(this.label2);
            this.uiTopControl.Controls.Add(this.highBarTextBox);
            this.uiTopControl.Controls.Add(this.label1);
            this.uiTopControl.Controls.Add(this.decayThresholdTextBox);
            this.uiTopControl.Controls.Add(this.showPeakCheckBox);
            this.uiTopControl.Controls.Add(this.showHighBarCheckBox);
            this.uiTopControl.Location = new System.Drawing.Point(408, 12);
            this.uiTopControl.Name = "uiTopControl";
            this.uiTopControl.Size = new System.Drawing.Size(263, 267);
            this.uiTopControl.TabIndex = 1;
            this.uiTopControl.TabStop = false;
            this.uiTopControl.Text = "Bar Graph Parameters";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 202);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Drag bar Y value";
            // 
            // dragBarTextBox
            // 
            this.dragBarTextBox.Location = new System.Drawing.Point(179, 199);
            this.dragBarTextBox.Name = "dragBarTextBox";
            this.dragBarTextBox.Size = new System.Drawing.Size(70, 20);
            this.dragBarTextBox.TabIndex = 8;
            this.dragBarTextBox.TextChanged += new System.EventHandler(this.dragBarTextBox_TextChanged);
            // 
            // showDragBarCheckBox
            // 
            this.showDragBarCheckBox.AutoSize = true;
            this.showDragBarCheckBox.Location = new System.Drawing.Point(19, 109);
            this.showDragBarCheckBox.Name = "showDragBarCheckBox";
            this.showDragBarCheckBox.Size = new System.Drawing.Size(95, 17);
            this.showDragBarCheckBox.TabIndex = 7;
            this.showDragBarCheckBox.Text = "Show drag bar";
            this.showDragBarCheckBox.UseVisualStyleBackColor = true;
            this.showDragBarCheckBox.CheckedChanged += new System.EventHandler(this.showDragBarCheckBox_CheckedChanged);
            // 
            // drawEventsCheckBox
            // 
            this.drawEventsCheckBox.AutoSize = true;
            this.drawEventsCheckBox.Location = new System.Drawing.Point(19, 82);
            this.drawEventsCheckBox.Name = "drawEventsCheckBox";
            this.drawEventsCheckBox.Size = new System.Drawing.Size(86, 17);
            this.drawEventsCheckBox.TabIndex = 6;
            this.drawEventsCheckBox.Text = "Draw events";
            this.drawEventsCheckBox.UseVisualStyleBackColor = true;
            this.drawEventsCheckBox.CheckedChanged += new System.EventHandler(this.drawEventsCheckBox_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 174);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "High bar Y value";
            // 
            // highBarTextBox
            // 
            this.highBarTextBox.Location = new System.Drawing.Point(179, 171);
            this.highBarTextBox.Name = "highBarTextBox";
            this.highBarTextBox.Size = new System.Drawing.Size(70, 20);
            this.highBarTextBox.TabIndex = 4;
            this.highBarTextBox.TextChanged += new System.EventHandler(this.highBarTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 143);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Decay threshold %";
            // 
            // decayThresholdTextBox
            // 
            this.decayThresholdTextBox.Location = new System.Drawing.Point(179, 143);
            this.decayThresholdTextBox.Name = "decayThresholdTextBox";
            this.decayThresholdTextBox.Size = new System.Drawing.Size(70, 20);
            this.decayThresholdTextBox.TabIndex = 2;
            this.decayThresholdTextBox.TextChanged += new System.EventHandler(this.decayThresholdTextBox_TextChanged);
            // 
            // showPeakCheckBox
            // 
            this.showPeakCheckBox.AutoSize = true;
            this.showPeakCheckBox.Location = new System.Drawing.Point(19, 55);
            this.showPeakCheckBox.Name = "showPeakCheckBox";
            this.showPeakCheckBox.Size = new System.Drawing.Size(105, 17);
            this.showPeakCheckBox.TabIndex = 1;
            this.showPeakCheckBox.Text = "Show Peak lines";
            this.showPeakCheckBox.UseVisualStyleBackColor = true;
            this.showPeakCheckBox.CheckedChanged += new System.EventHandler(this.showPeakCheckBox_CheckedChanged);
            // 
            // showHighBarCheckBox
            // 
            this.showHighBarCheckBox.AutoSize = true;
            this.showHighBarCheckBox.Location = new System.Drawing.Point(19, 28);
            this.showHighBarCheckBox.Name = "showHighBarCheckBox";
            this.showHighBarCheckBox.Size = new System.Drawing.Size(96, 17);
            this.showHighBarCheckBox.TabIndex = 0;
            this.showHighBarCheckBox.Text = "Show High bar";
            this.showHighBarCheckBox.UseVisualStyleBackColor = true;
            this.showHighBarCheckBox.CheckedChanged += new System.EventHandler(this.showHighBarCheckBox_CheckedChanged);
            // 
            // leftPanel
            // 
            this.leftPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.leftPanel.Controls.Add(this.readoutAndButtonPanel);
            this.leftPanel.Controls.Add(this.sampleValueAxis2);
            this.leftPanel.Location = new System.Drawing.Point(3, -1);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(214, 323);
            this.leftPanel.TabIndex = 2;
            // 
            // readoutAndButtonPanel
            // 
            this.readoutAndButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.readoutAndButtonPanel.Controls.Add(this.bandButtonPanel);
            this.readoutAndButtonPanel.Controls.Add(this.YReadoutsPanel);
            this.readoutAndButtonPanel.Location = new System.Drawing.Point(0, 0);
            this.readoutAndButtonPanel.Name = "readoutAndButtonPanel";
            this.readoutAndButtonPanel.Size = new System.Drawing.Size(115, 332);
            this.readoutAndButtonPanel.TabIndex = 4;
            // 
            // bandButtonPanel
            // 
            this.bandButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.bandButtonPanel.BackColor = System.Drawing.Color.DarkGray;
            this.bandButtonPanel.Controls.Add(this.focusButton);
            this.bandButtonPanel.Controls.Add(this.showYMarkersButton);
            this.bandButtonPanel.Controls.Add(this.yLinkZoomButton);
            this.bandButtonPanel.Controls.Add(this.maxButton);
            this.bandButtonPanel.Location = new System.Drawing.Point(0, 3);
            this.bandButtonPanel.Name = "bandButtonPanel";
            this.bandButtonPanel.Size = new System.Drawing.Size(115, 19);
            this.bandButtonPanel.TabIndex = 1;
            // 
            // focusButton
            // 
            this.focusButton.Checked = false;
            this.focusButton.Image = global::DF.Properties.Resources.Focus;
            this.focusButton.Location = new System.Drawing.Point(76, 1);
            this.focusButton.Name = "focusButton";
            this.focusButton.Size = new System.Drawing.Size(17, 17);
            this.focusButton.TabIndex = 5;
            this.focusButton.Text = "Plot focus";
            this.focusButton.UseVisualStyleBackColor = true;
            // 
            // showYMarkersButton
            // 
            this.showYMarkersButton.Checked = false;
            this.showYMarkersButton.Enabled = false;
            this.showYMarkersButton.Image = global::DF.Properties.Resources.YMarkersOnOff;
            this.showYMarkersButton.Location = new System.Drawing.Point(59, 1);
            this.showYMarkersButton.Name = "showYMarkersButton";
            this.showYMarkersButton.Size = new System.Drawing.Size(17, 17);
            this.showYMarkersButton.TabIndex = 3;
            this.showYMarkersButton.Text = "Display Y markers";
            this.showYMarkersButton.UseVisualStyleBackColor = true;
            // 
            // yLinkZoomButton
            // 
            this.yLinkZoomButton.Checked = false;
            this.yLinkZoomButton.Image = global::DF.Properties.Resources.YLink;
            this.yLinkZoomButton.Location = new System.Drawing.Point(42, 1);
            this.yLinkZoomButton.Name = "yLinkZoomButton";
            this.yLinkZoomButton.Size = new System.Drawing.Size(17, 17);
            this.yLinkZoomButton.TabIndex = 1;
            this.yLinkZoomButton.Text = "Link Y Zooming";
            this.yLinkZoomButton.UseVisualStyleBackColor = true;
            // 
            // maxButton
            // 
            this.maxButton.Checked = false;
            this.maxButton.Image = global::DF.Properties.Resources.MaxArrows;
            this.maxButton.Location = new System.Drawing.Point(8, 1);
            this.maxButton.Name = "maxButton";
            this.maxButton.Size = new System.Drawing.Size(17, 17);
            this.maxButton.TabIndex = 0;
            this.maxButton.Text = "Maximize plot band";
            this.maxButton.UseVisualStyleBackColor = false;
            // 
            // YReadoutsPanel
            // 
            this.YReadoutsPanel.CausesValidation = false;
            this.YReadoutsPanel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.YReadoutsPanel.Location = new System.Drawing.Point(0, 24);
            this.YReadoutsPanel.Margin = new System.Windows.Forms.Padding(0);
            this.YReadoutsPanel.Name = "YReadoutsPanel";
            this.YReadoutsPanel.Size = new System.Drawing.Size(115, 125);
            this.YReadoutsPanel.TabIndex = 2;
            this.YReadoutsPanel.WrapText = false;
            // 
            // sampleValueAxis2
            // 
            this.sampleValueAxis2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.sampleValueAxis2.FontSize = 10F;
            this.sampleValueAxis2.Location = new System.Drawing.Point(144, 2);
            this.sampleValueAxis2.Margin = new System.Windows.Forms.Padding(0);
            this.sampleValueAxis2.Name = "sampleValueAxis2";
            this.sampleValueAxis2.NominalOMChannel = null;
            this.sampleValueAxis2.NominalSensor = null;
            this.sampleValueAxis2.ShowMarkers = EShowYMarkers.eShowBoth;
            this.sampleValueAxis2.ShowMarkersWhilePlotting = false;
            this.sampleValueAxis2.Size = new System.Drawing.Size(71, 326);
            this.sampleValueAxis2.TabIndex = 2;
            this.sampleValueAxis2.UnitsScale = 1D;
            // 
            // POBarGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.leftPanel);
            this.Controls.Add(this.uiTopControl);
            this.Controls.Add(this.barPanel);
            this.Name = "POBarGraph";
            this.Size = new System.Drawing.Size(691, 325);
            this.uiTopControl.ResumeLayout(false);
            this.uiTopControl.PerformLayout();
            this.leftPanel.ResumeLayout(false);
            this.readoutAndButtonPanel.ResumeLayout(false);
            this.bandButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Panel that holds the bars; its Paint event goes to DoPaint.
        /// </summary>
        private BarGraphPanel barPanel;
        /// <summary>
        /// Parameter editor group that DisplayParametersUI moves into a host panel.
        /// </summary>
        private System.Windows.Forms.GroupBox uiTopControl;
        private System.Windows.Forms.CheckBox showHighBarCheckBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox decayThresholdTextBox;
        private System.Windows.Forms.CheckBox showPeakCheckBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox highBarTextBox;
        private System.Windows.Forms.CheckBox drawEventsCheckBox;
        private System.Windows.Forms.CheckBox showDragBarCheckBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox dragBarTextBox;
        private System.Windows.Forms.Panel leftPanel;
        private System.Windows.Forms.Panel readoutAndButtonPanel;
        private System.Windows.Forms.Panel bandButtonPanel;
        private Base.SmallButton focusButton;
        private Base.SmallButton showYMarkersButton;
        private Base.SmallButton yLinkZoomButton;
        private Base.SmallButton maxButton;
        /// <summary>
        /// Readout text panel that UpdateNonCurveData rebuilds.
        /// </summary>
        private TextPanel YReadoutsPanel;
        /// <summary>
        /// The axis that CommonInit assigns as BandYAxis.
        /// </summary>
        private SampleValueAxis sampleValueAxis2;

    }
}

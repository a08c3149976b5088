/*
 * Draws every time-series strip connected to its main port as a curve in one plot band, with a
 * left-hand readout panel and a right-hand plot area. CommonInit wires the designer controls, the
 * port, the Y axis and the mouse and idle handlers. PrepForRun hooks the channels and FinalInit
 * sets up the Y range, cursors and layout and starts the first load. While data flows,
 * HandleTimeAvailable asks each channel's data users to load samples, HandleDataReady invalidates
 * the columns that arrived, and DoPaint redraws them through PaintOneStrip. Several members share
 * state: the per-strip loaded-span list, the pending readout contexts, and the axis offsets that
 * DoLayout computes for converting between plot-area and axis coordinates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Utilities;
using Base;
using DF.SignalCache;
using SQ;
using System.IO;

namespace DF
{
     [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    [ToolboxItem(true)]
    public partial class POPlotCurveHWAcc : PipelineOutputBase,
         IEMGSnapIn
    {
       /// <summary>
       /// Reset to an empty string at the start of each UpdateNonCurveData call.
       /// </summary>
       public string sqInfo = "";
        /// <summary>
        /// Hides the base class logger with one named for this control. StartDF turns its buffering
        /// on and StopDF turns it off.
        /// </summary>
        private new static Logger logger = new Logger("PlottingControl");
        /// <summary>
        /// Carries the readout line number, text colour and channel from UpdateNonCurveData to the
        /// UpdateSigChars callback. The cancel flag lets a newer request for the same readout line
        /// make the result of an older one be ignored.
        /// </summary>
        protected class SigCharContext : SignalUtilities.ICancellable
        {
            public int mLineNumber;
            public Color mTextColor;
            public ChannelBase mChan;
            public bool mCancel;
            void SignalUtilities.ICancellable.Cancel()
            {
                mCancel = true;
            }
            bool SignalUtilities.ICancellable.IsCancelled()
            {
                return mCancel;
            }
        }
        /// <summary>
        /// Shown on the plot area while Ctrl is held, which selects rubber-band zooming instead of
        /// panning.
        /// </summary>
        Cursor mMarqueeCursor = Cursors.Cross;
        /// <summary>
        /// Screen offset from the time axis origin to the plot area origin, set by DoLayout. It is
        /// added to a plot-area X to get a time-axis position, and subtracted the other way.
        /// </summary>
        Point mTimeAxisPositionOffset = new Point(0, 0);
        /// <summary>
        /// Same as mTimeAxisPositionOffset, but measured from the Y axis origin; its Y part
        /// converts plot-area rows to Y-axis positions.
        /// </summary>
        Point mYAxisPositionOffset = new Point(0, 0);
        /// <summary>
        /// Press point in plot-area client coordinates. MouseUp uses it as one corner of the zoom
        /// rectangle.
        /// </summary>
        Point mMouseDownPos = new Point(0, 0);
        /// <summary>
        /// Press point in screen coordinates. Drag distances dx and dy are measured from here, so
        /// panning is always relative to the state at the press.
        /// </summary>
        Point mScreenMouseDownPos = new Point(0,0);
        /// <summary>
        /// Last corner the rubber band was drawn to, kept so the old rectangle can be erased before
        /// the next is drawn. It also lets a move to the same screen point be ignored.
        /// </summary>
        Point mScreenMouseCurrentPos = new Point(0,0);
        /// <summary>
        /// Left time of the view at the press. Panning sets the left time to this value minus the
        /// time width of the drag distance.
        /// </summary>
        SampleTime mMouseDownTime = new SampleTime(0);
        /// <summary>
        /// Marker times seen by the last full readout rebuild. An unforced UpdateNonCurveData
        /// returns early while CTI, LM and RM all still equal these.
        /// </summary>
        SampleTime mPreviousCTITime = new SampleTime(0);
        SampleTime mPreviousLTime = new SampleTime(0);
        SampleTime mPreviousRTime = new SampleTime(0);
        
        /// <summary>
        /// Set by SetCollapseLeftArea. While true, the readout panel is hidden, readouts are not
        /// rebuilt, and DoPaint draws channel names on the plot area instead.
        /// </summary>
        bool mCollapsedLeftArea = false;
        /// <summary>
        /// Computed in PrepForRun. PaintChannelName uses it to choose between a shared sensor
        /// header and one line per strip.
        /// </summary>
        bool mAllChansFromSameSensor = false;
        /// <summary>
        /// These cursors are static, so all instances share them. FinalInit loads both hand cursors
        /// from resources and replaces the default with the open hand; each later FinalInit
        /// replaces them again.
        /// </summary>
        private static Cursor mDefaultCursor = Cursors.Hand;
        private static Cursor mHandOpenCursor = null;
        private static Cursor mHandClenchedCursor = null;
        /// <summary>
        /// Records, per strip and in display sample units, the time spans already drawn. StartDF
        /// creates it with one entry per strip. It is cleared on a full redraw, or when a curve was
        /// not served from cache, so that later data arrivals invalidate the plot again.
        /// </summary>
        private SignalCache.TimeSpanLoadedList mLoadedSpans = null;
        /// <summary>
        /// Output channels whose origin belongs to a synthesized data source, rebuilt by each
        /// HookInputCDSs. HandleTimeAvailable asks them to load the whole visible window whenever
        /// any data arrives.
        /// </summary>
        List<OutputManagerChannel> mSynthChanList;
        /// <summary>
        /// Set in DoLayout to a colour that contrasts with the background at 0.2. Both grid
        /// painters use it.
        /// </summary>
        Color mGridColor;
        /// <summary>
        /// Bottom sample value of the Y axis at the press. It is the base for vertical panning.
        /// </summary>
        private double mMouseDownSampleValue;
        /// <summary>
        /// Markers that can be hit-tested for tooltips. While it is null, HitTestEvents finds
        /// nothing.
        /// </summary>
        private UIEventsInfoCollection mUIEvents;
        /// <summary>
        /// Pending readout requests, keyed by the first panel line of each strip's RMS block. It is
        /// created on first use in UpdateNonCurveData.
        /// </summary>
        private Dictionary<int, SigCharContext> mSigCharContexts;
        /// <summary>
        /// Created in FinalInit. It serves the hover tooltips, the size readout during a
        /// rubber-band drag, and the readout panel's full-name tooltip.
        /// </summary>
        private ToolTip mToolTip;

        /// <summary>
        /// All setup is in CommonInit.
        /// </summary>
        public POPlotCurveHWAcc()
        {
            CommonInit();
        }
        /// <summary>
        /// The base clone is only cast back to this type.
        /// </summary>
        public override object Clone()
        {
            return (POPlotCurveHWAcc)base.Clone();
        }

        /// <summary>
        /// InitializeComponent must run first, because every later step uses the designer's fields
        /// (sampleValueAxis1, bandPlotArea1 and the menu items).
        /// </summary>
        private void CommonInit()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Declares the single input port for time-series channels. Each channel connected to
            // it becomes an entry in MainPort.Strips, which almost every method here iterates.
            MainPort = new POPort(ksPlotTimeSeries,
                                  EDFChannelDataType.eTimeSeries,
                                  16, 0);
            PortList.Add(MainPort);

            // kMinHeight is 30, so the band cannot be sized shorter than that.
            MinHeight = kMinHeight;
            ShowMarkersGradient = true;

            // The designer's axis becomes the band's Y axis at zoom 1. Its top and bottom markers
            // draw tails across the plot area, and any change to it refreshes readouts through
            // ThisYAxis_YAxisChanged.
            BandYAxis = sampleValueAxis1;
            BandYAxis.SetZoomFactor(1.0, false, false, true);
            BandYAxis.MarkerTailControls.Add(bandPlotArea1);
            BandYAxis.TM.ShowTails = true;
            BandYAxis.BM.ShowTails = true;
            BandYAxis.YAxisChanged += new SampleValueAxis.YChangedEventHandler(ThisYAxis_YAxisChanged);

           // Mouse and key input are taken from the plot area, not from this control, so all event
           // locations are in plot-area client coordinates.
           BandPlotArea.MouseDown += new MouseEventHandler(POPlotCurveHWAcc_MouseDown);
            BandPlotArea.MouseMove += new MouseEventHandler(POPlotCurveHWAcc_MouseMove);
            BandPlotArea.MouseUp += new MouseEventHandler(POPlotCurveHWAcc_MouseUp);
            BandPlotArea.KeyDown += new KeyEventHandler(bandPlotArea1_KeyDown);
            // Application.Idle is a static event, so this subscription keeps the control reachable
            // until Dispose removes it.
            Application.Idle +=new EventHandler(Application_Idle);

            // Hands the designer menu items to the base class, which handles them as the band's
            // maximize, Y-marker, Y-zoom-link and focus commands.
            POMaximizeButton = maximizeBandToolStripMenuItem;
            POShowYMarkersButton = displayYMarkersToolStripMenuItem;
            POGetYMarkersButton = getYMarkersToolStripMenuItem;
            POYLinkZoomButton = linkYZoomToolStripMenuItem;
            POFocusButton = plotFocusToolStripMenuItem;
        }

        #region IEMGSnapIn Members

        /// <summary>
        /// Also used as the control's Name in InitializeComponent and as the prefix in ToString.
        /// </summary>
        public const string ksPOPlotCurveHWAcc = "POPlotCurveHWAcc";
        public const string ksPlotTimeSeries = "Time Series";
        SnapInDescription mDescription = new SnapInDescription(ksPOPlotCurveHWAcc, "Pipeline Output time series curve(s) display, HW accelerated");
        /// <summary>
        /// Explicit interface member, so it is reachable only through an IEMGSnapIn reference.
        /// </summary>
        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        /// <summary>
        /// The plot surface where curves, grids, marker tails and the rubber band are drawn.
        /// </summary>
        public BandPlotArea BandPlotArea
        {
            get { return bandPlotArea1; }
        }

        /// <summary>
        /// Marker tails are drawn onto the plot area, not onto the whole control.
        /// </summary>
        public override Control MarkerTailSurface
        {
            get
            {
                return BandPlotArea;
            }
        }

        /// <summary>
        /// The first five items come from the designer. HookInputCDSs appends one check item per
        /// channel after them.
        /// </summary>
        public ToolStrip SplitButtonContextMenu
        {
            get
            {
                return contextMenuStrip1;
            }
        }

        /// <summary>
        /// For instance number 3 this gives "POPlotCurveHWAcc.3".
        /// </summary>
        public override string ToString()
        {
            return ksPOPlotCurveHWAcc + "." + InstanceNumber;
        }

        /// <summary>
        /// Minimum band height in pixels, applied in CommonInit.
        /// </summary>
        const int kMinHeight = 30;

        /// <summary>
        /// Called from PrepForRun. For each strip it adds a checked menu item that toggles the
        /// channel, subscribes to the input channel's quality-state events, and collects
        /// synthesized channels.
        /// </summary>
        public override void HookInputCDSs()
        {
            base.HookInputCDSs();

            mSynthChanList = new List<OutputManagerChannel>();
            // The first five menu items are kept and the per-channel items added by an earlier
            // hook are removed, so hooking again does not duplicate them.
            while (SplitButtonContextMenu.Items.Count > 5)
                SplitButtonContextMenu.Items.RemoveAt(SplitButtonContextMenu.Items.Count - 1);

            foreach (OMStrip strip in MainPort.Strips)
            {
                // Maps a strip to its output-manager channel. This is the same lookup every other
                // method uses to reach a strip's data and settings.
                OutputManagerChannel omChannel = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                InputBlockChannel omChan = omChannel.OriginChannel as InputBlockChannel;
                ToolStripMenuItem iChanStrip = new ToolStripMenuItem(omChannel.OriginChannel.Name);
                // The item holds its channel in Tag so that enable_Click can toggle it. Every
                // channel starts out shown.
                iChanStrip.Tag = omChannel;
                iChanStrip.Checked = true;
                iChanStrip.Click += new EventHandler(enable_Click);
                SplitButtonContextMenu.Items.Add(iChanStrip);

                // Any change to clipping, line-noise or baseline-noise state forces a readout
                // rebuild so the warning icons stay current.
                omChan.ClippingStateChanged += new EventHandler(iChan_ClippingStateChanged);
                omChan.LineNoiseStateChanged += new EventHandler(iChan_LineNoiseStateChanged);
                omChan.BaselineNoiseStateChanged += new EventHandler(iChan_BaselineNoiseStateChanged);

                // Only channels from a synthesized data source are added; HandleTimeAvailable
                // loads them separately.
                if (omChan != null && omChan.OwnerSubsystem is SynthesizedDataSourceSS)
                {
                    mSynthChanList.Add(omChannel);
                }
            }
        }


        /// <summary>
        /// Each of these three handlers forces a full readout rebuild.
        /// </summary>
        void iChan_LineNoiseStateChanged(object sender, EventArgs e)
        {
            UpdateNonCurveData(true);
        }

        void iChan_ClippingStateChanged(object sender, EventArgs e)
        {
            UpdateNonCurveData(true);
        }

        void iChan_BaselineNoiseStateChanged(object sender, EventArgs e)
        {
            UpdateNonCurveData(true);
        }
        /// <summary>
        /// Flips the channel's Enabled flag and mirrors it in the check mark. DoPaint and
        /// HandleDataReady both skip disabled channels, so invalidating the plot area removes or
        /// restores the curve.
        /// </summary>
        void enable_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            ((OutputManagerChannel)item.Tag).Enabled = !((OutputManagerChannel)item.Tag).Enabled;
            item.Checked = ((OutputManagerChannel)item.Tag).Enabled;
            BandPlotArea.Invalidate();
        }

        /// <summary>
        /// Hides or shows the readout panel and shrinks or grows the left panel by its width. With
        /// the designer sizes, 167 - 115 leaves 52 pixels for the Y axis.
        /// </summary>
        public override void SetCollapseLeftArea(bool inCollapsed)
        {
            base.SetCollapseLeftArea(inCollapsed);
            mCollapsedLeftArea = inCollapsed;

            if (inCollapsed)
            {
                readoutAndButtonPanel.Visible = false;
                leftPanel.Width = leftPanel.Width - readoutAndButtonPanel.Width;
            }
            else
            {
                readoutAndButtonPanel.Visible = true;
                leftPanel.Width = leftPanel.Width + readoutAndButtonPanel.Width;
                // Readouts are not rebuilt while collapsed, so they are forced up to date when the
                // panel returns.
                UpdateNonCurveData(true);
            }
        }

        /// <summary>
        /// Rebuilds the readout panel from scratch. For each strip it writes the sensor and channel
        /// names, filter icons, T-B once, an RMS block filled in later, and signal-quality flags.
        /// It returns early with no time axis, while collapsed (only repainting the plot area,
        /// where the names are then drawn), or when not forced and no marker has moved.
        /// </summary>
        public override void UpdateNonCurveData(bool inForceUpdate)
        {
            sqInfo = "";
            SQ.SignalQualityProcessing sqProcessor = LowerAppReadout.Get().DialogSq.SqProcessor;
       
            TextPanel panel = YReadoutsPanel;
            Color BGColor = DrawingParameters.BackgroundColor;
            System.Drawing.Color readoutYTextColor = BGColor.CalcContrastingColor(0.5);
            string fulldisplayname = "";
            if (ThisTimeAxis == null)
                return;

            if (mCollapsedLeftArea)
            {
                bandPlotArea1.Invalidate();
                return;
            }
            if ((!inForceUpdate) &&
                mPreviousCTITime == ThisTimeAxis.CTI.Time &&
                mPreviousLTime == ThisTimeAxis.LM.Time &&
                mPreviousRTime == ThisTimeAxis.RM.Time)
                return;

            // Remember these times so the next unforced call can tell whether anything moved.
            mPreviousCTITime = ThisTimeAxis.CTI.Time;
            mPreviousLTime = ThisTimeAxis.LM.Time;
            mPreviousRTime = ThisTimeAxis.RM.Time;

            // The panel is cleared and refilled in order. Line numbers read from CurrentLine are
            // only valid for this pass.
            YReadoutsPanel.ResetPanel();
            YReadoutsPanel.WrapText = true;

            // Becomes true once the T-B line has been written, so T-B appears only once, under the
            // first strip processed.
            bool tbValueNotSet = false;

            if (mSigCharContexts == null)
                mSigCharContexts = new System.Collections.Generic.Dictionary<int, SigCharContext>();

            foreach (OMStrip strip in MainPort.Strips)
            {
                OutputManagerChannel omChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);

                // Ratio of the channel's sample rate to the controller rate. Axis times in display
                // samples are multiplied by it to get channel sample indices. For example, 2000 Hz
                // over 1000 Hz gives 2, so display sample 500 is channel sample 1000.
                double dFSToChanRatio = ((InputBlockChannel)omChan.OriginChannel).PerChannelSampleRate / DFController.Get().SampleRate;
                SensorBase omSensor = omChan.OwnerCDPs[0].Sensor;

                Color textColor = strip.DrawingParameters.FGFontColor;
                float tbValue = 0.0f;

                if (omChan != null)
                {
                    panel.AppendText(omSensor.UserAssignedName, strip.DrawingParameters.FGFontColor);
                    panel.AppendText((omChan.OriginChannel.Name), strip.DrawingParameters.FGFontColor);
                    // Channels whose name contains "RMS" get no filter icons and no quality flags.
                    if (!omChan.Name.Contains("RMS"))
                    {
                        if (((InputBlockChannel)omChan.OriginChannel).AcCouple)
                            panel.AppendText("", "Remove Mean", Properties.Resources.ac_coupled, strip.DrawingParameters.FGFontColor);
                        if (((InputBlockChannel)omChan.OriginChannel).LineNoiseReject)
                            panel.AppendText("", "Noise reject", Properties.Resources.noise_suppress, strip.DrawingParameters.FGFontColor);
                        if (((InputBlockChannel)omChan.OriginChannel).MotionArtifactSupress)
                            panel.AppendText("", "Artifact reject", Properties.Resources.motion_artifact, strip.DrawingParameters.FGFontColor);
                    }

                    // Collects every channel's full name, plus its dataset when there is one, for
                    // the panel's tooltip.
                    fulldisplayname += omChan.FullDisplayName;
                    if (omChan.OwnerCDPs[0].StorageManagerBlock.Dataset != null)
                        fulldisplayname += "\n " + omChan.OwnerCDPs[0].StorageManagerBlock.Dataset;
                    fulldisplayname += "\n";

                    if (!tbValueNotSet)
                    {
                        // Difference between the Y axis top and bottom marker values, formatted in
                        // the first channel's units.
                        tbValue = (float)(BandYAxis.TM.Value - BandYAxis.BM.Value);
                        panel.AppendText("T-B:", BandYAxis.FormatValueStringFromVolts((float)tbValue, omChan), textColor);
                        tbValueNotSet = true;
                    }
                    // The RMS block is shown only when the span between the left and right
                    // markers, converted to channel samples, is at least 1 and below VALID_LTRT.
                    // For example, a 30000-sample span at ratio 2 gives 60000, so the block is
                    // skipped.
                    if ((long)((ThisTimeAxis.RM.Time - ThisTimeAxis.LM.Time) * dFSToChanRatio) < VALID_LTRT && (long)((ThisTimeAxis.RM.Time - ThisTimeAxis.LM.Time) * dFSToChanRatio) >= 1)
                    {
                        // Writes labels only. UpdateSigChars later fills the values into lines
                        // firstLine to firstLine + 2.
                        int firstLine = panel.CurrentLine;
                        panel.AppendText("AC RMS:", textColor);
                        panel.AppendText("RMS:", textColor);
                        panel.AppendText("P-P:", textColor);
                        SignalUtilities.SignalCharacteristicData sigCharData = new SignalUtilities.SignalCharacteristicData();

                        // Delay this call if there are lots of markers moving
                         if ((!ThisTimeAxis.LM.InDrag) && (!ThisTimeAxis.RM.InDrag) && (!DFController.Get().ChartPlotterMode))
                            {
                                // Any earlier request still pending for the same line is
                                // cancelled, so a late result from it cannot overwrite this one.
                                SigCharContext ctx = new SigCharContext();
                                ctx.mChan = omChan;
                                ctx.mLineNumber = firstLine;
                                ctx.mTextColor = textColor;
                                ctx.mCancel = false;
                                if (mSigCharContexts.ContainsKey(firstLine) == true)
                                {
                                    ((SignalUtilities.ICancellable)mSigCharContexts[firstLine]).Cancel();
                                    mSigCharContexts.Remove(firstLine);
                                }
                                mSigCharContexts.Add(firstLine, ctx);

                                // Marker times are converted to channel samples. UpdateSigChars
                                // receives the result together with ctx.
                                SignalUtilities.CalculateSignalCharacteristics(ThisTimeAxis.LM.Time * dFSToChanRatio, ThisTimeAxis.RM.Time * dFSToChanRatio,
                                                                    omChan, ctx, UpdateSigChars);
                            }
                    }
                    // When the preference is on, each score from the signal-quality processor is
                    // compared with its threshold and an icon is added for each one exceeded.
                    if (AppPrefs.Get().Prefs.MonitorAllChannels && !omChan.Name.Contains("RMS"))
                    {
                        double dLNScore = sqProcessor.LineScore((AnalogInputBlockChannel)omChan.OriginChannel);
                        if (dLNScore > SignalQualityProcessing.LineNoiseThreshold)
                        {
                            panel.AppendText("", "Line Noise", Properties.Resources.line_sm, strip.DrawingParameters.FGFontColor);
                        }
                        dLNScore = sqProcessor.NoiseBaseline((AnalogInputBlockChannel)omChan.OriginChannel);
                        if (dLNScore > SignalQualityProcessing.NoiseBaselineThreshold)
                        {
                            panel.AppendText("", "Baseline Level", Properties.Resources.baseline_noise_sm, strip.DrawingParameters.FGFontColor);
                        }
                        dLNScore = sqProcessor.ClippingScore((AnalogInputBlockChannel)omChan.OriginChannel);
                        if (dLNScore > SignalQualityProcessing.ClippingThreshold)
                        {
                            panel.AppendText("", "Clipping", Properties.Resources.clipping_sm, strip.DrawingParameters.FGFontColor);
                        }
                    }
                }
            }
            // The panel is repainted only after all lines are written. The plot area is repainted
            // too, because marker-dependent overlays may have changed.
            panel.RestorePosition();
            panel.Invalidate(true);
            bandPlotArea1.Invalidate();

            // mToolTip is null until FinalInit has run.
            if (mToolTip != null)
                mToolTip.SetToolTip(panel, fulldisplayname.Trim());
        }

        /// <summary>
        /// Completion callback for CalculateSignalCharacteristics. Results from a cancelled context
        /// are dropped. Otherwise the three values replace the labels written at the stored line;
        /// P-P is max minus min, so 0.8 and -0.3 give 1.1.
        /// </summary>
        protected void UpdateSigChars(SignalUtilities.SignalCharacteristicData d)
        {
            TextPanel panel = YReadoutsPanel;
            SigCharContext context = (SigCharContext)d.mContext;

            if (((SignalUtilities.ICancellable)context).IsCancelled())
                return;
            Color textColor = context.mTextColor;
            int line = context.mLineNumber;
            panel.SetTextLine(line++, "AC RMS:", BandYAxis.FormatValueStringFromVolts(d.mAC_RMSValue, context.mChan), textColor, null);
            panel.SetTextLine(line++, "RMS:", BandYAxis.FormatValueStringFromVolts(d.mRMSValue, context.mChan), textColor, null);
            panel.SetTextLine(line++, "P-P:", BandYAxis.FormatValueStringFromVolts(d.mMaxSampleValue - d.mMinSampleValue, context.mChan), textColor, null);
            
            panel.Invalidate();
        }

        /// <summary>
        /// Runs on every idle pass and keeps the Plot Focus check mark equal to whether this
        /// control or a child has focus.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            if (ContainsFocus)
                plotFocusToolStripMenuItem.Checked = true;
            else
                plotFocusToolStripMenuItem.Checked = false;
        }

        /// <summary>
        /// Updates the cursor only while the left button is up, so key presses during a drag do not
        /// replace the drag cursor. Ctrl shows the marquee cursor and any other key shows the
        /// default hand.
        /// </summary>
        void bandPlotArea1_KeyDown(object sender, KeyEventArgs e)
        {
            if ((ModifierKeys == Keys.Control) && ((MouseButtons & MouseButtons.Left) != MouseButtons.Left))
            {
                this.BandPlotArea.Cursor = mMarqueeCursor;
            }
            else if ((MouseButtons & MouseButtons.Left) != MouseButtons.Left)
            {
                this.BandPlotArea.Cursor = mDefaultCursor;
            }
        }

        /// <summary>
        /// Records the press point and the axis state that panning and zooming are measured
        /// against. It also leaves chart-plotter mode.
        /// </summary>
        void POPlotCurveHWAcc_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mMouseDownPos = e.Location;
            mScreenMouseDownPos = BandPlotArea.PointToScreen(e.Location);
            mScreenMouseCurrentPos = mScreenMouseDownPos;
            mMouseDownTime = this.ThisTimeAxis.LeftTime;
            mMouseDownSampleValue = BandYAxis.BottomSampleValue;

            DFController.Get().LeaveChartPlotterMode();

            if (ModifierKeys == Keys.Control)
            {
                this.Cursor = mMarqueeCursor;
            }
            else
            {
                this.Cursor = mHandClenchedCursor;
            }
        }

        /// <summary>
        /// With the left button up, it updates the hover cursor and tooltips. With it down and Ctrl
        /// held, it redraws the rubber band and shows its size as time by value. With no modifier,
        /// it pans both axes to the press state offset by the drag distance.
        /// </summary>
        void POPlotCurveHWAcc_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                if (ModifierKeys == Keys.Control)
                {
                    this.BandPlotArea.Cursor = mMarqueeCursor;
                }
                else
                {
                    this.BandPlotArea.Cursor = mDefaultCursor;
                }

                DealWithTooltips(e);
            }
            else
            {
                Point screenMouse = this.BandPlotArea.PointToScreen(e.Location);
                int dx = screenMouse.X - mScreenMouseDownPos.X;
                int dy = screenMouse.Y - mScreenMouseDownPos.Y;

                // Nothing moved since the last drawn position, so the rubber band and view stay as
                // they are.
                if (mScreenMouseCurrentPos == screenMouse)
                    return;

                if (ModifierKeys == Keys.Control)
                {
                    this.BandPlotArea.Cursor = Cursors.Cross;
                    // Erase the previous rectangle before drawing the new one; the reverse order
                    // would erase the new one.
                    DrawSelectionRectangle(true, mScreenMouseDownPos, mScreenMouseCurrentPos);
                    mScreenMouseCurrentPos = screenMouse;
                    DrawSelectionRectangle(false, mScreenMouseDownPos, mScreenMouseCurrentPos);
                    SampleTime timeOffset = ThisTimeAxis.XToTime(dx);
                    double svOffset = BandYAxis.YToSampleValue(dy);
                    string s = string.Format("({0} x {1})", ThisTimeAxis.FormatTimeString(timeOffset), BandYAxis.FormatValueStringFromVolts(svOffset, null));
                    mToolTip.Show(s, this, (e.Location + new Size(60, -20)));
                }
                else if (ModifierKeys == Keys.None)
                {
                    // Both axes are set from the values saved at the press, not by adding
                    // increments, so rounding does not build up over a long drag. For example, a
                    // 40-pixel drag moves the left time to mMouseDownTime minus XToTime(40).
                    BandYAxis.GoToSampleValue(mMouseDownSampleValue - BandYAxis.YToSampleValue(-dy), true, false);
                    ThisTimeAxis.MoveTime(mMouseDownTime - ThisTimeAxis.XToTime(dx), true, true);
                }
            }
        }

        /// <summary>
        /// Ends a drag. A Ctrl release zooms to the rectangle and a plain release makes a final
        /// time move; in every case the cursor is reset and the tooltip hidden.
        /// </summary>
        void POPlotCurveHWAcc_MouseUp(object sender, MouseEventArgs e)
        {
            int dx = BandPlotArea.PointToScreen(e.Location).X - mScreenMouseDownPos.X;

            this.Cursor = mHandOpenCursor;

            if (ModifierKeys == Keys.Control)
            {
                DrawSelectionRectangle(true, mScreenMouseDownPos, mScreenMouseCurrentPos);
                mScreenMouseCurrentPos = Parent.PointToScreen(e.Location);
                // y1 takes the larger screen Y, the lower edge, so it maps to the smaller sample
                // value; for a rectangle with height, sv1 < sv2.
                int x1 = Math.Min(e.Location.X, mMouseDownPos.X);
                int x2 = Math.Max(e.Location.X, mMouseDownPos.X);
                int y1 = Math.Max(e.Location.Y, mMouseDownPos.Y);
                int y2 = Math.Min(e.Location.Y, mMouseDownPos.Y);
                SampleTime t1 = ThisTimeAxis.XPosToTime(x1 + mTimeAxisPositionOffset.X);
                SampleTime t2 = ThisTimeAxis.XPosToTime(x2 + mTimeAxisPositionOffset.X);
                double sv1 = BandYAxis.YPosToSampleValue(y1 + mYAxisPositionOffset.Y);
                double sv2 = BandYAxis.YPosToSampleValue(y2 + mYAxisPositionOffset.Y);

                // A zero-width or zero-height drag leaves that axis unzoomed.
                if (t1 < t2)
                {
                    ThisTimeAxis.ZoomToFit(t1, t2, true);
                }
                if (sv1 < sv2)
                {
                    BandYAxis.ZoomToFit(sv1, sv2, true);
                }
            }
            else if (ModifierKeys == Keys.None)
            {
                ThisTimeAxis.MoveTime(mMouseDownTime - ThisTimeAxis.XToTime(dx), false, true);
            }

            this.BandPlotArea.Cursor = Cursors.Default;
            mToolTip.Hide(this);
        }

        /// <summary>
        /// Draws on the plot area's window directly, outside a Paint event. Erasing invalidates the
        /// rectangle grown by 2 pixels so the dotted border is covered. Update makes that repaint
        /// happen before the next rectangle is drawn.
        /// </summary>
        private void DrawSelectionRectangle(bool inErase, Point inP1, Point inP2)
        {
            Rectangle r = Utilities.Utilities.NormalizeRectangle(inP1, inP2);
            Graphics g = Graphics.FromHwnd(BandPlotArea.Handle);
            r = this.BandPlotArea.RectangleToClient(r);
            System.Drawing.Color gridColor = DrawingParameters.BackgroundColor.CalcContrastingColor(1.0);

            if (inErase)
            {
                r.Inflate(2, 2);
                this.BandPlotArea.Invalidate(r);
            }
            else
            {
                Pen p = new Pen(gridColor);
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                g.DrawRectangle(p, r);
                p.Dispose();
                // Fill is the contrasting colour at alpha 80, so the curves stay visible under the
                // selection.
                Brush b = new SolidBrush(Color.FromArgb(80, gridColor));
                g.FillRectangle(b, r);
                b.Dispose();
            }
            this.BandPlotArea.Update();
            g.Dispose();
        }

        /// <summary>
        /// Checks child controls first and shows a tooltip only for buttons. Then it checks event
        /// markers, describing the event's number, value and time. Over empty space the tooltip is
        /// hidden.
        /// </summary>
        void DealWithTooltips(System.Windows.Forms.MouseEventArgs e)
        {
            Control c = HitTestChildren(e.Location);
            if (c != null)
            {
                Button b = c as System.Windows.Forms.Button;
                if (b == null)
                    return;
                mToolTip.Show(b.Text, this, (e.Location + new Size(10, -10)));
                return;
            }
            UIEventsInfo UIEvent = HitTestEvents(e.Location);
            if (UIEvent != null)
            {
                ChannelBase OMChan = UIEvent.mChannel;
                SensorBase omSensor = OMChan.OwnerCDPs[0].Sensor;
                EventOccurrence EO = UIEvent.mEO;
                string t = ThisTimeAxis.FormatTimeString(EO.Time);
                string s = "Event " + EO.ED.ToString() + ", number " + EO.SequenceNum.ToString() +
                           ", with value " + BandYAxis.FormatValueStringFromVolts((float) EO.Value, OMChan) + ", at " + t;
                mToolTip.Show(s, this, (e.Location + new Size(20, -30)));
                return;
            }
            mToolTip.Hide(this);
        }

        /// <summary>
        /// Returns the first child of this control whose ClientRectangle contains the point, or
        /// null.
        /// </summary>
        private Control HitTestChildren(Point inLocation)
        {
            foreach (Control child in Controls)
                if (child.ClientRectangle.Contains(inLocation))
                    return child;
            return null;
        }

        /// <summary>
        /// Linear scan that returns the first event whose 7x7 marker square contains the point.
        /// </summary>
        private UIEventsInfo HitTestEvents(Point inLocation)
        {
            if (mUIEvents == null)
                return null;
            for (int i = 0; i < mUIEvents.Count; i++)
            {
                UIEventsInfo UIEvent = mUIEvents[i];
                float val = (float)UIEvent.mEO.Value;
                if (MakeEventRectangle(UIEvent.mEO.Time, val).Contains(inLocation))
                    return UIEvent;
            }
            return null;
        }

        /// <summary>
        /// Centres a kUIEventSize square on the event's plot-area position. Time 100 px and value
        /// 50 px give (97, 47, 7, 7), because 7 / 2 is 3 in integer division.
        /// </summary>
        private Rectangle MakeEventRectangle(SampleTime inTime, float inValue)
        {
            int xpos = ThisTimeAxis.TimeToXPos(inTime) - mTimeAxisPositionOffset.X;
            int ypos = BandYAxis.SampleValueToYPos(inValue) - mYAxisPositionOffset.Y;
            return new Rectangle(xpos - kUIEventSize.Width / 2, ypos - kUIEventSize.Height / 2, kUIEventSize.Width, kUIEventSize.Height);
        }

        /// <summary>
        /// Hooks the channels, then sets mAllChansFromSameSensor by comparing each strip's first
        /// sensor with that of strip 0. With no strips the loop does not run and the flag stays
        /// true.
        /// </summary>
        public override void PrepForRun()
        {
            base.PrepForRun();
            this.HookInputCDSs();

            mAllChansFromSameSensor = true;
            foreach (OMStrip strip in MainPort.Strips)
            {
                OutputManagerChannel chan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                SensorBase s1 = chan.OwnerCDPs[0].Sensor;
                OutputManagerChannel chan0 = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
                SensorBase refSensor = chan0.OwnerCDPs[0].Sensor;
                if (s1 != refSensor)
                {
                    mAllChansFromSameSensor = false;
                    break;
                }
            }
        }

        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }

        /// <summary>
        /// The span list must exist before the first HandleDataReady, which queries it.
        /// </summary>
        public override void StartDF()
        {
            POPlotCurveHWAcc.logger.UseBuffering = true;
            mLoadedSpans = new DF.SignalCache.TimeSpanLoadedList(MainPort.Strips.Count);
            base.StartDF();
        }

        public override void StopDF()
        {
            POPlotCurveHWAcc.logger.UseBuffering = false;
            base.StopDF();
        }

        /// <summary>
        /// Takes the nominal sensor and channel from strip 0, so at least one strip is needed. The
        /// range is widened by half its width on each side and rounded to 6 decimals: -1..1 becomes
        /// -2..2.
        /// </summary>
        public override void SetupYAxis()
        {
            double minSampleValue = double.MaxValue;
            double maxSampleValue = double.MinValue;

            OutputManagerChannel chan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
            BandYAxis.NominalSensor = chan.OwnerCDPs[0].Sensor;

            BandYAxis.NominalOMChannel = chan;

            foreach (OMStrip strip in MainPort.Strips)
            {
                OutputManagerChannel omChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                // A sensor without a default range (a synthesized waveform) lies in the range of
                // its input channel.
                if (!BandYAxis.NominalSensor.GetDefaultYRange(out minSampleValue, out maxSampleValue, strip.SenChanIndex, false))
                {
                    minSampleValue = ((InputBlockChannel)omChan.OriginChannel).RangeMin;
                    maxSampleValue = ((InputBlockChannel)omChan.OriginChannel).RangeMax;
                }
                // ms keeps the original minimum, so the upper widening uses the width before the
                // minimum was lowered.
                double ms = minSampleValue;
                minSampleValue = System.Math.Round(minSampleValue - (.5 * (maxSampleValue - minSampleValue)), 6);
                maxSampleValue = System.Math.Round(maxSampleValue + (.5 * (maxSampleValue - ms)), 6);
            }
            BandYAxis.SetNewSampleValues(minSampleValue, maxSampleValue, true);
        }

        /// <summary>
        /// The Y range is set before any data is requested, and DoLayout computes the axis offsets
        /// before anything is painted. Saved parameters are applied last so they override the
        /// defaults from SetupYAxis.
        /// </summary>
        public override void FinalInit()
        {
            SetupYAxis();

            // Draw the default plot interior
            SetStyle(ControlStyles.UserPaint
                | ControlStyles.Selectable
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.DoubleBuffer, true);

            BandPlotArea.ParentBand = this;
            BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
            BandPlotArea.Dock = System.Windows.Forms.DockStyle.Fill;

            // Cursors are built from resource bytes and replace the static cursors shared by all
            // instances.
            mHandOpenCursor = new Cursor(new MemoryStream(DF.Properties.Resources.HandOpen));
            mHandClenchedCursor = new Cursor(new MemoryStream(DF.Properties.Resources.HandClenched));
            mDefaultCursor = mHandOpenCursor;
            DoLayout();
            LoadAllData();
            Invalidate(true);

            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;
            mToolTip = new ToolTip();
            if (RestoredParameterStream != null)
                DeserializeParameters(RestoredParameterStream);
        }

        /// <summary>
        /// Only changes to this band's own Y axis refresh readouts and repaint.
        /// </summary>
        void ThisYAxis_YAxisChanged(object sender, YAxisChangedEventArgs e)
        {
            if (sender == BandYAxis)
            {
                UpdateNonCurveData(true);
                Invalidate(true);
            }
        }

        /// <summary>
        /// Chooses how to follow a time-axis change. A marker move forces a repaint and readout
        /// rebuild. A readout-only update just rebuilds readouts. Chart-plotter scrolling shifts
        /// existing pixels and loads only the exposed strip. Any other change clears the loaded
        /// spans, repaints everything, and reloads the range read before the base handler ran.
        /// </summary>
        public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
            SampleTime oLeft = ThisTimeAxis.LeftTime;
            SampleTime oRight = ThisTimeAxis.RightTime;
            int z = ThisTimeAxis.DataZoomFactor;
            Rectangle exposed;

            base.TimeAxisChanged(e);

            // If the Time axis changes because of a user action, we need to update the readouts and the plot
            // likewise if the left or right markers change
            if (e.mMarkerChanged)
            {
                BandPlotArea.Invalidate(true);
                UpdateNonCurveData(true);
            }
            else if (e.mUpdateReadouts && !e.mLeftTimeChanged && !e.mZoomChanged)
            {
                this.UpdateNonCurveData(true);
            }
            else if (DFController.Get().DataFlowing && DFController.Get().ChartPlotterMode && !ThisTimeAxis.ScopeMode && BltScrollTime(e.mDeltaTime, out exposed, out oLeft, out oRight))
            {
                // BltScrollTime has replaced oLeft and oRight with the times of the newly exposed
                // strip, so only that part is loaded.
                BandPlotArea.Invalidate(exposed, true);
                LoadAllData(oLeft, oRight, z);
            }
            else
            {
                // After a full redraw, nothing on screen counts as loaded, so every arriving span
                // must invalidate again.
                if (mLoadedSpans != null)
                    mLoadedSpans.Clear();
                BandPlotArea.Invalidate(true);
                this.UpdateNonCurveData(true);

                LoadAllData(oLeft, oRight, z);
            }
        }

        /// <summary>
        /// Converts the time shift to pixels and copies the still-valid part of the plot across,
        /// giving back the exposed rectangle and its times. It returns false for no shift, or a
        /// shift of at least the full width. Width 500 with dx = 20 copies 480 columns left and
        /// exposes (480, 0, 20, h).
        /// </summary>
        protected bool BltScrollTime(SampleTime delta, out Rectangle outExposedRect, out SampleTime outLeftTime, out SampleTime outRightTime)
        {
            int oldLeftPos = ThisTimeAxis.TimeToX(ThisTimeAxis.LeftTime);
            int newLeftPos = ThisTimeAxis.TimeToX(ThisTimeAxis.LeftTime + delta);
            int dx = -(oldLeftPos - newLeftPos);
            Graphics g = Graphics.FromHwnd(BandPlotArea.Handle);
            int w = BandPlotArea.Size.Width - dx;
            outExposedRect = new Rectangle(0, 0, BandPlotArea.Size.Width, BandPlotArea.Size.Height);
            outLeftTime = ThisTimeAxis.LeftTime;
            outRightTime = ThisTimeAxis.RightTime;

            // Nothing on screen can be reused, so the caller redraws everything.
            if (Math.Abs(dx) >= BandPlotArea.ClientRectangle.Width)
            {
                outExposedRect = new Rectangle(0, 0, BandPlotArea.Size.Width, BandPlotArea.Size.Height);
                return false;
            }
            if (dx == 0)
            {
                outExposedRect = new Rectangle(0, 0, 0, 0);
                return false;
            }
            Point p1;
            Point p2;
            if (dx < 0)
            {
                p1 = new Point(0, 0);
                p2 = new Point(-dx, 0);
                // CopyFromScreen reads from the screen, so any window covering the plot area at
                // that moment is copied with it.
                g.CopyFromScreen(BandPlotArea.PointToScreen(p1), p2, new Size(w, BandPlotArea.Size.Height), CopyPixelOperation.SourceCopy);
                outExposedRect = new Rectangle(0, 0, -dx, BandPlotArea.Size.Height);
                outLeftTime = ThisTimeAxis.LeftTime;
                outRightTime = outLeftTime + SampleTime.Abs(delta);
            }
            else
            {
                p1 = new Point(dx, 0);
                p2 = new Point(0, 0);
                g.CopyFromScreen(BandPlotArea.PointToScreen(p1), p2, new Size(w, BandPlotArea.Size.Height), CopyPixelOperation.SourceCopy);
                outExposedRect = new Rectangle(BandPlotArea.Size.Width - dx, 0, dx, BandPlotArea.Size.Height);
                // A forward scroll exposes the right edge, whose times run from delta before
                // RightTime up to RightTime.
                outLeftTime = ThisTimeAxis.RightTime - delta;
                outRightTime = ThisTimeAxis.RightTime;
            }
            return true;
        }


        /// <summary>
        /// Detaches from the channel data sources when the band is removed.
        /// </summary>
        public override void DoneWithBand()
        {
            UnhookFromCDSs();
        }

        /// <summary>
        /// Six values in a fixed order. SetParameters reads them back by position, so both methods
        /// must change together.
        /// </summary>
        public override ObjectList GetParameters()
        {
            ObjectList parameters = new ObjectList();
            parameters.Add(BandYAxis.ZoomFactor);
            parameters.Add(BandYAxis.BottomSampleValue);
            parameters.Add(Height);
            parameters.Add(BandYAxis.ShowMarkers);
            parameters.Add(DrawEvents);
            parameters.Add(DrawingParameters.BackgroundColor);
            return parameters;
        }

        /// <summary>
        /// Reads the GetParameters values by index in the same order. An older or shorter list
        /// makes the casts or the indexing throw.
        /// </summary>
        public override void SetParameters(object inTopObj)
        {
            base.SetParameters(inTopObj);

            ObjectList parameters = inTopObj as ObjectList;
            int n = 0;

            BandYAxis.SetZoomFactor((double)parameters[n++], false, false, true);
            BandYAxis.GoToSampleValue((double)parameters[n++], false, false);
            Height = (int)parameters[n++];
            BandYAxis.ShowMarkers = (EShowYMarkers)parameters[n++];
            DrawEvents = (bool)parameters[n++];
            DrawingParameters.BackgroundColor = (Color)parameters[n++];
        }

 

        /// <summary>
        /// Asks each data user of the notifying source to load the new range at a sample-rate
        /// multiplier of zoom times rate ratio, at least 1. Zoom 4 at ratio 0.5 gives 2; zoom 1
        /// gives 0.5, which becomes 1. Synthesized channels are then asked to load the whole
        /// visible window in their own units.
        /// </summary>
        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            base.HandleTimeAvailable(e, cds);

   
            InputBlockChannel recorderChannel = e.mChannel.OriginChannel as InputBlockChannel;

            int sampleRateMult = (int)Math.Max(ThisTimeAxis.DataZoomFactor * (recorderChannel.PerChannelSampleRate / DFController.Get().SampleRate), 1);
            foreach (SignalCache.DataUser du in cds.DataUsers)
                du.LoadData(e.mChannel, e.mT1, e.mT2, sampleRateMult);

            // Handle the synthesized channels
            foreach (OutputManagerChannel omChan in mSynthChanList)
            {
                recorderChannel = omChan.OriginChannel as InputBlockChannel;
                sampleRateMult = (int)Math.Max(ThisTimeAxis.DataZoomFactor * (recorderChannel.PerChannelSampleRate / DFController.Get().SampleRate), 1);
                foreach (SignalCache.DataUser du in omChan.ChannelDataSource.DataUsers)
                    du.LoadData( omChan, ThisTimeAxis.LeftTime * (recorderChannel.PerChannelSampleRate / DFController.Get().SampleRate), ThisTimeAxis.RightTime * (recorderChannel.PerChannelSampleRate / DFController.Get().SampleRate), sampleRateMult);
            }
        }

        /// <summary>
        /// Largest marker span, in channel samples, for which the RMS readouts are computed.
        /// </summary>
        const long VALID_LTRT = 50000L;
        /// <summary>
        /// Invalidates only the plot columns covered by newly loaded data. It ignores the event if
        /// the plot is disposed, the channel is disabled, the data lies outside the window, or that
        /// span is already drawn. For example, at ratio 2 channel samples 2000 to 2400 are display
        /// samples 1000 to 1200.
        /// </summary>
        protected override void HandleDataReady(SignalCache.DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du) 
        {
            base.HandleDataReady(e, cds, du);

            // Ignore this event if the user shut the window
            if (this.BandPlotArea.IsDisposed)
                return;

            if (!e.mChannel.Enabled)
                return;

            double dFSToChanRatio = ((InputBlockChannel)e.mChannel.OriginChannel).PerChannelSampleRate / DFController.Get().SampleRate;

            // e.mT1 is in DFSaceptedData samples and the try to determine if the portion of the dara that was loaded in is in our display window
            // at all. If not, just ignore the event. If so..clip it and redraw the exposed areas
            if (e.mT1 / dFSToChanRatio >= ThisTimeAxis.RightTime ||
                e.mT2 / dFSToChanRatio <= ThisTimeAxis.LeftTime)
                return;

            if (mLoadedSpans.IsSpanLoaded((long)(e.mT1 / dFSToChanRatio), (long)(e.mT2 / dFSToChanRatio)))
                return;

            // The span is recorded against the strip whose channel sent the data.
            for (int i = 0; i < MainPort.Strips.Count; i++)
            {
                if (DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[i]) == e.mChannel)
                {
                    mLoadedSpans[i].AddLoadedSpan(e.mT1 / dFSToChanRatio, e.mT2 / dFSToChanRatio);
                    break;
                }
            }

            SampleTime left, right;

            // Clips the arrival to the visible window, still in channel samples.
            left = SampleTime.Max(ThisTimeAxis.LeftTime * dFSToChanRatio, e.mT1);
            right = SampleTime.Min(ThisTimeAxis.RightTime * dFSToChanRatio, e.mT2);

            // Starting one sample earlier and one pixel further left also redraws the line segment
            // that joins the previous sample to the new data.
            int x1 = ThisTimeAxis.TimeToXPos((left + SampleTime.MinusOne) / dFSToChanRatio) - mTimeAxisPositionOffset.X - 1;
            int x2 = ThisTimeAxis.TimeToXPos(right / dFSToChanRatio) - mTimeAxisPositionOffset.X;

            if (x2 - x1 <= 0)
                return;

            Rectangle r = new Rectangle(x1, 0, x2 - x1, this.BandPlotArea.Height);

            this.BandPlotArea.Invalidate(r);
        }

        /// <summary>
        /// Skips the work until the axes and plot area are all parented. It then recomputes colours
        /// and the screen offsets between the plot area and each axis. A plot area at screen X 300
        /// and a time axis at X 250 give a time offset of 50.
        /// </summary>
        public override void DoLayout()
        {
            if (ThisTimeAxis == null || BandYAxis == null || BandPlotArea == null || BandPlotArea.Parent == null || ThisTimeAxis.Parent == null)
                return;

    
            this.BandPlotArea.BackColor = DrawingParameters.BackgroundColor;

            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;
            YReadoutsPanel.Name = "Band Readouts";

            mGridColor = DrawingParameters.BackgroundColor.CalcContrastingColor(.2);

            bool haveReadouts = ShowBandToolStrip || ShowYReadouts;

            // Calculate panel offsets. What we really care about is plotting inside the plot area.
            Point y1 = BandPlotArea.Parent.PointToScreen(BandPlotArea.Location);
            Point y2 = BandPlotArea.PointToScreen(new Point(0, 0));
            Point tAxis2 = ThisTimeAxis.Parent.PointToScreen(ThisTimeAxis.Location);
            Point yAxis2 = BandYAxis.Parent.PointToScreen(BandYAxis.Location);
            mTimeAxisPositionOffset.X = y1.X - tAxis2.X;
            mTimeAxisPositionOffset.Y = y1.Y - tAxis2.Y;
            mYAxisPositionOffset.X = y1.X - yAxis2.X;
            mYAxisPositionOffset.Y = y1.Y - yAxis2.Y;

            return;

        }


        /// <summary>
        /// Loads the whole visible window, using strip 0's rate ratio for the range and the zoom.
        /// Zoom 4 at ratio 0.5 requests every 2nd sample's worth of detail.
        /// </summary>
        private void LoadAllData()
        {
            OutputManagerChannel firstChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
            double dFSToChanRatio = ((InputBlockChannel)firstChan.OriginChannel).PerChannelSampleRate / DFController.Get().SampleRate;
            int z = Utilities.Utilities.RoundI(ThisTimeAxis.DataZoomFactor * dFSToChanRatio);
            LoadAllData(ThisTimeAxis.LeftTime * dFSToChanRatio, ThisTimeAxis.RightTime * dFSToChanRatio, z);
        }



        /// <summary>
        /// Draw the name of the channel in the first position in which there isn't data displayed
        /// </summary>
        /// <param name="g"></param>
        private void PaintChannelName(Graphics g, System.Drawing.Rectangle clipRect)
        {
            // When all strips share a sensor, it writes one "sensor: " header followed by each
            // channel name and its filter icons, with the quality icons on a second row. Otherwise
            // it writes one "sensor: channel" line per strip.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            float yOff = 0;
            StringFormat headerFormat = new StringFormat();
            headerFormat.LineAlignment = StringAlignment.Near;
            headerFormat.Alignment = StringAlignment.Near;
            headerFormat.Trimming = StringTrimming.EllipsisCharacter;

            SignalQualityProcessing sqProcessor = LowerAppReadout.Get().DialogSq.SqProcessor;
            // Write the label on the left side of Surface, using color and name of the channel
            if (mAllChansFromSameSensor)
            {
                OutputManagerChannel firstChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
                SensorBase omSensor = firstChan.OwnerCDPs[0].Sensor;
                Color col1 = MainPort.Strips[0].DrawingParameters.FGFontColor;
                float headerWidth = g.MeasureString(omSensor.UserAssignedName + ": ", YReadoutsPanel.DefaultFont).Width;
                float headerHeight = g.MeasureString(omSensor.UserAssignedName + ": ", YReadoutsPanel.DefaultFont).Height;
                // A half-transparent band behind both header rows keeps the text readable over the
                // curves.
                using (System.Drawing.SolidBrush clearBrush = new SolidBrush(Color.FromArgb(128, DrawingParameters.BackgroundColor)))
                    g.FillRectangle(clearBrush, clipRect.Left, 0, clipRect.Width, headerHeight * 2 + 5);

                using (SolidBrush brush1 = new SolidBrush(col1))
                    g.DrawString(omSensor.UserAssignedName + ": ", YReadoutsPanel.DefaultFont, brush1, new RectangleF(0, 0, headerWidth, headerHeight), headerFormat);
                float xOff = headerWidth;
                yOff = headerHeight + 5;
                for (int i = 0; i < MainPort.Strips.Count; i++)
                {
                    firstChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[i]);
                    col1 = MainPort.Strips[i].DrawingParameters.FGFontColor;
                    using (SolidBrush brush1 = new SolidBrush(col1))
                    {
                        // Each name is capped at an equal share of the width left after the
                        // header. A 600-pixel plot with a 100-pixel header and 4 strips allows up
                        // to 125 pixels each.
                        float channelWidth = Math.Min(g.MeasureString(firstChan.OriginChannel.Name + ((i == MainPort.Strips.Count - 1) ? "" : ", "), YReadoutsPanel.DefaultFont).Width, (BandPlotArea.Width - headerWidth) / MainPort.Strips.Count);
                        bool acCoupled = false;
                        bool artifactReject = false;
                        bool lineNoise = false;
                        int iconXPos = 0;
                        int iconYPos = 0;
                        // Only names that fall inside the clip rectangle are redrawn.
                        if ( (xOff + headerWidth ) >= clipRect.Left && xOff <= clipRect.Right)
                        {
                            if (!firstChan.Name.Contains("rms"))
                            {
                                if (((InputBlockChannel)firstChan.OriginChannel).AcCouple)
                                {
                                    g.DrawImage(Utilities.Utilities.ColorizeImage(Properties.Resources.ac_coupled, col1), xOff + iconXPos, 0);
                                    iconXPos = iconXPos + Properties.Resources.ac_coupled.Width;
                                    acCoupled = true;
                                }
                                if (((InputBlockChannel)firstChan.OriginChannel).LineNoiseReject)
                                {
                                    g.DrawImage(Utilities.Utilities.ColorizeImage(Properties.Resources.noise_suppress, col1), xOff + iconXPos, 0);
                                    iconXPos = iconXPos + Properties.Resources.noise_suppress.Width;
                                    lineNoise = true;
                                }
                                if (((InputBlockChannel)firstChan.OriginChannel).MotionArtifactSupress)
                                {
                                    g.DrawImage(Utilities.Utilities.ColorizeImage(Properties.Resources.motion_artifact, col1), xOff + iconXPos, 0);
                                    iconXPos = iconXPos + Properties.Resources.motion_artifact.Width;
                                    artifactReject = true;
                                }
                            }

                            g.DrawString(firstChan.OriginChannel.Name + ((i == MainPort.Strips.Count - 1) ? "" : ", "), YReadoutsPanel.DefaultFont, brush1, new RectangleF(xOff + iconXPos, 0, channelWidth, headerHeight), headerFormat);
                            iconXPos = iconXPos + (int)(channelWidth);
                        }
                        if (AppPrefs.Get().Prefs.MonitorAllChannels && (!firstChan.Name.Contains("RMS")))
                        {
                            double dLNScore = sqProcessor.ClippingScore((AnalogInputBlockChannel)firstChan.OriginChannel);
                            if (dLNScore > SignalQualityProcessing.ClippingThreshold)
                            {
                                g.DrawImage(Utilities.Utilities.ColorizeImage(Properties.Resources.clipping_sm, col1), iconYPos, yOff);
                                iconYPos = iconYPos + Properties.Resources.clipping_sm.Width;
                            }
                            dLNScore = sqProcessor.LineScore((AnalogInputBlockChannel)firstChan.OriginChannel);
                            if (dLNScore > SignalQualityProcessing.LineNoiseThreshold)
                            {
                                g.DrawImage(Utilities.Utilities.ColorizeImage(Properties.Resources.line_sm, col1), iconYPos, yOff);
                                iconYPos = iconYPos + Properties.Resources.line_sm.Width;
                            }
                            dLNScore = sqProcessor.NoiseBaseline((AnalogInputBlockChannel)firstChan.OriginChannel);
                            if (dLNScore > SignalQualityProcessing.NoiseBaselineThreshold)
                            {
                                g.DrawImage(Utilities.Utilities.ColorizeImage(Properties.Resources.baseline_noise_sm, col1), iconYPos, yOff);
                                iconYPos = iconYPos + Properties.Resources.baseline_noise_sm.Width;
                            }
                        }


                        // The next name starts after this name and any filter icons drawn before
                        // it.
                        xOff = xOff + channelWidth;
                        if (acCoupled)
                            xOff = xOff + Properties.Resources.ac_coupled.Width;
                        if (lineNoise)
                            xOff = xOff + Properties.Resources.noise_suppress.Width;
                        if (artifactReject)
                            xOff = xOff + Properties.Resources.motion_artifact.Width;
                    }
                }
            }
            else
            {
                foreach (OMStrip strip in MainPort.Strips)
                {
                    OutputManagerChannel omChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                    SensorBase omSensor = omChan.OwnerCDPs[0].Sensor;
                    Color col1 = strip.DrawingParameters.FGFontColor;
                    using (SolidBrush brush1 = new SolidBrush(strip.DrawingParameters.FGFontColor))
                    {
                        float channelHeight = g.MeasureString(omSensor.UserAssignedName + ": " + omChan.OriginChannel.Name, YReadoutsPanel.DefaultFont).Height;
                        g.DrawString(omSensor.UserAssignedName + ": " + omChan.OriginChannel.Name, YReadoutsPanel.DefaultFont, brush1, new RectangleF(0, yOff, BandPlotArea.Width, channelHeight), headerFormat);
                        yOff = yOff + channelHeight;
                    }
                }
            }
        }
        /// <summary>
        /// Paints the plot area for a clip rectangle. It fills the background, adds the focus
        /// frame, grids and marker tails, and draws each enabled strip over the clipped time range.
        /// It then adds channel names when the left area is collapsed, and shades the span between
        /// the left and right markers.
        /// </summary>
        public override void DoPaint(PaintEventArgs inArgs)
        {
            Graphics g = inArgs.Graphics;
            bool haveFocus = ISFocusPO;

            Brush fillBrush = new SolidBrush(DrawingParameters.BackgroundColor);
            int w = inArgs.ClipRectangle.Width;

            if (this.Visible == false)
                return;
            if (w <= 0)
                return;
            // Focus is shown by lightening the plot background and its absence by darkening it.
            if (haveFocus)
            {
                this.BandPlotArea.BackColor = Utilities.Utilities.Lighten(DrawingParameters.BackgroundColor, .1);
            }
            else
            {
                this.BandPlotArea.BackColor = Utilities.Utilities.Darken(DrawingParameters.BackgroundColor, 0.1);
            }

             g.FillRectangle(fillBrush, inArgs.ClipRectangle);

            if (haveFocus && (!DFController.Get().ChartPlotterMode))
                ControlPaint.DrawFocusRectangle(g, BandPlotArea.DisplayRectangle, Color.White, Color.Black);

            if (DrawingParameters.PlotVGrid && ParentPOC.ShowGrids)
                DrawVGrid(g, inArgs.ClipRectangle);
            if (DrawingParameters.PlotHGrid && ParentPOC.ShowGrids)
                DrawHGrid(g);

            ThisTimeAxis.PaintMarkerTails(BandPlotArea, g);
            BandYAxis.PaintMarkerTails(BandPlotArea, g);

            // The clip edges are converted to display times and clamped to the visible window.
            // Each strip then converts them to its own sample rate.
            SampleTime sTime = ThisTimeAxis.XPosToTime(inArgs.ClipRectangle.Left + mTimeAxisPositionOffset.X);
            sTime = SampleTime.Max(sTime, ThisTimeAxis.LeftTime);
            SampleTime eTime = ThisTimeAxis.XPosToTime(inArgs.ClipRectangle.Right + mTimeAxisPositionOffset.X);
            eTime = SampleTime.Min(eTime, ThisTimeAxis.RightTime);

            // loop over channels (strips)
            foreach (OMStrip strip in MainPort.Strips)
            {
                OutputManagerChannel omChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                if (omChan.Enabled)
                {
                    InputBlockChannel inputBlock = omChan.OriginChannel as InputBlockChannel;

                    PaintOneStrip(g, strip, sTime * inputBlock.PerChannelSampleRate / DFController.Get().SampleRate, eTime * inputBlock.PerChannelSampleRate / DFController.Get().SampleRate);
                }
            }

            // PaintOneStrip leaves a curve transform set, so it is cleared before the pixel-space
            // drawing that follows.
            g.ResetTransform();

            if (mCollapsedLeftArea)
            {
                PaintChannelName(g, inArgs.ClipRectangle);
            }
             if ((!DFController.Get().ChartPlotterMode) && ShowMarkersGradient)
            {
                // The two marker positions are converted from time-axis coordinates to plot-area
                // coordinates through screen space. The shading is drawn only when they are more
                // than 5 pixels apart, using the contrasting colour at alpha 40.
                if (ThisTimeAxis.IsTimeVisible(ThisTimeAxis.LM.Time) || ThisTimeAxis.IsTimeVisible(ThisTimeAxis.RM.Time))
                {
                    int ph1 = ThisTimeAxis.TimeToXPos(ThisTimeAxis.LM.Time);
                    Point sPos = ((Control)ThisTimeAxis).PointToScreen(new Point(ph1, 0));
                    ph1 = this.BandPlotArea.PointToClient(sPos).X;

                    int ph2 = ThisTimeAxis.TimeToXPos(ThisTimeAxis.RM.Time);
                    sPos = ((Control)ThisTimeAxis).PointToScreen(new Point(ph2, 0));
                    ph2 = this.BandPlotArea.PointToClient(sPos).X;

                    int pw = ph2 - ph1;
                    if (pw > 5)
                    {
                        Rectangle r = new Rectangle(ph1, 0, pw, Height);
                        Color gColor = DrawingParameters.BackgroundColor.CalcContrastingColor(1.0);
                        Color col1 = Color.FromArgb(40, gColor);
                        using (Brush gradientBrush = new SolidBrush(col1))
                            g.FillRectangle(gradientBrush, r);
                    }
                }
            }

            g.Flush();
        }

        /// <summary>
        /// Gets the strip's curve from its data source as a path with X in plot pixels and Y in
        /// sample values. A transform then maps the values to pixel rows. Line thickness is made by
        /// drawing the path once per pixel row, shifted down one row each time.
        /// </summary>
        private void PaintOneStrip(Graphics g, OMStrip inStrip, SampleTime inT1, SampleTime inT2)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;

            Pen p1 = new Pen(inStrip.DrawingParameters.FGLineColor, -1);
            float dy = inStrip.DrawingParameters.FGLineThickness / 2f;

            OutputManagerChannel omChan = DF.DFController.Get().DFOutputManagerBlock.GetChanForStrip(inStrip);
            double dFSToChanRatio = ((InputBlockChannel)omChan.OriginChannel).PerChannelSampleRate / DFController.Get().SampleRate;
            // Zoom and rate ratio together set how many channel samples make up one display step.
            double dataZoom = ThisTimeAxis.DataZoomFactor * dFSToChanRatio;
            // Pixels per sample-value unit. The negative scale below flips the Y direction, so
            // larger values are drawn higher.
            double bandSVOffset = BandYAxis.SampleValueToY(BandYAxis.VisibleSampleValueRange) / BandYAxis.VisibleSampleValueRange;
            int bottomPixel = (int)BandYAxis.SampleValueToY(BandYAxis.TopSampleValue);
            bool inCache;
            System.Drawing.Drawing2D.GraphicsPath gp = null;
            gp = ((OutputManagerCDS)omChan.ChannelDataSource).GetDataCurve(inT1, inT2, dataZoom, dFSToChanRatio, ThisTimeAxis, mTimeAxisPositionOffset, out inCache);
            // When the curve was not served from cache, the loaded spans are cleared so later data
            // arrivals invalidate the plot again.
            if (inCache == false)
            {
                if (mLoadedSpans != null)
                    mLoadedSpans.Clear();
            }
            if (gp == null || gp.PointCount == 0)
            {
                if (gp != null)
                    gp.Dispose();
                p1.Dispose();
                return;
            }
            g.ResetTransform();
            g.TranslateTransform(0, 4, System.Drawing.Drawing2D.MatrixOrder.Prepend);
            g.TranslateTransform(0, bottomPixel, System.Drawing.Drawing2D.MatrixOrder.Prepend);
            g.ScaleTransform(1, (float)(-bandSVOffset));
            g.TranslateTransform(0, -dy, System.Drawing.Drawing2D.MatrixOrder.Append);
            // Thickness 3 gives dy = 1.5, so the path is drawn at offsets -1.5, -0.5 and 0.5:
            // three passes.
            for (float v = -dy; v < dy; v++)
            {
                try
                {
                    g.DrawPath(p1, gp);
                }
                catch
                {
                    System.Diagnostics.Trace.WriteLine("Error painting graphics path from T1 = " + inT1 + " to T2 = " + inT2);
                }
                g.TranslateTransform(0, 1, System.Drawing.Drawing2D.MatrixOrder.Append);
            }
            gp.Dispose();
            p1.Dispose();
        }

        /// <summary>
        /// Draws vertical lines at tick spacing from the first tick at or left of the clip edge.
        /// With FirstGridTime 0, tick 100 and a clip start at 250, the first line is at 200. It
        /// stops after the first line drawn past the clip's right edge.
        /// </summary>
        void DrawVGrid(Graphics g, System.Drawing.Rectangle clipRect)
        {
            Pen P1 = new Pen(mGridColor);
            Rectangle plotSpace = new Rectangle(new Point(0,0),this.Size);
            int yPos1 = plotSpace.Top;
            int yPos2 = plotSpace.Bottom;
            SampleTime ls = ThisTimeAxis.XPosToTime(clipRect.Left + mTimeAxisPositionOffset.X);
            for (SampleTime t = ls - new SampleTime((long)(ls - ThisTimeAxis.FirstGridTime) % (long)ThisTimeAxis.TickmarkWidth); t <= ThisTimeAxis.RightTime; t = t + ThisTimeAxis.TickmarkWidth)
            {
                int xPos = ThisTimeAxis.TimeToXPos(new SampleTime(t)) - mTimeAxisPositionOffset.X;
                g.DrawLine(P1, new Point(xPos, yPos1), new Point(xPos, yPos2));
                if (xPos > clipRect.Right)
                    break;
            }
            P1.Dispose();
        }

        /// <summary>
        /// Draws only the zero-value line, and only when zero lies inside the visible sample-value
        /// range.
        /// </summary>
        void DrawHGrid(Graphics g)
        {
            double zeroSV = 0;
            if (BandYAxis.BottomSampleValue <= zeroSV && zeroSV <= BandYAxis.TopSampleValue)
            {
                Pen gPen = new Pen(mGridColor);
                int yPos1 = BandYAxis.SampleValueToYPos(zeroSV);
                g.DrawLine(gPen, new Point(0, yPos1), new Point(Size.Width, yPos1));
            }
        }
    }
}

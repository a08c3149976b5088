/*
 * A WinForms pipeline-output band that shows the current value of its time-series channels as text
 * on a seven-digit, fourteen-segment gauge filling the plot area, with a readout panel and a Y
 * axis on the left. CommonInit builds the port, the Y axis and the gauge, and maps the menu items.
 * HookInputCDSs rebuilds one enable toggle per channel, PrepForRun colours the gauge from the
 * first strip, and FinalInit sizes the Y axis and restores saved parameters. Data arrives through
 * HandleTimeAvailable, which asks each data user to load a decimated range, then HandleDataReady
 * and SetValue, which filter it and write the formatted value to the gauge. UpdateNonCurveData
 * writes the readout text and starts signal-characteristic calculations whose results come back
 * through UpdateSigChars into reserved lines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using Infragistics.Win.UltraWinGauge;
using Infragistics.UltraGauge.Resources;

using Utilities;
using Base;

namespace DF
{
    /// <summary>
    /// ToolboxItem(true) lets the control be placed from the designer toolbox.
    /// </summary>
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    [ToolboxItem(true)]
    public class POPlotReadout : PipelineOutputBase, IEMGSnapIn
    {
        public const string ksPOPlotReadout = nameof(POPlotReadout);

        /// <summary>
        /// All setup lives in CommonInit.
        /// </summary>
        public POPlotReadout()
        {
            CommonInit();
        }

        /// <summary>
        /// The cast only narrows the static type; the object is whatever base.Clone produced.
        /// </summary>
        public override object Clone()
        {
            return (POPlotReadout)base.Clone();
        }

        private void CommonInit()
        {
            // Must run first: every later line reads designer fields (sampleValueAxis1,
            // bandPlotArea1, the menu items) that are null until it runs.
            InitializeComponent();

            // The single time-series input port; its Strips drive every per-channel loop in this
            // class.
            MainPort = new POPort(ksPlotTimeSeries, EDFChannelDataType.eTimeSeries, 16, 0);
            PortList.Add(MainPort);

            MinHeight = kMinHeight;
            ShowMarkersGradient = true;

            // BandYAxis is the designer's axis; zoom is reset to 1.0 and the top and bottom marker
            // tails are drawn across the plot area.
            BandYAxis = sampleValueAxis1;
            BandYAxis.SetZoomFactor(1.0, false, false, true);
            BandYAxis.MarkerTailControls.Add(bandPlotArea1);
            BandYAxis.TM.ShowTails = true;
            BandYAxis.BM.ShowTails = true;
            // Any change on this axis forces a readout refresh through ThisYAxis_YAxisChanged.
            BandYAxis.YAxisChanged += new SampleValueAxis.YChangedEventHandler(ThisYAxis_YAxisChanged);

            // Keeps the Plot Focus check mark in step with focus; removed again in Dispose so the
            // static event does not keep the control alive.
            Application.Idle += new EventHandler(Application_Idle);

            // The gauge fills the plot area; its colours are set in PrepForRun and its text in
            // SetValue.
            mGauge = new UltraGauge();
            SegmentedDigitalGauge digitalGauge = new SegmentedDigitalGauge();
            digitalGauge.Digits = 7;
            digitalGauge.DigitSpacing = 30.0;
            digitalGauge.Mode = SegmentMode.FourteenSegment;
            mGauge.Gauges.Add(digitalGauge);
            mGauge.Dock = DockStyle.Fill;
            this.BandPlotArea.Controls.Add(mGauge);

            // Hands the designer menu items to the base class properties that act on them.
            POMaximizeButton = maximizeBandToolStripMenuItem;
            POShowYMarkersButton = displayYMarkersToolStripMenuItem;
            POYLinkZoomButton = linkYZoomToolStripMenuItem;
            POFocusButton = plotFocusToolStripMenuItem;
        }
        
        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #region Fields

        /// <summary>
        /// Shared by all instances; StartDF turns buffering on and StopDF turns it off.
        /// </summary>
        static Logger logger = new Logger("PlottingControl");

        public const string ksPlotTimeSeries = "Time Series";
        private SnapInDescription mDescription = new SnapInDescription("POPlotReadout", "Pipeline Output readout display");

        /// <summary>
        /// While true, UpdateNonCurveData returns at once, so expanding the area must force a
        /// refresh.
        /// </summary>
        private bool mCollapsedLeftArea = false;

        private Color mGridColor;

        const int kMinHeight = 30;

        /// <summary>
        /// Screen offset from the Y axis to the plot area, recomputed in DoLayout.
        /// </summary>
        System.Drawing.Point mYAxisPositionOffset = new System.Drawing.Point(0, 0);

        /// <summary>
        /// Marker times at the last readout build; if none has moved, a non-forced
        /// UpdateNonCurveData does nothing.
        /// </summary>
        SampleTime mPreviousCTITime = new SampleTime(0);
        SampleTime mPreviousLTime = new SampleTime(0);
        SampleTime mPreviousRTime = new SampleTime(0);
        
        /// <summary>
        /// Carries the target line, colour and channel through an asynchronous calculation to
        /// UpdateSigChars; Cancel does nothing and IsCancelled is always false, so a started
        /// calculation is never reported cancelled.
        /// </summary>
        protected class SigCharContext : SignalUtilities.ICancellable
        {
            public int mLineNumber;
            public Color mTextColor;
            public ChannelBase mChan;
            void SignalUtilities.ICancellable.Cancel() { }
            bool SignalUtilities.ICancellable.IsCancelled() { return false; }
        }

        /// <summary>
        /// Created in FinalInit; UpdateNonCurveData skips setting the tooltip while it is still
        /// null.
        /// </summary>
        ToolTip mToolTip = null;
        #endregion

        # region Public Properties

        public BandPlotArea BandPlotArea { get { return this.bandPlotArea1; } }

        /// <summary>
        /// Marker tails are drawn on the plot area.
        /// </summary>
        public override Control MarkerTailSurface
        {
            get { return BandPlotArea; }
        }

        public ToolStrip SplitButtonContextMenu
        {
            get { return contextMenuStrip1; }
        }

        public override String ToString()
        {
            return "POPlotReadout." + InstanceNumber.ToString();
        }

        #endregion
        
        #region overrides

        /// <summary>
        /// Runs from PrepForRun, so the per-channel toggles are rebuilt for every run.
        /// </summary>
        public override void HookInputCDSs()
        {
            base.HookInputCDSs();


            // The first five items are the fixed menu entries; everything after them is a
            // per-channel toggle rebuilt on each hook, so removing from the end keeps the fixed
            // items and drops the previous channel items.
            while (SplitButtonContextMenu.Items.Count > 5)
            {
                SplitButtonContextMenu.Items.RemoveAt(SplitButtonContextMenu.Items.Count - 1);
            }

            // Each item starts checked and is tagged with its channel, which enable_Click toggles.
            foreach (OMStrip s in MainPort.Strips)
            {
                OutputManagerChannel channel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(s);
                ChannelBase nchan = channel.OriginChannel;
                ToolStripMenuItem item = new ToolStripMenuItem(channel.OriginChannel.Name);
                item.Tag = channel;
                item.Checked = true;
                item.Click += new EventHandler(enable_Click);
                SplitButtonContextMenu.Items.Add(item);
            }           


        }

        /// <summary>
        /// Flips the tagged channel's Enabled flag and mirrors it in the check mark;
        /// HandleDataReady drops data for disabled channels, so the gauge stops following that
        /// channel.
        /// </summary>
        private void enable_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            ((OutputManagerChannel)item.Tag).Enabled = !((OutputManagerChannel)item.Tag).Enabled;
            item.Checked = ((OutputManagerChannel)item.Tag).Enabled;

            this.BandPlotArea.Invalidate();
        }

        /// <summary>
        /// The left panel shrinks or grows by the readout panel's width, so with the designer sizes
        /// collapse takes 167 to 52 and expand brings it back to 167.
        /// </summary>
        public override void SetCollapseLeftArea(Boolean inCollapsed)
        {
            base.SetCollapseLeftArea(inCollapsed);
            mCollapsedLeftArea = inCollapsed;

            if (inCollapsed)
            {
                readoutAndButtonPanel.Visible = false;
                leftPanel.Width -= readoutAndButtonPanel.Width;
            }
            else
            {
                readoutAndButtonPanel.Visible = true;
                leftPanel.Width += readoutAndButtonPanel.Width;
                // Readouts were skipped while collapsed, so they are rebuilt now.
                UpdateNonCurveData(true);
            }
        }

        /// <summary>
        /// Rebuilds the readout text; inForceUpdate bypasses the unchanged-marker check.
        /// </summary>
        public override void UpdateNonCurveData(bool inForceUpdate)
        {
            TextPanel readoutPanel = YReadoutsPanel;
            Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, .5);

            string readoutToolTip = "";

            if (ThisTimeAxis == null || mCollapsedLeftArea)
            {
                return;
            }           
            
            if(!inForceUpdate && mPreviousCTITime == ThisTimeAxis.CTI.Time && mPreviousLTime == ThisTimeAxis.LM.Time && mPreviousRTime == ThisTimeAxis.RM.Time)
            {
                return;
            }

            mPreviousCTITime = ThisTimeAxis.CTI.Time;
            mPreviousLTime = ThisTimeAxis.LM.Time;
            mPreviousRTime = ThisTimeAxis.RM.Time;

            readoutPanel.ResetPanel();
            readoutPanel.WrapText = true;

            bool gotTopBandPosition = false;

            foreach (OMStrip curStrip in MainPort.Strips)
            {
                OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(curStrip);
                // Ratio of the channel's sample rate to the controller's, used to turn controller
                // time into channel samples; for example 2000 / 1000 gives 2.
                double freqRatio = (chan.OriginChannel as InputBlockChannel).PerChannelSampleRate / DFController.Get().SampleRate;                        
                SensorBase curSensor = chan.OwnerCDPs[0].Sensor;
                Color penColor = curStrip.DrawingParameters.FGFontColor;

                float bottomPos2 = 0;

                if (chan == null)
                {
                    continue;
                }                

                // Each strip starts with its sensor name line, then its channel name line, in the
                // strip's font colour.
                readoutPanel.AppendText((curSensor.UserAssignedName), curStrip.DrawingParameters.FGFontColor);
                readoutPanel.AppendText("", (chan.OriginChannel.Name), curStrip.DrawingParameters.FGFontColor);

                // The tooltip gathers every channel's full name and, when present, its dataset,
                // one per line.
                readoutToolTip += chan.FullDisplayName;
                if(chan.OwnerCDPs[0].StorageManagerBlock.Dataset != null)
                {
                    readoutToolTip += "\n " + chan.OwnerCDPs[0].StorageManagerBlock.Dataset.ToString(); 
                }
                readoutToolTip += "\n";                   

                // Only the first strip gets the T-B line: the distance between the top and bottom
                // Y markers, formatted in that channel's units.
                if (!gotTopBandPosition)
                {
                    gotTopBandPosition = true;
                    bottomPos2 = (float)(BandYAxis.TM.Value - BandYAxis.BM.Value);
                    readoutPanel.AppendText("T-B:", BandYAxis.FormatValueStringFromVolts(bottomPos2, chan), penColor);
                }


                // The marker window, in channel samples, must be at least 1 and under 50000; with
                // markers 100 apart and a ratio of 2 the width is 200 and is computed, while 30000
                // apart gives 60000 and the lines are skipped.
                if((((ThisTimeAxis.RM.Time - ThisTimeAxis.LM.Time) * freqRatio) < 50000) && (((ThisTimeAxis.RM.Time - ThisTimeAxis.LM.Time) * freqRatio) >= 1))
                {
                    // Two placeholder lines are reserved here; UpdateSigChars later overwrites
                    // them starting at this line number.
                    int lineNumber = readoutPanel.CurrentLine;
                    readoutPanel.AppendText("LR RMS:", penColor);
                    readoutPanel.AppendText("LR P-P:", penColor);

                    new SignalUtilities.SignalCharacteristicData();

                    // The placeholders stay blank and the loop moves on to the next strip.
                    if (ThisTimeAxis.LM.InDrag || ThisTimeAxis.RM.InDrag || DFController.Get().ChartPlotterMode) // we don't do any SigChar calculations while dragging a time marker...
                    {
                        continue; 
                    } 

                    SigCharContext context = new SigCharContext();
                    context.mChan = chan;
                    context.mLineNumber = lineNumber;
                    context.mTextColor = penColor;

                    // The range is passed in channel samples, and UpdateSigChars is the callback
                    // that fills the reserved lines.
                    SignalUtilities.CalculateSignalCharacteristics(ThisTimeAxis.LM.Time * freqRatio,
                    ThisTimeAxis.RM.Time * freqRatio, chan, context, UpdateSigChars);
                }                
            }

            readoutPanel.RestorePosition();

            // Invalidate(true) repaints the panel together with its children.
            readoutPanel.Invalidate(true);
            
            if (mToolTip != null)
            {                                            
                // Trim drops the newline left after the last channel.
                mToolTip.SetToolTip(readoutPanel, readoutToolTip.Trim());
            }
        }

        /// <summary>
        /// Overwrites the two reserved lines with RMS and peak-to-peak, the max minus the min; for
        /// example a min of -0.2 and a max of 0.5 give 0.7, formatted in the channel's units.
        /// </summary>
        protected void UpdateSigChars(SignalUtilities.SignalCharacteristicData d)
        {
            TextPanel readoutPanel = YReadoutsPanel;
            SigCharContext c = (SigCharContext)d.mContext;
            Color penColor = c.mTextColor;

            int lineNumber = c.mLineNumber;

            readoutPanel.SetTextLine(lineNumber++, "LR RMS:", BandYAxis.FormatValueStringFromVolts(d.mRMSValue, c.mChan), penColor, null);
            readoutPanel.SetTextLine(lineNumber++, "LR P-P:", BandYAxis.FormatValueStringFromVolts(d.mMaxSampleValue - d.mMinSampleValue, c.mChan), penColor, null);

            readoutPanel.Invalidate();
        }


        /// <summary>
        /// Runs on every idle cycle; Plot Focus is checked whenever this control or any child has
        /// focus.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            if (this.ContainsFocus)
            {
                plotFocusToolStripMenuItem.Checked = true;
            }
            else
            {
                plotFocusToolStripMenuItem.Checked = false;
            }
        }

        /// <summary>
        /// Over a direct child that is a Button, shows its text 10 pixels right of and 10 above the
        /// cursor; over any other child nothing changes; over no child the tooltip is hidden.
        /// </summary>
        private void DealWithTooltips(MouseEventArgs e)
        {
            Control inChild;
            inChild = HitTestChildren(e.Location);

            if (inChild != null)
            {
                Button button = inChild as Button;
                if (button == null)
                {
                    return;
                }

                mToolTip.Show(button.Text, this, e.Location + new Size(10, -10));
                return;
            }

            mToolTip.Hide(this);
        }

        /// <summary>
        /// Returns the first direct child, in Controls order, whose ClientRectangle contains the
        /// point, or null.
        /// </summary>
        private Control HitTestChildren(Point inLocation)
        {
            foreach (Control c in this.Controls)
            {
                if (c.ClientRectangle.Contains(inLocation))
                {
                    return c;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Latest time written to the gauge in chart plotter mode; reset to MinusOne in PrepForRun
        /// so the first value of a run is accepted.
        /// </summary>
        private SampleTime mCurrentTime;
        private UltraGauge mGauge;

        /// <summary>
        /// Rehooks the channels, then colours the gauge: the band background, lit segments in the
        /// first strip's line colour and unlit segments a darker shade of it; Strips[0] throws if
        /// the port has no strips.
        /// </summary>
        public override void PrepForRun()
        {
            base.PrepForRun();

            HookInputCDSs();                        

            mCurrentTime = SampleTime.MinusOne;


            SolidFillBrushElement b = new SolidFillBrushElement();
            b.Color = DrawingParameters.BackgroundColor;
            SolidFillBrushElement f = new SolidFillBrushElement();
            f.Color = MainPort.Strips[0].DrawingParameters.FGLineColor;
            SolidFillBrushElement u = new SolidFillBrushElement();
            u.Color = Utilities.Utilities.Darken(MainPort.Strips[0].DrawingParameters.FGLineColor, .8);

            ((SegmentedDigitalGauge)mGauge.Gauges[0]).BrushElement = b;
            ((SegmentedDigitalGauge)mGauge.Gauges[0]).FontBrushElement = f;
            ((SegmentedDigitalGauge)mGauge.Gauges[0]).UnlitBrushElement = u;
        }

        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }

        /// <summary>
        /// Clears the gauge text so no value from an earlier run is shown.
        /// </summary>
        public override void StartDF()
        {
            this.Invalidate(true);
            logger.UseBuffering = true;
            ((SegmentedDigitalGauge)(mGauge.Gauges[0])).Text = "";

            base.StartDF();
            
        }

        public override void StopDF()
        {
            logger.UseBuffering = false;
            base.StopDF();
        }

        /// <summary>
        /// The nominal sensor and channel come from the first strip, and the range is the union of
        /// every strip's sensor range; strips of [-1, 2] and [0, 5] give [-1, 5].
        /// </summary>
        public override void SetupYAxis()
        {
            double min = double.MaxValue;
            double max = double.MinValue;

            OutputManagerChannel olChan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
            
            BandYAxis.NominalSensor = olChan.OwnerCDPs[0].Sensor;
            BandYAxis.NominalOMChannel = olChan;


            foreach (OMStrip cStrip in MainPort.Strips)
            {
                OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(cStrip);
                min = Math.Min(min, chan.ChannelDataSource.MinYSensorUnits(chan));
                max = Math.Max(max, chan.ChannelDataSource.MaxYSensorUnits(chan));
            }

            this.BandYAxis.SetNewSampleValues(min, max, true);            
        }
        
        /// <summary>
        /// The Y axis is set before layout, and restored parameters are applied last so they
        /// override the defaults set here.
        /// </summary>
        public override void FinalInit()
        {
            SetupYAxis();

            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.Selectable |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.DoubleBuffer, true);

            BandPlotArea.ParentBand = this;

            BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
            BandPlotArea.Dock = DockStyle.Fill;


            DoLayout();

            this.Invalidate(true);

            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;

            mToolTip = new ToolTip();

            if (RestoredParameterStream != null)
            {
                DeserializeParameters(RestoredParameterStream);
            }
        }                  


        /// <summary>
        /// Reacts only to this band's own axis.
        /// </summary>
        private void ThisYAxis_YAxisChanged(object sender, YAxisChangedEventArgs e)
        {
            if (sender == BandYAxis)
            {
                UpdateNonCurveData(true);
            }
        }

        /// <summary>
        /// The old window and zoom are captured before base.TimeAxisChanged changes them, so
        /// LoadAllData can compare old with new. A marker move repaints and refreshes the readouts;
        /// a readout-only update with no left-time or zoom change only refreshes the readouts;
        /// anything else, such as a scroll or zoom, also reloads data.
        /// </summary>
        public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
            SampleTime oldLeftTime = ThisTimeAxis.LeftTime;
            SampleTime oldRightTime = ThisTimeAxis.RightTime;
            int oldDataFactor = ThisTimeAxis.DataZoomFactor;
            
            base.TimeAxisChanged(e);


            if (e.mMarkerChanged)
            {
                BandPlotArea.Invalidate(true);
                UpdateNonCurveData(true);
            }
            else if (e.mUpdateReadouts && !e.mLeftTimeChanged && !e.mZoomChanged)
            {
                UpdateNonCurveData(true);
            }
            else
            {
                BandPlotArea.Invalidate(true);
                UpdateNonCurveData(true);

                LoadAllData(oldLeftTime, oldRightTime, oldDataFactor);
            }

        }

        public override void DoneWithBand()
        {
            UnhookFromCDSs();
        }

        /// <summary>
        /// The order of these six values is the order SetParameters reads them in; both must change
        /// together.
        /// </summary>
        public override ObjectList GetParameters()
        {
            ObjectList al = new ObjectList();
            al.Add(BandYAxis.ZoomFactor);
            al.Add(BandYAxis.BottomSampleValue);
            al.Add(Height);
            al.Add(BandYAxis.ShowMarkers);
            al.Add(DrawEvents); 
            al.Add(DrawingParameters.BackgroundColor);

            return al;
        }

        /// <summary>
        /// Reads by position with unboxing casts, so a shorter list or a different type at any
        /// index throws; zoom is set before the bottom value is applied.
        /// </summary>
        public override void SetParameters(object inTopObj)
        {
            base.SetParameters(inTopObj);
            ObjectList ol = inTopObj as ObjectList;
            int index = 0;
            BandYAxis.SetZoomFactor((double)ol[index++], false, false, true);
            BandYAxis.GoToSampleValue((double)ol[index++], false, false);
            this.Height = (int)ol[index++];
            BandYAxis.ShowMarkers = (EShowYMarkers)ol[index++];
            DrawEvents = (bool)ol[index++];
            this.DrawingParameters.BackgroundColor = (Color)ol[index++];
        }

 

        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            base.HandleTimeAvailable(e, cds);

            InputBlockChannel ibChannel = e.mChannel.OriginChannel as InputBlockChannel;
            // The decimation factor is the data zoom times the rate ratio, floored at 1 and then
            // truncated; zoom 4 with a ratio of 0.5 gives 2, and zoom 1 with a ratio of 0.5 gives
            // 1.
            int decimationFactor = (int)Math.Max(ThisTimeAxis.DataZoomFactor * (ibChannel.PerChannelSampleRate / DFController.Get().SampleRate), 1);
            foreach (SignalCache.DataUser du in cds.DataUsers)
            {
                du.LoadData(e.mChannel, e.mT1, e.mT2, decimationFactor);
            }
        }

        /// <summary>
        /// Data is dropped if the plot area is disposed, the channel is disabled, or the block lies
        /// outside the visible window once divided back into controller time; with a ratio of 2,
        /// samples 400 to 600 map to 200 to 300.
        /// </summary>
        protected override void HandleDataReady(SignalCache.DataUser.DataReadyEventArgs e, ChannelDataSource cds, SignalCache.DataUser du)
        {
            base.HandleDataReady(e, cds, du);

            if (BandPlotArea.IsDisposed)
            {
                return;
            }

            if (!e.mChannel.Enabled)
            {
                return;
            }

            double freqRatio = (e.mChannel.OriginChannel as InputBlockChannel).PerChannelSampleRate / DFController.Get().SampleRate;

            if ((e.mT1 / freqRatio) >= (ThisTimeAxis.RightTime) ||
                    (e.mT2 / freqRatio) <= (ThisTimeAxis.LeftTime))
            {
                return;
            }


            {
                OMStrip strip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, du);
                bool valSet = false;

                // In chart plotter mode the block's samples are offered one by one from mT1;
                // otherwise only its end time mT2 is shown.
                if (DFController.Get().ChartPlotterMode)
                {
                    for (SampleTime t = e.mT1; t < e.mT2; t += SampleTime.One)
                    {
                        valSet = valSet || SetValue(strip, t, DFController.Get().ChartPlotterMode);
                    }
                }
                else
                {
                    valSet = SetValue(strip, e.mT2, DFController.Get().ChartPlotterMode);

                }
            }
        }

        /// <summary>
        /// Returns whether the gauge text was set; in chart plotter mode a time earlier than
        /// mCurrentTime is ignored, so a late block cannot replace a newer value.
        /// </summary>
        private bool SetValue(OMStrip strip, SampleTime t, bool chartPlotterMode)
        {
            OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
            int stripIndex = MainPort.Strips.IndexOf(strip);
            bool ret = false;
            if (chartPlotterMode)
            {
                if (t >= mCurrentTime)
                {
                    mCurrentTime = t;
                    ((SegmentedDigitalGauge)mGauge.Gauges[0]).Text = BandYAxis.FormatValueStringFromVolts(chan.ChannelDataSource.GetValueAt(t), chan);
                    ret = true;
                }
            }
            else
            {
                ((SegmentedDigitalGauge)mGauge.Gauges[0]).Text = BandYAxis.FormatValueStringFromVolts(chan.ChannelDataSource.GetValueAt(t), chan);
                ret = true;
            }
            return ret;
        }


        #region Overrides of UserControl

        /// <summary>
        /// Does nothing until the axes and plot area are all parented, because PointToScreen needs
        /// a parent.
        /// </summary>
        public override void DoLayout()
        {
            if (ThisTimeAxis == null || BandYAxis == null || BandPlotArea == null || BandPlotArea.Parent == null || ThisTimeAxis.Parent == null)
            {
                return;
            }

            BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;       

            YReadoutsPanel.Name = "Band Readouts";

            // auto-contrast using 20 % luminance
            mGridColor = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, .2);

            bool drawBandToolstrip = ShowBandToolStrip || ShowYReadouts;
            Point p = BandPlotArea.Parent.PointToScreen(BandPlotArea.Location);
            Point YAxisPos = BandYAxis.Parent.PointToScreen(BandYAxis.Location);

            // For example, a plot area at screen (300, 100) and an axis at (250, 99) give an
            // offset of (50, 1).
            mYAxisPositionOffset.X = p.X - YAxisPos.X;
            mYAxisPositionOffset.Y = p.Y - YAxisPos.Y;
        }

        /// <summary>
        /// Nothing is drawn here; the gauge and the child controls paint themselves.
        /// </summary>
        public override void DoPaint(PaintEventArgs inArgs)
        {
        }        
        #endregion

        #region Component Designer generated code
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The Idle handler is removed with a new delegate of the same target and method, which
        /// matches the one added in CommonInit.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ClearAllChannelStuff();
            Application.Idle -= new EventHandler(Application_Idle);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The left panel, 167 wide, holds the 115-wide readout panel and the 50-wide Y axis at x
        /// 115; the right panel fills the rest with the plot area. The menu gets five fixed items,
        /// the count that HookInputCDSs keeps.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.bandPlotArea1 = new DF.BandPlotArea();
            this.readoutAndButtonPanel = new System.Windows.Forms.Panel();
            this.sampleValueAxis1 = new DF.SampleValueAxis();
            this.splitButton1 = new DF.SplitButton();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.maximizeBandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.linkYZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plotFocusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.YReadoutsPanel = new DF.TextPanel();
            this.leftPanel.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.readoutAndButtonPanel.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // leftPanel
            // 
            this.leftPanel.Controls.Add(this.readoutAndButtonPanel);
            this.leftPanel.Controls.Add(this.sampleValueAxis1);
            this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftPanel.Location = new System.Drawing.Point(0, 0);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(167, 341);
            this.leftPanel.TabIndex = 1;
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.bandPlotArea1);
            this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightPanel.Location = new System.Drawing.Point(167, 0);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Size = new System.Drawing.Size(566, 341);
            this.rightPanel.TabIndex = 2;
            // 
            // bandPlotArea1
            // 
            this.bandPlotArea1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bandPlotArea1.InstanceName = "BI2";
            this.bandPlotArea1.Location = new System.Drawing.Point(0, 0);
            this.bandPlotArea1.Name = "bandPlotArea1";
            this.bandPlotArea1.ParentBand = null;
            this.bandPlotArea1.Size = new System.Drawing.Size(566, 341);
            this.bandPlotArea1.TabIndex = 0;
            // 
            // readoutAndButtonPanel
            // 
            this.readoutAndButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.readoutAndButtonPanel.Controls.Add(this.splitButton1);
            this.readoutAndButtonPanel.Controls.Add(this.YReadoutsPanel);
            this.readoutAndButtonPanel.Location = new System.Drawing.Point(0, 0);
            this.readoutAndButtonPanel.Name = "readoutAndButtonPanel";
            this.readoutAndButtonPanel.Size = new System.Drawing.Size(115, 342);
            this.readoutAndButtonPanel.TabIndex = 4;
            // 
            // sampleValueAxis1
            // 
            this.sampleValueAxis1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sampleValueAxis1.FontSize = 10F;
            this.sampleValueAxis1.Location = new System.Drawing.Point(115, -1);
            this.sampleValueAxis1.Margin = new System.Windows.Forms.Padding(0);
            this.sampleValueAxis1.Name = "sampleValueAxis1";
            this.sampleValueAxis1.NominalOMChannel = null;
            this.sampleValueAxis1.NominalSensor = null;
            this.sampleValueAxis1.ShowMarkers = EShowYMarkers.eShowBoth;
            this.sampleValueAxis1.ShowMarkersWhilePlotting = false;
            this.sampleValueAxis1.Size = new System.Drawing.Size(50, 341);
            this.sampleValueAxis1.TabIndex = 2;
            this.sampleValueAxis1.UnitsScale = 1D;
            // 
            // splitButton1
            // 
            this.splitButton1.AutoSize = true;
            this.splitButton1.ContextMenuStrip = this.contextMenuStrip1;
            this.splitButton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.splitButton1.Location = new System.Drawing.Point(1, 1);
            this.splitButton1.Name = "splitButton1";
            this.splitButton1.Size = new System.Drawing.Size(111, 23);
            this.splitButton1.SplitMenu = this.contextMenuStrip1;
            this.splitButton1.TabIndex = 6;
            this.splitButton1.Text = "Options";
            this.splitButton1.UseVisualStyleBackColor = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.maximizeBandToolStripMenuItem,
            this.linkYZoomToolStripMenuItem,
            this.displayYMarkersToolStripMenuItem,
            this.getYMarkersToolStripMenuItem,
            this.plotFocusToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(164, 92);
            // 
            // maximizeBandToolStripMenuItem
            // 
            this.maximizeBandToolStripMenuItem.Image = global::DF.Properties.Resources.MaxArrows;
            this.maximizeBandToolStripMenuItem.Name = "maximizeBandToolStripMenuItem";
            this.maximizeBandToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.maximizeBandToolStripMenuItem.Text = "Maximize Band";
            // 
            // linkYZoomToolStripMenuItem
            // 
            this.linkYZoomToolStripMenuItem.Image = global::DF.Properties.Resources.YLink;
            this.linkYZoomToolStripMenuItem.Name = "linkYZoomToolStripMenuItem";
            this.linkYZoomToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.linkYZoomToolStripMenuItem.Text = "Link Y Zoom";
            // 
            // displayYMarkersToolStripMenuItem
            // 
            this.displayYMarkersToolStripMenuItem.Image = global::DF.Properties.Resources.YMarkersOnOff;
            this.displayYMarkersToolStripMenuItem.Name = "displayYMarkersToolStripMenuItem";
            this.displayYMarkersToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.displayYMarkersToolStripMenuItem.Text = "Display Y Markers";
            // 
            // getYMarkersToolStripMenuItem
            // 
            this.getYMarkersToolStripMenuItem.Name = "getYMarkersToolStripMenuItem";
            this.getYMarkersToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.getYMarkersToolStripMenuItem.Text = "Get Y Markers";
            // 
            // plotFocusToolStripMenuItem
            // 
            this.plotFocusToolStripMenuItem.Image = global::DF.Properties.Resources.Focus;
            this.plotFocusToolStripMenuItem.Name = "plotFocusToolStripMenuItem";
            this.plotFocusToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.plotFocusToolStripMenuItem.Text = "Plot Focus";
            // 
            // YReadoutsPanel
            // 
            this.YReadoutsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.YReadoutsPanel.CausesValidation = false;
            this.YReadoutsPanel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.YReadoutsPanel.Location = new System.Drawing.Point(1, 27);
            this.YReadoutsPanel.Margin = new System.Windows.Forms.Padding(0);
            this.YReadoutsPanel.Name = "YReadoutsPanel";
            this.YReadoutsPanel.Size = new System.Drawing.Size(111, 314);
            this.YReadoutsPanel.TabIndex = 2;
            this.YReadoutsPanel.WrapText = false;
            // 
            // POPlotReadout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.rightPanel);
            this.Controls.Add(this.leftPanel);
            this.Name = "POPlotCurveHWAcc";
            this.Size = new System.Drawing.Size(733, 341);
            this.leftPanel.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.readoutAndButtonPanel.ResumeLayout(false);
            this.readoutAndButtonPanel.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private Panel leftPanel;
        private Panel readoutAndButtonPanel;
        private TextPanel YReadoutsPanel;
        private SampleValueAxis sampleValueAxis1;
        private Panel rightPanel;
        private BandPlotArea bandPlotArea1;
        private SplitButton splitButton1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem maximizeBandToolStripMenuItem;
        private ToolStripMenuItem linkYZoomToolStripMenuItem;
        private ToolStripMenuItem displayYMarkersToolStripMenuItem;
        private ToolStripMenuItem getYMarkersToolStripMenuItem;
        private ToolStripMenuItem plotFocusToolStripMenuItem;
        #endregion
    }
}

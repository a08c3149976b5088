/*
 * Shows a live position on a GMap.NET map inside a pipeline output band, taking latitude,
 * longitude and two error sizes from the first four strips of its one input port. Data arrives
 * through HandleTimeAvailable, which asks every data user to load the announced range, and then
 * HandleDataReady, which passes samples to SetValue. SetValue updates the shared current location
 * and error sizes, then redraws the route, the cross marker and the error ellipse on the overlay.
 * In chart-plotter mode samples are applied in time order and a trail of at most 100 points is
 * kept; otherwise only the newest sample of each block moves the marker. The Y axis zoom drives
 * the map zoom, and a left-hand text panel shows per-channel readouts whose RMS and peak-to-peak
 * values arrive later through a callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using GMap.NET.MapProviders;
using System.Net.NetworkInformation;
using Base;
using DF.SignalCache;
using Utilities;

namespace DF
{
    /// <summary>
    /// A pipeline output panel that displays latitude and longitude in a 2D map
    /// </summary>
    [CompanyInfo(Name="Evrelix, Inc.", Url="www.Evrelix.com")]
    [ToolboxItem(true)]
    public class POPlotMap : PipelineOutputBase, IEMGSnapIn
    {
        /// <summary>
        /// Shared by all instances; StartDF turns buffering on and StopDF turns it off again.
        /// </summary>
        private static Logger logger = new Logger("PlottingControl");
        /// <summary>
        /// Returned through the explicit IEMGSnapIn.Description property.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription(ksPOPlotMap, "Pipeline Output map display");
        /// <summary>
        /// Set by SetCollapseLeftArea; while true, UpdateNonCurveData returns without touching the
        /// readouts.
        /// </summary>
        private bool mCollapsedLeftArea = false;
        /// <summary>
        /// Recomputed in DoLayout as a color that contrasts with the current background.
        /// </summary>
        private Color mGridColor;
        /// <summary>
        /// Created in FinalInit, so it is null before then; UpdateNonCurveData only sets the
        /// readout tooltip once it exists.
        /// </summary>
        private  ToolTip mToolTip = null;

        public const string ksPOPlotMap = "POPlotMap";
        /// <summary>
        /// Name given to the single input port created in CommonInit.
        /// </summary>
        public const string ksPlotTimeSeries = "Time Series";

        /// <summary>
        /// Smallest band height, applied in CommonInit.
        /// </summary>
        const int kMinHeight = 30;

        // Times of the cursor and markers when the readouts were last updated
        private SampleTime mPreviousCTITime = new SampleTime(0);
        private SampleTime mPreviousLTime = new SampleTime(0);
        private SampleTime mPreviousRTime = new SampleTime(0);

        // GMap.NET stuff
        List<PointLatLng> errorBounds = new List<PointLatLng>();
        /// <summary>
        /// Latitude and longitude are filled separately from strips 0 and 1; NaN in either means no
        /// position is known yet.
        /// </summary>
        PointLatLng mCurrentLocation;
        /// <summary>
        /// Time of the sample being assembled in chart-plotter mode; PrepForRun sets it to MinusOne
        /// so the first sample passes the time check in SetValue.
        /// </summary>
        SampleTime mCurrentTime;
        /// <summary>
        /// Trail of past positions; in chart-plotter mode it is trimmed to the 100 newest points.
        /// </summary>
        GMapRoute mRoute;
        /// <summary>
        /// Holds the route, the single cross marker and the error polygon.
        /// </summary>
        GMapOverlay mOverlay;
        /// <summary>
        /// Besides being the map, this instance is the lock object for updates made in
        /// HandleDataReady.
        /// </summary>
        GMapControl mMap;
        /// <summary>
        /// Full error extents in meters, read from strips 2 and 3; RecomputeErrorBounds halves them
        /// to get the ellipse radii.
        /// </summary>
        float mLatitudeErrorMeters, mLongitudeErrorMeters;

        /// <summary>
        /// Screen offset from the Y axis to the plot area, recomputed in DoLayout.
        /// </summary>
        System.Drawing.Point mYAxisPositionOffset = new System.Drawing.Point(0, 0);

        public POPlotMap()
        {
            CommonInit();
        }

        /// <summary>
        /// Adds nothing to the base clone beyond the cast to this type.
        /// </summary>
        public override object Clone()
        {
            POPlotMap newOne = (POPlotMap)base.Clone();
            return newOne;
        }

        private void CommonInit()
        {
            InitializeComponent();
            // The port takes time-series channels and is registered for latitude/longitude draw
            // events.
            MainPort = new POPort(ksPlotTimeSeries, EDFChannelDataType.eTimeSeries, (int)DrawEventTypes.eDrawType_LatLong, (int)DrawEventTypes.eDrawType_None);
            PortList.Add(MainPort);
            MinHeight = kMinHeight;
            ShowMarkersGradient = true;

            BandYAxis = sampleValueAxis1;
            BandYAxis.SetZoomFactor(1.0, false, false, true);
            BandYAxis.MarkerTailControls.Add(this.bandPlotArea1);
            BandYAxis.TM.ShowTails = true;
            BandYAxis.BM.ShowTails = true;
            BandYAxis.YAxisChanged += ThisYAxis_YAxisChanged;
            // Keeps the focus menu item in step with keyboard focus; Dispose removes this handler.
            Application.Idle += Application_Idle;

            mMap = new GMapControl();
            mMap.MapProvider = BingHybridMapProvider.Instance;
            mMap.CanDragMap = true;
            mMap.DragButton = MouseButtons.Left;
            // Starts as TimedOut so that a ping that throws is treated the same as no reply.
            var status= IPStatus.TimedOut;
            try
            {
                Ping ipsentry = new Ping();
                // One synchronous ping to the configured host decides online or offline mode, so
                // construction waits for the reply or the timeout.
                status = ipsentry.Send(Properties.Settings.Default.MapPingHost).Status;
            }
            catch {}
            // Online allows zoom 1 to 20 starting at 15 and lets the provider fetch tiles; offline
            // narrows zoom to 8 to 9 and tells the provider not to use the network. The provider
            // is a shared singleton, so this setting reaches every map that uses it.
            if (status == IPStatus.Success)
            {
                mMap.MinZoom = 1;
                mMap.MaxZoom = 20;
                mMap.Zoom = 15;
                BingHybridMapProvider.Instance.UseNetwork = true;
            }
            else
            {
                mMap.MinZoom = 8;
                mMap.MaxZoom = 9;
                mMap.Zoom = 9;
                BingHybridMapProvider.Instance.UseNetwork = false;
            }
            BingHybridMapProvider.Instance.ClientKey = "YOUR_BING_MAPS_KEY";
            mMap.ShowTileGridLines = false;

            // The overlay id "map" is the one ZoomAndCenterRoutes looks up; the route is still
            // empty at this point.
            mOverlay = new GMapOverlay(mMap, "map");
            mRoute = new GMapRoute(new List<PointLatLng>(), "route");
            mRoute.Stroke = new Pen(Color.Red, 2f);
            mOverlay.Routes.Add(mRoute);
            mMap.Overlays.Add(mOverlay);
            mMap.ZoomAndCenterRoutes("map");
            mMap.Dock = DockStyle.Fill;

            // The map fills the plot area and draws itself, which is why DoPaint is empty.
            this.BandPlotArea.Controls.Add(mMap);

            POMaximizeButton = maximizeBandToolStripMenuItem;	// These buttons all appear in the context menu that's shown when the button is clicked
            POShowYMarkersButton = displayYMarkersToolStripMenuItem;
            POYLinkZoomButton = linkYZoomToolStripMenuItem;
            POFocusButton = plotFocusToolStripMenuItem;
        }

        #region properties
        #region public properties

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        public BandPlotArea BandPlotArea
        {
            get { return bandPlotArea1; }
        }

        public override Control MarkerTailSurface
        {
            get { return this.BandPlotArea; }
        }

        public ToolStrip SplitButtonContextMenu
        {
            get { return contextMenuStrip1; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Includes the instance number so several map bands can be told apart.
        /// </summary>
        public override string ToString()
        {
            return "POPlotMap." + InstanceNumber.ToString();
        }

        public override void HookInputCDSs()
        {
            base.HookInputCDSs();

            // The first five menu items are kept fixed. Any channel toggles added by a previous
            // hook are removed so that repeated hooking does not duplicate them.
            while (SplitButtonContextMenu.Items.Count > 5)
            {
                SplitButtonContextMenu.Items.RemoveAt(SplitButtonContextMenu.Items.Count - 1);
            }

            // One checked toggle per strip follows the fixed items; its Tag holds the channel so
            // enable_Click can flip it.
            foreach (OMStrip omStrip in MainPort.Strips)
            {
                OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(omStrip);
                InputBlockChannel ibc = omc.OriginChannel as InputBlockChannel;
                ToolStripMenuItem item = new ToolStripMenuItem(omc.OriginChannel.Name);
                item.Tag = omc;
                item.Checked = true;
                item.Click += new EventHandler(enable_Click);
                SplitButtonContextMenu.Items.Add(item);
            }
        }
        /// <summary>
        /// Flips the tagged channel's Enabled flag and mirrors it in the check mark;
        /// HandleDataReady ignores data from disabled channels.
        /// </summary>
        void enable_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            ((OutputManagerChannel)(item.Tag)).Enabled = !((OutputManagerChannel)(item.Tag)).Enabled;
            item.Checked = ((OutputManagerChannel)(item.Tag)).Enabled;
            BandPlotArea.Invalidate();
        }

        /// <summary>
        /// Collapsing hides the readouts and shrinks the left panel by their width; expanding gives
        /// the width back and forces a readout refresh, since updates were skipped while collapsed.
        /// </summary>
        public override void SetCollapseLeftArea(bool inCollapsed)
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
                UpdateNonCurveData(true);
            }
        }
        /// <summary>
        /// Rebuilds the readout panel unless the cursor and both time markers are where they were
        /// last time, with inForceUpdate bypassing that check. Per strip it writes sensor and
        /// channel names, writes the top-to-bottom Y marker difference once using the first strip's
        /// units, and reserves two lines for RMS and peak-to-peak that UpdateSigChars fills later.
        /// </summary>
        public override void UpdateNonCurveData(bool inForceUpdate)
        {
            TextPanel textPanel = YReadoutsPanel;
            Color panColor = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, 0.5);
            string tip = "";

            if (ThisTimeAxis == null || mCollapsedLeftArea)
                return;

            // If the times haven't changed, don't waste time updating readouts

            if (!inForceUpdate)
            {
                if (mPreviousCTITime == ThisTimeAxis.CTI.Time && mPreviousLTime == ThisTimeAxis.LM.Time && mPreviousRTime == ThisTimeAxis.RM.Time)
                    return;
            }
            mPreviousCTITime = ThisTimeAxis.CTI.Time;
            mPreviousLTime = ThisTimeAxis.LM.Time;
            mPreviousRTime = ThisTimeAxis.RM.Time;

            textPanel.ResetPanel();
            textPanel.WrapText = true;

            Boolean doneYDelta = false;
            foreach (OMStrip omStrip in MainPort.Strips)
            {
                OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(omStrip);
                InputBlockChannel ibc = omc.OriginChannel as InputBlockChannel;
                // Converts system sample times to this channel's sample times; a channel at half
                // the system rate gives 0.5.
                double ratio = ibc.PerChannelSampleRate / DFController.Get().SampleRate;
                SensorBase sensor = omc.OwnerCDPs[0].Sensor;
                Color textColor = omStrip.DrawingParameters.FGFontColor;

                float yDelta = 0.0f;

                if (omc != null)
                {
                    textPanel.AppendText(sensor.UserAssignedName,
                                    omStrip.DrawingParameters.FGFontColor);
                    textPanel.AppendText("", omc.OriginChannel.Name,
                                    omStrip.DrawingParameters.FGFontColor);

                    tip += omc.FullDisplayName;
                    if (omc.OwnerCDPs[0].StorageManagerBlock.Dataset != null)
                        tip += "\n " + omc.OwnerCDPs[0].StorageManagerBlock.Dataset.ToString();
                    tip += "\n";
                    if (!doneYDelta)
                    {
                        // The T-B difference is computed and shown only for the first strip,
                        // formatted in that channel's units.
                        yDelta = (float)(BandYAxis.TM.Value - BandYAxis.BM.Value);
                        textPanel.AppendText("T-B:",
                            BandYAxis.FormatValueStringFromVolts(yDelta, omc),
                            textColor);
                        doneYDelta = true;
                    }

                    // Signal statistics are requested only when the marker span, in channel
                    // samples, is from 1 to 49999; for example a span of 1000 system samples at
                    // ratio 0.5 is 500 channel samples and qualifies.
                    if ((long)((ThisTimeAxis.RM.Time - ThisTimeAxis.LM.Time) * ratio) < 50000 && ((long)((ThisTimeAxis.RM.Time - ThisTimeAxis.LM.Time) * ratio) >= 1))
                    {
                        int count = textPanel.CurrentLine; // Do this so that we can fill in the blanks later, if the values come back late
                        textPanel.AppendText("LR RMS:", textColor);
                        textPanel.AppendText("LR P-P:", textColor);
                        SignalUtilities.SignalCharacteristicData scd = new SignalUtilities.SignalCharacteristicData();
                        // While a marker is dragged or in chart-plotter mode no calculation
                        // starts, so the two labels stay without values.
                        if (!ThisTimeAxis.LM.InDrag && !ThisTimeAxis.RM.InDrag && !DFController.Get().ChartPlotterMode)
                        {
                            // The context records which panel line and color the result belongs
                            // to, because the callback may arrive after the panel has moved on.
                            SigCharContext context = new SigCharContext();
                            context.mChan = omc;
                            context.mLineNumber = count;
                            context.mTextColor = textColor;
                            // Convert times in to the data sample rate to calculate signal characteristics
                            SignalUtilities.CalculateSignalCharacteristics(
                                                ThisTimeAxis.LM.Time * ratio, ThisTimeAxis.RM.Time * ratio,
                                                omc,
                                                context,
                                                UpdateSigChars);
                        }
                    }
                }
            }
            textPanel.RestorePosition();
            textPanel.Invalidate(true);
            
            if (mToolTip != null)
            {
                // Trim drops the newline left after the last channel.
                mToolTip.SetToolTip(textPanel, tip.Trim());
            }
        }
        /// <summary>
        /// Carries the readout line and channel to UpdateSigChars; it never cancels, since Cancel
        /// does nothing and IsCancelled returns false.
        /// </summary>
        protected class SigCharContext
            : SignalUtilities.ICancellable
        {
            public int mLineNumber;
            public Color mTextColor;
            public ChannelBase mChan;
            public void Cancel() { }
            public bool IsCancelled() { return false; }
        }

        /// <summary>
        /// Writes RMS on the saved line and peak-to-peak on the next, matching the order the
        /// placeholders were appended; peak-to-peak is max minus min, so 2.5 and -1.0 give 3.5.
        /// </summary>
        protected void UpdateSigChars(SignalUtilities.SignalCharacteristicData d)
        {
            TextPanel textPanel = YReadoutsPanel;
            SigCharContext context = (SigCharContext)d.mContext;
            Color textColor = context.mTextColor;
            int count = context.mLineNumber;
            textPanel.SetTextLine(count++, "LR RMS:", BandYAxis.FormatValueStringFromVolts(d.mRMSValue, context.mChan), textColor);
            textPanel.SetTextLine(count++, "LR P-P:", BandYAxis.FormatValueStringFromVolts(d.mMaxSampleValue - d.mMinSampleValue, context.mChan), textColor);
            textPanel.Invalidate();
        }

        /// <summary>
        /// Runs on every idle pass so the focus item always reflects whether this band holds focus.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            if (ContainsFocus == true)
                plotFocusToolStripMenuItem.Checked = true;
            else
                plotFocusToolStripMenuItem.Checked = false;
        }

        #region tooltips

        /// <summary>
        /// When the point falls on a child button its text is shown 10 pixels right and 10 up from
        /// the mouse; a non-button child leaves the tooltip as it is, and no child hides it. It
        /// needs mToolTip, which FinalInit creates.
        /// </summary>
        private void DealWithTooltips(MouseEventArgs e)
        {
            Control inControl = HitTestChildren(e.Location);
            if (inControl != null)
            {
                Button button = inControl as System.Windows.Forms.Button;
                if (null == button)
                    return;

                mToolTip.Show(button.Text, this, e.Location + new Size(10, -10));
            }
            else
            {
                mToolTip.Hide(this);
            }
        }

        /// <summary>
        /// Returns the first child, in Controls order, whose client rectangle contains the point,
        /// or null.
        /// </summary>
        private Control HitTestChildren(Point inLocation)
        {
            Control foundOne = null;
            foreach (Control control in Controls)
            {
                Rectangle r = control.ClientRectangle;
                if (r.Contains(inLocation))
                {
                    foundOne = control;
                    break;
                }
            }

            return foundOne;
        }

        #endregion

        /// <summary>
        /// Rehooking rebuilds the channel toggles, and resetting the time lets the first
        /// chart-plotter sample of the run be accepted.
        /// </summary>
        public override void PrepForRun()
        {
            base.PrepForRun();
            HookInputCDSs();

            mCurrentTime = SampleTime.MinusOne;
        }
        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }

        /// <summary>
        /// Clearing the route and setting the location to NaN means no marker or trail point
        /// appears until both coordinates of the new run have arrived.
        /// </summary>
        public override void StartDF()
        {
            Invalidate(true);
            logger.UseBuffering = true;

            mRoute.Points.Clear();
            errorBounds.Clear();
            mCurrentLocation.Lat = Double.NaN;
            mCurrentLocation.Lng = Double.NaN;
            base.StartDF();
        }
        public override void StopDF()
        {
            logger.UseBuffering = false;
            base.StopDF();
        }

        /// <summary>
        /// Needs at least one strip, since Strips[0] supplies the nominal sensor and channel before
        /// the loop widens min and max over every strip.
        /// </summary>
        public override void SetupYAxis()
        {
            // Get the y axis ready for Plotting
            // Now go through all of the output channels
            double min = double.MaxValue;
            double max = double.MinValue;
            OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
            BandYAxis.NominalSensor = omc.OwnerCDPs[0].Sensor;
            BandYAxis.NominalOMChannel = omc;
            foreach (OMStrip omStrip in MainPort.Strips)
            {
                OutputManagerChannel odp = DFController.Get().DFOutputManagerBlock.GetChanForStrip(omStrip);

                min = Math.Min(min, odp.ChannelDataSource.MinYSensorUnits(odp));
                max = Math.Max(max, odp.ChannelDataSource.MaxYSensorUnits(odp));
            }
            BandYAxis.SetNewSampleValues(min, max, true);
        }

        /// <summary>
        /// The Y axis is set up first, and saved parameters are applied last so they override the
        /// defaults set here.
        /// </summary>
        public override void FinalInit()
        {
            SetupYAxis();

            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            this.BandPlotArea.ParentBand = this;
            this.BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
            this.BandPlotArea.Dock = DockStyle.Fill;

            DoLayout();
            Invalidate(true);

            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;

            mToolTip = new System.Windows.Forms.ToolTip();

            if (RestoredParameterStream != null)
                DeserializeParameters(RestoredParameterStream);
        }

        /// <summary>
        /// Maps the visible share of the Y range onto the zoom range linearly: online with a
        /// quarter visible gives 1 + 19 * 0.75 = 15.25, offline gives 8 + 1 * 0.75 = 8.75. The
        /// ellipse is rebuilt afterward because its pixel size depends on zoom.
        /// </summary>
        private void ThisYAxis_YAxisChanged(object sender, YAxisChangedEventArgs e)
        {
            if (sender == BandYAxis)
            {
                UpdateNonCurveData(true);
                mMap.Zoom = mMap.MinZoom + (mMap.MaxZoom - mMap.MinZoom) * (1.0 - BandYAxis.VisibleSampleValueRange / BandYAxis.WholeSampleValueRange);
                RecomputeErrorBounds();
                mOverlay.Polygons.Clear();
                GMapPolygon polygon = new GMapPolygon(errorBounds, "error");
                mOverlay.Polygons.Add(polygon);
                mMap.Position = mCurrentLocation;
            }
        }

        /// <summary>
        /// The old range and zoom are read before the base call changes them, so LoadAllData can
        /// compare old and new. Marker moves and readout-only updates just refresh; anything else
        /// also reloads data.
        /// </summary>
        public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
            SampleTime oldLeftTime = ThisTimeAxis.LeftTime;
            SampleTime oldRightTime = ThisTimeAxis.RightTime;
            int oldDataZoomFactor = ThisTimeAxis.DataZoomFactor;
            base.TimeAxisChanged(e);    // Handles all of the markers and labels

            if (e.mMarkerChanged == true)
            {
                BandPlotArea.Invalidate(true);
                UpdateNonCurveData(true);
                return;
            }

            if (e.mUpdateReadouts == true && e.mLeftTimeChanged == false && e.mZoomChanged == false)
            {
                UpdateNonCurveData(true);
                return;
            }

            BandPlotArea.Invalidate(true);
            UpdateNonCurveData(true);
            LoadAllData(oldLeftTime, oldRightTime, oldDataZoomFactor);
        }

        public override void DoneWithBand()
        {
            UnhookFromCDSs();
        }

        /// <summary>
        /// The order written here is the order SetParameters reads back, so the two must change
        /// together.
        /// </summary>
        public override Utilities.ObjectList GetParameters()
        {
            Utilities.ObjectList list = new Utilities.ObjectList();
            list.Add(BandYAxis.ZoomFactor);
            list.Add(BandYAxis.BottomSampleValue);
            list.Add(Height);
            list.Add(BandYAxis.ShowMarkers);
            list.Add(DrawEvents);
            list.Add(DrawingParameters.BackgroundColor);
            return list;
        }
        
        /// <summary>
        /// Reads the six values in the order GetParameters wrote them: zoom, bottom value, height,
        /// marker mode, draw-events flag and background color.
        /// </summary>
        public override void SetParameters(Object inTopObj) 
        {
            base.SetParameters(inTopObj);

            Utilities.ObjectList list = inTopObj as Utilities.ObjectList;
            int pos = 0;
            BandYAxis.SetZoomFactor((double)list[pos++], false, false, true);
            BandYAxis.GoToSampleValue((double)list[pos++], false, false);
            Height = (int)list[pos++];
            BandYAxis.ShowMarkers = (EShowYMarkers)list[pos++];
            DrawEvents = (bool)list[pos++];
            DrawingParameters.BackgroundColor = (Color)list[pos++];
        }

        /// <summary>
        /// The load zoom factor is scaled to the channel's rate and kept at least 1: factor 8 at
        /// ratio 0.25 gives 2, and at ratio 0.1 gives 0.8, raised to 1. Loading starts at once for
        /// each data user.
        /// </summary>
        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            base.HandleTimeAvailable(e, cds);

            InputBlockChannel ibc = e.mChannel.OriginChannel as InputBlockChannel;
            int dataZoomFactor = (int)Math.Max((ThisTimeAxis.DataZoomFactor * (ibc.PerChannelSampleRate / DFController.Get().SampleRate)), 1.0);
            // Load for each data user because each of them could have different data to load
            foreach (var du in cds.DataUsers)
            {
                // For plotmap data will always be available, so there is no need to wait and monitor the change in data ready
                du.LoadData(e.mChannel, e.mT1, e.mT2, dataZoomFactor);
            }
        }

        /// <summary>
        /// Drops data when the plot area is disposed, the channel is disabled or the block lies
        /// wholly outside the visible time range.
        /// </summary>
        protected override void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser inDataUser)
        {
            base.HandleDataReady(e, cds, inDataUser);

            if (this.BandPlotArea.IsDisposed == true)
                return;

            if (!e.mChannel.Enabled)
                return;

            InputBlockChannel ibc = e.mChannel.OriginChannel as InputBlockChannel;
            // Dividing by ratio turns channel times into system times; at ratio 0.5 channel time
            // 100 is system time 200.
            double ratio = ibc.PerChannelSampleRate / DFController.Get().SampleRate;
            // Convert input channel time to sample rate of data
            if (e.mT1 / ratio >= ThisTimeAxis.RightTime || e.mT2 / ratio <= ThisTimeAxis.LeftTime)
                return;

            OMStrip strip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, inDataUser);
            bool linesAdded = false;

            // We'll lock the whole time and go through and add all of the new values, if there are any
            lock (mMap)
            {
                if (DFController.Get().ChartPlotterMode)
                {
                    // In chart-plotter mode every sample time in [mT1, mT2) is applied in order.
                    // SetValue is called for every time, and linesAdded records whether any call
                    // returned true.
                    for (SampleTime t = e.mT1; t < e.mT2; t += SampleTime.One)
                        linesAdded = SetValue(strip, t, DFController.Get().ChartPlotterMode) || linesAdded;
                }
                else
                {
                    // Outside chart-plotter mode only the sample at mT2 is applied, so the marker
                    // jumps to the newest value of the block.
                    linesAdded = SetValue(strip, e.mT2, DFController.Get().ChartPlotterMode);
                }
            }

            // The map is recentered only when SetValue produced a complete, valid position.
            if (linesAdded == true)
            {
                lock (mMap)
                {
                    mMap.Position = mCurrentLocation;
                }
            }
         }

        /// <summary>
        /// The strip's index in the port picks its role: 0 latitude, 1 longitude, 2 latitude error,
        /// 3 longitude error; any other index changes nothing but still redraws. Returns true only
        /// when both coordinates are known and the overlay was updated.
        /// </summary>
        private bool SetValue(OMStrip strip, SampleTime t, bool chartPlotterMode)
        {
            OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);

            int stripnumber = MainPort.Strips.IndexOf(strip);
            bool handled = false;
            if (chartPlotterMode)
            {
                // Older samples are ignored, and a newer time clears latitude and longitude, so a
                // position is drawn only once both arrive for the same time: latitude at t=5
                // returns false, longitude at t=5 then returns true. Error sizes are not cleared
                // and carry over.
                if (t >= this.mCurrentTime)
                {
                    if (t > this.mCurrentTime)
                    {
                        this.mCurrentLocation.Lat = Double.NaN;
                        this.mCurrentLocation.Lng = Double.NaN;
                    }
                    this.mCurrentTime = t;
                    if (stripnumber == 0)
                    {
                        this.mCurrentLocation.Lat = (double)omc.ChannelDataSource.GetValueAt(t);
                    }
                    else if (stripnumber == 1)
                    {
                        this.mCurrentLocation.Lng = (double)omc.ChannelDataSource.GetValueAt(t);
                    }
                    else if (stripnumber == 2)
                    {
                        this.mLatitudeErrorMeters = omc.ChannelDataSource.GetValueAt(t);
                    }
                    else if (stripnumber == 3)
                    {
                        this.mLongitudeErrorMeters = omc.ChannelDataSource.GetValueAt(t);
                    }

                    if (!IsCurrentLocationValid())
                        return false;

                    this.RecomputeErrorBounds();
                    // A point is added only when the position changed, so repeated calls at one
                    // time, such as from the error strips, do not duplicate it.
                    if (mRoute.Points.Count == 0 || !mRoute.Points[mRoute.Points.Count - 1].Equals(this.mCurrentLocation))
                    {
                        mRoute.Points.Add(this.mCurrentLocation);
                        
                        // Make sure that the route stroke color corresponds
                        Color routecolor = mRoute.Stroke.Color;
                        if (!routecolor.Equals(MainPort.Strips[0].DrawingParameters.FGColor))
                        {
                            mRoute.Stroke = new Pen(strip.DrawingParameters.FGColor, 2.0f);
                        }
                        
                        // Clearing first keeps exactly one cross on the map.
                        mOverlay.Markers.Clear();
                        GMapMarkerCross cross = new GMapMarkerCross(this.mCurrentLocation);
                        cross.Pen = new Pen(MainPort.Strips[0].DrawingParameters.FGColor, 2.0f);
                        mOverlay.Markers.Add(cross);
                    }

                    // Keeps the trail to the 100 newest points by dropping the oldest.
                    while (mRoute.Points.Count > 100)
                        mRoute.Points.RemoveAt(0);

                    lock (this.mOverlay.Polygons)
                    {
                        mOverlay.Polygons.Clear();
                        GMapPolygon polygon = new GMapPolygon(this.errorBounds, "error");
                        mOverlay.Polygons.Add(polygon);
                    }
                    handled = true;
                }
            }
            else
            {
                // No time tracking here: coordinates persist between calls, so once both are set
                // the position stays valid until StartDF clears it.
                if (stripnumber == 0)
                {
                    this.mCurrentLocation.Lat = (double)omc.ChannelDataSource.GetValueAt(t);
                }
                else if (stripnumber == 1)
                {
                    this.mCurrentLocation.Lng = (double)omc.ChannelDataSource.GetValueAt(t);
                }
                else if (stripnumber == 2)
                {
                    this.mLatitudeErrorMeters = omc.ChannelDataSource.GetValueAt(t);
                }
                else if (stripnumber == 3)
                {
                    this.mLongitudeErrorMeters = omc.ChannelDataSource.GetValueAt(t);
                }

                if (!IsCurrentLocationValid())
                    return false;

                this.RecomputeErrorBounds();
                mOverlay.Markers.Clear();
                GMapMarkerCross cross = new GMapMarkerCross(this.mCurrentLocation);
                cross.Pen = new Pen(MainPort.Strips[0].DrawingParameters.FGColor, 2.0f);
                mOverlay.Markers.Add(cross);
                lock (this.mOverlay.Polygons)
                {
                    mOverlay.Polygons.Clear();
                    GMapPolygon polygon = new GMapPolygon(this.errorBounds, "error");
                    mOverlay.Polygons.Add(polygon);
                }
                handled = true;
            }
            return handled;
        }
            
        private bool IsCurrentLocationValid()
        {
            return Double.IsNaN(this.mCurrentLocation.Lat) == false && Double.IsNaN(this.mCurrentLocation.Lng) == false;
        }

        /// <summary>
        /// Builds a 32-point ellipse around the current position at the current zoom. Each radius
        /// is half the error in meters divided by the meters per pixel, so a 20 m latitude error at
        /// 0.5 m per pixel gives 20 pixels; pixels are cut to whole numbers before converting back
        /// to latitude and longitude.
        /// </summary>
        private void RecomputeErrorBounds()
        {
            errorBounds.Clear();
            GPoint pixel = mMap.MapProvider.Projection.FromLatLngToPixel(this.mCurrentLocation, (int)mMap.Zoom);
            double groundResolution = mMap.MapProvider.Projection.GetGroundResolution((int)mMap.Zoom, this.mCurrentLocation.Lat);
            double latPixelError = (mLatitudeErrorMeters / 2) / groundResolution, lonPixelError = (mLongitudeErrorMeters / 2) / groundResolution;
            for (double theta = 0; theta < 2 * Math.PI; theta += 2 * Math.PI / 32)
            {
                this.errorBounds.Add(mMap.MapProvider.Projection.FromPixelToLatLng((int)(pixel.X + lonPixelError * Math.Sin(theta)), (int)(pixel.Y + latPixelError * Math.Cos(theta)), (int)mMap.Zoom));
            }
        }

        /// <summary>
        /// This can get called independently of any other events, like when putting a new DS in
        /// a viewer, so let's not do anything to related data structures
        /// </summary>
        public override void DoLayout()
        {
            // Layout can run before the band is fully placed, so missing axes, plot area or
            // parents end it early.
            if (ThisTimeAxis == null || BandYAxis == null || this.BandPlotArea == null ||
                this.BandPlotArea.Parent == null ||
                ThisTimeAxis.Parent == null)
                return;

            this.BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
            YReadoutsPanel.BackColor = DrawingParameters.BackgroundColor;
            YReadoutsPanel.Name = "Band Readouts";

            mGridColor = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, 0.2);

            System.Drawing.Point o = this.BandPlotArea.Parent.PointToScreen(this.BandPlotArea.Location);
            System.Drawing.Point bo = BandYAxis.Parent.PointToScreen(BandYAxis.Location);
            mYAxisPositionOffset.X = o.X - bo.X;
            mYAxisPositionOffset.Y = o.Y - bo.Y;
        }

        /// <summary>
        /// Nothing to draw here; the hosted map control paints the plot area.
        /// </summary>
        public override void DoPaint(PaintEventArgs inArgs)
        {
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Application.Idle is a static event, so the handler is removed before disposal to
            // stop it reaching this band afterward.
            Application.Idle -= Application_Idle;
            ClearAllChannelStuff();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Builds the left panel with the options button, readouts and Y axis, and the right panel
        /// holding the plot area. The context menu gets five fixed items, the count HookInputCDSs
        /// keeps before adding channel toggles.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.readoutAndButtonPanel = new System.Windows.Forms.Panel();
            this.splitButton1 = new SplitButton();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.maximizeBandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.linkYZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getYMarkersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plotFocusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.YReadoutsPanel = new TextPanel();
            this.sampleValueAxis1 = new SampleValueAxis();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.bandPlotArea1 = new BandPlotArea();
            this.leftPanel.SuspendLayout();
            this.readoutAndButtonPanel.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.rightPanel.SuspendLayout();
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
            // POPlotMap
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.rightPanel);
            this.Controls.Add(this.leftPanel);
            this.Name = "POPlotCurveHWAcc";
            this.Size = new System.Drawing.Size(733, 341);
            this.leftPanel.ResumeLayout(false);
            this.readoutAndButtonPanel.ResumeLayout(false);
            this.readoutAndButtonPanel.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel leftPanel;
        private System.Windows.Forms.Panel readoutAndButtonPanel;
        private TextPanel YReadoutsPanel;
        private SampleValueAxis sampleValueAxis1;
        private System.Windows.Forms.Panel rightPanel;
        private BandPlotArea bandPlotArea1;
        private SplitButton splitButton1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem maximizeBandToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem linkYZoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayYMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem getYMarkersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem plotFocusToolStripMenuItem;
    }
}

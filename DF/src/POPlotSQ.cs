/*
 * Shows signal-quality readings for one chosen input channel: a plot area, percent-complete bars
 * for baseline and signal, and radial gauges for baseline noise, line or clipping interference and
 * estimated SNR. Data blocks reach HandleDataReady and are filtered to the selected sensor and the
 * visible time window. In chart plotter mode they are appended to one shared SQ processor under a
 * lock. When the processor reports new results, UpdateValues redraws the bars and gauges and
 * smooths live needle moves. FinalInit creates the processor, and StartDF, StopDF and sensor
 * changes each flush it and reset the display immediately.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DF.SignalCache;
using Utilities;
using NationalInstruments.DAQmx;
using Base;

namespace DF
{
    /// <summary>
    /// The attribute lets the control be placed from the designer toolbox.
    /// </summary>
    [ToolboxItem(true), CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class POPlotSQ : PipelineOutputBase
    {
        #region Fields (5)

        /// <summary>
        /// This is the same text that ToString puts before the instance number.
        /// </summary>
        public const string ksPOPlotSQ = "POPlotSQ";

        /// <summary>
        /// This is the name of the single main port that CommonInit creates, and that port takes
        /// time-series channels.
        /// </summary>
        public const string ksPlotTimeSeries = "Time Series";
        /// <summary>
        /// The logger is static, so every instance shares it. StartDF turns its buffering on and
        /// StopDF turns it off.
        /// </summary>
        private static Logger logger = new Logger("PlottingControl");

        /// <summary>
        /// This flag is set by a left-button move and cleared by the first move with no button
        /// pressed. It only drives the cursor shape.
        /// </summary>
        private bool inDrag;

        /// <summary>
        /// This holds the position where the current drag began.
        /// </summary>
        private Point lastMousePos = new Point();
        /// <summary>
        /// This stays null until FinalInit runs, and the selection handler checks for that.
        /// HandleDataReady also uses it as the lock object around appends.
        /// </summary>
        private SQ.SQProcessor mSqProcessor;
        /// <summary>
        /// Incoming blocks are compared to this by reference. SetupChannelList sets it, and so does
        /// a change in the sensor combo box.
        /// </summary>
        private InputBlockChannel selectedChannel;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This area fills the control and is exposed through both BandPlotArea and
        /// MarkerTailSurface.
        /// </summary>
        private BandPlotArea bandPlotArea1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// The two bars show the processor's percent-complete values as truncated integers.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBarBaseline;
        private System.Windows.Forms.ProgressBar progressBarSignal;
        /// <summary>
        /// Each gauge keeps its needle at Scales[0].Markers[0], and UpdateValues and SetSNR reach
        /// it by that path. The SNR gauge has a second scale with its own needle.
        /// </summary>
        private Infragistics.Win.UltraWinGauge.UltraGauge ultraGaugeBaseline;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private Infragistics.Win.UltraWinGauge.UltraGauge ultraGaugeSNR;
        private System.Windows.Forms.Label label6;
        private Infragistics.Win.UltraWinGauge.UltraGauge ultraGaugeLineNoise;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Its items are the InputBlockChannel objects, one for each strip of the main port, listed
        /// in strip order.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxChanSelector;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Only the controls and the port are set up here. The processor is created later, in
        /// FinalInit.
        /// </summary>
        public POPlotSQ()
        {
            this.CommonInit();
        }

        #endregion Constructors

        #region Properties (1)

        public BandPlotArea BandPlotArea
        {
            get
            {
                return bandPlotArea1;
            }
        }

        /// <summary>
        /// Marker tails are drawn on the plot area rather than on the whole band.
        /// </summary>
        public override Control MarkerTailSurface
        {
            get
            {
                return this.BandPlotArea;
            }
        }

        #endregion Properties

        #region Public Instance Methods (18)

        /// <summary>
        /// All copying is left to the base clone, and no field of this class is set on the copy
        /// here.
        /// </summary>
        public override object Clone()
        {
            POPlotSQ rval = (POPlotSQ)base.Clone();
            return rval;
        }

        public override string ToString()
        {
            return "POPlotSQ." + InstanceNumber.ToString();
        }

        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }

        public override void ClearAllChannelStuff()
        {
            base.ClearAllChannelStuff();
        }

        /// <summary>
        /// This returns early until the time axis, the plot area and both of their parents exist.
        /// After that it only refreshes the plot area's background colour.
        /// </summary>
        public override void DoLayout()
        {
            if (null == ThisTimeAxis || null == this.BandPlotArea || null == this.BandPlotArea.Parent ||
                null == this.ThisTimeAxis.Parent)
            {
                return;
            }
            this.BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
        }

        /// <summary>
        /// Nothing is drawn here.
        /// </summary>
        public override void DoPaint(PaintEventArgs inArgs)
        {
        }

        /// <summary>
        /// This undoes the hooking that PrepForRun does through HookInputCDSs.
        /// </summary>
        public override void DoneWithBand()
        {
            UnhookFromCDSs();
        }

        /// <summary>
        /// Order matters here: the Y axis and styles come first, then the processor, then layout
        /// and data loading, and the restored parameters are applied last.
        /// </summary>
        public override void FinalInit()
        {
            SetupYAxis();

            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,
                     true);
            this.BandPlotArea.ParentBand = this;
            this.BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
            this.BandPlotArea.Dock = DockStyle.Fill;
            // The processor must exist before PrepForRun fills the channel list, because selection
            // changes use it.
            mSqProcessor = new SQ.SQProcessor();
            DoLayout();
            // LoadAllData reads MainPort.Strips[0], so the port needs at least one strip by this
            // point.
            LoadAllData();
            if (RestoredParameterStream != null)
            {
                DeserializeParameters(RestoredParameterStream);
            }
        }

        /// <summary>
        /// The input sources are hooked before the sensor list is built. Building the list selects
        /// index 0, and that change flushes the processor through the combo box handler.
        /// </summary>
        public override void PrepForRun()
        {
            base.PrepForRun();

            HookInputCDSs();
            SetupChannelList();
            
            InitializeGraphics();
        }

        public override void StartDF()
        {
            logger.UseBuffering = true;
            // Flushing at start discards samples from before the run, and the immediate update
            // resets the gauges without smoothing toward stale values.
            this.mSqProcessor.Flush();
            this.UpdateValues(true);
            base.StartDF();
        }

        public override void StopDF()
        {
            logger.UseBuffering = false;
            // Flushing at stop clears the processor, and the immediate update resets the gauges to
            // match.
            this.mSqProcessor.Flush();
            this.UpdateValues(true);
            base.StopDF();
        }

        public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
        {
            // The axis window and zoom are captured before the base call changes them, so data is
            // reloaded using the previous values.
            Utilities.SampleTime leftTimeOrig = ThisTimeAxis.LeftTime;
            Utilities.SampleTime rightTimeOrig = ThisTimeAxis.RightTime;
            int zoomFactor = ThisTimeAxis.DataZoomFactor;
            base.TimeAxisChanged(e);
            LoadAllData(leftTimeOrig, rightTimeOrig, zoomFactor);
        }

        #endregion Public Instance Methods

        #region Protected Instance Methods (5)

        protected override void Dispose(bool disposing)
        {
            // Channel state is cleared before components are disposed, in both the disposing and
            // finalizer paths.
            ClearAllChannelStuff();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of the checks is disposed area, disabled channel, missing block, other sensor,
        /// and then blocks outside the window. Only then does chart plotter mode append to the
        /// processor.
        /// </summary>
        protected override void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
        {
            base.HandleDataReady(e, cds, du);

            // Blocks can still arrive after the plot area has been disposed, and this return drops
            // them.
            if (this.BandPlotArea.IsDisposed)
                return;

            if (false == e.mChannel.Enabled)
                return;

            if (null == e.mCe)
                return;

            // The block's integer bounds are wrapped as SQUtilities.SampleTime values, and these
            // are passed to AppendValues.
            SQUtilities.SampleTime t1 = new SQUtilities.SampleTime(e.mCe.T1.mInt);
            SQUtilities.SampleTime t2 = new SQUtilities.SampleTime(e.mCe.T2.mInt);

            // Only the channel chosen in the sensor combo box feeds the processor. Blocks from
            // other channels are ignored.
            if ((object)e.mCe.Channel.OriginChannel != (object)this.selectedChannel)
                return;

            InputBlockChannel ibc = e.mChannel.OriginChannel as InputBlockChannel;
            // This factor converts channel sample indices to the global time axis. For example,
            // 500 Hz on a 1000 Hz controller gives 0.5, so sample 2000 maps to axis time 4000.
            double perChanNormFactor = ibc.PerChannelSampleRate / DFController.Get().SampleRate;

            // Blocks lying entirely outside the visible time window are skipped.
            if (e.mT1 / perChanNormFactor >= ThisTimeAxis.RightTime)
                return;

            // This mirrors the right-edge check. For example, with LeftTime at 1000 and a factor
            // of 0.5, a block ending at mT2 = 500 maps to 1000 and is skipped.
            if (e.mT2 / perChanNormFactor <= ThisTimeAxis.LeftTime)
                return;
            
            OMStrip strip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, du);

            // Samples are fed to the processor only in chart plotter mode. In any other mode this
            // handler only runs the base handling.
            if (DFController.Get().ChartPlotterMode)
            {
                #region Lock my processor, and append values to it

                // dirtied keeps the value AppendValues returns. It stays false if the append never
                // runs.
                bool dirtied = false;
                bool lockTaken = false;
                SQ.SQProcessor sqproc = null;
                try
                {
                    // The processor is captured into a local before locking, so Exit releases the
                    // same object that Enter locked, even if the field is reassigned meanwhile.
                    Monitor.Enter((sqproc = this.mSqProcessor), ref lockTaken);
                    if (e.mCe != null)
                    {
                        // The channel's input range is divided by the external gain so that limits
                        // refer to the sensor side. For example, a range of ±10 V with a gain of
                        // 1000 gives ±0.01 V.
                        double maxVoltage = ((AnalogInputBlockChannel)e.mCe.Channel.OriginChannel).RangeMax / ((AnalogInputBlockChannel)e.mCe.Channel.OriginChannel).ExternalGain;
                        double minVoltage = ((AnalogInputBlockChannel)e.mCe.Channel.OriginChannel).RangeMin / ((AnalogInputBlockChannel)e.mCe.Channel.OriginChannel).ExternalGain;
                        dirtied = this.mSqProcessor.AppendValues(e.mCe.Data, ibc.PerChannelSampleRate, maxVoltage, minVoltage, t1, t2);
                    }
                }
                finally
                {
                    // The lock is released only if Enter really took it, so an exception thrown
                    // before the lock was taken does not cause a release of a lock that was never
                    // held.
                    if (lockTaken) Monitor.Exit(sqproc);
                }
                #endregion

                // Gauges are only refreshed when the processor reports new results, and a live
                // refresh is smoothed rather than immediate.
                if (dirtied)
                {
                    // A live update is smoothed. Flushes elsewhere pass true instead, so the
                    // needles jump straight to the new value.
                    UpdateValues(false);
                }
            }
        }

        /// <summary>
        /// For example, a zoom factor of 10 on a 500 Hz channel with a 1000 Hz controller gives 10
        /// × 0.5 = 5 points. A zoom of 1 gives 0.5, which is raised to 1.
        /// </summary>
        protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
        {
            base.HandleTimeAvailable(e, cds);

            InputBlockChannel ibc = e.mChannel.OriginChannel as InputBlockChannel;
            // The number of points to load is scaled by the channel's rate ratio and is never less
            // than 1, so a slow channel at low zoom still loads data.
            int numPtsToLoad = (int)Math.Max(this.ThisTimeAxis.DataZoomFactor * (ibc.PerChannelSampleRate / DFController.Get().SampleRate), 1d);
            // Every data user of the source is asked for the same range and point count.
            foreach (DataUser du in cds.DataUsers)
            {
                du.LoadData(e.mChannel, e.mT1, e.mT2, numPtsToLoad);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        #endregion Protected Instance Methods

        #region Private Instance Methods (9)

        /// <summary>
        /// The controls are built first, because the port, the mouse hook and the SNR needle setup
        /// all touch those controls.
        /// </summary>
        private void CommonInit()
        {
            InitializeComponent();
            
            // The main port is added to PortList. SetupChannelList and LoadAllData later read its
            // strips.
            MainPort = new POPort(ksPlotTimeSeries, EDFChannelDataType.eTimeSeries, 32, 0);
            PortList.Add(MainPort);
            MinHeight = 30;
            this.ShowMarkersGradient = true;
            // The band has no Y axis of its own.
            this.BandYAxis = null;
            // Mouse moves over the plot area drive the drag cursor handling below.
            this.BandPlotArea.MouseMove += new MouseEventHandler(this.POPlot3Axis_MouseMove);

            // Turn off the needle of the right-hand scale on the SNR gauge.
            Infragistics.UltraGauge.Resources.RadialGauge rgl = (Infragistics.UltraGauge.Resources.RadialGauge)this.ultraGaugeSNR.Gauges[0];
            ((Infragistics.UltraGauge.Resources.GaugeMarker)(rgl.Scales[1].Markers[0])).Visible = false;
        }

        /// <summary>
        /// lastMousePos is recorded at drag start but is not read again in this class.
        /// </summary>
        private void POPlot3Axis_MouseMove(object sender, MouseEventArgs e)
        {
            // A left-button move starts a drag and records the position. Releasing the button ends
            // the drag on the next move. Holding Control keeps the normal cursor.
            if (!inDrag && e.Button == MouseButtons.Left)
            {
                inDrag = true;
                if (Control.ModifierKeys != Keys.Control)
                {
                    this.Cursor = Cursors.SizeAll;
                }
                lastMousePos = e.Location;
                return;
            }
            if (inDrag && e.Button == MouseButtons.None)
            {
                inDrag = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Rebuilding the list on each PrepForRun keeps it in line with the port's current strips,
        /// and the first strip becomes the selected sensor.
        /// </summary>
        private void SetupChannelList()
        {
            this.comboBoxChanSelector.Items.Clear();
            foreach (OMStrip strip in this.MainPort.Strips)
            {
                // Each strip is mapped to its output channel, and the origin of that channel
                // becomes the combo box item.
                OutputManagerChannel channel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                InputBlockChannel ibc = channel.OriginChannel as InputBlockChannel;
                this.comboBoxChanSelector.Items.Add(ibc);
            }
            // With no strips the list stays empty and selectedChannel keeps its previous value.
            if (this.comboBoxChanSelector.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which sets selectedChannel and
                // flushes once the processor exists. The next line then assigns the same channel
                // directly.
                this.comboBoxChanSelector.SelectedIndex = 0;
                this.selectedChannel = this.comboBoxChanSelector.Items[0] as InputBlockChannel;
            }
        }

        /// <summary>
        /// Each change resets the bars and needles immediately, so a reading from the old sensor is
        /// never blended with one from the new sensor.
        /// </summary>
        private void comboBoxChanSelector_SelectedIndexChanged( object sender, EventArgs e )
        {
            // Setting SelectedIndex in SetupChannelList raises this event. The processor only
            // exists after FinalInit, so this guard skips selection changes made before then.
            if (null != this.mSqProcessor)
            {
                this.selectedChannel = this.comboBoxChanSelector.SelectedItem as InputBlockChannel;
                
                // The processor is flushed so that samples from the previously selected sensor are
                // not mixed into the new sensor's statistics.
                this.mSqProcessor.Flush();
                this.UpdateValues( true );
            }
        }

        /// <summary>
        /// The plot area fills the control, and a three-column table lays out rows for the sensor
        /// selector, the baseline and signal bars, the gauge captions and the gauges. The
        /// line-noise gauge is green from 0 to 2 and red from 2 to 10. The baseline gauge runs from
        /// 0 to 40 and is green up to 15, orange up to 20 and red above. The SNR gauge carries a
        /// fine scale from 0 to 2 and a coarse scale from 0 to 100.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( POPlotSQ ) );
            this.bandPlotArea1 = new DF.BandPlotArea();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.ultraGaugeLineNoise = new Infragistics.Win.UltraWinGauge.UltraGauge();
            this.ultraGaugeSNR = new Infragistics.Win.UltraWinGauge.UltraGauge();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.progressBarBaseline = new System.Windows.Forms.ProgressBar();
            this.progressBarSignal = new System.Windows.Forms.ProgressBar();
            this.label4 = new System.Windows.Forms.Label();
            this.ultraGaugeBaseline = new Infragistics.Win.UltraWinGauge.UltraGauge();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxChanSelector = new System.Windows.Forms.ComboBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // bandPlotArea1
            // 
            this.bandPlotArea1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bandPlotArea1.InstanceName = "BI2";
            this.bandPlotArea1.Location = new System.Drawing.Point( 0, 0 );
            this.bandPlotArea1.Name = "bandPlotArea1";
            this.bandPlotArea1.ParentBand = null;
            this.bandPlotArea1.Size = new System.Drawing.Size( 721, 242 );
            this.bandPlotArea1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 33.33333F ) );
            this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 33.33334F ) );
            this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 33.33334F ) );
            this.tableLayoutPanel1.Controls.Add( this.ultraGaugeLineNoise, 1, 4 );
            this.tableLayoutPanel1.Controls.Add( this.ultraGaugeSNR );
            this.tableLayoutPanel1.Controls.Add( this.label6, 2, 3 );
            this.tableLayoutPanel1.Controls.Add( this.label5, 1, 3 );
            this.tableLayoutPanel1.Controls.Add( this.label2, 0, 1 );
            this.tableLayoutPanel1.Controls.Add( this.label3, 0, 2 );
            this.tableLayoutPanel1.Controls.Add( this.progressBarBaseline, 1, 1 );
            this.tableLayoutPanel1.Controls.Add( this.progressBarSignal, 1, 2 );
            this.tableLayoutPanel1.Controls.Add( this.label4, 0, 3 );
            this.tableLayoutPanel1.Controls.Add( this.ultraGaugeBaseline, 0, 4 );
            this.tableLayoutPanel1.Controls.Add( this.label1, 0, 0 );
            this.tableLayoutPanel1.Controls.Add( this.comboBoxChanSelector, 1, 0 );
            this.tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 24F ) );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
            this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
            this.tableLayoutPanel1.Size = new System.Drawing.Size( 721, 285 );
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // ultraGaugeLineNoise
            // 
            this.ultraGaugeLineNoise.Dock = System.Windows.Forms.DockStyle.Fill;
            Infragistics.UltraGauge.Resources.RadialGauge radialGauge1 = new Infragistics.UltraGauge.Resources.RadialGauge();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement1 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement1.Color = System.Drawing.Color.White;
            radialGauge1.Dial.BrushElements.Add( solidFillBrushElement1 );
            radialGauge1.Dial.StartAngle = 180D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement2 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement2.Color = System.Drawing.Color.Black;
            radialGauge1.Dial.StrokeElement.BrushElements.Add( solidFillBrushElement2 );
            radialGauge1.Dial.StrokeElement.Thickness = 2D;
            Infragistics.UltraGauge.Resources.RadialGaugeScale radialGaugeScale1 = new Infragistics.UltraGauge.Resources.RadialGaugeScale();
            Infragistics.UltraGauge.Resources.NumericAxis numericAxis1 = new Infragistics.UltraGauge.Resources.NumericAxis();
            radialGaugeScale1.Axes.Add( numericAxis1 );
            radialGaugeScale1.EndAngle = 360D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement3 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement3.Color = System.Drawing.Color.Black;
            radialGaugeScale1.Labels.BrushElements.Add( solidFillBrushElement3 );
            radialGaugeScale1.Labels.Extent = 76D;
            radialGaugeScale1.Labels.Frequency = 2D;
            radialGaugeScale1.Labels.Orientation = Infragistics.UltraGauge.Resources.RadialLabelOrientation.Horizontal;
            radialGaugeScale1.Labels.Shadow.Depth = 1;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement4 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement4.Color = System.Drawing.Color.Black;
            radialGaugeScale1.MajorTickmarks.BrushElements.Add( solidFillBrushElement4 );
            radialGaugeScale1.MajorTickmarks.Frequency = 2D;
            radialGaugeScale1.MajorTickmarks.StrokeElement.Color = System.Drawing.Color.Black;
            Infragistics.UltraGauge.Resources.RadialGaugeNeedle radialGaugeNeedle1 = new Infragistics.UltraGauge.Resources.RadialGaugeNeedle();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement5 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement5.Color = System.Drawing.Color.Black;
            radialGaugeNeedle1.Anchor.BrushElements.Add( solidFillBrushElement5 );
            radialGaugeNeedle1.Anchor.Radius = 5D;
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement1 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement1)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement1.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement1)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement1.FocusScales" )));
            radialGradientBrushElement1.SurroundColor = System.Drawing.Color.Transparent;
            radialGaugeNeedle1.BackAnchor.BrushElements.Add( radialGradientBrushElement1 );
            radialGaugeNeedle1.BackAnchor.Radius = 20D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement6 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement6.Color = System.Drawing.Color.Black;
            radialGaugeNeedle1.BrushElements.Add( solidFillBrushElement6 );
            radialGaugeNeedle1.EndExtent = 75D;
            radialGaugeNeedle1.MidExtent = 60D;
            radialGaugeNeedle1.MidWidth = 5D;
            radialGaugeNeedle1.Precision = ((object)(0D));
            radialGaugeNeedle1.StartWidth = 5D;
            radialGaugeNeedle1.Value = ((object)(0D));
            radialGaugeScale1.Markers.Add( radialGaugeNeedle1 );
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement7 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement7.Color = System.Drawing.Color.Black;
            radialGaugeScale1.MinorTickmarks.StrokeElement.BrushElements.Add( solidFillBrushElement7 );
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement2 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement2)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement2.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement2)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement2.FocusScales" )));
            radialGradientBrushElement2.SurroundColor = System.Drawing.Color.Lime;
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange1 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            radialGaugeRange1.BrushElements.Add( radialGradientBrushElement2 );
            radialGaugeRange1.EndValue = ((object)(2D));
            radialGaugeRange1.InnerExtentEnd = 0D;
            radialGaugeRange1.InnerExtentStart = 0D;
            radialGaugeRange1.Shadow.Depth = 70;
            radialGaugeRange1.StartValue = ((object)(0D));
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement1 = new Infragistics.UltraGauge.Resources.StrokeElement();
            strokeElement1.Thickness = 0D;
            radialGaugeRange1.StrokeElement = strokeElement1;
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement3 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement3)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement3.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement3)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement3.FocusScales" )));
            radialGradientBrushElement3.SurroundColor = System.Drawing.Color.Red;
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange2 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            radialGaugeRange2.BrushElements.Add( radialGradientBrushElement3 );
            radialGaugeRange2.EndValue = ((object)(10D));
            radialGaugeRange2.InnerExtentEnd = 0D;
            radialGaugeRange2.InnerExtentStart = 0D;
            radialGaugeRange2.StartValue = ((object)(2D));
            radialGaugeScale1.Ranges.Add( radialGaugeRange1 );
            radialGaugeScale1.Ranges.Add( radialGaugeRange2 );
            radialGaugeScale1.StartAngle = 180D;
            radialGauge1.Scales.Add( radialGaugeScale1 );
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement2 = new Infragistics.UltraGauge.Resources.StrokeElement();
            strokeElement2.Thickness = 0D;
            radialGauge1.StrokeElement = strokeElement2;
            this.ultraGaugeLineNoise.Gauges.Add( radialGauge1 );
            this.ultraGaugeLineNoise.Location = new System.Drawing.Point( 243, 87 );
            this.ultraGaugeLineNoise.Name = "ultraGaugeLineNoise";
            this.ultraGaugeLineNoise.Size = new System.Drawing.Size( 234, 195 );
            this.ultraGaugeLineNoise.TabIndex = 19;
            // 
            // ultraGaugeSNR
            // 
            this.ultraGaugeSNR.Dock = System.Windows.Forms.DockStyle.Fill;
            Infragistics.UltraGauge.Resources.RadialGauge radialGauge2 = new Infragistics.UltraGauge.Resources.RadialGauge();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement8 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement8.Color = System.Drawing.Color.White;
            radialGauge2.Dial.BrushElements.Add( solidFillBrushElement8 );
            radialGauge2.Dial.StartAngle = 180D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement9 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement9.Color = System.Drawing.Color.Black;
            radialGauge2.Dial.StrokeElement.BrushElements.Add( solidFillBrushElement9 );
            radialGauge2.Dial.StrokeElement.Thickness = 2D;
            Infragistics.UltraGauge.Resources.RadialGaugeScale radialGaugeScale2 = new Infragistics.UltraGauge.Resources.RadialGaugeScale();
            Infragistics.UltraGauge.Resources.NumericAxis numericAxis2 = new Infragistics.UltraGauge.Resources.NumericAxis();
            numericAxis2.EndValue = 2D;
            radialGaugeScale2.Axes.Add( numericAxis2 );
            radialGaugeScale2.EndAngle = 270D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement10 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement10.Color = System.Drawing.Color.Black;
            radialGaugeScale2.Labels.BrushElements.Add( solidFillBrushElement10 );
            radialGaugeScale2.Labels.Extent = 76D;
            radialGaugeScale2.Labels.FormatString = "<DATA_VALUE:0.0>";
            radialGaugeScale2.Labels.Frequency = 0.5D;
            radialGaugeScale2.Labels.Orientation = Infragistics.UltraGauge.Resources.RadialLabelOrientation.Horizontal;
            radialGaugeScale2.Labels.Shadow.Depth = 1;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement11 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement11.Color = System.Drawing.Color.Black;
            radialGaugeScale2.MajorTickmarks.BrushElements.Add( solidFillBrushElement11 );
            radialGaugeScale2.MajorTickmarks.Frequency = 0.5D;
            radialGaugeScale2.MajorTickmarks.StrokeElement.Color = System.Drawing.Color.Black;
            Infragistics.UltraGauge.Resources.RadialGaugeNeedle radialGaugeNeedle2 = new Infragistics.UltraGauge.Resources.RadialGaugeNeedle();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement12 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement12.Color = System.Drawing.Color.Black;
            radialGaugeNeedle2.Anchor.BrushElements.Add( solidFillBrushElement12 );
            radialGaugeNeedle2.Anchor.Radius = 5D;
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement4 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement4)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement4.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement4)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement4.FocusScales" )));
            radialGradientBrushElement4.SurroundColor = System.Drawing.Color.Transparent;
            radialGaugeNeedle2.BackAnchor.BrushElements.Add( radialGradientBrushElement4 );
            radialGaugeNeedle2.BackAnchor.Radius = 20D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement13 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement13.Color = System.Drawing.Color.Black;
            radialGaugeNeedle2.BrushElements.Add( solidFillBrushElement13 );
            radialGaugeNeedle2.EndExtent = 75D;
            radialGaugeNeedle2.MidExtent = 60D;
            radialGaugeNeedle2.MidWidth = 5D;
            radialGaugeNeedle2.Precision = ((object)(0D));
            radialGaugeNeedle2.StartWidth = 5D;
            radialGaugeNeedle2.Value = ((object)(0D));
            radialGaugeScale2.Markers.Add( radialGaugeNeedle2 );
            radialGaugeScale2.MinorTickmarks.Frequency = 0D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement14 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement14.Color = System.Drawing.Color.Black;
            radialGaugeScale2.MinorTickmarks.StrokeElement.BrushElements.Add( solidFillBrushElement14 );
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement5 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement5)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement5.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement5)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement5.FocusScales" )));
            radialGradientBrushElement5.SurroundColor = System.Drawing.Color.Lime;
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange3 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            radialGaugeRange3.BrushElements.Add( radialGradientBrushElement5 );
            radialGaugeRange3.EndValue = ((object)(4D));
            radialGaugeRange3.InnerExtentEnd = 0D;
            radialGaugeRange3.InnerExtentStart = 0D;
            radialGaugeRange3.Shadow.Depth = 70;
            radialGaugeRange3.StartValue = ((object)(1.2));
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement3 = new Infragistics.UltraGauge.Resources.StrokeElement();
            strokeElement3.Thickness = 0D;
            radialGaugeRange3.StrokeElement = strokeElement3;
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement6 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement6)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement6.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement6)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement6.FocusScales" )));
            radialGradientBrushElement6.SurroundColor = System.Drawing.Color.Red;
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange4 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            radialGaugeRange4.BrushElements.Add( radialGradientBrushElement6 );
            radialGaugeRange4.EndValue = ((object)(1.2));
            radialGaugeRange4.InnerExtentEnd = 0D;
            radialGaugeRange4.InnerExtentStart = 0D;
            radialGaugeRange4.StartValue = ((object)(0D));
            radialGaugeScale2.Ranges.Add( radialGaugeRange3 );
            radialGaugeScale2.Ranges.Add( radialGaugeRange4 );
            radialGaugeScale2.StartAngle = 180D;
            Infragistics.UltraGauge.Resources.RadialGaugeScale radialGaugeScale3 = new Infragistics.UltraGauge.Resources.RadialGaugeScale();
            Infragistics.UltraGauge.Resources.NumericAxis numericAxis3 = new Infragistics.UltraGauge.Resources.NumericAxis();
            numericAxis3.EndValue = 100D;
            numericAxis3.TickmarkInterval = 10D;
            radialGaugeScale3.Axes.Add( numericAxis3 );
            radialGaugeScale3.EndAngle = 360D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement15 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement15.Color = System.Drawing.Color.Black;
            radialGaugeScale3.Labels.BrushElements.Add( solidFillBrushElement15 );
            radialGaugeScale3.Labels.Extent = 76D;
            radialGaugeScale3.Labels.Frequency = 2D;
            radialGaugeScale3.Labels.Orientation = Infragistics.UltraGauge.Resources.RadialLabelOrientation.Horizontal;
            radialGaugeScale3.Labels.PostInitial = 20D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement16 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement16.Color = System.Drawing.Color.Black;
            radialGaugeScale3.MajorTickmarks.BrushElements.Add( solidFillBrushElement16 );
            radialGaugeScale3.MajorTickmarks.Frequency = 2D;
            radialGaugeScale3.MajorTickmarks.StrokeElement.Color = System.Drawing.Color.Black;
            Infragistics.UltraGauge.Resources.RadialGaugeNeedle radialGaugeNeedle3 = new Infragistics.UltraGauge.Resources.RadialGaugeNeedle();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement17 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement17.Color = System.Drawing.Color.Black;
            radialGaugeNeedle3.Anchor.BrushElements.Add( solidFillBrushElement17 );
            radialGaugeNeedle3.Anchor.Radius = 5D;
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement7 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement7)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement7.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement7)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement7.FocusScales" )));
            radialGradientBrushElement7.SurroundColor = System.Drawing.Color.Transparent;
            radialGaugeNeedle3.BackAnchor.BrushElements.Add( radialGradientBrushElement7 );
            radialGaugeNeedle3.BackAnchor.Radius = 20D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement18 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement18.Color = System.Drawing.Color.Black;
            radialGaugeNeedle3.BrushElements.Add( solidFillBrushElement18 );
            radialGaugeNeedle3.EndExtent = 75D;
            radialGaugeNeedle3.MidExtent = 60D;
            radialGaugeNeedle3.MidWidth = 5D;
            radialGaugeNeedle3.Precision = ((object)(0D));
            radialGaugeNeedle3.StartWidth = 5D;
            radialGaugeNeedle3.Value = ((object)(0D));
            radialGaugeScale3.Markers.Add( radialGaugeNeedle3 );
            radialGaugeScale3.MinorTickmarks.Frequency = 0.5D;
            radialGaugeScale3.StartAngle = 270D;
            radialGauge2.Scales.Add( radialGaugeScale2 );
            radialGauge2.Scales.Add( radialGaugeScale3 );
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement4 = new Infragistics.UltraGauge.Resources.StrokeElement();
            strokeElement4.Thickness = 0D;
            radialGauge2.StrokeElement = strokeElement4;
            this.ultraGaugeSNR.Gauges.Add( radialGauge2 );
            this.ultraGaugeSNR.Location = new System.Drawing.Point( 483, 87 );
            this.ultraGaugeSNR.Name = "ultraGaugeSNR";
            this.ultraGaugeSNR.Size = new System.Drawing.Size( 235, 195 );
            this.ultraGaugeSNR.TabIndex = 18;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label6.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            this.label6.Location = new System.Drawing.Point( 483, 64 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 235, 20 );
            this.label6.TabIndex = 17;
            this.label6.Text = "Estimated SNR";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            this.label5.Location = new System.Drawing.Point( 243, 64 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 234, 20 );
            this.label5.TabIndex = 16;
            this.label5.Text = "Line or Clipping Interference";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point( 3, 24 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 234, 20 );
            this.label2.TabIndex = 1;
            this.label2.Text = "Baseline";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point( 3, 44 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 234, 20 );
            this.label3.TabIndex = 2;
            this.label3.Text = "Signal";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBarBaseline
            // 
            this.tableLayoutPanel1.SetColumnSpan( this.progressBarBaseline, 2 );
            this.progressBarBaseline.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBarBaseline.Location = new System.Drawing.Point( 243, 27 );
            this.progressBarBaseline.Name = "progressBarBaseline";
            this.progressBarBaseline.Size = new System.Drawing.Size( 475, 14 );
            this.progressBarBaseline.TabIndex = 5;
            // 
            // progressBarSignal
            // 
            this.tableLayoutPanel1.SetColumnSpan( this.progressBarSignal, 2 );
            this.progressBarSignal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBarSignal.Location = new System.Drawing.Point( 243, 47 );
            this.progressBarSignal.Name = "progressBarSignal";
            this.progressBarSignal.Size = new System.Drawing.Size( 475, 14 );
            this.progressBarSignal.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            this.label4.Location = new System.Drawing.Point( 3, 64 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 234, 20 );
            this.label4.TabIndex = 15;
            this.label4.Text = "Baseline Noise (uVrms)";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ultraGaugeBaseline
            // 
            this.ultraGaugeBaseline.Dock = System.Windows.Forms.DockStyle.Fill;
            Infragistics.UltraGauge.Resources.RadialGauge radialGauge3 = new Infragistics.UltraGauge.Resources.RadialGauge();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement19 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement19.Color = System.Drawing.Color.White;
            radialGauge3.Dial.BrushElements.Add( solidFillBrushElement19 );
            radialGauge3.Dial.StartAngle = 180D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement20 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement20.Color = System.Drawing.Color.Black;
            radialGauge3.Dial.StrokeElement.BrushElements.Add( solidFillBrushElement20 );
            radialGauge3.Dial.StrokeElement.Thickness = 2D;
            Infragistics.UltraGauge.Resources.RadialGaugeScale radialGaugeScale4 = new Infragistics.UltraGauge.Resources.RadialGaugeScale();
            Infragistics.UltraGauge.Resources.NumericAxis numericAxis4 = new Infragistics.UltraGauge.Resources.NumericAxis();
            numericAxis4.EndValue = 40D;
            radialGaugeScale4.Axes.Add( numericAxis4 );
            radialGaugeScale4.EndAngle = 360D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement21 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement21.Color = System.Drawing.Color.Black;
            radialGaugeScale4.Labels.BrushElements.Add( solidFillBrushElement21 );
            radialGaugeScale4.Labels.Extent = 76D;
            radialGaugeScale4.Labels.Frequency = 5D;
            radialGaugeScale4.Labels.Orientation = Infragistics.UltraGauge.Resources.RadialLabelOrientation.Horizontal;
            radialGaugeScale4.Labels.Shadow.Depth = 1;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement22 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement22.Color = System.Drawing.Color.Black;
            radialGaugeScale4.MajorTickmarks.BrushElements.Add( solidFillBrushElement22 );
            radialGaugeScale4.MajorTickmarks.Frequency = 10D;
            radialGaugeScale4.MajorTickmarks.StrokeElement.Color = System.Drawing.Color.Black;
            Infragistics.UltraGauge.Resources.RadialGaugeNeedle radialGaugeNeedle4 = new Infragistics.UltraGauge.Resources.RadialGaugeNeedle();
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement23 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement23.Color = System.Drawing.Color.Black;
            radialGaugeNeedle4.Anchor.BrushElements.Add( solidFillBrushElement23 );
            radialGaugeNeedle4.Anchor.Radius = 5D;
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement8 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement8)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement8.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement8)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement8.FocusScales" )));
            radialGradientBrushElement8.SurroundColor = System.Drawing.Color.Transparent;
            radialGaugeNeedle4.BackAnchor.BrushElements.Add( radialGradientBrushElement8 );
            radialGaugeNeedle4.BackAnchor.Radius = 20D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement24 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement24.Color = System.Drawing.Color.Black;
            radialGaugeNeedle4.BrushElements.Add( solidFillBrushElement24 );
            radialGaugeNeedle4.EndExtent = 75D;
            radialGaugeNeedle4.MidExtent = 60D;
            radialGaugeNeedle4.MidWidth = 5D;
            radialGaugeNeedle4.Precision = ((object)(0D));
            radialGaugeNeedle4.StartWidth = 5D;
            radialGaugeNeedle4.Value = ((object)(0D));
            radialGaugeScale4.Markers.Add( radialGaugeNeedle4 );
            radialGaugeScale4.MinorTickmarks.Frequency = 5D;
            Infragistics.UltraGauge.Resources.SolidFillBrushElement solidFillBrushElement25 = new Infragistics.UltraGauge.Resources.SolidFillBrushElement();
            solidFillBrushElement25.Color = System.Drawing.Color.Black;
            radialGaugeScale4.MinorTickmarks.StrokeElement.BrushElements.Add( solidFillBrushElement25 );
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement9 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement9)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement9.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement9)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement9.FocusScales" )));
            radialGradientBrushElement9.SurroundColor = System.Drawing.Color.Lime;
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange5 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            radialGaugeRange5.BrushElements.Add( radialGradientBrushElement9 );
            radialGaugeRange5.EndValue = ((object)(15D));
            radialGaugeRange5.InnerExtentEnd = 0D;
            radialGaugeRange5.InnerExtentStart = 0D;
            radialGaugeRange5.Shadow.Depth = 70;
            radialGaugeRange5.StartValue = ((object)(0D));
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement5 = new Infragistics.UltraGauge.Resources.StrokeElement();
            strokeElement5.Thickness = 0D;
            radialGaugeRange5.StrokeElement = strokeElement5;
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement10 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement10)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement10.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement10)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement10.FocusScales" )));
            radialGradientBrushElement10.SurroundColor = System.Drawing.Color.Orange;
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange6 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            radialGaugeRange6.BrushElements.Add( radialGradientBrushElement10 );
            radialGaugeRange6.EndValue = ((object)(20D));
            radialGaugeRange6.InnerExtentEnd = 0D;
            radialGaugeRange6.InnerExtentStart = 0D;
            radialGaugeRange6.StartValue = ((object)(15D));
            Infragistics.UltraGauge.Resources.RadialGradientBrushElement radialGradientBrushElement11 = new Infragistics.UltraGauge.Resources.RadialGradientBrushElement();
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement11)).CenterPoint = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement11.CenterPoint" )));
            ((Infragistics.UltraGauge.Resources.RadialGradientBrushElementBase)(radialGradientBrushElement11)).FocusScales = ((System.Drawing.PointF)(resources.GetObject( "radialGradientBrushElement11.FocusScales" )));
            radialGradientBrushElement11.SurroundColor = System.Drawing.Color.Red;
            Infragistics.UltraGauge.Resources.RadialGaugeRange radialGaugeRange7 = new Infragistics.UltraGauge.Resources.RadialGaugeRange();
            radialGaugeRange7.BrushElements.Add( radialGradientBrushElement11 );
            radialGaugeRange7.EndValue = ((object)(40D));
            radialGaugeRange7.InnerExtentEnd = 0D;
            radialGaugeRange7.InnerExtentStart = 0D;
            radialGaugeRange7.StartValue = ((object)(20D));
            radialGaugeScale4.Ranges.Add( radialGaugeRange5 );
            radialGaugeScale4.Ranges.Add( radialGaugeRange6 );
            radialGaugeScale4.Ranges.Add( radialGaugeRange7 );
            radialGaugeScale4.StartAngle = 180D;
            radialGauge3.Scales.Add( radialGaugeScale4 );
            Infragistics.UltraGauge.Resources.StrokeElement strokeElement6 = new Infragistics.UltraGauge.Resources.StrokeElement();
            strokeElement6.Thickness = 0D;
            radialGauge3.StrokeElement = strokeElement6;
            this.ultraGaugeBaseline.Gauges.Add( radialGauge3 );
            this.ultraGaugeBaseline.Location = new System.Drawing.Point( 3, 87 );
            this.ultraGaugeBaseline.Name = "ultraGaugeBaseline";
            this.ultraGaugeBaseline.Size = new System.Drawing.Size( 234, 195 );
            this.ultraGaugeBaseline.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point( 3, 0 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 234, 24 );
            this.label1.TabIndex = 20;
            this.label1.Text = "Sensor";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // comboBoxChanSelector
            // 
            this.tableLayoutPanel1.SetColumnSpan( this.comboBoxChanSelector, 2 );
            this.comboBoxChanSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxChanSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxChanSelector.FormattingEnabled = true;
            this.comboBoxChanSelector.Location = new System.Drawing.Point( 243, 3 );
            this.comboBoxChanSelector.Name = "comboBoxChanSelector";
            this.comboBoxChanSelector.Size = new System.Drawing.Size( 475, 21 );
            this.comboBoxChanSelector.TabIndex = 21;
            this.comboBoxChanSelector.SelectedIndexChanged += new System.EventHandler( this.comboBoxChanSelector_SelectedIndexChanged );
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = global::DF.Properties.Resources.evrelix_patented;
            this.pictureBox1.Location = new System.Drawing.Point( 243, 221 );
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size( 234, 18 );
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // POPlotSQ
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add( this.pictureBox1 );
            this.Controls.Add( this.tableLayoutPanel1 );
            this.Controls.Add( this.bandPlotArea1 );
            this.Name = "POPlotSQ";
            this.Size = new System.Drawing.Size( 721, 242 );
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout( false );

        }

        /// <summary>
        /// This always returns true, and PrepForRun ignores the result.
        /// </summary>
        private bool InitializeGraphics()
        {
            // This turns off double buffering for the plot area and makes it paint itself
            // opaquely.
            this.BandPlotArea.SetStyles(ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, false);
            this.BandPlotArea.SetStyles(ControlStyles.UserPaint | ControlStyles.Opaque, true);
            return true;
        }

        /// <summary>
        /// For example, a 500 Hz channel with a 1000 Hz controller gives a factor of 0.5. A zoom of
        /// 10 then becomes RoundI(5) = 5, and an axis window of 2000 to 4000 is requested as 1000
        /// to 2000.
        /// </summary>
        private void LoadAllData()
        {

            // Rates are taken from the first strip only. Axis times are multiplied into channel
            // sample units here, which is the reverse of the division in HandleDataReady.
            OutputManagerChannel channel = DFController.Get().DFOutputManagerBlock.GetChanForStrip(this.MainPort.Strips[0]);
            InputBlockChannel ibc = channel.OriginChannel as InputBlockChannel;
            double perChanNormFactor = ibc.PerChannelSampleRate / DFController.Get().SampleRate;
            // The zoom factor is rounded to an integer, so a product such as 0.4 may round down to
            // 0.
            int zoomFactor = Utilities.Utilities.RoundI(this.ThisTimeAxis.DataZoomFactor * perChanNormFactor);

            this.LoadAllData(this.ThisTimeAxis.LeftTime * perChanNormFactor, this.ThisTimeAxis.RightTime * perChanNormFactor, zoomFactor);
        }

        /// <summary>
        /// Updates the progress bars and gauges from the signal quality processor
        /// </summary>
        private void UpdateValues(bool immediate)
        {
            // The cast truncates the percentage, for example 99.7 becomes 99. The value must stay
            // within the progress bar's Minimum and Maximum.
            this.progressBarSignal.Value = (int)this.mSqProcessor.PercentSignalComplete;
            // Flushing is expected to bring both percentages back to their starting values, which
            // resets the bars along with the needles.
            this.progressBarBaseline.Value = (int)this.mSqProcessor.PercentBaselineComplete;

            // In an immediate update the needles take the clamped readings directly. For example,
            // a NoiseBaseline of 0.000012 V shows as 12 µV, which is in the green range. LineScore
            // is written without clamping.
            if (immediate)
            {
                ((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0])).Value = Utilities.Utilities.Clamp(this.mSqProcessor.NoiseBaseline * 1e6, 0, 40); // Microvolts
                ((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeLineNoise.Gauges[0])).Scales[0].Markers[0])).Value = this.mSqProcessor.LineScore;
                // SNR is clamped to the 0 to 100 range of the outer scale. SetSNR then picks which
                // of the two needles shows it.
                this.SetSNR(Utilities.Utilities.Clamp(this.mSqProcessor.SNR, 0, 100)); //dB
            }
            else
            {
                // The catch falls back to an immediate update, which does not enter this branch
                // again, so the recursion stops after one call.
                try
                {
                    // This is a live update, so each needle moves halfway toward the new reading
                    // to damp jitter. For example, an old value of 10 and a new value of 20 show
                    // 15. A steady input converges to its true value over a few updates.
                    double oldVal = Convert.ToDouble( (((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0]))).Value);
                    ((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0])).Value = 0.5 * oldVal + 0.5 * Utilities.Utilities.Clamp(this.mSqProcessor.NoiseBaseline * 1e6, 0, 40); // Microvolts
                    // The line-noise needle is blended the same way as the baseline needle but
                    // without clamping. SNR is not blended, so it always jumps to its clamped
                    // reading.
                    oldVal = Convert.ToDouble((((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeLineNoise.Gauges[0])).Scales[0].Markers[0]))).Value);
                    ((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeLineNoise.Gauges[0])).Scales[0].Markers[0])).Value = 0.5 * oldVal + 0.5 * this.mSqProcessor.LineScore;
                    this.SetSNR(Utilities.Utilities.Clamp(this.mSqProcessor.SNR, 0, 100));  //dB
                }
                catch
                {
                    // If reading the old needle value fails, for example because Value is not
                    // convertible to double, the needles are set directly to the new readings
                    // instead of being blended.
                    this.UpdateValues(true);
                }
            }

            // These thresholds of 15 and 20 match the green, orange and red ranges on the baseline
            // gauge. They are applied to the displayed value, which may be smoothed, so the anchor
            // colour always agrees with the needle position.
            if (Convert.ToDouble((((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0]))).Value) < 15)
                ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0])).BackAnchor.BrushElement).CenterColor = Color.Lime;
            else if (Convert.ToDouble((((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0]))).Value) < 20)
                ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)(((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0])).BackAnchor.BrushElement)).CenterColor = Color.Orange;
            else
                ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)(((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeBaseline.Gauges[0])).Scales[0].Markers[0])).BackAnchor.BrushElement)).CenterColor = Color.Red;

            // This threshold of 2 matches the green/red split of the line-noise gauge ranges.
            if (Convert.ToDouble((((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeLineNoise.Gauges[0])).Scales[0].Markers[0]))).Value) < 2)
                ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)(((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeLineNoise.Gauges[0])).Scales[0].Markers[0])).BackAnchor.BrushElement)).CenterColor = Color.Lime;
            else
                ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)(((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeLineNoise.Gauges[0])).Scales[0].Markers[0])).BackAnchor.BrushElement)).CenterColor = Color.Red;
        }

        /// <summary>
        /// Sets the SNR based on the value
        /// </summary>
        private void SetSNR(double value)
        {
            // The SNR gauge has two scales. Scale 0 runs from 0 to 2, with red below 1.2 and green
            // from 1.2 up. Scale 1 runs from 0 to 100 and starts at 270 degrees. Values under 2 go
            // on the fine scale and anything else goes on the coarse one. Only one needle is
            // visible at a time so the two readings never conflict.
            if (value < 2)
            {
                ((Infragistics.UltraGauge.Resources.RadialGaugeMarker)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[0].Markers[0])).Value = value;
                ((Infragistics.UltraGauge.Resources.RadialGaugeMarker)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[0].Markers[0])).Visible = true;
                ((Infragistics.UltraGauge.Resources.RadialGaugeMarker)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[1].Markers[0])).Visible = false;
                // This boundary matches the 1.2 split between the red and green ranges on scale 0.
                if (value < 1.2)
                    ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[0].Markers[0])).BackAnchor.BrushElement).CenterColor = Color.Red;
                else
                    ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)(((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[0].Markers[0])).BackAnchor.BrushElement)).CenterColor = Color.Lime;
            }
            else
            {
                ((Infragistics.UltraGauge.Resources.RadialGaugeMarker)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[1].Markers[0])).Value = value;
                ((Infragistics.UltraGauge.Resources.RadialGaugeMarker)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[0].Markers[0])).Visible = false;
                ((Infragistics.UltraGauge.Resources.RadialGaugeMarker)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[1].Markers[0])).Visible = true;
                ((Infragistics.UltraGauge.Resources.RadialGradientBrushElement)(((Infragistics.UltraGauge.Resources.RadialGaugeNeedle)(((Infragistics.UltraGauge.Resources.RadialGauge)(this.ultraGaugeSNR.Gauges[0])).Scales[1].Markers[0])).BackAnchor.BrushElement)).CenterColor = Color.Lime;
            }
        }

        #endregion Private Instance Methods
    }
}

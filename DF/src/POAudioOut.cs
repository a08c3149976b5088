/*
 * Plays one selected channel's samples through an audio device and shows the buffer size, volume
 * and dynamic-volume controls inside a pipeline output band. CommonInit builds a single AudioPort
 * as the main port and tries to open the DFAudioOutput. Any later member that uses the audio
 * output checks it for null first. PrepForRun fills the channel selector with one entry per strip
 * of that port, and StartDF and StopDF start and stop audio on the control's thread. When data
 * arrives, HandleTimeAvailable asks each data user to load the new range, and HandleDataReady
 * pulls the selected strip's cache entries and queues their samples for playback.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using Base;
using Utilities;

using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Math;

using DF.SignalCache;

namespace DF
{
    [CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    [ToolboxItem(true)]
    public partial class POAudioOutput : PipelineOutputBase, IEMGSnapIn
    {
        private static Logger logger = new Logger("AudioOutPO");

        private POPort mAudioInPort = null;

        private Base.SnapInDescription mDescription =
            new Base.SnapInDescription("POAudioOutput",
                                        "Pipeline Output Audio Out");

        public const string ksPOAudioOutput = "POAudioOutput";
        public const string ksTSData = "Analog in Samples";
        public const string ksAudioData = "Audio Samples";

        /// <summary>
        /// Starts at SampleTime.MinusOne, so the first real time assigned through
        /// CurrentDisplayTime counts as a change and triggers a refresh.
        /// </summary>
        private SampleTime mCurrentDisplayTime = Utilities.SampleTime.MinusOne;

        private DFAudioOutput mAudioOutput;

        private ToolTip mToolTip;

        Point mTimeAxisPositionOffset = new Point(0, 0);

        public POAudioOutput()
            : base()
        {
            CommonInit();
            // This property is static, so setting it here turns off the cross-thread check for
            // every control in the process, not only this one.
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        //===============================================================
        public override object Clone()
        {
            // No member of this class is adjusted after the base clone.
            POAudioOutput rv = (POAudioOutput) base.Clone();
            return rv;
        }

        //---------------------------------------------------------------
        private void CommonInit()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The main port takes from 0 to 16 channels of time-series type; AudioPort also lets
            // audio channels connect.
            MainPort = new AudioPort(ksTSData, EDFChannelDataType.eTimeSeries, 16, 0);
            PortList.Add(MainPort);
            MinHeight = 100;
            BandYAxis = null;
            SupportMarkerTails = false;
            POShowYMarkersButton = null;
            POYLinkZoomButton = null;

            Application.Idle += new EventHandler(this.Application_Idle);

            // If the audio device cannot be opened, the error is shown and mAudioOutput stays
            // null. Every later member that uses it checks for that first.
            try
            {
                mAudioOutput = new DFAudioOutput(this);
            }
            catch (Exception ex)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, "Error creating audio output: " + ex.Message);
            }
        }

        //---------------------------------------------------------------
        Base.SnapInDescription IEMGSnapIn.Description
        {
            get
            {
                return mDescription;
            }
        }

        public POPort AudioInPort
        {
            get
            {
                return mAudioInPort;
            }
            set
            {
                mAudioInPort = value;
            }
        }

        //-----------------------------------------------------------------------
        public override string ToString()
        {
            return "POAudioOutput." + InstanceNumber.ToString();
        }

        //---------------------------------------------------------------
        public SampleTime CurrentDisplayTime
        {
            get
            {
                return mCurrentDisplayTime;
            }
            set
            {
                // Only a real change refreshes the gauges, so assigning the same time again does
                // no redraw.
                if (mCurrentDisplayTime != value)
                {
                    mCurrentDisplayTime = value;
                    UpdateNonCurveData(false);
                }
            }
        }

        //---------------------------------------------------------------
        public override void UpdateNonCurveData(Boolean inForceUpdate)
        {
            // Refreshes the buffer-size label, then invalidates this control and its children;
            // with inForceUpdate, Update paints at once instead of waiting for the next paint
            // message.
            UpdateGaugeValues();

            Invalidate(true);
            if (inForceUpdate)
            {
                Update();
            }
        }

        //---------------------------------------------------------------
        public DFAudioOutput AudioOutput
        {
            get { return mAudioOutput; }
            set { mAudioOutput = value; }
        }

        //---------------------------------------------------------------
        public override void PrepForRun()
        {
            base.PrepForRun();
            HookInputCDSs();
            // The channel list is built after the base preparation and hookup, so the selector
            // shows the strips present when the run starts.
            SetupChannelList();
        }

        //---------------------------------------------------------------
        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
        }

        //---------------------------------------------------------------
        public override void FinalInit()
        {
            SetStyle(ControlStyles.UserPaint
                        | ControlStyles.Selectable
                        | ControlStyles.AllPaintingInWmPaint
                        | ControlStyles.DoubleBuffer, true);
            DoLayout();
            Invalidate(true);

            // initialize tooltip
            mToolTip = new ToolTip();
            mToolTip.Hide(this);
        }

        //---------------------------------------------------------------
        private void SetColors(Control c)
        {
            c.BackColor = DrawingParameters.BackgroundColor;

            // SelectedIndex is -1 when nothing is selected; clamping it to 0 uses the first
            // strip's colour. With no strip at that index, ForeColor keeps its old value. The
            // recursion gives every nested control the same colours.
            int selIdx = Math.Max(0, comboBoxChanSelector.SelectedIndex);
            if (selIdx < MainPort.Strips.Count)
            {
                c.ForeColor = MainPort.Strips[selIdx].DrawingParameters.FGLineColor;
            }

            foreach(Control ctl in c.Controls)
            {
                SetColors(ctl);
            }
        }

        //---------------------------------------------------------------
        public override void StartDF()
        {
            base.StartDF();
            // Invoke runs StartAudio on the thread that owns this control and blocks until it
            // returns.
            if (mAudioOutput != null)
                Invoke(new MethodInvoker(mAudioOutput.StartAudio));
        }

        //---------------------------------------------------------------
        public override void StopDF()
        {
            base.StopDF();
            if (mAudioOutput != null)
                Invoke(new MethodInvoker(mAudioOutput.StopAudio));
            // Forces an immediate repaint after stopping, so the buffer-size label shows its final
            // value.
            UpdateNonCurveData(true);
        }

        //---------------------------------------------------------------
        private void SetupChannelList()
        {
            comboBoxChanSelector.Items.Clear();

            foreach (OMStrip strip in MainPort.Strips)
            {
                // Items are added in the same order as MainPort.Strips, so the selector's index
                // doubles as a strip index in HandleDataReady and SetColors.
                InputBlockChannel ibc =
                    DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip).OriginChannel  
                        as InputBlockChannel;
                comboBoxChanSelector.Items.Add(ibc);
            }

            if (comboBoxChanSelector.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which recolours the panel for the
                // first strip.
                comboBoxChanSelector.SelectedIndex = 0;
            }
        }

        //---------------------------------------------------------------
        private void Application_Idle(Object sender, EventArgs e)
        {
        }

        //---------------------------------------------------------------
        public override void TimeAxisChanged(TimeAxisChangedEventArgs inArgs)
        {
            if (ThisTimeAxis == null) return;

            // && binds tighter than ||, so this reads as (a marker moved and it is the CTI) or the
            // left time changed or the zoom changed. A moved non-CTI marker alone does nothing.
            if (inArgs.mMarkerChanged
                && inArgs.mMarker == ThisTimeAxis.CTI                 // CTI moved?
                || (inArgs.mLeftTimeChanged || inArgs.mZoomChanged))
            {
                CurrentDisplayTime = ThisTimeAxis.CTI.Time;
                // The setter above already refreshes when the time changes; this call also
                // refreshes when only the left time or the zoom changed and the CTI time stayed
                // the same.
                UpdateNonCurveData(false);
            }
        }


        //---------------------------------------------------------------
        public override void DoneWithBand()
        {
            UnhookFromCDSs();
        }

        //---------------------------------------------------------------
        public override void HookInputCDSs()
        {
            base.HookInputCDSs();
        }

        //---------------------------------------------------------------
        public override void UnhookFromCDSs()
        {
            base.UnhookFromCDSs();
        }

        //---------------------------------------------------------------
        protected override void HandleTimeAvailable(
            ChannelDataSource.TimeAvailableEventArgs e,
            ChannelDataSource cds
        )
        {
            base.HandleTimeAvailable(e, cds);

            // Each data user of the source loads the new range from mT1 to mT2 at the time axis's
            // current data zoom factor.
            foreach (DataUser du in cds.DataUsers)
            {
                du.LoadData(e.mChannel, e.mT1, e.mT2, ThisTimeAxis.DataZoomFactor);
            }
        }

        //---------------------------------------------------------------
        protected override void HandleDataReady(
            DataUser.DataReadyEventArgs e, 
            ChannelDataSource cds, DataUser du
        )
        {
            base.HandleDataReady(e, cds, du);

            // With no strips or no opened audio device there is nothing to play.
            if (MainPort.Strips.Count == 0 || mAudioOutput == null) return;

            OMStrip strip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, du);
            OutputManagerChannel chan = 
                DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);

            // Only data for the strip whose index matches the selector is played; data for every
            // other strip is dropped here.
            if (chan == null || MainPort.Strips.IndexOf(strip) != comboBoxChanSelector.SelectedIndex) return;

            SampleTime t1 = e.mT1;
            SampleTime t2 = e.mT2;

            bool inc;
            // Walks the requested range one cache entry at a time. t2 stays at the event's end,
            // and t1 moves to each entry's T2. GetData's return value decides whether the loop
            // goes on. Because continue in a do-while jumps to the condition, a pending or empty
            // entry with inc false also ends the loop.
            do
            {
                CacheEntry ce;
                inc = chan.ChannelDataSource.GetData(t1, t2, e.mZoomLevel, out ce);
                // A null entry leaves the handler at once, without the gauge refresh at the end.
                if (ce == null) 
                    return;
                if (ce.IoPending)
                {
                    t1 = ce.T2; //Since ce.NumSamples is 0, we can't do +1
                    t2 = e.mT2;
                    continue;
                }
                if (ce.NumSamples <= 0)
                {
                    //Stop when we have to go to the CDS readback loader
                    if (!inc) break;
                    t1 = ce.T2;
                    t2 = e.mT2;
                    continue;
                }

                // Only entries holding samples reach the audio output, and they arrive in time
                // order.
                mAudioOutput.AddData(ce.Data);
                t1 = ce.T2;
                t2 = e.mT2;
            }
            while (inc);

            // Refreshes the buffer-size label after the new samples are queued.
            UpdateNonCurveData(false);
 
        }

        //---------------------------------------------------------------
        public override void DoLayout()
        {
            SetColors(tableLayoutPanel1);
        }

        //---------------------------------------------------------------
        protected override void OnPaint(PaintEventArgs e)
        {
            DoPaint(e);
        }

        //-----------------------------------------------------------------------
        private void LoadAllData()
        {
            // Loads the whole visible range, from the axis's left time to its right time, at the
            // current data zoom.
            LoadAllData(ThisTimeAxis.LeftTime, ThisTimeAxis.RightTime, ThisTimeAxis.DataZoomFactor);
        }

        //-----------------------------------------------------------------------
        protected override void LoadAllData(
            SampleTime inNewLeft,
            SampleTime inNewRight,
            int inDataZoomFactor)
        {
            base.LoadAllData(inNewLeft, inNewRight, inDataZoomFactor);
        }

        //-----------------------------------------------------------------------
        private void barPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            DoPaint(e);
        }

        //-----------------------------------------------------------------------
        public override void DoPaint(PaintEventArgs inArgs)
        {
            // Only fills the invalidated clip rectangle with the background colour; the gauges are
            // child controls that paint themselves.
            Graphics g = inArgs.Graphics;
            Brush bkgBrush = new SolidBrush(DrawingParameters.BackgroundColor);

            int width = inArgs.ClipRectangle.Width;
            Pen fgPen = new Pen(DrawingParameters.FGLineColor);

            // Use the GDI+ library to clear the background.
            g.FillRectangle(bkgBrush, inArgs.ClipRectangle);
        }

        public void UpdateGaugeValues()
        {
            if (mAudioOutput == null) return;
            // For example, a BufferSizeMs of 250 shows as "250 ms".
            labelBufferSize.Text = mAudioOutput.BufferSizeMs + " ms";
        }

        //-----------------------------------------------------------------------
        private void trackBarVolume_ValueChanged(object sender, EventArgs e)
        {
            // The trackbar keeps the WinForms default range of 0 to 10 and starts at 10, so the
            // value passed on is the raw step in that range.
            if (mAudioOutput != null)
                mAudioOutput.VolumeLevel = trackBarVolume.Value;
        }

        private void checkBoxDynamicVolume_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox starts checked, so the designer default turns dynamic volume on.
            if (mAudioOutput != null)
                mAudioOutput.DynamicVolume = checkBoxDynamicVolume.Checked;
        }

        private void comboBoxChanSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Recolours the panel to the new strip's line colour. HandleDataReady reads
            // SelectedIndex on every batch, so the next data played comes from the newly selected
            // channel.
            DoLayout();
        }
    }

    /// <summary>
    /// A port that treats time-series and audio channels as interchangeable when it checks whether
    /// a connection is allowed.
    /// </summary>
    public class AudioPort : POPort
    {
        public AudioPort(string inName, 
                            EDFChannelDataType inChanType, 
                            int inMaxChans,
                            int inMinChans) : 
            base(inName, inChanType, inMaxChans, inMinChans)
        {
        }

        public override bool CanConnectChannelType(
            EDFChannelDataType inChanType
        )
        {
            // Matching types always connect. Time series and audio connect in either direction,
            // and any other mismatch is refused: an eTimeSeries port accepts eAudio, but not some
            // third type.
            if (ChanType == inChanType) return true;

            //Time Series and Audio can still be connected to each other
            if (inChanType == EDFChannelDataType.eTimeSeries &&
                ChanType == EDFChannelDataType.eAudio)
            {
                return true;
            }

            if (inChanType == EDFChannelDataType.eAudio &&
                ChanType == EDFChannelDataType.eTimeSeries)
            {
                return true;
            }

            return false;
        }

    }
}

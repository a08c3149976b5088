/*
 * Shows audio/video for the channel behind the first strip of this band's single port. PrepForRun
 * looks up that channel, turns on capture passthrough into the video panel's window handle and
 * keeps its capture and player; CleanupAfterPrepForRun drops them again. Time axis changes push
 * the cursor time into CurrentDisplayTime, which seeks the channel's data source to that frame
 * unless chart plotter mode is on. An idle handler keeps the focus button's checked state in step
 * with keyboard focus, and layout centres the video panel at a width taken from the capture's
 * aspect ratio.
 */
using Base;
using DF.SignalCache;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Utilities;

namespace DF
{
	[CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	[ToolboxItem(true)]
	public partial class POAVDisplay : PipelineOutputBase, IEMGSnapIn
	{
		public const string ksPOAVDisplay = "POAVDisplay";
		public const string ksAVData = "AV Data";

		private static Logger logger = new Logger("VideoPO");
		private SnapInDescription mDescription = new SnapInDescription("POAVDisplay", "Pipeline Output video/audio display");
		private InputBlockChannel mPreviewChan = null;
		/// <summary>
		/// Starts at MinusOne, so the first real time assigned differs from it and causes a seek.
		/// </summary>
		private SampleTime mCurrentDisplayTime = SampleTime.MinusOne;

		private DFAVCapture mCapture = null;
		private DFAVPlayer mPlayer = null;

		private ToolTip mToolTip = null;

		private Point mTimeAxisPositionOffset = new Point(0, 0);

		public POAVDisplay()
			: base()
		{
			CommonInit();
			Control.CheckForIllegalCrossThreadCalls = false;
		}

		public override object Clone()
		{
			POAVDisplay p = (POAVDisplay)base.Clone();
			return p;
		}

		private void CommonInit()
		{
			InitializeComponent();

			// The only port; every lookup below reads MainPort.Strips[0] of it.
			MainPort = new POPort(ksAVData, EDFChannelDataType.eAudioVideo, 1, 0);
			PortList.Add(MainPort);

			MinHeight = 100;
			BandYAxis = null;

			SupportMarkerTails = false;
			POMaximizeButton = maxButton;
			POShowYMarkersButton = null;
			POYLinkZoomButton = null;
			POFocusButton = focusButton;

			// Detached again in Dispose, so the static Application.Idle event does not keep
			// calling into a disposed control.
			Application.Idle += new EventHandler(Application_Idle);
			PreviewButton.Click += new EventHandler(PreviewButton_Click);
		}

		SnapInDescription IEMGSnapIn.Description { get { return mDescription; } }

		public SampleTime CurrentDisplayTime
		{
			get { return mCurrentDisplayTime; }
			set
			{
				// Equal times return early, so repeated axis events with an unchanged cursor do
				// not seek again.
				if (mCurrentDisplayTime != value)
				{
					mCurrentDisplayTime = value;
					HandleNewDisplayFrame(value);
				}
			}
		}

		public Base.SmallButton PreviewButton { get { return previewAVButton; } }

		public InputBlockChannel PreviewChan
		{
			get { return mPreviewChan; }
			set { mPreviewChan = value; }
		}

		public DFAVCapture Capture
		{
			get { return mCapture; }
			set { mCapture = value; }
		}

		public DFAVPlayer Player
		{
			get { return mPlayer; }
			set { mPlayer = value; }
		}

		public override string ToString()
		{
			return "POAVDisplay." + InstanceNumber;
		}

		public override void UpdateNonCurveData(bool inForceUpdate)
		{

		}

		public override void PrepForRun()
		{
			base.PrepForRun();
			HookInputCDSs();
			// Runs after base preparation and hooking, and needs MainPort to have at least one
			// strip.
			SetPreviewForCapture();
		}

		public override void CleanupAfterPrepForRun()
		{
			base.CleanupAfterPrepForRun();

			// These references are looked up again on the next PrepForRun.
			PreviewChan = null;
			Capture = null;
			Player = null;
		}

		public override void FinalInit()
		{
			// Turns on user-painted, double-buffered drawing before the first layout; tooltips
			// reuse each button's Text from the designer.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);

			DoLayout();
			this.Invalidate(true);

			mToolTip = new ToolTip();
			mToolTip.Hide(this);
			mToolTip.SetToolTip(maxButton, maxButton.Text);
			mToolTip.SetToolTip(previewAVButton, previewAVButton.Text);
			mToolTip.SetToolTip(focusButton, focusButton.Text);
		}

		public override void StartDF()
		{
			base.StartDF();
		}

		private void SetPreviewForCapture()
		{
			InputBlockChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]).OriginChannel as InputBlockChannel;
			// Reading Handle creates the panel's native window if it does not yet exist, giving
			// the passthrough a surface to draw into.
			AVController.Get().EnableCapturePassthru(chan, videoPanel.Handle);
			PreviewChan = chan;
			Capture = AVController.Get().GetCaptureForChannel(chan);
			Player = AVController.Get().GetPlayerForChannel(chan);
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			// Idle fires each time the message queue empties, so the checked state follows focus
			// as it moves in and out of child controls.
			if (ContainsFocus)
				focusButton.Checked = true;
			else
				focusButton.Checked = false;
		}

		private void PreviewButton_Click(object sender, EventArgs e)
		{
			InputBlockChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]).OriginChannel as InputBlockChannel;
			// Toggles rather than enables, so each click flips passthrough for the same channel
			// used in SetPreviewForCapture.
			AVController.Get().ToggleCapturePassthru(chan);
		}

		// ICDSUser members

		public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
		{
			if (ThisTimeAxis == null) return;
			// && binds tighter than ||, so this reads as (cursor marker moved) or left time
			// changed or zoom changed.
			if (e.mMarkerChanged && e.mMarker == ThisTimeAxis.CTI || e.mLeftTimeChanged || e.mZoomChanged)
			{
				DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
				// Goes through the setter, which seeks only when the time actually differs.
				CurrentDisplayTime = ThisTimeAxis.CTI.Time;
				return;
			}
		}

		// END ICDSUser members

		private void HandleNewDisplayFrame(SampleTime value)
		{
			OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
			if (DFController.Get().ChartPlotterMode)
				return;

			// Seeks to the stored field, which the setter has just set to the same value.
			chan.LocalChannelDataSource.SeekToFrame(chan, CurrentDisplayTime);
			Invalidate(true);
		}

		#region Hooks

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

		protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
		{
			base.HandleTimeAvailable(e, cds);
			// Each data user of the source is asked to load the announced range at the axis's
			// current data zoom factor.
			foreach (DataUser du in cds.DataUsers)
				du.LoadData(e.mChannel, e.mT1, e.mT2, ThisTimeAxis.DataZoomFactor);

		}

		protected override void HandleDataReady(DataUser.DataReadyEventArgs e, ChannelDataSource cds, DataUser du)
		{
			base.HandleDataReady(e, cds, du);

			if (MainPort.Strips.Count == 0) return;

			OMStrip strip = DFController.Get().DFOutputManagerBlock.GetStripForCDS(cds, du);
			if (DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip) == null) return;
			
			SampleTime selectedTime = SampleTime.Zero;
			int stripIndex = MainPort.Strips.IndexOf(strip);

			// Chart plotter mode picks the middle of the ready range: mT1 = 100 and mT2 = 300 give
			// 100 + 200/2 = 200; otherwise the cursor time is used.
			if (DFController.Get().ChartPlotterMode)
				selectedTime = (e.mT1 + ((e.mT2 - e.mT1) / 2));
			else
				selectedTime = ThisTimeAxis.CTI.Time;			
		}

		#endregion Hooks

		public override void DoLayout()
		{
			// Layout waits until the time axis exists and is placed in a parent.
			if (ThisTimeAxis == null || ThisTimeAxis.Parent == null) return;

			// 4:3 is used until a capture is known and data is flowing.
			double aspectRatio = 4.0 / 3.0;

			if (Capture != null && DFController.Get().DataFlowing)
				aspectRatio = (double)Capture.VideoWidth / (double)Capture.VideoHeight;

			// Width follows height: height 210 at 4:3 gives w = 280, and in a 708-wide band x =
			// (708 − 280) / 2 = 214; the int cast truncates.
			int w = (int)(aspectRatio * this.ClientRectangle.Height);
			videoPanel.Size = new Size(w, ClientRectangle.Height);
			videoPanel.Location = new Point((this.ClientRectangle.Width - w) / 2, 0);
			videoPanel.BorderStyle = BorderStyle.Fixed3D;

			bandButtonPanel.Location = new Point(0, 0);

			Invalidate(true);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			DoLayout();
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
		}

		/// <summary>
		/// Draws nothing and does not call the base method.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
		}

		private void LoadAllData()
		{
			LoadAllData(ThisTimeAxis.LeftTime, ThisTimeAxis.RightTime, ThisTimeAxis.DataZoomFactor);
		}

		protected override void LoadAllData(SampleTime inNewLeft, SampleTime inNewRight, int inDataZoomFactor)
		{
			base.LoadAllData(inNewLeft, inNewRight, inDataZoomFactor);
		}

		private void barPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DoPaint(e);
		}

		public override void DoPaint(PaintEventArgs inArgs)
		{
			Graphics g = inArgs.Graphics;
			Brush brush = new SolidBrush(DrawingParameters.BackgroundColor);
			int w = inArgs.ClipRectangle.Width;
			Pen pen = new Pen(DrawingParameters.FGLineColor);
			// Fills only the clip rectangle with the background, then paints each strip in port
			// order.
			g.FillRectangle(brush, inArgs.ClipRectangle);

			for (int i = 0; i < MainPort.Strips.Count; i++)
				PaintOneStrip(g, i);
		}

		private void PaintOneStrip(Graphics g, int inStripIndex)
		{
			OMStrip strip = MainPort.Strips[inStripIndex];
			Pen pen = new Pen(strip.DrawingParameters.FGLineColor);
			Brush br = new SolidBrush(strip.DrawingParameters.FGColor);
			Font f = new Font("Arial", 8);
			int numStrips = (int)MainPort.Strips.Count;
		}

	}
}

/*
 * Plots one or more time-series strips as curves in a band, with a value axis on the left and a
 * plot area on the right. Dragging pans the view, and a Ctrl-drag marquee zooms it. FinalInit sets
 * up the value range, cursors, layout and tooltip once the band sits in its container, and StartDF
 * and StopDF bracket a data run. As data arrives, HandleTimeAvailable asks each channel's data
 * users to load it. HandleDataReady then records the span in mLoadedSpans and invalidates only the
 * affected pixel columns, which DoPaint redraws from each strip's channel source. Axis pixel
 * positions are shifted into plot-area coordinates by offsets that DoLayout computes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Utilities;

namespace DF
{
	// A band that represents and plots a time series
	[Base.CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	[ToolboxItem(true)]
	public class POPlotCurve : PipelineOutputBase, Base.IEMGSnapIn
	{
		public const string ksPOPlotCurve = "POPlotCurve";
        public const string ksPlotTimeSeries = "Time Series";

		/// <summary>
		/// Width and height in pixels of the hit box around an event marker, used by
		/// MakeEventRectangle for tooltip hit tests.
		/// </summary>
		private static Size kUIEventSize = new Size(7, 7);
        private static Logger logger = new Logger("PlottingControl");

		// Our analysis ("host") interface
		private Base.IParameterizedBlockUIHost mInHost;

		// loaded time list
		private SignalCache.TimeSpanLoadedList mLoadedSpans;

        /// <summary>
        /// Output channels of this port whose origin is a synthesized-data input channel, rebuilt
        /// by HookInputCDSs and reloaded over the whole visible span in HandleTimeAvailable.
        /// </summary>
        private List<OutputManagerChannel> mSynthChanList;

		private Base.SnapInDescription mDescription =
				new Base.SnapInDescription("POPlotCurve", "Pipeline Output time series curve plotter");

		/// <summary>
		/// Screen-space distance from the time axis origin to the plot-area origin, set in
		/// DoLayout; subtracting it turns a time-axis pixel position into a plot-area pixel, and
		/// adding it does the reverse.
		/// </summary>
		Point mTimeAxisPositionOffset = new Point(0, 0);
		/// <summary>
		/// Same idea for the value axis: the Y component converts value-axis pixel rows to
		/// plot-area rows.
		/// </summary>
		Point mYAxisPositionOffset = new Point(0, 0);

		private Color mGridColor;

		Cursor mMarqueeCursor = Cursors.Cross;
		private static Cursor mDefaultCursor = Cursors.Hand;
		/// <summary>
		/// Both hand cursors stay null until FinalInit loads them from resources, so a mouse press
		/// before FinalInit sets a null cursor.
		/// </summary>
		private static Cursor mHandOpenCursor = null;
		private static Cursor mHandClenchedCursor = null;

		// Size of plot window vertically; may change via UI
		private const int kMinHeight = 30;

		// Mouse drag start position
		Point mMouseDownPos = new Point(0, 0);
		/// <summary>
		/// Screen coordinates of the press and of the last drawn marquee corner; the marquee is
		/// kept in screen space so erase and redraw use the same rectangle even if the plot area
		/// moves.
		/// </summary>
		Point mScreenMouseDownPos = new Point(0, 0);
		Point mScreenMouseCurrentPos = new Point(0, 0);
		/// <summary>
		/// Left time and bottom value at the press; panning is computed from these fixed start
		/// values plus the total drag distance, so repeated moves do not accumulate rounding error.
		/// </summary>
		SampleTime mMouseDownTime = new SampleTime(0);
		double mMouseDownSampleValue = 0;
		SampleTime mPreviousCTITime = new SampleTime(0);
		SampleTime mPreviousLTime = new SampleTime(0);
		SampleTime mPreviousRTime = new SampleTime(0);

		// For tooltips
		private UIEventsInfoCollection mUIEvents;
		/// <summary>
		/// Created in FinalInit, so any handler that shows or hides it needs FinalInit to have run.
		/// </summary>
		private ToolTip mToolTip;

		// Constructor
		public POPlotCurve()
			: base()
		{
			CommonInit();

			// The property is static, so this turns off the cross-thread check for every control
			// in the process, not only this band.
			Control.CheckForIllegalCrossThreadCalls = false;
		}

		// As per ICloneable - make a copy of this block
		public override object Clone()
		{
			POPlotCurve lInstance = (POPlotCurve)base.Clone();

			return lInstance;
		}
		
		// Common Init for inits and later clones
		private void CommonInit()
		{
			InitializeComponent();

			// The port made here is the one whose strips every load, layout and paint method
			// iterates.
			MainPort = new POPort(ksPlotTimeSeries, EDFChannelDataType.eTimeSeries, 16, 0);
			PortList.Add(MainPort);
			MinHeight = kMinHeight;

			ShowMarkersGradient = true;
			BandYAxis = sampleValueAxis1;
			BandYAxis.SetZoomFactor(1.0, false, false, true);

			// Hook up to the the marker position change callbacks
			BandYAxis.MarkerTailControls.Add(bandPlotArea1);
			BandYAxis.TM.ShowTails = true;
			BandYAxis.BM.ShowTails = true;
			BandYAxis.YAxisChanged += ThisYAxis_YAxisChanged;

			// Mouse and key handlers are attached to the plot area rather than the band, so
			// e.Location is in plot-area coordinates; that is why the handlers convert through
			// BandPlotArea.PointToScreen before comparing with screen positions.
			BandPlotArea.MouseDown += POPlotCurve_MouseDown;
			BandPlotArea.MouseMove += POPlotCurve_MouseMove;
			BandPlotArea.MouseUp += POPlotCurve_MouseUp;
			BandPlotArea.KeyDown += bandPlotArea1_KeyDown;
		}

		Base.SnapInDescription Base.IEMGSnapIn.Description
		{
			get
			{
				return mDescription;
			}
		}

        public BandPlotArea BandPlotArea
		{
			get { return bandPlotArea1; }
		}
		public override Control MarkerTailSurface
		{
			get
			{
				return BandPlotArea;
			}
		}

		// Convert to winforms string
		public override string ToString()
		{
			return ksPOPlotCurve + "." + InstanceNumber.ToString();
		}

        // Find out which CDS we have and hook it.
        public override void HookInputCDSs()
        {
			// Start with no channel - base "PipelineOutput" keeps track of these in a nice list
            base.HookInputCDSs();

            // The list is rebuilt on each call, so a strip removed from the port since the last
            // run drops out of it. A strip qualifies when its origin is an InputBlockChannel owned
            // by a SynthesizedDataSourceSS; other origin types are skipped.
            mSynthChanList = new List<OutputManagerChannel>();
            foreach (OMStrip str in MainPort.Strips)
            {
                OutputManagerChannel ch = DFController.Get().DFOutputManagerBlock.GetChanForStrip(str);
                InputBlockChannel ch2 = ch.OriginChannel as InputBlockChannel;
                if (ch2 != null)
                {
                    if (ch2.OwnerSubsystem is SynthesizedDataSourceSS)
                    {
                        mSynthChanList.Add(ch);
                    }
                }
            }
		}

		public override void UpdateNonCurveData(bool inForceUpdate)
		{
		}

		private void bandPlotArea1_KeyDown(object sender, KeyEventArgs e)
		{
			// The cursor changes only while the left button is up, so a drag already in progress
			// keeps its cursor: Ctrl alone shows the marquee cross, and any other key restores the
			// default.
			if (Control.ModifierKeys == Keys.Control && (Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left)
			{
                BandPlotArea.Cursor = mMarqueeCursor;
			}
			else if ((Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left)
			{
				BandPlotArea.Cursor = mDefaultCursor;
			}
		}

		private void POPlotCurve_MouseDown(object sender, MouseEventArgs e)
		{
			// Saves both the plot-area and screen position of the press along with the axis state;
			// MouseMove and MouseUp measure every drag from these values.
			mMouseDownPos = e.Location;
			mScreenMouseDownPos = this.BandPlotArea.PointToScreen(e.Location);
			mScreenMouseCurrentPos = mScreenMouseDownPos;
			mMouseDownTime = ThisTimeAxis.LeftTime;
			mMouseDownSampleValue = BandYAxis.BottomSampleValue;
			// Any press takes the display out of chart plotter mode, which also stops
			// TimeAxisChanged from taking its blit-scroll path.
			DFController.Get().LeaveChartPlotterMode();

			if (Control.ModifierKeys == Keys.Control)
			{
				Cursor = mMarqueeCursor;
			}
			else
			{
				Cursor = mHandClenchedCursor;
			}
		}

		private void POPlotCurve_MouseMove(object sender, MouseEventArgs e)
		{
			// With no left button held the move only updates the cursor and tooltips; for example,
			// hovering over an event marker shows its tooltip.
			if (e.Button != MouseButtons.Left)
			{
				if (Control.ModifierKeys == Keys.Control)
				{
					this.BandPlotArea.Cursor = mMarqueeCursor;
				}
				else
				{
					this.BandPlotArea.Cursor = mDefaultCursor;
				}
				DealWithTooltips(e);
				return;
			}

			Point screenMouseLoc = this.BandPlotArea.PointToScreen(e.Location);
			int deltaX = screenMouseLoc.X - mScreenMouseDownPos.X;
			int deltaY = screenMouseLoc.Y - mScreenMouseDownPos.Y;

			// Skips moves that land on the last drawn marquee corner, so the rectangle is not
			// erased and redrawn in place. In pan mode that field stays at the press point, so
			// only a return to the start is skipped.
			if (mScreenMouseCurrentPos == screenMouseLoc)
			{
				return;
			}

			// Zoom if ctrl key is down
			if (Control.ModifierKeys == Keys.Control)
			{
				this.BandPlotArea.Cursor = Cursors.Cross;
				// The previous rectangle is erased before the corner is updated and the new one
				// drawn; reversing these steps would leave stale dotted outlines behind.
				DrawSelectionRectangle(true, mScreenMouseDownPos, mScreenMouseCurrentPos);
				mScreenMouseCurrentPos = screenMouseLoc;
				DrawSelectionRectangle(false, mScreenMouseDownPos, mScreenMouseCurrentPos);

				// The tooltip shows the marquee's extent as a time span and a value span,
				// converted from the pixel deltas.
				SampleTime st1 = ThisTimeAxis.XToTime(deltaX);
				double sv1 = BandYAxis.YToSampleValue(deltaY);
                string ttstring = string.Format("({0} x {1})", ThisTimeAxis.FormatTimeString(st1), BandYAxis.FormatValueStringFromVolts(sv1, null));
                mToolTip.Show(ttstring, this, e.Location + new Size(20, -20));
			}
			else
			{
				if (Control.ModifierKeys == Keys.None)
				{
					// Both axes move to the saved start position minus the distance dragged since
					// the press. Only a drag with no modifier keys pans; Shift or Alt drags do
					// nothing.
					BandYAxis.GoToSampleValue(mMouseDownSampleValue - BandYAxis.YToSampleValue(-deltaY), true, false);
					ThisTimeAxis.MoveTime(mMouseDownTime - ThisTimeAxis.XToTime(deltaX), true, true);
				}
			}
		}

		private void POPlotCurve_MouseUp(object sender, MouseEventArgs e)
		{
			int deltaX = BandPlotArea.PointToScreen(e.Location).X - mScreenMouseDownPos.X;

			Cursor = mHandOpenCursor;

			if (Control.ModifierKeys == Keys.Control)
			{
				DrawSelectionRectangle(true, mScreenMouseDownPos, mScreenMouseCurrentPos);
                mScreenMouseCurrentPos = Parent.PointToScreen(e.Location);

				// Zoom in on marquee
				int mNormLeft = Math.Min(e.Location.X, mMouseDownPos.X);
				int mNormRight = Math.Max(e.Location.X, mMouseDownPos.X);
				int mNormBottom = Math.Max(e.Location.Y, mMouseDownPos.Y);
				int mNormTop = Math.Min(e.Location.Y, mMouseDownPos.Y);
				SampleTime st1 = ThisTimeAxis.XPosToTime(mNormLeft + mTimeAxisPositionOffset.X);
				SampleTime st2 = ThisTimeAxis.XPosToTime(mNormRight + mTimeAxisPositionOffset.X);
				// The bottom pixel row maps to sv1 and the top row to sv2, so sv1 is the lower
				// value when the axis grows upward.
				double sv1 = BandYAxis.YPosToSampleValue(mNormBottom + mYAxisPositionOffset.Y);
				double sv2 = BandYAxis.YPosToSampleValue(mNormTop + mYAxisPositionOffset.Y);

				// Zoom applies only when the range is strictly ordered, so a marquee with no width
				// leaves the time axis alone and one with no height leaves the value axis alone.
				if (st1 < st2)
				{
					ThisTimeAxis.ZoomToFit(st1, st2, true);
				}

				if (sv1 < sv2)
				{
					BandYAxis.ZoomToFit(sv1, sv2, true);
				}
			}
            else if(Control.ModifierKeys == Keys.None)
            {
                // Completes the pan on release with the final drag distance; unlike MouseMove this
                // pass sets the time axis without the first flag and does not move the value axis.
                ThisTimeAxis.MoveTime(mMouseDownTime - ThisTimeAxis.XToTime(deltaX), false, true);
            }

			BandPlotArea.Cursor = Cursors.Default;

			mToolTip.Hide(this);
		}

		private void DrawSelectionRectangle(bool inErase, Point inP1, Point inP2)
		{
			// The two screen points are normalized and then mapped into plot-area client
			// coordinates.
			Rectangle r = Utilities.Utilities.NormalizeRectangle(inP1, inP2);
			Graphics g = Graphics.FromHwnd(BandPlotArea.Handle);
			Rectangle innerRect = BandPlotArea.RectangleToClient(r);
			Color c = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, 0.5);

			if (inErase)
			{
				// Erasing invalidates the old outline grown by 2 pixels on each side so the dotted
				// edge is fully covered; the plot area then repaints that region.
				innerRect.Inflate(2, 2);
				BandPlotArea.Invalidate(innerRect);
			}
			else
			{
				Pen p = new Pen(c);
				p.DashStyle = DashStyle.Dot;
				g.DrawRectangle(p, innerRect);
			}

			// Update forces the pending repaint now, so an erase finishes before the next outline
			// is drawn over it.
			BandPlotArea.Update();
			g.Dispose();
		}

		private void DealWithTooltips(MouseEventArgs e)
		{
			Control ctrl = null;
			UIEventsInfo uiei = null;

			// See if tool-tip belongs to seizure event
			if ((ctrl = HitTestChildren(e.Location)) != null)
			{
				Button but = ctrl as Button;
				if (but == null)
				{
					return;
				}
				mToolTip.Show(but.Text, this, e.Location + new Size(10, -10));
			}
			else if ((uiei = HitTestEvents(e.Location)) != null)
			{
				ChannelBase chan = uiei.mChannel;

				EventOccurrence eo = uiei.mEO;
				string timeString = ThisTimeAxis.FormatTimeString(eo.Time);
				// The tooltip text combines the event's descriptor, sequence number, value
				// formatted for its channel, and time.
				string tt = "Event " + eo.ED + ", number " +
					eo.SequenceNum + ", with value " + BandYAxis.FormatValueStringFromVolts((float)eo.Value, chan) + ", at " + timeString;
				
				mToolTip.Show(tt, this, e.Location + new Size(20, -30));
			}
			// Not tooltip, kill it
			else
			{
				mToolTip.Hide(this);
			}
		}

		// Return the control within this band that contains the given point
		private Control HitTestChildren(Point inLocation)
		{
			// The plot-area point is mapped to the band's own client coordinates so it can be
			// tested against child bounds.
			Point lBandLocation = PointToClient(BandPlotArea.PointToScreen(inLocation));
			foreach (Control ctrl in Controls)
			{
				// The child that contains the plot area is skipped, so a point over the curve
				// never counts as a child hit.
				if (ctrl.Bounds.Contains(lBandLocation) && !ctrl.Contains(BandPlotArea))
				{
					return ctrl;
				}
			}
			return null;
		}
		
		private UIEventsInfo HitTestEvents(Point inLocation)
		{
			// Returns null while no event collection is set; otherwise the first event whose box
			// contains the point is returned, in collection order.
			if (mUIEvents == null)
			{
				return null;
			}
			for (int i = 0; i < mUIEvents.Count; i++)
			{
				UIEventsInfo uiei = mUIEvents[i];
				float sv = (float)(uiei.mEO.Value);
				if (MakeEventRectangle(uiei.mEO.Time, sv).Contains(inLocation))
				{
					return uiei;
				}
			}
			return null;
		}

		private Rectangle MakeEventRectangle(SampleTime inTime, float inValue)
		{
			int x = ThisTimeAxis.TimeToXPos(inTime) - mTimeAxisPositionOffset.X;
			int y = BandYAxis.SampleValueToYPos(inValue) - mYAxisPositionOffset.Y;
			// Integer halving of 7 gives 3, so an event at plot pixel (200, 80) gets the box from
			// (197, 77) that is 7 pixels wide and tall.
			return new Rectangle(x - kUIEventSize.Width / 2, y - kUIEventSize.Height / 2, kUIEventSize.Width, kUIEventSize.Height);
		}

		public override void PrepForRun()
		{
			base.PrepForRun();
			// Assume that Pipeline Output block gets appropriate sensor information from the configuration
			// dialog.
			HookInputCDSs();
		}

		public override void CleanupAfterPrepForRun()
		{
			base.CleanupAfterPrepForRun();
		}

		public override void StartDF()
		{
			this.Invalidate(true);

			logger.UseBuffering = true;

			// A fresh loaded-span list sized by strip count is made per run; its index i matches
			// MainPort.Strips[i], which HandleDataReady relies on.
			mLoadedSpans = new SignalCache.TimeSpanLoadedList(MainPort.Strips.Count);

			base.StartDF();
		}

		public override void StopDF()
		{
			logger.UseBuffering = false;
			base.StopDF();
		}

		public override void SetupYAxis()
		{
			// The range starts inverted, at the largest and the most negative double, so the first
			// strip sets both ends and later strips only widen them.
			double lMin = Double.MaxValue, lMax = Double.MinValue;
			
			// Get min and max from strips
			OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[0]);
			BandYAxis.NominalSensor = omc.OwnerCDPs[0].Sensor;
			BandYAxis.NominalOMChannel = omc;
			foreach (OMStrip str in MainPort.Strips)
			{
				OutputManagerChannel ch = DFController.Get().DFOutputManagerBlock.GetChanForStrip(str);
				// Synthesized waveforms have no calibrated limits
				if (!(ch.OwnerCDPs[0].Sensor is SensorSynthesizedWaveform))
				{
					int physChanNum = ch.OriginChannel.Number;
					double tmp0, tmp1;
					double factor0, factor1;
					// Each strip's calibrated range widens lMin/lMax, so the axis spans every
					// strip's range.
					ch.OwnerCDPs[0].Sensor.GetCalibrationFactor(ch.OwnerCDPs[0].Sensor.Chans[physChanNum].MinValue, ch.Number, out factor0, out tmp0);
					// Each raw channel limit gets its own calibration factor, so the converted
					// minimum and maximum can use different factors.
					ch.OwnerCDPs[0].Sensor.GetCalibrationFactor(ch.OwnerCDPs[0].Sensor.Chans[physChanNum].MaxValue, ch.Number, out factor1, out tmp1);
					lMin = Math.Min(lMin, ch.OwnerCDPs[0].Sensor.Chans[physChanNum].MinValue * factor0);
					lMax = Math.Max(lMax, ch.OwnerCDPs[0].Sensor.Chans[physChanNum].MaxValue * factor1);
				}
				else
				{
					// A synthesized waveform lies in the range of its input channel.
					lMin = Math.Min(lMin, ((InputBlockChannel)ch.OriginChannel).RangeMin);
					lMax = Math.Max(lMax, ((InputBlockChannel)ch.OriginChannel).RangeMax);
				}

			}
			// After the loop the axis covers the union of every strip's range; with strips of
			// −5..5 and 0..10, for example, it spans −5..10.
			BandYAxis.SetNewSampleValues(lMin, lMax, false);
		}

		// In managed land, we can no longer do these things under the constructor. It is too
		// soon to ask for siblings, because until the parent conntructor is done, the
		// object is not placed in the enclosing container.  So deferred init work goes here.
		
		public override void FinalInit()
		{
			// Stored data (a file played back) can be ready while the band is laid out below,
			// before StartDF.
			mLoadedSpans = new SignalCache.TimeSpanLoadedList(MainPort.Strips.Count);
			// SetupYAxis runs here because it needs the port's strips and their output channels,
			// which are available only after construction.
			SetupYAxis();

            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			BandPlotArea.ParentBand = this;
			BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
			BandPlotArea.Dock = DockStyle.Fill;

			#region Load cursor images from resources
			// The resource cursors replace the standard hand cursors, and the open hand becomes
			// the default shown when no key is held.
			mHandOpenCursor = new Cursor(new MemoryStream(DF.Properties.Resources.HandOpen));
			mHandClenchedCursor = new Cursor(new MemoryStream(DF.Properties.Resources.HandClenched));
			mDefaultCursor = mHandOpenCursor;
			#endregion

			// DoLayout needs the band placed in its parent to compute axis offsets, so layout and
			// the first data load both come after the setup above.
			DoLayout();

			LoadAllData();
			Invalidate(true);
			BandPlotArea.Invalidate(true);

			mToolTip = new ToolTip();

			// Restored parameters are applied last so they override the defaults set in this
			// method.
			if (RestoredParameterStream != null) { DeserializeParameters(RestoredParameterStream); }
		}

		private void ThisYAxis_YAxisChanged(object sender, YAxisChangedEventArgs e)
		{
			// Events from other bands' axes are ignored; only this band's value axis triggers a
			// redraw.
			if (sender == BandYAxis)
			{
				UpdateNonCurveData(true);
				Invalidate(true);
			}
		}

		public override void TimeAxisChanged(TimeAxisChangedEventArgs e)
		{
			SampleTime delta = e.mDeltaTime;
			Rectangle exposedRect;
			// These start as the span before the change. When BltScrollTime is evaluated, its out
			// values overwrite them with the span it reports, even when it returns false.
			SampleTime oldLeftTime = ThisTimeAxis.LeftTime;
			SampleTime oldRightTime = ThisTimeAxis.RightTime;
			base.TimeAxisChanged(e);
			// A marker move changes no curve data, so the plot is repainted without reloading.
			if (e.mMarkerChanged)
			{
				BandPlotArea.Invalidate(true);
				UpdateNonCurveData(true);
				return;
			}
            else if (DFController.Get().DataFlowing && DFController.Get().ChartPlotterMode && !ThisTimeAxis.ScopeMode &&
				BltScrollTime(delta, out exposedRect, out oldLeftTime, out oldRightTime))
			{
				BandPlotArea.Invalidate(exposedRect, true);
				LoadAllData(oldLeftTime, oldRightTime, ThisTimeAxis.DataZoomFactor);
			}
            else
            {
				// In every other case the loaded-span record is cleared so that all arriving data
				// counts as new, and the whole plot is repainted and reloaded.
				if (mLoadedSpans != null)
				{
					mLoadedSpans.Clear();
				}
				BandPlotArea.Invalidate(true);
				UpdateNonCurveData(true);

				LoadAllData(oldLeftTime, oldRightTime, ThisTimeAxis.DataZoomFactor);
            }
		}

		protected bool BltScrollTime(SampleTime delta, out Rectangle outExposedRect,
			out SampleTime outLeftTime, out SampleTime outRightTime)
        {
			// Use major width of tick to determine scroll amount
			int initialX = ThisTimeAxis.TimeToX(ThisTimeAxis.LeftTime);
			// deltaX is the pixel distance the scroll moves: positive when delta moves forward in
			// time, negative when it moves back.
			int xPosAfterScroll = ThisTimeAxis.TimeToX(ThisTimeAxis.LeftTime + delta);
			int deltaX = -(initialX - xPosAfterScroll);
			Graphics lBandPlotAreaG = Graphics.FromHwnd(BandPlotArea.Handle);

			// For a forward scroll of 50 pixels in a 600-pixel area, 550 pixels are copied from x
			// = 50 to x = 0 and the exposed strip is x 550 to 600.
			int copyWidth = BandPlotArea.Size.Width - deltaX;
			outExposedRect = new Rectangle(0, 0, BandPlotArea.Size.Width, BandPlotArea.Size.Height);
			outLeftTime = ThisTimeAxis.LeftTime;
			outRightTime = ThisTimeAxis.RightTime;

            // A scroll as wide as the plot or wider leaves nothing to reuse, so the caller
            // repaints everything; a zero scroll returns an empty rectangle and also reports
            // false.
            if (Math.Abs(deltaX) >= BandPlotArea.ClientRectangle.Width)
            {
				// Too much of a scroll to do with bitBLT
				outExposedRect = new Rectangle(0, 0, BandPlotArea.Size.Width, BandPlotArea.Size.Height);
				lBandPlotAreaG.Dispose();
				return false;
            }
			else if (deltaX == 0)
            {
				outExposedRect = new Rectangle(0, 0, 0, 0);
				lBandPlotAreaG.Dispose();
				return false;
            }

			Point sourceTopLeft;
			Point destTopLeft = new Point(0, 0);

			// Rubber-band new data to the left of the plot window
			if (deltaX < 0)
			{
				sourceTopLeft = new Point(0, 0);
				destTopLeft = new Point(-deltaX, 0);
				lBandPlotAreaG.CopyFromScreen(BandPlotArea.PointToScreen(sourceTopLeft), destTopLeft,
					new Size(copyWidth, BandPlotArea.Size.Height), CopyPixelOperation.SourceCopy);
				// A backward scroll exposes a strip on the left, covering the time from the new
				// left edge through the scroll amount.
				outExposedRect = new Rectangle(0, 0, -deltaX, BandPlotArea.Size.Height);
				outLeftTime = ThisTimeAxis.LeftTime;
				outRightTime = outLeftTime + SampleTime.Abs(delta);
			}
			else
			{
				sourceTopLeft = new Point(deltaX, 0);
				destTopLeft = new Point(0, 0);
				lBandPlotAreaG.CopyFromScreen(BandPlotArea.PointToScreen(sourceTopLeft), destTopLeft,
					new Size(copyWidth, BandPlotArea.Size.Height), CopyPixelOperation.SourceCopy);
				outExposedRect = new Rectangle(BandPlotArea.Size.Width - deltaX, 0, deltaX, BandPlotArea.Size.Height);
				// A forward scroll exposes the right-hand strip, covering the last delta of time
				// before the right edge.
				outLeftTime = ThisTimeAxis.RightTime - delta;
				outRightTime = ThisTimeAxis.RightTime;
			}
			lBandPlotAreaG.Dispose();
			return true;
		}

		public override void DoneWithBand()
		{
			UnhookFromCDSs();
		}

		public override Utilities.ObjectList GetParameters()
		{
			Utilities.ObjectList ol = new Utilities.ObjectList();
			// The entry order here must match the reads in SetParameters: zoom factor, bottom
			// value, height, marker mode, event drawing, background color.
			ol.Add(BandYAxis.ZoomFactor);
			ol.Add(BandYAxis.BottomSampleValue);
			ol.Add(Height);
			ol.Add(BandYAxis.ShowMarkers);
            ol.Add(DrawEvents);
            ol.Add(DrawingParameters.BackgroundColor);
			return ol;
		}

		public override void SetParameters(object inTopObj)
		{
			base.SetParameters(inTopObj);
			ObjectList ol = inTopObj as ObjectList;
			int i = 0;
			// Entries are read by position, so this list must come from GetParameters in the same
			// order; a missing or mistyped entry throws at the cast.
			BandYAxis.SetZoomFactor((double)ol[i++], false, false, true);
			BandYAxis.GoToSampleValue((double)ol[i++], false, false);
			Height = (int)ol[i++];
			BandYAxis.ShowMarkers = (EShowYMarkers)ol[i++];
            DrawEvents = (bool)ol[i++];
            DrawingParameters.BackgroundColor = (Color)ol[i++];
		}

		public override void DisplayParametersUI(Base.IParameterizedBlockUIHost inHost)
		{
			// The host is stored before the check boxes are set, because setting Checked to a new
			// value raises CheckedChanged, whose handler calls mInHost.SetDirty.
			mInHost = inHost;
			mInHost.HostPanel.Controls.Clear();

			// Adding the group box to the host panel moves it out of its place in this band's
			// right panel.
			mInHost.HostPanel.Controls.Add(uiTopControl);
			uiTopControl.Dock = DockStyle.Fill;

			showYMarkersCheckBox.Checked = (BandYAxis.ShowMarkers == EShowYMarkers.eShowBoth);
            drawEventsCheckBox.Checked = DrawEvents;

            colorSwatchPanel.BackColor = DrawingParameters.BackgroundColor;
			colorComboBox.DataSource = Utilities.Utilities.GetStandardColorsList();
			string lKnown = DrawingParameters.BackgroundColor.ToKnownColor().ToString();
			// The combo box is preselected by the known-color name of the current background.
			colorComboBox.SelectedItem = lKnown;
		}

		private void showYMarkersCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Checked shows both Y markers, and unchecked shows none.
			BandYAxis.ShowMarkers = (showYMarkersCheckBox.Checked ? EShowYMarkers.eShowBoth : EShowYMarkers.eShowNone);
			mInHost.SetDirty();
		}

		private void drawEventsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            DrawEvents = (drawEventsCheckBox.Checked ? true : false);
			mInHost.SetDirty();
		}

		private void colorComboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			string lName = colorComboBox.SelectedItem.ToString();
			// The combo box holds color names, which are turned back into a Color here; the swatch
			// and host dirty flag follow.
			DrawingParameters.BackgroundColor = Color.FromName(lName);

			colorSwatchPanel.BackColor = DrawingParameters.BackgroundColor;
			mInHost.SetDirty();
		}

		#region SignalCache notifications

		protected override void HandleTimeAvailable(ChannelDataSource.TimeAvailableEventArgs e, ChannelDataSource cds)
		{
			base.HandleTimeAvailable(e, cds);

			InputBlockChannel lChan = e.mChannel.OriginChannel as InputBlockChannel;
			// The load zoom is the time axis's data zoom scaled by this channel's rate relative to
			// the controller rate, and never below 1. With zoom 4, a channel at 250 samples per
			// second and a controller at 1000, it becomes 1.
			int lZM = (int)(Math.Max(ThisTimeAxis.DataZoomFactor * (lChan.PerChannelSampleRate / DFController.Get().SampleRate), 1));
            foreach (SignalCache.DataUser du in cds.DataUsers)
            {
                du.LoadData(e.mChannel, e.mT1, e.mT2, lZM);
            }

            foreach (OutputManagerChannel omc in mSynthChanList)
			{
                lChan = omc.OriginChannel as InputBlockChannel;
				lZM = (int)(Math.Max(ThisTimeAxis.DataZoomFactor * (lChan.PerChannelSampleRate / DFController.Get().SampleRate), 1));
                foreach (SignalCache.DataUser du in omc.ChannelDataSource.DataUsers)
                {
                    // Each synthesized channel reloads the whole visible time span, converted into
                    // its own sample units, whenever any channel reports new time.
                    du.LoadData(omc, ThisTimeAxis.LeftTime * (lChan.PerChannelSampleRate / DFController.Get().SampleRate),
                        ThisTimeAxis.RightTime * (lChan.PerChannelSampleRate / DFController.Get().SampleRate), lZM);
                }
            }
		}

		protected override void HandleDataReady(SignalCache.DataUser.DataReadyEventArgs e, ChannelDataSource cds, SignalCache.DataUser du)
		{
			base.HandleDataReady(e, cds, du);
			if (BandPlotArea.IsDisposed || !e.mChannel.Enabled)
			{
				return;
			}
			// See if the data of interest overlaps the current time span
			double factor = ((e.mChannel.OriginChannel as InputBlockChannel).PerChannelSampleRate / DFController.Get().SampleRate);
			// Data that ends at or before the left edge, or starts at or after the right edge, is
			// off screen and ignored.
			if (e.mT1 / factor >= ThisTimeAxis.RightTime ||
				e.mT2 / factor <= ThisTimeAxis.LeftTime)
			{
				return;
			}
			// Spans already recorded as loaded are skipped so the same columns are not invalidated
			// twice.
			if (mLoadedSpans.IsSpanLoaded((long)(e.mT1 / factor), (long)(e.mT2 / factor)))
			{
				return;
			}

			// Add to loaded spans if not already there. This span should come from application
			// of the impulse response of the entire filter chain to the data, not provided
			// by the CDS!!
			for (int i = 0; i < MainPort.Strips.Count; i++)
			{
				if (DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[i]) == e.mChannel)
				{
					// The span is stored in controller time on the entry for the strip that owns
					// the channel; only the first matching strip is updated.
					mLoadedSpans[i].AddLoadedSpan(e.mT1 / factor, e.mT2 / factor);
					break;
				}
			}

			SampleTime lStart = SampleTime.Max(ThisTimeAxis.LeftTime * factor, e.mT1);
			SampleTime lEnd = SampleTime.Min(ThisTimeAxis.RightTime * factor, e.mT2);
			// The start is stepped back one sample and one extra pixel is taken on the left, so
			// the invalidated area also covers the line segment joining the new data to the
			// previous point.
			int lLeft = ThisTimeAxis.TimeToXPos((lStart + SampleTime.MinusOne) / factor) - mTimeAxisPositionOffset.X - 1;
			int lRight = ThisTimeAxis.TimeToXPos(lEnd / factor) - mTimeAxisPositionOffset.X;
			int lWidth = lRight - lLeft;
			// A span narrower than a pixel column produces no repaint.
			if (lWidth <= 0)
			{
				return;
			}
			Rectangle lDisplayArea = new Rectangle(lLeft, 0, lWidth, BandPlotArea.Height);
			BandPlotArea.Invalidate(lDisplayArea);
		}

		#endregion

		// Move rects around mostly to make things look proportional
		public override void DoLayout()
		{
			int pad = 1;
			// Layout is skipped until both axes and the plot area have parents, since the offsets
			// below need screen positions.
			if (ThisTimeAxis == null || BandYAxis == null || BandPlotArea == null ||
				BandPlotArea.Parent == null || ThisTimeAxis.Parent == null)
			{
				return;
			}
			// Removing the parameter group box keeps it out of the plot area's panel;
			// DisplayParametersUI shows it in the host panel instead.
			rightPanel.Controls.Remove(uiTopControl);

			SuspendLayout();
			BandPlotArea.BackColor = DrawingParameters.BackgroundColor;
			// The grid color is a slight contrast against the background and is recomputed here,
			// so a background change takes effect on the next layout.
			mGridColor = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, 0.1);

			#region Y axis
			int axisLeft = 0;
			int axisRight = LeftMatterWidth;
			leftPanel.Size = new Size(axisRight - axisLeft, this.Height);
			leftPanel.Location = new Point(0, 0);
			rightPanel.Size = new Size(this.Width - axisRight, this.Height);
			rightPanel.Location = new Point(axisRight, 0);

			if (ShowFullYAxis)
			{
				BandYAxis.Size = new Size(axisRight - axisLeft, leftPanel.Height);
				BandYAxis.Location = new Point(axisLeft, 0);
				BandYAxis.DoLayout();
			}
			else
			{
				BandYAxis.Size = new Size(axisRight - axisLeft - pad * 2, leftPanel.Height);
				BandYAxis.Location = new Point(axisLeft, 0);
				BandYAxis.DoLayout();
			}
			#endregion

			// Do above first to calculate exact size for TimeAxis
			ResumeLayout(true);

			#region Update rects' offsets to align curve directly over Y axis

			// The offsets are screen-space differences. For example, a plot area at screen x 183
			// and a time axis at x 100, with a pad of 1, give a time offset of 82.
			Point plotOrigin = BandPlotArea.Parent.PointToScreen(BandPlotArea.Location);
			Point timeZero = ThisTimeAxis.Parent.PointToScreen(ThisTimeAxis.Location);
			Point ySamPointOrigin = BandYAxis.Parent.PointToScreen(BandYAxis.Location);

			mTimeAxisPositionOffset.X = plotOrigin.X - timeZero.X - pad;
			mTimeAxisPositionOffset.Y = plotOrigin.Y - timeZero.Y;

			mYAxisPositionOffset.X = plotOrigin.X - ySamPointOrigin.X;
			mYAxisPositionOffset.Y = plotOrigin.Y - ySamPointOrigin.Y;

			LoadAllData();
			Invalidate(true);
			#endregion
		}

		private void LoadAllData()
		{
			foreach (OMStrip str in MainPort.Strips)
			{
				OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(str);
				// Each strip's visible time span and zoom are converted into that channel's sample
				// units before loading; the zoom is rounded to a whole number.
				double factor = (omc.OriginChannel as InputBlockChannel).PerChannelSampleRate / DFController.Get().SampleRate;
				int lZF = Utilities.Utilities.RoundI(ThisTimeAxis.DataZoomFactor * factor);
				LoadAllData(ThisTimeAxis.LeftTime * factor,
					ThisTimeAxis.RightTime * factor,
					lZF);
			}
		}

		// Normalize graph for minimum and maximum amplitude range
		// but draw in normalized space.
		// Simply overpaint for every accumulate.

		public override void DoPaint(PaintEventArgs inArgs)
		{
			Graphics g = inArgs.Graphics;
			Brush bgBrush = new SolidBrush(DrawingParameters.BackgroundColor);
			int lWidth = inArgs.ClipRectangle.Width;
			bool lIsFocus = ISFocusPO;
			// The brush and clip width are taken before these checks; an invisible band or an
			// empty clip draws nothing at all.
			if (!Visible)
			{
				return;
			}
			if (lWidth <= 0)
			{
				return;
			}

			if (lIsFocus)
			{
				this.BandPlotArea.BackColor = Utilities.Utilities.Lighten(DrawingParameters.BackgroundColor, 0.1);
			}
			else
			{
				this.BandPlotArea.BackColor = Utilities.Utilities.Darken(DrawingParameters.BackgroundColor, 0.1);
			}

			// The background is filled before the data-flow check, so a band with no data flowing
			// shows only its background.
			g.FillRectangle(bgBrush, inArgs.ClipRectangle);

			if (!DFController.Get().DataFlowing)
			{
				return;
			}

			if (lIsFocus && !DFController.Get().ChartPlotterMode)
			{
				ControlPaint.DrawFocusRectangle(g, this.BandPlotArea.DisplayRectangle, Color.White, Color.Black);
			}

			// Grids are drawn only when both this band's drawing parameters and the parent
			// container allow them.
			if (DrawingParameters.PlotVGrid && ParentPOC.ShowGrids) { DrawVGrid(g); }
			if (DrawingParameters.PlotHGrid && ParentPOC.ShowGrids) { DrawHGrid(g); }

			ThisTimeAxis.PaintMarkerTails(BandPlotArea, g);
			BandYAxis.PaintMarkerTails(BandPlotArea, g);

			// The clip rectangle is mapped to a time range and clamped to the visible span, so
			// only the time under the repainted columns is drawn.
			SampleTime lLeft = ThisTimeAxis.XPosToTime(inArgs.ClipRectangle.Left + mTimeAxisPositionOffset.X);
			lLeft = SampleTime.Max(lLeft, ThisTimeAxis.LeftTime);
			SampleTime lRight = ThisTimeAxis.XPosToTime(inArgs.ClipRectangle.Right + mTimeAxisPositionOffset.X);
			lRight = SampleTime.Min(lRight, ThisTimeAxis.RightTime);

			// Strips not in plotter mode are painted first and plotter-mode strips second, so the
			// latter land on top.
			foreach (OMStrip str in MainPort.Strips)
			{
				if (!str.UsePlotterMode)
				{
					OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(str);
					InputBlockChannel lChan = omc.OriginChannel as InputBlockChannel;
					PaintOneStrip(g, str, lLeft * lChan.PerChannelSampleRate / DFController.Get().SampleRate,
						lRight * lChan.PerChannelSampleRate / DFController.Get().SampleRate);
				}
			}
			foreach (OMStrip str in MainPort.Strips)
			{
				if (str.UsePlotterMode)
				{
					OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(str);
					InputBlockChannel lChan = omc.OriginChannel as InputBlockChannel;
					PaintOneStrip(g, str, lLeft * lChan.PerChannelSampleRate / DFController.Get().SampleRate,
						lRight * lChan.PerChannelSampleRate / DFController.Get().SampleRate);
				}
			}


			g.ResetTransform();

            if (!DFController.Get().ChartPlotterMode && ShowMarkersGradient)
            {
				// The shaded region between the left and right time markers is drawn only when
				// either marker is visible and the region is wider than 5 pixels; marker positions
				// go from time-axis pixels to plot-area pixels through screen coordinates.
				if (ThisTimeAxis.IsTimeVisible(ThisTimeAxis.LM.Time) ||
					ThisTimeAxis.IsTimeVisible(ThisTimeAxis.RM.Time))
				{
					int lPosLeft = ThisTimeAxis.TimeToXPos(ThisTimeAxis.LM.Time);
					Point ptScreen = ThisTimeAxis.PointToScreen(new Point(lPosLeft, 0));
					lPosLeft = this.BandPlotArea.PointToClient(ptScreen).X;

					int lPosRight = ThisTimeAxis.TimeToXPos(ThisTimeAxis.RM.Time);
					ptScreen = ThisTimeAxis.PointToScreen(new Point(lPosRight, 0));
					lPosRight = this.BandPlotArea.PointToClient(ptScreen).X;

					int lWidthRect = lPosRight - lPosLeft;

					if (lWidthRect > 5)
					{
						Rectangle rectRect = new Rectangle(lPosLeft, 0, lWidthRect, Height);
						Color c = Utilities.Utilities.CalcContrastingColor(DrawingParameters.BackgroundColor, 1.0);
						// An alpha of 80 out of 255 makes the shading translucent so the curves
						// stay visible beneath it.
						c = Color.FromArgb(80, c);
						Brush rectBrush = new SolidBrush(c);
						g.FillRectangle(rectBrush, rectRect);
						rectBrush.Dispose();
					}
				}
			}
			g.Flush();
		}

		private void PaintOneStrip(Graphics g, OMStrip inStrip, SampleTime inT1, SampleTime inT2)
		{
            g.SmoothingMode = SmoothingMode.HighSpeed;

			Pen lPen = new Pen(inStrip.DrawingParameters.FGLineColor);
			lPen.Width = -1;
			float halfThickness = inStrip.DrawingParameters.FGLineThickness / 2.0f;

			OutputManagerChannel omc = DFController.Get().DFOutputManagerBlock.GetChanForStrip(inStrip);
			InputBlockChannel lChan = omc.OriginChannel as InputBlockChannel;
			double lSynthFactor = lChan.PerChannelSampleRate / DFController.Get().SampleRate;
			double lZoomFactor = ThisTimeAxis.DataZoomFactor * lSynthFactor;
			// lYFactor is pixels per unit of value, and lYOffset is the pixel row of the top
			// visible value.
			double lYFactor = BandYAxis.SampleValueToY(BandYAxis.VisibleSampleValueRange) / BandYAxis.VisibleSampleValueRange;
			int lYOffset = (int)BandYAxis.SampleValueToY(BandYAxis.TopSampleValue);
			bool lDirtied;
			GraphicsPath gp = ((OutputManagerCDS)(omc.ChannelDataSource)).
                GetDataCurve(inT1, inT2, lZoomFactor, lSynthFactor, 
				ThisTimeAxis, mTimeAxisPositionOffset, out lDirtied);
			// When GetDataCurve reports that nothing was dirtied, the loaded-span record is
			// cleared, so later HandleDataReady calls stop skipping spans as already loaded.
			if (!lDirtied)
			{
				if (mLoadedSpans != null)
				{
					mLoadedSpans.Clear();
				}
			}
			// An empty or missing path draws nothing, but any path and the pen are still disposed.
			if (gp == null || gp.PointCount == 0)
			{
				if (gp != null) { gp.Dispose(); }
				lPen.Dispose();
				return;
			}
			g.ResetTransform();
			g.TranslateTransform(0.0f, 4.0f, MatrixOrder.Prepend);	// alignment from varying line thicknesses
			g.TranslateTransform(0.0f, lYOffset, MatrixOrder.Prepend);
			// The path takes the Y scale, not the Graphics, so the pen is not scaled with it.
			gp.Transform(new Matrix(1.0f, 0.0f, 0.0f, (float)(-lYFactor), 0.0f, 0.0f));
			g.TranslateTransform(0.0f, -halfThickness, MatrixOrder.Append);
			// Line thickness is simulated with repeated 1-pixel offsets, a vertical pass and then
			// a horizontal one. With thickness 3 the half is 1.5, so the loop runs at −1.5, −0.5
			// and 0.5, three draws stepping down one pixel each; thickness 1 draws once.
			for (float i = -halfThickness; i < halfThickness; i++)
			{
				try
				{
					g.DrawPath(lPen, gp);
				}
				catch
				{
					Trace.WriteLine("Error painting graphics path from T1 = " + inT1 + " to T2 = " + inT2);
				}
				g.TranslateTransform(0.0f, 1.0f, MatrixOrder.Append);
			}
			// The vertical pass leaves the offset at +halfThickness, so shifting by −halfThickness
			// on both axes returns it to zero vertically and starts the horizontal pass at
			// −halfThickness.
			g.TranslateTransform(-halfThickness, -halfThickness, MatrixOrder.Append);
			for (float i = -halfThickness; i < halfThickness; i++)
			{
				try
				{
					g.DrawPath(lPen, gp);
				}
				catch
				{
					Trace.WriteLine("Error painting graphics path from T1 = " + inT1 + " to T2 = " + inT2);
				}
				g.TranslateTransform(1.0f, 0.0f, MatrixOrder.Append);
			}
			gp.Dispose();
			lPen.Dispose();
		}

		private void DrawVGrid(Graphics g)
		{
			Pen lPen = new Pen(mGridColor);

			int top = 0;
			int bottom = this.Size.Height;
			// One line is drawn per tick from the first grid time up to the right edge;
			// TickmarkWidth must be positive for the loop to end.
			for (SampleTime lTime = ThisTimeAxis.FirstGridTime; lTime <= ThisTimeAxis.RightTime; lTime += ThisTimeAxis.TickmarkWidth)
			{
				int lX = ThisTimeAxis.TimeToXPos(new SampleTime(lTime)) - mTimeAxisPositionOffset.X;
				g.DrawLine(lPen, new Point(lX, top), new Point(lX, bottom));
			}
			lPen.Dispose();
		}

		private void DrawHGrid(Graphics g)
		{
			double lineVal = 0;
			// Only the zero line is drawn, and only when zero lies within the visible value range,
			// in a color slightly darker than the grid.
			if (BandYAxis.BottomSampleValue <= lineVal && lineVal <= BandYAxis.TopSampleValue)
			{
				Color c = Utilities.Utilities.Darken(mGridColor, 0.1);
				Pen lPen = new Pen(c);
				int yPix = BandYAxis.SampleValueToYPos(lineVal);
				g.DrawLine(lPen, new Point(0, yPix), new Point(Size.Width, yPix));
				lPen.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private IContainer components;

		#region UI stuff
		private Panel leftPanel;
		private Panel rightPanel;
		private SampleValueAxis sampleValueAxis1;
		private BandPlotArea bandPlotArea1;
		private GroupBox uiTopControl;
		private CheckBox drawEventsCheckBox;
		private CheckBox showYMarkersCheckBox;
		private ComboBox colorComboBox;
		private Panel colorSwatchPanel;
		#endregion

		/// <summary>
		/// Builds the child controls: a left panel holding the value axis, a right panel holding
		/// the plot area and the parameter group box, and the handlers for the parameter controls.
		/// </summary>
		private void InitializeComponent()
		{
			this.leftPanel = new System.Windows.Forms.Panel();
			this.sampleValueAxis1 = new DF.SampleValueAxis();
			this.rightPanel = new System.Windows.Forms.Panel();
			this.uiTopControl = new System.Windows.Forms.GroupBox();
			this.colorComboBox = new System.Windows.Forms.ComboBox();
			this.colorSwatchPanel = new System.Windows.Forms.Panel();
			this.drawEventsCheckBox = new System.Windows.Forms.CheckBox();
			this.showYMarkersCheckBox = new System.Windows.Forms.CheckBox();
			this.bandPlotArea1 = new DF.BandPlotArea();
			this.leftPanel.SuspendLayout();
			this.rightPanel.SuspendLayout();
			this.uiTopControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// leftPanel
			// 
			this.leftPanel.Controls.Add(this.sampleValueAxis1);
			this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftPanel.Location = new System.Drawing.Point(0, 0);
			this.leftPanel.Name = "leftPanel";
			this.leftPanel.Size = new System.Drawing.Size(83, 341);
			this.leftPanel.TabIndex = 1;
			// 
			// sampleValueAxis1
			// 
			this.sampleValueAxis1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.sampleValueAxis1.FontSize = 10F;
			this.sampleValueAxis1.Location = new System.Drawing.Point(-1, -1);
			this.sampleValueAxis1.Margin = new System.Windows.Forms.Padding(0);
			this.sampleValueAxis1.Name = "sampleValueAxis1";
			this.sampleValueAxis1.NominalOMChannel = null;
			this.sampleValueAxis1.NominalSensor = null;
			this.sampleValueAxis1.ShowMarkers = DF.EShowYMarkers.eShowBoth;
			this.sampleValueAxis1.ShowMarkersWhilePlotting = false;
			this.sampleValueAxis1.Size = new System.Drawing.Size(81, 341);
			this.sampleValueAxis1.TabIndex = 2;
			this.sampleValueAxis1.UnitsScale = 1D;
			// 
			// rightPanel
			// 
			this.rightPanel.Controls.Add(this.uiTopControl);
			this.rightPanel.Controls.Add(this.bandPlotArea1);
			this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rightPanel.Location = new System.Drawing.Point(83, 0);
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new System.Drawing.Size(650, 341);
			this.rightPanel.TabIndex = 2;
			// 
			// uiTopControl
			// 
			this.uiTopControl.Controls.Add(this.colorComboBox);
			this.uiTopControl.Controls.Add(this.colorSwatchPanel);
			this.uiTopControl.Controls.Add(this.drawEventsCheckBox);
			this.uiTopControl.Controls.Add(this.showYMarkersCheckBox);
			this.uiTopControl.Location = new System.Drawing.Point(111, 37);
			this.uiTopControl.Name = "uiTopControl";
			this.uiTopControl.Size = new System.Drawing.Size(286, 267);
			this.uiTopControl.TabIndex = 2;
			this.uiTopControl.TabStop = false;
			this.uiTopControl.Text = "Curve Plot Parameters";
			// 
			// colorComboBox
			// 
			this.colorComboBox.FormattingEnabled = true;
			this.colorComboBox.Location = new System.Drawing.Point(22, 89);
			this.colorComboBox.Name = "colorComboBox";
			this.colorComboBox.Size = new System.Drawing.Size(225, 21);
			this.colorComboBox.TabIndex = 8;
			this.colorComboBox.SelectionChangeCommitted += new System.EventHandler(this.colorComboBox_SelectionChangeCommitted);
			// 
			// colorSwatchPanel
			// 
			this.colorSwatchPanel.Location = new System.Drawing.Point(19, 122);
			this.colorSwatchPanel.Name = "colorSwatchPanel";
			this.colorSwatchPanel.Size = new System.Drawing.Size(228, 28);
			this.colorSwatchPanel.TabIndex = 7;
			// 
			// drawEventsCheckBox
			// 
			this.drawEventsCheckBox.AutoSize = true;
			this.drawEventsCheckBox.Location = new System.Drawing.Point(19, 60);
			this.drawEventsCheckBox.Name = "drawEventsCheckBox";
			this.drawEventsCheckBox.Size = new System.Drawing.Size(86, 17);
			this.drawEventsCheckBox.TabIndex = 6;
			this.drawEventsCheckBox.Text = "Draw events";
			this.drawEventsCheckBox.UseVisualStyleBackColor = true;
			this.drawEventsCheckBox.CheckedChanged += new System.EventHandler(this.drawEventsCheckBox_CheckedChanged);
			// 
			// showYMarkersCheckBox
			// 
			this.showYMarkersCheckBox.AutoSize = true;
			this.showYMarkersCheckBox.Location = new System.Drawing.Point(19, 33);
			this.showYMarkersCheckBox.Name = "showYMarkersCheckBox";
			this.showYMarkersCheckBox.Size = new System.Drawing.Size(104, 17);
			this.showYMarkersCheckBox.TabIndex = 1;
			this.showYMarkersCheckBox.Text = "Show Y Markers";
			this.showYMarkersCheckBox.UseVisualStyleBackColor = true;
			this.showYMarkersCheckBox.CheckedChanged += new System.EventHandler(this.showYMarkersCheckBox_CheckedChanged);
			// 
			// bandPlotArea1
			// 
			this.bandPlotArea1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bandPlotArea1.InstanceName = "BI2";
			this.bandPlotArea1.Location = new System.Drawing.Point(0, 0);
			this.bandPlotArea1.Name = "bandPlotArea1";
			this.bandPlotArea1.ParentBand = null;
			this.bandPlotArea1.Size = new System.Drawing.Size(650, 341);
			this.bandPlotArea1.TabIndex = 0;
			// 
			// POPlotCurve
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.rightPanel);
			this.Controls.Add(this.leftPanel);
			this.Name = "POPlotCurve";
			this.Size = new System.Drawing.Size(733, 341);
			this.leftPanel.ResumeLayout(false);
			this.rightPanel.ResumeLayout(false);
			this.uiTopControl.ResumeLayout(false);
			this.uiTopControl.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}

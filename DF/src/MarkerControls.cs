using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Utilities;
using EasyPNT;

namespace DF
{
	/// <summary>
	/// X-axis marker class, representing an indicator of a location on the X-axis
	/// </summary>
	public class XMarker : GuiControl
	{
		/// <summary>
		/// Event sent out when time changes and the various actions
		/// </summary>
		public enum EXMarkerState
		{
			/// <summary>
			/// Raised by the Time setter, including the setter calls made during a drag. Listeners
			/// may therefore see eTimeChanging followed by eDoingDrag for the same move.
			/// </summary>
			eTimeChanging = 0,	// Time changed because of an external API, not necessarily in drag
			eStartDrag,			// Time changed because of start drag through GUI
			eDoingDrag,			// Time changed because of drag through GUI
			eEndDrag			// Time changed because of end drag through GUI
		}

		/// <summary>
		/// Handlers receive the new time, the change since the previous time, and which of the
		/// states above caused it.
		/// </summary>
		public delegate void MarkerChangedEventHandler(object sender, MarkerChangedEventArgs e);

		private static Logger logger = new Logger("Markers");

		// Public properties
		#region Public Properties
		private bool mEnabled;
		/// <summary>
		/// Sets and returns the current Time for this Marker
		/// </summary>
		public Utilities.SampleTime Time
		{
			// While pinned or dragging, the stored time is returned. Otherwise the time is
			// recomputed from the current X position, so it follows the axis when it scrolls under
			// the marker.
			get
			{
				if (Pinned || InDrag)		// Can still use pointer time in drag if not clamping the time
				{
					// If pinned, or in a drag, we want the marker exact at the position we last dragged it to
					return mTime;
				}
				
				// Else, the timeline can move beneath the marker - we want the current time to be calculated from the current position
				return ParentTimeAxis.XPosToTime(Location.X + PositionTimeOffset);
			}
			// The value is clamped before storing: a pinned marker may sit anywhere between
			// FirstTime and LastTime, an unpinned one only inside the visible LeftTime to
			// RightTime range.
			set
			{
				Utilities.SampleTime new_time = value;

                if (Pinned)
                {
                    new_time = Utilities.Utilities.Clamp(new_time, ParentTimeAxis.FirstTime, ParentTimeAxis.LastTime);
                }
                else { new_time = Utilities.Utilities.Clamp(new_time, ParentTimeAxis.LeftTime, ParentTimeAxis.RightTime); }

				// Determine delta time from current time
				Utilities.SampleTime delta_time = new_time - Time;

				// Set the time
				mTime = new_time;

				// An unpinned marker outside a drag reads its time from its position, so move it there
				if (Enabled && !Pinned && !InDrag)
				{
					Location = new Point(ParentTimeAxis.TimeToXPos(new_time) - PositionTimeOffset, Location.Y);
					ParentTimeAxis.Invalidate();
				}

				// Fire off all the time changed message
				RaiseMarkerChanged(Time, delta_time, EXMarkerState.eTimeChanging);

				// Update
				DoUpdate();
			}
		}

		public bool Enabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

        /// <summary>
        /// The x offset added to the mouse pointer position when the marker is being dragged 
        /// </summary>
        public virtual int PositionTimeOffset
        {
            get
            {
                // The center marker's time is read at the middle of its width. For a control 11
                // pixels wide, the time is read at Location.X + 5.
                return Size.Width / 2;
            }
        }

		/// <summary>
		/// If true, we are pinned and do not move from our current time
		/// </summary>
		/// 
		private bool mPinned;
		public bool Pinned
		{
			get { return mPinned; }
			set { mPinned = value; }
		}

		public event MarkerChangedEventHandler MarkerChanged;

		/// <summary>
		/// ID of this marker - also displayed on the tooltip pop-up during dragging
		/// </summary>
		/// 
		private string mID = "";
		public string ID
		{
			get { return mID; }
			set { mID = value; }
		}

		private System.Windows.Forms.ToolTip mToolTip;

		/// <summary>
		/// Short-hand for the parent
		/// </summary>
		/// 
		protected TimeAxis ParentTimeAxis
		{
			get
			{
				// Assumes the parent control passed to the constructor is a TimeAxis; any other
				// parent makes this cast throw.
				return (TimeAxis)ParentControl;
			}
		}

		/// <summary>
		/// Image for the marker - painted in OnPaint
		/// </summary>
		/// 
		protected Bitmap mImageBM;
		protected Size mImageSize;

		/// <summary>
		/// Location of the pointer on the label as an offset from the X coordinates of the label
		/// </summary>
		/// 
		private int mVerticalOffset = 10;
		public int VerticalOffset
		{
			get
			{
				return mVerticalOffset;
			}
			set
			{
				mVerticalOffset = value;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Always passes this marker as the sender, whatever sender is given.
		/// </summary>
		public void OnMarkerChanged(object sender, MarkerChangedEventArgs e)
		{
			if (MarkerChanged != null) MarkerChanged(this, e);
		}

		#endregion

		#region Construction

		public XMarker(Control inParentControl) : base(inParentControl)
		{
			CommonInit();
		}

		/// <summary>
		/// Common init
		/// </summary>
		protected void CommonInit()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			BackColor = Color.Transparent;		// Important for the static label to be transparent

			Cursor = Cursors.SizeWE;

			// Create GUI
			InitializeComponent();

			// Create tooltip
			mToolTip = new ToolTip(components);
			// Hiding the tooltip once at construction stops it flickering at the top of the
			// control before the first interaction.
			mToolTip.Hide(this); // For some reason, the tooltip flickers at the top of the control, until then move/touch it the first time

			// Load image from resources
			mImageBM = DF.Properties.Resources.CenterMarker;
			mImageSize = mImageBM.Size;
			// The bottom-right pixel of the bitmap is taken as the background colour and made
			// transparent.
			mImageBM.MakeTransparent(mImageBM.GetPixel(mImageSize.Width - 1, mImageSize.Height - 1));

			// Make sure the background colour matches the bitmap
			BackColor = mImageBM.GetPixel(mImageSize.Width - 1, mImageSize.Height - 1);

            // Get image size
            Size = mImageSize;

            
			// We want to make our background purely transparent as we will draw the image manually
			// Use for static controls
			BackColor = Color.Transparent;

			// Allow dragging
			AllowXMove = true;
			// Markers only move horizontally; time is mapped from X alone.
			AllowYMove = false;
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Time has changed externally, we need to update logically
		/// </summary>
		/// 

		protected void RaiseMarkerChanged(Utilities.SampleTime newTime, EXMarkerState inState)
		{
			// Drag start and drag step carry a zero delta. Only the Time setter reports a real
			// delta.
			MarkerChangedEventArgs e = new MarkerChangedEventArgs(newTime, Utilities.SampleTime.Zero, inState);
			OnMarkerChanged(this, e);
		}
		protected void RaiseMarkerChanged(Utilities.SampleTime newTime, Utilities.SampleTime deltaTime, EXMarkerState inState)
		{
			MarkerChangedEventArgs e = new MarkerChangedEventArgs(newTime, deltaTime, inState);
			OnMarkerChanged(this, e);
		}

		protected override void HandleMouseDown(object sender, MouseEventArgs e)
		{
			if (!Enabled) return;

			base.HandleMouseDown(sender, e);

			// Stores the distance between the marker's screen position and the grab point. Each
			// move adds it back, so the marker does not jump to put its corner under the pointer.
			mMouseDownDelta = new PNT(this.ParentControl.PointToScreen(Location)) - MouseDownPositionScreen;

			// Reset move override point
			mMousePreviousPoint = new PNT(0, 0);

			// Show tooltip
			mToolTip.Show(ID.ToString() + ": " + ParentTimeAxis.FormatTimeString(Time), this, Location + new Size(20, -20));

			// Notify start drag
			RaiseMarkerChanged(Time, EXMarkerState.eStartDrag);
		}
		protected override void HandleMouseMove(object sender, MouseEventArgs e)
		{
			// A disabled marker ignores all mouse input, so it cannot be dragged.
			if (!Enabled) return;

			// Update Control pointer coords (screen point)
			PNT screen_point = new PNT((sender as Control).PointToScreen(e.Location));

			// Convert current drag position to parent client
			Point modified_state = this.ParentControl.PointToClient((Point)(screen_point + mMouseDownDelta));


			// Move
			base.HandleMouseMove(sender, e);

			// Also convert position time
			if (!InDrag) return;

			// Filter out mouse moves that occur because a tooltip pops up under the screen position
			if ((Point)mMousePreviousPoint == e.Location) return;
			else mMousePreviousPoint = new PNT(e.Location);

			// Show tooltip
			mToolTip.Show(ID.ToString() + ": " + ParentTimeAxis.FormatTimeString(Time), this, new Point(20, -20));

			// *********** OVERRIDE TIME and LOCATION ***********
			{
				// Set new time based on new X position
				Time = ParentTimeAxis.XPosToTime(modified_state.X + PositionTimeOffset);

				// Update X position based on time along, as set in TIME setter
				Location = new Point(modified_state.X, Location.Y);
			}
			// *********** END - OVERRIDE TIME and LOCATION ***********

			// Update time externally
			RaiseMarkerChanged(Time, EXMarkerState.eDoingDrag);
			// The parent is repainted so the guide lines are redrawn at the new position.
			ParentControl.Invalidate();
		}
		
		protected override void HandleMouseUp(object sender, MouseEventArgs e)
		{
			if (!Enabled) return;

			base.HandleMouseUp(sender, e);
			RaiseMarkerChanged(Time, EXMarkerState.eEndDrag);

			// Finish dragging and draw only this tail
			PaintTails(true);
			// The old guide line is always erased; a pinned marker then draws it again at its
			// final position.
			if (Pinned) { PaintTails(false); }

			mToolTip.Hide(this);
		}
		#endregion

		#region DoUpdate() and Painting

		/// <summary>
		/// Drag to a supplied new time
		/// </summary>
		/// 
		public void DragTo(Utilities.SampleTime inNewTime)
		{
			// Must start drag first so times are not overwritten
			InDrag = true;

			// Finish painting old tail
			PaintTails(true);

			// Set new time
			Time = inNewTime;

			// Set new position
			Location = new Point(ParentTimeAxis.TimeToXPos(Time) - PositionTimeOffset, Location.Y);
				
			// The Time setter ran while InDrag was true, so DoUpdate did not reposition the
			// control; Location is set directly here instead.
			ParentControl.Invalidate();
			
			// Start paint of new tail
			PaintTails(false);

			// Done dragging
			InDrag = false;
		}

		/// <summary>
		/// Paint event, paints the marker image
		/// </summary>
		/// 
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (!Enabled) return;

			Graphics G = e.Graphics;

			int width = Size.Width;

			PNT x_axis_offset = new PNT(PositionTimeOffset, 1);

			int offset1 = 1;

			PNT p1 = new PNT(x_axis_offset.x, offset1);


			// Create a transparent brush
			base.OnPaintBackground(e);
			using (Brush bgBrush = new SolidBrush(Color.Transparent))
			{
				G.FillRectangle(bgBrush, new Rectangle(new Point(0, 0), Size));
			}

			// Draw the image to the top panel
			// Move point before drawing
			if (mImageBM != null) { G.DrawImage(mImageBM, (Point)(p1 - GetImageOffset())); }
		}

		/// <summary>
		/// Draw / erases tails at start of drag and end of drag
		/// </summary>
		/// 

		protected void PaintTails(bool inErase)
		{
			if (!Enabled) return;

			// Only draw if visible
			if (!ParentTimeAxis.IsTimeVisible(Time)) return;
			// No guide lines are drawn in chart plotter mode.
			if (DFController.Get().ChartPlotterMode) return;
			// Get time axis half-X position on the time axis
			int taXPos = ParentTimeAxis.TimeToXPos(Time);

			// Get screen point for PointToClient() calls
			Point taScreen = ParentTimeAxis.PointToScreen(new Point(taXPos, 0));

			// Draws or erases one vertical guide line on every linked chart control at this
			// marker's screen X.
			for (int i = 0; i < ParentTimeAxis.MarkerTailControls.Count; i++)
			{
				Control c = ParentTimeAxis.MarkerTailControls[i];

				using (Graphics g = Graphics.FromHwnd(c.Handle))
				{
					PaintOneTail(c, g, inErase, taScreen);
				}
			}
		}
		private void PaintOneTail(Control inControl, Graphics inG, bool inErase, Point taScreen)
		{
			// Convert time axis screen point to a client point for this graph
			Point markerPoint = inControl.PointToClient(taScreen);
			int height = inControl.Size.Height;

			// Set up points to draw the tail from

			Point taskClientWindow1 = new Point(markerPoint.X, 0);
			Point taskClientWindow2 = new Point(markerPoint.X, height);

			// Create pen

			Color penColour = Utilities.Utilities.CalcContrastingColor(inControl.BackColor, 0.4);

			// If erasing, invalidate the strip rectangle

			if (inErase)
			{
				// Erasing invalidates a 1-pixel-wide strip so the chart repaints over the old
				// line, rather than drawing over it in the background colour.
				inControl.Invalidate(new Rectangle(taskClientWindow1.X, 0, 1, height));
			}
			else
			{
				// Draw tail
				Pen p = new Pen(penColour);
				inG.DrawLine(p, taskClientWindow1, taskClientWindow2);
			}
		}

		/// <summary>
		/// Repaint all required tails
		/// </summary>
		/// 
		public void RefreshTail(Control inControl, Graphics inG)
		{
			if (!Enabled) return;

			// Get time axis half-X position on the time axis
			int taXPos = ParentTimeAxis.TimeToXPos(Time);

			// Get screen point for PointToClient() calls
			Point taScreen = ParentTimeAxis.PointToScreen(new Point(taXPos, 0));

			// Called from a chart's own paint so the guide line survives that chart's repaint.
			PaintOneTail(inControl, inG, false, taScreen);
		}

		/// <summary>
		/// May be overridden - updates the marker
		/// </summary>
		/// 

		public override void DoUpdate()
		{
			if (!Enabled) return;

			// The control's left edge equals the X of the time minus PositionTimeOffset, the
			// inverse of the Time getter.
			int newXPos = ParentTimeAxis.TimeToXPos(Time) - PositionTimeOffset;

			// Moving and invalidating only on a real change avoids repainting the whole axis for
			// every update.
			if (Location.X != newXPos)
			{
				// Set our position
				Location = new Point(newXPos, Location.Y);

				// Redraw tails
				ParentTimeAxis.Invalidate();
			}
		}

		protected virtual PNT GetImageOffset()
		{
			// Centers the image horizontally on the time point.
			return new PNT(mImageSize.Width / 2, 0);
		}

		#endregion

		#region Dispose and InitializeComponent

		/// <summary>
		/// Dispose
		/// </summary>
		/// 
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) components.Dispose();
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;
		private Utilities.SampleTime mTime = new Utilities.SampleTime(0.0);
		private PNT mMouseDownDelta = new PNT(0, 0);
		private PNT mMousePreviousPoint = new PNT(0, 0);

		/// <summary>
		/// Init in designer
		/// </summary>
		/// 
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();
			// 
			// Marker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.Name = "Marker";
			this.ResumeLayout(false);

		}

		#endregion
	}

	/// <summary>
	/// LeftMarker class
	/// </summary>
	/// 

	public class LeftMarker : XMarker
	{
		public LeftMarker(Control inParentControl) : base(inParentControl)
		{
			mImageBM = DF.Properties.Resources.LeftMarker;
			mImageSize = mImageBM.Size;
			// For the left marker, the top-left pixel is the background colour made transparent.
			mImageBM.MakeTransparent(mImageBM.GetPixel(0, 0));

			// Offset from top of Marker Control to marker location
			VerticalOffset = 27;
		}

        public override int PositionTimeOffset
        {
            get
            {
                // The left marker's time point is at its right edge.
                return Size.Width;
            }
        }

		protected override PNT GetImageOffset()
		{
			// The image is drawn to the left of the time point.
			return new PNT(mImageSize.Width, 0);
		}
	}

	/// <summary>
	/// RightMarker class
	/// </summary>
	/// 

	public class RightMarker : XMarker
	{
		public RightMarker(Control inParentControl) : base(inParentControl)
		{
			mImageBM = DF.Properties.Resources.RightMarker;
			mImageSize = mImageBM.Size;
			mImageBM.MakeTransparent(mImageBM.GetPixel(mImageSize.Width - 1, mImageSize.Height - 1));

			// Offset from top of Marker Control to marker location
			VerticalOffset = 27;
		}

        public override int PositionTimeOffset
        {
            get
            {
                // The right marker's time point is at its left edge.
                return 0;
            }
        }

		protected override PNT GetImageOffset()
		{
			return new PNT(0, 0);
		}
	}

	/// <summary>
	/// Event for when time changed
	/// </summary>
	/// 
	public class MarkerChangedEventArgs : EventArgs
	{
		public XMarker.EXMarkerState mState;
		public Utilities.SampleTime mNewTime = new Utilities.SampleTime(0);
		public Utilities.SampleTime mDeltaTime = new Utilities.SampleTime(0);

		public MarkerChangedEventArgs(Utilities.SampleTime inNewTime, Utilities.SampleTime inDeltaTime, XMarker.EXMarkerState inState)
		{
			mNewTime = inNewTime;
			mDeltaTime = inDeltaTime;
			mState = inState;
		}
	}

	/// <summary>
	/// Panel that updates marker information (time readout)
	/// </summary>
	/// 

	public class MarkerReadoutPanel : Panel
	{
		#region Variables

		private TimeAxis mTimeAxis;
		public TimeAxis MainTimeAxis
		{
			get
			{
				return mTimeAxis;
			}
			set
			{
				mTimeAxis = value;
			}
		}

		private Font mLabelFontBig;
		private Font mLabelFontSmall;
		private System.ComponentModel.IContainer components;
		#endregion

		#region Construction / Destruction
		/// <summary>
		/// Initializes a new instance of the MarkerReadoutPanel class
		/// </summary>
		/// 
		public MarkerReadoutPanel()
		{
			// Create controls
			InitializeComponent();

			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);

			FontFamily fontFamily = FontFamily.GenericSansSerif;
			mLabelFontBig = new Font(fontFamily, 12, FontStyle.Bold, GraphicsUnit.Pixel);

			FontFamily fontFamily2 = FontFamily.GenericSansSerif;
			mLabelFontSmall = new Font(fontFamily2, 10, FontStyle.Regular, GraphicsUnit.Pixel);
		}

		#endregion

		#region Public Methods
		public void UpdateDisplay()
		{
			Invalidate(true); //we're not in the onpaint method, so we need to invalidate it.
		}
		#endregion

		#region Event Handling

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

			Brush brush = new SolidBrush(Color.Black);

			Rectangle rectCenter = new Rectangle(0, 0, Size.Width, Size.Height / 2);
			// The lower half is split 10 pixels left of the center, giving the frequency readout
			// the wider side.
			Rectangle cornerLeft = new Rectangle(0, Size.Height / 2, (Size.Width / 2) - 10, Size.Height / 2);
			Rectangle cornerRight = new Rectangle((Size.Width / 2) - 10, Size.Height / 2, (Size.Width / 2) + 10, Size.Height / 2);

			string str;
			Utilities.SampleTime deltaTimeSec = new Utilities.SampleTime(0);
			double freqHz = 0;
			
			Utilities.TimeImagerInfo tii = DFController.Get().FirstAvailableDateTime;
			
			base.OnPaint(e);
			
			if(MainTimeAxis == null)
				return;
			
			// CTI
			str = MainTimeAxis.FormatTimeString(MainTimeAxis.CTI.Time);
			g.DrawString(str, mLabelFontBig, brush, rectCenter, format);

			// Delta T and frequency are shown only when the panel is wider than 150 pixels,
			// leaving room for the two half-width readouts.
			if(Width > 150)
			{
				// Delta T
				str = "ΔT: " + MainTimeAxis.FormatTimeStringRel(MainTimeAxis.RM.Time - MainTimeAxis.LM.Time);
				// Delta T is right marker minus left marker, so it is negative when the markers
				// cross.
				deltaTimeSec = MainTimeAxis.RM.Time - MainTimeAxis.LM.Time;
				g.DrawString(str, mLabelFontSmall, brush, cornerLeft, format);

				// Frequency
				freqHz = (1/deltaTimeSec.ToSeconds(tii)); // Convert to seconds then divide by deltat
	        	str = "1/ΔT: " + freqHz.ToString("###0.00") + " Hz";
	        	g.DrawString(str, mLabelFontSmall, brush, cornerRight, format);
			}
			// Clean up
	        brush.Dispose();
		}

		#endregion

		#region Dispose / Initialize Component

		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Init in designer
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// MarkerReadoutPanel
			// 
			components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion
	}
}

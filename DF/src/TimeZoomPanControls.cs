/*
 * Provides a horizontal time-axis strip: an owner-drawn scroll bar plus a user control that lays
 * it out beside zoom widgets. It also defines an event-args type that reports either a time or
 * zoom change or a marker change. The scroll bar maps its integer Value, LargeChange and marker
 * positions to pixels with the same ratio, RealBounds.Width / (Maximum - Minimum), for both
 * painting and dragging. OnPaint stores the handle rectangle in mHandleBounds, and the mouse
 * handlers hit-test against it, so a drag can only start once a paint has happened. Property
 * setters do not repaint, so callers must invalidate after changing them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Utilities;
using Base;

namespace DF
{
	/// <summary>
	/// Carries either a time-axis change (first constructor) or a marker change (second
	/// constructor); mDeltaTime stays Zero unless a caller sets it.
	/// </summary>
	public class TimeAxisChangedEventArgs : EventArgs
	{
		public bool mLeftTimeChanged;
		public bool mZoomChanged;
		public bool mUpdateReadouts;
		public bool mMarkerChanged;
		public XMarker mMarker;
		public SampleTime mDeltaTime = SampleTime.Zero;
		
		public TimeAxisChangedEventArgs( bool inTimeChanged, bool inZoomChanged, bool inUpdateReadouts )
		{
			mLeftTimeChanged = inTimeChanged;
			mZoomChanged      = inZoomChanged;
			mUpdateReadouts = inUpdateReadouts;
		}

		/// <summary>
		/// Only mMarkerChanged is set here, so the time, zoom and readout flags stay false.
		/// </summary>
		public TimeAxisChangedEventArgs( XMarker inChangingMarker )
		{
			mMarkerChanged = true;
			mMarker = inChangingMarker;
		}

		/// <summary>
		/// Only the left-time, zoom and delta fields are printed; the readout and marker fields are
		/// left out.
		/// </summary>
		public override string ToString()
		{
			return "LeftTimeChange: " + mLeftTimeChanged.ToString() + ", mZoomChanged: " + mZoomChanged.ToString() + ", mDeltaTime: " + mDeltaTime.ToString();
		}
	}


	/// <summary>
	/// Owner-drawn horizontal scroll bar. Value is kept between Minimum and Maximum - LargeChange,
	/// so the handle's right edge never passes Maximum.
	/// </summary>
	public class TimeScrollBar : Panel
	{
		#region Local Variables
		bool mHover = false;
		bool mDragging = false;
		Point mDragStart;
		/// <summary>
		/// Value captured at mouse-down; every drag move is measured from this base rather than
		/// from the current Value.
		/// </summary>
		int mValueStart;
		/// <summary>
		/// Rewritten on each paint and read by hover and mouse-down hit-tests. It stays empty until
		/// the first paint.
		/// </summary>
		Rectangle mHandleBounds;
		int mMinimum, mMaximum;
		int mValue;
		int mLargeChange;
		string mBarText = "";
		bool mShowMarkers = false;
		/// <summary>
		/// Marker and leading-time locations use the same units as Value and are turned into pixels
		/// only in OnPaint.
		/// </summary>
		int mLeftMarkerLocation = 0;
		int mRightMarkerLocation = 0;
		int mLeadingTimeLocation = 0;
		#endregion Local Variables

		public TimeScrollBar()
		{
			// The handle position and width depend on the control's width, so a resize must
			// repaint.
			ResizeRedraw = true;
			DoubleBuffered = true;
			mHandleBounds = new Rectangle();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint( e );
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle RealBounds = GetRealBounds();

			// draw horiz bar
			using (Pen p = new Pen( Brushes.DarkGray, 5 ))
			{
				p.StartCap = LineCap.NoAnchor;
				p.EndCap = LineCap.ArrowAnchor;

				// The bar runs the full usable width at mid-height, with an arrow cap at the right
				// end.
				g.DrawLine( p, 0, RealBounds.Top + RealBounds.Height / 2, RealBounds.Width, RealBounds.Top + RealBounds.Height / 2);
			}

			// draw handle
			int HandleLocX = Utilities.Utilities.RoundI( (double) RealBounds.Width * ( Value      - Minimum ) / ( Maximum - Minimum ) );
			// The handle width is LargeChange's share of the range. LargeChange 100 of 1000 at
			// width 500 gives 50 px.
			int HandleWidth = Utilities.Utilities.RoundI( (double) RealBounds.Width * LargeChange / ( Maximum - Minimum ) );
			// Keeps the handle at least 10 px wide so it can still be grabbed when LargeChange is
			// small against the range.
			HandleWidth = Math.Max( HandleWidth, 10 );

			mHandleBounds.Location = new Point( HandleLocX, RealBounds.Top );
			mHandleBounds.Size = new Size( HandleWidth, RealBounds.Height );

			// The themed thumb is used when visual styles are available; the gradient round-rect
			// below is the fallback. Dragging takes priority over hover for the state.
			if (ScrollBarRenderer.IsSupported)
			{
				System.Windows.Forms.VisualStyles.ScrollBarState State;

				if (mDragging)
				{
					State = System.Windows.Forms.VisualStyles.ScrollBarState.Pressed;
				}
				else if (mHover)
				{
					State = System.Windows.Forms.VisualStyles.ScrollBarState.Hot;
				}
				else
				{
					State = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
				}

				ScrollBarRenderer.DrawHorizontalThumb( g, mHandleBounds, State );
			}
			else
			{
				Brush b;
				if (mDragging)
				{
					// The gradient runs dark-to-light while dragging and light-to-dark otherwise,
					// so a pressed handle looks inverted.
					b = new LinearGradientBrush(mHandleBounds, Utilities.Utilities.Darken( Color.LightBlue, 0.1), Utilities.Utilities.Lighten( Color.LightBlue, 0.1 ), LinearGradientMode.Vertical );
				}
				else
				{
					b = new LinearGradientBrush(mHandleBounds, Utilities.Utilities.Lighten( Color.LightBlue, 0.1), Utilities.Utilities.Darken( Color.LightBlue, 0.1 ), LinearGradientMode.Vertical );
				}
				Utilities.Utilities.FillRoundRect( g, b, mHandleBounds, 3 );
				b.Dispose();

				Utilities.Utilities.DrawRoundRect( g, Pens.Blue, mHandleBounds, 3 );
			}


			if (ShowMarkers == true)
			{
				// The left marker image is shifted left by its own width, so its right edge sits
				// on the marker time. The right marker starts at its time.
				int lLeftMarkerLocX = Utilities.Utilities.RoundI((double)RealBounds.Width * (LeftMarkerLocation - Minimum) / (Maximum - Minimum) ) - DF.Properties.Resources.LeftMarker.Width;
				int lRightMarkerLocX = Utilities.Utilities.RoundI((double)RealBounds.Width * (RightMarkerLocation - Minimum) / (Maximum - Minimum));
				g.DrawImage(DF.Properties.Resources.LeftMarker, lLeftMarkerLocX, RealBounds.Top + 2);
				g.DrawImage(DF.Properties.Resources.RightMarker, lRightMarkerLocX, RealBounds.Top + 2);
			}

			// The red leading-time line is drawn whether or not markers are shown.
			int lLeadingTimeLocX = Utilities.Utilities.RoundI((double)RealBounds.Width * (LeadingTimeLocation - Minimum) / (Maximum - Minimum));
			g.FillRectangle(Brushes.Red, lLeadingTimeLocX, RealBounds.Top, 2, RealBounds.Height);

			// Text is drawn only when it fits inside the handle.
			if (g.MeasureString( BarText, Font ).Width < mHandleBounds.Width)
			{
				StringFormat sf = new StringFormat();

				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;

				// Hover draws the text in the normal text colour; otherwise it uses a dimmer
				// system colour.
				if (mHover)
				{
					g.DrawString( BarText, Font, SystemBrushes.ControlText, mHandleBounds, sf );
				}
				else
				{
					g.DrawString( BarText, Font, SystemBrushes.ControlDarkDark, mHandleBounds, sf );
				}
			}

			
		}

		/// <summary>
		/// Insets 3 px at top and bottom and trims 5 px on the right. Painting and drag math both
		/// use this width, so the handle stays under the cursor.
		/// </summary>
		private Rectangle GetRealBounds()
		{
			Rectangle lClientRectangle = this.ClientRectangle;
			lClientRectangle.Location = new Point( lClientRectangle.Location.X, lClientRectangle.Location.Y + 3 );
			lClientRectangle.Width -= 5;
			lClientRectangle.Height -= 6;


			return ( lClientRectangle );
		}

		private void RecomputeHover(Point p)
		{
			// The point is tested against the rectangle from the last paint, so hover follows what
			// is on screen.
			bool Hover = mHandleBounds.Contains( p );

			// Repaints only when the hover state flips, not on every mouse move.
			if (Hover != mHover)
			{
				mHover = Hover;
				Invalidate();
			}
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter( e );

			// The point (0,0) is above the handle, whose top is at y 3, so this always clears
			// hover.
			RecomputeHover( new Point() );
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave( e );

			RecomputeHover( new Point() );
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove( e );

			RecomputeHover( e.Location );

			if (mDragging)
			{
				// Horizontal pixel distance from the mouse-down point; vertical motion is ignored.
				int lDelta = e.Location.X - mDragStart.X;

				// Multiplies before dividing to keep integer precision. With width 500 and range
				// 1000, a 3 px drag gives 6.
				lDelta = lDelta * ( Maximum - Minimum ) / GetRealBounds().Width;

				// Measured from the value at mouse-down, so truncation does not build up over many
				// moves.
				Value = (mValueStart + lDelta);

				// Refresh paints now, before Scroll handlers run.
				this.Refresh();

				// Raised on every move while dragging, with the already-clamped Value.
				OnScroll( new ScrollEventArgs( ScrollEventType.ThumbTrack, Value ) );
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown( e );

			// Only a left-button press inside the handle starts a drag. A click elsewhere on the
			// bar does not move the handle.
			if (mHandleBounds.Contains( e.Location ) && e.Button == MouseButtons.Left)
			{
				mDragging = true;
				mDragStart = e.Location;
				// The starting Value is recorded so later moves add to this fixed base.
				mValueStart = Value;
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp( e );

			if (mDragging)
			{
				mDragging = false;
				Invalidate();

				// EndScroll is raised once per drag, after mDragging has been cleared, so handlers
				// see a finished drag.
				OnScroll( new ScrollEventArgs( ScrollEventType.EndScroll, Value ) );
			}
		}

		/// <summary>
		/// Neither bound repaints or re-clamps Value when set.
		/// </summary>
		public int Minimum
		{
			get { return mMinimum; }
			set { mMinimum = value; }
		}

		public int Maximum
		{
			get { return mMaximum; }
			set { mMaximum = value; }
		}

		public int Value
		{
			get { return mValue; }
			// Clamps only when assigned. Changing Minimum, Maximum or LargeChange later does not
			// re-clamp Value. With Minimum 0, Maximum 1000 and LargeChange 100, the range is 0 to
			// 900.
			set { mValue = Math.Min( Math.Max( value, Minimum ), Maximum-LargeChange ); }
		}

		/// <summary>
		/// Sets both the handle width and the upper limit of Value (Maximum - LargeChange).
		/// </summary>
		public int LargeChange
		{
			get { return mLargeChange; }
			set { mLargeChange = value; }
		}

		/// <summary>
		/// Shown centred on the handle only when it fits within the handle width.
		/// </summary>
		public string BarText
		{
			get { return mBarText; }
			set { mBarText = value; }
		}

		public bool ShowMarkers
		{
			get { return (mShowMarkers); }
			set { mShowMarkers = value; }
		}

		public int LeftMarkerLocation
		{
			get { return (mLeftMarkerLocation); }
			set { mLeftMarkerLocation = value; }
		}

		public int RightMarkerLocation
		{
			get { return (mRightMarkerLocation); }
			set { mRightMarkerLocation = value; }

		}

		/// <summary>
		/// The red line is drawn at this position even when ShowMarkers is false.
		/// </summary>
		public int LeadingTimeLocation
		{
			get { return (mLeadingTimeLocation); }
			set { mLeadingTimeLocation = value; }
		}
	}


	public class TimeZoomPanControls : UserControl
	{
		public TimeZoomPanControls()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			// components is released only when disposing from managed code and after it has been
			// created.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Builds a 22-px strip: the zoom control between the zoom-in and zoom-out buttons on the
		/// left, and the clock icon and scroll bar on the right, split at 265 px. Both buttons
		/// start disabled, and the scroll bar's range and LargeChange start at zero, so the owner
		/// must set them before the bar is usable.
		/// </summary>
		private void InitializeComponent()
		{
			this.bottomSplitContainer = new System.Windows.Forms.SplitContainer();
			this.ZoomControl = new DF.ZoomControl();
			this.buttonZoomOut = new System.Windows.Forms.Button();
			this.buttonZoomIn = new System.Windows.Forms.Button();
			this.TimeAxisScrollBar = new DF.TimeScrollBar();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.bottomSplitContainer)).BeginInit();
			this.bottomSplitContainer.Panel1.SuspendLayout();
			this.bottomSplitContainer.Panel2.SuspendLayout();
			this.bottomSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			this.SuspendLayout();
			// 
			// bottomSplitContainer
			// 
			this.bottomSplitContainer.BackColor = System.Drawing.Color.DarkGray;
			this.bottomSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bottomSplitContainer.Location = new System.Drawing.Point(0, 0);
			this.bottomSplitContainer.Name = "bottomSplitContainer";
			// 
			// bottomSplitContainer.Panel1
			// 
			this.bottomSplitContainer.Panel1.Controls.Add(this.ZoomControl);
			this.bottomSplitContainer.Panel1.Controls.Add(this.buttonZoomOut);
			this.bottomSplitContainer.Panel1.Controls.Add(this.buttonZoomIn);
			// 
			// bottomSplitContainer.Panel2
			// 
			this.bottomSplitContainer.Panel2.Controls.Add(this.TimeAxisScrollBar);
			this.bottomSplitContainer.Panel2.Controls.Add(this.pictureBox3);
			this.bottomSplitContainer.Size = new System.Drawing.Size(800, 22);
			this.bottomSplitContainer.SplitterDistance = 265;
			this.bottomSplitContainer.SplitterWidth = 10;
			this.bottomSplitContainer.TabIndex = 9;
			// 
			// ZoomControl
			// 
			this.ZoomControl.BackColor = System.Drawing.SystemColors.Control;
			this.ZoomControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ZoomControl.Location = new System.Drawing.Point(26, 0);
			this.ZoomControl.Maximum = 1000;
			this.ZoomControl.Minimum = 0;
			this.ZoomControl.Name = "ZoomControl";
			this.ZoomControl.Size = new System.Drawing.Size(213, 22);
			this.ZoomControl.TabIndex = 0;
			this.ZoomControl.Value = 0;
			// 
			// buttonZoomOut
			// 
			this.buttonZoomOut.BackColor = System.Drawing.SystemColors.Control;
			this.buttonZoomOut.Dock = System.Windows.Forms.DockStyle.Right;
			this.buttonZoomOut.Enabled = false;
			this.buttonZoomOut.FlatAppearance.BorderSize = 0;
			this.buttonZoomOut.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonZoomOut.Image = global::DF.Properties.Resources.ZoomOutTimeBut_Image;
			this.buttonZoomOut.Location = new System.Drawing.Point(239, 0);
			this.buttonZoomOut.Name = "buttonZoomOut";
			this.buttonZoomOut.Size = new System.Drawing.Size(26, 22);
			this.buttonZoomOut.TabIndex = 1;
			this.buttonZoomOut.UseVisualStyleBackColor = false;
			// 
			// buttonZoomIn
			// 
			this.buttonZoomIn.BackColor = System.Drawing.SystemColors.Control;
			this.buttonZoomIn.Dock = System.Windows.Forms.DockStyle.Left;
			this.buttonZoomIn.Enabled = false;
			this.buttonZoomIn.FlatAppearance.BorderSize = 0;
			this.buttonZoomIn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonZoomIn.Image = global::DF.Properties.Resources.ZoomInTimeBut_Image;
			this.buttonZoomIn.Location = new System.Drawing.Point(0, 0);
			this.buttonZoomIn.Name = "buttonZoomIn";
			this.buttonZoomIn.Size = new System.Drawing.Size(26, 22);
			this.buttonZoomIn.TabIndex = 0;
			this.buttonZoomIn.UseVisualStyleBackColor = false;
			// 
			// TimeAxisScrollBar
			// 
			this.TimeAxisScrollBar.BackColor = System.Drawing.SystemColors.Control;
			this.TimeAxisScrollBar.BarText = "";
			this.TimeAxisScrollBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TimeAxisScrollBar.LargeChange = 0;
			this.TimeAxisScrollBar.LeadingTimeLocation = 0;
			this.TimeAxisScrollBar.LeftMarkerLocation = 0;
			this.TimeAxisScrollBar.Location = new System.Drawing.Point(26, 0);
			this.TimeAxisScrollBar.Margin = new System.Windows.Forms.Padding(50, 0, 0, 0);
			this.TimeAxisScrollBar.Maximum = 0;
			this.TimeAxisScrollBar.Minimum = 0;
			this.TimeAxisScrollBar.Name = "TimeAxisScrollBar";
			this.TimeAxisScrollBar.RightMarkerLocation = 0;
			this.TimeAxisScrollBar.ShowMarkers = false;
			this.TimeAxisScrollBar.Size = new System.Drawing.Size(499, 22);
			this.TimeAxisScrollBar.TabIndex = 4;
			this.TimeAxisScrollBar.TabStop = true;
			this.TimeAxisScrollBar.Value = 0;
			// 
			// pictureBox3
			// 
			this.pictureBox3.BackColor = System.Drawing.SystemColors.Control;
			this.pictureBox3.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBox3.Image = global::DF.Properties.Resources.SmallClock;
			this.pictureBox3.Location = new System.Drawing.Point(0, 0);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(26, 22);
			this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox3.TabIndex = 5;
			this.pictureBox3.TabStop = false;
			// 
			// TimeZoomPanControls
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.bottomSplitContainer);
			this.Name = "TimeZoomPanControls";
			this.Size = new System.Drawing.Size(800, 22);
			this.bottomSplitContainer.Panel1.ResumeLayout(false);
			this.bottomSplitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.bottomSplitContainer)).EndInit();
			this.bottomSplitContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			this.ResumeLayout(false);

		}

		private IContainer components;
		private SplitContainer bottomSplitContainer;
		/// <summary>
		/// Public so the owning view can set ranges, subscribe to Scroll and enable the buttons
		/// directly.
		/// </summary>
		public ZoomControl ZoomControl;
		public TimeScrollBar TimeAxisScrollBar;
		private PictureBox pictureBox3;
		public Button buttonZoomIn;
		public Button buttonZoomOut;

	}

}

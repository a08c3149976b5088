/*
 * Draws a draggable horizontal marker on a SampleValueAxis and can draw matching "tail" lines
 * across other controls. The parent axis forwards its mouse and paint events to HandleMouseDown,
 * HandleMouseMove, HandleMouseUp and Paint. A press inside the marker starts a drag, each move
 * turns the pointer's Y back into a value, and release ends the drag. Each step raises
 * MarkerChanged with its state. Setting Value clamps it to the axis's sample range, raises
 * eValueChanging and moves the bounds through DoUpdate. TopMarker and BottomMarker supply the
 * image and decide which pixel row of the bounds stands for the value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EasyPNT;

namespace DF
{
	public abstract class YMarker
	{
		public enum EYMarkerState { eValueChanging, eStartDrag, eDoingDrag, eEndDrag, eVisibilityChanged };
		public delegate void YMarkerChangedEventHandler(object sender, YMarkerChangedEventArgs e);

		/// <summary>
		/// This must be a SampleValueAxis: ParentYAxis casts it on every use, and any other control
		/// type makes that cast throw.
		/// </summary>
		private Control mParentControl;
		private String mID = ""; // ID not automatically set
		private Double mValue;
		private Boolean mEnabled = false;
		private bool mShowTails = false;
		private Color mTailColor = Color.WhiteSmoke;

		private Base.DrawingParameters mDP;
		private Point mLocation;
		private Size mSize;
		private bool InDrag;
		private ToolTip mToolTip;

		public YMarker(Control inParentControl)
		{
			mParentControl = inParentControl;
			CommonInit();
		}

		protected void CommonInit()
		{
			mToolTip = new System.Windows.Forms.ToolTip();
			mToolTip.Hide(mParentControl);
		}

        public Double Value 
		{ 
			get { return mValue; }
			set
            {
                double newVal = value;
                newVal = Utilities.Utilities.Clamp(newVal, ParentYAxis.FirstSampleValue, ParentYAxis.LastSampleValue);

                mValue = newVal;
                // The event fires before DoUpdate, so handlers see the new, clamped value while
                // Location still holds the old position.
                RaiseMarkerChanged(Value, YMarker.EYMarkerState.eValueChanging);
                DoUpdate();
            }
		}
		public Boolean Enabled { get { return mEnabled; } set { mEnabled = value; } }
		public string ID { get { return mID; } set { mID = value; } }
		protected SampleValueAxis ParentYAxis { get { return (SampleValueAxis)mParentControl; } }

		public bool ShowTails {
			get { return mShowTails; }
			set { mShowTails = value; }
		}

		public Base.DrawingParameters DP { get { return mDP; } set { mDP = value; } }
		public Point Location { get { return mLocation; } set { mLocation = value; } }
		public Size Size { get { return mSize; } set { mSize = value; } }

		public event YMarkerChangedEventHandler MarkerChanged;
		public void OnMarkerChanged(Object sender, YMarkerChangedEventArgs e)
		{
			if (MarkerChanged != null)
			{
				MarkerChanged(this, e);
			}
		}

		protected void RaiseMarkerChanged(double newValue, EYMarkerState inState)
		{
			YMarkerChangedEventArgs e = new YMarkerChangedEventArgs(newValue, inState);
			OnMarkerChanged(this, e);
		}

		/// <summary>
		/// Pixel distance from the top of the bounds to the row that represents Value. With the
		/// default and a height of 10, that row is 5 pixels down.
		/// </summary>
		public virtual int PositionValueOffset { get { return Size.Height / 2;  } }

		public bool HandleMouseDown(object sender, MouseEventArgs e)
		{
			Rectangle bounds = new Rectangle(Location, Size);
			if (bounds.Contains(e.Location))
			{
				// A disabled marker doesn't claim the press even when the press falls inside its
				// bounds.
				if (!Enabled)
					return false;

				mToolTip.Show(ID.ToString() + ": " + ParentYAxis.FormatValueStringFromVolts(Value, ParentYAxis.NominalOMChannel), mParentControl, Location + (Size)mToolTipOffset);

				InDrag = true;
				// Remembers where inside the marker the press landed, so the marker doesn't jump
				// under the pointer while dragging.
				mDragOffset = (e.Location.Y - Location.Y);
				RaiseMarkerChanged(Value, EYMarkerState.eStartDrag);
				return true;
			}
			return false;
		}

		public bool HandleMouseMove(object sender, MouseEventArgs e)
		{
            if (!Enabled)
                return false;

            // When not dragging, this only sets the hover cursor. The return value tells the
            // caller whether the marker claimed the event.
            if (!InDrag)
            {
                Rectangle bounds = new Rectangle(Location, Size);
                if (bounds.Contains(e.Location))
                {
                    ParentYAxis.Cursor = Cursors.SizeNS;
                    return true;
                }
                else
                {
                    ParentYAxis.Cursor = SampleValueAxis.NormalCursor;
                    return false;
                }
            }
            else
            {
                ParentYAxis.Cursor = Cursors.SizeNS;
                mToolTip.Show(ID.ToString() + ": " + ParentYAxis.FormatValueStringFromVolts(Value, ParentYAxis.NominalOMChannel), mParentControl, Location + (Size)mToolTipOffset);

                // Example with Location.Y 100 and height 10: a press at Y 104 gives mDragOffset 4.
                // A move to Y 120 gives a top of 116, plus 5 to reach the value row 121, which is
                // converted to a value. DoUpdate then places the top at that row minus 5.
                Value = ParentYAxis.YPosToSampleValue(e.Location.Y - mDragOffset + PositionValueOffset);
                // The Value setter has already raised eValueChanging, so each move during a drag
                // raises two events.
                RaiseMarkerChanged(Value, EYMarkerState.eDoingDrag);
                mParentControl.Invalidate();
                mParentControl.Update();	// forces the whole thing to be updated, better late than never
                return true;
            }
		}

		public bool HandleMouseUp(object sender, MouseEventArgs e)
		{
			if (!Enabled)
                return false;

			// A release that didn't end a drag is left for the caller.
			if (InDrag)
			{
				ParentYAxis.Cursor = SampleValueAxis.NormalCursor;
                InDrag = false;
				RaiseMarkerChanged(Value, EYMarkerState.eEndDrag);
				mToolTip.Hide(mParentControl);
				return true;
			}
            return false;
		}

		/// <summary>
		/// This is primarily called from the "markers" menu.  The moving of the
		/// markers by hand are handled by other code.
		/// </summary>
		public void DragTo(double inNewValue)
		{
			// Erasing has to happen before Value changes, because PaintTails computes the line's
			// row from the current Value.
			PaintTails(true);		// erase

			Value = inNewValue;

			mParentControl.Invalidate();
			mParentControl.Update();	// forces the whole thing to be updated, better late than never

			PaintTails(false);		// draw

		}

		protected int mDragOffset;
		protected Bitmap mImage;
		protected Size mImageSize;

		public void Paint(object sender, PaintEventArgs e)
		{
			if (!Enabled)
				return;

			Graphics g = e.Graphics;
			// Right-aligns the image inside the marker's width. With a width of 30, an image width
			// of 12 and Location.X 0, the image's X is 17.
			PNT destinationOffset = new PNT(Size.Width - mImageSize.Width - 1 + Location.X, Location.Y);

			if (mImage != null)
			{
				g.DrawImage(mImage, (Point)(destinationOffset - GetImageOffset()));	
				// use GetImageOffset() to shift the image to the right spot above 
				//	the Bookmark.  Subclasses overload the GetImageOffset() function.
			}
		}		

		protected virtual PNT GetImageOffset()
		{
			// Subtracting this in Paint draws the image starting half its height above Location.Y.
			return new PNT(0, mImageSize.Height / 2);
		}

		protected PNT mToolTipOffset = new PNT(-75, 0);


		/// <summary>
		/// Draw a tail (horizontal line) at all the frames
		/// </summary>
		protected void PaintTails(bool inErase)
		{
			if (!Enabled)
				return;
			if (DFController.Get().ChartPlotterMode)
				return;

			int valuePosition = ParentYAxis.SampleValueToYPos(Value);
			
            // This gets the left side of the marker, which will be correct
            // even in a control with a dock type of filling the control's right would be off
			Point pt0 = ParentYAxis.PointToScreen(new Point(0, valuePosition));

			for (int i = 0; i < ParentYAxis.MarkerTailControls.Count; i++)
			{
				Control ctl = ParentYAxis.MarkerTailControls[i];

				// Draw on all of the frames
				using (Graphics g = Graphics.FromHwnd(ctl.Handle))
				{
					PaintOneTail(ctl, g, inErase, pt0);
				}
			}
		}

		private void PaintOneTail(Control inControl, Graphics inG, bool inErase, Point taScreen)
		{
			Point pt0 = inControl.PointToClient(taScreen);
			int valueW = inControl.Size.Width;
			Point pt1 = new Point(0, pt0.Y);
			Point pt2 = new Point(valueW, pt0.Y);

			// With no DrawingParameters, the line uses a colour contrasting with the control's
			// background and a pen width of 0.
			Color c = Utilities.Utilities.CalcContrastingColor(inControl.BackColor, 0.4);
			int w = 0; // last param of Pen ctor will be 0 for default
			if (DP != null)
			{
				c = DP.FGLineColor;
				w = DP.FGLineThickness;
			}

			if (inErase)
			{
				// Erasing invalidates a strip centred on the line instead of drawing over it. A
				// width of 3 starts one pixel above the line and is 3 pixels high. A width of 0
				// still invalidates a 1-pixel strip.
				inControl.Invalidate(new Rectangle(pt1.X, pt0.Y - w / 2, valueW, Math.Max(w, 1)));
			}
			else
			{
				Pen pen = new Pen(c, w);
				inG.DrawLine(pen, pt1, pt2);
			}
		}

		public void RefreshTail(Control inControl, Graphics inG)
		{
			if (!Enabled)
				return;

			// Unlike PaintTails, this path is also gated on ShowTails. It is meant for a control
			// repainting itself with its own Graphics.
			if (!ShowTails)
				return;

			int valuePosition = ParentYAxis.SampleValueToYPos(Value);
			Point pt0 = ParentYAxis.PointToScreen(new Point(0, valuePosition));

			PaintOneTail(inControl, inG, false, pt0);
		}

		/// <summary>
		/// Just updates the bounding box to the latest postioning, in case this
		/// object is using invalidate to get repainted (anytime we use DescaleSample...)
		/// </summary>
		public void DoUpdate()
		{
			if (!Enabled)
				return;

			// Only the Y coordinate follows the value. The parent and its children are invalidated
			// only when the position actually moves.
			int newLoc = ParentYAxis.SampleValueToYPos(Value) - PositionValueOffset;

			int offset = GetImageOffset().y;

			if (Location.Y != (newLoc))
			{
				Location = new Point(Location.X, newLoc);
				mParentControl.Invalidate(true);	
			}
		}
	}

	/// <summary>
	/// The value sits on the bottom row of the bounds, so the marker rests above its line. The
	/// colour of the top-left pixel becomes transparent.
	/// </summary>
	public class TopMarker : YMarker
	{
		public TopMarker(Control inParentControl ) : base(inParentControl) 
		{
			mImage = Properties.Resources.TopMarker;
			mImageSize = mImage.Size;

			mImage.MakeTransparent(mImage.GetPixel(0, 0));
		}

		public override int PositionValueOffset { get { return Size.Height - 1; } }

		protected override PNT GetImageOffset()
		{
			return new PNT(0, -mImageSize.Height / 2 - 3);
		}
	}

	/// <summary>
	/// The value sits one row below the top of the bounds, so the marker hangs below its line. The
	/// colour of the bottom-right pixel becomes transparent.
	/// </summary>
	public class BottomMarker : YMarker
	{
		public BottomMarker(Control inParentControl)
			: base(inParentControl)
		{
			mImage = Properties.Resources.BottomMarker;
			mImageSize = mImage.Size;

			mImage.MakeTransparent(mImage.GetPixel(mImageSize.Width-1, mImageSize.Height-1));
		}

		public override int PositionValueOffset { get { return 1; } }

		protected override PNT GetImageOffset()
		{
			return new PNT(0, -mImageSize.Height / 2 + 3);
		}
	}


	/// <summary>
	/// Represents the event data for when a marker value changes.
	/// </summary>
	public class YMarkerChangedEventArgs : EventArgs
	{

		/// <summary>
		/// Public fields holding the clamped value at the time of raising and the drag or change
		/// state.
		/// </summary>
		public double mNewValue;
		public YMarker.EYMarkerState mState;
		
		public YMarkerChangedEventArgs(double inNewValue, YMarker.EYMarkerState inState)
		{
			mNewValue = inNewValue;
			mState = inState;
		}
	}
}

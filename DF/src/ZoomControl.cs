/*
 * Draws a horizontal slider whose handle is placed on a logarithmic scale. A linear position x in
 * 0..W is drawn at W·log10(9x/W + 1), which gives low values more screen width. OnPaint recomputes
 * the handle rectangle from Value, and the mouse handlers hit-test against that rectangle, so hit
 * testing follows the last paint. Dragging maps the pointer back through the inverse curve and
 * raises Scroll with ThumbTrack, and release raises EndScroll. Setting Minimum or Maximum doesn't
 * re-clamp Value or repaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DF
{
	public class ZoomControl : Panel
	{
		const int HANDLE_WIDTH = 10;

		bool mHover;
		bool mDragging;
		Rectangle mHandleBounds;

		int mMinimum;
		int mMaximum;
		int mValue;
		
		public ZoomControl()
			: base()
		{
			// All geometry comes from the client size, so a resize needs a full repaint. Double
			// buffering avoids flicker while the handle is dragged.
			ResizeRedraw = true;
			DoubleBuffered = true;

			mHandleBounds = new Rectangle();

		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;

			Rectangle bounds = GetRealBounds();

			// Draw axis
			using (Pen axisPen = new Pen(Brushes.DarkGray, 1))
			{
				g.DrawLine(axisPen, 0, bounds.Top + bounds.Height / 2, bounds.Width, bounds.Top + bounds.Height / 2);

				// Draw ticks
				int p;
				// Ticks fall every 40 linear units but are drawn at their log positions, so they
				// bunch to the right. With W of 200, the ticks at 0, 40 and 80 land at 0, 89 and
				// 133.
				for (int w = 0; w < bounds.Width; w += 40)
				{
					p = GetPlottedPoint(w);
					g.DrawLine(axisPen, p, bounds.Top + bounds.Height / 4, p, bounds.Bottom - bounds.Height / 4);
				}

				p = GetPlottedPoint(bounds.Width);
				g.DrawLine(axisPen, p, bounds.Top + bounds.Height / 4, p, bounds.Bottom - bounds.Height / 4);
			}

			// Draw handle
			int range = Maximum - Minimum;
			// Example with Minimum 0, Maximum 100, Value 50 and W 200: the linear position is 100,
			// and log10(5.5)·200 puts the handle at 148. An empty range puts the handle at 0.
			int handleX = GetPlottedPoint(range != 0 ? bounds.Width * (Value - Minimum) / range : 0);
			mHandleBounds.Location = new Point(handleX, bounds.Top);
			mHandleBounds.Size = new Size(HANDLE_WIDTH, bounds.Height);

			if (TrackBarRenderer.IsSupported)
			{
				System.Windows.Forms.VisualStyles.TrackBarThumbState thumbState;
				if (mDragging)
					thumbState = System.Windows.Forms.VisualStyles.TrackBarThumbState.Pressed;
				else if (mHover)
					thumbState = System.Windows.Forms.VisualStyles.TrackBarThumbState.Hot;
				else
					thumbState = System.Windows.Forms.VisualStyles.TrackBarThumbState.Normal;

				TrackBarRenderer.DrawBottomPointingThumb(g, mHandleBounds, thumbState);
			}
			else
			{
				Brush b;
				if (mDragging)
					b = new LinearGradientBrush(mHandleBounds, Utilities.Utilities.Darken(Color.LightBlue, 0.10), Utilities.Utilities.Lighten(Color.LightBlue, 0.10), LinearGradientMode.Vertical);
				else
					b = new LinearGradientBrush(mHandleBounds, Utilities.Utilities.Lighten(Color.LightBlue, 0.10), Utilities.Utilities.Darken(Color.LightBlue, 0.10), LinearGradientMode.Vertical);

				Utilities.Utilities.FillRoundRect(g, b, mHandleBounds, 3);
				b.Dispose();
				Utilities.Utilities.DrawRoundRect(g, Pens.Blue, mHandleBounds, 3);
				
			}
		}

		private Rectangle GetRealBounds()
		{
			Rectangle r = ClientRectangle;
			r.Location = new Point(r.Location.X, r.Location.Y + 3);
			// Keeps room for the handle's width beyond the last plotted point. A 200×30 client
			// gives bounds of 185×24 starting at Y 3.
			r.Width -= HANDLE_WIDTH + 5;	//throwing away some width to make it look nice
			r.Height -= 6;
			return r;
		}

		private int GetPlottedPoint(int linearScalePoint)
		{
			Rectangle bounds = GetRealBounds();

			// Maps 0 to 0 and W to W, because log10(1) is 0 and log10(10) is 1.
			double d = 9.0 * (double)linearScalePoint / (double)bounds.Width + 1.0;
			d = Math.Log10(d);
			d = d * (double)bounds.Width;

			return Math.Max(Utilities.Utilities.RoundI(d), 0);
		}

		private double GetLinearScale(int plottedPoint)
		{
			Rectangle bounds = GetRealBounds();

			double scalar = (double)plottedPoint / (double)bounds.Width;
				// Inverse of GetPlottedPoint. With W of 200, 148 maps back to about 99.9.
				scalar = Math.Pow(10.0, scalar) - 1.0;	//Inverse log10 mapping from plotted space to linear space
				scalar = scalar * bounds.Width / 9.0;

			return scalar;
		}

		private void RecomputeHover(Point p)
		{
			bool isHover = mHandleBounds.Contains(p);
			if (isHover != mHover)
			{
				mHover = isHover;
				Invalidate();
			}
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);

			// Point.Empty lies above the handle, whose top is 3 pixels down, so entering or
			// leaving the control clears the hover state.
			RecomputeHover(Point.Empty);
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);

			RecomputeHover(Point.Empty);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			RecomputeHover(e.Location);

			if (mDragging)
			{
				Rectangle bounds = GetRealBounds();
				// The handle's left edge sits at the plotted point, so subtracting half of
				// HANDLE_WIDTH maps the pointer at the handle's centre. Example: a pointer at X
				// 153 becomes 148, then 99.9 linear, then round(100·99.9/200) = 50.
				int v = Utilities.Utilities.RoundI((double)(Maximum - Minimum) * GetLinearScale(e.Location.X-5) / (double)bounds.Width);
				Value = Minimum + v;

				// Repaints synchronously, so mHandleBounds is current before the next move is
				// hit-tested.
				Refresh();
				OnScroll(new ScrollEventArgs(ScrollEventType.ThumbTrack, Value));
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Only a left-button press inside the last painted handle starts a drag.
			if (mHandleBounds.Contains(e.Location))
			{
				if (e.Button == MouseButtons.Left)
				{
					mDragging = true;
					Invalidate();
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (mDragging)
			{
				mDragging = false;
				Invalidate();
				OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, Value));
			}
		}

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
			set
			{
				// Clamps to Minimum first and then to Maximum, so if Minimum exceeds Maximum,
				// Maximum wins.
				mValue = Math.Min(Math.Max(value, Minimum), Maximum);
				Invalidate();
			}
		}
	}
}

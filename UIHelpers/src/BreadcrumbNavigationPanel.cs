/*
 * Draws a row of chevron-shaped breadcrumbs at a fixed height of 35 pixels and uses the crumbs on
 * either side of the selected run as back and next buttons. Callers fill Breadcrumbs and set the
 * Selected flags. Each paint lays the crumbs out from left to right and stores each text rectangle
 * in the crumb's Bounds. Mouse moves hit-test those Bounds, set HotTracked and start a fade timer,
 * and clicks on a hot neighbour raise BackClick or NextClick. With neither event subscribed, no
 * hot tracking or click handling happens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;

namespace UIHelpers
{
    public class BreadcrumbNavigationPanel : Panel
    {
        /// <summary>
        /// A pixel margin used in layout widths, in the text offset and in the inset of the chevron
        /// shape.
        /// </summary>
        private const int PADDING = 2;
        
        private List<Breadcrumb> mBreadcrumbs;
        private Font mBoldFont;
        /// <summary>
        /// Started on each hot-tracking change and stopped by its own tick once every intensity
        /// reaches 0.
        /// </summary>
        private Timer mHighlightTimer;

        public BreadcrumbNavigationPanel()
            : base()
        {
            // ResizeRedraw makes a size change repaint the whole control, and the fixed-height
            // check in OnPaint relies on that to draw once the height has been corrected.
            ResizeRedraw = true;
            DoubleBuffered = true;

            SetStyle(ControlStyles.Selectable| ControlStyles.UserMouse, true);

            mBreadcrumbs = new List<Breadcrumb>();

            mHighlightTimer = new Timer();
            mHighlightTimer.Tick += new EventHandler(mHighlightTimer_Tick);
            // Each 75 ms tick lowers every intensity by 0.2, so a fade from 1 to 0 takes about
            // five ticks, close to 375 ms.
            mHighlightTimer.Interval = 75;
        }


        private void mHighlightTimer_Tick(object sender, EventArgs e)
        {
            float maxIntensity = 0;

            foreach (Breadcrumb bc in this.Breadcrumbs)
            {
                if (bc.HighlightIntensity - 0.2 >= 0)
                    bc.HighlightIntensity -= 0.2f;
                else
                    bc.HighlightIntensity = 0;

                maxIntensity = Math.Max(maxIntensity, bc.HighlightIntensity);
            }
            Invalidate();

            if (maxIntensity == 0)
                mHighlightTimer.Stop();
        }

        public event EventHandler BackClick;
        public event EventHandler NextClick;

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (null == BackClick && null == NextClick)
                return;


            // The selected crumbs are treated as one run from the first to the last selected
            // index. With five crumbs and only index 2 selected, a click fires BackClick when
            // crumb 1 is hot-tracked and NextClick when crumb 3 is.
            int firstSelectedIndex = -1;
            int lastSelectedIndex = -1;

            for (int i = 0; i < Breadcrumbs.Count; i++)
            {
                if (Breadcrumbs[i].Selected && firstSelectedIndex == -1)
                    firstSelectedIndex = i;
                if (Breadcrumbs[i].Selected)
                    lastSelectedIndex = i;
            }

            if (firstSelectedIndex == -1 && lastSelectedIndex == -1)
                return;

            if (BackClick != null && firstSelectedIndex > 0 && Breadcrumbs[firstSelectedIndex - 1].HotTracked)
                BackClick(this, new EventArgs());
            if (NextClick != null && lastSelectedIndex < Breadcrumbs.Count - 1 && Breadcrumbs[lastSelectedIndex + 1].HotTracked)
                NextClick(this, new EventArgs());
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // A move to (0,0) clears hot tracking, because the first crumb's Bounds start at x =
            // Height/2 + PADDING, which is 19 at height 35, so that point lies in no crumb.
            MouseEventArgs newE = new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0);
            this.OnMouseMove(newE);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (null == BackClick && null == NextClick)
                return;


            int firstSelectedIndex = -1;
            int lastSelectedIndex = -1;

            for (int i = 0; i < Breadcrumbs.Count; i++)
            {
                if (Breadcrumbs[i].Selected)
                {
                    if (Breadcrumbs[i].Selected && firstSelectedIndex == -1)
                        firstSelectedIndex = i;
                    if (Breadcrumbs[i].Selected)
                        lastSelectedIndex = i;
                }
            }

            if (firstSelectedIndex == -1 && lastSelectedIndex == -1)
                return;

            if (null != BackClick && firstSelectedIndex > 0)
            {
                //Check the mouse coords for hot tracking of back button
                bool hotTrack = Breadcrumbs[firstSelectedIndex - 1].Bounds.Contains(e.Location);
                if (Breadcrumbs[firstSelectedIndex - 1].HotTracked != hotTrack)
                {
                    Breadcrumbs[firstSelectedIndex - 1].HotTracked = hotTrack;
                    this.Cursor = hotTrack ? Cursors.Hand : Cursors.Default;
                    // Flipping the intensity keeps the colour smooth in the middle of a fade. A
                    // hot crumb at 0.4 shows 60% LightBlue; when the mouse leaves, 1 - 0.4 = 0.6
                    // in the non-hot blend also shows 60% LightBlue, and from there it fades to
                    // BackColor.
                    Breadcrumbs[firstSelectedIndex - 1].HighlightIntensity = 1.0f - Breadcrumbs[firstSelectedIndex - 1].HighlightIntensity;
                    this.mHighlightTimer.Start();
                }

            }
            if (null != NextClick && lastSelectedIndex < Breadcrumbs.Count - 1)
            {
                //Check the mouse coords for hot tracking of next button
                bool hotTrack = Breadcrumbs[lastSelectedIndex + 1].Bounds.Contains(e.Location);
                if (Breadcrumbs[lastSelectedIndex + 1].HotTracked != hotTrack)
                {
                    Breadcrumbs[lastSelectedIndex + 1].HotTracked = hotTrack;
                    this.Cursor = hotTrack ? Cursors.Hand : Cursors.Default;
                    Breadcrumbs[lastSelectedIndex + 1].HighlightIntensity = 1.0f - Breadcrumbs[lastSelectedIndex + 1].HighlightIntensity;
                    this.mHighlightTimer.Start();
                }

            }

            Invalidate();
        }

        /// <summary>
        /// Fills the client area with a vertical gradient, from BackColor darkened by 0.1 at the
        /// top to BackColor lightened by 0.1 at the bottom.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //Make a gradient
            Brush b = new LinearGradientBrush(this.ClientRectangle, Utilities.Utilities.Darken(this.BackColor, 0.1), Utilities.Utilities.Lighten(this.BackColor, 0.1), LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(b, this.ClientRectangle);
            b.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // When the height is not 35, this pass only corrects it and draws nothing; the resize
            // then triggers a new paint.
            if (this.Height != 35)
            { this.Height = 35; return; }


            base.OnPaint(e);

            if (mBoldFont != null)
                mBoldFont.Dispose();
            // Rebuilt on every paint from the current Font, with the previous one disposed, so a
            // change of Font shows on the next paint.
            mBoldFont = new Font(this.Font, FontStyle.Bold);

            Graphics g = e.Graphics;

            g.SmoothingMode = SmoothingMode.HighQuality;


            //This effectively causes trimming of the breadcrumbs
            //If the collection of breadcrumb text is too long for the width of the control
            //measure the whole thing, and if it's too wide
            //tell the drawing routine to do it again, but trim to fit


            int textWidth = Height + 2;

            // Each crumb needs its text width plus Height/2 plus two paddings, and the total
            // starts at Height + 2. At height 35, a crumb whose text measures 60 pixels adds 60 +
            // 17 + 4 = 81 to a starting total of 37.
            foreach (Breadcrumb breadcrumb in Breadcrumbs)
            {
                SizeF  size;
                if (breadcrumb.Selected)
                    size = g.MeasureString(breadcrumb.Text, mBoldFont);
                else
                    size = g.MeasureString(breadcrumb.Text, Font);
            
                textWidth += (int)(size.Width + Height / 2 + PADDING * 2);
            }

            // Trimming is all or nothing: if the measured row is wider than the control, every
            // crumb gets the same width below and an ellipsis.
            bool trim = textWidth > Width;

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            if (trim)
                sf.Trimming = StringTrimming.EllipsisCharacter;
            else
                sf.Trimming = StringTrimming.None;

            int left = Height / 2 + PADDING;

            foreach (Breadcrumb breadcrumb in Breadcrumbs)
            {
                SizeF size;
                if (breadcrumb.Selected)
                    size = g.MeasureString(breadcrumb.Text, mBoldFont);
                else
                    size = g.MeasureString(breadcrumb.Text, Font);

                // Integer arithmetic: Width 300, height 35 and three crumbs give (300 - 35 - 3 *
                // 21) / 3 = 67 pixels each.
                if (trim)
                    size.Width = (Width - Height - Breadcrumbs.Count * (PADDING * 2 + Height / 2)) / Breadcrumbs.Count;


                RectangleF   textBounds = new RectangleF(new PointF(left, (Height - size.Height) / 2), size);

                // IndexOf gives the crumb's position, which DrawBackingRectangle uses only to
                // leave the left notch off the first crumb.
                DrawBackingRectangle(g, textBounds, Breadcrumbs.IndexOf(breadcrumb), breadcrumb.Selected, breadcrumb.HotTracked, breadcrumb.HighlightIntensity);

                // Bounds is stored before the PADDING shift of the text, and OnMouseMove hit-tests
                // against this rectangle, so the back and next buttons respond only after a paint
                // has laid them out.
                breadcrumb.Bounds = textBounds;
                textBounds.Location = textBounds.Location + new SizeF(PADDING, 0);

                        
                if (breadcrumb.Selected)
                    g.DrawString(breadcrumb.Text, mBoldFont, Brushes.Black, textBounds, sf);
                else
                    g.DrawString(breadcrumb.Text, Font, Brushes.Black, textBounds, sf);

                left += (int)(size.Width + Height / 2 + PADDING * 2);

            }
        }

        /// <summary>
        /// Builds a chevron around the text. Its region starts Height/4 - PADDING to the left of
        /// the text, and its right side ends in a point Height/4 beyond the region. Selected crumbs
        /// get a fixed light-blue gradient with a blue outline, and the others blend their fill by
        /// HighlightIntensity.
        /// </summary>
        private void DrawBackingRectangle(Graphics g, RectangleF bounds, int idx, bool bSelected, bool bHotTracked, float fHighlightIntensity)
        {
            RectangleF blueRegion = new RectangleF(bounds.Left - Height / 4 + PADDING, PADDING, bounds.Width + Height / 2 - PADDING * 2, Height - PADDING * 2);
            GraphicsPath gp = new GraphicsPath();

            gp.AddLine(new PointF(blueRegion.Left, blueRegion.Top), new PointF(blueRegion.Right, blueRegion.Top));
            gp.AddLine(new PointF(blueRegion.Right, blueRegion.Top), new PointF(blueRegion.Right + Height / 4, blueRegion.Top + blueRegion.Height / 2));
            gp.AddLine(new PointF(blueRegion.Right + Height / 4, blueRegion.Top + blueRegion.Height / 2), new PointF(blueRegion.Right, blueRegion.Bottom));
            gp.AddLine(new PointF(blueRegion.Right, blueRegion.Bottom), new PointF(blueRegion.Left, blueRegion.Bottom));
            // Each crumb after the first gets an inward notch on its left edge; crumb 0 keeps a
            // straight left side, closed by CloseFigure.
            if (idx != 0)
                gp.AddLine(new PointF(blueRegion.Left, blueRegion.Bottom), new PointF(blueRegion.Left + Height / 4, blueRegion.Bottom - blueRegion.Height / 2));

            gp.CloseFigure();

            if (bSelected)
            {
                using (Brush b = new LinearGradientBrush(blueRegion, Utilities.Utilities.Lighten(Color.LightBlue, .1), Utilities.Utilities.Darken(Color.LightBlue, .1), LinearGradientMode.Vertical))
                {
                    g.FillPath(b, gp);
                    g.DrawPath(Pens.Blue, gp);
                }
            }
            else
            {
                Brush b;
                if (bHotTracked)
                {
                    Color cLightBlue = Color.FromArgb((int)((1.0f - fHighlightIntensity) * Color.LightBlue.R + fHighlightIntensity * BackColor.R),
                        (int)((1.0f - fHighlightIntensity) * Color.LightBlue.G + fHighlightIntensity * BackColor.G),
                            (int)((1.0f - fHighlightIntensity) * Color.LightBlue.B + fHighlightIntensity * BackColor.B));
                    b = new LinearGradientBrush(blueRegion, Utilities.Utilities.Lighten(cLightBlue, 0.1 * (1.0f - fHighlightIntensity)), Utilities.Utilities.Darken(cLightBlue, 0.1 * (1.0f - fHighlightIntensity)), LinearGradientMode.Vertical);
                }
                else
                {
                    Color cLightBlue = Color.FromArgb((int)(fHighlightIntensity * Color.LightBlue.R + (1.0f - fHighlightIntensity) * BackColor.R),
                        (int)(fHighlightIntensity * Color.LightBlue.G + (1.0f - fHighlightIntensity) * BackColor.G),
                            (int)(fHighlightIntensity * Color.LightBlue.B + (1.0f - fHighlightIntensity) * BackColor.B));
                    b = new LinearGradientBrush(blueRegion, Utilities.Utilities.Lighten(cLightBlue, 0.1 * fHighlightIntensity), Utilities.Utilities.Darken(cLightBlue, 0.1 * fHighlightIntensity), LinearGradientMode.Vertical);
                }
                g.FillPath(b, gp);
                b.Dispose();


                if (bHotTracked)
                {
                    // The outline blends Blue and ControlDark with the same weights as the fill,
                    // so the border and the fill fade together.
                    using (Pen p = new Pen(Color.FromArgb((int)((1.0f - fHighlightIntensity) * Color.Blue.R + fHighlightIntensity * SystemColors.ControlDark.R), (int)((1.0f - fHighlightIntensity) * Color.Blue.G + fHighlightIntensity * SystemColors.ControlDark.G), (int)((1.0f - fHighlightIntensity) * Color.Blue.B + fHighlightIntensity * SystemColors.ControlDark.B))))
                        g.DrawPath(p, gp);
                }
                else
                {
                    using (Pen p = new Pen(Color.FromArgb((int)(fHighlightIntensity * Color.Blue.R + (1.0f - fHighlightIntensity) * SystemColors.ControlDark.R), (int)(fHighlightIntensity * Color.Blue.G + (1.0f - fHighlightIntensity) * SystemColors.ControlDark.G), (int)(fHighlightIntensity * Color.Blue.B + (1.0f - fHighlightIntensity) * SystemColors.ControlDark.B))))
                        g.DrawPath(p, gp);
                }
            }

            gp.Dispose();
        }


        /// <summary>
        /// Removes crumbs from the end until at most count remain, then clears Selected and
        /// HotTracked on the rest and resets the cursor; a count at or above the current size
        /// removes nothing.
        /// </summary>
        public void SetSize(int count)
        {
            while (Breadcrumbs.Count > count)
                Breadcrumbs.RemoveAt(Breadcrumbs.Count - 1);
            foreach (Breadcrumb b in Breadcrumbs)
            {
                b.Selected = false;
                b.HotTracked = false;
            }
            Cursor = Cursors.Default;

        }



        public List<Breadcrumb> Breadcrumbs
        {
            get { return mBreadcrumbs; }
        }


    }

    /// <summary>
    /// Data for one crumb: callers set Text and Selected, and the panel writes HotTracked,
    /// HighlightIntensity and Bounds, with Bounds refreshed on each paint.
    /// </summary>
    public class Breadcrumb
    {
        public string Text;
        public bool Selected;
        public bool HotTracked;
        public float HighlightIntensity;
        public RectangleF Bounds;

        public Breadcrumb(string inText, bool inSelected)
        {
            this.Text = inText;
            this.Selected = inSelected;
        }

    }
}

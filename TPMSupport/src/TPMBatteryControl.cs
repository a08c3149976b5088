/*
 * Draws a battery gauge from a region of a resource bitmap, fills a green gradient bar in
 * proportion to Percent, and centres the percentage text over it. Setting Percent repaints only
 * when the value changes, and double buffering avoids flicker on repaint.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Utilities;
using TPMSupport.Properties;

namespace TPMSupport
{
    public class TPMBatteryControl : UserControl
    {
        Font sfont = new Font("Arial", 9, FontStyle.Bold);
        Bitmap batt;
        int percent;
        private System.ComponentModel.IContainer components = null;
        public TPMBatteryControl()
        {
            InitializeComponent();
            batt = Resources.tpmbatt;
            this.DoubleBuffered = true;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // Copies the 48x18 strip starting at row 72 of the bitmap as the battery outline.
            g.DrawImage(batt, new Rectangle(0, 0, 48, 18), new Rectangle(0, 72, 48, 18), GraphicsUnit.Pixel);
            using (Brush b = new LinearGradientBrush(new Rectangle(0, 0, 48, 18), Utilities.Utilities.Lighten(Color.FromArgb(27, 171, 30), 0.3), Utilities.Utilities.Darken(Color.FromArgb(27, 171, 30), 0.3), LinearGradientMode.Vertical))
            {
                // The bar sits inside a 2-pixel border with 42 pixels of usable width. The width
                // uses integer maths, so 50 gives 21 pixels and 100 gives the full 42.
                g.FillRectangle(b, 2, 2, percent * 42 / 100, 14);
            }
            using (Brush b = new SolidBrush(Utilities.Utilities.Darken(Color.FromArgb(27, 171, 30), 0.6)))
            {
                StringFormat f = new StringFormat();
                f.Alignment = StringAlignment.Center;
                f.LineAlignment = StringAlignment.Center;
                g.DrawString(percent + "%", sfont, b, new Rectangle(0, 0, 48, 18), f);
            }
        }
        public int Percent
        {
            get { return percent; }
            set
            {
                if (value == percent) return; // no change, no paint
                percent = value;
                this.Invalidate();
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
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "TPMBatteryControl";
            this.Size = new Size(48, 18);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Owner-drawn label for one sensor slot. The slot number comes from Tag as a string, and
 * DisplayState decides whether an LED icon is drawn and which colour cell of the led sprite it
 * uses.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TPMSupport
{
    public partial class SensorConnectControl : UserControl
    {
        int displayState = 0;
        public int DisplayState
        {
            get { return displayState; }
            // Invalidates only when the state actually changes, so setting the same value again
            // does not trigger a repaint.
            set { if (displayState != value) { displayState = value; Invalidate();  } }
        }

        public SensorConnectControl()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // Tag must hold a string; the designer sets it to "0" by default.
            string num = (string)Tag;

            base.OnPaint(e);
            // Only states 0 to 3 are handled; any other value draws nothing beyond the base
            // background.
            if (displayState == 0) // Not Connected
            {
                g.DrawString("Sensor " + num, SystemFonts.MessageBoxFont, SystemBrushes.ControlDark, 20.0f, 4.0f);
            }
            else if (displayState == 1) // Selected
            {
                // The led sprite is a vertical strip of 12-pixel cells: state 1 uses the cell at y
                // 24, state 2 the cell at y 12 and state 3 the cell at y 0.
                g.DrawImage(TPMSupport.Properties.Resources.led, new Rectangle(4, 4, 12, 12),
                    0, 24, 12, 12, GraphicsUnit.Pixel);
                g.DrawString("Sensor " + num, SystemFonts.MessageBoxFont, Brushes.Black, 20.0f, 4.0f);
            }
            else if (displayState == 2) // Already paired to another TPM.
            {
                g.DrawImage(TPMSupport.Properties.Resources.led, new Rectangle(4, 4, 12, 12),
                       0, 12, 12, 12, GraphicsUnit.Pixel);
                g.DrawString("Sensor " + num, SystemFonts.MessageBoxFont, Brushes.Black, 20.0f, 4.0f);
            }
            else if (displayState == 3) // Disconnected
            {
                g.DrawImage(TPMSupport.Properties.Resources.led, new Rectangle(4, 4, 12, 12),
                      0, 0, 12, 12, GraphicsUnit.Pixel);
                g.DrawString("Sensor " + num, SystemFonts.MessageBoxFont, Brushes.Black, 20.0f, 4.0f);
            }
        }
    }
}

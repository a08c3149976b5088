/*
 * Draws "Sensor" plus the text in Tag, with a 12×12 LED slice in front chosen by DisplayState. The
 * state setter repaints only when the value changes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DF.Trigno
{
    public class SensorConnectControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// 0 draws grey text with no LED, 1 to 3 draw an LED and black text, and any other value
        /// draws only the base background.
        /// </summary>
        public int DisplayState
        {
            get
            {
                return displayState;
            }
            set
            {
                int old = displayState;
                displayState = value;

                if (old != displayState)
                    this.Invalidate();
            }
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private int displayState = 0;

        public SensorConnectControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics canvas = e.Graphics;

            canvas.SmoothingMode = SmoothingMode.HighQuality;

            // Tag must hold a string (the designer sets "0"); any other type makes this cast
            // throw.
            string number = (string)Tag;

            base.OnPaint(e);

            if (displayState == 0)
            {
                // Text starts at x 20 in every state, leaving room for the LED drawn at x 4.
                canvas.DrawString("Sensor " + number, SystemFonts.MessageBoxFont,
                              SystemBrushes.ControlDark, 20, 4);
            }
            else if (displayState == 1)
            {
                // The led sprite is cut into 12-pixel rows. States 1, 2 and 3 take the rows at y
                // 24, 12 and 0, the same rows SensorStatus picks for LedColor 0, 1 and 2.
                canvas.DrawImage(DF.Properties.Resources.led, new Rectangle(4, 4, 12, 12), 0, 24, 12, 12, GraphicsUnit.Pixel);

                canvas.DrawString("Sensor " + number, SystemFonts.MessageBoxFont,
                              Brushes.Black, 20, 4);
            }
            else if (displayState == 2)
            {
                canvas.DrawImage(DF.Properties.Resources.led, new Rectangle(4, 4, 12, 12), 0, 12, 12, 12, GraphicsUnit.Pixel);

                canvas.DrawString("Sensor " + number, SystemFonts.MessageBoxFont,
                              Brushes.Black, 20, 4);
            }
            else if (displayState == 3)
            {
                canvas.DrawImage(DF.Properties.Resources.led, new Rectangle(4, 4, 12, 12), 0, 0, 12, 12, GraphicsUnit.Pixel);

                canvas.DrawString("Sensor " + number, SystemFonts.MessageBoxFont,
                              Brushes.Black, 20, 4);
            }

        }

        /// <summary>
        /// Disposes components only when called from Dispose rather than the finalizer, then lets
        /// the base class release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SensorConnectControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SensorConnectControl";
            this.Size = new System.Drawing.Size(80, 20);
            this.Tag = "0";
            this.ResumeLayout(false);

        }
        #endregion
    }
}

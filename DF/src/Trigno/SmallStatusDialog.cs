/*
 * Shows a borderless, always-on-top status panel in the top-right corner of the primary screen,
 * with one column per base station. Each paired sensor gets a row with its number, LED state,
 * signal bars, sensor type icon and battery level. Row counts are read once from each base at
 * construction, while the per-sensor values are reread from the shared StatusControl on every
 * paint. On each tick a timer invalidates the form so those values refresh, and fades it out until
 * it closes itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using DF.Properties;

namespace DF.Trigno
{
    public class SmallStatusDialog : System.Windows.Forms.Form
    {
        Bitmap batt = Resources.batt;
        Bitmap signal = Resources.signal;
        Bitmap led = Resources.led;
        Bitmap typesprite = Resources.sensor_type_sprite;
        Bitmap typeImu = Properties.Resources.SensorTypeLSmall;
        /// <summary>
        /// Number of sensors per base, indexed by base; fixed at construction.
        /// </summary>
        private int[] sensorCount;
        private StatusControl mSensorDataSource;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timer1;
       
        

        /// <summary>
        /// The window is sized once here: one default width per base, and the height shrinks by 20
        /// pixels for every slot out of 16 that the fullest base leaves empty. With the 414-pixel
        /// borderless height and at most 8 sensors, the height becomes 414 - 8 * 20 = 254.
        /// </summary>
        public SmallStatusDialog(StatusControl inSensorDataSource)
        {

            int maxSenorCount=0;
            InitializeComponent();

            mSensorDataSource=inSensorDataSource;
            sensorCount = new int[mSensorDataSource.BaseCount];
            for (int i = 0; i < mSensorDataSource.BaseCount; i++)
            {

                sensorCount[i] = mSensorDataSource.ws.GetFlash(i);


                  if(sensorCount[i]> maxSenorCount)
                  {
                      maxSenorCount = sensorCount[i];

                  }
            }
             this.Size = new Size(this.Width * mSensorDataSource.BaseCount, this.Height - (16 - maxSenorCount) * 20);

          

             // Double buffering keeps the repaint on every timer tick from flickering.
             this.DoubleBuffered = true;
        }

        /// <summary>
        /// The panel is placed when shown rather than in the constructor, after the final size is
        /// known, so its right edge lines up with the right edge of the working area.
        /// </summary>
        protected override void OnShown(EventArgs e)
        
        {
            Rectangle desk = Screen.PrimaryScreen.WorkingArea;
            this.Location = new Point(
                desk.Right - this.Width,
                desk.Top);

	        base.OnShown(e);
        }

        
        /// <summary>
        /// Each row is 25 pixels tall, and each image comes from a vertical strip whose frame is
        /// chosen by the status value. The LED frame is 12 * (2 - LedColor), so LedColor 0 takes
        /// the third frame; signal uses 17 * SignalBar and battery uses 14 * BattBar. The type
        /// sprite is a horizontal strip with frame 16 * SensorType.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Font f = new Font("Arial",11, FontStyle.Bold);

            int y = 5;
            for (int i = 0; i < sensorCount[0]; i++)
            {
                int xOffset = 0;
                g.DrawString((i + 1).ToString(), f, Brushes.Black, 5 + xOffset, y);
                if (!mSensorDataSource.SensorStatus[i].IsFailSelfCheck())
                {
                g.DrawImage(led, new Rectangle(30 + xOffset, y + 3, 12, 12), 0, 12 * (2 - mSensorDataSource.SensorStatus[i].LedColor), 12, 12, GraphicsUnit.Pixel);
                }
                else
                {
                    // The error icon is 16 pixels against the LED's 12, so it is drawn 2 pixels
                    // further left and up to cover the same spot.
                    g.DrawImage(Resources.sensor_led_error, new Rectangle(28 + xOffset, y + 1, 16, 16), 0, 0, 16, 16, GraphicsUnit.Pixel);
                }

                g.DrawImage(signal, new Rectangle(50 + xOffset, y + 1, 26, 17), 0, 17 * mSensorDataSource.SensorStatus[i].SignalBar, 26, 17, GraphicsUnit.Pixel);
                // The type icon is drawn only when LedColor is 0; type 11 uses its own small image
                // instead of the sprite strip.
                if (mSensorDataSource.SensorStatus[i].SensorType >= 0 && mSensorDataSource.SensorStatus[i].LedColor == 0)
                {
                    if (mSensorDataSource.SensorStatus[i].SensorType == 11)
                    {
                        g.DrawImage(typeImu, new Rectangle(86 + xOffset, y + 1, 16, 16));
                    }
                    else
                    {
                        g.DrawImage(typesprite, new Rectangle(86 + xOffset, y + 1, 16, 16), 16 * mSensorDataSource.SensorStatus[i].SensorType, 0, 16, 16, GraphicsUnit.Pixel);
                    }

                }
                g.DrawImage(batt, new Rectangle(104 + xOffset, y + 2, 44, 14), 0, 14 * mSensorDataSource.SensorStatus[i].BattBar, 44, 14, GraphicsUnit.Pixel);
                y += 25;
            }

            // Sensors on the second base occupy status slots 16 onward and are drawn in the right
            // half, offset by half the form width.
            if(mSensorDataSource.BaseCount==2)
            {
                y=5;

                for (int i = 16; i < sensorCount[1]+16; i++)
                {
                    int xOffset = this.Width / mSensorDataSource.BaseCount;
                    g.DrawString((i + 1).ToString(), f, Brushes.Black, 5 + xOffset, y);

                    if (!mSensorDataSource.SensorStatus[i].IsFailSelfCheck())
                    {
                        g.DrawImage(led, new Rectangle(30 + xOffset, y + 3, 12, 12), 0, 12 * (2 - mSensorDataSource.SensorStatus[i].LedColor), 12, 12, GraphicsUnit.Pixel);
                    }
                    else
                    {
                        g.DrawImage(Resources.sensor_led_error, new Rectangle(28 + xOffset, y + 1, 16, 16), 0, 0, 16, 16, GraphicsUnit.Pixel);
                    }
                    g.DrawImage(signal, new Rectangle(50 + xOffset, y + 1, 26, 17), 0, 17 * mSensorDataSource.SensorStatus[i].SignalBar, 26, 17, GraphicsUnit.Pixel);
                    if (mSensorDataSource.SensorStatus[i].SensorType >= 0 && mSensorDataSource.SensorStatus[i].LedColor == 0)
                    {
                        if (mSensorDataSource.SensorStatus[i].SensorType == 11)
                        {
                            g.DrawImage(typeImu, new Rectangle(86 + xOffset, y + 1, 16, 16));
                        }
                        else
                        {
                            g.DrawImage(typesprite, new Rectangle(86 + xOffset, y + 1, 16, 16), 16 * mSensorDataSource.SensorStatus[i].SensorType, 0, 16, 16, GraphicsUnit.Pixel);
                        }
                    }
                    g.DrawImage(batt, new Rectangle(104 + xOffset, y + 2, 44, 14), 0, 14 * mSensorDataSource.SensorStatus[i].BattBar, 44, 14, GraphicsUnit.Pixel);
                    y += 25; 
                }
            
            }
            // The font is created on every paint, so it is disposed here.
            f.Dispose();
        }

        /// <summary>
        /// Starting at 0.8 and losing 0.04 per tick, the panel fades for about 20 ticks, roughly
        /// two seconds at the timer's default 100 ms interval, then closes.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            this.Invalidate();
            this.Opacity -= 0.04;
            if (this.Opacity <= 0)
            {
                this.Close();
            }
        }

        /// <summary>
        /// components owns the timer, so disposing it stops the fade ticks.
        /// </summary>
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
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // SmallStatusDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(152, 414);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SmallStatusDialog";
            this.Opacity = 0.8D;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Trigno Status";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
       
    }
}

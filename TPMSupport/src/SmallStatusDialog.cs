/*
 * Borderless, semi-transparent, always-on-top status panel placed at the top-right of the primary
 * screen. On each paint it pulls battery and charging data from the TPM through the supplied
 * StatusControl. It then draws one row per sensor from the SensorStatus entries, cutting icons out
 * of image strips by index. A timer, already running once InitializeComponent returns, lowers the
 * opacity on every tick and closes the form when it reaches zero.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TPMSupport
{
    public partial class SmallStatusDialog : Form
    {
        /// <summary>
        /// Number of sensor rows drawn; SensorStatus must have at least this many entries.
        /// </summary>
        int sensorCount = 16;
        Bitmap batt = TPMSupport.Properties.Resources.batt;
        Bitmap signal = TPMSupport.Properties.Resources.signal;
        Bitmap led = TPMSupport.Properties.Resources.led;
        Bitmap typesprite = TPMSupport.Properties.Resources.sensor_type_sprite;
        Bitmap typeImu = TPMSupport.Properties.Resources.SensorTypeLSmall;
        private const int GPSTileHeight = 40;

        /// <summary>
        /// Must be non-null and hold a live tpm, because OnPaint reads it on every paint.
        /// </summary>
        StatusControl mSensorDataSource;

        /////////////////////////////////////////////////////
        // constructor 
        /////////////////////////////////////////////////////
        public SmallStatusDialog(StatusControl inSensorDataSource)
        {
            InitializeComponent();

            mSensorDataSource = inSensorDataSource;
            
            // Double buffering keeps the sensor rows from flickering when they are redrawn.
            DoubleBuffered = true;

            Size clientSize = ClientSize;
            // Trims 40 pixels off the bottom, from 522 down to 482, so the GPS label and most of
            // the GPS tile fall outside the client area.
            clientSize.Height -= GPSTileHeight;
            ClientSize = clientSize;
        }

        protected override void OnShown(EventArgs e)
        {
            Rectangle screenBounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // Positioned on show, when Width already reflects the trimmed layout.
            Location = new Point(screenBounds.Right - Width, screenBounds.Top);

            base.OnShown(e);
        }

        /////////////////////////////////////////////////////
        // Paint events
        /////////////////////////////////////////////////////
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Font nameFont = new Font("Arial", 11, FontStyle.Bold);

            byte battPercentInternal;
            byte battPercentExternal;
            byte chargeState;
            byte externalPower;
            mSensorDataSource.tpm.GetTPMData( out battPercentInternal, out battPercentExternal, out chargeState, out externalPower );
            InternalBattery.Percent = battPercentInternal;
            ExternalBattery.Percent = battPercentExternal;
            // A reading of 0 percent hides both the external battery gauge and its icon.
            if (ExternalBattery.Percent == 0)
            {
                ExternalBattery.Visible = false;
                pictureBoxExternalBattery.Visible = false;
            }
            else
            {
                ExternalBattery.Visible = true;
                pictureBoxExternalBattery.Visible = true;
            }

            // Charge codes 0 to 3 select no icon, the ok image, fast charge and normal charge; any
            // other code keeps the previous image.
            switch (chargeState)
            {
                case 0:
                    ChargingState.Image = null;
                    break;
                case 1:
                    ChargingState.Image = TPMSupport.Properties.Resources.ok;
                    break;
                case 2:
                    ChargingState.Image = TPMSupport.Properties.Resources.charge_fast;
                    break;
                case 3:
                    ChargingState.Image = TPMSupport.Properties.Resources.charge;
                    break;
            }

            switch (externalPower)
            {
                case 0:
                    PowerSource.Image = null;
                    break;
                case 1:
                    PowerSource.Image = TPMSupport.Properties.Resources.charge_source_usb;
                    break;
                case 2:
                    PowerSource.Image =TPMSupport.Properties.Resources.charge_source_ac;
                    break;
            }

            // Rows start at y 77 and step down by 25, so the sixteenth row sits at 452 and ends
            // before the trimmed bottom edge at 482.
            int sensorPos = 77; 
            for (int sensor = 0; sensor < sensorCount; ++sensor)
            {
                g.DrawString((sensor + 1).ToString(), nameFont, Brushes.Black, 5, sensorPos);

                if (!mSensorDataSource.SensorStatus[sensor].IsFailSelfCheck())
                {

                    // LedColor indexes the led strip from the bottom up: 0 takes the cell at y 24,
                    // 1 the cell at y 12 and 2 the cell at y 0.
                    g.DrawImage( led, new Rectangle(30, sensorPos + 3, 12, 12),
                         0, 12 * (2-mSensorDataSource.SensorStatus[sensor].LedColor), 12, 12, GraphicsUnit.Pixel);
                }
                
                else
                {
                    g.DrawImage(TPMSupport.Properties.Resources.sensor_led_error, new Rectangle(28, sensorPos + 1, 16, 16),
                   0, 0, 16, 16, GraphicsUnit.Pixel);
                }


                // SignalBar, and BattBar further down, select 17- and 14-pixel cells in their
                // strips; for example, a SignalBar of 3 reads from y 51.
                g.DrawImage(signal, new Rectangle(50, sensorPos + 1, 26, 17),
                    0, 17 * mSensorDataSource.SensorStatus[sensor].SignalBar, 26, 17, GraphicsUnit.Pixel);

                // Draw the sensor type
                 
                if ((mSensorDataSource.SensorStatus[sensor].SensorType >= 0) && (mSensorDataSource.SensorStatus[sensor].LedColor == 0))
                {
                  
                        // The type icon appears only for a known type while LedColor is 0. IMU
                        // sensors use their own image; other types use the 16-pixel cell at x
                        // equal to 16 times the type.
                        if (mSensorDataSource.SensorStatus[sensor].SensorType == (int)Base.SensorTypeFXP.TrignoIMUSensor)
                        {
                            g.DrawImage(typeImu, new Rectangle(74+ 12, sensorPos + 1, 16, 16));
                        }
                        
                        else
                        {
                            g.DrawImage(typesprite, new Rectangle(74 + 12, sensorPos + 1, 16, 16),
                                16 * mSensorDataSource.SensorStatus[sensor].SensorType, 0, 16, 16, GraphicsUnit.Pixel);
                       }
                    
                }
              
                g.DrawImage(batt, new Rectangle(104, sensorPos + 2, 44, 14),
                    0, 14 * mSensorDataSource.SensorStatus[sensor].BattBar, 44, 14, GraphicsUnit.Pixel);

                     sensorPos += 25;
            }

            // The font is created on every paint, so it is disposed here at the end of each one.
            nameFont.Dispose();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Starting from 0.8 and dropping 0.04 per tick, the opacity reaches zero after about
            // 20 ticks, roughly two seconds at the timer's default 100 ms interval.
            Opacity -= 0.04;
            if (Opacity <= 0.0)
            {
                Close();
            }
        }
    }
}

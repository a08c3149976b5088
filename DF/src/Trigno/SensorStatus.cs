/*
 * Paints one sensor tile: its number, an LED or error LED, battery and signal bars and, while the
 * LED value is 0, the sensor type. Each visual property stores its value and calls Invalidate only
 * on change, and OnPaint reads the fields to pick sprite slices. BattBar, SignalBar and
 * SetSelfCheckPassed raise ErrorConditionWarning warnings on entering the bad state, passing a
 * method the warning can call to re-check it. Both buttons hand the sensor number to the parent,
 * which must be a StatusControl.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Base;

namespace DF.Trigno
{
    public partial class SensorStatus : System.Windows.Forms.UserControl
    {
        Font  sfont     = new Font("Arial", 11, FontStyle.Bold);
        /// <summary>
        /// Sprite sheets whose rows or columns OnPaint slices by the current bar, LED and type
        /// values.
        /// </summary>
        Bitmap batt     = DF.Properties.Resources.batt;
        Bitmap signal   = DF.Properties.Resources.signal;
        Bitmap led      = DF.Properties.Resources.led;
        Bitmap typesprite = DF.Properties.Resources.sensor_type_sprite;
        Bitmap imuImg = DF.Properties.Resources.SensorTypeLSmall; // Must have for IMU Sensor Support/Image

        private int     sensorNumber = 0;
        /// <summary>
        /// Both bars start at 4, the warning level, so a warning is raised only after a bar has
        /// moved off 4 and returned to it.
        /// </summary>
        private int     battBar = 4;
        private int     signalBar = 4;
        /// <summary>
        /// -1 means no known type; OnPaint draws a type only for values of 0 or more.
        /// </summary>
        private int     sensorType = -1;
        private int     ledColor = 1;
        private bool    selfCheckPassed = true;

        public String defaultToolTip = "";

        public SensorStatus()
        {
            // This call is required by the Windows.Forms.Forms Designer.
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics canvas = e.Graphics;
            
            canvas.SmoothingMode = SmoothingMode.HighQuality;

            // Later in this method, battery and signal rows are 14 and 17 pixels tall, so battBar
            // 4 reads y 56 and signalBar 2 reads y 34.
            canvas.DrawString(sensorNumber.ToString(), sfont, Brushes.LightGray, 5, 5);

            // ledColor picks a 12-pixel row at y (2 - ledColor) * 12, so 0, 1 and 2 give rows 24,
            // 12 and 0. A failed self-check replaces the LED with a 16×16 error icon.
            if (selfCheckPassed)
            {
                //draw the light
                canvas.DrawImage(led, new Rectangle(17, 32, 12, 12), 0, (2 - ledColor)*12, 12, 12, GraphicsUnit.Pixel);

            }
            else
            {
                canvas.DrawImage(DF.Properties.Resources.sensor_led_error, new Rectangle(15, 30, 16, 16), 0, 0, 16, 16, GraphicsUnit.Pixel);
            }

            //draw the batt icon
            canvas.DrawImage(batt, new Rectangle(33, 8, 44, 14), 0, 14 * battBar, 44, 14, GraphicsUnit.Pixel);

            //draw the signal icon
            canvas.DrawImage(signal, new Rectangle(45, 30, 26, 17), 0, 17 * signalBar, 26, 17, GraphicsUnit.Pixel);

            // Draw Sensor Type Always DoNot Combine with if(selfCheckPassed) like led or else
            if ((sensorType >= 0) && (ledColor == 0))
            {//draw the texts
                // For example, type 3 draws "T3" and the sprite column at x 48. SENSOR_TYPE_L
                // draws the separate imuImg instead.
                String stype = "T" + sensorType.ToString();
                canvas.DrawString(stype, sfont, Brushes.Black, 5, 56);
                if (sensorType == (int)SensorTypes.SENSOR_TYPE_L)
                {
                    canvas.DrawImage(imuImg, new Rectangle(78, 8, 16, 16)); // IMU
                }
                else
                {
                    canvas.DrawImage(typesprite, new Rectangle(78, 8, 16, 16), 16 * sensorType, 0, 16, 16, GraphicsUnit.Pixel);
                }
            }
        }

        public void SetToolTip(string s)
        {
            this.toolTipSensorInfo.SetToolTip(this, s);
        }

        public void EnableSensorSettingsButton(bool en)
        {
            buttonSensorSettings.Enabled = en;
        }

        /// <summary>
        /// The setter does not call Invalidate, so a new number only shows at the next repaint.
        /// </summary>
        public int SensorNumber
        {
            get { return sensorNumber; }
            set { sensorNumber = value; }
        }

        public int BattBar
        {
            get { return battBar; }
            set
            {
                int old = battBar;
                battBar = value;

                if (battBar != old)
                    this.Invalidate();

                // Warns only on the change into 4, and hands over IsLowBatt so the warning can
                // re-check the state later.
                if (battBar == 4 && old != 4)
                    ErrorConditionWarning.WarnLowBattery(new ErrorConditionWarning.WarnCallback(IsLowBatt));
            }
        }

        public int SignalBar
        {
            get { return signalBar; }
            set
            {
                int old = signalBar;
                signalBar = value;

                if (signalBar != old)
                    this.Invalidate();

                if (signalBar == 4 && old != 4)
                    ErrorConditionWarning.WarnLowSignal(new ErrorConditionWarning.WarnCallback(IsLowSignal));
            }
        }

        private bool IsLowSignal()
        {
            return (SignalBar == 4);
        }

        /// <summary>
        /// Reports low battery only while the signal is not also at 4.
        /// </summary>
        private bool IsLowBatt()
        {
            return ((BattBar == 4) && !(SignalBar == 4));
        }

        public bool IsFailSelfCheck()
        {
            return !selfCheckPassed;
        }

        public int LedColor
        {
            get { return ledColor; }
            set
            {
                int old = LedColor;
                ledColor = value;

                if (ledColor != old)
                    this.Invalidate();
            }
        }

        public int SensorType
        {
            get { return sensorType; }
            set
            {
                int old = sensorType;
                sensorType = value;

                if (SensorType != old)
                    this.Invalidate();
            }
        }

        public event EventHandler PairInitiated;

        /// <summary>
        /// PairInitiated handlers run before the parent's PairSensor. A parent that is not a
        /// StatusControl makes the cast throw.
        /// </summary>
        private void pairButton_Click(object sender, EventArgs e)
        {
            if (PairInitiated != null)
            {
                PairInitiated(this, new EventArgs());
            }

            ((StatusControl)Parent).PairSensor(sensorNumber);
        }

        /// <summary>
        /// Acts only on a change, so the self-check warning is raised once per transition to
        /// failed. Swapping BackgroundImage repaints the tile.
        /// </summary>
        public void SetSelfCheckPassed(bool inSelfCheckPassed)
        {
            if (selfCheckPassed != inSelfCheckPassed)
            {
                selfCheckPassed = inSelfCheckPassed;

                if(selfCheckPassed)
                {
                    this.BackgroundImage = DF.Properties.Resources.sensor;
                }
                else
                {
                    ErrorConditionWarning.WarnSelfCheck(new ErrorConditionWarning.WarnCallback(IsFailSelfCheck));
                    this.BackgroundImage = DF.Properties.Resources.sensor_error;
                }
            }
        }

        private void buttonSensorSettings_Click(object sender, EventArgs e)
        {
            ((StatusControl)Parent).ShowSensorSettings(sensorNumber);
        }
    }
}

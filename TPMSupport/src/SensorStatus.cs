/*
 * A WinForms control that paints one sensor's status. It shows the sensor number and either an LED
 * or an error icon. It draws battery and signal bars cut from sprite strips. When the LED value is
 * 0 and a type is set, it also draws a letter code and a type icon. The property setters repaint
 * only when a value changes. A battery or signal level reaching 4, or a failed self-check,
 * registers a callback with ErrorConditionWarning that reports whether the condition still holds.
 * The pair button passes the sensor number to the parent control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Base;
using TPMSupport.Properties;

namespace TPMSupport {
    public class SensorStatus : UserControl {
        private Font sfont = new Font("Arial", 11, FontStyle.Bold);
        private IContainer components;
        private int sensorNumber;
        private Button pairButton;
        private ToolTip toolTip1;
        private ToolTip toolTipSensorInfo;
        private Bitmap batt = Resources.batt;
        private Bitmap signal = Resources.signal;
        private Bitmap led = Resources.led;
        private Bitmap typesprite = Resources.sensor_type_sprite;
        private Bitmap imuImg = Resources.SensorTypeLSmall;
        private int battBar = 4;
        private int signalBar = 4;
        private int sensorType = -1;
        private int ledColor = 1;
        private bool selfCheckPassed = true;

        public SensorStatus() {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.DrawString(sensorNumber.ToString(), sfont, Brushes.Black, 5, 5);

            if (selfCheckPassed) {
                // The LED strip has 12-pixel rows, and the row is picked as 12*(2-ledColor). So
                // ledColor 2 reads y=0, 1 reads y=12 and 0 reads y=24.
                g.DrawImage(led, new Rectangle(17, 32, 12, 12), 0, 12 * (2 - ledColor), 12, 12, GraphicsUnit.Pixel);
            }
            else {
                // The 16-pixel error icon sits 2 pixels up and left of the 12-pixel LED box, so
                // both are centred on the same point (23, 38).
                g.DrawImage(Resources.sensor_led_error, new Rectangle(15, 30, 16, 16), 0, 0, 16, 16, GraphicsUnit.Pixel);
            }
            //Draw the battery
            g.DrawImage(batt, new Rectangle(49, 8, 44, 14), 0, 14 * (battBar), 44, 14, GraphicsUnit.Pixel);
            //Draw the signal...
            g.DrawImage(signal, new Rectangle(53, 30, 26, 17), 0, 17 * (signalBar), 26, 17, GraphicsUnit.Pixel);
            // The type label is drawn only when a type is known and the LED value is 0.
            if (sensorType >= 0 && ledColor == 0) {
                string str;
                // Types 0 to 25 map to single letters A to Z. Higher types get an A prefix, so 26
                // becomes "AA" and 27 becomes "AB".
                if (sensorType < 26) {
                    str = ((char)('A' + sensorType)).ToString();
                }
                else {
                    str = "A" + ((char)('A' + sensorType - 26));
                }
                g.DrawString(str, sfont, Brushes.Black, 5, 56);
                // Type 11 uses its own image. Other types take a 16-pixel column from the sprite,
                // so type 3 reads from x=48.
                if (sensorType == 11) {
                    g.DrawImage(imuImg, new Rectangle(31, 56, 16, 16));
                }
                else {
                    g.DrawImage(typesprite, new Rectangle(31, 56, 16, 16), 16 * sensorType, 0, 16, 16, GraphicsUnit.Pixel);
                }

            }
        }

        public void SetToolTip(string s) {
            toolTipSensorInfo.SetToolTip(this, s);
        }

        public int SensorNumber {
            get { return sensorNumber; }
            set { sensorNumber = value; }
        }

        public int BattBar {
            get { return battBar; }
            set {
                int old = battBar;
                battBar = value;
                if (battBar != old) {
                    Invalidate();
                }
                // The warning is registered only on the change into 4, so setting 4 again does not
                // register it a second time.
                if (battBar == 4 && old != 4) {
                    ErrorConditionWarning.WarnLowBattery(new ErrorConditionWarning.WarnCallback(IsLowBatt));
                }
            }
        }

        public int SignalBar {
            get { return signalBar; }
            set {
                int old = signalBar;
                signalBar = value;
                if (signalBar != old) {
                    Invalidate();
                }
                if (signalBar == 4 && old != 4) {
                    ErrorConditionWarning.WarnLowSignal(new ErrorConditionWarning.WarnCallback(IsLowSignal));
                }
            }
        }

        private bool IsLowSignal() {
            return(SignalBar == 4);
        }

        private bool IsLowBatt() {
            // Low battery is reported only while the signal is not also at 4, so the two
            // conditions are not raised together.
            return (BattBar == 4) && (SignalBar != 4);
        }

        public int LedColor {
            get { return ledColor; }
            set {
                int old = LedColor;
                ledColor = value;
                if (ledColor != old) {
                    Invalidate();
                }
            }
        }

        public int SensorType {
            get { return sensorType; }
            set {
                int old = sensorType;
                sensorType = value;
                if (SensorType != old) {
                    Invalidate();
                }
            }
        }

        public bool IsFailSelfCheck() {
            return !selfCheckPassed;
        }

        /// <summary>
        /// The cast requires the control to be hosted directly in a StatusControl.
        /// </summary>
        private void pairButton_Click(object sender, EventArgs e) {
            ((StatusControl)Parent).PairSensor(sensorNumber);
        }

        public void SetSelfCheckPassed(bool inSelfCheckPassed) {
            // The method acts only on a change of state. Since the field starts true, passing true
            // first does nothing. A failure registers the warning and shows the error background,
            // and passing again restores the normal background.
            if (selfCheckPassed != inSelfCheckPassed) {
                selfCheckPassed = inSelfCheckPassed;
                if (selfCheckPassed) {
                    BackgroundImage = Resources.sensor;
                }
                else {
                    ErrorConditionWarning.WarnSelfCheck(new ErrorConditionWarning.WarnCallback(IsFailSelfCheck));
                    BackgroundImage = Resources.sensor_error;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // The components container owns both tooltips, so disposing it releases them.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the pair button and the info tooltip on a 107x79 control. Double buffering keeps
        /// the Invalidate-driven repaints from flickering.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.pairButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipSensorInfo = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();

            this.pairButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.pairButton.Image = ((System.Drawing.Image)(Resources.pair));
            this.pairButton.Location = new System.Drawing.Point(61, 53);
            this.pairButton.Margin = new System.Windows.Forms.Padding(0);
            this.pairButton.Name = "pairButton";
            this.pairButton.Size = new System.Drawing.Size(35, 20);
            this.pairButton.TabIndex = 0;
            this.toolTip1.SetToolTip(this.pairButton, "Associate a sensor with the base");
            this.pairButton.UseVisualStyleBackColor = true;
            this.pairButton.Click += new System.EventHandler(this.pairButton_Click);

            this.toolTipSensorInfo.AutomaticDelay = 200;
            this.toolTipSensorInfo.ShowAlways = true;
            this.toolTipSensorInfo.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTipSensorInfo.ToolTipTitle = "Sensor Information";

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackgroundImage = ((System.Drawing.Image)(Resources.sensor));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Controls.Add(this.pairButton);
            this.DoubleBuffered = true;
            this.Name = "SensorStatus";
            this.Size = new System.Drawing.Size(107, 79);
            this.ResumeLayout(false);

        }
    }
}

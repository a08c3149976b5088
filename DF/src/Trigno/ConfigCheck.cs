/*
 * Builds one indicator per slot across all bases in the constructor, then, once shown, polls every
 * second through AllSensorsPresent to recolour them from ws's channel mask, sensor info and
 * dropped-frame rate. The dialog ends with OK by itself when that check passes, or through
 * Continue Anyway (OK) or Cancel Test (Cancel).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Before a run, shows which of the configured sensors are missing or out of range (the twin
    /// of the TPM's). It closes with OK by itself once they all are present.
    /// </summary>
    public class ConfigCheck : Form
    {
        WS ws;
        SensorConnectControl[] scc;
        private System.ComponentModel.IContainer components;
        private Button continueButton;
        private Button cancelTest;
        private Label label1;
        private Label label2;
        private Timer timer1;

        public ConfigCheck(WS ws)
        {
            this.ws = ws;
            InitializeComponent();
            // One indicator per slot, four to a row, a column of rows per base.
            scc = new SensorConnectControl[16 * ws.BaseCount];
            for (int i = 0; i < scc.Length; i++)
            {
                scc[i] = new SensorConnectControl();
                scc[i].DisplayState = 0;
                // Slot 21 gives x = 13 + 345 + 1 * 86 = 444 and y = 115 + 1 * 32 = 147: the second
                // base's column, second row, second place.
                scc[i].Location = new Point(13 + (i / 16) * 345 + (i % 4) * 86, 115 + ((i % 16) / 4) * 32);
                scc[i].Size = new Size(80, 20);
                // The tag holds the 1-based slot number, so slot 0 carries "1".
                scc[i].Tag = (i + 1).ToString();
                Controls.Add(scc[i]);
            }
            // The designer width fits one base; each further base adds one 345-pixel column.
            Width += (ws.BaseCount - 1) * 345;
        }

        /// <summary>
        /// Each configured sensor owns 25 consecutive channel-mask entries, and it is required if
        /// any of them is set. Display states: 0 not required, 1 present and strong, 2 matched but
        /// weak, 3 missing or another sensor. Returns true only if no required slot is in state 2
        /// or 3.
        /// </summary>
        public bool AllSensorsPresent()
        {
            bool result = true;
            for (int i = 0; i < scc.Length; i++)
            {
                bool required = false;
                // Slot 2 checks entries 50 to 74; a null or short mask ends the loop early and
                // leaves the slot not required.
                for (int k = i * 25; k < i * 25 + 25 && ws.cm != null && k < ws.cm.Length; k++)
                    required |= ws.cm[k];

                // Slots at or beyond nSensors show state 0 even when their mask entries are set.
                if (!required || i >= ws.nSensors)
                {
                    scc[i].DisplayState = 0;
                    continue;
                }

                // Slot index 20 asks for base 1, slot 4.
                SensorInfo si = ws.GetSensorInfo(i / 16, i % 16);
                if (si == null)
                {
                    scc[i].DisplayState = 3;
                    result = false;
                }
                else if ((long)si.Serial == ws.GetSensorId(i) || ws.GetSensorId(i) == 0)
                {
                    SensorBase sensorinfo;
                    ws.GetStatus(i, out sensorinfo);
                    // The same signal rule as the status tiles: dropped frames as a percentage
                    // of 222, good up to 30.
                    if (sensorinfo.GetDroppedFramesAvg() / 222f * 100f <= 30.0f)
                    {
                        scc[i].DisplayState = 1;
                    }
                    else
                    {
                        scc[i].DisplayState = 2;
                        result = false;
                    }
                }
                else
                {
                    scc[i].DisplayState = 3;
                    result = false;
                }
            }
            return result;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Polls once per second, and the timer is stopped before setting DialogResult so no
            // further tick runs.
            if (AllSensorsPresent())
            {
                timer1.Enabled = false;
                DialogResult = DialogResult.OK;
            }
        }

        private void ConfigCheck_Shown(object sender, EventArgs e)
        {
            // The first check runs one tick after display, so every indicator shows state 0 for
            // the first second.
            timer1.Enabled = true;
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
            this.components = new System.ComponentModel.Container();
            this.continueButton = new System.Windows.Forms.Button();
            this.cancelTest = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // continueButton
            // 
            this.continueButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.continueButton.Location = new System.Drawing.Point(13, 264);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(105, 23);
            this.continueButton.TabIndex = 4;
            this.continueButton.Text = "Continue Anyway";
            this.continueButton.UseVisualStyleBackColor = true;
            // 
            // cancelTest
            // 
            this.cancelTest.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelTest.Location = new System.Drawing.Point(140, 264);
            this.cancelTest.Name = "cancelTest";
            this.cancelTest.Size = new System.Drawing.Size(75, 23);
            this.cancelTest.TabIndex = 5;
            this.cancelTest.Text = "Cancel Test";
            this.cancelTest.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 63);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(320, 39);
            this.label1.Text = "The sensors with an orange indicator are off or out of range.\r\n\r\nPlease make sure they are powered on.";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(12, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(320, 30);
            this.label2.Text = "Checking sensors...";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ConfigCheck
            // 
            this.AcceptButton = this.continueButton;
            this.CancelButton = this.cancelTest;
            this.ClientSize = new System.Drawing.Size(360, 299);
            this.Controls.Add(this.continueButton);
            this.Controls.Add(this.cancelTest);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigCheck";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sensor Check";
            this.Shown += new System.EventHandler(this.ConfigCheck_Shown);
            this.ResumeLayout(false);
        }
    }
}

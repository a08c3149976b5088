/*
 * Shows a modal dialog that polls the TPM once per second and marks up to 16 sensor slots, until
 * every configured slot reports a matching sensor with a strong signal. The constructor copies the
 * designer controls into scc, so slot index i drives sensorConnectControl(i+1). The Shown handler
 * starts timer1, and each tick calls AllSensorsPresent. A true result stops the timer and closes
 * the dialog with OK. The user can also leave through the two buttons, which carry the OK and
 * Cancel dialog results.
 */
using System;
using System.Windows.Forms;

namespace TPMSupport
{
    public partial class ConfigCheck : Form
    {
        TPM tpm;
        SensorConnectControl[] scc = new SensorConnectControl[16];
        public ConfigCheck(TPM tpm)
        {
            this.tpm = tpm;
            scc = new SensorConnectControl[16];
            InitializeComponent();
            // This has to run after InitializeComponent, because the designer fields stay null
            // until that call creates the controls.
            scc[0] = sensorConnectControl1;
            scc[1] = sensorConnectControl2;
            scc[2] = sensorConnectControl3;
            scc[3] = sensorConnectControl4;
            scc[4] = sensorConnectControl5;
            scc[5] = sensorConnectControl6;
            scc[6] = sensorConnectControl7;
            scc[7] = sensorConnectControl8;
            scc[8] = sensorConnectControl9;
            scc[9] = sensorConnectControl10;
            scc[10] = sensorConnectControl11;
            scc[11] = sensorConnectControl12;
            scc[12] = sensorConnectControl13;
            scc[13] = sensorConnectControl14;
            scc[14] = sensorConnectControl15;
            scc[15] = sensorConnectControl16;
        }
        
        /// <summary>
        /// Sets the DisplayState of every slot and returns true only when no configured slot is
        /// missing, mismatched or weak. channelMask holds four flags per slot, so a mask of 24
        /// entries covers slots 0 to 5, and slots 6 to 15 get state 0.
        /// </summary>
        public bool AllSensorsPresent()
        {
            bool result = true;
            for (int i = 0; i < 16; i++)
            {
                if (tpm.channelMask.Length / 4 <= i)
                {
                    scc[i].DisplayState = 0;    
                }
                else if (tpm.channelMask[i*4] || tpm.channelMask[i*4+1] || tpm.channelMask[i*4 + 2] || tpm.channelMask[i*4 + 3])
                {
                    if (tpm.GetSensorInfo(i) == null)
                    {
                        scc[i].DisplayState = 3;
                        result = false;
                    }
                    else if ((long)tpm.GetSensorInfo(i).Serial == tpm.GetSensorId(i) || tpm.GetSensorId(i) == 0)
                    {
                        Sensor sensorinfo;
                        tpm.GetStatus(i, out sensorinfo);
                        // The signal must be above 70, so a value of exactly 70 counts as weak.
                        if (sensorinfo.signal.Value > 70)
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
                else
                {
                     scc[i].DisplayState = 0;
                }
            }
            return result;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {

            if (AllSensorsPresent())
            {
                timer1.Enabled = false;
                DialogResult = DialogResult.OK;
            }
        }

        private void ConfigCheck_Shown(object sender, EventArgs e)
        {
            timer1.Enabled = true;
        }
        
    }

}

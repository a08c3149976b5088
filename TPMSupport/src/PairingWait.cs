/*
 * Waits modally while a background thread pairs the given sensor slot through the TPM, then closes
 * with OK on success or Cancel on failure. The worker passes its result to the UI thread through
 * the wd delegate. OnClosing refuses to close while no result is set, so Abort only asks the TPM
 * to stop, and the form closes once PairSensor returns.
 */
using System;
using System.Windows.Forms;

namespace TPMSupport
{
                    
    public partial class PairingWait : Form
    {
        public TPM tpm;
        public byte sensorNumber;
        public uint id;
        public ushort fw;
        public PairingWait()
        {
            wd = new WorkerDone(WorkerDoneMethod);
            InitializeComponent();
        }

        public byte sensorType = 31;
        public int number = -1;
        public delegate void WorkerDone(DialogResult result);
        public WorkerDone wd;
        public void WorkerDoneMethod(DialogResult result)
        {
            DialogResult = result;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == DialogResult.None)
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        private void Abort_Click(object sender, EventArgs e)
        {
            tpm.PairSensorAbort();
        }

        System.Threading.Thread commsThread;
        
        private void PairingWait_Load(object sender, EventArgs e)
        {
            labelSensorNumber.Text = "Sensor "+(sensorNumber+1);
            commsThread = new System.Threading.Thread(commsWorker);
            commsThread.IsBackground = true;
            commsThread.Start();
        }

        private void commsWorker()
        {
            // PairSensor writes id, fw and sensorType directly into the public fields.
            if (tpm.PairSensor(sensorNumber,out id, out fw, out sensorType))
            {
                Invoke(wd, new object[] { DialogResult.OK });
            }
            else
            {
                Invoke(wd, new object[] { DialogResult.Cancel });
            }
        }
    }
}

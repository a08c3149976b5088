/*
 * Pairs one sensor with a base on a background thread and hands the result back through public
 * fields. Load starts commsWorker, which sends a pair request, checks the reply, then polls every
 * 100 ms for pair data until it arrives or the Abort button clears run. After an abort it sends an
 * abort request and checks the reply. Every exit closes comms and sets DialogResult through
 * Invoke, and OnClosing refuses to close while DialogResult is still None.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace DF.Trigno
{
    public partial class PairingWait : System.Windows.Forms.Form
    {
        private BaseComms comms;

        /// <summary>
        /// Zero-based across two bases: 0 to 15 use base 0, and higher numbers use base 1 with 16
        /// subtracted, so 20 pairs sensor 4 on base 1.
        /// </summary>
        public int sensorNumber;

        /// <summary>
        /// Like id, fw and number = -1, this keeps its starting value unless a pair data frame is
        /// read.
        /// </summary>
        public byte sensorType = (byte)SensorTypes.SENSOR_TYPE_INVALID;

        public UInt32 id;
        public UInt16 fw;
        public int number = -1;

        /// <summary>
        /// Called through Invoke so that DialogResult is set on the UI thread rather than on
        /// commsThread.
        /// </summary>
        public delegate void WorkerDone(System.Windows.Forms.DialogResult result);
        public WorkerDone wd;

        private System.Threading.Thread commsThread;
        private bool run;

        public PairingWait()
        {
            wd = new WorkerDone(WorkerDoneMethod);
            InitializeComponent();
        }

        public void WorkerDoneMethod(System.Windows.Forms.DialogResult result)
        {
            this.DialogResult = result;
        }

        /// <summary>
        /// Cancels any close while DialogResult is None, so the form only closes after commsWorker
        /// has reported OK or Cancel.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult == System.Windows.Forms.DialogResult.None)
                e.Cancel = true;

            base.OnClosing(e);
        }

        /// <summary>
        /// Only clears run. commsWorker sees the change at its next loop test, after the current
        /// ReadFrame and 100 ms sleep, and then runs the abort exchange.
        /// </summary>
        private void Abort_Click(object sender, EventArgs e)
        {
            run = false;
        }

        private void PairingWait_Load(object sender, EventArgs e)
        {
            this.labelSensorNumber.Text = "Sensor " + (sensorNumber + 1).ToString();

            commsThread = new System.Threading.Thread(commsWorker);
            // A background thread does not keep the process alive.
            commsThread.IsBackground = true;
            run = true;
            commsThread.Start();
        }

        private void commsWorker()
        {
            int key;
            int len;
            byte[] data = new byte[128];

            int trueSensorNumber = sensorNumber;

            if (sensorNumber < 16)
                comms = new BaseComms(0);
            else
            {
                comms = new BaseComms(1);
                trueSensorNumber -= 16;
            }

            comms.Open();

            //pair request
            if (!comms.PairRequest(trueSensorNumber))
            {
                // Each failure path shows its message from the worker thread, clears run, closes
                // comms and reports Cancel before returning.
                System.Windows.Forms.MessageBox.Show("Failed to send pair request", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                run = false;
                comms.Close();
                this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.Cancel });
                return;
            }

            // The first frame after the request must be the KEYS_PAIR_REPLY acknowledgement; the
            // pair data comes later, in the loop.
            if (!comms.ReadFrame(out key, out len, data))
            {
                System.Windows.Forms.MessageBox.Show("No pair request reply received!", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                run = false;
                comms.Close();
                this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.Cancel });
                return;
            }
            else if (key != (int)keys.KEYS_PAIR_REPLY)
            {
                System.Windows.Forms.MessageBox.Show("Pair request reply not received", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                run = false;
                comms.Close();
                this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.Cancel });
                return;
            }

            while (run)
            {
                //watch for pair reply packet

                if (comms.ReadFrame(out key, out len, data))
                {
                    // Frames with any other key are skipped and polling continues.
                    if ((key == (int)keys.KEYS_PAIR_REPLY_DATA) || (key == (int)keys.KEYS_PAIR_REPLY_DATA_GOOD))
                    {
                        number = (int)data[(int)BaseComms.PairData.NUMBER];

                        // Three bytes are packed most significant first into a 24-bit id, so ID_1
                        // 0x12, ID_2 0x34 and ID_3 0x56 give 0x123456. fw is built the same way
                        // from two bytes, so 0x01 and 0x05 give 0x0105.
                        id = data[(int)BaseComms.PairData.ID_1];
                        id <<= 8;
                        id += data[(int)BaseComms.PairData.ID_2];
                        id <<= 8;
                        id += data[(int)BaseComms.PairData.ID_3];

                        fw = data[(int)BaseComms.PairData.VERSION_1];
                        fw <<= 8;
                        fw += data[(int)BaseComms.PairData.VERSION_2];

                        sensorType = data[(int)BaseComms.PairData.SENSOR_TYPE];

                        // Success returns here, so the abort exchange below only runs when the
                        // loop ended because run was cleared.
                        run = false;
                        comms.Close();
                        this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.OK });
                        return;
                    }
                }

                System.Threading.Thread.Sleep(100);
            }

            //abort
            if (!comms.Abort())
            {
                System.Windows.Forms.MessageBox.Show("Failed to send abort request", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                run = false;
                comms.Close();
                this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.Cancel });
                return;
            }

            // The abort must be answered by a KEYS_ABORT_REPLY frame before the dialog reports
            // Cancel.
            if (!comms.ReadFrame(out key, out len, data))
            {
                System.Windows.Forms.MessageBox.Show("No abort request reply received!", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                run = false;
                comms.Close();
                this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.Cancel });
                return;
            }
            else if (key != (int)keys.KEYS_ABORT_REPLY)
            {
                System.Windows.Forms.MessageBox.Show("Abort request reply not received", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                run = false;
                comms.Close();
                this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.Cancel });
                return;
            }

            // A completed abort also reports Cancel, so callers can tell a paired sensor only by
            // DialogResult.OK.
            comms.Close();
            this.Invoke(wd, new object[] { System.Windows.Forms.DialogResult.Cancel });
        }
    }
}

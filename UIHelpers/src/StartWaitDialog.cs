/*
 * Counts down a delay with a label of seconds left and a progress bar, then closes itself. The
 * constructor starts a timing thread at once, which updates the label and bar about a hundred
 * times over the delay and then calls ThreadSafeClose. Skip, or Abort while enabled, ends the
 * dialog early, and Abort also sets Aborted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace UIHelpers
{
    public class StartWaitDialog : Form
    {
        float mDelaySec;
        int mSubjectDisplayPhase = -1;
        bool mAborted = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button buttonSkip;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonAbort;

        /// <summary>
        /// The timing thread starts before the dialog is shown and is not a background thread, so
        /// it runs to the end of the delay even after Skip; a delay of 2.5 first shows "Starting in
        /// 2.5 sec".
        /// </summary>
        public StartWaitDialog(float delaySec, Font inFont)
        {
            mDelaySec = delaySec;
            InitializeComponent();
            this.label1.Font = inFont;
            label1.Text = "Starting in " + mDelaySec.ToString("##.##") + " sec";
            Thread tAlarm = new Thread(this.StartDelayThread);
            tAlarm.Start();
        }
        /// <summary>
        /// From the timing thread, Close is marshalled with Invoke, which waits until the UI thread
        /// has run it.
        /// </summary>
        public void ThreadSafeClose()
        {
            if (InvokeRequired)
            {
                // After Skip the dialog is closed and its window gone: nothing is left to close.
                if (IsHandleCreated)
                    this.Invoke(new CloseDelegate(() => { this.Close(); }));
            }
            else
                Close();
        }

        private delegate void CloseDelegate();
        void StartDelayThread()
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < mDelaySec * 1000)
            {
                // Each pass sleeps a hundredth of the delay, so a 5 s delay gives 50 ms steps.
                Thread.Sleep((int)(mDelaySec * 10));
                MethodInvoker update = () =>
                {
                    // Elapsed ms over delay * 10 is a percent: 2500 ms of a 5 s delay gives 50,
                    // clamped to 0..100.
                    progressBar1.Value = Utilities.Utilities.Clamp<int>(Utilities.Utilities.RoundI(sw.ElapsedMilliseconds / (mDelaySec * 10)), 0, 100);
                    label1.Text = "Starting in " + (mDelaySec - (sw.ElapsedMilliseconds / 1000.0f)).ToString("#0") + " sec";
                };
                // Before the dialog is shown and after a skip there is no window to update.
                if (InvokeRequired)
                {
                    if (IsHandleCreated)
                        this.Invoke(update);
                }
                else
                    update();
                // Rounded seconds left step mSubjectDisplayPhase from -1 to 3, 2 and 1, each only
                // after the one before, so a skipped second halts the sequence.
                int sec = Utilities.Utilities.RoundI(mDelaySec - (sw.ElapsedMilliseconds / 1000.0f));
                if (sec == 3 && mSubjectDisplayPhase == -1)
                {
                    mSubjectDisplayPhase = 3;
                }
                else if (sec == 2 && mSubjectDisplayPhase == 3)
                {
                    mSubjectDisplayPhase = 2;
                }
                else if (sec == 1 && mSubjectDisplayPhase == 2)
                {
                    mSubjectDisplayPhase = 1;
                }
            }
            ThreadSafeClose();
        }

        public bool Aborted
        {
            get { return mAborted; }
        }

        /// <summary>
        /// The flag is set before closing, so Aborted reads true from then on.
        /// </summary>
        private void buttonAbort_Click(object sender, EventArgs e)
        {
            mAborted = true;
            Close();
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
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonSkip = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(368, 43);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.Location = new System.Drawing.Point(10, 53);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(539, 48);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 1;
            // 
            // buttonSkip
            // 
            this.buttonSkip.AutoSize = true;
            this.buttonSkip.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonSkip.Location = new System.Drawing.Point(6, 10);
            this.buttonSkip.Name = "buttonSkip";
            this.buttonSkip.Size = new System.Drawing.Size(72, 23);
            this.buttonSkip.TabIndex = 2;
            this.buttonSkip.Text = "Skip";
            this.buttonSkip.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonAbort);
            this.panel1.Controls.Add(this.buttonSkip);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(378, 10);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(10);
            this.panel1.Size = new System.Drawing.Size(171, 43);
            this.panel1.TabIndex = 3;
            // 
            // buttonAbort
            // 
            this.buttonAbort.AutoSize = true;
            this.buttonAbort.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonAbort.Enabled = false;
            this.buttonAbort.Location = new System.Drawing.Point(84, 10);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(72, 23);
            this.buttonAbort.TabIndex = 3;
            this.buttonAbort.Text = "Abort";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // StartWaitDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.ClientSize = new System.Drawing.Size(559, 111);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "StartWaitDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}

/*
 * Progress window for TPM initialization: three stage labels are marked done one by one from
 * another thread, and the window is closed the same way. Both of these calls go through Invoke
 * onto the thread that owns the form. The Exit button is the only path that sets UserExit, so the
 * caller can tell a user abort from a normal close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TPMSupport
{
    /// <summary>
    /// Shown on its own UI thread while TPM.Init takes the TPM out of its menu, finds its storage
    /// and sets its clock. The stages are completed from the initialization thread; Exit lets the
    /// user give up the connection (UserExit).
    /// </summary>
    public class TpmInitializationForm : Form
    {
        private Label labelInfo;
        private Label[] labelStage;
        private Button buttonExit;
        /// <summary>
        /// Stays false when the form is closed through ThreadSafeClose.
        /// </summary>
        private bool userExit;

        public TpmInitializationForm()
        {
            this.InitializeComponent();
        }

        public bool UserExit
        {
            get { return userExit; }
        }

        /// <summary>
        /// Marks stage 1 (TPM menu left), 2 (storage found) or 3 (clock set) as done.
        /// </summary>
        public void InitializationStageComplete(int stage)
        {
            // Invoke blocks the calling thread until the label change has run on the form's
            // thread. Stage numbers are 1-based, so stage 1 marks labelStage[0], and a stage of 0
            // or 4 falls outside the array.
            this.Invoke(new MethodInvoker(() => {
                labelStage[stage - 1].Font = new Font(labelStage[stage - 1].Font, FontStyle.Bold);
                labelStage[stage - 1].Text += " - done";
            }));
        }

        public void ThreadSafeClose()
        {
            this.Invoke(new MethodInvoker(() => {
                this.Close();
            }));
        }

        private void buttonExit_Click(object sender, EventArgs e)
        {
            userExit = true;
            this.Close();
        }

        private void InitializeComponent()
        {
            string[] stages = { "Leaving the TPM menu", "Finding the TPM storage", "Setting the TPM clock" };
            this.labelInfo = new Label();
            this.labelStage = new Label[stages.Length];
            this.buttonExit = new Button();
            this.SuspendLayout();

            this.labelInfo.Location = new Point(12, 9);
            this.labelInfo.Size = new Size(336, 36);
            this.labelInfo.Text = "Connecting to the Trigno Personal Monitor. Leave the TPM in its menu until this window closes.";
            this.Controls.Add(this.labelInfo);
            for (int i = 0; i < stages.Length; i++)
            {
                this.labelStage[i] = new Label();
                this.labelStage[i].Location = new Point(24, 52 + 22 * i);
                this.labelStage[i].Size = new Size(324, 18);
                this.labelStage[i].Text = stages[i];
                this.Controls.Add(this.labelStage[i]);
            }

            this.buttonExit.Location = new Point(273, 124);
            this.buttonExit.Size = new Size(75, 25);
            this.buttonExit.Text = "Exit";
            this.buttonExit.Click += new EventHandler(this.buttonExit_Click);
            this.Controls.Add(this.buttonExit);

            this.ClientSize = new Size(360, 161);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TpmInitializationForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Trigno Personal Monitor";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}

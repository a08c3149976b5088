using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Shown once when two bases are connected: tests the trigger crossover cable between them
    /// (WS.CheckTriggerCrossoverCable) and tells the user the result. The bases are then started
    /// through the cable in either case.
    /// </summary>
    public class CrossoverTriggerCheck : Form
    {
        private WS ws;
        private Label labelMessage;
        private Button buttonOK;

        public CrossoverTriggerCheck(WS ws)
        {
            this.ws = ws;
            InitializeComponent();
        }

        private void CrossoverTriggerCheck_Shown(object sender, EventArgs e)
        {
            Thread t = new Thread(() =>
            {
                bool found = ws.CheckTriggerCrossoverCable();
                BeginInvoke(new Action(() => ShowResult(found)));
            });
            t.IsBackground = true;
            t.Start();
        }

        private void ShowResult(bool found)
        {
            if (found)
                labelMessage.Text = "The trigger crossover cable connects the two bases. They will start together.";
            else
                labelMessage.Text = "No trigger crossover cable was found between the two bases.\r\n\r\nConnect the cable to the trigger ports of both bases so that their data stays in step.";
            buttonOK.Enabled = true;
        }

        private void InitializeComponent()
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(336, 70);
            this.labelMessage.Text = "Checking the trigger crossover cable between the two bases...";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(273, 88);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // CrossoverTriggerCheck
            // 
            this.AcceptButton = this.buttonOK;
            // The caption comes before the client size: Mono sizes the window for the caption the
            // form has when its client size is set.
            this.Text = "Two Wireless Bases";
            this.ClientSize = new System.Drawing.Size(360, 123);
            this.ControlBox = false;
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CrossoverTriggerCheck";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Shown += new System.EventHandler(this.CrossoverTriggerCheck_Shown);
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Shown by BaseComms when the base stops answering commands after repeated retries.
    /// </summary>
    public class MissingBasecs : Form
    {
        private Label labelMessage;
        private Button buttonOK;

        public MissingBasecs()
        {
            InitializeComponent();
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
            this.labelMessage.Size = new System.Drawing.Size(336, 60);
            this.labelMessage.Text = "The wireless base is not responding.\r\n\r\nCheck that the base is powered and its USB cable is connected, then try again.";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(273, 80);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // MissingBasecs
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(360, 115);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MissingBasecs";
            this.Text = "Wireless Base Not Found";
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace SensorBaseControl
{
    /// <summary>
    /// Shown at start when the base firmware is older than the current release.
    /// </summary>
    public class FirmwareUpdateAlert : Form
    {
        private Label labelMessage;
        private Button buttonOK;

        public FirmwareUpdateAlert()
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
            this.labelMessage.Size = new System.Drawing.Size(336, 70);
            this.labelMessage.Text = "The firmware of the wireless base is older than the current release.\r\n\r\nUpdate the base firmware with the firmware update tool before using this program.";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(273, 88);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // FirmwareUpdateAlert
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(360, 123);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareUpdateAlert";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Base Firmware Update";
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace SensorBaseControl
{
    /// <summary>
    /// Shown at start when no wireless base is connected.
    /// </summary>
    public class BasePresentDialog : Form
    {
        private Label labelMessage;
        private Button buttonOK;

        public BasePresentDialog()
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
            this.labelMessage.Text = "No wireless base was found.\r\n\r\nConnect the base to a USB port of this computer and switch it on, then start the program again.";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(273, 88);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // BasePresentDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(360, 123);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BasePresentDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "No Wireless Base";
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// A modal notice about the wireless base: a message and an OK button. The base's notices
    /// (MissingBasecs here, BasePresentDialog and FirmwareUpdateAlert in the base control
    /// program) each give their own title and text.
    /// </summary>
    public class NoticeDialog : Form
    {
        private Label labelMessage;
        private Button buttonOK;

        public NoticeDialog(string inTitle, string inMessage)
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
            this.labelMessage.Text = inMessage;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(273, 88);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.Text = "OK";
            // 
            // NoticeDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(360, 123);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = GetType().Name;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = inTitle;
            this.ResumeLayout(false);
        }
    }
}

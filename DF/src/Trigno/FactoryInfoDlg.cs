/*
 * Shows a fixed modal prompt that names the paired sensor and takes a free-form multiline code. OK
 * and Cancel set the DialogResult, and Enter and Esc trigger them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Asks for the factory calibration code of the sensor just paired. The caller reads the code
    /// from CalibrationString after an OK result and checks it.
    /// </summary>
    public class FactoryInfoDlg : Form
    {
        public TextBox CalibrationString;
        private Label labelPrompt;
        private Button buttonOK;
        private Button buttonCancel;

        public FactoryInfoDlg(SensorInfo si)
        {
            InitializeComponent();
            // The serial is zero-padded to at least four digits, so 37 shows as SID-0037 and 12345
            // as SID-12345.
            labelPrompt.Text = "Enter the factory calibration code supplied with sensor " + string.Format("SID-{0:0000}", si.Serial) + ":";
        }

        private void InitializeComponent()
        {
            this.labelPrompt = new System.Windows.Forms.Label();
            this.CalibrationString = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.Location = new System.Drawing.Point(12, 9);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(360, 20);
            // 
            // CalibrationString
            // 
            this.CalibrationString.Location = new System.Drawing.Point(15, 32);
            this.CalibrationString.Multiline = true;
            this.CalibrationString.Name = "CalibrationString";
            this.CalibrationString.Size = new System.Drawing.Size(357, 60);
            this.CalibrationString.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(216, 100);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(297, 100);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            // 
            // FactoryInfoDlg
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 135);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.CalibrationString);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FactoryInfoDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Factory Calibration Code";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Modal dialog that collects a multiline calibration code in a monospace box. OK and Cancel close
 * it with the matching DialogResult, and the caller then reads CalibrationString.Text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TPMSupport
{
    /// <summary>
    /// Asks for the factory calibration code printed for a sensor; PairComplete reads and checks it.
    /// </summary>
    public class FactoryInfoDlg : Form
    {
        private Label label1;
        public TextBox CalibrationString;
        private Button buttonOK;
        private Button buttonCancel;

        public FactoryInfoDlg()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.CalibrationString = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 9);
            this.label1.Size = new Size(360, 20);
            this.label1.Text = "Enter the factory calibration code of the sensor:";

            this.CalibrationString.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.CalibrationString.Location = new Point(12, 32);
            this.CalibrationString.Multiline = true;
            this.CalibrationString.Size = new Size(360, 60);

            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(216, 102);
            this.buttonOK.Size = new Size(75, 25);
            this.buttonOK.Text = "OK";

            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(297, 102);
            this.buttonCancel.Size = new Size(75, 25);
            this.buttonCancel.Text = "Cancel";

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(384, 139);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.CalibrationString);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FactoryInfoDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Factory Calibration";
            this.ResumeLayout(false);
        }
    }
}

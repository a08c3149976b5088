using System;
using System.Threading;
using System.Windows.Forms;

namespace RenveVo
{
    /// <summary>
    /// The converter's window: choose a file or folder, the output format and the options, then
    /// convert on a worker thread while the converter's status, progress and completion come back
    /// through this form.
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// The folder of the MATLAB libraries, handed to the MAT writer.
        /// </summary>
        public string matPath;

        public Form1()
        {
            InitializeComponent();
            comboBoxFormat.Items.AddRange(Enum.GetNames(typeof(OutputFormat)));
            comboBoxFormat.SelectedIndex = 0;
            matPath = AppDomain.CurrentDomain.BaseDirectory;
            textBoxMatPath.Text = matPath;
        }

        private void buttonFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Recordings (*.hpf;*.emg;*.csv;*.raw;*.shpf)|*.hpf;*.emg;*.csv;*.raw;*.shpf|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    textBoxInput.Text = dialog.FileName;
            }
        }

        private void buttonFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    textBoxInput.Text = dialog.SelectedPath;
            }
        }

        private void buttonConvert_Click(object sender, EventArgs e)
        {
            matPath = textBoxMatPath.Text;
            OutputFormat format = (OutputFormat)Enum.Parse(typeof(OutputFormat), (string)comboBoxFormat.SelectedItem);
            FormatConverter converter = new FormatConverter(textBoxInput.Text, format, checkBoxRecurse.Checked, checkBoxHeader.Checked, this);
            converter.SetUpSampleFlag(checkBoxUpSample.Checked);
            converter.Status = ShowStatus;
            converter.Progress = ShowProgress;
            converter.Done = ConversionDone;

            buttonConvert.Enabled = false;
            progressBar.Value = 0;
            // The converter blocks on this form's thread for each callback, so it runs elsewhere.
            Thread worker = new Thread(converter.Convert);
            worker.IsBackground = true;
            worker.Start();
        }

        private void ShowStatus(string message)
        {
            listBoxStatus.Items.Add(message);
            listBoxStatus.TopIndex = listBoxStatus.Items.Count - 1;
        }

        private void ShowProgress(int progress)
        {
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, progress));
        }

        private void ConversionDone()
        {
            buttonConvert.Enabled = true;
        }
    }
}

/*
 * Shows the shared WSSettings from WSSettingsManager as a frequency-set list and two check boxes.
 * Apply writes the controls back into that same settings object, saves it, and pushes the
 * audible-warning choice to the warning component.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TPMSupport
{
    /// <summary>
    /// Configuration page of the TPM (TPM.GetConfigControl): RF frequency set, audible warnings and
    /// what happens to the TPM on disconnect. Apply stores the settings and sends them to the TPM.
    /// </summary>
    public class TrignoConfigControl : UserControl
    {
        private ComboBox comboFrequencySet;
        private CheckBox checkAudibleWarnings;
        private CheckBox checkPowerDown;
        private Button buttonApply;

        public TrignoConfigControl(TPM tpm)
        {
            this.InitializeComponent();

            WSSettings settings = WSSettingsManager.Get().Settings;
            // One list entry for each row of FREQ_SETS, so index 0 is shown as "Frequency set 1".
            for (int s = 0; s < WSSettings.FREQ_SETS.GetLength(0); s++)
                comboFrequencySet.Items.Add("Frequency set " + (s + 1));
            // A negative CurrentFrequencySet, such as -1, is clamped to 0 so that SelectedIndex is
            // always a valid index.
            comboFrequencySet.SelectedIndex = Math.Max(0, settings.CurrentFrequencySet);
            // A custom set cannot be chosen here; it stays in force until a table set is applied.
            comboFrequencySet.Enabled = !settings.CustomFrequencySet;
            checkAudibleWarnings.Checked = settings.AudibleWarnings;
            checkPowerDown.Checked = settings.PowerDownMode != 0;
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            WSSettings settings = WSSettingsManager.Get().Settings;
            // While a custom set is in force the list is disabled, so CurrentFrequencySet is left
            // untouched.
            if (comboFrequencySet.Enabled)
                settings.CurrentFrequencySet = comboFrequencySet.SelectedIndex;
            settings.AudibleWarnings = checkAudibleWarnings.Checked;
            // The check box maps to 1 when checked and 0 when not, and the constructor reads any
            // non-zero value as checked.
            settings.PowerDownMode = checkPowerDown.Checked ? 1 : 0;
            WSSettingsManager.Get().SaveSettings(true);
            // Applied right away as well, so warnings change without waiting for a reconnect.
            Base.ErrorConditionWarning.SetAudibleWarnings(settings.AudibleWarnings);
        }

        private void InitializeComponent()
        {
            this.comboFrequencySet = new ComboBox();
            this.checkAudibleWarnings = new CheckBox();
            this.checkPowerDown = new CheckBox();
            this.buttonApply = new Button();
            this.SuspendLayout();

            this.comboFrequencySet.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboFrequencySet.Location = new Point(12, 12);
            this.comboFrequencySet.Size = new Size(180, 21);

            this.checkAudibleWarnings.Location = new Point(12, 44);
            this.checkAudibleWarnings.Size = new Size(260, 20);
            this.checkAudibleWarnings.Text = "Audible warnings";

            this.checkPowerDown.Location = new Point(12, 70);
            this.checkPowerDown.Size = new Size(260, 20);
            this.checkPowerDown.Text = "Power down the TPM on disconnect";

            this.buttonApply.Location = new Point(12, 100);
            this.buttonApply.Size = new Size(75, 25);
            this.buttonApply.Text = "Apply";
            this.buttonApply.Click += new EventHandler(this.buttonApply_Click);

            this.Controls.Add(this.comboFrequencySet);
            this.Controls.Add(this.checkAudibleWarnings);
            this.Controls.Add(this.checkPowerDown);
            this.Controls.Add(this.buttonApply);
            this.Name = "TrignoConfigControl";
            this.Size = new Size(290, 140);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Edits one base's entry in the shared WSSettingsManager settings through check boxes, a per-slot
 * output grid and port spinners. The constructor fetches the entry and builds the controls, and
 * only then does LoadSettings fill them, while m_loading is set so that their change events write
 * nothing back. After that, every check box or port change runs SettingChanged, which copies all
 * of those controls into the settings and saves them. Grid check boxes commit at once and run
 * gridOutputs_CellValueChanged, which updates only the clicked slot's flag and saves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Configuration of one base: simulated data and the base's test-signal panel, the analog and
    /// digital outputs of each slot, and (when shown) the SDK data server and its ports. Every
    /// change is written to the base's WSSettings and saved at once; the base picks it up at its
    /// next start and the SDK server when the program next starts.
    /// </summary>
    public class TrignoConfigControl : UserControl
    {
        /// <summary>
        /// Indexes WSSettingsManager's Settings and also offsets the sensor numbers shown in the
        /// grid.
        /// </summary>
        private readonly int m_baseId;
        /// <summary>
        /// May be null, in which case analog-output changes are saved but not passed on.
        /// </summary>
        private readonly WS m_ws;
        private readonly WSSettings m_settings;
        /// <summary>
        /// True only inside LoadSettings, so that events raised while the controls are filled are
        /// ignored.
        /// </summary>
        private bool m_loading;

        private GroupBox groupBase;
        private CheckBox checkBoxSimulated;
        private CheckBox checkBoxSinc;
        private Button buttonTestSignal;
        private GroupBox groupOutputs;
        private DataGridView gridOutputs;
        private GroupBox groupSdk;
        private CheckBox checkBoxEnableSdk;
        private CheckBox checkBoxBackwards;
        private CheckBox checkBoxCpuLoad;
        /// <summary>
        /// Holds the Command, EMG, AUX, IMU EMG and IMU AUX ports in that order, and the same
        /// indexes map to the settings in LoadSettings and SettingChanged.
        /// </summary>
        private NumericUpDown[] ports;

        /// <summary>
        /// The SDK group is shown exactly when isEmgworks is false.
        /// </summary>
        public TrignoConfigControl(int baseId, WS ws, bool isEmgworks)
            : this(baseId, ws, !isEmgworks, isEmgworks)
        {
        }

        /// <summary>
        /// show makes the SDK server settings visible; the acquisition application, which reads
        /// the base itself, leaves them out.
        /// </summary>
        public TrignoConfigControl(int baseId, WS ws, bool show, bool isEmgworks)
        {
            m_baseId = baseId;
            m_ws = ws;
            m_settings = WSSettingsManager.Get().Settings[baseId];
            InitializeComponent();
            groupSdk.Visible = show;
            LoadSettings();
        }

        private void LoadSettings()
        {
            m_loading = true;
            checkBoxSimulated.Checked = m_settings.DGMSimulatedData;
            checkBoxSinc.Checked = m_settings.DGMDacSincCorrection;
            // Adds one row per slot, with numbers shifted by 16 per base, so slot 0 of base 1
            // reads 17; the analog column comes from bit i of AoHf only.
            for (int i = 0; i < 16; i++)
            {
                gridOutputs.Rows.Add((i + 16 * m_baseId + 1).ToString(),
                    (m_settings.AoHf & (1 << i)) != 0,
                    m_settings.DigitalOutput1[i], m_settings.DigitalOutput2[i], m_settings.DigitalOutput3[i]);
            }
            checkBoxEnableSdk.Checked = m_settings.EnableDigitalOutput;
            checkBoxBackwards.Checked = m_settings.BackwardsCompatibility;
            checkBoxCpuLoad.Checked = m_settings.DecreaseCpuLoad;
            // Each value must lie within 1 to 65535, the spinners' range, or setting Value throws.
            ports[0].Value = m_settings.CommandPort;
            ports[1].Value = m_settings.HFDataPort;
            ports[2].Value = m_settings.LFDataPort;
            ports[3].Value = m_settings.ImuEmgDataPort;
            ports[4].Value = m_settings.ImuAuxDataPort;
            m_loading = false;
        }

        private void SettingChanged(object sender, EventArgs e)
        {
            if (m_loading)
                return;
            // Rewrites every field from the controls, not only the one that changed, so the SDK
            // controls save their loaded values even when hidden.
            m_settings.DGMSimulatedData = checkBoxSimulated.Checked;
            m_settings.DGMDacSincCorrection = checkBoxSinc.Checked;
            m_settings.EnableDigitalOutput = checkBoxEnableSdk.Checked;
            m_settings.BackwardsCompatibility = checkBoxBackwards.Checked;
            m_settings.DecreaseCpuLoad = checkBoxCpuLoad.Checked;
            m_settings.CommandPort = (int)ports[0].Value;
            m_settings.HFDataPort = (int)ports[1].Value;
            m_settings.LFDataPort = (int)ports[2].Value;
            m_settings.ImuEmgDataPort = (int)ports[3].Value;
            m_settings.ImuAuxDataPort = (int)ports[4].Value;
            WSSettingsManager.Get().SaveSettings(true, m_baseId);
        }

        private void gridOutputs_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A check box cell commits at once, so the change is saved without leaving the cell.
            if (gridOutputs.IsCurrentCellDirty)
                gridOutputs.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void gridOutputs_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Column 0 is the read-only sensor number and a negative row is a header, so neither
            // holds a check box value.
            if (m_loading || e.RowIndex < 0 || e.ColumnIndex < 1)
                return;
            int slot = e.RowIndex;
            bool on = (bool)gridOutputs.Rows[slot].Cells[e.ColumnIndex].Value;
            switch (e.ColumnIndex)
            {
                case 1:
                    // Sets or clears bit slot in all four masks alike, which keeps them in step;
                    // LoadSettings reads back only AoHf.
                    m_settings.AoHf = TrignoUtils.SetBit(m_settings.AoHf, slot, on);
                    m_settings.AoLf1 = TrignoUtils.SetBit(m_settings.AoLf1, slot, on);
                    m_settings.AoLf2 = TrignoUtils.SetBit(m_settings.AoLf2, slot, on);
                    m_settings.AoLf3 = TrignoUtils.SetBit(m_settings.AoLf3, slot, on);
                    // When a WS was given, the new masks also go to its SetAoFields in addition to
                    // being saved.
                    if (m_ws != null)
                        m_ws.SetAoFields(m_baseId, m_settings.AoHf, m_settings.AoLf1, m_settings.AoLf2, m_settings.AoLf3);
                    break;
                case 2:
                    m_settings.DigitalOutput1[slot] = on;
                    break;
                case 3:
                    m_settings.DigitalOutput2[slot] = on;
                    break;
                case 4:
                    m_settings.DigitalOutput3[slot] = on;
                    break;
            }
            WSSettingsManager.Get().SaveSettings(true, m_baseId);
        }

        private void buttonTestSignal_Click(object sender, EventArgs e)
        {
            // Opens the dialog modally over this control, and the using block disposes it once it
            // closes.
            using (DialogTestPanel dlg = new DialogTestPanel(m_baseId))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.ShowDialog(this);
            }
        }

        private void InitializeComponent()
        {
            this.groupBase = new System.Windows.Forms.GroupBox();
            this.checkBoxSimulated = new System.Windows.Forms.CheckBox();
            this.checkBoxSinc = new System.Windows.Forms.CheckBox();
            this.buttonTestSignal = new System.Windows.Forms.Button();
            this.groupOutputs = new System.Windows.Forms.GroupBox();
            this.gridOutputs = new System.Windows.Forms.DataGridView();
            this.groupSdk = new System.Windows.Forms.GroupBox();
            this.checkBoxEnableSdk = new System.Windows.Forms.CheckBox();
            this.checkBoxBackwards = new System.Windows.Forms.CheckBox();
            this.checkBoxCpuLoad = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // groupBase
            // 
            this.groupBase.Location = new System.Drawing.Point(0, 0);
            this.groupBase.Size = new System.Drawing.Size(420, 70);
            this.groupBase.Text = "Base";
            this.checkBoxSimulated.Location = new System.Drawing.Point(10, 18);
            this.checkBoxSimulated.Size = new System.Drawing.Size(280, 20);
            this.checkBoxSimulated.Text = "Simulated data instead of the sensors' signals";
            this.checkBoxSimulated.CheckedChanged += new System.EventHandler(this.SettingChanged);
            this.checkBoxSinc.Location = new System.Drawing.Point(10, 42);
            this.checkBoxSinc.Size = new System.Drawing.Size(280, 20);
            this.checkBoxSinc.Text = "Analog output sinc correction";
            this.checkBoxSinc.CheckedChanged += new System.EventHandler(this.SettingChanged);
            this.buttonTestSignal.Location = new System.Drawing.Point(305, 28);
            this.buttonTestSignal.Size = new System.Drawing.Size(105, 23);
            this.buttonTestSignal.Text = "Test Signal...";
            this.buttonTestSignal.Click += new System.EventHandler(this.buttonTestSignal_Click);
            this.groupBase.Controls.Add(this.checkBoxSimulated);
            this.groupBase.Controls.Add(this.checkBoxSinc);
            this.groupBase.Controls.Add(this.buttonTestSignal);
            // 
            // groupOutputs
            // 
            this.groupOutputs.Location = new System.Drawing.Point(0, 75);
            this.groupOutputs.Size = new System.Drawing.Size(420, 190);
            this.groupOutputs.Text = "Outputs per sensor";
            this.gridOutputs.AllowUserToAddRows = false;
            this.gridOutputs.AllowUserToDeleteRows = false;
            this.gridOutputs.RowHeadersVisible = false;
            this.gridOutputs.Location = new System.Drawing.Point(10, 18);
            this.gridOutputs.Size = new System.Drawing.Size(400, 164);
            this.gridOutputs.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Sensor", ReadOnly = true, Width = 60 });
            this.gridOutputs.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Analog out", Width = 80 });
            this.gridOutputs.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Digital 1", Width = 80 });
            this.gridOutputs.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Digital 2", Width = 80 });
            this.gridOutputs.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Digital 3", Width = 80 });
            this.gridOutputs.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridOutputs_CurrentCellDirtyStateChanged);
            this.gridOutputs.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridOutputs_CellValueChanged);
            this.groupOutputs.Controls.Add(this.gridOutputs);
            // 
            // groupSdk
            // 
            this.groupSdk.Location = new System.Drawing.Point(0, 270);
            this.groupSdk.Size = new System.Drawing.Size(420, 140);
            this.groupSdk.Text = "SDK data server";
            this.checkBoxEnableSdk.Location = new System.Drawing.Point(10, 18);
            this.checkBoxEnableSdk.Size = new System.Drawing.Size(400, 20);
            this.checkBoxEnableSdk.Text = "Stream sensor data to SDK clients (from the next program start)";
            this.checkBoxEnableSdk.CheckedChanged += new System.EventHandler(this.SettingChanged);
            this.checkBoxBackwards.Location = new System.Drawing.Point(10, 40);
            this.checkBoxBackwards.Size = new System.Drawing.Size(400, 20);
            this.checkBoxBackwards.Text = "Backwards compatible EMG (upsampled to 2000 Hz)";
            this.checkBoxBackwards.CheckedChanged += new System.EventHandler(this.SettingChanged);
            this.checkBoxCpuLoad.Location = new System.Drawing.Point(10, 62);
            this.checkBoxCpuLoad.Size = new System.Drawing.Size(400, 20);
            this.checkBoxCpuLoad.Text = "Decrease CPU load";
            this.checkBoxCpuLoad.CheckedChanged += new System.EventHandler(this.SettingChanged);
            this.groupSdk.Controls.Add(this.checkBoxEnableSdk);
            this.groupSdk.Controls.Add(this.checkBoxBackwards);
            this.groupSdk.Controls.Add(this.checkBoxCpuLoad);
            string[] portNames = { "Command", "EMG", "AUX", "IMU EMG", "IMU AUX" };
            this.ports = new NumericUpDown[portNames.Length];
            for (int i = 0; i < portNames.Length; i++)
            {
                Label l = new Label();
                l.Location = new System.Drawing.Point(10 + i * 80, 88);
                l.Size = new System.Drawing.Size(75, 16);
                l.Text = portNames[i] + " port";
                this.ports[i] = new NumericUpDown();
                this.ports[i].Location = new System.Drawing.Point(10 + i * 80, 106);
                this.ports[i].Size = new System.Drawing.Size(70, 20);
                this.ports[i].Minimum = 1;
                this.ports[i].Maximum = 65535;
                this.ports[i].ValueChanged += new System.EventHandler(this.SettingChanged);
                this.groupSdk.Controls.Add(l);
                this.groupSdk.Controls.Add(this.ports[i]);
            }
            // 
            // TrignoConfigControl
            // 
            this.Controls.Add(this.groupBase);
            this.Controls.Add(this.groupOutputs);
            this.Controls.Add(this.groupSdk);
            this.Name = "TrignoConfigControl";
            this.Size = new System.Drawing.Size(420, 412);
            this.ResumeLayout(false);
        }
    }
}

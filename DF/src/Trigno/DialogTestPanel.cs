/*
 * Puts one base into simulated data output, starts it and shows a fixed table of expected output
 * per channel. The constructor edits and saves the WSSettings entry for m_baseId, builds a
 * BaseComms for that base, sends the configuration and starts the base without triggers. OnClosing
 * stops the base, reverts the two DGM flags and saves again. The combo box picks EMG rows or all
 * rows, and a timer blinks the status label while the base runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    public partial class DialogTestPanel : Form
    {
        int m_baseId;

        /// <summary>
        /// Each row holds Channel, Frequency (Hz), Vp-p and Offset (V) text in ListView column
        /// order. There are four rows per sensor (EMG, X, Y, Z) for sensors 1 to 16, 64 rows in
        /// all, and comboBox1_SelectedIndexChanged relies on this grouping of four.
        /// </summary>
        readonly String[][] outputParams = { new String[]{ "EMG 1", "83.33", "10.00", "0"}, new String[]{ "X 1", "7.41", "9.96", "0"}, new String[]{ "Y 1", "14.81", "4.00", "2.02"}, new String[]{ "Z 1", "29.63", "4.00", "2.02"},
            new String[]{ "EMG 2", "166.67", "10.00", "0"},new String[]{ "X 2", "7.41", "2.98", "2.02"},new String[]{ "Y 2", "14.81", "2.98", "2.02"},new String[]{ "Z 2", "29.63", "2.98", "2.02"},
            new String[]{ "EMG 3", "250.00", "10.00", "0"},new String[]{ "X 3", "7.41", "2.04", "2.02"},new String[]{ "Y 3", "14.81", "2.04", "2.02"},new String[]{ "Z 3", "29.63", "2.04", "2.02"},
            new String[] { "EMG 4", "333.33", "10.00", "0" }, new String[] { "X 4", "7.41", "1.02", "2.02"}, new String[] { "Y 4", "14.81", "1.02", "2.02" }, new String[] { "Z 4", "29.63", "1.02", "2.02" },
            new String[] { "EMG 5", "83.33", "6.00", "0" }, new String[] { "X 5", "7.41", "4.00", "1.00" }, new String[] { "Y 5", "14.81", "4.00", "1.00" }, new String[] { "Z 5", "29.63", "4.00", "1.00" },
            new String[]{ "EMG 6", "166.67", "6.00", "0" }, new String[] { "X 6", "7.41", "2.98", "1.00" }, new String[] { "Y 6", "14.81", "2.98", "1.00" }, new String[] { "Z 6", "29.63", "2.98", "1.00" },
             new String[] { "EMG 7", "250.00", "6.00", "0" }, new String[] { "X 7", "7.41", "2.04", "1.00" }, new String[] { "Y 7", "14.81", "2.04", "1.00" }, new String[] { "Z 7", "29.63", "2.04", "1.00" },
            new String[] { "EMG 8", "333.33", "6.00", "0" }, new String[] { "X 8", "7.41", "1.02", "1.00" }, new String[] { "Y 8", "14.81", "1.02", "1.00" }, new String[] { "Z 8", "29.63", "1.02", "1.00" },
            new String[] { "EMG 9", "83.33", "4.00", "0" }, new String[] { "X 9", "7.41", "4.00", "-1.00" }, new String[] { "Y 9", "14.81", "4.00", "-1.00" }, new String[] { "Z 9", "29.63", "4.00", "-1.00" },
            new String[] { "EMG 10", "166.67", "4.00", "0" }, new String[] { "X 10", "7.41", "2.98", "-1.00" }, new String[] { "Y 10", "14.81", "2.98", "-1.00" }, new String[] { "Z 10", "29.63", "2.98", "-1.00" },
            new String[] { "EMG 11", "250.00", "4.00", "0" }, new String[] { "X 11", "7.41", "2.04", "-1.00" }, new String[] { "Y 11", "14.81", "2.04", "-1.00" }, new String[] { "Z 11", "29.63", "2.04", "-1.00" },
            new String[] { "EMG 12", "333.33", "4.00", "0" }, new String[] { "X 12", "7.41", "1.02", "-1.00" }, new String[] { "Y 12", "14.81", "1.02", "-1.00" }, new String[] { "Z 12", "29.63", "1.02", "-1.00" },
            new String[] { "EMG 13", "83.33", "2.00", "0" }, new String[] { "X 13", "7.41", "4.00", "-1.98" }, new String[] { "Y 13", "14.81", "4.00", "-1.98" }, new String[] { "Z 13", "29.63", "4.00", "-1.98" },
            new String[] { "EMG 14", "166.67", "2.00", "0" }, new String[] { "X 14", "7.41", "2.98", "-1.98" }, new String[] { "Y 14", "14.81", "2.98", "-1.98" }, new String[] { "Z 14", "29.63", "2.98", "-1.98" },
            new String[] { "EMG 15", "250.00", "2.00", "0" }, new String[] { "X 15", "7.41", "2.04", "-1.98" }, new String[] { "Y 15", "14.81", "2.04", "-1.98" }, new String[] { "Z 15", "29.63", "2.04", "-1.98" },
            new String[] { "EMG 16", "333.33", "2.00", "0" }, new String[] { "X 16", "7.41", "1.02", "-1.98" }, new String[] { "Y 16", "14.81", "1.02", "-1.98" }, new String[] { "Z 16", "29.63", "1.02", "-1.98" } };

        public DialogTestPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns bits with bit offset set or cleared. The value is split low byte first, which
        /// matches BitArray's bit order, so offset 0 is the least significant bit. For example,
        /// bits 0x0001, offset 9, true gives bytes {0x01, 0x02} and the result 0x0201. An offset
        /// outside 0 to 15 makes BitArray.Set throw.
        /// </summary>
        ushort SetBit(ushort bits, int offset, bool bit)
        {
            byte[] bytes = new byte[2];
            bytes[0] = (byte)bits;
            bytes[1] = (byte)(bits >> 8);
            BitArray BA = new BitArray(new byte[] { bytes[0], bytes[1] });
            BA.Set(offset, bit);

            byte[] newBytes = new byte[2];
            BA.CopyTo(newBytes, 0);
            return (ushort)(newBytes[0] + (newBytes[1] << 8));
        }
        public DialogTestPanel(int baseId)
        {
            InitializeComponent();

            m_baseId = baseId;

            // Moving the index from -1 to 0 raises SelectedIndexChanged, which fills the list with
            // the EMG rows before the base is touched.
            comboBox1.SelectedIndex = 0;

            WSSettings WSs = WSSettingsManager.Get().Settings[m_baseId];
                 // OnClosing puts these two flags back to false and true, so the stored settings
                 // return to normal output when the dialog closes.
                 WSs.DGMSimulatedData = true;
                 WSs.DGMUsbDataOutputControl = false;

                for (int i = m_baseId * 16; i < 16; i++)
                {
                    WSs.AoHf = SetBit(WSs.AoHf, i, true);
                    WSs.AoLf1 = SetBit(WSs.AoLf1, i, true);
                    WSs.AoLf2 = SetBit(WSs.AoLf2, i, true);
                    WSs.AoLf3 = SetBit(WSs.AoLf3, i, true);
                }

            WSSettingsManager.Get().SaveSettings(false, m_baseId);

            comms = new BaseComms(m_baseId);

            TrignoUtils.SetDataGatheringConfigurationFromSettings(WSs, true, ref comms);

            // && short-circuits, so StartWithNoTriggers is only tried when Open succeeds. On
            // success the connection is closed at once and the base stays started until OnClosing
            // opens a new connection and sends Stop. On failure the timer never starts, so the
            // error text does not blink.
            if (comms.Open() && comms.StartWithNoTriggers())
            {
                comms.Close();
                timer1.Start();
            }
            else
                labelActive.Text = "Error starting base";
        }

        /// <summary>
        /// Rebuilds the table from outputParams. Index 0 ("EMG Only") adds rows 0, 4, 8 … 60, the
        /// 16 EMG rows; index 1 ("All Channels") adds all 64; any other index leaves the list
        /// empty.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            listView1.Items.Clear();
            for (int i = 0; i < outputParams.Length; i++)
            {
                if (comboBox1.SelectedIndex == 0 && i % 4 == 0)
                    listView1.Items.Add(new ListViewItem(outputParams[i]));
                else if (1 == comboBox1.SelectedIndex)
                    listView1.Items.Add(new ListViewItem(outputParams[i]));
            }
        }

        /// <summary>
        /// Blinks the status label once per timer interval (1000 ms) by swapping fore and back
        /// colours between green and SystemColors.Control. The first tick finds the designer's
        /// green foreground and inverts it.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (labelActive.ForeColor == SystemColors.Control)
            {
                labelActive.BackColor = SystemColors.Control;
                labelActive.ForeColor = Color.Green;
            }
            else
            {
                labelActive.BackColor = Color.Green;
                labelActive.ForeColor = SystemColors.Control;
            }
        }

        private BaseComms comms;
        /// <summary>
        /// Open and Stop are chained with short-circuit, so Stop is only sent when Open succeeds.
        /// Either failure shows the message and skips Close, but the settings are still restored
        /// and the close goes ahead.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stop BaseComms. If fail, throw up a dialog box and DO NOT attempt to restart base
            if (!(comms.Open() && comms.Stop()))
            {
                MessageBox.Show("Error stopping base.  Base may be left in an indeterminate state.", "Communication Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            else
            {
                comms.Close();
            }

            // Reverts only the two flags set in the constructor; the four analog-output masks set
            // there stay as they are.
            WSSettings WSs = WSSettingsManager.Get().Settings[m_baseId];
            WSs.DGMSimulatedData = false;
            WSs.DGMUsbDataOutputControl = true;
            WSSettingsManager.Get().SaveSettings(false, m_baseId);

            base.OnClosing(e);
        }


    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SQ;

namespace Base
{
    /// <summary>
    /// Signal-quality window opened from the status bar: one row per EMG channel of the running
    /// acquisition with its line noise, resting noise floor, clipping and motion flags, refreshed
    /// every second from SqProcessor, which the input subsystems feed. Closing it only hides it.
    /// </summary>
    public class DialogSignalQuality : Form
    {
        private readonly SignalQualityProcessing mSqProcessor = new SignalQualityProcessing();
        private readonly List<KeyValuePair<string, SQ_AnalogInputBlockChannel>> mChannels =
            new List<KeyValuePair<string, SQ_AnalogInputBlockChannel>>();
        private readonly ListView mList = new ListView();
        private readonly Timer mTimer = new Timer();

        public DialogSignalQuality()
        {
            Text = "Signal Quality";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(520, 240);
            mList.View = View.Details;
            mList.FullRowSelect = true;
            mList.Dock = DockStyle.Fill;
            mList.Columns.Add("Channel", 200);
            mList.Columns.Add("Line noise (%)", 90);
            mList.Columns.Add("Baseline (uV)", 90);
            mList.Columns.Add("Clipping", 60);
            mList.Columns.Add("Motion", 60);
            Controls.Add(mList);
            mTimer.Interval = 1000;
            mTimer.Tick += delegate { UpdateScores(); };
        }

        public SignalQualityProcessing SqProcessor
        {
            get { return mSqProcessor; }
        }

        /// <summary>Distance (pixels) from the bottom of the screen's working area to the window.</summary>
        public int LowerOffset { get; set; }

        /// <summary>Adds a channel to the list, or replaces the one with the same description.</summary>
        public void AddChan(string inDescription, SQ_AnalogInputBlockChannel inChan)
        {
            lock (mChannels)
            {
                mChannels.RemoveAll(c => c.Key == inDescription);
                mChannels.Add(new KeyValuePair<string, SQ_AnalogInputBlockChannel>(inDescription, inChan));
            }
        }

        /// <summary>Shows the channels added so far as the rows of the list.</summary>
        public void SetupChannelList()
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(SetupChannelList));
                return;
            }
            mList.BeginUpdate();
            mList.Items.Clear();
            lock (mChannels)
            {
                foreach (KeyValuePair<string, SQ_AnalogInputBlockChannel> c in mChannels)
                {
                    ListViewItem item = new ListViewItem(new string[] { c.Key, "", "", "", "" });
                    item.Tag = c.Value.aibc_chan;
                    mList.Items.Add(item);
                }
            }
            mList.EndUpdate();
            UpdateScores();
        }

        private void UpdateScores()
        {
            foreach (ListViewItem item in mList.Items)
            {
                double line = mSqProcessor.LineScore(item.Tag);
                double baseline = mSqProcessor.NoiseBaseline(item.Tag);
                bool clipping = mSqProcessor.HasClipping(item.Tag);
                bool motion = mSqProcessor.HasMotionArtifact(item.Tag);
                item.SubItems[1].Text = line.ToString("0.0");
                item.SubItems[2].Text = (baseline * 1e6).ToString("0.0");
                item.SubItems[3].Text = clipping ? "Yes" : "No";
                item.SubItems[4].Text = motion ? "Yes" : "No";
                bool bad = line > SignalQualityProcessing.LineNoiseThreshold ||
                    baseline > SignalQualityProcessing.NoiseBaselineThreshold || clipping || motion;
                item.ForeColor = bad ? Color.Red : SystemColors.WindowText;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom - LowerOffset - Height);
            base.OnShown(e);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            mTimer.Enabled = Visible;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The status bar keeps this one window for its lifetime, so the user's close hides it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}

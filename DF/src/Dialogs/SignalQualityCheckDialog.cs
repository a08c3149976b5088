using System;
using System.Drawing;
using System.Windows.Forms;
using Base;

namespace DF
{
    /// <summary>
    /// The line-noise (50/60 Hz) check of the EMG channels shown in a POC: for each channel the
    /// line score of the signal-quality processor, against its threshold.
    /// </summary>
    public class SignalQualityCheckDialog : Form
    {
        private PipelineOutputContainerBase mPOC;
        private ListView mList = new ListView();

        public SignalQualityCheckDialog(PipelineOutputContainerBase inPOC)
        {
            mPOC = inPOC;

            Text = "Line Noise Check";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 260);
            MinimizeBox = false;

            mList.View = View.Details;
            mList.FullRowSelect = true;
            mList.Columns.Add("Sensor", 130);
            mList.Columns.Add("Channel", 110);
            mList.Columns.Add("Line score", 80);
            mList.Columns.Add("Result", 80);
            mList.SetBounds(10, 10, 400, 205);
            mList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Button refresh = new Button { Text = "Refresh" };
            refresh.SetBounds(255, 225, 75, 25);
            refresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            refresh.Click += delegate { FillList(); };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.OK };
            close.SetBounds(335, 225, 75, 25);
            close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.AddRange(new Control[] { mList, refresh, close });
            AcceptButton = close;
            CancelButton = close;

            FillList();
        }

        void FillList()
        {
            mList.Items.Clear();
            SQ.SignalQualityProcessing sqProcessor = LowerAppReadout.Get().DialogSq.SqProcessor;
            foreach (PipelineOutputBase po in mPOC.POList)
            {
                if (po.MainPort == null)
                    continue;
                foreach (OMStrip strip in po.MainPort.Strips)
                {
                    OutputManagerChannel omChan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(strip);
                    AnalogInputBlockChannel chan = omChan != null ? omChan.OriginChannel as AnalogInputBlockChannel : null;
                    if (chan == null)
                        continue;
                    double score = sqProcessor.LineScore(chan);
                    bool noisy = score > SQ.SignalQualityProcessing.LineNoiseThreshold;
                    ListViewItem item = new ListViewItem(new string[] {
                        omChan.OwnerCDPs.Count > 0 && omChan.OwnerCDPs[0].Sensor != null ? omChan.OwnerCDPs[0].Sensor.UserAssignedName : "",
                        chan.Name,
                        score.ToString("0.00"),
                        noisy ? "Line noise" : "OK" });
                    item.ForeColor = noisy ? Color.Red : SystemColors.WindowText;
                    mList.Items.Add(item);
                }
            }
        }
    }
}

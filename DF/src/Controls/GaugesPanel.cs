using System.Windows.Forms;
using Infragistics.UltraGauge.Resources;
using Infragistics.Win.UltraWinGauge;

namespace DF
{
    /// <summary>
    /// The gauges of a POPlotGauge: one radial gauge with a needle per strip, side by side, each
    /// with its caption below.
    /// </summary>
    public class GaugesPanel : TableLayoutPanel, IGaugesPanel
    {
        private GaugeList mGauges = new GaugeList();
        private Label[] mCaptions = new Label[0];

        public GaugeList GetGauges()
        {
            return mGauges;
        }

        public void ConfigureGauges(OMStripList inStrips)
        {
            SuspendLayout();
            Controls.Clear();
            ColumnStyles.Clear();
            RowStyles.Clear();
            mGauges.Clear();
            ColumnCount = System.Math.Max(1, inStrips.Count);
            RowCount = 2;
            RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mCaptions = new Label[inStrips.Count];
            for (int i = 0; i < inStrips.Count; i++)
            {
                ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / inStrips.Count));

                RadialGauge gauge = new RadialGauge();
                RadialGaugeScale scale = new RadialGaugeScale();
                scale.StartAngle = 135;
                scale.EndAngle = 405;
                scale.Axes.Add(new NumericAxis());
                scale.Markers.Add(new RadialGaugeNeedle());
                gauge.Scales.Add(scale);

                UltraGauge ug = new UltraGauge();
                ug.Gauges.Add(gauge);
                ug.Dock = DockStyle.Fill;
                mGauges.Add(ug);
                Controls.Add(ug, i, 0);

                mCaptions[i] = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter, AutoSize = true };
                Controls.Add(mCaptions[i], i, 1);
            }
            ResumeLayout(true);
        }

        /// <summary>
        /// The caption under gauge inIndex.
        /// </summary>
        public void SetCaption(int inIndex, string inText)
        {
            if (inIndex < mCaptions.Length)
                mCaptions[inIndex].Text = inText;
        }
    }
}

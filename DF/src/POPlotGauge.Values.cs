using Infragistics.UltraGauge.Resources;
using Utilities;

namespace DF
{
    /// <summary>
    /// The gauge values: the scale and caption of each strip's gauge (static), and its needle at
    /// a time.
    /// </summary>
    public partial class POPlotGauge
    {
        RadialGaugeScale GaugeScale(int inStrip)
        {
            GaugeList gauges = GaugePanel.GetGauges();
            if (inStrip >= gauges.Count)
                return null;
            RadialGauge gauge = gauges[inStrip].Gauges[0] as RadialGauge;
            return gauge != null && gauge.Scales.Count > 0 ? gauge.Scales[0] : null;
        }

        /// <summary>
        /// Sets the gauge of strip inStrip to the range of its channel, in sensor units, and
        /// names it after the sensor and channel.
        /// </summary>
        private void UpdateStaticGaugeValues(int inStrip)
        {
            RadialGaugeScale scale = GaugeScale(inStrip);
            OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[inStrip]);
            if (scale == null || chan == null || chan.ChannelDataSource == null)
                return;

            double min = chan.ChannelDataSource.MinYSensorUnits(chan);
            double max = chan.ChannelDataSource.MaxYSensorUnits(chan);
            scale.Axes[0].EndValue = max;
            scale.Axes[0].TickmarkInterval = (max - min) / 10.0;

            GaugesPanel panel = GaugePanel as GaugesPanel;
            if (panel != null)
                panel.SetCaption(inStrip, chan.OwnerCDPs[0].Sensor.UserAssignedName + ": " + chan.OriginChannel.Name);
        }

        /// <summary>
        /// Puts the needle of strip inStrip's gauge on its channel's value at inTime.
        /// </summary>
        private void UpdateGaugeValues(SampleTime inTime, int inStrip)
        {
            lock (updateSync)
            {
                RadialGaugeScale scale = GaugeScale(inStrip);
                OutputManagerChannel chan = DFController.Get().DFOutputManagerBlock.GetChanForStrip(MainPort.Strips[inStrip]);
                if (scale == null || chan == null || chan.ChannelDataSource == null || scale.Markers.Count == 0)
                    return;
                scale.Markers[0].Value = (double)chan.ChannelDataSource.GetValueAt(inTime);
            }
        }
    }
}

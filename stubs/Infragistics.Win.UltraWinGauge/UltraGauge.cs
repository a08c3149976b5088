// Stand-in for Infragistics.Win.UltraWinGauge.UltraGauge (Infragistics commercial WinForms gauge control).
// A plain control holding its gauges; it paints only its background, and the values set on its
// gauges, needles and brushes stay there to be read back.
using System.Collections.Generic;
using System.Windows.Forms;
using Infragistics.UltraGauge.Resources;

namespace Infragistics.Win.UltraWinGauge
{
    public class UltraGauge : Control
    {
        public UltraGauge()
        {
            Gauges = new GaugeCollection();
        }

        public GaugeCollection Gauges { get; private set; }
    }

    public class GaugeCollection : List<Gauge>
    {
    }
}

/*
 * Paints a band's plot as a double-buffered surface that redraws on every resize and can take
 * focus; each paint goes to the band set in ParentBand.
 */
using System.Windows.Forms;

namespace DF
{
    /// <summary>
    /// The drawing surface of a band: its painting is done by the band (ParentBand.DoPaint).
    /// </summary>
    public class BandPlotArea : UserControl
    {
        public BandPlotArea()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        public PipelineOutputBase ParentBand { get; set; }

        public string InstanceName { get; set; }

        /// <summary>
        /// Exposes the protected SetStyle so the owning band can change paint styles after
        /// construction.
        /// </summary>
        public void SetStyles(ControlStyles inStyles, bool inValue)
        {
            SetStyle(inStyles, inValue);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Until ParentBand is set, only the base painting and Paint event handlers run.
            if (ParentBand != null)
                ParentBand.DoPaint(e);
        }
    }
}

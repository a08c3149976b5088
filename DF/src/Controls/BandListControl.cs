using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Utilities;

namespace DF
{
    /// <summary>
    /// Stacks the bands of a POC from top to bottom over the full width. The bands share the
    /// height equally, or one band is maximized and the others keep their minimum height.
    /// </summary>
    public class BandListControl : Panel
    {
        private ControlList mBandControls = new ControlList();
        private Control mMaximizedBand;

        public BandListControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// The bands in display order; RebuildControls puts them into the panel.
        /// </summary>
        public ControlList BandControls
        {
            get { return mBandControls; }
        }

        public void RebuildControls()
        {
            SuspendLayout();
            Controls.Clear();
            foreach (Control c in mBandControls)
            {
                c.Dock = DockStyle.None;
                Controls.Add(c);
            }
            mMaximizedBand = null;
            ResumeLayout(true);
        }

        public void EqualSize()
        {
            mMaximizedBand = null;
            PerformLayout();
            Invalidate(true);
        }

        public void MaximizeBand(PipelineOutputBase inBand)
        {
            mMaximizedBand = mBandControls.Contains(inBand) ? inBand : null;
            PerformLayout();
            Invalidate(true);
        }

        static int MinBandHeight(Control c)
        {
            PipelineOutputBase po = c as PipelineOutputBase;
            return (po != null && po.MinHeight > 0) ? po.MinHeight : 20;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int n = mBandControls.Count;
            if (n == 0)
                return;
            Rectangle area = ClientRectangle;
            int[] heights = new int[n];
            if (mMaximizedBand != null)
            {
                int rest = area.Height;
                for (int i = 0; i < n; i++)
                {
                    if (mBandControls[i] != mMaximizedBand)
                    {
                        heights[i] = MinBandHeight(mBandControls[i]);
                        rest -= heights[i];
                    }
                }
                heights[mBandControls.IndexOf(mMaximizedBand)] = Math.Max(rest, MinBandHeight(mMaximizedBand));
            }
            else
            {
                for (int i = 0; i < n; i++)
                    heights[i] = Math.Max(area.Height * (i + 1) / n - area.Height * i / n, MinBandHeight(mBandControls[i]));
            }
            int y = area.Top;
            for (int i = 0; i < n; i++)
            {
                mBandControls[i].SetBounds(area.Left, y, area.Width, heights[i]);
                y += heights[i];
            }
        }
    }
}

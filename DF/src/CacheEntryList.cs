using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using DF.SignalCache;
using Utilities;

namespace DF
{
    /// <summary>
    /// The cache entries of one channel data source, at every zoom level. Callers hold
    /// ReadWriteLock around each call. An entry covers the samples T1 &lt;= t &lt; T2.
    /// </summary>
    public class CacheEntryList : List<CacheEntry>
    {
        public ReaderWriterLock ReadWriteLock = new ReaderWriterLock();

        private static bool Covers(CacheEntry ce, long inT)
        {
            return ce != null && ce.T1 <= inT && ce.T2 > inT;
        }

        /// <summary>
        /// Removes the entries of one zoom level.
        /// </summary>
        public void Clear(int inZoom)
        {
            RemoveAll(ce => ce.Zoom == inZoom);
        }

        /// <summary>
        /// The entry covering inT, at any zoom.
        /// </summary>
        public CacheEntry FindAtTime(long inT)
        {
            foreach (CacheEntry ce in this)
                if (Covers(ce, inT))
                    return ce;
            return null;
        }

        public CacheEntry FindAtTime(long inT, int inZoom)
        {
            foreach (CacheEntry ce in this)
                if (ce.Zoom == inZoom && Covers(ce, inT))
                    return ce;
            return null;
        }

        /// <summary>
        /// The entry covering inT, at any zoom, whose IoPending state is inIoPending.
        /// </summary>
        public CacheEntry FindAtTime(long inT, bool inIoPending)
        {
            foreach (CacheEntry ce in this)
                if (ce.IoPending == inIoPending && Covers(ce, inT))
                    return ce;
            return null;
        }

        /// <summary>
        /// Of the entries covering inT whose zoom does not exceed inZoom, the one with the
        /// largest zoom.
        /// </summary>
        public CacheEntry FindAtTimeCapZoom(long inT, int inZoom)
        {
            CacheEntry best = null;
            foreach (CacheEntry ce in this)
                if (ce.Zoom <= inZoom && Covers(ce, inT) && (best == null || ce.Zoom > best.Zoom))
                    best = ce;
            return best;
        }

        /// <summary>
        /// The first entry starting after inT, at any zoom.
        /// </summary>
        public CacheEntry FindAfter(long inT)
        {
            CacheEntry next = null;
            foreach (CacheEntry ce in this)
                if (ce.T1 > inT && (next == null || ce.T1 < next.T1))
                    next = ce;
            return next;
        }

        public CacheEntry FindAfter(long inT, int inZoom)
        {
            CacheEntry next = null;
            foreach (CacheEntry ce in this)
                if (ce.Zoom == inZoom && ce.T1 > inT && (next == null || ce.T1 < next.T1))
                    next = ce;
            return next;
        }

        /// <summary>
        /// The finest zoom level held, 1 when the list is empty.
        /// </summary>
        public int SmallestZoom
        {
            get
            {
                int smallest = int.MaxValue;
                foreach (CacheEntry ce in this)
                    smallest = Math.Min(smallest, ce.Zoom);
                return smallest == int.MaxValue ? 1 : smallest;
            }
        }

        /// <summary>
        /// Builds the plot path of inT1..inT2 (channel sample times; fsDiv is the channel's rate
        /// over the pipeline's) from the min/max pairs of the entries at zoom dzf (channel samples
        /// per pixel). X is the time axis position less inOffset.X; Y is the sample value, scaled
        /// by the caller. A gap in the cache starts a new figure and clears foundAll.
        /// </summary>
        public GraphicsPath BuildDataCurve(SampleTime inT1, SampleTime inT2, double dzf, double fsDiv,
            TimeAxis timeAxis, Point inOffset, out bool foundAll)
        {
            GraphicsPath gp = new GraphicsPath();
            foundAll = true;
            int zoom = Math.Max(1, (int)dzf);
            long t = (long)inT1;
            long tEnd = (long)inT2;
            List<PointF> run = new List<PointF>();

            while (t < tEnd)
            {
                CacheEntry ce = FindAtTime(t, zoom);
                if (ce == null || ce.mPoints == null || ce.IoPending)
                {
                    foundAll = false;
                    AddRun(gp, run);
                    if (ce == null)
                    {
                        ce = FindAfter(t, zoom);
                        if (ce == null)
                            break;
                        t = ce.T1;
                    }
                    else
                    {
                        t = ce.T2;
                    }
                    continue;
                }

                PointMinMax[] points = ce.mPoints;
                int count = Math.Min(ce.mPointCount, points.Length);
                int step = Math.Max(1, ce.Zoom);
                for (int i = (int)Math.Max(0, (t - ce.T1) / step); i < count; i++)
                {
                    long ts = ce.T1 + (long)i * step;
                    if (ts >= tEnd)
                        break;
                    float x = timeAxis.TimeToXPos(new SampleTime((long)(ts / fsDiv))) - inOffset.X;
                    run.Add(new PointF(x, points[i].MinY));
                    if (points[i].MaxY != points[i].MinY)
                        run.Add(new PointF(x, points[i].MaxY));
                }
                t = ce.T2;
            }
            AddRun(gp, run);
            return gp;
        }

        private static void AddRun(GraphicsPath gp, List<PointF> run)
        {
            if (run.Count > 1)
            {
                gp.StartFigure();
                gp.AddLines(run.ToArray());
            }
            run.Clear();
        }
    }
}

/*
 * Replaces the single-channel worker loop so that one filter call serves every filtered channel at
 * a time span. Queued entries arrive from DFFilterBase's data-ready handling, and an entry of
 * another channel that has no zoom data is put back to wait. The first filtered channel's entry
 * gathers and locks the entries of all filtered channels at the same start and zoom. When all of
 * them hold raw data, FilterDataMultiChan fills them together; then all are released and their
 * data users are notified.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using DF.SignalCache;
using Base;
using Utilities;

namespace DF
{
    /// <summary>
    /// Filters all non-pass-through channels together. Filtering runs only from the entry of the first
    /// such channel, so each time span is handled once.
    /// </summary>
    public class DFFilterMultiChanBase : DFFilterBase
    {

        private static Logger logger = new Logger("DFFilterMultiChanBase");

        override public void Run()
        {
            List<CacheEntry> cesToLock = new List<CacheEntry>();
            while (true)
            {
                mIoPending = false;
                filterDataStart.WaitOne();
                mIoPending = true;
                if (mExiting) break;
                DFController.Get().DFFilterBusy = true;

                while (mDataToProcessQueue.Count > 0)
                {
                    CacheEntry ce;
                    lock (mDataToProcessQueue.SyncRoot)
                        ce = mDataToProcessQueue.Dequeue();

                    // An entry that is already finished, or any entry when there are no channel
                    // pairs, is simply dropped.
                    if (ChannelMapping.Count > 0 && ce.IoPending)
                    {

                        // pairMap ends up holding the output name of the first non-pass-through
                        // pair, or stays empty if there is none.
                        string pairMap = "";
                        foreach (ChannelPair cp in ChannelMapping)
                        {
                            if (InternalChannelList[cp.mOutChanName].Creator != EChannelCreator.ePassThrough)
                            {
                                pairMap = cp.mOutChanName; break;
                            }
                        }
                        // Entries of the other channels with no zoom data go back into the queue
                        // and are handled as a group when the first filtered channel's entry for
                        // that time comes through.
                        if (ce.Channel.Name != pairMap && ce.Channel.ChannelDataSource.FindCacheEntryAtTime(ce.T1, false) == null)
                        {
                            lock (mDataToProcessQueue.SyncRoot) mDataToProcessQueue.Enqueue(ce);
                            continue;
                        }

                        // Locks are taken with Monitor so that they can span several entries and
                        // be released early; ce is always locked first.
                        cesToLock.Clear();
                        Monitor.Enter(ce);
                        cesToLock.Add(ce);
                        //check if there is old data from a zoom
                        CacheEntry zoomedCe = ce.Channel.ChannelDataSource.FindCacheEntryAtTime(ce.T1, false);
                        int sourceStart = 0;
                        int destStart = 0;
                        int count = 0;
                        if (zoomedCe != null)
                        {
                            Utilities.Utilities.FindTimeOverlap(zoomedCe.T1, zoomedCe.T2,
                                                        ce.T1, ce.T2, out sourceStart, out destStart, out count);
                        }
                        if (zoomedCe != null && count > 0)
                        {
                            ce.NumSamples = (int)(ce.T2 - ce.T1);
                            ce.Data = new float[ce.NumSamples];
                            System.Array.Copy(zoomedCe.Data, sourceStart, ce.Data, destStart, count);
                            EventOccurrence.CopyEvents(ce, zoomedCe);
                        }
                        else // filter
                        {
                            // Each filtered channel needs an entry at this start and zoom that is
                            // still pending and has raw data. On the first channel that fails
                            // this, every lock taken so far is released in reverse order.
                            bool allFilesInCache = true;
                            foreach (ChannelPair cp in ChannelMapping)
                            {
                                ChannelBase chan = InternalChannelList[cp.mOutChanName];
                                if (chan.Creator != EChannelCreator.ePassThrough)
                                {
                                    CacheEntry holdCe = ((FilterCDS)chan.LocalChannelDataSource).FindCacheEntryAtTime(ce.T1, ce.Zoom);
                                    if (holdCe == null || !holdCe.IoPending || holdCe.RawData == null)
                                    {
                                        allFilesInCache = false;
                                        for (int k = cesToLock.Count - 1; k >= 0; k--) Monitor.Exit(cesToLock[k]);
                                        cesToLock.Clear();
                                        break;
                                    }
                                    // ce is already locked and listed; the other entries are
                                    // locked and added in mapping order.
                                    if (holdCe != ce)
                                    {
                                        Monitor.Enter(holdCe);
                                        cesToLock.Add(holdCe);
                                    }
                                }
                            }
                            if (allFilesInCache)
                            {
                                // readyData[k] is the raw buffer of cesToLock[k]: ce first, then
                                // the other entries in mapping order.
                                float[][] readyData = new float[cesToLock.Count][];
                                for (int k = 0; k < readyData.Length; k++)
                                {
                                    readyData[k] = cesToLock[k].RawData;
                                }
                                foreach (CacheEntry holdCe in cesToLock)
                                {
                                    holdCe.NumSamples = (int)(holdCe.T2 - holdCe.T1);
                                    holdCe.Data = new float[holdCe.NumSamples];
                                }
                                FilterDataMultiChan( readyData,cesToLock);
                            }
                            else
                            {
                                // ce goes back into the queue and the drain loop stops; processing
                                // resumes on the next signal, after more input has arrived.
                                lock (mDataToProcessQueue.SyncRoot) mDataToProcessQueue.Enqueue(ce);
                                break;
                            }
                        }
                        // Runs for both the zoom copy and the filter case; in the zoom case the
                        // list holds only ce.
                        foreach (CacheEntry holdCe in cesToLock)
                        {
                            holdCe.RawData = null;
                            holdCe.IoPending = false;
                        }
                        // Locks are released in reverse order before data users are notified.
                        for (int k = cesToLock.Count - 1; k >= 0; k--) Monitor.Exit(cesToLock[k]);
                        foreach (CacheEntry holdCe in cesToLock)
                        {
                            foreach (DataUser du in ((FilterCDS)(holdCe.Channel.ChannelDataSource)).DataUsers)
                            {
                                du.RaiseDataReady(holdCe);
                            }
                        }

                    }

                }

                DFController.Get().DFFilterBusy = false;
            }
        }

        /// <summary>
        /// The base version does nothing; subclasses write each ceDests[k].Data from rawData[k],
        /// whose first samples are the history before that entry's T1.
        /// </summary>
        protected virtual void FilterDataMultiChan(float[][] rawData, List<CacheEntry> ceDests)
        {
        }
    }
}

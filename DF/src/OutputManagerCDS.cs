using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using DF.SignalCache;
using Utilities;

namespace DF
{
    /// <summary>
    /// Output Manager channel data source: channel driver, buffers data from stream block channels
    /// </summary>
    public class OutputManagerCDS : ChannelDataSource
    {
        /// <summary>
        /// The logger is created but never used in this class.
        /// </summary>
        static Utilities.Logger logger = new Logger("OutputManagerCDS");

        /// <summary>
        /// Owner of this CDS
        /// </summary>
        private DFOutputManager mOwnerOM;

        /// <summary>
        /// standard constructor
        /// </summary>
        /// <param name="inStm"></param>
        public OutputManagerCDS(DFOutputManager inStm)
            : base(inStm)
        {
            this.mOwnerBlock = inStm;
            this.mOwnerOM = inStm;
        }

        #region Accessors
        public DFOutputManager OwnerOM
        {
            get
            {
                return this.mOwnerOM;
            }
            protected set
            {
                this.mOwnerOM = value;
            }
        }

        /// <summary>
        /// returns true if data is actually present, false otherwise
        /// </summary>
        /// <param name="ce"></param>
        internal override bool MaybeLoadData(CacheEntry ce)
        {
            // for now, this routine just sets io pending
            bool dataAccessor = true;

            // if it's empty, issue the i/o
            if (!ce.IoPending && ce.mPoints == null)
            {
                // This only marks the entry; no load starts here, and the false return tells the
                // caller the data is absent.
                ce.IoPending = true;
                dataAccessor = false;
            }
            return dataAccessor;
        }
        #endregion Accessors


        // internal version for when we don't have the channel
        /// <summary>
        /// Return serviced data given a time span. There need not be data servied for the entire span, there
        /// just needs to be some data.
        /// </summary>
        /// <param name="inT1">start of requested data</param>
        /// <param name="inT2">end of requested data</param>
        /// <param name="inZoomLevel">zoom of requested data</param>
        /// <param name="cacheEntry">CacheEntry servicing requested data</param>
        /// <returns> TRUE if there is more data available</returns>
        public override bool GetData(SampleTime inT1, SampleTime inT2, int inZoomLevel, out CacheEntry cacheEntry)
        {
            // Int32.MaxValue passes the longest possible wait to the cache lookup.
            return GetData(inT1, inT2, inZoomLevel, out cacheEntry, Int32.MaxValue);
        }


        public GraphicsPath GetDataCurve(SampleTime inT1, SampleTime inT2,
                                            double dzf, double fsDiv,
                                            TimeAxis timeAxis,
                                            Point timeAxisPositionOffset,
                                            out Boolean foundAll)
        {
            GraphicsPath myCurve = null;
            foundAll = false;
            try
            {
                // Only 5 ms is allowed for the read lock; on timeout an ApplicationException is
                // caught and null is returned with foundAll false.
                this.mCacheEntryArray.ReadWriteLock.AcquireReaderLock(5);
                myCurve = this.mCacheEntryArray.BuildDataCurve(inT1, inT2, dzf, fsDiv, timeAxis, timeAxisPositionOffset, out foundAll);
                // The lock is released only on success; when BuildDataCurve throws, the reader
                // lock is not released.
                this.mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();
            }
            catch (System.ApplicationException Bummer)
            {
                System.Diagnostics.Trace.WriteLine("CE cache lock timed out");
            }

            return myCurve;
        }

        /// <summary>
        /// Return serviced data given a time span and channel details. There need not be data servied for
        /// the entire span, there just needs to be some data.
        /// </summary>
        /// <param name="inT1">start of requested data</param>
        /// <param name="inT2">end of requested data</param>
        /// <param name="inZoomLevel">zoom of requested data</param>
        /// <param name="cacheEntry">CacheEntry servicing requested data</param>
        /// <param name="maxWait">how long to wait for CE to be servicable</param>
        /// <returns> TRUE if there is more data available</returns>
        public bool GetData(SampleTime inT1, SampleTime inT2, int inZoomLevel, out CacheEntry cacheEntry, int maxWait)
        {
            cacheEntry = null;

            cacheEntry = FindCacheEntryAtTime(inT1, inZoomLevel, maxWait);
            if (cacheEntry == null)
            {
                cacheEntry = null;
                return false;
            }

            // update statistics;
            cacheEntry.mHitCount++;
            // Each hit updates the shared LRU counter, the same one ProcessDataReady increments.
            cacheEntry.mLRUNumber = this.OwnerBlock.CacheManager.mCacheEntryIndex++;

            // check for end of cache
            if (cacheEntry.T2 < inT2)
            {
                return true;    // more, if downstream wants it
            }
            return false;   // not any more after this one
        }

        // load data into the CDS cache system
        public override bool LoadData(ChannelBase inChannel, SampleTime inT1, SampleTime inT2, int inZoomLevel)
        {
            if (!this.OwnerBlock.BlockEnabled)
                return false;

            if (inT2 < inT1)
                return false;

            this.mCurrentZoom = inZoomLevel;
            this.mCurrentLoadIn = inT1;
            this.mCurrentLoadOut = inT2;

            // The chunk limit is 200 samples per zoom step, capped at 100000, for example zoom 50
            // gives 10000 and zoom 1000 gives 100000.
            int maxAmt = (int)Math.Min(100000, 200 * (mCurrentZoom));

            // don't try to read too many sample points for a given io - start with smaller chunks -
            // otherwise the pipes just get bogged doen with huge chunks of data.
            // smaller chunks give smooth updates in the display windows.  If this number gets too large, the display updates in jumps.
            // this also has the benefit of keeping the display channels from trying to manage huge amounts of memory.

            // do the load in chunks if it's too big
            if (inT2 - inT1 > maxAmt &&
                ((inChannel.Type == EDFChannelDataType.eTimeSeries)))
            {
                SampleTime myT1 = inT1;
                SampleTime myT2;
                bool noEndOfCache = true;
                do
                {
                    myT2 = (myT1 + new SampleTime(maxAmt));
                    myT2 = SampleTime.Min(myT2, inT2);

                    // The result is ANDed in, so one chunk that returns data makes the whole call
                    // return false.
                    noEndOfCache = LoadDataInternal(inChannel, myT1, myT2, inZoomLevel) && noEndOfCache;
                    // The next chunk starts at the end of the entry actually found, which may not
                    // equal myT2.
                    CacheEntry myFoundCE = FindCacheEntryAtTime(myT1, inZoomLevel);// beg of cache
                    if (myFoundCE != null)
                        myT1 = myFoundCE.T2;
                    else
                        return false;
                } while (myT2 < inT2 && myT1 < inT2);
                return noEndOfCache;
            }
            else
            {
                // otherwise, do the whole thing at once
                return LoadDataInternal(inChannel, inT1, inT2, inZoomLevel);
            }
        }

        // do the actual data loading
        bool LoadDataInternal(ChannelBase inChannel, SampleTime inT1, SampleTime inT2, int inZoomLevel)
        {
            // pump out cache through DUs - this causes the cache to populate and notify the DU when done
            // !! note that it's assumed that this CDS does not split!

            // we need copies to defend against event handlers changing the times
            SampleTime myT1 = new SampleTime(inT1);
            SampleTime myT2 = new SampleTime(inT2);

            // find the input channel associated with this output channel
            ChannelPair myOutMap = OwnerOM.ChannelMapping.FindGivenRight(inChannel);
            // The output channel must have a mapping; with no pair for it, myOutMap is null and
            // this throws.
            ChannelBase myInChannel = this.OwnerBlock.InStream.InputBlock.InternalChannelList[myOutMap.mInChanName];
            // get a handle the the data source channel
            bool noEndOfCache = true;

            if (inChannel.Type == EDFChannelDataType.eTimeSeries)
            {
                List<CacheEntry> retrievedCEs, readyToSendCEs;
                // compute CEs and retrieved CEs
                // DataUsers are not notified
                this.LoadData2(inChannel, myT1, myT2, inZoomLevel, out retrievedCEs, out readyToSendCEs, false);

                // notify DataUsers of cache entries we found after we've built the entire retrieved CE list (queued) 
                // if the data user doesn't have data ready, we won't prepare entries for it either to save memory
                foreach (DataUser du in this.DataUsers)
                {
                    // Data users with no listeners get no entries, so memory is not spent
                    // preparing data nobody reads.
                    if (du.HasListeners())
                        du.RaiseDataReadySync(readyToSendCEs);
                }




                // read data from source - usually will get pushed through DataReady, except if there's multiple CEs requested
                // which will cause a recursive call to this routine.  if that's not the case, I could come up with a way to
                // revert to a lazy stype listener pattern resulting in fewer downstream copies of data.
                ChannelDataSource myCDS = myInChannel.ChannelDataSource;

                // load the retrieved CEs from the input channel
                foreach (CacheEntry ce in retrievedCEs)
                {
                    // Loaded spans are cleared before each reload, so stale spans do not stop
                    // ProcessDataReady from copying.
                    ce.DataLoaded.Clear();
                    // The input source can call back into ProcessDataReady synchronously from this
                    // load.
                    myCDS.LoadData(myInChannel, ce.T1, ce.T2, inZoomLevel);
                }

                // loop again if we retrieved one or more CEs 
                if (retrievedCEs.Count > 0)
                    noEndOfCache = false;       // since we got something, go around until we don't

            }
            else if (inChannel.Type == EDFChannelDataType.eAudio
               || inChannel.Type == EDFChannelDataType.eVideo
               || inChannel.Type == EDFChannelDataType.eAudioVideo)
            {
                foreach (DataUser du in this.DataUsers)
                {
                    if (du.HasListeners())
                    {
                        // The final argument is a fixed zoom level of 1; media data is always
                        // passed at full rate.
                        du.RaiseDataReady(inChannel, myT1, myT2, 1);
                        noEndOfCache = true;        // we always get everything here
                    }
                }
            }
            return noEndOfCache;
        }


        /// <summary>
        /// Raise resample data update event for a given cache entry (thread callback)
        /// Called when resampling is done (if we dropped down) or when data is all available (in a pass-thru)
        /// </summary>
        /// <param name="plottingCe">Resulting cache entry (in/out)</param>
        public void DoResample(CacheEntry plottingCe)
        {
            // in the down-sampled band case, the Data CE contains the subsamples, the OriginCE referred to in the plotting CE
            // contains the actual samples.  We're only moving a single channel pair at a time - the assumption is that
            // we already dropped down to a segment with manageable samples per pixel.
            lock (plottingCe)
            {
                // call the resample routine
                this.ReSamplePairs(plottingCe.Data, plottingCe);
                CacheEntry nextCe;
                // The start time is copied because the entry can be removed between cache lookups.
                long plottingCeT1 = plottingCe.T1;  // need to copy these out for the case when the entry is deleted between FindCacheEntryAtTime calls
                bool didResample = true;

                // find successive cache entries that match the originating entry
                // we need to find all the successive entries, not just the first
                do
                {
                    // find the next 
                    nextCe = FindCacheEntryAtTime(plottingCeT1, false);
                    if (nextCe != null
                        && nextCe.Data != null)
                        plottingCeT1 = nextCe.T2;
                    else
                    {
                        didResample = false;
                        break;
                    }
                    // avoid recursion
                    if (nextCe == plottingCe)
                    {
                        didResample = false;
                        break;
                    }
                }
                while (nextCe != null && plottingCeT1 < plottingCe.T2);

                // if all CEs are down-sampled, we can free up memory by releasing the origin CE data
                if (plottingCeT1 >= plottingCe.T2 && didResample)
                {
                    // The raw samples are freed only when the following entries cover the full
                    // span with data.
                    plottingCe.Data = null;
                }

                // Clearing IoPending stops ProcessDataReady and ResampleData from handling this
                // entry again.
                plottingCe.IoPending = false;
            }

            foreach (DataUser du in this.DataUsers)
            {
                // Data users are notified outside the lock so their handlers cannot deadlock on
                // this entry.
                du.RaiseDataReadySync(plottingCe);
            }
        }


    }
}

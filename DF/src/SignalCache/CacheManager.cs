/*
 * Creates CacheEntry objects and lets a MemoryCache decide when they expire or are evicted.
 * GetCacheEntry resets a new entry, numbers it and adds it under key ce plus that number with a
 * shared sliding-expiration policy. When the MemoryCache drops an entry, CeRemoved releases its
 * data and queues it; once a batch is due, the queued entries are removed from their channels'
 * CacheEntryArray in parallel. Entries with pending I/O keep their data and wait for a later
 * sweep.
 */
using System;
using System.Collections.Generic;
using Base;
using Utilities;

namespace DF.SignalCache
{
    public class CacheManager
    {
        #region vars
        /// <summary>
        /// Running counter for entry keys, incremented without locking.
        /// </summary>
        public int mCacheEntryIndex;
        public System.Runtime.Caching.MemoryCache mCache;
        System.Runtime.Caching.CacheItemPolicy mPolicy;
        /// <summary>
        /// Entries waiting for removal from their channel; CeRemoved makes its changes to it while
        /// locking the list itself.
        /// </summary>
        List<CacheEntry> mPendingRemoval = new List<CacheEntry>();
        /// <summary>
        /// Read only when RecreateExpirationPolicy builds the policy, so a changed value affects
        /// later GetCacheEntry calls only after that method runs again.
        /// </summary>
        public static TimeSpan CeExpirationInterval = new TimeSpan(0, 1, 0);
        public static int CeRemovalBatchSize = 200;
        /// <summary>
        /// Static, so shared by all instances; CeRemoved sets it at the start of a handled removal
        /// and clears it at the end.
        /// </summary>
        public static bool CeRemovalInProgress = false;
        #endregion

        public CacheManager()
        {
            mCache = new System.Runtime.Caching.MemoryCache("EW4");
            RecreateExpirationPolicy();
        }

        public void RecreateExpirationPolicy()
        {
            mPolicy = new System.Runtime.Caching.CacheItemPolicy();
            mPolicy.AbsoluteExpiration = System.Runtime.Caching.ObjectCache.InfiniteAbsoluteExpiration;
            mPolicy.SlidingExpiration = CeExpirationInterval;
            mPolicy.RemovedCallback = new System.Runtime.Caching.CacheEntryRemovedCallback(CeRemoved);
        }

        ~CacheManager()
        {
        }

        public void Trim()
        {
            // Asks the MemoryCache to remove 10 percent of its entries; each removal invokes
            // CeRemoved with reason Evicted.
            mCache.Trim(10);
        }

        /// <summary>
        /// Builds a fresh entry and resets it with FreeWCEStatic, which finds no Channel yet and so
        /// removes nothing from any array. The entry is then numbered and registered.
        /// </summary>
        public CacheEntry GetCacheEntry(ref bool reclaimedUsed)
        {
            CacheEntry newCE = new CacheEntry();
            FreeWCEStatic(newCE);
            newCE.mLRUNumber = mCacheEntryIndex++;

            // Add does not replace an existing key; keys stay distinct because mCacheEntryIndex
            // only grows.
            mCache.Add("ce" + newCE.mLRUNumber, newCE, this.mPolicy);

            return newCE;
        }

        /// <summary>
        /// Invoked by the MemoryCache after an entry has already left it.
        /// </summary>
        void CeRemoved(System.Runtime.Caching.CacheEntryRemovedArguments arguments)
        {
            CacheEntry ce = arguments.CacheItem.Value as CacheEntry;
            // While paused, an expired entry leaves the MemoryCache with no cleanup here: its data
            // stays and it remains in its channel's array. Evictions and explicit removals are
            // still handled.
            if (DFController.Get().IsPaused && arguments.RemovedReason == System.Runtime.Caching.CacheEntryRemovedReason.Expired)
                return;
            CeRemovalInProgress = true;

            if (ce != null)
            {
                lock (mPendingRemoval)
                {
                        // Data and points are dropped at once unless I/O on the entry is still
                        // pending.
                        if (!ce.IoPending)
                        {
                            ce.Data = null;
                            ce.mPoints = null;
                        }
                    mPendingRemoval.Add(ce);
                }
                // A sweep runs when more than CeRemovalBatchSize (200) entries wait, or at once
                // when data is not flowing or the controller is paused.
                if (mPendingRemoval.Count > CeRemovalBatchSize || !DFController.Get().DataFlowing || DFController.Get().IsPaused)
                {
                    CacheEntry[] tmpList;
                    lock (mPendingRemoval)
                    {
                        // Snapshot and clear under the lock, then put back the entries whose I/O
                        // is still pending.
                        tmpList = new CacheEntry[mPendingRemoval.Count];
                        mPendingRemoval.CopyTo(tmpList);
                        mPendingRemoval.Clear();

                        for (int i = 0; i < tmpList.Length; i++ )
                            if (tmpList[i].IoPending)
                            {
                                mPendingRemoval.Add(tmpList[i]); //save 'em for next sweep around
                                tmpList[i] = null; //set to null so the Parallel doesn't waste energy on it
                            }
                    }
                    // Each entry is locked while it is removed from its channel's array, and
                    // Channel is set to null only after that succeeds. Exceptions other than the
                    // lock timeout are swallowed and the entry is not queued again.
                    System.Threading.Tasks.Parallel.For(0, tmpList.Length, (int i) =>
                    {
                        CacheEntry cei = tmpList[i];
                        {
                            if (cei != null && cei.Channel != null)
                            {
                                lock (cei)
                                {
                                    try
                                    {
                                        var cde = cei.Channel.ChannelDataSource;
                                        // The writer lock waits only 10 ms. On a timeout the
                                        // entry is put back on the pending list so a later
                                        // sweep removes it from the channel's array.
                                        cde.CacheEntryArray.ReadWriteLock.AcquireWriterLock(10);
                                        cde.CacheEntryArray.Remove(cei);
                                        cde.CacheEntryArray.ReadWriteLock.ReleaseWriterLock();
                                        cei.Channel = null;
                                    }
                                    catch (ApplicationException)
                                    {
                                        lock (mPendingRemoval)
                                            mPendingRemoval.Add(cei);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    );
                }
            }
            CeRemovalInProgress = false;
        }

        public void TriggerCacheCleanerEndOfRun()
        {
        }

        public void FreeWCE(CacheEntry ce)
        {
            FreeWCEStatic(ce);
        }

        /// <summary>
        /// Returns ce to a blank state: both times long.MinValue, counters and sizes 0, mLRUNumber
        /// -1, and data, point and event references null. It then removes ce from its channel's
        /// CacheEntryArray without taking that array's ReadWriteLock, ignores any exception, and
        /// detaches the channel. The entry is not removed from the MemoryCache.
        /// </summary>
        public static void FreeWCEStatic(CacheEntry ce)
        {
            ce.T1 = new SampleTime(long.MinValue);
            ce.T2 = new SampleTime(long.MinValue);
            ce.Zoom = 0;
            ce.mHitCount = 0;
            ce.mLRUNumber = -1;
            ce.mLocked = false;
            ce.mPoints = null;
            ce.IoPending = false;
            ce.Data = null;
            ce.RawData = null;
            ce.DataLoaded = null;
            ce.EventList = null;
            ce.StartingEventStatus = null;
            ce.EndingEventStatus = null;

            ce.NumSamples = 0;
            ce.mPointCount = 0;
            ce.mIgnore = false;

            if (ce.Channel != null)
            {
                try
                {
                    ce.Channel.ChannelDataSource.CacheEntryArray.Remove(ce);
                }
                catch { }
            }
            ce.Channel = null;
        }
    }
}

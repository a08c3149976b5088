using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using DF.SignalCache;
using System.Diagnostics;
using Base;
using FS = System.Windows.Forms;
using DF;
using Utilities;
using DF.HPFInterface;

namespace DF
{
    /// <summary>
    /// Data source that fills signal cache entries by reading from its file manager on pool threads
    /// and tells data users when a span is loaded.
    /// </summary>
    public class StorageManagerCDS: ChannelDataSource
    {
        #region fields...
        static Logger logger = new Logger("StorageManagerCDS");
        private DFStorageManager mOwnerStm;
        private DFFileManager mFileManager;   // manager for managing a hpf file that this data source will use 
        private int mFileManagerIndex = -1;
        private Queue<CacheEntry> reQueueList = new Queue<CacheEntry>(); 
        #endregion fields...

        #region construction...
        public StorageManagerCDS(DFBlockBase inStm, DFFileManager inFM)
            : base(inStm)
        {
            mFileManager = inFM;
            mOwnerStm = (DFStorageManager)inStm;
        }
        #endregion construction...

        #region properties...
        public DFFileManager FileManager
        {
            get
            {
                return mFileManager;
            }
            protected set
            {
                mFileManager = value;
            }
        }
        public int FileManagerIndex
        {
            get
            {
                return mFileManagerIndex;
            }
            set
            {
                mFileManagerIndex = value;
            }
        }
        #endregion properties...

        #region methods...
        /// <summary>
        /// Reads the given entry, then retries queued entries once each. Counting failures stops
        /// the loop when every remaining entry failed again in this pass, so it cannot spin
        /// forever.
        /// </summary>
        public void CopyData(CacheEntry ce)
        {
            // see which file this channel is associated with
            mIoPending = true;
            CopyDataInternal(ce);
            // The same lock guards the enqueue in CopyDataInternal; the monitor is re-entrant, so
            // a failed retry can requeue while this loop holds it.
            lock (reQueueList)
            {
                int failureCount = 0;
                while (reQueueList.Count > failureCount)
                {
                    ce = reQueueList.Dequeue();
                    // CopyDataInternal returns true when it requeued the entry, which is a
                    // failure of this pass.
                    if(ce != null && CopyDataInternal(ce))
                      ++failureCount;
                }
            }
            mIoPending = false;
        }
        /// <summary>
        /// A pass over the reads queued for a retry, for when new data has come in: an entry the
        /// file manager could not yet fill is otherwise retried only when another read starts.
        /// </summary>
        public void RetryQueuedReads()
        {
            lock (reQueueList)
            {
                int failureCount = 0;
                while (reQueueList.Count > failureCount)
                {
                    CacheEntry ce = reQueueList.Dequeue();
                    if (ce != null && CopyDataInternal(ce))
                        ++failureCount;
                }
            }
        }
        /// <summary>
        /// Returns true when the entry was requeued or needs no retry from this caller, false when
        /// it loaded or the read may be retried later. A read exception is traced and returns true,
        /// leaving the entry unloaded and no longer pending.
        /// </summary>
        private bool CopyDataInternal(CacheEntry ce)
        {
            if (ce.IoPending == false) // someone else filled this one
            {
                return true;
            }
            bool fileNotOpen;
            lock (ce)
            {
                ce.mLocked = true;
                // Loaded spans are cleared before reading so the check below reflects only this
                // read.
                ce.DataLoaded.Clear();
                try
                {
                    FileManager.ReadData(ce, out fileNotOpen);
                }
                catch (Exception x)
                {
                    Trace.WriteLine("Error reading data into cache entry " + ce.Channel + " from file, " + x);
                    // The entry is let go unloaded, as a new one is, so a later LoadData reads it
                    // again and the cache can release it.
                    ce.Data = null;
                    ce.IoPending = false;
                    ce.mLocked = false;
                    return true;
                }
            }
            if(ce.DataLoaded != null && ce.DataLoaded.IsSpanLoaded(ce.T1, ce.T2))
            {
                ce.IoPending = false;  // okay, anyone else can use this cache entry
                ce.mLocked = false;
                // raise event - this will frop into SC to get CDS notified
                foreach (DataUser du in DataUsers)
                {
                    if (du.HasListeners())
                    {
                        du.RaiseDataReady(ce);
                    }
                }
                // Listeners are notified only after IoPending is cleared so they see a usable
                // entry.
                return false; // no retry
            }
            else
            {
                // Only a read from an open file has its data dropped and is queued for the next
                // CopyData pass.
                if (fileNotOpen == false)
                {
                    ce.Data = null;
                    lock (reQueueList)
                    {
                        reQueueList.Enqueue(ce);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads run on the thread pool so the caller never waits on file IO.
        /// </summary>
        protected override void InitiateGetData(CacheEntry ce)
        {
            ThreadPool.QueueUserWorkItem((o => CopyData(ce)));
        }
        /// <summary>
        /// Returns true when an entry was found but ends before inT2, meaning more data must be
        /// loaded; false on a miss or a full hit.
        /// </summary>
        public override bool GetData(SampleTime inT1, SampleTime inT2, int inZoomLevel, out CacheEntry cacheEntry)
        {
            DF.SignalCache.CacheEntry cachedData = FindCacheEntryAtTime((long)inT1, inZoomLevel);
            if (cachedData == null)
            {
                cacheEntry = null;
                return false;
            }
            cachedData.mHitCount = ++cachedData.mHitCount;
            // A higher number marks the entry as recently used for eviction.
            cachedData.mLRUNumber = mCacheManager.mCacheEntryIndex++; // update the LRU number for the re-used cached signal
            cacheEntry = cachedData;
            return (cachedData.T2 < inT2);
        }
        /// <summary>
        /// Entries already in the cache are announced synchronously; returns false if any part
        /// still has to be read in the background.
        /// </summary>
        public override bool LoadData(ChannelBase inChannel, SampleTime inT1, SampleTime inT2, int inZoomLevel)
        {
            bool ret = true;
            List<CacheEntry> unloadedList;
            List<CacheEntry> imLoadedList;
            LoadData2(inChannel, inT1, inT2, inZoomLevel, out unloadedList, out imLoadedList, true);
            foreach (CacheEntry ce in imLoadedList)
            {
                foreach (DataUser du in DataUsers)
                {
                    if(du.HasListeners())
                    {
                        du.RaiseDataReadySync(ce);
                    }
                }

            }

            if (unloadedList.Count > 0)
            {
                ret = false;
            }
            return ret;
        }
        #endregion methods...
    }
}

/*
 * Defines the data types of a per-channel sample cache. DataDescriptor carries one time span (T1
 * to T2) of a channel's float samples with min/max points and events; CacheEntry adds the counters
 * and flags that CacheManager resets and checks. TimeSpanLoaded records loaded time spans as
 * parallel start and end lists under a ReaderWriterLock, and TimeSpanLoadedList checks several of
 * them at once. The queue and stack types add only a SyncRoot object for callers to lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Utilities;

namespace DF.SignalCache
{
    //////////////////////////////////////
    //////////////////////////////////////
    //////////////////////////////////////
    public class DataDescriptor
    {
        private SampleTime mT1;  
        private SampleTime mT2;
        private int mNumSamples; 
        private int mZoom;
        private float[] mData;
        private TimeSortedEventOccuranceList mEventList;
        public EventStatus StartingEventStatus, EndingEventStatus;
        public int mPointCount;
        public PointMinMax[] mPoints;
        private float[] mRawData;
        private TimeSpanLoaded mDataLoaded;
        private ChannelBase mChannel;

        public SampleTime T1
        {
            get { return mT1; }
            set { mT1 = value; }
        }
        
        public SampleTime T2
        {
            get { return mT2; }
            set { mT2 = value;}
        }
        
        public int NumSamples
        {
            get { return mNumSamples; }
            set { mNumSamples = value; }
        }
        
        public int Zoom
        {
            get { return mZoom; }
            set { mZoom = value; }
        }
        
        public float[] Data
        {
            get { return mData; }
            set { mData = value; }
        }
        
        public TimeSortedEventOccuranceList EventList
        {
            get { return mEventList; }
            set { mEventList = value; }
        }
        
        public float[] RawData
        {
            get { return mRawData; }
            set { mRawData = value; }
        }
        
        public TimeSpanLoaded DataLoaded
        {
            get { return mDataLoaded; }
            set { mDataLoaded = value; }
        }
        public ChannelBase Channel
        {
            get { return mChannel; }
            set { mChannel = value; }
        }
        
        /// <summary>
        /// Fixed at 4, the byte size of one float sample in Data.
        /// </summary>
        public int SampleSizeInBytes
        {
            get
            {
                return 4;
            }
        }
        /// <summary>
        /// No member of this class takes this lock; it guards EventList only when callers acquire
        /// it.
        /// </summary>
        public ReaderWriterLock EventRWLock = new ReaderWriterLock();
    }

    ////////////////////////////////////////////
    // Used for containing a list of CacheEntry.DataLoaded in the rare instance
    //     where a the requested data span actually spans discontinuously loaded blocks
    public class TimeSpanLoadedList : List<TimeSpanLoaded>
    {
        /// <summary>
        /// count serves both as the capacity and as the number of new, empty TimeSpanLoaded objects
        /// added.
        /// </summary>
        public TimeSpanLoadedList(int count) : base(count)
        {
            for(int i=0;i<count;i++)
                this.Add(new TimeSpanLoaded());
        }

        /// <summary>
        /// True only if every member holds the whole span; an empty list gives true.
        /// </summary>
        public bool IsSpanLoaded(long inT1, long inT2)
        {
            foreach (TimeSpanLoaded tloaded in this)
            {
                if (!tloaded.IsSpanLoaded(inT1, inT2))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Hides List.Clear: members stay in the list and each has its spans emptied, so Count is
        /// unchanged. Called through a List&lt;TimeSpanLoaded&gt; reference, the base Clear runs
        /// instead and removes the members.
        /// </summary>
        public void Clear()
        {
            foreach (TimeSpanLoaded tloaded in this)
            {
                tloaded.Clear();
            }
        }
    }

    ////////////////////////////////////////////
    // Defines which parts of a data range has been loaded for a given channel
    public class TimeSpanLoaded
    {
        public TimeSpanLoaded()
        {
            mStartTimes = new List<SampleTime>();
            mEndTimes = new List<SampleTime>();
        }

        ReaderWriterLock mReadWriteLock = new ReaderWriterLock();
        /// <summary>
        /// mStartTimes[i] and mEndTimes[i] form one span, with the end exclusive as IsSpanLoaded
        /// tests it; both lists change only under the writer lock.
        /// </summary>
        private List<SampleTime> mStartTimes, mEndTimes;

        ////////////////////////////////////////////
        // Adds a time span segment if it does not already exist.
        public void AddLoadedSpan(SampleTime inT1, SampleTime inT2)
        {
            // Int32.MaxValue is a timeout in milliseconds rather than an infinite wait;
            // ReaderWriterLock throws ApplicationException if it runs out.
            mReadWriteLock.AcquireWriterLock(Int32.MaxValue);
            //See wether the span is already in the list
            if (mStartTimes.Contains(inT1))
            {
                //see if this data set would extend the span
                int index = mStartTimes.IndexOf(inT1);
                // Only a span with the identical start is extended, and never shortened: after
                // (0,100) then (0,50) it stays (0,100).
                if (inT2 > mEndTimes[index])
                    mEndTimes[index] = inT2;
            }
            else
            {
                // Spans with other starts are appended even when they overlap; IsSpanLoaded chains
                // across them instead of relying on merged spans.
                mStartTimes.Add(inT1);
                mEndTimes.Add(inT2);
            }
            mReadWriteLock.ReleaseWriterLock();
        }

        ////////////////////////////////////////////
        // Check to see wether a span is in the list
        public bool IsSpanLoaded(long inT1, long inT2)
        {
            // Follows a chain of spans: from inT1 it finds one with start <= position < end, jumps
            // to that end, and repeats until no span contains the position. Example: with [0,100)
            // and [100,250), query (50,200) walks 50 → 100 → 250, and 250 >= 200 gives true. With
            // [0,100) and [150,300) it stops at 100 and gives false. Each jump moves strictly
            // forward, so the loop ends; inT1 >= inT2 gives true even with no spans.
            long curT1 = inT1;

            mReadWriteLock.AcquireReaderLock(Int32.MaxValue);

            //first scan to see if curT1 is in a span
            int indexToMove = -1;
            for (int i = 0; i < mStartTimes.Count; i++)
            {
                if ((long)mStartTimes[i] <= curT1 &&
                    (long)mEndTimes[i] > curT1)
                {
                    indexToMove = i;
                    break;
                }
            }

            while (indexToMove != -1)
            {
                curT1 = (long)mEndTimes[indexToMove];

                indexToMove = -1;
                for (int i = 0; i < mStartTimes.Count; i++)
                {
                    if ((long)mStartTimes[i] <= curT1 &&
                        (long)mEndTimes[i] > curT1)
                    {
                        indexToMove = i;
                        break;
                    }
                }
            }


            mReadWriteLock.ReleaseReaderLock();
            //return true if curT1 is greater than inT2
            return (curT1 >= inT2);
        }
        ////////////////////////////////////////////
        // The end of the latest loaded span (zero when none is)
        public SampleTime LoadedEnd
        {
            get
            {
                // Because the maximum starts at Zero, end times below zero also yield Zero.
                SampleTime end = SampleTime.Zero;
                mReadWriteLock.AcquireReaderLock(Int32.MaxValue);
                foreach (SampleTime t in mEndTimes)
                    end = SampleTime.Max(end, t);
                mReadWriteLock.ReleaseReaderLock();
                return end;
            }
        }
        public void Clear()
        {
            mReadWriteLock.AcquireWriterLock(Int32.MaxValue);
            mStartTimes.Clear();
            mEndTimes.Clear();
            mReadWriteLock.ReleaseWriterLock();
        }
    }

    ////////////////////////////////////////////
    public class CacheEntry : DataDescriptor
    {
        public int mHitCount; //how many times in a row has this been hit
        /// <summary>
        /// CacheManager.GetCacheEntry sets this to a running number and keys the entry as ce plus
        /// that number; FreeWCEStatic sets it to -1.
        /// </summary>
        public int mLRUNumber;
        public bool mLocked;
        /// <summary>
        /// While true, CacheManager.CeRemoved leaves Data and mPoints in place and holds the entry
        /// back from its removal sweep.
        /// </summary>
        private bool mIoPending;
        public bool mIgnore;

        public CacheEntry()
        {
            // CacheManager.GetCacheEntry resets this to 0 right after construction through
            // FreeWCEStatic.
            Zoom = 1;
            mLocked = false;
            IoPending = false;
        }

        public bool IoPending
        {
            get
            {
                return mIoPending;
            }
            set
            {
                mIoPending = value;
            }
        }

        /// <summary>
        /// Dereferences Channel, so it throws NullReferenceException once Channel is null, as after
        /// FreeWCEStatic or a completed removal sweep.
        /// </summary>
        public CacheManager CacheManager { get { return Channel.ChannelDataSource.CacheManager; } }
    }

    ////////////////////////////////////////////
    /// <summary>
    /// Error object 
    /// </summary>
    public class SignalCacheException : Exception
    {
        public SignalCacheException(string message)
            : base(message)
        {
        }
    }

    ////////////////////////////////////////////
    public class CacheEntryQueue : Queue<CacheEntry>
    {
        /// <summary>
        /// Lock object for callers; Queue&lt;T&gt; is not synchronised, and this type takes no lock
        /// itself.
        /// </summary>
        public object SyncRoot;
        public CacheEntryQueue() : base()
        {
            this.SyncRoot = new object();
        }
    }

    ////////////////////////////////////////////
    public class CacheEntryStack : Stack<CacheEntry>
    {
        /// <summary>
        /// Same arrangement as CacheEntryQueue.SyncRoot.
        /// </summary>
        public object SyncRoot;
        public CacheEntryStack() : base()
        {
            this.SyncRoot = new object();
        }
    }
}

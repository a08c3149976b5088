/*
 * Keeps, for one channel, a lock-guarded list of cache entries that each cover a sample-time span
 * at a zoom level, and fills gaps in that list when a span is requested. LoadData and LoadData2
 * walk the requested span, reuse entries already present, build new gap entries through the owner
 * block's cache manager, and start reads through MaybeLoadData, which calls the overridable
 * InitiateGetData. Entries also hold event occurrences plus starting and ending event status,
 * which AddEvent propagates across neighbouring entries and GetEvents and GetEventStateAt read
 * back. ReSamplePairs reduces raw samples to per-point min/max pairs for display, and a
 * time-available event tells listeners which span of a channel is ready.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using DF.Trigno;
using System.Diagnostics;

namespace DF
{
    #region Channel Data Source

	/// <summary>
	/// Abstract base for a channel's data: subclasses supply the actual reads by overriding
	/// InitiateGetData and GetData, while this class manages the shared entry list, its
	/// reader/writer lock and the events stored in each entry.
	/// </summary>
	public abstract class ChannelDataSource
    {
        //----------------------------------------------------

            public class TimeAvailableEventArgs
            {
                /// <summary>
                /// Filled only by RaiseTimeAvailable: the channel, then the start and end of the
                /// span that became available.
                /// </summary>
                public ChannelBase mChannel;
                public Utilities.SampleTime mT1;
                public Utilities.SampleTime mT2;
            };

            public delegate void CDSTimeAvailableEventDelegate(object sender, TimeAvailableEventArgs e);
            public event CDSTimeAvailableEventDelegate CDSNewTimeAvailable;
            /// <summary>
            /// Compares inDel with each delegate in the invocation list, so a listener added twice
            /// still answers true once; returns false when nobody is subscribed.
            /// </summary>
            public bool IsRegistered(CDSTimeAvailableEventDelegate inDel)
            {
                if (CDSNewTimeAvailable == null)
                    return false;
                foreach (CDSTimeAvailableEventDelegate listener in CDSNewTimeAvailable.GetInvocationList())
                {
                    if (listener.Equals(inDel))
                        return true;
                }
                return false;
            }
            /// <summary>
            /// Listeners run synchronously on the calling thread, in subscription order; with no
            /// listeners the argument object is built and then dropped.
            /// </summary>
            public void RaiseTimeAvailable(ChannelBase inChannel, Utilities.SampleTime inT1, Utilities.SampleTime inT2)
            {
                TimeAvailableEventArgs eventArgs = new TimeAvailableEventArgs();
                eventArgs.mChannel = inChannel;
                eventArgs.mT1 = inT1;
                eventArgs.mT2 = inT2;

                if (CDSNewTimeAvailable != null)
                    CDSNewTimeAvailable(this, eventArgs);
            }
            /// <summary>
            /// Drops every subscriber at once, including ones added by other objects.
            /// </summary>
            public void ClearAllListeners()
            {
                CDSNewTimeAvailable = null;
            }

        //----------------------------------------------------

        #region Let's use some native MMX/SSE code

        public static void TestMMXFeatures(
            out bool pbMMX,
            out bool pbSSE)
        { pbMMX = false; pbSSE = false; }
        private EMinMaxCalculation mMinMaxCalculationType;
        /// <summary>
        /// Set to false in the constructor and only passed on to FastSubsample from ReSamplePairs.
        /// </summary>
        private bool m_bSSESupport;
        
        // NativeEW4Support.dll's min/max reduction, in managed code: point i of the subsample
        // points takes the min and max of pfData[i * subsampleInt .. (i + 1) * subsampleInt),
        // cut at maxTime, looking at every minmaxIncr-th sample.
        public static void FastSubsample(
            float[] pfData,
            float[] minY,
            float[] maxY,
            int subsample,
            int startTime,
            int maxTime,
            int subsampleInt,
            int minmaxIncr,
            bool bUseSSE)
        {
            // Example: 1000 samples, maxTime 1000, subsample 4, subsampleInt 250, minmaxIncr 2
            // gives buckets [0,250), [250,500), [500,750), [750,1000), each scanned at every
            // second sample.
            int end = Math.Min(maxTime, pfData.Length);
            // A stride of zero or less would never advance j, so it is raised to 1.
            int step = Math.Max(1, minmaxIncr);
            for (int i = 0; i < subsample; i++)
            {
                int from = i * subsampleInt;
                int to = Math.Min(from + subsampleInt, end);
                // Sentinels chosen so the first sample examined replaces both.
                float lo = float.MaxValue, hi = float.MinValue;
                for (int j = from; j < to; j += step)
                {
                    lo = Math.Min(lo, pfData[j]);
                    hi = Math.Max(hi, pfData[j]);
                }
                // A bucket that starts at or past the cut-off holds no samples and gets 0 for both
                // min and max rather than the sentinels.
                minY[i] = from < to ? lo : 0;
                maxY[i] = from < to ? hi : 0;
            }
        }

        #endregion

        private const int PT_LINETO = 2;
        private const int PT_MOVETO = 6;

        /// <summary>
        /// These four times are only stored and exposed through properties in this class.
        /// </summary>
        private Utilities.SampleTime   mFirstTime           = Utilities.SampleTime.Zero;
        private Utilities.SampleTime   mLastTime            = Utilities.SampleTime.Zero;
        private Utilities.SampleTime   mLatestAvailableTime = Utilities.SampleTime.Zero;
        private Utilities.SampleTime   mOldestAvailableTime = Utilities.SampleTime.Zero;
        /// <summary>
        /// Record the last span and zoom handed to LoadData or LoadData2; the values 0, -1 and -1
        /// stand until the first such call.
        /// </summary>
        internal Utilities.SampleTime  mCurrentLoadIn   = new Utilities.SampleTime(0);
        internal Utilities.SampleTime  mCurrentLoadOut  = new Utilities.SampleTime(-1);
        internal int mCurrentZoom = -1;

        protected DFBlockBase               mOwnerBlock;
        protected SignalCache.CacheManager  mCacheManager;
        private List<SignalCache.DataUser>      mDataUsers;

        private static Utilities.Logger         logger = new Utilities.Logger("ChannelDataSource");
        /// <summary>
        /// gCacheHits is per instance and counts lookups answered by an existing entry;
        /// gTotalCacheRequests is static, shared by every instance, and counts each lookup made by
        /// the load loops.
        /// </summary>
        public int                              gCacheHits = 0;
        protected static int                    gTotalCacheRequests = 0;

        private string  mName = "Chan";
        protected bool  mIoPending = false;
        private int     mHitCount  = 0;
        /// <summary>
        /// Changing it through ReferenceCount to 0 empties the entry list.
        /// </summary>
        private int     mReferenceCount = 0;
 
        /// <summary>
        /// Static counter feeding mUIDnum, so the first instance gets 1, the next 2, and so on.
        /// </summary>
        private static int smUIDnum = 0;
        private int mUIDnum = -1;

        /// <summary>
        /// Start inverted so YRange is negative until both bounds are assigned.
        /// </summary>
        private float mMinY = float.MaxValue;
        private float mMaxY = float.MinValue;

        private bool    mPassEventsThrough = true;

        /// <summary>
        /// Entry list shared by every lookup, load and clear here; its ReadWriteLock guards it.
        /// </summary>
        protected CacheEntryList mCacheEntryArray;
        /// <summary>
        /// Last entry GetValueAt read from, reused as a fast path while the requested time falls
        /// inside it.
        /// </summary>
        private SignalCache.CacheEntry lastGVAce;
        private object gvaSync = new object();

        /// <summary>
        /// Takes the cache manager from the owner block, so ownerBlock must not be null.
        /// </summary>
        public ChannelDataSource(DFBlockBase ownerBlock)
        {
            smUIDnum++;
            mUIDnum = smUIDnum;
            mOwnerBlock = ownerBlock;
            mCacheManager = ownerBlock.CacheManager;
            mDataUsers = new List<SignalCache.DataUser>();
            mCacheEntryArray = new CacheEntryList();
            m_bSSESupport = false;
        }

        public Utilities.SampleTime FirstTime {
            get { return mFirstTime; }
            set { mFirstTime = value; }
        }

        public Utilities.SampleTime LastTime {
            get { return mLastTime; }
            set { mLastTime = value; }
        }

        public Utilities.SampleTime LatestAvailableTime {
            get { return mLatestAvailableTime; }
            set { mLatestAvailableTime = value; }
        }

        public Utilities.SampleTime OldestAvailableTime {
            get { return mOldestAvailableTime; }
            set { mOldestAvailableTime = value; }
        }

        public string Name {
            get { return mName; }
            set { mName = value; }
        }

        public int UIDNum {
            get { return mUIDnum; }
        }

        public float MinY {
            get
            {
                return mMinY;
            }
			set { mMinY = value; }
        }

        /// <summary>
        /// For a synthesized waveform MinY and MaxY are converted directly; otherwise each is first
        /// scaled by the sensor channel matching chan. The smaller of the two converted values is
        /// returned, so the answer is the lower bound whichever way the conversion orders them.
        /// </summary>
        public float MinYSensorUnits(ChannelBase chan)
        {
            SensorBase sensor = chan.OwnerCDPs[0].Sensor;
            if (sensor is SensorSynthesizedWaveform)
            {
                return Math.Min((float)
                    (chan.OwnerCDPs[0].Sensor.VoltageToSensor(MinY, chan)),
                    (float)
                    (chan.OwnerCDPs[0].Sensor.VoltageToSensor(MaxY, chan)));
            }

            // Picks the sensor channel whose index FindIndexGivenChan reports for chan among the
            // sensor's owned CDPDs.
            DF.Trigno.Channel trignoChan = sensor.Chans[sensor.OwnedCDPDs.FindIndexGivenChan(chan)];
            return Math.Min((float)
                (chan.OwnerCDPs[0].Sensor.VoltageToSensor(trignoChan.GetScaledSample(MinY), chan)),
                (float)
                (chan.OwnerCDPs[0].Sensor.VoltageToSensor(trignoChan.GetScaledSample(MaxY), chan)));
        }

        public float MaxY {
            get
            {
                return mMaxY;
            }
            set { mMaxY = value; }
        }

        /// <summary>
        /// Mirror of MinYSensorUnits, returning the larger of the two converted bounds.
        /// </summary>
        public float MaxYSensorUnits(ChannelBase chan)
        {
            SensorBase sensor = chan.OwnerCDPs[0].Sensor;
            if (sensor is SensorSynthesizedWaveform)
            {
                return Math.Max((float)
                    (chan.OwnerCDPs[0].Sensor.VoltageToSensor(MinY, chan)),
                    (float)
                    (chan.OwnerCDPs[0].Sensor.VoltageToSensor(MaxY, chan)));
            }

            DF.Trigno.Channel trignoChan = sensor.Chans[sensor.OwnedCDPDs.FindIndexGivenChan(chan)];
            return Math.Max((float)
                (chan.OwnerCDPs[0].Sensor.VoltageToSensor(trignoChan.GetScaledSample(MinY), chan)),
                (float)
                (chan.OwnerCDPs[0].Sensor.VoltageToSensor(trignoChan.GetScaledSample(MaxY), chan)));
        }

        public float YRange {
            get
            {
                return MaxY - MinY;
            }
        }

        public EMinMaxCalculation MinMaxCalculationType
        {
            get { return mMinMaxCalculationType;  }
            set { mMinMaxCalculationType = value; }
        }

        public bool PassEventsThrough
        {
            get { return mPassEventsThrough; }
            set { mPassEventsThrough = value; }
        }

        /// <summary>
        /// True once any entry exists, loaded or still pending.
        /// </summary>
        public bool IsData {
            get { return mCacheEntryArray.Count > 0; }
        }

		public DFBlockBase OwnerBlock {
			get { return mOwnerBlock; }
		}

        public SignalCache.CacheManager CacheManager {
            get { return mCacheManager; }
        }

        public List<SignalCache.DataUser> DataUsers {
            get { return mDataUsers;  }
        }

        /// <summary>
        /// Each Find wrapper holds the entry list's reader lock only around the single
        /// CacheEntryList call; the entry returned can change once the lock is released.
        /// </summary>
        public SignalCache.CacheEntry FindCacheEntryAfter( long inT, int inZoom )
        {
            mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
            SignalCache.CacheEntry ce = mCacheEntryArray.FindAfter(inT, inZoom);
            mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();

            return ce;
        }

        public SignalCache.CacheEntry FindCacheEntryAfter(long inT)
        {
            mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
            SignalCache.CacheEntry ce = mCacheEntryArray.FindAfter(inT);
            mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();

            return ce;
        }

        public SignalCache.CacheEntry FindCacheEntryAtTime( long inT, int inZoom )
        {
            mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
            SignalCache.CacheEntry ce = mCacheEntryArray.FindAtTime(inT, inZoom);
            mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();
            return ce;
        }

        /// <summary>
        /// Waits at most inLockPeriod for the reader lock; on timeout the ApplicationException is
        /// caught, a trace line is written and null is returned.
        /// </summary>
        public SignalCache.CacheEntry FindCacheEntryAtTime(long inT, int inZoom, int inLockPeriod)
        {
            SignalCache.CacheEntry ce = null;
            try
            {
                mCacheEntryArray.ReadWriteLock.AcquireReaderLock(inLockPeriod);
                ce = mCacheEntryArray.FindAtTime(inT, inZoom);
                mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();
            }
            catch (ApplicationException)
            {
                Trace.WriteLine("CE cache lock timed out (wait = " + inLockPeriod + ", start = " + inT + ")");
            }

            return ce;
        }


        /// <summary>
        /// The flag is passed through to CacheEntryList.FindAtTime; GetValueAt and LoadData2 call
        /// it with false.
        /// </summary>
        public SignalCache.CacheEntry FindCacheEntryAtTime(long inT, bool inIoPending)
        {
            mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
            SignalCache.CacheEntry ce = mCacheEntryArray.FindAtTime(inT, inIoPending);
            mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();

            return ce;
        }

        public SignalCache.CacheEntry FindCacheEntryAtTime(long inT)
        {
            mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
            SignalCache.CacheEntry ce = mCacheEntryArray.FindAtTime(inT);
            mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();
            return ce;
        }
        public SignalCache.CacheEntry FindCacheEntryAtTimeCapZoom(long inT, int inZoom)
        {
            mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
            SignalCache.CacheEntry ce = mCacheEntryArray.FindAtTimeCapZoom(inT, inZoom);
            mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();

            return ce;
        }


        /// <summary>
        /// Reads SmallestZoom from the entry list under the reader lock.
        /// </summary>
        public int FindSmallestZoom()
        {
            mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
            int smallestZoom = mCacheEntryArray.SmallestZoom;
            mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();
            return smallestZoom;
        }

        /// <summary>
        /// Takes an entry from the cache manager, which sets reclaimedUsed, and stamps it with
        /// channel, zoom, span and a fresh loaded-span record; the caller must still add it to the
        /// entry list.
        /// </summary>
        public SignalCache.CacheEntry BuildCacheEntry(ChannelBase inChannel, Utilities.SampleTime inT1,
                                  Utilities.SampleTime inT2, int inZoom, ref bool reclaimedUsed)
        {
            SignalCache.CacheEntry ce = mCacheManager.GetCacheEntry(ref reclaimedUsed);
            ce.Channel = inChannel;
            ce.Zoom = inZoom;
            ce.T1 = inT1;
            ce.T2 = inT2;
            ce.DataLoaded = new SignalCache.TimeSpanLoaded();

            return ce;
        }

        public int HitCount {
            get { return mHitCount; }
            set { mHitCount = value; }
        }

        /// <summary>
        /// Setting the count to 0, from any value, discards every cached entry for this source.
        /// </summary>
        public int ReferenceCount {
            get { return mReferenceCount;  }
            set
            {
                mReferenceCount = value;
                if (mReferenceCount == 0)
                {
                    ClearAllCacheEntries();
                }
            }
        }

        /// <summary>
        /// Takes the writer lock, so it waits for any running LoadData or LoadData2 to finish.
        /// </summary>
        public void ClearAllCacheEntries()
        {
            mCacheEntryArray.ReadWriteLock.AcquireWriterLock(int.MaxValue);
            mCacheEntryArray.Clear();
            mCacheEntryArray.ReadWriteLock.ReleaseWriterLock();
        }

        public void ClearCacheEntries(int inZoom)
        {
            mCacheEntryArray.ReadWriteLock.AcquireWriterLock(int.MaxValue);
            mCacheEntryArray.Clear(inZoom);
            mCacheEntryArray.ReadWriteLock.ReleaseWriterLock();
        }

        public CacheEntryList CacheEntryArray {
            get { return mCacheEntryArray; }
        }

        /// <summary>
        /// Attach and Detach do nothing here; subclasses may override them.
        /// </summary>
        public virtual void Attach( Object inListener )
        {
        }

        public virtual void Detach( Object inListener )
        {
        }

        /// <summary>
        /// Example: name "Chan", UID 3 and two subscribers give "Chan.3 hooked from 2 listeners".
        /// </summary>
        public override string ToString()
        {
            string ourString = Name + "."+UIDNum.ToString()+" hooked from ";

            if (CDSNewTimeAvailable == null)
                ourString += "no listeners";
            else
                ourString += CDSNewTimeAvailable.GetInvocationList().GetLength(0).ToString()+" listeners";

            return ourString;
        }

        /// <summary>
        /// Returns true when the entry already has data or a read is pending, and false only when
        /// this call has just started a read.
        /// </summary>
        internal virtual bool MaybeLoadData(SignalCache.CacheEntry ce)
        {
            bool    ready = true;

            // Will a read be issued or is it already ready or pending?
            if (ce.IoPending != true && ce.Data == null)
            {
                // IoPending is set before InitiateGetData so any later call sees the read as
                // pending and does not start a second one.
                ce.IoPending = true;
                InitiateGetData(ce);
                ready = false;
            }
            return ready;
        }
 
        /// <summary>
        /// Empty here; subclasses start the read that fills ce.Data.
        /// </summary>
        protected virtual void InitiateGetData(SignalCache.CacheEntry ce)
        {
        }

        /// <summary>
        /// Like LoadData, but keeps zoom levels apart, can copy data from another zoom level, and
        /// sorts touched entries into queuedCes (read just started) and readyCes (already had
        /// data). Entries already marked IoPending are added to neither list.
        /// </summary>
        public void LoadData2(ChannelBase inChannel, Utilities.SampleTime inT1, Utilities.SampleTime inT2, int inZoom,
                    out List<SignalCache.CacheEntry> queuedCes, out List<SignalCache.CacheEntry> readyCes, bool copyAcrossZoom)
        {
            queuedCes = new List<SignalCache.CacheEntry>();
            readyCes = new List<SignalCache.CacheEntry>();
            // This "container lock" serves as a serialization point for this method:
            mCacheEntryArray.ReadWriteLock.AcquireWriterLock(int.MaxValue);

            // Recorded while the writer lock is held; the nested Find calls below take reader
            // locks on the same thread.
            mCurrentLoadIn = inT1;
            mCurrentLoadOut = inT2;
            mCurrentZoom = inZoom;

            // Go through requested block of time looking for any segments that must be loaded.
            // For each one found, issue a disk read.  Subsequently record the time spans so they
            // will not be read again (they may even be cached by then).
            Utilities.SampleTime tNext = inT1;
            Utilities.SampleTime ceT2 = Utilities.SampleTime.Zero;
            SignalCache.CacheEntry cenh = null; // next CE, if there is one
            SignalCache.CacheEntry cei = null;  // the one at the time, if one exists
            SignalCache.CacheEntry cem = null;  // made a spot, if necessary

            // Each pass either reuses the entry at tNext or fills the gap starting at tNext, then
            // moves tNext to the end of what it handled; the do-while runs at least once even when
            // inT1 is not before inT2.
            do
            {
                // See if a cache entry exists at the required time.
                cei = FindCacheEntryAtTime(tNext, inZoom);

                DF.ChannelDataSource.gTotalCacheRequests++;

                // An entry flagged mIgnore is treated as if absent.
                if (cei == null || (cei != null && cei.mIgnore)) // We must go out for the data.
                {
                    bool ceOverlap = true;
                    // First try to find the data in a different zoom level
                    if (copyAcrossZoom)
                    {
                        SignalCache.CacheEntry ghostCE =
                            FindCacheEntryAtTime(tNext, false); // not IO pending
                        // Looks for loaded data at tNext at any zoom level; only an entry that is
                        // not ignored and has Data is copied.
                        if (ghostCE != null && !ghostCE.mIgnore && ghostCE.Data != null)
                        {
                            bool reclaim = false;

                            if (ghostCE.T2 < inT2)
                                cem = BuildCacheEntry(inChannel, tNext, ghostCE.T2, inZoom, ref reclaim);
                            else
                                cem = BuildCacheEntry(inChannel, tNext, inT2, inZoom, ref reclaim);

                            // Example: ghost [0,1000), tNext 200, inT2 600 gives cem [200,600),
                            // offset 200, count min(800,400)=400, so Data[200..600) is copied.
                            // With a ghost ending at 500, cem is [200,500) and 300 values are
                            // copied.
                            int offset = (int)(cem.T1 - ghostCE.T1);
                            int count = (int)Math.Min(ghostCE.T2 - ghostCE.T1 - offset, cem.T2 - cem.T1);
                            cem.Data = new float[cem.T2 - cem.T1];
                            Array.Copy(ghostCE.Data, offset, cem.Data, 0, (int)count);

                            // copy any events
                            EventOccurrence.CopyEvents(cem, ghostCE);

                            // Move ahead
                            tNext = cem.T2;

                            // Record the CE as present
                            mCacheEntryArray.Add(cem);
                            readyCes.Add(cem);
                            ceOverlap = false;
                        }
                    }

                    // Reached when no copy across zoom was made, so a gap entry is built and read.
                    if (ceOverlap == true)
                    {
                        // Figure out where to start the cache entry.  This establishes the starting time for the CE.
                        // Because the call may be part way through a cache entry we must make sure we capture the beginning.
                        Utilities.SampleTime startTime = tNext;

                        // With copying across zoom, the next entry at any zoom bounds the gap;
                        // otherwise only entries of this zoom do.
                        if (copyAcrossZoom)
                            cenh = FindCacheEntryAfter(tNext);       // don't restrict by zoom
                        else
                            cenh = FindCacheEntryAfter(tNext, inZoom);      // restrict by zoom

                        if (cenh == null || (cenh != null && cenh.mIgnore))
                        {
                            ceT2 = inT2;
                            tNext = inT2;
                        }
                        else
                        {
                            // If the next entry starts within the request, the gap ends where it
                            // starts and that entry is loaded as well; otherwise the gap runs to
                            // inT2.
                            if (cenh.T1 <= inT2)
                            {
                                ceT2 = cenh.T1;
                                // A pending next entry is left alone and is added to neither list.
                                if (cenh.IoPending == false)
                                    if (!MaybeLoadData(cenh))
                                        queuedCes.Add(cenh);
                                    else
                                        readyCes.Add(cenh);
                            }
                            else
                                ceT2 = inT2;

                            // Jumps past the next entry; since it was handled above, the following
                            // pass starts after it. When it starts past inT2 this also ends the
                            // loop.
                            tNext = cenh.T2;
                        }

                        // We must make sure that the cenh is locked so that no one else steps on the interval we're building.

                        if (cenh != null)
                            cenh.mLocked = true; // protect the next E CE

                        bool reclaim = false;

                        // Example: request [100,500), no entry at 100, next entry [300,400): the
                        // gap entry is [100,300), the [300,400) entry is loaded, and the next pass
                        // starts at 400.
                        cem = BuildCacheEntry(inChannel, startTime, ceT2, inZoom, ref reclaim);

                        if (cenh != null)
                            cenh.mLocked = false;

                        // Record the CE as present
                        mCacheEntryArray.Add(cem);

                        // Start disk read.
                        if (cem.IoPending == false)
                            if (!MaybeLoadData(cem))
                                queuedCes.Add(cem);
                            else
                                readyCes.Add(cem);
                    } // if( ceOverlap == true )
                } // we must have gotten it

                else
                {
                    gCacheHits++;
                    tNext = cei.T2;

                    // Record the CE as present
                    // Start disk read.
                    if (cei.IoPending == false)
                        if (!MaybeLoadData(cei))
                            queuedCes.Add(cei);
                        else
                            readyCes.Add(cei);
                }
            } while (tNext < inT2);
            // Held for the whole walk, so two loads on this source never interleave.
            mCacheEntryArray.ReadWriteLock.ReleaseWriterLock();
        }

		/// <summary>
		/// Loads every part of [inT1, inT2) for inChannel, building an entry for each gap and
		/// starting reads for entries with no data. Lookups here ignore zoom; returns false if any
		/// read was started by this call, true if everything had data or was already pending.
		/// </summary>
		public virtual bool LoadData(ChannelBase inChannel, Utilities.SampleTime inT1, Utilities.SampleTime inT2, int inZoom )
        {
            bool    returnStatus = true;
            // This "container lock" serves as a serialization point for this method:
            mCacheEntryArray.ReadWriteLock.AcquireWriterLock(int.MaxValue);

            mCurrentLoadIn = inT1;
            mCurrentLoadOut = inT2;
            mCurrentZoom = inZoom;

            // Go through requested block of time looking for any segments that must be loaded.
            // For each one found, issue a disk read.  Subsequently record the time spans so they
            // will not be read again (they may even be cached by then).
            Utilities.SampleTime    tNext = inT1;
            Utilities.SampleTime    ceT2  = Utilities.SampleTime.Zero;
            SignalCache.CacheEntry  cem   = null;   // new cache entry for a gap in the cache
            SignalCache.CacheEntry  cei   = null;   // cache entry in cache at time
            SignalCache.CacheEntry  cenh  = null;   // cache entry not here (cei)

            List<SignalCache.CacheEntry> freezedCeList = new List<SignalCache.CacheEntry>();

            do
            {
				// See if a cache entry exists at the required time.
				cei = FindCacheEntryAtTime(tNext);

                // Counts one lookup per pass; with gCacheHits it gives a hit rate.
                DF.ChannelDataSource.gTotalCacheRequests++;

                if (cei == null || (cei != null && cei.mIgnore)) // We must go out for the data.
                {
                    // Figure out where to start the cache entry.  This establishes the starting time for the CE.
                    // Because the call may be part way through a cache entry we must make sure we capture the beginning.
                    Utilities.SampleTime startTime = tNext;

					cenh = FindCacheEntryAfter( tNext );

					if (cenh == null || (cenh != null && cenh.mIgnore))
					{
						ceT2 = inT2;
						tNext = inT2;
					} 
					else
					{
						// The gap stops at the next entry's start when that lies within the
						// request, and that entry's read is started too.
						if (cenh.T1 <= inT2)
						{
							ceT2 = cenh.T1;
							if (!MaybeLoadData(cenh))
								returnStatus = false;
						}
						else
							ceT2 = inT2;

						// Moves past the next entry so the following lookup starts after it.
						tNext = cenh.T2;
					}

                    // We must make sure that the cenh is locked so that no one else steps on the interval we're building.

                    if (cenh != null)
                        cenh.mLocked = true;

                    bool reclaim = false;
                    // The next entry is flagged mLocked only while the gap entry is fetched from
                    // the cache manager.
                    cem = BuildCacheEntry(inChannel, startTime, ceT2, inZoom, ref reclaim);

                    if (cenh != null)
                        cenh.mLocked = false;

					// Record the CE as present
					mCacheEntryArray.Add( cem );

					// Start disk read.
					if (!MaybeLoadData(cem))
                        returnStatus = false;

                } // we must have gotten it

                else
                {
                    // Hit: jump to the end of the existing entry and only start a read if it has
                    // no data.
                    gCacheHits++;

                    tNext = cei.T2;

					// Record the CE as present
					// Start disk read.
					if (!MaybeLoadData(cei))
                        returnStatus = false;
				}
            } while( tNext < inT2 );

            foreach (SignalCache.CacheEntry ce in freezedCeList)
                ce.mIgnore = false;

            mCacheEntryArray.ReadWriteLock.ReleaseWriterLock();

            return returnStatus;
        }

        // Synchronous read. The read is passed down to the inherited classes.  The default implementation
        // returns no data.
        public virtual bool GetData( Utilities.SampleTime inT1, Utilities.SampleTime inT2, int inZoomLevel,
            out SignalCache.CacheEntry cacheEntry )
        {
            cacheEntry = null;
            return false;
        }

        /// <summary>
        /// Moves the media player tied to the channel's origin channel to the frame matching inT1
        /// and returns its frame position afterwards; returns -1 if that channel has no player or
        /// the player is not selected.
        /// </summary>
        public virtual int SeekToFrame(ChannelBase chan, Utilities.SampleTime inT1)
        {
            ChannelBase OrgChannel = chan.OriginChannel;
            DFAVPlayer player = AVController.Get().GetPlayerForChannel(OrgChannel);

            if (player == null || !player.Selected)
                return -1;

            // Converts the sample time from the controller's sample rate to the player's frame
            // rate.
            double sampleRate = DFController.Get().SampleRate;
            int inT1Frame =
                (int)new Utilities.SampleTime(
					(long)inT1, new Utilities.TimeImagerInfo(sampleRate),
                    new Utilities.TimeImagerInfo(player.FrameRate));

            // A seek is skipped, and the current frame returned, when the player cannot move in
            // the needed direction; a target equal to the current frame counts as backward.
            if (player.CurrentFramePosition < inT1Frame)
            {
                if (player.CanSeekForward == false)
                    return player.CurrentFramePosition;
            }
            else if (player.CanSeekBackward == false)
                return player.CurrentFramePosition;

            player.SeekToFrame(inT1Frame);

            return player.CurrentFramePosition;
        }



        /// <summary>
        /// Returns the stored sample at inT1 from a loaded entry, or 0 when none covers it; Data is
        /// indexed by inT1 minus the entry's T1, so an entry with T1 1000 gives Data[5] for time
        /// 1005.
        /// </summary>
        public virtual float GetValueAt(Utilities.SampleTime inT1)
        {
            float  retValue = 0;

            bool found = false;
            if (lastGVAce != null && lastGVAce.Data != null)
            {
                lock (lastGVAce)
                {
                    // The cached entry is reused only if its LRU number is not -1 and inT1 lies in
                    // [T1, T2); each hit stamps it with the next cache manager counter value.
                    if (lastGVAce.mLRUNumber != -1 && inT1 >= lastGVAce.T1 && inT1 < lastGVAce.T2)
                    {
                        lastGVAce.mLRUNumber = mCacheManager.mCacheEntryIndex++;

                        retValue = lastGVAce.Data[(inT1 - lastGVAce.T1)];
                        found = true;
                    }
                }
            }

            if (!found)
            {
                DF.SignalCache.CacheEntry ce = null;

                // The slow path is serialized per source by gvaSync, and a successful lookup
                // replaces the cached entry.
                lock (gvaSync)
                {
                    mCacheEntryArray.ReadWriteLock.AcquireReaderLock(int.MaxValue);
                    ce = FindCacheEntryAtTime(inT1, false /* not IO pending */);
                    mCacheEntryArray.ReadWriteLock.ReleaseReaderLock();

                    if (ce != null && ce.Data != null)
                    {
                        retValue = ce.Data[(inT1 - ce.T1)];
                        lastGVAce = ce;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Appends the event to the entry covering its start time without touching event status or
        /// merging; returns false if no entry covers that time.
        /// </summary>
        public virtual bool AddEventRaw(EventOccurrence inEO)
        {
            SignalCache.CacheEntry ce = FindCacheEntryAtTime(inEO.Time);

            if (ce == null)
                return false;

            ce.EventRWLock.AcquireWriterLock(int.MaxValue);

            if (ce.EventList == null)
                ce.EventList = new TimeSortedEventOccuranceList();

            ce.EventList.Add(ref inEO);

            ce.EventRWLock.ReleaseWriterLock();

			return true;
        }

        /// <summary>
        /// Adds an event to the entry covering its start time, merging it with a touching or
        /// overlapping event of the same definition, then marks the starting and ending status of
        /// every entry it spans. Returns false only when no entry covers the start time.
        /// </summary>
        public virtual bool AddEvent(EventOccurrence inEO)
        {
            SignalCache.CacheEntry ce = FindCacheEntryAtTime(inEO.Time);
            int edIndex = EventStatus.GetDefinitionIndex(inEO.ED);

            if (ce == null)
                return false;

            ce.EventRWLock.AcquireWriterLock(int.MaxValue);

            // lets always create an an EOL, even if it's empty
            if (ce.EventList == null)
                ce.EventList = new TimeSortedEventOccuranceList();

            // do we need to pull in the preceeding ED's start (assumes that the only events in 
            // the past relevant to us are ones that bernad this event...) if this is the first CE
            // been added and we're not starting it then force the issue
            if (ce.StartingEventStatus == null)
            {
                // The entry just before T1 hands on its ending status; with none, the status
                // starts empty.
                SignalCache.CacheEntry before = FindCacheEntryAtTime(ce.T1 + Utilities.SampleTime.MinusOne);

                if (before != null && before.EndingEventStatus != null)
                {
                    before.EventRWLock.AcquireReaderLock(int.MaxValue);

                    ce.StartingEventStatus = before.EndingEventStatus;

                    before.EventRWLock.ReleaseReaderLock();
                }
                else
                {
                    ce.StartingEventStatus = new EventStatus();
                }
            }

            // do we need to create an ending state status yet?
            if (ce.EndingEventStatus == null)
            {
                // A missing ending status starts as a copy of the starting status.
                ce.EndingEventStatus = new EventStatus(ce.StartingEventStatus);
            }

            // release the writer lock...
            ce.EventRWLock.ReleaseWriterLock();

            // check to see if we already have this event registered
            ce.EventRWLock.AcquireReaderLock(int.MaxValue);
            bool eventAlreadyRegistered = false;
            // If the definition is still signaled at this entry's start and that event's stop
            // reaches this event's time, the entry where that event started is searched for a
            // same-definition event that touches or overlaps; if found, the new event is stored
            // there instead of here.
            if (ce.StartingEventStatus.GetIsSignaled(inEO.ED) &&
                (ce.StartingEventStatus.LastEventTimeStop[edIndex] >= inEO.Time))
            {
                SignalCache.CacheEntry theOtherCE = FindCacheEntryAtTime(ce.StartingEventStatus.LastEventTimeStart[edIndex]);

                if (theOtherCE != null && ce != theOtherCE && theOtherCE.EventList != null)
                {
                    theOtherCE.EventRWLock.AcquireWriterLock(int.MaxValue);
                    for (int i = 0; i < theOtherCE.EventList.Count; i++ )
                    {
                        EventOccurrence curEvent = theOtherCE.EventList[i];
                        if (curEvent.ED == inEO.ED)
                        {
                            if (curEvent.Overlaps(inEO) || curEvent.Touches(inEO))
                            {
                                theOtherCE.EventList.Add(ref inEO);
                                eventAlreadyRegistered = true;
                                break;
                            }
                        }
                    }
                    theOtherCE.EventRWLock.ReleaseLock();
                }
            }
            ce.EventRWLock.ReleaseReaderLock();

            if (eventAlreadyRegistered == false)
            { 
                ce.EventRWLock.AcquireWriterLock(int.MaxValue);
                ce.EventList.Add(ref inEO);
                ce.EventRWLock.ReleaseWriterLock();
            }

            // if the event is in the cache above, then we may have to split earlier events
            // if the event goes onto another block then the future block boundary blocks need to take precidence...
            SignalCache.CacheEntry curCE = ce;
            // Walks following entries while they start before the event ends, absorbing each
            // leading event of theirs that touches or overlaps this one.
            while (curCE != null && curCE.T1 < (inEO.Time + inEO.Duration))
            {
                curCE = FindCacheEntryAfter(curCE.T2);

                if (curCE != null)
                {
                    curCE.EventRWLock.AcquireWriterLock(int.MaxValue);
                    while (curCE.EventList != null &&
                        curCE.EventList.Count > 0 &&
                        (inEO.Touches(curCE.EventList[0]) || inEO.Overlaps(curCE.EventList[0])))
                    {
                        // Example: event at 100 lasting 50, next entry's first event at 140
                        // lasting 30: the duration becomes 140 + 30 - 100 = 70, the absorbed event
                        // is removed and the check repeats.
                        inEO.Duration = curCE.EventList[0].Time + curCE.EventList[0].Duration - inEO.Time;
                        curCE.EventList.RemoveAt(0);
                    }
                    curCE.EventRWLock.ReleaseWriterLock();
                }
            }


            // Uses the possibly extended duration from the merge step above.
            Utilities.SampleTime startTime = inEO.Time;
            Utilities.SampleTime stopTime = startTime + inEO.Duration;

            ce = FindCacheEntryAtTime(startTime);
            while (ce != null && ce.T1 < stopTime)
            {
                // An entry starting inside the event has the definition signaled at its start,
                // with the event's start and stop recorded.
                if (ce.T1 >= startTime)
                {
                    ce.EventRWLock.AcquireWriterLock(int.MaxValue);
                    // do we need to pull in the preceeding ED's start (assumes that the only events in 
                    // the past relevant to us are ones that bernad this event...) if this is the first CE
                    // been added and we're not starting it then force the issue
                    if (ce.StartingEventStatus == null)
                    {
                        SignalCache.CacheEntry before = FindCacheEntryAtTime(ce.T1 + Utilities.SampleTime.MinusOne);

                        if (before != null && before.EndingEventStatus != null)
                        {
                            before.EventRWLock.AcquireReaderLock(int.MaxValue);

                            ce.StartingEventStatus = before.EndingEventStatus;

                            before.EventRWLock.ReleaseReaderLock();
                        }
                        else
                        {
                            ce.StartingEventStatus = new EventStatus();
                        }
                    }

                    // set the beginning evebt status
                    ce.StartingEventStatus.SetHasBeenSignaled(inEO.ED);
                    ce.StartingEventStatus.SetIsSignaled(inEO.ED, true);
                    ce.StartingEventStatus.LastEventTimeStart[edIndex] = startTime;
                    ce.StartingEventStatus.LastEventTimeStop[edIndex] = stopTime;
                    ce.EventRWLock.ReleaseWriterLock();
                }

                // An entry ending at or before the event's stop has the definition signaled at its
                // end as well.
                if (ce.T2 <= stopTime)
                {
                    ce.EventRWLock.AcquireWriterLock(int.MaxValue);
                    // do we need to create an ending block status yet?
                    if (ce.EndingEventStatus == null)
                    {
                        if (ce.StartingEventStatus != null)
                        {
                            ce.EndingEventStatus = new EventStatus(ce.StartingEventStatus);
                        }
                        else
                        {
                            ce.EndingEventStatus = new EventStatus();
                        }

                    }


                    // set the ending event status
                    ce.EndingEventStatus.SetHasBeenSignaled(inEO.ED);
                    ce.EndingEventStatus.SetIsSignaled(inEO.ED, true);
                    ce.EndingEventStatus.LastEventTimeStart[edIndex] = startTime;
                    ce.EndingEventStatus.LastEventTimeStop[edIndex] = stopTime;
                    ce.EventRWLock.ReleaseWriterLock();
                }

                // Steps to the entry covering one sample past this entry's T2.
                ce = FindCacheEntryAtTime(ce.T2 + Utilities.SampleTime.One);
            }

            return true;
        }

        /// <summary>
        /// The channel is ignored; this just forwards to the overload below.
        /// </summary>
        public void GetEvents(ChannelBase inChannel, Utilities.SampleTime inT1, Utilities.SampleTime inT2, int inZoom,
            out EventOccuranceList outEOList)
        {
            GetEvents(inT1, inT2, inZoom, out outEOList);
        }
        /// <summary>
        /// Collects events visible in [inT1, inT2) at zoom inZoom: events carried in from earlier
        /// entries, long events, and for each zoom-wide bucket at most one short event. Stops at
        /// the first gap in the entries.
        /// </summary>
        public void GetEvents(Utilities.SampleTime inT1, Utilities.SampleTime inT2, int inZoom,
            out EventOccuranceList outEOList)
        {
            outEOList = new EventOccuranceList();
            SignalCache.CacheEntry ce;

            // go through all the CE's and see if they have events
            Utilities.SampleTime curT = inT1;
            long startTime = inT1;
            long stopTime = inT2;

            // Advances entry by entry via each entry's T2.
            while (curT <= inT2)
            {
                ce = FindCacheEntryAtTime(curT);
                if (ce == null)
                    break;

                curT = ce.T2;

                if (ce.EventList != null)
                {
                    ce.EventRWLock.AcquireReaderLock(int.MaxValue);

                    // go through all events that are signaled at the beginning
                    if (ce.StartingEventStatus != null)
                    {
                        for (int i = 0; i < DF.DFController.Get().EDList.Count; i++)
                        {
                            // For each definition signaled at the entry's start and still running
                            // after inT1, every event in the entry where it began that ends after
                            // inT1 is added.
                            if (ce.StartingEventStatus.EventIsSignaled[i] &&
                                ce.StartingEventStatus.LastEventTimeStop[i] > inT1)
                            {
                                SignalCache.CacheEntry ce2 = FindCacheEntryAtTime(ce.StartingEventStatus.LastEventTimeStart[i]);
                                if (ce2 != null)
                                {
                                    ce2.EventRWLock.AcquireReaderLock(int.MaxValue);
                                    if (ce2.EventList != null)
                                    {
                                        foreach (EventOccurrence eo in ce2.EventList)
                                        {
                                            if (eo.Time + eo.Duration > inT1)
                                            {
                                                outEOList.Add(eo);
                                            }
                                        }
                                    }
                                    ce2.EventRWLock.ReleaseReaderLock();
                                }
                            }
                        }
                    }

                    // go through all event that start in this CE and extend past the end
                    foreach (EventOccurrence eo in ce.EventList)
                    {
                        // Adds events starting before inT1 that reach at least one zoom width past
                        // it, and events starting inside the range that last longer than one zoom
                        // width.
                        if (eo.Time < inT1 && (eo.Time + eo.Duration - inT1) >= inZoom)
                        {
                            outEOList.Add(eo);
                        }
                        if (eo.Time > inT1 && eo.Time < inT2 - inZoom && eo.Duration > inZoom)
                        {
                            outEOList.Add(eo);
                        }
                    }

                    // get all the events the fit within the limits
                    int curIndex = 0;
                    // startTime runs through zoom-wide buckets; long events are skipped because
                    // they were added above, and the first short event starting inside a bucket is
                    // added for that bucket.
                    for (; startTime <= stopTime && startTime <= ce.T2; startTime += inZoom)
                    {
                        // skip events before this sample and events long enough to have been added above
                        while (curIndex < ce.EventList.Count &&
                            (ce.EventList[curIndex].Time < startTime || ce.EventList[curIndex].Duration >= inZoom))
                        {
                            curIndex++;
                        }

                        if (curIndex >= ce.EventList.Count)
                            break;

                        if (ce.EventList[curIndex].Time < startTime + inZoom &&
                            ce.EventList[curIndex].Duration < inZoom)
                        {
                            outEOList.Add(ce.EventList[curIndex]);
                        }
                    }

                    ce.EventRWLock.ReleaseReaderLock();
                    // startTime carries over to the next entry, stepped back one bucket so the
                    // bucket spanning the boundary is examined again.
                    startTime -= inZoom;
                }
            }
        }

        /// <summary>
        /// True if inED is signaled at the start of the entry covering inT1 with its stop after
        /// inT1, or if that entry lists an event of inED ending at or after inT1; a null entry is
        /// not checked.
        /// </summary>
        public bool GetEventStateAt(EventDefinition inED, Utilities.SampleTime inT1)
        {
            SignalCache.CacheEntry ce = FindCacheEntryAtTime(inT1);

            int edIndex = EventStatus.GetDefinitionIndex(inED);

            ce.EventRWLock.AcquireReaderLock(int.MaxValue);

            // if it's signaled at the beginning, then there is no need to go and look for
            // the actual event
            if (ce.StartingEventStatus != null &&
                ce.StartingEventStatus.EventIsSignaled[edIndex] &&
                ce.StartingEventStatus.LastEventTimeStop[edIndex] > inT1)
            {
                // Every return path releases the reader lock first.
                ce.EventRWLock.ReleaseReaderLock();
                return true;
            }

            if (ce.EventList == null)
            {
                ce.EventRWLock.ReleaseReaderLock();
                return false;
            }

            for (int i = 0; i < ce.EventList.Count; i++)
            {
                // Only the end of each listed event is compared with inT1.
                if (ce.EventList[i].Time + ce.EventList[i].Duration >= inT1 &&
                    ce.EventList[i].ED == inED)
                {
                    ce.EventRWLock.ReleaseReaderLock();
                    return true;
                }
            }

            ce.EventRWLock.ReleaseReaderLock();

            // didn't find the event, return false
            return false;
        }

        /// <summary>
        /// Builds ce.mPoints as one min/max pair per zoom-wide bucket of rawData, then clears
        /// IoPending so the entry counts as ready.
        /// </summary>
        public void ReSamplePairs(float[] rawData, SignalCache.CacheEntry ce)
        {
            long start = ce.T1;
            long stop = ce.T2;

            // Example: T1 0, T2 1000, zoom 250 gives 4 points; zoom 300 gives ceil(3.33) = 4, the
            // last bucket being cut at 1000.
            int pointCount = (int)Math.Ceiling((stop - start) / (double)ce.Zoom);

            int subsample = ce.Zoom;

            long maxTime = stop - start;

            // Stride inside each bucket is zoom/100 kept within 1..10, so zoom 250 looks at every
            // second sample and zoom 5000 at every tenth.
            int subsampleInt = Utilities.Utilities.Clamp(subsample / 100, 1, 10);

            // Zoom 2 or more reduces buckets; zoom 1 copies each raw sample as both min and max.
            if (subsample >= 2)
            {
                float[] minY = new float[pointCount];
                float[] maxY = new float[pointCount];

                FastSubsample(rawData, minY, maxY,
                    pointCount, (int)start,
                    (int)maxTime, subsample,
                    subsampleInt,
                    m_bSSESupport);

                ce.mPoints = new SignalCache.PointMinMax[pointCount];
                ce.mPointCount = pointCount;

                for (int i = 0; i < pointCount; i++)
                {
                    ce.mPoints[i].MinY = minY[i];
                    ce.mPoints[i].MaxY = maxY[i];
                }
            }
            else
            {
                if (pointCount > 1)
                {
                    ce.mPoints = new SignalCache.PointMinMax[pointCount];
                    ce.mPointCount = pointCount;

                    // At zoom 1 pointCount equals the span length, so index i fits both arrays.
                    for (int i = 0; i < maxTime; i++)
                    {
                        ce.mPoints[i].MinY = rawData[i];
                        ce.mPoints[i].MaxY = rawData[i];
                    }
                }
                else
                {
                    // A span of at most one point keeps only the first raw sample.
                    ce.mPoints = new SignalCache.PointMinMax[1];
                    ce.mPointCount = 1;

                    ce.mPoints[0].MinY = rawData[0];
                    ce.mPoints[0].MaxY = rawData[0];
                }
            }

            // Set last, after mPoints and mPointCount are in place.
            ce.IoPending = false;
        }
    };

    #endregion
}

/*
 * Computes summary statistics of a channel's samples: count, mean, RMS, AC RMS, minimum and
 * maximum. It works either directly from an array or for a time span fetched through
 * SynchronousDataGetter. The asynchronous entry point queues requests for one lazily started
 * background thread. That thread drains the queue each time an AutoResetEvent is signalled, skips
 * cancelled contexts and delivers results through the caller's callback on that thread. Time-span
 * results are memoised in a static hashtable, keyed by the two times and the channel name and
 * guarded by its own lock, until ClearSigCharCache empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Utilities;

namespace DF
{
    public class SignalUtilities
    {
        public static void TestMMXFeatures(out bool pbMMX, out bool pbSSE) { pbMMX = false; pbSSE = false; }
        private static bool? m_bSSESupport = null;

        #region data definitions

        /// <summary>
        /// Maps "T1-T2:channelName" strings to SignalCharacteristicData. It is shared by all
        /// threads and only touched under mCacheSync.
        /// </summary>
        private static Hashtable mSigCharCalculationsCache = new Hashtable(100);
        private static object mCacheSync = new object();

        /// <summary>
        /// Result record whose fields stay zero when no data could be read. mContext is filled only
        /// on the asynchronous path.
        /// </summary>
        public class SignalCharacteristicData
        {
            public int mSampleCount;
            public float mAverage;
            public float mRMSValue;
            public float mAC_RMSValue;
            public float mMaxSampleValue;
            public float mMinSampleValue;
            public ICancellable mContext;

        }

        public interface ICancellable
        {
            void Cancel();
            bool IsCancelled();
        }

        public delegate void SignalCharacteristicCallback(SignalCharacteristicData d);

        private struct AsyncWorkerData
        {
            public Utilities.SampleTime mT1;
            public Utilities.SampleTime mT2;
            public ChannelBase mChan;
            public SignalCharacteristicCallback mCallback;
            public ICancellable mContext;
        }
        private static Thread mThread = null;
        /// <summary>
        /// Auto-reset, so several Set calls made before the worker waits collapse into one wake-up.
        /// The worker compensates by emptying the whole queue on each wake.
        /// </summary>
        private static AutoResetEvent mProcessData = new AutoResetEvent(false);
        private static Queue<AsyncWorkerData> mDataQueue = new Queue<AsyncWorkerData>();
        private static object mQueueSync = new object();
        #endregion

        private SignalUtilities() { }
        public static void CalculateSignalCharacteristics(
                Utilities.SampleTime inT1,  // earlier time
                Utilities.SampleTime inT2,  // later time
                ChannelBase inChan,         // the channel to get the values from
                ICancellable inContext,     // the context (a ChartAxisBase) to store the result in after the calculation
                SignalCharacteristicCallback inCallback) // the callback to deliver the results to
        {
            // The worker thread is created on the first request and marked as a background thread,
            // so it does not keep the process alive.
            if (mThread == null)
            {
                mThread = new Thread(new ThreadStart(AsyncWorker));
                mThread.IsBackground = true;
                mThread.Start();
            }
            AsyncWorkerData d;
            d.mT1 = inT1;
            d.mT2 = inT2;
            d.mChan = inChan;
            d.mContext = inContext;
            d.mCallback = inCallback;
            lock (mQueueSync)
            {
                mDataQueue.Enqueue(d);
            }
            // Signalled after the enqueue so the worker finds the item when it wakes.
            mProcessData.Set();
        }

        /// <summary>
        /// Public for UIHelpers
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static SignalCharacteristicData CalculateSignalCharacteristics(float[] data)
        {
            SignalCharacteristicData scd = new SignalCharacteristicData();
            // This overload never caches and passes false for the SSE flag. An empty array gives a
            // sample count of 0.
            Utilities.Utilities.FastSignalCharacteristics(data, data.Length, false, out scd.mRMSValue, out scd.mAverage, out scd.mMinSampleValue, out scd.mMaxSampleValue, out scd.mAC_RMSValue);
            scd.mSampleCount = data.Length;
            return scd;
        }

        private static void AsyncWorker()
        {
            while (true)
            {
                mProcessData.WaitOne();
                while (mDataQueue.Count > 0)
                {
                    AsyncWorkerData d;
                    lock (mQueueSync)
                    {
                        d = mDataQueue.Dequeue();
                    }
                    // inContext must be non-null because it is queried here. A request cancelled
                    // while queued is dropped without invoking its callback.
                    if (d.mContext.IsCancelled()) continue;
                    SignalCharacteristicData scd = CalculateSignalCharacteristics(d.mT1, d.mT2, d.mChan);
                    scd.mContext = d.mContext;
                    // The callback runs on the background thread, so a caller that touches UI
                    // controls must marshal back to the UI thread itself.
                    d.mCallback(scd);
                }
            }
        }

        /// <summary>
        /// This now queries the PipelineDataCache to get a new block of data.
        /// </summary>
        /// <param name="inT1"></param>
        /// <param name="inT2"></param>
        /// <param name="inChan"></param>
        /// <returns></returns>
        public static SignalCharacteristicData CalculateSignalCharacteristics(Utilities.SampleTime inT1,
                                                         Utilities.SampleTime inT2,
                                                         ChannelBase inChan)
        {
            // The feature test runs once and its result is kept for all later calls.
            if (m_bSSESupport == null)
            {
                bool bMMX, bSSE;
                SignalUtilities.TestMMXFeatures(out bMMX, out bSSE);
                m_bSSESupport = (bMMX && bSSE);
            }
            // A null channel, or a span with no data, yields an all-zero result that is not
            // cached.
            if (inChan == null) return new SignalCharacteristicData();

            SynchronousDataGetter sdg = new SynchronousDataGetter(inChan, inT1, inT2);
            if (!sdg.IsData) return new SignalCharacteristicData();

            // For example, a span from t1 to t2 on channel "EMG" is keyed "t1-t2:EMG" using each
            // SampleTime's string form. Two channels with the same name and span therefore share
            // one entry.
            string key = String.Format("{0}-{1}:{2}", inT1, inT2, inChan.Name);

            // The lock spans lookup, retrieval and calculation, so callers asking for different
            // keys still run one at a time.
            lock (mCacheSync)
            {
                // A cache hit returns the stored instance itself, not a copy.
                if (mSigCharCalculationsCache.ContainsKey(key))
                    return (SignalCharacteristicData)mSigCharCalculationsCache[key];

                SignalCharacteristicData scd = new SignalCharacteristicData();
                try
                {
                    float[] data = sdg.RetrieveData();
                    Utilities.Utilities.FastSignalCharacteristics(data, data.Length, m_bSSESupport.Value, out scd.mRMSValue, out scd.mAverage, out scd.mMinSampleValue, out scd.mMaxSampleValue, out scd.mAC_RMSValue);
                    scd.mSampleCount = data.Length;

                    // Reached only when retrieval and calculation succeed. On an exception the
                    // partly filled scd is returned uncached, so the same key is tried again next
                    // time.
                    mSigCharCalculationsCache.Add(key, scd);
                }
                catch
                {
                    // if not in cache, which is the bad path, bail gracefully and tell the user.
                    Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.Info, "Data not in cache for signal characteristic calculations.");
                }
                return scd;
            }
        }
        /// <summary>
        /// Entries are keyed only by time span and channel name, so this must be called whenever
        /// the samples behind an already computed span can change.
        /// </summary>
        public static void ClearSigCharCache()
        {
            lock (mCacheSync)
            {
                mSigCharCalculationsCache.Clear();
            }
        }
    }
}

/*
 * Blocking readers over a channel's data source. Each one asks the source to load StartTime up to
 * EndTime at its finest zoom. It then keeps looking up the cache entry that covers the current
 * time, takes what that entry holds, and jumps to the entry's end. It sleeps 1 ms between lookups
 * so loading can proceed. SynchronousDFOperation holds the channel and range they share;
 * SynchronousDataGetter returns samples and SynchronousEventGetter returns events.
 */
using System;
using System.Linq;
using Utilities;
using System.Windows.Forms;
using System.Threading;
using Base;

namespace DF
{
    /// <summary>
    /// Holds the channel and the time range; the derived constructors set them before any
    /// retrieval.
    /// </summary>
    public abstract class SynchronousDFOperation
    {
        private ChannelBase		mChannel;
        private SampleTime		mStartTime;
        private SampleTime		mEndTime;
        
        public ChannelBase Channel
        {
            get { return mChannel; }
            set { mChannel = value; }
        }

        public SampleTime StartTime
        {
            get { return mStartTime; }
            set { mStartTime = value; }
        }


        public SampleTime EndTime
        {
            get { return mEndTime; }
            set { mEndTime = value; }
        }        

    }

    public class SynchronousDataGetter : SynchronousDFOperation
    {        
        public SynchronousDataGetter() : base()
        {
        }

        public SynchronousDataGetter(ChannelBase inChan, SampleTime inT1, SampleTime inT2) : this()
        {
            Channel = inChan;
            StartTime = inT1;
            EndTime = inT2;
        }

        /// <summary>
        /// True only when the channel has a source with data and DF time has reached EndTime,
        /// meaning the whole range has already passed.
        /// </summary>
        public bool IsData
        {
            get 
            {
                if (Channel != null && Channel.ChannelDataSource != null
                        && Channel.ChannelDataSource.IsData
                        && (DFController.Get().CurrentDFTime >= EndTime)
                )
				{
					return true;
                }

				return false;
            }
        }

       
        public float[] RetrieveData()
        {
            ChannelDataSource myInputCDS = Channel.ChannelDataSource;
            // The zoom is at least 1, even if the source reports 0 or less.
            int smallestZoom = Math.Max(myInputCDS.FindSmallestZoom(), 1);
			int stallOutCount = 0;
            
            myInputCDS.LoadData(Channel, StartTime, EndTime, smallestZoom);
            Thread.Sleep(1);                        
            
            SampleTime curTime = StartTime;
            // Holds one float per sample of the range, so StartTime 500 and EndTime 1500 give 1000
            // elements. Any sample never covered by an entry stays 0.
            float[] outData = new float[(long)(EndTime - StartTime)];
            try
            {
                while (curTime < EndTime)
                {
                    SignalCache.CacheEntry theCacheEntry = myInputCDS.FindCacheEntryAtTime(curTime, smallestZoom);
                    
                    // An entry is used only once it is loaded, has no I/O pending and is not
                    // locked; otherwise this pass waits and counts toward the stall limit.
                    if (theCacheEntry != null && theCacheEntry.Data != null && !theCacheEntry.IoPending && !theCacheEntry.mLocked)   
					{   // (initial find cache time request of recently-allocated cache entry
						// can give you an entry with a null Data member because the cache
						// group fileman fails to honor the IOPending state)
                        int bufferIndexOfInformation, rangeStartIndex, howMuchCopy;
                        // Works out, from the entry's span T1 to T2 and the requested range, the
                        // offset to read from in the entry, the offset to write to in the output,
                        // and the number of samples to copy.
                        Utilities.Utilities.FindTimeOverlap(theCacheEntry.T1, theCacheEntry.T2, StartTime, EndTime,
																   out bufferIndexOfInformation,out rangeStartIndex,out howMuchCopy);
                        Array.Copy(theCacheEntry.Data, bufferIndexOfInformation, outData, rangeStartIndex, howMuchCopy);
                        // Jumping to the entry's end makes the next lookup find the entry that
                        // follows it.
                        curTime = theCacheEntry.T2;
                    }
                    else
                    {	// if we're here too long something's gone terribly wrong - bail out
						// this is a little problem: failure to execute CacheEntry.QFI in fileman will
						// result in entry.IoPending never being set false, wiping out the cache
						if(stallOutCount < 100)
							stallOutCount++;
						else
						{
							// On the 101st wait in a row, it skips past the waiting entry, or ends
							// the loop if no entry was found. The samples it skips stay zero.
							curTime = (theCacheEntry != null) ? theCacheEntry.T2 : EndTime; // bail out
							stallOutCount = 0;
						}
					}
                    Thread.Sleep(1);
                }
            }
            catch  // shouldnt happen!
            {
            }

            // If an exception ends the loop, the samples copied up to that point are returned.
            return outData;
        }
        
    }

    public class SynchronousEventGetter : SynchronousDFOperation
    {        
        public SynchronousEventGetter() : base()
        {
        }

        public SynchronousEventGetter(ChannelBase inChan, SampleTime inT1, SampleTime inT2) : this()
        {
            Channel = inChan;
            StartTime = inT1;
            EndTime = inT2;
        }

        
       
        public EventOccuranceList RetrieveRawEvents()
        {
            ChannelDataSource myInputCDS = Channel.ChannelDataSource;
            // Uses the reported smallest zoom as it is, with no lower bound of 1.
            int smallestZoom = myInputCDS.FindSmallestZoom();
            
            myInputCDS.LoadData(Channel, StartTime, EndTime, smallestZoom);
            Thread.Sleep(1);                        
            
            SampleTime curTime = StartTime;
            EventOccuranceList returnValue = new EventOccuranceList();

            while (curTime < EndTime)
            {
                SignalCache.CacheEntry theCacheEntry = myInputCDS.FindCacheEntryAtTime(
                                                            curTime, smallestZoom);
                
                // With no entry, curTime does not move, so the loop keeps waiting for the entry to
                // appear; this loop has no stall limit.
                if (theCacheEntry != null)
                {
                    // Every event in each entry is added whole; none is trimmed to StartTime or
                    // EndTime.
                    if (null != theCacheEntry.EventList)
                    foreach (EventOccurrence eo in theCacheEntry.EventList)
                    {
                        returnValue.Add(eo);
                    }
                    curTime = theCacheEntry.T2;
                }
                Thread.Sleep(1);
            }

            return returnValue;
        }
        
        /// <summary>
        /// Loads the range, then fetches its events with one GetEvents call instead of walking
        /// cache entries; the out argument replaces the list created just before.
        /// </summary>
        public EventOccuranceList RetrieveEvents()
        {
            ChannelDataSource myInputCDS = Channel.ChannelDataSource;
            int smallestZoom = myInputCDS.FindSmallestZoom();

            myInputCDS.LoadData(Channel, StartTime, EndTime, smallestZoom);
            Thread.Sleep(1);

            EventOccuranceList returnValue = new EventOccuranceList();
            myInputCDS.GetEvents(StartTime, EndTime, smallestZoom, out returnValue);

            return returnValue;
        }
    }
  
}

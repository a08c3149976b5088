using System.Collections;
using System.Collections.Generic;

namespace DF
{
    /// <summary>
    /// Occurrences kept in ascending start time, with touching or overlapping occurrences of the
    /// same definition merged into one.
    /// </summary>
    public class TimeSortedEventOccuranceList : IEnumerable<EventOccurrence>
    {
        private object listSync = new object();
        private EventOccuranceList mEventList = new EventOccuranceList();

        public void Add(ref EventOccurrence inEo)
        {
            EventOccurrence merged = MergeOrInsert(inEo);
            if (merged != null)
            {
                // The ref argument is replaced with the surviving merged occurrence.
                inEo = merged;  // Handy for the calling routine to have as a reference
                return; // This returns without an "add" so our counter stays the same.
            }
            // Counted only for a real insert; merges leave the count unchanged.
            inEo.ED.OccurrenceCount++;
        }

        /// <summary>
        /// Same placement and merge rules as Add, but inserted occurrences do not increment
        /// OccurrenceCount.
        /// </summary>
        public void AddList(TimeSortedEventOccuranceList inList)
        {
            foreach (EventOccurrence inEo in inList)
                MergeOrInsert(inEo);
        }

        /// <summary>
        /// Merges the occurrence into the one of its definition that it overlaps or touches and
        /// returns that one, or inserts it in start-time order and returns null.
        /// </summary>
        private EventOccurrence MergeOrInsert(EventOccurrence inEo)
        {
            int i = mEventList.Count - 1;  // Notice that this loop may take i down to -1
            Utilities.SampleTime sorted = inEo.Time;
            // The scan tests index 0 too, so an item earlier than the first element leaves i at -1.
            // When i is -1 (including an empty list), the item is inserted at 0 unless it merges
            // into the first element below.
            while ((i >= 0) && (mEventList[i].Time > sorted))
                i--;
            // An item that reaches the next occurrence of its definition is merged into that one.
            if ((i + 1 < mEventList.Count) && (mEventList[i + 1].ED == inEo.ED) && (inEo.Overlaps(mEventList[i + 1]) || inEo.Touches(mEventList[i + 1])))
                i++;
            // (i) is the index of the last element that doesn't follow our new item in time
            // So... I should be in slot (i+1)
            // Make sure that we're not in need of consolodating the event
            // Is there a point in the list before us AND are we the same type of listing AND do we overlap
            if ((i >= 0) && (mEventList[i].ED == inEo.ED))
            {
                if (inEo.Overlaps(mEventList[i]) || inEo.Touches(mEventList[i]))
                {
                    // Example: existing [10,12) and new [11,15) give Time 10 and Duration 5,
                    // covering [10,15).
                    Utilities.SampleTime thisStopTime = inEo.Time + inEo.Duration;
                    Utilities.SampleTime prevEOStopTime = mEventList[i].Time + mEventList[i].Duration;
                    mEventList[i].Time = Utilities.SampleTime.Min(mEventList[i].Time, inEo.Time);
                    if (thisStopTime > prevEOStopTime)
                        mEventList[i].Duration = thisStopTime - mEventList[i].Time;
                    else
                        mEventList[i].Duration = prevEOStopTime - mEventList[i].Time;
                    mEventList[i].ED.HasDuration = true;
                    return mEventList[i];
                }
            }
            mEventList.Insert(i + 1, inEo);
            return null;
        }

        public void RemoveAt(int i)
        {
            mEventList.RemoveAt(i);
        }

        public void Remove(EventOccurrence inEO)
        {
            mEventList.Remove(inEO);
        }
        #region IEnumerable Members

        public IEnumerator<EventOccurrence> GetEnumerator()
        {
            return mEventList.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        public int Count => mEventList.Count;

        public EventOccurrence this[int idx] => mEventList[idx];
    }
}

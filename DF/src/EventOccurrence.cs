/*
 * Records one detected event as a start time, a duration and a sample value tied to its
 * definition. It also provides the interval tests that TimeSortedEventOccuranceList uses to merge
 * occurrences. Each instance takes the next number from a static counter shared by both
 * constructors. CopyEvents merges one cache entry's events into another while holding both
 * entries' locks.
 */
using System.Collections.Generic;

namespace DF
{
    public class EventOccurrence
    {
        /// <summary>
        /// Shared across all occurrences; the post-increment gives the first one 0 and each later
        /// one the next value.
        /// </summary>
        private static long smSeqNum = 0;
        private long mSequenceNum;
        private EventDefinition mED;
        private Utilities.SampleTime mTime;
        private Utilities.SampleTime mDuration;
        private object mValue;

        private EventOccurrence()
        {
        }

        public EventOccurrence(EventDefinition inED, Utilities.SampleTime inTime, object inValue)
        {
            SequenceNum = smSeqNum++;
            ED = inED;
            Time = inTime;
            // A single-sample occurrence lasts one sample.
            Duration = Utilities.SampleTime.One;
            Value = inValue;
        }

        public EventOccurrence(EventDefinition inED, Utilities.SampleTime inTime, Utilities.SampleTime inDuration, object inValue)
        {
            SequenceNum = smSeqNum++;
            ED = inED;
            Time = inTime;
            Duration = inDuration;
            Value = inValue;
        }

        public long SequenceNum { get => mSequenceNum; set => mSequenceNum = value; }
        public EventDefinition ED { get => mED; set => mED = value; }
        public Utilities.SampleTime Time { get => mTime; set => mTime = value; }
        public Utilities.SampleTime Duration { get => mDuration; set => mDuration = value; }
        public object Value { get => mValue; set => mValue = value; }

        public override string ToString()
        {
            return "Event of type " + ED + " at " + Time + " for duration " + Duration;
        }

        /// <summary>
        /// Treats each occurrence as the half-open span from Time up to Time + Duration. For one at
        /// 5 lasting 3 (covering 5, 6 and 7) and one at 8, the first test fails because 8 is not
        /// greater than 8, so they don't overlap.
        /// </summary>
        public bool Overlaps(EventOccurrence otherEO)
        {
            Utilities.SampleTime startTime = Time;
            Utilities.SampleTime otherStartTime = otherEO.Time;
            Utilities.SampleTime stopTime = Time + Duration;
            Utilities.SampleTime otherStopTime = otherEO.Time + otherEO.Duration;

            return ((startTime <= otherStartTime && stopTime > otherStartTime) || (startTime > otherStartTime && startTime < otherStopTime));
        }

        /// <summary>
        /// True when one span ends exactly where the other starts, in either order. In the Overlaps
        /// example, 5 + 3 equals 8, so the two touch, and MergeOrInsert treats that like an
        /// overlap.
        /// </summary>
        public bool Touches(EventOccurrence otherEO)
        {
            Utilities.SampleTime startTime = Time;
            Utilities.SampleTime otherStartTime = otherEO.Time;
            Utilities.SampleTime stopTime = Time + Duration;
            Utilities.SampleTime otherStopTime = otherEO.Time + otherEO.Duration;

            return (stopTime == otherStartTime || otherStopTime == startTime);
        }

        public static void CopyEvents(SignalCache.CacheEntry ceTarget, SignalCache.CacheEntry ceSource)
        {
            // Takes the writer lock on the target before the reader lock on the source and
            // releases them in reverse order, waiting up to int.MaxValue milliseconds for each.
            ceTarget.EventRWLock.AcquireWriterLock(int.MaxValue);
            ceSource.EventRWLock.AcquireReaderLock(int.MaxValue);
            if (ceSource.EventList != null)
            {
                if (ceTarget.EventList == null)
                    ceTarget.EventList = new TimeSortedEventOccuranceList();
                // Merging through AddList leaves the definitions' OccurrenceCount unchanged,
                // unlike Add.
                ceTarget.EventList.AddList(ceSource.EventList);
            }
            // Each boundary status is copied only when the two entries share that boundary time.
            if (ceTarget.T1 == ceSource.T1)
                ceTarget.StartingEventStatus = ceSource.StartingEventStatus;
            if (ceTarget.T2 == ceSource.T2)
                ceTarget.EndingEventStatus = ceSource.EndingEventStatus;
            ceSource.EventRWLock.ReleaseReaderLock();
            ceTarget.EventRWLock.ReleaseWriterLock();
        }

    }

    /// <summary>
    /// A plain list used as the backing store of TimeSortedEventOccuranceList.
    /// </summary>
    public class EventOccuranceList : List<EventOccurrence>
    {
    }
}

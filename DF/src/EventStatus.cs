/*
 * Tracks per-definition signal state: last start and stop times plus two bit sets. Each slot is
 * indexed by a definition's position in the controller's EDList, and the arrays are sized to that
 * list's count at construction.
 */
using System.Collections;

namespace DF
{
    public class EventStatus
    {
        private Utilities.SampleTime[] mLastEventTimeStart;
        private Utilities.SampleTime[] mLastEventTimeStop;
        private BitArray mEventHasBeenSignaled;
        private BitArray mEventIsSignaled;

        public EventStatus()
        {
            int listSize = DFController.Get().EDList.Count;
            LastEventTimeStart = new Utilities.SampleTime[listSize];
            LastEventTimeStop = new Utilities.SampleTime[listSize];
            EventHasBeenSignaled = new BitArray(listSize);
            EventIsSignaled = new BitArray(listSize);
        }

        public EventStatus(EventStatus inStartEventStatus)
        {
            int listSize = DFController.Get().EDList.Count;
            // Clones carry over the times and the has-been-signaled bits as new arrays, while the
            // is-signaled bits start all false. The cloned arrays keep the source's length even if
            // EDList has since changed size.
            LastEventTimeStart = (Utilities.SampleTime[])inStartEventStatus.LastEventTimeStart.Clone();
            LastEventTimeStop = (Utilities.SampleTime[])inStartEventStatus.LastEventTimeStop.Clone();
            EventHasBeenSignaled = (BitArray)inStartEventStatus.EventHasBeenSignaled.Clone();
            EventIsSignaled = new BitArray(listSize);
        }

        public static int GetDefinitionIndex(DF.EventDefinition inDef)
        {
            // IndexOf matches with EventDefinition.Equals and returns -1 when nothing matches; a
            // BitArray accessor below then throws ArgumentOutOfRangeException.
            return DFController.Get().EDList.IndexOf(inDef);
        }

        public void SetIsSignaled(EventDefinition inDef, bool isSignaled)
        {
            EventIsSignaled[GetDefinitionIndex(inDef)] = isSignaled;
        }

        public bool GetIsSignaled(EventDefinition inDef)
        {
            return EventIsSignaled[GetDefinitionIndex(inDef)];
        }

        /// <summary>
        /// Only sets the bit and never clears it, and the copy constructor carries it forward.
        /// </summary>
        public void SetHasBeenSignaled(EventDefinition inDef)
        {
            EventHasBeenSignaled[GetDefinitionIndex(inDef)] = true;
        }

        public Utilities.SampleTime[] LastEventTimeStart { get => mLastEventTimeStart; set => mLastEventTimeStart = value; }
        public Utilities.SampleTime[] LastEventTimeStop { get => mLastEventTimeStop; set => mLastEventTimeStop = value; }
        public BitArray EventHasBeenSignaled { get => mEventHasBeenSignaled; set => mEventHasBeenSignaled = value; }
        public BitArray EventIsSignaled { get => mEventIsSignaled; set => mEventIsSignaled = value; }
    }
}

/*
 * Holds one chunk's events: a count and the occurrence records themselves.
 */
using System.Collections.Generic;

namespace DF.HPFInterface
{
    public class EventDataChunk
    {
        public long NumberOfEvents;

        public List<EventOccurrenceData> Events = new List<EventOccurrenceData>();
    }
}

using System;
using System.Runtime.InteropServices;

namespace DF.HPFInterface
{
    /// <summary>
    /// Fixed-size record of one event occurrence as stored in an event chunk. The definition is
    /// kept as its index in the controller's definition list (the ClassID written with it).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EventOccurrenceData
    {
        public long EventTime;
        public long Duration;
        public int ClassID;
        public int channelIndex;
        public float Value;

        public void CreateFromEO(EventOccurrence eo)
        {
            EventTime = eo.Time;
            Duration = eo.Duration;
            ClassID = EventStatus.GetDefinitionIndex(eo.ED);
            Value = (eo.Value is IConvertible) ? Convert.ToSingle(eo.Value) : 0f;
        }

        public EventOccurrence CreateEO()
        {
            EventDefinitionList edl = DFController.Get().EDList;
            EventDefinition ed = (ClassID >= 0 && ClassID < edl.Count) ? edl[ClassID] : null;
            return new EventOccurrence(ed, new Utilities.SampleTime(EventTime), new Utilities.SampleTime(Duration), Value);
        }
    }
}

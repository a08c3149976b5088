using System.IO.MemoryMappedFiles;
using DF.SignalCache;
using Utilities;

namespace DF.HPFInterface
{
    /// <summary>
    /// A span of time (inT..outT) being gathered for logging: one memory-mapped buffer per
    /// channel, the events seen there and the parts of the span already filled.
    /// </summary>
    public class DataSeg
    {
        public static int InstanceNumber;

        public SampleTime inT;

        public SampleTime outT;

        public MemoryMappedFile[] DataMap;

        public int[] DataMapLengths;

        public EventOccuranceList[] Events;

        public TimeSpanLoaded[] TimeSpans;
    }
}

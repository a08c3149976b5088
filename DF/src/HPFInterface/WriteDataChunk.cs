namespace DF.HPFInterface
{
    /// <summary>
    /// One block of samples (all channels, InTime..OutTime) and its events, queued for the
    /// writer. A value type: the file manager tests SyncRoot for null before the first one is
    /// built.
    /// </summary>
    public struct WriteDataChunk
    {
        public long InTime;

        public long OutTime;

        public ChannelDataType DataType;

        public DataChunk[] DataChunks;

        public EventDataChunk[] EventChunks;

        public bool LogTheseChunks;

        public object SyncRoot;
    }
}

/*
 * Ties a signal cache data descriptor to a channel index, sample byte size and log flag.
 */
namespace DF.HPFInterface
{
	public struct DataChunk
	{
		public DF.SignalCache.DataDescriptor Descriptor;

		public int ChannelIndex;

		public int SampleSizeInBytes;

		public bool LogThisChunk;
	}
}

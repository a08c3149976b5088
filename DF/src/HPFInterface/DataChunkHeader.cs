/*
 * Data chunk header: shared GenericHeader, group ID, start index, channel count and per-channel
 * descriptors.
 */
namespace DF.HPFInterface
{
	public struct DataChunkHeader
	{
		public GenericHeader GenericHeader;

		public int GroupId;

		public long DataStartIndex;

		public int ChannelCount;

		public ChannelDescriptor[] ChannelDescriptors;

		public long Position;
	}
}

/*
 * One index entry: start index, per-channel sample length, chunk and group IDs, file offset.
 */
namespace DF.HPFInterface
{
	public struct IndexDescriptor
	{
		public long DataStartIndex;

		public long PerChannelDataLengthInSamples;

		public long ChunkId;

		public long GroupId;

		public long FileOffset;
	}
}

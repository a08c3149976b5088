/*
 * Chunk ID and size, held as the first field of file, index and data chunk headers.
 */
namespace DF.HPFInterface
{
	public struct GenericHeader
	{
		public long ChunkId;

		public long ChunkSize;
	}
}

/*
 * Index chunk: a GenericHeader, an IndexCount and the list of index descriptors.
 */
namespace DF.HPFInterface
{
	public struct IndexChunk
	{
		public GenericHeader GenericHeader;

		public long IndexCount;

		public IndexDescriptorList IndexDescriptors;
	}
}

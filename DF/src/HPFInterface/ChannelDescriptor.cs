/*
 * Offset and length pair for one channel in a data chunk header's descriptor array.
 */
namespace DF.HPFInterface
{
	public struct ChannelDescriptor
	{
		public int offset;

		public int length;
	}
}

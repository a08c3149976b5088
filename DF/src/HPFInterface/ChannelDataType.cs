/*
 * Sample data types 0 to 5, with Int16 first as the zero default.
 */
namespace DF.HPFInterface
{
	public enum ChannelDataType : int
	{
		Int16,
		Uint16,
		Int32,
		Float,
		Double,
		BT
	}
}

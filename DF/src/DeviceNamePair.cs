/*
 * Pairs a device Name with a FriendlyName, both public string fields.
 */
namespace DF
{
	public struct DeviceNamePair
	{
		public string Name;

		public string FriendlyName;
	}
}

/*
 * Input channel wiring: Differential is 0 and so the default; SingleEnded is 1.
 */
namespace DF
{
	public enum EDFInputChannelType : int
	{
		Differential,
		SingleEnded
	}
}

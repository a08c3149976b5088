/*
 * Capture states as int values 0 to 5, with NotReady as the zero default.
 */
namespace DF
{
	public enum CaptureState : int
	{
		NotReady,
		Stopped,
		Previewing,
		Pending,
		Running,
		Paused
	}
}

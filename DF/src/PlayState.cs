/*
 * Playback states 0 to 3; Paused is 2 here, unlike CaptureState where it is 5.
 */
namespace DF
{
	public enum PlayState : int
	{
		NotReady,
		Stopped,
		Paused,
		Running
	}
}

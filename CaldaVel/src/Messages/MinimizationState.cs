namespace CaldaVel.Messages
{
	/// <summary>
	/// Sent through the messenger when the main window goes to the tray (true) or comes back.
	/// </summary>
	public class MinimizationState
	{
		public bool Minimize { get; set; }
	}
}

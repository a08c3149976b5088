namespace CaldaVel
{
	using System.Windows;

	/// <summary>
	/// The application entry point.
	/// </summary>
	public partial class App : Application
	{
	}
}

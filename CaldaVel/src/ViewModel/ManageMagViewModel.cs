namespace CaldaVel.ViewModel
{
	using GalaSoft.MvvmLight;
/// <summary>
/// View model of the magnetometer management page, whose only action (back to the home page) is
/// its own code-behind.
/// </summary>
public class ManageMagViewModel : ViewModelBase
	{
	}
}

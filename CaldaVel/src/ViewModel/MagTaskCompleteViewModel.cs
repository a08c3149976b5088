namespace CaldaVel.ViewModel
{
	using GalaSoft.MvvmLight;
	using ZenveRen.Sessions;
/// <summary>
/// View model for the collection-complete page. Once every session has passed, it offers once to
/// save the calibration file (magnetometer samples and accelerometer offsets) that the orientation
/// filter is later started with.
/// </summary>
public class MagTaskCompleteViewModel : ViewModelBase
	{
		public MagTaskCompleteViewModel()
		{
			SessionManager sessions = Instances.SessionInstance.Get();
			if (sessions.SessionsSaved || sessions.SessionsCompleted < sessions.TotalSessions)
				return;

			sessions.SessionsSaved = new FileManagement(sessions, Instances.SdkInstance.Get()).Save();
		}
	}
}

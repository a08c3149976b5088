namespace CaldaVel.ViewModel
{
	using System.Threading;
	using System.Windows.Controls;
	using GalaSoft.MvvmLight;
	using ZenveRen.Scripting;
	using ZenveRen.Sessions;
/// <summary>
/// View model for the orientation filter page: starts the server's orientation filter with the
/// calibration file chosen on the home page and opens the quaternion stream, which runs until the
/// program ends.
/// </summary>
public class OfInitViewModel : ViewModelBase
	{
		private UserControl mCtrl;

		private StartMasterConnection mMaster;

		public void SetupCtrl(UserControl ctrl)
		{
			mCtrl = ctrl;
			var session = (OfSession)Instances.SessionInstance.Get().TaskList["OfSession"];
			mMaster = new StartMasterConnection(Instances.SdkInstance.Get(), session);

			// The setup commands take about a second, so they run off the UI thread.
			new Thread(() => mMaster.Start(session.Path)) { IsBackground = true }.Start();
		}
	}
}

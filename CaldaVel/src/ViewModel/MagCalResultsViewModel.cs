namespace CaldaVel.ViewModel
{
	using System;
	using System.Collections.ObjectModel;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using CaldaVel.Pages;
	using GalaSoft.MvvmLight;
	using ZenveRen.Scripting;
	using ZenveRen.Sessions;
/// <summary>
/// View model for the magnetometer results page. Records the motion units one after the other
/// (CalibrateMag), shows each one's scores on the page and keeps its samples in the session for
/// the calibration file. Redo records the same sensor again; Next goes on to the following one and,
/// after the last, marks the session passed.
/// </summary>
public class MagCalResultsViewModel : ViewModelBase
	{
		/// <summary>
		/// Largest fit error, in percent of the field strength, shown as a good fit.
		/// </summary>
		private const double MaxFitError = 5.0;

		/// <summary>
		/// Smallest coverage of the sphere, in percent, shown as enough.
		/// </summary>
		private const double MinDataSpread = 50.0;

		private MagCalibrationResultsCtrl mCtrl;

		private MagCalSession mSession;

		/// <summary>
		/// Position of the sensor being calibrated in the session's sensor list.
		/// </summary>
		private int mPosition;

		private string mAccuracy, mCalibrationAccuracyMsg, mSpread, mSpreadMsg, mInterference, mInterferenceMsg, mOutlier, mOutlierMsg;

		/// <summary>
		/// The session's motion units, as the page's list shows them.
		/// </summary>
		public ObservableCollection<string> Sensors { get; } = new ObservableCollection<string>();

		public int Position { get { return mPosition; } private set { Set(ref mPosition, value); } }

		public string Accuracy { get { return mAccuracy; } private set { Set(ref mAccuracy, value); } }

		public string CalibrationAccuracyMsg { get { return mCalibrationAccuracyMsg; } private set { Set(ref mCalibrationAccuracyMsg, value); } }

		public string Spread { get { return mSpread; } private set { Set(ref mSpread, value); } }

		public string SpreadMsg { get { return mSpreadMsg; } private set { Set(ref mSpreadMsg, value); } }

		public string Interference { get { return mInterference; } private set { Set(ref mInterference, value); } }

		public string InterferenceMsg { get { return mInterferenceMsg; } private set { Set(ref mInterferenceMsg, value); } }

		public string Outlier { get { return mOutlier; } private set { Set(ref mOutlier, value); } }

		public string OutlierMsg { get { return mOutlierMsg; } private set { Set(ref mOutlierMsg, value); } }

		/// <summary>
		/// Ties the view model to its page and starts recording the first sensor.
		/// </summary>
		public void SetupCtrl(UserControl ctrl)
		{
			mCtrl = (MagCalibrationResultsCtrl)ctrl;
			mSession = (MagCalSession)Instances.SessionInstance.Get().TaskList["MagCalSession"];

			foreach (int sensor in mSession.SensorsInSessionIdx)
				Sensors.Add("Sensor" + (sensor + 1));

			mCtrl.MagCollectionResultsHome.Click += (s, e) => ShowPage(new HomePageCtrl());
			mCtrl.MagCollectionResultsRedo.Click += (s, e) => RunCalibration();
			mCtrl.MagCollectionResultsNext.Click += (s, e) => Next();

			RunCalibration();
		}

		/// <summary>
		/// Records the current sensor on a background thread, as CalibrateMag blocks for the whole
		/// recording.
		/// </summary>
		private void RunCalibration()
		{
			if (mPosition >= mSession.SensorsInSessionIdx.Count)
				return;

			int sensor = mSession.SensorsInSessionIdx[mPosition];
			SetButtons(false);

			new Thread(() =>
			{
				new CalibrateMag(Instances.SdkInstance.Get(), mSession).RunCalibration(sensor);
				Instances.SdkInstance.Get().GetMagData(ref mSession.MeasurementGroup[sensor], sensor);
				mCtrl.Dispatcher.Invoke(new Action(ShowResults));
			}) { IsBackground = true }.Start();
		}

		private void ShowResults()
		{
			double fitError = mSession.FitGoodness[mPosition];
			double spread = mSession.DataSpread[mPosition];
			double spikes = mSession.SpikeCount[mPosition];
			bool outliers = mSession.OutlierDetected[mPosition];

			Accuracy = fitError.ToString("F1") + " %";
			CalibrationAccuracyMsg = fitError <= MaxFitError ? "Good fit." : "Poor fit, please redo the calibration.";
			Spread = spread.ToString("F0") + " %";
			SpreadMsg = spread >= MinDataSpread ? "Good coverage." : "Turn the sensor through more orientations.";
			Interference = spikes.ToString("F0");
			InterferenceMsg = spikes == 0 ? "No interference." : "Magnetic interference, move away from metal.";
			Outlier = outliers ? "Yes" : "No";
			OutlierMsg = outliers ? "Outliers found." : "No outliers.";

			SetButtons(true);
		}

		private void Next()
		{
			Position++;
			if (mPosition < mSession.SensorsInSessionIdx.Count)
			{
				RunCalibration();
				return;
			}

			mSession.Passed = true;
			ShowPage(new CollectionCompleteCtrl());
		}

		private void SetButtons(bool enabled)
		{
			mCtrl.MagCollectionResultsHome.IsEnabled = enabled;
			mCtrl.MagCollectionResultsRedo.IsEnabled = enabled;
			mCtrl.MagCollectionResultsNext.IsEnabled = enabled;
		}

		private void ShowPage(UserControl page)
		{
			(Window.GetWindow(mCtrl) as MainWindow).pageTransitionControl.ShowPage(page);
		}
	}
}

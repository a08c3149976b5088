namespace CaldaVel.ViewModel
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using CaldaVel;
	using ZenveRen;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Command;
/// <summary>
/// Supplies text and commands for the magnetometer calibration instruction page.
/// </summary>
internal class MagCalInstructionsViewModel : ViewModelBase
	{
		private RelayCommand mOpenHyperlinkCommand;
		/// <summary>
		/// Fills in our # of sensors text.
		/// </summary>
		public string NumSensors
		{
			get
			{
				// Only motion units are counted. Zero sensors gives the plural text "0
				// IM sensor."
				int size = Instances.SdkInstance.Get()
					.Sensors.Count(x => x == SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU);
				return "Calibrating " + size + " IM sensor" + (size > 1 ? "s" : "") + ".";
			}

			// The setter stores nothing; it only raises a notification so bindings read the
			// computed value again.
			set
			{
				if (string.Equals(NumSensors, value, StringComparison.Ordinal))
				{
					return;
				}
					
				RaisePropertyChanged("NumSensors");
			}
		}

		/// <summary>
		/// Gets the command to open our Magnetometer Calibration Url.
		/// </summary>
		public RelayCommand OpenHyperlinkCommand
		{
			get { return mOpenHyperlinkCommand; }
			private set
			{
				if (mOpenHyperlinkCommand == value)
				{
					return;
				}

				mOpenHyperlinkCommand = value;
				RaisePropertyChanged("OpenHyperlinkCommand");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MagCalInstructionsViewModel"/> class.
		/// </summary>
		public MagCalInstructionsViewModel()
		{
			OpenHyperlinkCommand = new RelayCommand(OpenHyperlink);
		}

		/// <summary>
		/// Opens our url and send the user to the Mag Cal site.
		/// </summary>
		private void OpenHyperlink()
		{
			// Process.Start hands the URL to the system's default handler.
			Process.Start("http://portal.example/ImSensorCalibration.htm");
		}
	}
}

/*
 * Holds the home page's three calibration steps and the image path, title and description shown
 * for the selected step. Setting CurrentCalibSensor stores the index through a private property
 * and then calls LoadPage, which maps index 0, 1 or 2 to fixed texts. The constructor calls
 * LoadPage once, so step 0 is displayed before anything is selected. Each property raises a change
 * notification only when its value actually differs.
 */
namespace CaldaVel.ViewModel
{
	using System;
	using System.Collections.ObjectModel;
	using CaldaVel.ControlObjects;
	using ZenveRen;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Command;
public class HomePageViewModel : ViewModelBase
	{
		private ObservableCollection<EquipmentItem> mCompletedSensors;

		/// <summary>
		/// Intializes list of sensors, default instructions.
		/// </summary>
		public HomePageViewModel()
		{

			CompletedSensors = new ObservableCollection<EquipmentItem>();
			// Each item's CampaignName is its position in this list as text, "0" to "2".
			CompletedSensors.Add(new EquipmentItem { Name = " Magnetometer Calibration ", CampaignName = "0" });
			CompletedSensors.Add(new EquipmentItem { Name = " Accelerometer Calibration ", CampaignName = "1" });
			CompletedSensors.Add(new EquipmentItem { Name = " Initialize Orientation Filter ", CampaignName = "2" });

			// mCalibSensor is still 0 at this point, so the magnetometer image and texts are
			// loaded first.
			LoadPage(); //Default
		}

		public ObservableCollection<EquipmentItem> CompletedSensors
		{
			get { return mCompletedSensors; }
			set
			{
				if (mCompletedSensors == value)
				{
					return;
				}

				mCompletedSensors = value;
				RaisePropertyChanged("CompletedSensors");
			}
		}

		private string mImageLocation;

		public string ImageLocation
		{
			get { return mImageLocation; }
			set
			{
				if (string.Equals(mImageLocation, value, StringComparison.Ordinal))
				{
					return;
				}

				mImageLocation = value;
				RaisePropertyChanged("ImageLocation");
			}
		}

		private string mActiveTitle;

		public string ActiveTitle
		{
			get { return mActiveTitle; }
			set
			{
				if (string.Equals(mActiveTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				mActiveTitle = value;
				RaisePropertyChanged("ActiveTitle");
			}
		}

		private string mActiveDescription;

		public string ActiveDescription
		{
			get { return mActiveDescription; }
			set
			{
				if (string.Equals(mActiveDescription, value, StringComparison.Ordinal))
				{
					return;
				}

				mActiveDescription = value;
				RaisePropertyChanged("ActiveDescription");
			}
		}

		/// <summary>
		/// Gets the current sensor we are calibrating.
		/// </summary>
		private int mCalibSensor;
		private int mCurrentCalibSensor
		{
			get { return mCalibSensor; }
			set
			{
				if (mCalibSensor == value)
				{
					return;
				}
					
				mCalibSensor = value;
				// Notifications are raised under both the public and the private name, so a
				// binding to either one refreshes.
				RaisePropertyChanged("CurrentCalibSensor");
				RaisePropertyChanged("mCurrentCalibSensor");
			}
		}

		/// <summary>
		/// Gets or sets the current calibration page we are on.
		/// </summary>
		public int CurrentCalibSensor
		{
			get { return mCurrentCalibSensor; }
			set
			{
				// The comparison goes through the getter, so setting the same index again neither
				// reloads the page nor notifies.
				if (CurrentCalibSensor == value)
				{
					return;
				}
					
				mCurrentCalibSensor = value;
				LoadPage();

				RaisePropertyChanged("CurrentCalibSensor");
			}
		}

		public void LoadPage()
		{
			// An index outside 0 to 2 matches no case, so the previous image, title and
			// description stay on screen.
			switch (mCurrentCalibSensor)
			{
				case 0: //Magnetometer
					ImageLocation = "../Resources/magCal.png";
					ActiveTitle = "Perform magnetometer calibration";
					ActiveDescription = "Compensate for sources of magnetic distortion";
					break;
				case 1:
					ImageLocation = "../Resources/accCal.png";
					ActiveTitle = "Perform accelerometer calibration";
					ActiveDescription = "Calculate and calibrate accelerometer offsets";
					break;
				case 2:
					// Step 2 reuses the magnetometer image.
					ImageLocation = "../Resources/magCal.png";
					ActiveTitle = "Initialize and set up Orientation Filter";
					ActiveDescription = "Open a master stream for orientation data. Sensors will begin streaming continuously until this utility is closed. This section will guide the user through the convergence process. The app can then be minimized to save resources. ";
					break;
			}
		}
	}
}

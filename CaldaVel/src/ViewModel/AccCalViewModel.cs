namespace CaldaVel.ViewModel
{
	using System.Collections.ObjectModel;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Threading.Tasks;
	using System.Windows.Controls;
	using System.Windows.Media;
	using CaldaVel;
	using CaldaVel.Pages;
	using ZenveRen;
	using ZenveRen.Events;
	using ZenveRen.Scripting;
	using ZenveRen.Sessions;
	using GalaSoft.MvvmLight;
	using GalaSoft.MvvmLight.Command;
	using GalaSoft.MvvmLight.Messaging;
	using OxyPlot;
	using OxyPlot.Series;
	using OxyPlot.Wpf;
	using System.Windows.Forms;
	using UserControl = System.Windows.Controls.UserControl;
	using LineSeries = OxyPlot.Series.LineSeries;
/// <summary>
/// View model for the accelerometer calibration page. SetupCtrl must be called before Start,
/// because the finish handler dispatches through the stored control and casts its window to
/// MainWindow.
/// </summary>
public class AccCalViewModel : ViewModelBase
	{
		/// <summary>
		/// Our accelerometer calibration transaction as defined in the SDK.
		/// </summary>
		private CalibrateAcc mCalacc;

		/// <summary>
		/// The thread that runs our accelerometer calibration.
		/// </summary>
		public Thread AccCalThread;

		/// <summary>
		/// An instance of our accelerometer "UserControl" that should be set prior to 
		/// any of the associated commands being called.
		/// </summary>
		private UserControl mCtrl;

		/// <summary>
		/// Our command to begin calibrating the sensors.
		/// </summary>
		private RelayCommand mStartCommand;

		/// <summary>
		/// Our progress bar value that represents the accelerometer progress.
		/// </summary>
		private int mProgressBarValue;

		/// <summary>
		/// Our accelerometer calibration status text box.
		/// </summary>
		private string mMessageText;

		/// <summary>
		/// Gets or sets our "Next" button visibility.
		/// </summary>
		private Visibility mButtonVisible;

		/// <summary>
		/// Gets or sets our our accelerometer graph visibility.
		/// </summary>
		private Visibility mPlotVisible;

		/// <summary>
		/// Gets or sets our sensorlist Visibility. It upon calibrating all sensors, 
		/// then the visibility will be turned to "Visible" while "Collapsed if not yet 
		/// all calibrated.
		/// </summary>
		private Visibility mSensorlistVisible;

		/// <summary>
		/// Gets or sets our XY plot with datapoints
		/// </summary>
		private PlotModel mMyModel;

		/// <summary>
		/// Creates our implementation of the accelerometer calibration by initializing
		/// our UI, and graph properties.
		/// </summary>
		public AccCalViewModel()
		{
			// The field initializer has already created a collection, so this replaces it before
			// any binding can see it; assigning the field directly raises no change notification.
			mlistPeriods = new ObservableCollection<SensorList>();
			StartCommand = new RelayCommand(Start);

			// The plot model has to exist before SetupModel, which writes legend settings onto
			// MyModel.
			MyModel = new PlotModel { Title = "Accelerometer DATA" };
			SetupModel();
			// The series order matters: PlotData writes X to Series[0], Y to Series[1] and Z to
			// Series[2] by position.
			var s1 = new LineSeries
			{
				StrokeThickness = 2, 
				MarkerSize = 3, 
				MarkerStroke = Colors.Green.ToOxyColor(), 
				Title = "Acc X"
			};
			var s2 = new LineSeries
			{
				StrokeThickness = 2, 
				MarkerSize = 3, 
				MarkerStroke = Colors.Blue.ToOxyColor(), 
				Title = "Acc Y"
			};
			var s3 = new LineSeries
			{
				StrokeThickness = 2, 
				MarkerSize = 3, 
				MarkerStroke = Colors.Red.ToOxyColor(), 
				Title = "Acc Z"
			};

			// Adding in this order keeps each series at the index PlotData writes to.
			MyModel.Series.Add(s1);
			MyModel.Series.Add(s2);
			MyModel.Series.Add(s3);

			// Hide our graph until the calibration starts
			PlotVisible = Visibility.Collapsed;
			// The Next button is shown until Start runs, which collapses it and shows the plot and
			// sensor list.
			ButtonVisible = Visibility.Visible;
			SensorlistVisible = Visibility.Collapsed;

			// This throws if the session manager has no "AccCalSession" entry, because TaskList is
			// indexed directly.
			PopulateSensorList();
		}

		/// <summary>
		/// Populate the sensor list (ListPeriods).
		/// </summary>
		private void PopulateSensorList()
		{
			// Graphs each sensor
			foreach (int item in Instances.SessionInstance.Get().TaskList["AccCalSession"]
				.SensorsInSessionIdx)
			{
				// Display names are one-based while SensorIdx keeps the zero-based session index,
				// so index 0 shows as "Sensor1".
				listPeriods.Add(
					new SensorList { SensorName = "Sensor" + (item + 1), 
						SensorIdx = item });
			}

			// With no sensors, SelectedItem stays the default struct whose SensorIdx is 0, and
			// PlotData still reads buffer 0.
			if (mlistPeriods.Count > 0)
				SelectedItem = listPeriods[0];
		}

		/// <summary>
		/// Gets the command to begin calibrating our sensors.
		/// </summary>
		public RelayCommand StartCommand
		{
			get { return mStartCommand; }
			private set
			{
				if (mStartCommand == value)
				{
					return;
				}

				mStartCommand = value;
				RaisePropertyChanged("StartCommand");
			}
		}

		/// <summary>
		/// Gets the progress bar value that represents the accelerometer progress.
		/// </summary>
		public int ProgressBarValue
		{
			get { return mProgressBarValue; }
			set
			{
				if (mProgressBarValue == value)
				{
					return;
				}

				mProgressBarValue = value;
				RaisePropertyChanged("ProgressBarValue");
			}
		}

		/// <summary>
		/// Gets the status text box that represents the current 
		/// accelerometer calibration status.
		/// </summary>
		public string MessageText
		{
			get { return mMessageText; }
			set
			{
				// Ordinal comparison means only an exact text change raises a notification; null
				// to null is also treated as equal.
				if (string.Equals(mMessageText, value, StringComparison.Ordinal))
				{
					return;
				}

				mMessageText = value;
				RaisePropertyChanged("MessageText");
			}
		}

		/// <summary>
		/// Gets the visibility of our "Next" button.
		/// </summary>
		public Visibility ButtonVisible
		{
			get { return mButtonVisible; }
			private set
			{
				if (mButtonVisible == value)
				{
					return;
				}

				mButtonVisible = value;
				RaisePropertyChanged("ButtonVisible");
			}
		}

		/// <summary>
		/// Gets the visibility of our accelerometer graph.
		/// </summary>
		public Visibility PlotVisible
		{
			get { return mPlotVisible; }
			private set
			{
				if (mPlotVisible == value)
				{
					return;
				}

				mPlotVisible = value;
				RaisePropertyChanged("PlotVisible");
			}
		}

		/// <summary>
		/// Gets the visibility of our senorlist. The "Next", "Calibrate", and "Back"
		/// buttons will not be able to connect to the next window unless this 
		/// list is visible and populated.
		/// </summary>
		public Visibility SensorlistVisible
		{
			get { return mSensorlistVisible; }
			private set
			{
				if (mSensorlistVisible == value)
				{
					return;
				}

				mSensorlistVisible = value;
				RaisePropertyChanged("SensorlistVisible");
			}
		}

		/// <summary>
		/// Gets the properties associated with the plot for our X/Y value model.
		/// </summary>
		public PlotModel MyModel
		{
			get { return mMyModel; }
			private set
			{
				if (mMyModel == value)
				{
					return;
				}

				mMyModel = value;
				RaisePropertyChanged("MyModel");
			}
		}

		/// <summary>
		/// Gets or sets the backing store from which objects are contained. 
		/// It contains a list of all objects.
		/// </summary>
		public ObservableCollection<SensorList> listPeriods
		{
			get { return mlistPeriods; }
			set
			{
				// Compares against the current collection by reference, so assigning the same
				// instance raises no notification.
				if (listPeriods == value)
				{
					return;
				}

				mlistPeriods = value;
				RaisePropertyChanged("listPeriods");
			}
		}

		/// <summary>
		/// Gets or sets the backing store from which objects are contained. It contains a list
		/// of all the sensors added to our EquipmentSetup section.
		/// </summary>
		private ObservableCollection<SensorList> mlistPeriods = new ObservableCollection<SensorList>();

		/// <summary>
		/// Gets or sets the sensor whose data is shown in our accelerometer graph.
		/// </summary>
		public SensorList SelectedItem
		{
			get { return mSelectedItem; }
			set
			{
				// There is no equality check here, so every assignment raises a notification, even
				// one that repeats the value.
				mSelectedItem = value;
				RaisePropertyChanged("SelectedItem");
			}
		}

		/// <summary>
		/// Gets or sets our newly programmed SensorList properties. This current structure contains only
		/// the sensor name and index, but could be expaned to contain other information as needed for 
		/// further applications.
		/// </summary>
		public struct SensorList
		{
			/// <summary>
			/// Gets or sets the sensor name.
			/// </summary>
			public string SensorName { get; set; }

			/// <summary>
			/// Gets or sets the sensor id.
			/// </summary>
			public int SensorIdx { get; set; }
		}

		/// <summary>
		/// Gets our backing store in which the selected SensorList(s) exist.
		/// </summary>
		private SensorList mSelectedItem;

		/// <summary>
		/// Sets up our models for the plot.
		/// </summary>
		public void SetupModel()
		{
			// Called from the constructor right after MyModel is created; calling it earlier would
			// dereference a null model.
			MyModel.LegendTitle = "Legend";
			MyModel.LegendOrientation = LegendOrientation.Horizontal;
			MyModel.LegendPlacement = LegendPlacement.Outside;
			MyModel.LegendPosition = LegendPosition.TopRight;
			MyModel.LegendBackground = OxyColor.FromAColor(200, OxyColors.White);
			MyModel.LegendBorder = OxyColors.Black;
		}

		/// <summary>
		/// Runs the wizard instructions for our Acc Calibration and creates a new thread for the plot data.
		/// </summary>
		public void Start()
		{
			// Verify if sensors are connected
			if (!Instances.SdkInstance.Get().Connected)
			{
				// Returns before any subscription or thread is created, so a failed Start leaves
				// the page in its initial state.
				Messenger.Default.Send(new NotificationMessage(
					"Not connected, please click 'connect' in the menu options."));
				return;
			}

			// Send notification that Acc Cal has initiated
			Messenger.Default.Send(true);

			// Make our plot visible.
			ButtonVisible = Visibility.Collapsed;
			// The sensor list is only shown once calibration starts, so the plotted sensor can be
			// chosen only while data arrives.
			SensorlistVisible = Visibility.Visible;
			PlotVisible = Visibility.Visible;

			// Event handlers for sending data
			Instances.SdkInstance.Get().SendAccData += PlotData;

			// Reinstantiate our data collection
			Reset();

			// Subscribes our message property delegate
			SignUp();

			// Subscribes our property delegate
			RegisterWorkflowControl();

			// Create new thread to process the task list
			AccCalThread = new Thread(RunNextCalibration) { IsBackground = true };
			// As a background thread, an unfinished calibration does not keep the process alive
			// after the window closes.
			AccCalThread.Start();
		}

		/// <summary>
		/// Initializes the sensor collection and formats our accelerometer
		/// calibration sdk object.
		/// </summary>
		public void Reset()
		{
			// Grabs all sensors involved with our task
			SessionBase session = Instances.SessionInstance.Get().TaskList["AccCalSession"];

			// Acc calibration SDK object with our sensors
			mCalacc = new CalibrateAcc(Instances.SdkInstance.Get(), session);
		}

		/// <summary>
		/// Runs our accelerometer calibration using the accelerometer instance
		/// and sensor list to generate the proper wizard
		/// </summary>
		public void RunNextCalibration()
		{
			// Grabs all sensors involved with our task
			SessionBase tempSess = Instances.SessionInstance.Get().TaskList["AccCalSession"];

			// Application version/instruction set for our Acc calibration
			mCalacc.RunCalibration(0);

			// The session is marked passed whenever RunCalibration returns; nothing here checks
			// the calibration result.
			tempSess.Passed = true;
			Messenger.Default.Send(new CheckTaskFinished
			{
				TaskStatus = CheckTaskFinished.Status.FINISHED
			});
		}

		/// <summary>
		/// Stores the measurement data obtained during our Acc
		/// plot previously.
		/// </summary>
		void StoreRawData()
		{
			// Grabs all sensors involved with our task
			SessionBase tempSess = Instances.SessionInstance.Get().TaskList["AccCalSession"];
			foreach (int sensor in tempSess.SensorsInSessionIdx)
			{
				// Each sensor's samples are written in place into its MeasurementGroup slot,
				// indexed by the sensor's session index.
				Instances.SdkInstance.Get().GetAccData(ref tempSess.MeasurementGroup[sensor], sensor);
			}
		}

		/// <summary>
		/// Sets up our accelerometer UI.
		/// </summary>
		/// <param name="ctrl">
		/// The ctrl.
		/// </param>
		public void SetupCtrl(UserControl ctrl)
		{
			mCtrl = ctrl;
		}

		/// <summary>
		/// Signs up for our message toaster within our MainWindow.
		/// </summary>
		public void SignUp()
		{
			// Every Start registers again for this recipient, and nothing shown unregisters this
			// handler.
			Messenger.Default.Register<NotificationMessage>(this, (message) =>
			{
				MessageText = message.Notification;
			});
		}

		/// <summary>
		/// Registers our workflow control.
		/// </summary>
		public void RegisterWorkflowControl()
		{
			Messenger.Default.Register<CheckTaskFinished>(this, (progress) =>
			{
				CheckTaskFinished.Status status = progress.TaskStatus;

				if (status == CheckTaskFinished.Status.FINISHED)
				{
					// Stord Data in the MeasurementGroup variables of the Sessions
					StoreRawData();

					// The message can arrive on the calibration thread, so UI work is marshalled
					// through the control's dispatcher; Invoke blocks the sender until it
					// finishes.
					mCtrl.Dispatcher.Invoke(new MethodInvoker(() =>
					{
						// Enables/disables the take control of our mainwindow
						Window window = Window.GetWindow(mCtrl);
						((window as MainWindow))
							.Disconnect.IsEnabled = true;

						// we can show our page, using our page control
						((window as MainWindow))
							.pageTransitionControl
							.ShowPage(new CollectionCompleteCtrl());
					}));
					// Unregistering after the first Finished message keeps a later message from
					// storing data or switching pages a second time.
					Messenger.Default.Unregister<CheckTaskFinished>(this);
				}
			});
		}

		/// <summary>
		/// Plots the measurement data points as we are collecting data from the sensors.
		/// </summary>
		/// <param name="s">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		void PlotData(object s, SendMeasurementData e)
		{
			// A default SelectedItem gives index 0. An index missing from e.Buffer, or an empty
			// buffer, makes Last() throw.
			int index = SelectedItem.SensorIdx;

			// Use the measurement accumulatorLast measurement in our buffer
			Measurement<float> sample =
				new List<Measurement<float>>(e.Buffer[index]).Last();

			// Apply point to graph
			((MyModel.Series[0] as LineSeries).Points)
				.Add(new DataPoint(++count, sample.X));
			((MyModel.Series[1] as LineSeries).Points)
				.Add(new DataPoint(count, sample.Y));
			((MyModel.Series[2] as LineSeries).Points)
				.Add(new DataPoint(count, sample.Z));

			// Draw the graph
			MyModel.InvalidatePlot(true);

			// Re-event our SendAccData so we grab new data
			Instances.SdkInstance.Get().SendAccData -= PlotData;
			// The unsubscribe and resubscribe leave exactly one PlotData handler attached,
			// provided no extra copy was attached before.
			Instances.SdkInstance.Get().SendAccData += PlotData;
		}

		/// <summary>
		/// Count of the total data points in our accelerometer graph.
		/// </summary>
		public int count;
	}
}

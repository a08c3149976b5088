using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for ClassicImuConfig.xaml
    /// </summary>
    public partial class ClassicImuConfig : BaseConfigClass
    {

        /// <summary>
        /// These stay null if LoadConfigTable finds no matching row. LoadConfigTable never sets
        /// mag, so it stays null until SaveConfig runs.
        /// </summary>
        private int? acc;
        private int? gyro;
        private int? mag;
        private bool orientation;

        private InertialConfig inertialConfigControl;
        private EmgConfigScaleOnly emgConfig;

        private Border inertialBorderStyle = new Border();
        private Border emgBorderStyle = new Border();

        private int mSensorType;
        private int mSampleMode;
        public DataTable sensorOptions;
        
        public double[] yMins;
        public double[] yMaxs;

        public bool doingConfig;

        public ClassicImuConfig(int sampleMode, int type, DataTable options, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives,bool isBasic)
        {
            // Type and sample mode must be set before LoadConfigTable, because its query uses
            // them.
            mSensorType = type;
            mSampleMode = sampleMode;
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/ClassicImuConfig.xaml");
            sensorOptions = options;
            // Slot 0 is EMG, 1 is accelerometer, 2 is gyro and 3 is magnetometer, matching
            // ScaleChanged and UpdateYVals.
            yMins = new double[4];
            yMaxs = new double[4];
            LoadConfigTable();
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates,actives,isBasic);

            // Create the emd and inertial sub config classes
            emgConfig = new EmgConfigScaleOnly();
            emgBorderStyle.Background = FindResource(System.Windows.SystemColors.ControlBrushKey) as Brush;
            emgBorderStyle.Child = emgConfig;

            // This comes after LoadConfigTable so it gets the acc and gyro values read from the
            // table.
            inertialConfigControl = new InertialConfig(acc, gyro, mag, false,false);
            inertialBorderStyle.Background = FindResource(System.Windows.SystemColors.ControlBrushKey) as Brush;
            inertialBorderStyle.Child = inertialConfigControl;

            // Want to bump up units a bit
            emgBorderStyle.Margin = inertialBorderStyle.Margin = new Thickness(15, 5, 5, 5);

            if (isBasic)
            {
                emgConfig.Visibility = System.Windows.Visibility.Collapsed;
                inertialConfigControl.accInfoGrid.Visibility = inertialConfigControl.gyroInfoGrid.Visibility = inertialConfigControl.magInfoGrid.Visibility = Visibility.Collapsed;
            }

            // Add the subcontrols to the grid
            Grid.SetRow(emgBorderStyle, 1);
            Grid.SetColumn(emgBorderStyle, 1);
            configGrid.Children.Add(emgBorderStyle);

            Grid.SetRow(inertialBorderStyle, 2);
            Grid.SetColumn(inertialBorderStyle, 1);
            configGrid.Children.Add(inertialBorderStyle);

            // Setup handlers for when the usercontrol changes scales
            emgConfig.ScalesChanged += ScaleChanged;
            inertialConfigControl.ScalesChanged += ScaleChanged;
            inertialConfigControl.ConfigChanged += inertialConfigChanged;

        }

        private void ScaleChanged(object sender, EventArgs a)
        {
            // The EMG box is in thousandths. For example, an entered 5 is stored as 0.005.
            // UpdateYVals multiplies it back.
            yMins[0] = (emgConfig.YMin) / 1000;
            yMaxs[0] = (emgConfig.YMax) / 1000;
            yMins[1] = (inertialConfigControl.AccYMin);
            yMins[2] = (inertialConfigControl.GyroYMin);
            yMins[3] = (inertialConfigControl.MagYMin);
            yMaxs[1] = (inertialConfigControl.AccYMax);
            yMaxs[2] = (inertialConfigControl.GyroYMax);
            yMaxs[3] = (inertialConfigControl.MagYMax);
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        public int SamplingMode
        {
            set
            {
                mSampleMode = value;
            }
            get
            {
                return mSampleMode;
            }
        }

        public void LoadConfigTable()
        {
            // Parse the datatable for any sensors that match this type and sample mode
            DataRow[] rows = this.sensorOptions.Select("Type='" + mSensorType + "'" + " AND " + "SampleMode='" + this.mSampleMode + "'");

            // Ensure these get set to something
            if (rows.Length > 0)
            {
                DataRow row = rows[0];
                acc = Convert.ToInt16(row["A"]);
                gyro = Convert.ToInt16(row["G"]);
            }
        }

        /// <summary>
        /// Used when loaded from a save
        /// </summary>
        public override void UpdateYVals()
        {
            // This is the reverse of ScaleChanged. Setting YMax and YMin also fills the EMG text
            // boxes.
            emgConfig.YMax = yMaxs[0] * 1000;
            emgConfig.YMin = yMins[0] * 1000;
            inertialConfigControl.SetAccYScales(yMins[1], yMaxs[1]);
            inertialConfigControl.SetGyroYScales(yMins[2], yMaxs[2]);
            inertialConfigControl.SetMagYScales(yMins[3], yMaxs[3]);
        }

        /// <summary>
        /// Event handler for the config changed event
        /// </summary>
        public override event EventHandler ConfigChanged;

        /// <summary>
        /// Event handler for the scale config changes
        /// </summary>
        public override event EventHandler ScalesChanged;

        /// <summary>
        /// Saves which ranges are selected and notes which sampling mode
        /// I did for data parsing
        /// </summary>
        public void SaveConfig()
        {
            // Determine the sampling mode from the sensor options and the
            // state of the selected acc/gyro info
            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            // mag is read here but not used in the query below. Only A, G and Type choose the
            // sample mode.
            mag = inertialConfigControl.mag.mode;

            DataRow[] rows = this.sensorOptions.Select("A='" + acc + "' AND G = '" + gyro + "' AND Type='" + mSensorType + "'");

            // Ensure found
            if (rows.Length > 0)
            {
                DataRow row = rows[0];
                mSampleMode = Convert.ToInt16(row["SampleMode"]);
                // Raise event
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, false, false, false, false, false));
            }

            // Need to set scales here since parent may just resize scales
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));

        }

        #region eventhandlers
        private void EmgScaleTextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Handles when the configs are changed on the inertial config usercontrol
        /// </summary>
        private void inertialConfigChanged(object sender, EventArgs e)
        {
            SaveConfig();
        }

        /// <summary>
        /// Sets the scales in the ui
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public override void SetScales(double min, double max, int chan, string unit)
        {
            // A channel past the end is ignored. This only stores the values; UpdateYVals pushes
            // them to the sub-controls.
            if (yMaxs.Length <= chan)
                return;

            yMins[chan] = min;
            yMaxs[chan] = max;
        }

        #endregion
    }
}

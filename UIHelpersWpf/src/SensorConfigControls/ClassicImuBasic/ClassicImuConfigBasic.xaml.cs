/*
 * Maps a sensor's sample mode to accelerometer and gyroscope settings and back, using rows of a
 * shared options table. The constructor looks up the row for the given type and sample mode, seeds
 * an InertialConfigBasic child from it, and places that child in the grid. When the child reports
 * a change, SaveConfig reads the child's modes and finds the row with those A, G and M values for
 * this type. It then adopts that row's SampleMode and raises ConfigChanged.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Data;
using System.Windows;

namespace UIHelpersWpf.SensorConfigControls.ClassicImuBasic
{
    /// <summary>
    /// Interaction logic for ClassicImuConfigBasic.xaml
    /// </summary>
    public partial class ClassicImuConfigBasic : UserControl
    {
        #region Configuration
        private int? acc;
        private int? gyro;
        private int? mag;
        private bool orientation;
        int mSensorType;
        int mSampleMode;
        public DataTable sensorOptions;
        InertialConfigBasic inertialConfigControl;
        public bool doingConfig;
        #endregion
        #region Initialization
        public ClassicImuConfigBasic(int sampleMode, int type, DataTable options)
        {
            this.mSensorType = type;
            this.mSampleMode = sampleMode;
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/SensorConfigControls/ClassicImuBasic/ClassicImuConfigBasic.xaml");

            sensorOptions = options;
            // Must run before the child control is built, because acc and gyro are copied into it
            // at construction; mag and orientation stay at their defaults, null and false.
            LoadConfigTable();
            Border fieldBorder = new Border();

            this.inertialConfigControl = new InertialConfigBasic(this.acc, this.gyro, this.mag, this.orientation);
            fieldBorder.Background = Brushes.DarkSlateGray;
            fieldBorder.BorderBrush = Brushes.MediumSlateBlue;
            fieldBorder.BorderThickness = new Thickness(1);
            fieldBorder.Child = (UIElement)this.inertialConfigControl;

            Grid.SetRow(fieldBorder, 0);

            this.configGrid.Children.Add((UIElement)fieldBorder);

            
            this.inertialConfigControl.ConfigChanged += new EventHandler(this.inertialConfigChanged);
        }
        #endregion

        #region Public Properties
        public int SamplingMode
        {
            get
            {
                return mSampleMode;
            }
            set
            {
                mSampleMode = value;
            }
        }
        #endregion

        public void LoadConfigTable()
        {
            // Values are quoted, so the DataTable filter compares them as text: type 2 and mode 5
            // give Type='2' AND SampleMode='5'. Only the first match is used; with no match, acc
            // and gyro keep their prior values.
            string career = "Type='" + mSensorType + "' AND SampleMode='" + mSampleMode + "'";
            DataRow[] foundRows;
            foundRows = sensorOptions.Select(career);
            if (foundRows.Length != 0)
            {
                DataRow _this = foundRows[0];
                acc = Convert.ToInt16(_this["A"]);
                gyro = Convert.ToInt16(_this["G"]);
            }
        }


        public event EventHandler ConfigChanged;
        public void SaveConfig()
        {
            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            mag = inertialConfigControl.mag.mode;
            // A null mode concatenates as an empty string, so that term becomes, for example,
            // M=''.
            string career = "A='" + acc + "' AND G = '" + gyro + "' AND M = '" + mag + "' AND Type='"+mSensorType+"'";
            DataRow[] foundRows;
            foundRows = sensorOptions.Select(career);
            
            // With no matching row, the sample mode stays unchanged and no event is raised.
            if (foundRows.Length != 0)
            {
                DataRow _this = foundRows[0];
                mSampleMode = Convert.ToInt16(_this["SampleMode"]);

                // Listeners read the new sampling mode from SensorConfigs; the five flags passed
                // here are always false.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, 
                                            new bool?(false), 
                                            new bool?(false),
                                            new bool?(false),
                                            new bool?(false),
                                            new bool?(false)));

            }
        }

        #region Event handlers

        void inertialConfigChanged(object sender, EventArgs e)
        {
            // Every change in the child control re-derives the sample mode from the options table.
            SaveConfig();
        }
        #endregion
    }
}

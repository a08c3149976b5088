/*
 * Hosts an EMG settings control and an inertial settings control in two bordered rows, and
 * converts between the pane's sample mode with its three DIO flags and the per-setting codes the
 * child controls use. The sensorOptions table serves both lookups. LoadConfigTable maps type, mode
 * and flags to the BW, R, AX, A, G and M codes and hands them to the children, and SaveConfig maps
 * the children's current codes back to a mode and flags and raises ConfigChanged. sensorOptions is
 * a public field that must be assigned after construction and before either lookup runs.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFControls
{
    /// <summary>
    /// Interaction logic for SensorConfigPane.xaml
    /// </summary>
    public partial class SensorConfigPane : Grid
    {
        private int mSensorType;            // Copy of the sensor type
        private int mSampleMode;            // Current sample mode
        /// <summary>
        /// Raw DIO flags; they join the lookup filters as 0 or 1 in columns D0 to D2.
        /// </summary>
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;
        private double mEmgYMin;                // Copy of the UI Demo min EMG value
        private double mEmgYMax;                // Copy of the UI Demo max EMG value
        private double mAccYMax;                // Copy of the UI Demo max Acc value
        private double mAccYMin;                // Copy of the UI Demo min Acc value
        private double mGyroYMax;                // Copy of the UI Demo max Gyro value
        private double mGyroYMin;                // Copy of the UI Demo min Gyro value
        private double mMagYMax;                // Copy of the UI Demo max Mag value
        private double mMagYMin;                // Copy of the UI Demo min Mag value


        /// <summary>
        /// Setting the mode only stores it; the children follow only after LoadConfigTable runs.
        /// </summary>
        public int SamplingMode
        {
            get { return mSampleMode; }
            set { mSampleMode = value; }
        }

        /// <summary>
        /// dio_1 to dio_3 read and write mDIO_0 to mDIO_2; setting one only stores the flag and
        /// reloads nothing.
        /// </summary>
        public bool dio_1
        {
            get { return mDIO_0; }
            set { mDIO_0 = value; }
        }

        public bool dio_2
        {
            get { return mDIO_1; }
            set { mDIO_1 = value; }
        }

        public bool dio_3
        {
            get { return mDIO_2; }
            set { mDIO_2 = value; }
        }

        /// <summary>
        /// Each y-range setter calls UpdateYVals, which pushes all four min/max pairs to the
        /// children, not only the changed one; setting a min and then a max pushes twice, the first
        /// time with the old max.
        /// </summary>
        public double yMinEmg
        {
            get { return mEmgYMin; }
            set
            {
                mEmgYMin = value;
                UpdateYVals();
            }
        }

        public double yMaxEmg
        {
            get { return mEmgYMax; }
            set
            {
                mEmgYMax = value;
                UpdateYVals();
            }
        }

        public double yMaxAcc
        {
            get { return mAccYMax; }
            set
            {
                mAccYMax = value;
                UpdateYVals();
            }
        }

        public double yMinAcc
        {
            get { return mAccYMin; }
            set
            {
                mAccYMin = value;
                UpdateYVals();
            }
        }

        public double yMaxGyro
        {
            get { return mGyroYMax; }
            set
            {
                mGyroYMax = value;
                UpdateYVals();
            }
        }

        public double yMinGyro
        {
            get { return mGyroYMin; }
            set
            {
                mGyroYMin = value;
                UpdateYVals();
            }
        }

        public double yMaxMag
        {
            get { return mMagYMax; }
            set
            {
                mMagYMax = value;
                UpdateYVals();
            }
        }

        public double yMinMag
        {
            get { return mMagYMin; }
            set
            {
                mMagYMin = value;
                UpdateYVals();
            }
        }

        private EmgConfig emgConfigControl;
        private InertialConfig inertialConfigControl;
        /// <summary>
        /// Setting codes from the matching sensorOptions row; they stay 0 until LoadConfigTable
        /// finds a row, and SaveConfig overwrites them from the children.
        /// </summary>
        private int bandwidth, range, aux;
        private int acc, gyro, mag;
        public System.Data.DataTable sensorOptions;
        /// <summary>
        /// True while emgConfigChanged runs, so inertialConfigChanged does not call SaveConfig a
        /// second time for the same change.
        /// </summary>
        private bool doingConfig = false;
        public SensorConfigPane(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2)
        {
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;

            this.InitializeComponent();

            // The setting fields are still zero here, since LoadConfigTable has not run; it hands
            // the loaded settings to both child controls.
            emgConfigControl = new EmgConfig(bandwidth, range, aux);

            // Both children are wrapped in identical bordered frames and placed in rows 0 and 1 of
            // configGrid.
            Border emgConfigBorder = new Border();
            emgConfigBorder.Background = Brushes.DarkSlateGray;
            emgConfigBorder.BorderBrush = Brushes.MediumSlateBlue;
            emgConfigBorder.BorderThickness = new Thickness(1);
            emgConfigBorder.Child = emgConfigControl;

            inertialConfigControl = new InertialConfig(acc, gyro, mag);

            Border inertialConfigBorder = new Border();
            inertialConfigBorder.Background = Brushes.DarkSlateGray;
            inertialConfigBorder.BorderBrush = Brushes.MediumSlateBlue;
            inertialConfigBorder.BorderThickness = new Thickness(1);
            inertialConfigBorder.Child = inertialConfigControl;
            
            Grid.SetRow(emgConfigBorder, 0);
            configGrid.Children.Add(emgConfigBorder);

            Grid.SetRow(inertialConfigBorder, 1);
            configGrid.Children.Add(inertialConfigBorder);

            // Each child's change is routed into SaveConfig, so any edit in either child
            // recomputes the mode and flags.
            emgConfigControl.ConfigChanged += new System.EventHandler(emgConfigChanged);
            inertialConfigControl.ConfigChanged += new System.EventHandler(inertialConfigChanged);
        }

        /// <summary>
        /// Needs both child controls, which the constructor creates before any setter can run.
        /// </summary>
        private void UpdateYVals()
        {
            emgConfigControl.SetYScales(mEmgYMin, mEmgYMax);
            inertialConfigControl.SetAccYScales(mAccYMin, mAccYMax);
            inertialConfigControl.SetGyroYScales(mGyroYMin, mGyroYMax);
            inertialConfigControl.SetMagYScales(mMagYMin, mMagYMax);
        }

        public void LoadConfigTable()
        {
            // Builds a DataTable filter with every value quoted; Convert.ToInt32 turns each flag
            // into 1 or 0. With type 3, mode 2 and only DIO_2 set, the filter is Type='3' AND
            // SampleMode='2' AND D2='1' AND D1='0' AND D0='0'.
            String loadString = "Type='" + mSensorType + "' AND "
                + "SampleMode='" + mSampleMode + "' AND "
                + "D2='" + Convert.ToInt32(mDIO_2) + "' AND "
                + "D1='" + Convert.ToInt32(mDIO_1) + "' AND "
                + "D0='" + Convert.ToInt32(mDIO_0) + "'";
            DataRow[] rows = sensorOptions.Select(loadString);
            // If no row matches, the setting fields and children are left unchanged; with several
            // matches only the first is used.
            if (rows.Length > 0)
            {
                DataRow selRow = rows[0];
                // Each code is read as a 16-bit integer from its short column name.
                bandwidth = Convert.ToInt16(selRow["BW"]);
                range = Convert.ToInt16(selRow["R"]);
                aux = Convert.ToInt16(selRow["AX"]);

                acc = Convert.ToInt16(selRow["A"]);
                gyro = Convert.ToInt16(selRow["G"]);
                mag = Convert.ToInt16(selRow["M"]);

                // The child controls were built before this ran; they take the loaded settings
                // here and show them when they load.
                emgConfigControl.bandwidth = bandwidth;
                emgConfigControl.range = range;
                emgConfigControl.aux = aux;
                inertialConfigControl.acc = new InertialConfig.AccConfig(acc);
                inertialConfigControl.gyro = new InertialConfig.GyroConfig(gyro);
                inertialConfigControl.mag = new InertialConfig.MagConfig(mag);
            }
        }

        public event EventHandler ConfigChanged;

        /// <summary>
        /// Reverse of LoadConfigTable: the children's current codes select a row whose SampleMode
        /// and D0 to D2 become the pane's mode and flags.
        /// </summary>
        public void SaveConfig()
        {
            bandwidth = emgConfigControl.bandwidth;
            range = emgConfigControl.range;
            aux = emgConfigControl.aux;
            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            mag = inertialConfigControl.mag.mode;

            String auxstring = "";
            // aux decides which inertial codes join the search: 0 adds A, 1 adds G, 2 adds A, G
            // and M, and any other value adds none.
            switch (aux)
            {
                case 0:
                    auxstring = " AND A='" + acc + "'";
                    break;
                case 1:
                    auxstring = " AND G='" + gyro + "'";
                    break;
                case 2:
                    auxstring = " AND A='" + acc + "' AND G='" + gyro + "' AND M='" + mag + "'";
                    break;
            }

            // With bandwidth 1, range 0, aux 1, gyro 2 and type 5, the filter is BW='1' AND R='0'
            // AND AX='1' AND G='2' AND Type='5'; SampleMode and the flags are not constrained,
            // since they are the values being looked up.
            String searchString = "BW='" + bandwidth + "' AND " 
                + "R='" + range + "' AND " 
                + "AX='" + aux + "'" + auxstring + " AND " 
                + "Type='" + mSensorType + "'";

            DataRow[] rows = sensorOptions.Select(searchString);
            // With no match, mode and flags keep their previous values and ConfigChanged is not
            // raised.
            if (rows.Length > 0)
            {
                DataRow selRow = rows[0];
                this.mSampleMode = Convert.ToInt16(selRow["SampleMode"]);
                // A flag is true only when the column's text is exactly 1.
                this.mDIO_0 = (selRow["D0"].ToString() == "1");
                this.mDIO_1 = (selRow["D1"].ToString() == "1");
                this.mDIO_2 = (selRow["D2"].ToString() == "1");

                // Listeners read the new values through SamplingMode and dio_1 to dio_3.
                ConfigChanged?.Invoke(this, new EventArgs());
            }
        }

        private void emgConfigChanged(object sender, EventArgs e)
        {
            // The aux choice reaches the inertial control before saving, so the save reads the
            // inertial codes after the mask is applied; doingConfig keeps any inertial
            // ConfigChanged raised meanwhile from saving separately.
            doingConfig = true;
            inertialConfigControl.UpdateAuxMask(emgConfigControl.aux);
            SaveConfig();
            doingConfig = false;
        }

        private void inertialConfigChanged(object sender, EventArgs e)
        {
            // Inertial edits save directly unless an EMG change is already handling the save.
            if(!doingConfig)
                SaveConfig();
        }
    }
}

/*
 * A composite WPF control that places an EMG settings control and an inertial settings control
 * side by side for one sensor type. The constructor looks up the table row that matches the type,
 * the sample mode, D0, D1 and EW4='1', and hands that row's per-channel values to the two child
 * controls. When either child reports a change, SaveConfig reads the child values back and runs
 * the reverse lookup to find a row with those settings. It then copies that row's sample mode and
 * D0 to D2 bits into the fields and raises ConfigChanged. Options a sensor lacks are stored in the
 * table as the text null, and both lookups compare against that text.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf.SensorConfigControls.Type14Basic
{
    /// <summary>
    /// Interaction logic for Type14ConfigBasic.xaml
    /// </summary>
    public partial class Type14ConfigBasic : UserControl
    {
        private int mSensorType = 0;

        private int mSampleMode = 0;

        /// <summary>
        /// These three flags match the table columns D0, D1 and D2.
        /// </summary>
        private bool mDIO_0 = false;

        private bool mDIO_1 = false;

        private bool mDIO_2 = false;

        EmgConfigBasic emgConfigControl;

        InertialConfigBasic inertialConfigControl;

        /// <summary>
        /// SaveConfig sets this true for aux 1 and false for aux 0; aux 2 to 4 leave it as it was.
        /// </summary>
        public bool gyro3008enabled = false;

        #region EMGConfig
        private int? bandwidth = new int?(0);

        private int? range = new int?(0);

        /// <summary>
        /// Seeded from the AX column; SaveConfig uses it to choose which inertial columns the
        /// reverse lookup matches.
        /// </summary>
        private int? aux = 0;

        #endregion EMGConfig

        #region Inertial

        private int? acc = new int?(0);

        private int? gyro = new int?(0);

        private int? mag = new int?(0);


        #endregion

        bool orientationEnabled = false;

        bool pryEnabled = false;

        public string modeDesc = "";

        public DataTable sensorOptions = null;

        bool doingConfig = false;

        public Type14ConfigBasic(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, DataTable options, bool? pry)
        {
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            sensorOptions = options;

            this.LoadViewFromUri("/UIHelpersWpf;component/SensorConfigControls/Type14Basic/Type14ConfigBasic.xaml");

            // This runs before the child controls are built, so they start from the table's values
            // rather than the zeros above.
            LoadConfigTable();

            Border emgBorder = new Border();
            Border inertialConfigBorder = new Border();

            emgConfigControl = new EmgConfigBasic(b: bandwidth, r: range, pryEn: pry);
            emgBorder.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush;
            emgBorder.Child = emgConfigControl;

            inertialConfigControl = new InertialConfigBasic(acc, gyro, mag, true);
            inertialConfigBorder.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush;
            inertialConfigBorder.Child = inertialConfigControl;

            Grid.SetColumn(emgBorder, 0);
            configGrid.Children.Add(emgBorder);

            Grid.SetColumn(inertialConfigBorder, 1);
            configGrid.Children.Add(inertialConfigBorder);

            // Both handlers are attached only after both children exist, because emgConfigChanged
            // calls into the inertial control.
            emgConfigControl.ConfigChanged += new EventHandler(emgConfigChanged);
            inertialConfigControl.ConfigChanged += new EventHandler(inertialConfigChanged);
        }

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

        /// <summary>
        /// dio_1, dio_2 and dio_3 read and write mDIO_0, mDIO_1 and mDIO_2, in that order.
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

        public void LoadConfigTable()
        {
            // Only D0 and D1 take part in the match; mDIO_2 is not used here.
            string query = "Type='" + mSensorType + "' AND SampleMode='" + mSampleMode + "' AND D1='" + Convert.ToInt32(mDIO_1) + "' AND D0='" + Convert.ToInt32(mDIO_0) + "' AND EW4='1'";
            DataRow[] foundRows = sensorOptions.Select(query);

            if (foundRows.Length > 0)
            {
                DataRow sensorOption = foundRows[0];

                // A cell whose text is null gives a null value and a cell of "2" gives 2; if no
                // row matches, every field keeps its earlier value.
                bandwidth = sensorOption["BW"].ToString() == "null" ? default(int?) : Convert.ToInt16(sensorOption["BW"]);
                range = sensorOption["R"].ToString() == "null" ? default(int?) : Convert.ToInt16(sensorOption["R"]);
                aux = sensorOption["AX"].ToString() == "null" ? default(int?) : Convert.ToInt16(sensorOption["AX"]);

                acc = sensorOption["A"].ToString() == "null" ? default(int?) : Convert.ToInt16(sensorOption["A"]);
                gyro = sensorOption["G"].ToString() == "null" ? default(int?) : Convert.ToInt16(sensorOption["G"]);
                mag = sensorOption["M"].ToString() == "null" ? default(int?) : Convert.ToInt16(sensorOption["M"]);

                // Stays empty when no row matches.
                modeDesc = sensorOption["Mode"].ToString();
            }
        }

        public event EventHandler ConfigChanged;

        public void SaveConfig()
        {
            // The children's current choices replace the values loaded from the table.
            bandwidth = emgConfigControl.bandwidth;
            range = emgConfigControl.range;
            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            mag = inertialConfigControl.mag.mode;
            string EW4String = "";
            int? auxOption = aux;

            // aux 0 matches the accelerometer, 1 the gyro, 2 all three inertial columns, and 3 or
            // 4 none; any other value, null included, adds no condition. With aux 0 and acc 2 the
            // extra text is AND A='2'.
            switch (aux)
            {
                case 0:
                    EW4String = " AND A='" + (acc.HasValue ? acc.ToString() : "null") + "'";
                    gyro3008enabled = false;
                    pryEnabled = false;
                    break;
                case 1:
                    EW4String = " AND G='" + (gyro.HasValue ? gyro.ToString() : "null") + "'";
                    gyro3008enabled = true;
                    pryEnabled = false;
                    break;
                case 2:
                    EW4String = " AND A='" + (acc.HasValue ? acc.ToString() : "null") + "' AND G='" + (gyro.HasValue ? gyro.ToString() : "null") + "' AND M='" + (mag.HasValue ? mag.ToString() : "null") + "'";
                    pryEnabled = false;
                    break;
                case 3:
                    EW4String = "";
                    pryEnabled = false;
                    break;
                case 4:
                    EW4String = "";
                    // aux 4 is searched as AX='3' and differs from 3 only by turning pryEnabled
                    // on.
                    auxOption = 3;
                    pryEnabled = true;
                    break;
            }

            // A null bandwidth, range, aux or inertial mode becomes the text null here, so the
            // query compares against 'null', as the table stores it.
            string query = "EW4='1' AND BW='" + (bandwidth.HasValue ? bandwidth.ToString() : "null") + "' AND R='" + (range.HasValue ? range.ToString() : "null") + "' AND AX='" + (auxOption.HasValue ? auxOption.ToString() : "null") + "'" + EW4String + " AND Type='" + mSensorType + "'";
            // With bandwidth 1, range null, aux 0, acc 2 and type 14 the filter is EW4='1' AND
            // BW='1' AND R='null' AND AX='0' AND A='2' AND Type='14'.
            DataRow[] foundRows = sensorOptions.Select(query);

            // If no row matches, the sample mode and the DIO bits keep their earlier values and no
            // event is raised.
            if (foundRows.Length > 0)
            {
                DataRow sensorOption = foundRows[0];

                // The matched row decides the sample mode and the DIO bits reported to listeners.
                mSampleMode = Convert.ToInt16(sensorOption["SampleMode"]);
                mDIO_0 = sensorOption["D0"].ToString() == "1";
                mDIO_1 = sensorOption["D1"].ToString() == "1";
                mDIO_2 = sensorOption["D2"].ToString() == "1";

                if (ConfigChanged != null)
                    ConfigChanged(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, orientationEnabled, pryEnabled));
            }
        }

        void emgConfigChanged(Object sender, EventArgs e)
        {
            // The inertial control receives the aux mask before the save. If that raises the
            // inertial change event, doingConfig makes inertialConfigChanged skip its own save, so
            // one EMG change runs SaveConfig once.
            doingConfig = true;
            inertialConfigControl.UpdateAuxMask(aux);
            SaveConfig();
            doingConfig = false;
        }

        void inertialConfigChanged(Object sender, EventArgs e)
        {
            if (!doingConfig)
                SaveConfig();
        }
    }
}

/*
 * Shows a sensor configuration panel whose mode drop-down lists the rows of an options table that
 * match the sensor type, and turns the chosen mode back into a sample mode and three digital I/O
 * flags. The constructor stores the current settings, loads the view and fills the list, then
 * passes the channel grid and channel details to the base class. Picking a mode runs SaveConfig,
 * which finds that mode's row again, copies its values into the fields and raises ConfigChanged.
 * Each y-range property stores its value and then calls UpdateYVals.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interface logic for GenericConfig.xaml
    /// </summary>
    public partial class GenericConfig : BaseConfigClass
    {
        int mSensorType;
        int mSampleMode;
        bool mDIO_0;
        bool mDIO_1;
        bool mDIO_2;

        public double[] yMins, yMaxs;

        double mEmgYMin, mEmgYMax;
        Border emgBorderStyle = new Border();
        Border inertialBorderStyle = new Border();
        double mAccYMax;
        double mAccYMin;
        double mGyroYMax;
        double mGyroYMin;
        double mMagYMax;
        double mMagYMin;

        /// <summary>
        /// LoadConfigTable reads sensorOptions and modeDropDown, so the options are stored and the
        /// view is loaded before it runs.
        /// </summary>
        public GenericConfig(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, DataTable options, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            sensorOptions = options;
            this.LoadViewFromUri("/UIHelpersWpf;component/GenericConfig.xaml");
            LoadConfigTable();
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        public string modeDesc;
        public int slotCount;
        public DataTable sensorOptions;

        #region Properties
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
        /// The names are shifted by one: dio_1 reads and writes mDIO_0, dio_2 uses mDIO_1 and dio_3
        /// uses mDIO_2.
        /// </summary>
        public bool dio_1
        {
            get
            {
                return mDIO_0;
            }
            set
            {
                mDIO_0 = value;
            }
        }

        public bool dio_2
        {
            get
            {
                return mDIO_1;
            }
            set
            {
                mDIO_1 = value;
            }
        }

        public bool dio_3
        {
            get
            {
                return mDIO_2;
            }
            set
            {
                mDIO_2 = value;
            }
        }

        /// <summary>
        /// Every y-range setter here stores its value first, so UpdateYVals sees the new number.
        /// </summary>
        public double yMinEmg
        {
            get
            {
                return mEmgYMin;
            }
            set
            {
                mEmgYMin = value;
                UpdateYVals();
            }
        }
        public double yMaxEmg
        {
            get
            {
                return mEmgYMax;
            }
            set
            {
                mEmgYMax = value;
                UpdateYVals();
            }
        }
        public double yMaxAcc {
            get
            {
                return mAccYMax;
            }
            set
            {
                mAccYMax = value;
                UpdateYVals();
            }
        }

        public double yMinAcc
        {
            get
            {
                return mAccYMin;
            }
            set
            {
                mAccYMin = value;
                UpdateYVals();
            }
        }

        public double yMaxGyro
        {
            get
            {
                return mGyroYMax;
            }
            set
            {
                mGyroYMax = value;
                UpdateYVals();
            }
        }

        public double yMinGyro
        {
            get
            {
                return mGyroYMin;
            }
            set
            {
                mGyroYMin = value;
                UpdateYVals();
            }
        }

        public double yMaxMag
        {
            get
            {
                return mMagYMax;
            }
            set
            {
                mMagYMax = value;
                UpdateYVals();
            }
        }

        public double yMinMag
        {
            get
            {
                return mMagYMin;
            }
            set
            {
                mMagYMin = value;
                UpdateYVals();
            }
        }

        #endregion

        public void LoadConfigTable()
        {
            // The handler is detached while items are added, so setting SelectedIndex below does
            // not run SaveConfig or raise ConfigChanged; it is attached again at the end.
            modeDropDown.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(modeDropDown_SelectionChanged);
            // mSensorType is an int, so its text has no comma and filtTypes holds one entry. A row
            // is kept if any trimmed part of its comma-separated Type equals that entry; for
            // example, type 3 matches Type "1, 3". If no row matches, CopyToDataTable throws
            // InvalidOperationException.
            var filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            foreach (DataRow dr in sensorOptions.AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable().Rows)
            {
                modeDesc = dr["Mode"].ToString();
                modeDropDown.Items.Add(modeDesc);
                // A row is selected when its SampleMode and its D0, D1 and D2 flags equal the
                // stored settings. Only "1" counts as true. If several rows match, the last one
                // stays selected; if none match, nothing is selected.
                if (Convert.ToInt16(dr["SampleMode"]) == mSampleMode &&
                    mDIO_0 == (dr["D0"].ToString() == "1") &&
                        mDIO_1 == (dr["D1"].ToString() == "1") && mDIO_2 == (dr["D2"].ToString() == "1"))
                {
                    modeDropDown.SelectedIndex = modeDropDown.Items.Count - 1;
                }
            }
            modeDropDown.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(modeDropDown_SelectionChanged);
        }

        public override event EventHandler ConfigChanged;
        public override event EventHandler ScalesChanged;
        
        public void SaveConfig()
        {
            var filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            // Single quotes in the mode text are doubled because DataTable.Select filter strings
            // quote values with them.
            string filter = "Mode='" + modeDropDown.SelectedItem.ToString().Replace("'", "''") + "'";
            
            // The same type filter as in LoadConfigTable is used, so the lookup searches the same
            // rows the drop-down was filled from.
            DataRow[] dRows = sensorOptions.AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                .CopyToDataTable().Select(filter);
            // If two rows share a Mode text, the first one wins. If no row is found, the fields
            // stay as they were and no event is raised.
            if (dRows.Length > 0)
            {
                DataRow dr = dRows[0];
                mSampleMode = Convert.ToInt16(dr["SampleMode"]);
                mDIO_0 = dr["D0"].ToString() == "1";
                mDIO_1 = dr["D1"].ToString() == "1";
                mDIO_2 = dr["D2"].ToString() == "1";

                // SensorConfigs is sent as the event args. It carries the sample mode and the
                // three flags, with false for its last two arguments.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, false, false));
            }
        }

        private void modeDropDown_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SaveConfig();
        }
    }
}

/*
 * Builds a WPF settings panel that pairs an EMG sub-control with an inertial sub-control and maps
 * the user's choices to rows of a sensor options DataTable. The constructor reads the row for the
 * current sample mode and DIO flags into nullable fields, uses those values to create both
 * sub-controls, and places each one in a bordered grid cell. Picking a radio button, or calling
 * SetConfigType on load, runs DoConfig. DoConfig lays out the panels for the chosen type, enables
 * the allowed rate buttons, reloads the table row and pushes its values down to the children.
 * Edits in either child run SaveConfig, which finds the row matching the current choices, adopts
 * its sample mode and DIO flags, and raises ConfigChanged.
 */
using ExtensionClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for Type17ConfigBasic.xaml
    /// </summary>
    public partial class Type17ConfigBasic : BaseConfigClass
    {
        QuadEmgConfigBasic emgConfigControl;
        InertialConfigBasicNew inertialConfigControl;

        /// <summary>
        /// These wrappers are created in code, not in XAML. Each one gets the system control brush
        /// as its background and holds one child control.
        /// </summary>
        Border emgBorderStyle = new Border();
        Border inertialBorderStyle = new Border();

        /// <summary>
        /// LoadConfigTable uses these fields as its lookup key, and SaveConfig rewrites them from
        /// the matching row. DoConfig with reset overwrites them with per-type defaults.
        /// </summary>
        int mSensorType, mSampleMode;
        bool mDIO_0, mDIO_1, mDIO_2;
        public bool gyro3008enabled;
        /// <summary>
        /// These nullable settings come from the table, where a cell holding the text "null"
        /// becomes null. DoConfig passes them to the child controls, and SaveConfig reads them
        /// back.
        /// </summary>
        int? rate, bandwidth, range, acc, gyro, orient;
        bool orientationEnabled, pryEnabled;
        public string modeDesc;
        public DataTable sensorOptions;
        /// <summary>
        /// True only while emgConfigChanged runs SaveConfig, so inertialConfigChanged skips a
        /// nested save during that window.
        /// </summary>
        bool doingConfig;
        int slotCount = 1;
        /// <summary>
        /// Layout type that selects the radio button and the AX column in table filters. It starts
        /// at 3, and LoadConfigTable replaces it with the row's AX value, or 3 when that cell is
        /// "null".
        /// </summary>
        public int configType = 3;

        /// <summary>
        /// type is the sensor type used to filter rows by their Type column. options is the table
        /// that every lookup reads, and it is kept by reference.
        /// </summary>
        public Type17ConfigBasic(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2,
            DataTable options, bool? pry)
        {
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            sensorOptions = options;

            // LoadConfigTable must run before the children are created, because their constructors
            // receive rate, bandwidth, range, acc and gyro from it. If no row matches, the
            // children get nulls.
            this.LoadViewFromUri("/UIHelpersWpf;component/Type17ConfigBasic.xaml");
            LoadConfigTable();

            // Example: sampleMode 35 gives orientationEnabled true, and 40 gives false. The range
            // is inclusive at both ends.
            if (sampleMode >= 30 && sampleMode <= 39)
            {
                orientationEnabled = true;
            }
            else
            {
                orientationEnabled = false;
            }

            // pry must have a value here, because casting a null bool? to bool throws
            // InvalidOperationException. The EMG control below receives the nullable pry as it is.
            pryEnabled = (bool)pry;

            emgConfigControl = new QuadEmgConfigBasic(rate, bandwidth, range, pry, type);

            emgBorderStyle.Background = FindResource(SystemColors.ControlBrushKey) as System.Windows.Media.Brush;
            emgBorderStyle.Child = emgConfigControl;

            inertialConfigControl = new InertialConfigBasicNew(acc, gyro, orientationEnabled, pryEnabled);

            inertialBorderStyle.Background = FindResource(SystemColors.ControlBrushKey) as System.Windows.Media.Brush;
            inertialBorderStyle.Child = inertialConfigControl;

            // The chained assignment gives both wrappers the same left indent. EMG goes in row 1
            // and inertial in row 2, both in column 1.
            emgBorderStyle.Margin = inertialBorderStyle.Margin = new Thickness(15, 5, 5, 5);

            Grid.SetRow(emgBorderStyle, 1);
            Grid.SetColumn(emgBorderStyle, 1);

            configGrid.Children.Add(emgBorderStyle);

            Grid.SetRow(inertialBorderStyle, 2);
            Grid.SetColumn(inertialBorderStyle, 1);

            configGrid.Children.Add(inertialBorderStyle);

            // The handlers are attached last, so any ConfigChanged raised while the children are
            // built reaches no handler here.
            emgConfigControl.ConfigChanged += emgConfigChanged;
            inertialConfigControl.ConfigChanged += inertialConfigChanged;
        }

        /// <summary>
        /// Selects the radio button for configType and lays out the panels without saving or
        /// resetting. Each case detaches radioButtonsCheckChanged while setting IsChecked;
        /// otherwise the Checked event would run that handler, which saves and may reset the sample
        /// mode. Values other than 0, 3, 4 and 5 change nothing.
        /// </summary>
        public override void SetConfigType()
        {
            switch (configType)
            {
                case 0:
                    rbtn0.Checked -= radioButtonsCheckChanged;
                    rbtn0.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn0.Checked += radioButtonsCheckChanged;
                    break;
                case 3:
                    rbtn1.Checked -= radioButtonsCheckChanged;
                    rbtn1.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn1.Checked += radioButtonsCheckChanged;
                    break;
                case 4:
                    rbtn2.Checked -= radioButtonsCheckChanged;
                    rbtn2.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn2.Checked += radioButtonsCheckChanged;
                    break;
                case 5:
                    rbtn5.Checked -= radioButtonsCheckChanged;
                    rbtn5.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn5.Checked += radioButtonsCheckChanged;
                    break;
            }
        }

        public int SamplingMode
        {
            get { return mSampleMode; }
            set { mSampleMode = value; }
        }

        /// <summary>
        /// The dio_ properties are numbered from 1 and read and write mDIO_0 to mDIO_2 in that
        /// order.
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
        /// Returns the distinct Rate values allowed for configType. A row is kept first when its
        /// comma-separated Type list contains every comma-separated part of mSensorType as text.
        /// Because mSensorType is an int, that is one value, so type 17 matches a row whose Type is
        /// "16, 17". CopyToDataTable throws if no row passes that step, and int.Parse throws if a
        /// Rate cell is not a number.
        /// </summary>
        public int[] GetRateList()
        {
            IEnumerable<string> filtTypes = from s in mSensorType.ToString().Split(',')
                                            select s.Trim();

            // Only rows flagged EW4='1' for the current AX type supply rates.
            string filtString = $"EW4='1' AND AX='{configType}'";
            int[] sArray = Array.ConvertAll(sensorOptions.AsEnumerable().Where((DataRow row) => filtTypes.All((string f) => row.Field<string>("Type").Split(',').Any((string v) => v.Trim() == f))).CopyToDataTable().Select(filtString)
                .Select(r => r.Field<string>("Rate"))
                .Distinct()
                .ToArray(), s => int.Parse(s));

            return sArray;
        }

        /// <summary>
        /// Copies settings from the first row whose SampleMode, D1 and D0 match the current fields
        /// into the nullable fields, configType, modeDesc and orient. mDIO_2 is not part of that
        /// key. When no row matches, every field keeps its previous value. Convert.ToInt16 throws
        /// on values outside the short range.
        /// </summary>
        public void LoadConfigTable()
        {
            IEnumerable<string> filtTypes = from s in mSensorType.ToString().Split(',')
                                            select s.Trim();
            string filtString = $"SampleMode='{mSampleMode}' AND D1='{Convert.ToInt32(mDIO_1)}' AND D0='{Convert.ToInt32(mDIO_0)}' AND EW4='1'";
            DataRow[] result = sensorOptions.AsEnumerable().Where((DataRow row) => filtTypes.All((string f) => row.Field<string>("Type").Split(',').Any((string v) => v.Trim() == f))).CopyToDataTable().Select(filtString);
            if (result.Length != 0)
            {
                DataRow row = result[0];
                bandwidth = ((row["BW"].ToString() == "null") ? null : new int?(Convert.ToInt16(row["BW"])));
                range = ((row["R"].ToString() == "null") ? null : new int?(Convert.ToInt16(row["R"])));
                acc = ((row["A"].ToString() == "null") ? null : new int?(Convert.ToInt16(row["A"])));
                gyro = ((row["G"].ToString() == "null") ? null : new int?(Convert.ToInt16(row["G"])));
                // Here the table can change configType. orient on the next line depends on the new
                // value: 1 for type 4 and 0 otherwise.
                configType = (row["AX"].ToString() != "null") ? Convert.ToInt16(row["AX"]) : 3;
                modeDesc = row["Mode"].ToString();
                orient = ((configType == 4) ? new int?(1) : new int?(0));
                // TryParse writes 0 into slotCount and r when the cell is not a number, so a
                // "null" Rate becomes rate 0 rather than null.
                int.TryParse(row["Bandwidth"].ToString(), out slotCount);
                int.TryParse(row["Rate"].ToString(), out var r);
                rate = r;
            }
        }

        public override event EventHandler ConfigChanged;

        /// <summary>
        /// The button's Tag holds the type number. reset is true only when the type differs from
        /// the previous one, so rechecking the same type keeps the current sample mode and DIO
        /// flags. saveThis is always true here.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            int n = configType;
            configType = Convert.ToInt16(rb.Tag);
            DoConfig(configType, saveThis: true, reset: configType != n);
        }

        /// <summary>
        /// Runs SetConfigType so the radio buttons and layout match the configType that
        /// LoadConfigTable read in the constructor.
        /// </summary>
        private void BaseConfigClass_Loaded(object sender, RoutedEventArgs e)
        {
            SetConfigType();
        }

        /// <summary>
        /// Applies the layout for type t, optionally resets state, refreshes the children from the
        /// table and optionally saves. The order matters: the reset values feed LoadConfigTable,
        /// and its results go into both children before SaveConfig reads them back.
        /// </summary>
        public void DoConfig(int t, bool saveThis, bool reset)
        {
            switch (t)
            {
                // Type 0 shows the EMG panel alone, with all three EMG columns. Its border spans
                // rows 1 and 2 and copies the inertial border's corner radius.
                case 0:
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    inertialConfigControl.accGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    inertialBorder.Visibility = Visibility.Collapsed;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = inertialBorder.CornerRadius;
                    Grid.SetRow(emgBorder, 1);
                    Grid.SetRowSpan(emgBorder, 2);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 1);
                    // On reset, each type loads its own default sample mode and DIO flags, which
                    // become the key for LoadConfigTable below.
                    if (reset)
                    {
                        mSampleMode = 296;
                        mDIO_2 = (mDIO_0 = false);
                        mDIO_1 = true;
                    }
                    break;
                // Type 3 shows both panels: EMG rate and range without bandwidth, and inertial
                // accelerometer and gyro without orientation.
                case 3:
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;
                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = new CornerRadius(0.0, 0.0, 0.0, 0.0);
                    Grid.SetRow(emgBorder, 1);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 1);
                    if (reset)
                    {
                        mSampleMode = 312;
                        mDIO_2 = (mDIO_0 = false);
                        mDIO_1 = true;
                    }
                    break;
                // Type 4 matches type 3 for EMG but shows only the orientation part of the
                // inertial panel. LoadConfigTable sets orient to 1 for it.
                case 4:
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = true;
                    inertialConfigControl.accGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Visible;
                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = new CornerRadius(0.0, 0.0, 0.0, 0.0);
                    Grid.SetRow(emgBorder, 1);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 1);
                    if (reset)
                    {
                        mSampleMode = 313;
                        mDIO_2 = (mDIO_0 = false);
                        mDIO_1 = true;
                    }
                    break;
                // Type 5 hides the EMG panel and gives the inertial panel rows 2 and 3 with
                // accelerometer and gyro. Its reset sets all three DIO flags false.
                case 5:
                    emgConfigControl.Visibility = Visibility.Collapsed;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)(object)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)(object)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;
                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Collapsed;
                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 2);
                    if (reset)
                    {
                        mSampleMode = 609;
                        mDIO_2 = (mDIO_0 = false);
                        mDIO_1 = false;
                    }
                    break;
            }
            // Rate buttons are rebuilt for every type that shows EMG. All of them are disabled
            // first, then each rate that GetRateList finds for configType is enabled.
            if (t != 5)
            {
                int[] rateList = GetRateList();
                emgConfigControl.ToggleAllRateButtons(enabled: false);
                foreach (int slot in rateList)
                {
                    emgConfigControl.SetupRateButtons(slot, true);
                }
            }
            // Reloading after the layout step picks up any reset values. Without a reset it reads
            // the same row as before, and configType may still be replaced by the row's AX value.
            LoadConfigTable();
            emgConfigControl.bandwidth = bandwidth;
            emgConfigControl.range = range;
            emgConfigControl.rate = rate;
            // Each child's DoConfig is called only after all of its values are assigned.
            emgConfigControl.DoConfig();
            inertialConfigControl.acc.mode = acc;
            inertialConfigControl.gyro.mode = gyro;
            inertialConfigControl.orient.mode = orient;
            inertialConfigControl.DoConfig();
            if (saveThis)
            {
                SaveConfig();
            }
        }

        /// <summary>
        /// Reads the current choices back from both children and looks for the table row that
        /// matches them. That row decides the sample mode and DIO flags reported through
        /// ConfigChanged. If no row matches, state is left alone and no event is raised.
        /// </summary>
        public void SaveConfig()
        {
            rate = emgConfigControl.rate;
            bandwidth = emgConfigControl.bandwidth;
            range = emgConfigControl.range;
            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            pryEnabled = inertialConfigControl.pryEnabled;
            string addFilt = "";
            string filtString = "";
            // Each type adds the inertial columns it depends on to the filter. pryEnabled keeps
            // the inertial control's value only for type 4; every other listed type forces it
            // false. Types 1 and 2 also set gyro3008enabled.
            switch (configType)
            {
                case 0:
                    pryEnabled = false;
                    break;
                case 1:
                    // A null setting is written as the text 'null', which matches how the table
                    // marks missing values. For acc 2 this adds " AND A='2'".
                    addFilt = $" AND A='{acc?.ToString() ?? "null"}'";
                    gyro3008enabled = false;
                    pryEnabled = false;
                    break;
                case 2:
                    addFilt = $" AND G='{gyro?.ToString() ?? "null"}'";
                    gyro3008enabled = true;
                    pryEnabled = false;
                    break;
                case 3:
                    addFilt = $" AND A='{acc?.ToString() ?? "null"}' AND G='{gyro?.ToString() ?? "null"}'";
                    pryEnabled = false;
                    break;
                case 4:
                    addFilt = "";
                    break;
                case 5:
                    addFilt = $" AND A='{acc?.ToString() ?? "null"}' AND G='{gyro?.ToString() ?? "null"}'";
                    pryEnabled = false;
                    break;
            }
            IEnumerable<string> filtTypes = from s in mSensorType.ToString().Split(',')
                                            select s.Trim();
            // Example: bandwidth null, range 1, configType 3 and rate 1000 give "EW4='1' AND
            // BW='null' AND R='1' AND AX='3' AND Rate='1000'" plus the type's extra terms. A null
            // rate interpolates as an empty string.
            filtString = $"EW4='1' AND BW='{bandwidth?.ToString() ?? "null"}' AND R='{range?.ToString() ?? "null"}' AND AX='{configType}' AND Rate='{rate}'" + addFilt;
            DataRow[] result = sensorOptions.AsEnumerable().Where((DataRow row) => filtTypes.All((string f) => row.Field<string>("Type").Split(',').Any((string v) => v.Trim() == f))).CopyToDataTable().Select(filtString);
            if (result.Length != 0)
            {
                DataRow row = result[0];
                mSampleMode = Convert.ToInt16(row["SampleMode"]);
                mDIO_0 = row["D0"].ToString() == "1";
                mDIO_1 = row["D1"].ToString() == "1";
                mDIO_2 = row["D2"].ToString() == "1";
                // The fifth argument is true only for type 4.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, configType == 4, pryEnabled));
            }
        }

        /// <summary>
        /// Sets doingConfig around the save, so an inertialConfigChanged raised during that window
        /// skips its own save.
        /// </summary>
        private void emgConfigChanged(object sender, EventArgs e)
        {
            doingConfig = true;
            SaveConfig();
            doingConfig = false;
        }

        /// <summary>
        /// Saves only when no EMG-triggered save is running.
        /// </summary>
        private void inertialConfigChanged(object sender, EventArgs e)
        {
            if (!doingConfig)
            {
                SaveConfig();
            }
        }
    }
}

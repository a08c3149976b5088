/*
 * Hosts an AnalogConfig panel for a sensor and keeps it in step with a DataTable of sensor
 * options. The options table is filtered to rows whose comma-separated Type column holds the
 * sensor type. LoadConfigTable looks up rate, bandwidth, slot count and configuration type from
 * the current sample mode and DIO flags. DoConfig redraws the panel for one configuration and
 * enables only the rates the table offers. SaveConfig goes the other way: it maps the chosen rate
 * and bandwidth back to a sample mode and DIO flags and raises ConfigChanged and ScalesChanged.
 * All of them share the m-prefixed fields, so the order of calls decides which row is read.
 */
using ExtensionClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Data;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for Type25Config.xaml
    /// </summary>
    public partial class Type25Config : BaseConfigClass
    {
        //------------------------------------------------------------------------------------------
        //Constructor
        public Type25Config(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, DataTable options, bool? pry, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)

        {
             // These fields must be set before LoadConfigTable runs below, because its row lookup
             // reads them.
             mSensorType = type;
             mSampleMode = sampleMode;
             mDIO_0 = DIO_0;
             mDIO_1 = DIO_1;
             mDIO_2 = DIO_2;
             sensorOptions = options;
            // yMins and yMaxs each end with four zeroed entries, one per channel index 0 to 3,
            // which SetScales later fills.
            for (int i = 0; i < 4; i++)
            {
                 yMins = new double[4];
                 yMaxs = new double[4];
            }
            // The view must be loaded first, because configGrid, chanInfoGrid and the radio
            // buttons come from the XAML.
            this.LoadViewFromUri("/UIHelpersWpf;component/Type25Config.xaml");
            // Fills rate and bandwidth from the table, so AnalogConfig is built with looked-up
            // values rather than the null defaults.
            LoadConfigTable();
            // The AnalogConfig goes inside analogBorderStyle, which sits in row 1, column 1 of
            // configGrid.
            analogConfigControl = new AnalogConfig(rate,bandwidth,chanCount, mSensorType);
            analogBorderStyle.Background = FindResource(SystemColors.ControlBrushKey) as Brush;
            analogBorderStyle.Child = analogConfigControl;
            analogBorderStyle.Margin = new Thickness(15, 5, 5, 5);
            Grid.SetRow(analogBorderStyle, 1);
            Grid.SetColumn(analogBorderStyle, 1);
            configGrid.Children.Add(analogBorderStyle);
            // Any change made in the analog panel is saved at once through emgConfigChanged.
            analogConfigControl.ConfigChanged += emgConfigChanged;
            // Hidden rather than collapsed, so the scale grid keeps its layout space.
            if (isBasic)
            {
                analogConfigControl.analogScaleGrid.Visibility = Visibility.Hidden;
            }
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }
        //------------------------------------------------------------------------------------------
        private Border analogBorderStyle = new Border();

        //------------------------------------------------------------------------------------------
        //Functions
        public override void SetConfigType()
        {
            switch (configType)
            {
                case 1:
                    // The handler is detached while IsChecked is set, so DoConfig runs here
                    // without saving and without reset. Re-attaching afterwards restores
                    // user-driven saves. A configType outside 1 to 3 changes nothing.
                    rbtn1.Checked -= radioButtonsCheckChanged;
                    rbtn1.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn1.Checked += radioButtonsCheckChanged;
                    break;
                case 2:
                    rbtn2.Checked -= radioButtonsCheckChanged;
                    rbtn2.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn2.Checked += radioButtonsCheckChanged;
                    break;
                case 3:
                    rbtn3.Checked -= radioButtonsCheckChanged;
                    rbtn3.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn3.Checked += radioButtonsCheckChanged;
                    break;
            }
        }
        /*CONFIG PARAMETERS*/
        public int SamplingMode
        {
            get { return mSampleMode; }
            set
            {
                mSampleMode = value;
            }
        }

        /// <summary>
        /// dio_1 reads and writes mDIO_0, dio_2 reads and writes mDIO_1, and dio_3 reads and writes
        /// mDIO_2.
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
        //------------------------------------------------------------------------------------------
        //Properties
        public double yMinEmg
        {
            get { return mEmgYMin; }
            set
            {
                // Each Y-limit setter stores the value and then calls UpdateYVals.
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
        public override void SetScales(double min, double max, int chan, string unit)
        {
            // A channel index at or past the array length is ignored. The unit argument is not
            // stored.
            if (yMins.Length > chan)
            {
                yMins[chan] = min;
                yMaxs[chan] = max;
            }
        }

        //------------------------------------------------------------------------------------------
        //Members
        private int chanCount;
        private int mSensorType;
        private int mSampleMode;
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;
        /// <summary>
        /// Per-channel axis limits. They are passed as a pair in ScaleConfigs whenever SaveConfig
        /// runs.
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;
        private double mEmgYMin;
        private double mEmgYMax;
        private double mAccYMax;
        private double mAccYMin;
        private double mGyroYMax;
        private double mGyroYMin;
        private double mMagYMax;
        private double mMagYMin;
        private AnalogConfig analogConfigControl;
        /// <summary>
        /// Holds 1, 2 or 3 in the shown code. It picks the radio button, the DoConfig branch, the
        /// Mode filter and the range R.
        /// </summary>
        public int configType = 3;
        /// <summary>
        /// rate and bandwidth stay null until a table row is found. A null bandwidth from a "null"
        /// BW cell stays null.
        /// </summary>
        private int? rate = null;
        private int? bandwidth = null;
        private int? range = null;
        public string modeDesc = "";
        /// <summary>
        /// Read from the Bandwidth column. DoConfig uses it only to choose the slot image; a failed
        /// parse leaves 0.
        /// </summary>
        public int slotCount = 0;
        /// <summary>
        /// Rows are read through the string columns Type, Mode, SampleMode, D0, D1, D2, EW4, AX,
        /// BW, Bandwidth, Rate and R.
        /// </summary>
        public DataTable sensorOptions;

        //------------------------------------------------------------------------------------------
        //Functions
        public void LoadConfigTable()
        {
            // mSensorType is an int, so this yields one token. A row matches when that token is
            // among its trimmed comma-separated Type values, for example "25" matching "12, 25".
            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            // D2 is not part of the lookup, so rows differing only in D2 are not told apart.
            var queryStr = "SampleMode='" + mSampleMode + "' AND D1='" + Convert.ToInt32(mDIO_1) + "' AND D0='" + Convert.ToInt32(mDIO_0) + "' AND EW4='1'";
            // CopyToDataTable throws InvalidOperationException if no row has the sensor type.
            var configQuery = sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                .CopyToDataTable().Select(queryStr);
            // If no row matches, every field keeps its previous value.
            if (configQuery.Length > 0)
            {
                var configRow = configQuery[0];
                // The AX value is replaced below, so configType ends up set by Mode and D1 alone.
                configType = configRow["AX"].ToString() == "null" ? 3 : Convert.ToInt16(configRow["AX"]);
                bool acc = Int16.Parse(configRow["D1"].ToString()) == 1;
                // A literal "null" cell becomes a null bandwidth, which AnalogConfig then receives
                // as no value.
                bandwidth = configRow["BW"].ToString() == "null" ? (int?)null : Convert.ToInt16(configRow["BW"]);
                Int32.TryParse(configRow["Bandwidth"].ToString(), out slotCount);
                modeDesc = configRow["Mode"].ToString();
                // For example, Mode "raw x4 (...)" gives type 1 whatever D1 is. Otherwise D1 "1"
                // gives 3 and D1 "0" gives 2.
                if(modeDesc.Contains("raw x4"))
                {
                    configType = 1;
                }
                else
                {
                    configType = acc ? 3 : 2;
                }
                int r = 0;
                // An unparsable Rate gives 0, not null.
                Int32.TryParse(configRow["Rate"].ToString(), out r);
                rate = r;
            }
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // Each radio button's Tag holds its configuration number.
            RadioButton rbtn = (RadioButton)sender;
            var oldConfig = configType;
            // The choice is always saved. Reset happens only when the number differs from before,
            // so re-clicking keeps the current sample mode and DIO flags.
            configType = Convert.ToInt16(rbtn.Tag);
            DoConfig(configType, true, configType != oldConfig);
        }

        public void DoConfig(int t, bool saveThis, bool reset)
        {
            // All three branches show the analog panel, both grid columns and the rate and
            // bandwidth grids. Only types 1 and 2 also show anaBorder.
            switch (t)
            {
                case 1:
                    analogConfigControl.Visibility = Visibility.Visible;
                    (analogConfigControl.anaConfigGrid.ColumnDefinitions[0] as ColumnDefinitionExtended).Visible = true;
                    (analogConfigControl.anaConfigGrid.ColumnDefinitions[1] as ColumnDefinitionExtended).Visible = true;
                    analogConfigControl.rateGrid.Visibility = Visibility.Visible;
                    analogConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Visible;
                    // Reset seeds the sample mode and DIO flags that the LoadConfigTable call
                    // below uses to find a starting row: 244 with all flags off for type 1, and 41
                    // with all flags off for type 2.
                    if (reset)
                    {
                        mSampleMode = 244;
                        mDIO_0 = mDIO_1 = mDIO_2 = false;
                    }
                    break;
                case 2:
                    analogConfigControl.Visibility = Visibility.Visible;
                    (analogConfigControl.anaConfigGrid.ColumnDefinitions[0] as ColumnDefinitionExtended).Visible = true;
                    (analogConfigControl.anaConfigGrid.ColumnDefinitions[1] as ColumnDefinitionExtended).Visible = true;
                    analogConfigControl.rateGrid.Visibility = Visibility.Visible;
                    analogConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Visible;
                    if (reset)
                    {
                        mSampleMode = 41;
                        mDIO_0 = mDIO_1 = mDIO_2 = false;
                    }
                    break;
                case 3:
                    analogConfigControl.Visibility = Visibility.Visible;
                    (analogConfigControl.anaConfigGrid.ColumnDefinitions[0] as ColumnDefinitionExtended).Visible = true;
                    (analogConfigControl.anaConfigGrid.ColumnDefinitions[1] as ColumnDefinitionExtended).Visible = true;
                    analogConfigControl.rateGrid.Visibility = Visibility.Visible;
                    analogConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    // Type 3 uses sample mode 41 with only mDIO_1 set, and that D1 of 1 is what
                    // makes LoadConfigTable keep type 3.
                    if (reset)
                    {
                        mSampleMode = 41;
                        mDIO_0 = mDIO_2 = false;
                        mDIO_1 = true;
                    }
                    break;
            }
            // GetRateList reads the configType field, not t. Callers set the field to t before
            // calling.
            var availableRates = GetRateList();
            analogConfigControl.ToggleAllRateButtons(false);
            foreach (var r in availableRates)
            {
                analogConfigControl.SetupRateButtons(r, true);
            }
            // Must run after the reset and before the control is filled, so the control gets the
            // rate, bandwidth and slot count of the new row.
            LoadConfigTable();
            analogConfigControl.bandwidth = bandwidth;
            analogConfigControl.chans = (int)chanCount;
            analogConfigControl.rate = rate;
            analogConfigControl.type = t;
            analogConfigControl.DoConfig();
            // SaveConfig reads rate and bandwidth back from the control, so it has to follow
            // analogConfigControl.DoConfig.
            if (saveThis)
                SaveConfig();
            //show correct image for i/o configuration
            var resString = "/UIHelpersWpf;component/Resources/1x_s.png";
            // A slotCount outside 1 to 4, including 0, keeps the 1x image.
            switch (slotCount)
            {
                case 1:
                    resString = "/UIHelpersWpf;component/Resources/1x_s.png";
                    break;
                case 2:
                    resString = "/UIHelpersWpf;component/Resources/2x_s.png";
                    break;
                case 3:
                    resString = "/UIHelpersWpf;component/Resources/3x_s.png";
                    break;
                case 4:
                    resString = "/UIHelpersWpf;component/Resources/4x_s.png";
                    break;
            }
            UriKind res = UriKind.Relative;
            BitmapImage bitImage = new BitmapImage(new Uri(resString, res));
            slotCountIndicator.Source = bitImage;
        }

        public int[] GetRateList()
        {
            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            // "raw (" does not occur inside "raw x4 (", so the two filters select disjoint Mode
            // sets.
            var chanCountFilter = configType == 1 ? "raw x4 (" : "raw (";
            var queryStr = "EW4='1'";
            // The distinct Rate strings are parsed to int, and a non-numeric Rate makes int.Parse
            // throw. Either CopyToDataTable throws if its filter leaves no rows.
            int[] res = sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                .CopyToDataTable().AsEnumerable().Where(row => row.Field<string>("Mode").Contains(chanCountFilter)).CopyToDataTable()
                .Select(queryStr).Select(r => r.Field<string>("Rate")).Distinct().ToArray().ToList().ConvertAll(new Converter<string, int>(s => int.Parse(s))).ToArray();
            return res;
        }

        //------------------------------------------------------------------------------------------
        //Event
        public override event EventHandler ScalesChanged;
        public override event EventHandler ConfigChanged;

        //------------------------------------------------------------------------------------------
        //Event Handlers
        public void SaveConfig()
        {
            // The panel's current choice is the source of truth here. The values are copied back
            // before building the reverse lookup.
            rate = analogConfigControl.rate;
            bandwidth = analogConfigControl.bandwidth;
            range = 1;
            // Type 3 searches rows with R 0. Types 1 and 2, and any other value, search R 1.
            switch (configType)
            {
                case 1:
                    range = 1;
                    break;
                case 2:
                    range = 1;
                    break;
                case 3:
                    range = 0;
                    break;
            }

            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            var chanCountFilter = configType == 1 ? "raw x4 (" : "raw (";
            // A null rate or bandwidth concatenates as an empty string, so the query asks for
            // BW='' or Rate=''. For example, bandwidth 3, rate 2000 and type 3 give "EW4='1' AND
            // BW='3' AND AX='0' AND Rate='2000' AND R='0'".
            var queryStr = "EW4='1' AND BW='" + bandwidth + "' AND AX='0' AND Rate='" + rate + "' AND R='" + range + "'";
            var configQuery = sensorOptions.AsEnumerable().Where(row =>
                 filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                .CopyToDataTable().AsEnumerable().Where(row => row.Field<string>("Mode").Contains(chanCountFilter)).CopyToDataTable()
                .Select(queryStr);
            // With no matching row, the sample mode and DIO flags stay as they were and
            // ConfigChanged is not raised.
            if (configQuery.Length > 0)
            {
                var configRow = configQuery[0];
                mSampleMode = Convert.ToInt16(configRow["SampleMode"]);
                mDIO_0 = configRow["D0"].ToString() == "1";
                mDIO_1 = configRow["D1"].ToString() == "1";
                mDIO_2 = configRow["D2"].ToString() == "1";
                // The fourth flag is true only when configType is 4.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, configType == 4, false));
            }
            // ScalesChanged is raised on every call, whether a row matched or not.
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void emgConfigChanged(object sender, EventArgs e)
        {
            // The flag is set for the length of the save, so inertialConfigChanged skips its own
            // save while this one is running.
            doingConfig = true;
            SaveConfig();
            doingConfig = false;
        }

        private void inertialConfigChanged(object sender, EventArgs e)
        {
            // Saves only when no save started by emgConfigChanged is in progress.
            if (!doingConfig)
            {
                SaveConfig();
            }
        }
        private bool doingConfig = false;
    }
}

/*
 * Builds a sensor configuration panel that pairs an EMG settings control with an inertial settings
 * control and keeps both in step with rows of a sensor options DataTable. The constructor looks up
 * the row for the current sample mode and DIO bits, then builds both child controls from that
 * row's values. Choosing a layout radio button calls DoConfig. DoConfig reshapes the visible
 * columns and borders, reloads the row, pushes its values into the children and, when asked, calls
 * SaveConfig. SaveConfig works the other way: it reads the children's choices, finds the row they
 * select and raises ConfigChanged with that row's sample mode and DIO bits, while scale bounds
 * flow through the shared yMins/yMaxs arrays and ScalesChanged.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ExtensionClasses;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for Type27Config.xaml
    /// </summary>
    public partial class Type27Config : BaseConfigClass
    {
        /// <summary>
        /// Sensor type number. Its text must appear in a row's comma-separated Type column for that
        /// row to be used, and the value 17 also enables the warning check in DoConfig.
        /// </summary>
        private int mSensorType; 
        private int mSampleMode;
        /// <summary>
        /// DIO bits. D0 and D1 are part of the row lookup in LoadConfigTable, while D2 is only
        /// written by SaveConfig or a reset and reported in events.
        /// </summary>
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;

        /// <summary>
        /// Scale bounds shared with the host, with index 0 for EMG, 1 for accelerometer and 2 for
        /// gyroscope. Slot 3 is allocated but touched only through SetScales.
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;

        /// <summary>
        /// Backing fields for the yMin/yMax properties; nothing else in this class reads them.
        /// </summary>
        private double mEmgYMin; 
        private double mEmgYMax;
        private double mAccYMax;
        private double mAccYMin; 
        private double mGyroYMax; 
        private double mGyroYMin;

        private DualEmgConfig emgConfigControl;
        private InertialConfigNew inertialConfigControl;

        /// <summary>
        /// Wrappers made in code to hold the child controls inside configGrid. They are separate
        /// from emgBorder and inertialBorder, which DoConfig moves and hides.
        /// </summary>
        private Border emgBorderStyle=new Border();
        private Border inertialBorderStyle=new Border();

        /// <summary>
        /// Value taken from the row's Bandwidth column and used to pick the slot image. It is 1
        /// until a row is loaded and 0 if that column does not parse.
        /// </summary>
        private int slotCount = 1;
        /// <summary>
        /// Current layout number, matched against the AX column and the radio buttons' Tag. It
        /// stays 3 until LoadConfigTable finds a row.
        /// </summary>
        public int configType = 3;

        /// <summary>
        /// Written only by SaveConfig: true for layout 2 and false for layout 1.
        /// </summary>
        public bool gyro3008enabled;

        /// <summary>
        /// Settings copied from the chosen options row. Null means the column held the text "null"
        /// or no row has been loaded yet.
        /// </summary>
        private int? rate;
        private int? bandwidth;
        private int? range;
        private int? acc;
        private int? gyro;
        private int? orient;
        private int? aRate;
        private int? gRate;

        private bool orientationEnabled;
        private bool pryEnabled;
        public string modeDesc;

        public DataTable sensorOptions;

        /// <summary>
        /// Set by emgConfigChanged for the length of its save, so that inertialConfigChanged skips
        /// a second SaveConfig during it.
        /// </summary>
        private bool doingConfig = false;


        /// <summary>
        /// Precondition: pry must have a value, because pry.Value throws on null. Every row of
        /// options needs a string in its Type column, because each lookup splits it.
        /// </summary>
        public Type27Config(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, DataTable options, bool? pry, string[] chanNames, string[] units, System.Windows.Media.Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            sensorOptions = options;
            yMins = new double[4];
            yMaxs = new double[4];

            this.LoadViewFromUri("/UIHelpersWpf;component/Type27Config.xaml");

            // Runs before the child controls are built, so rate, bandwidth, range, acc, gyro,
            // aRate and configType hold the row's values when passed to their constructors.
            // Without a matching row they stay null and configType stays 3.
            LoadConfigTable();

            // Sample modes 30 through 39 turn on orientation in the inertial control; for example,
            // 35 gives true and 40 gives false.
            if (sampleMode >= 30 && sampleMode <= 39)
            {
                orientationEnabled = true;
            }
            else
            {
                orientationEnabled = false;
            }

            pryEnabled = pry.Value;

            emgConfigControl = new DualEmgConfig(rate, bandwidth, range, pry, type);
            emgBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as System.Windows.Media.Brush;
            emgBorderStyle.Child = emgConfigControl;

            inertialConfigControl = new InertialConfigNew(acc, gyro, orientationEnabled, pryEnabled, aRate, gRate);
            inertialBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as System.Windows.Media.Brush;
            inertialBorderStyle.Child = inertialConfigControl;

            emgBorderStyle.Margin = inertialBorderStyle.Margin = new Thickness(15, 5, 5, 5);

            // Both wrappers go in column 1 of configGrid, EMG in row 2 and inertial in row 3.
            Grid.SetRow(emgBorderStyle, 2);
            Grid.SetColumn(emgBorderStyle, 1);
            configGrid.Children.Add(emgBorderStyle);

            Grid.SetRow(inertialBorderStyle, 3);
            Grid.SetColumn(inertialBorderStyle, 1);
            configGrid.Children.Add(inertialBorderStyle);

            // Both children report scale changes through the same handler, which rebuilds
            // yMins/yMaxs from both of them.
            emgConfigControl.ConfigChanged += new EventHandler(emgConfigChanged);
            emgConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

            inertialConfigControl.ConfigChanged += new EventHandler(inertialConfigChanged);
            inertialConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

            // Basic mode hides only the scale and info grids; the configuration choices stay
            // usable.
            if(isBasic)
            {
                emgConfigControl.emgScaleGrid.Visibility = inertialConfigControl.orientInfoGrid.Visibility = inertialConfigControl.gyroInfoGrid.Visibility = inertialConfigControl.accInfoGrid.Visibility = Visibility.Collapsed;
            }

            channelList = chanInfoGrid;

            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        public override void SetConfigType()
        {
            // Selects the radio button for configType and applies its layout without saving or
            // resetting. Each Checked handler is removed before IsChecked is set and added back
            // after, so the selection never reaches radioButtonsCheckChanged, which would save and
            // might reset the sample mode. Values other than 0, 3, 4 and 5 change nothing.
            switch (configType)
            {
                case 0:
                    rbtn0.Checked -= radioButtonsCheckChanged;
                    rbtn0.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn0.Checked += radioButtonsCheckChanged;
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 3:
                    rbtn1.Checked -= radioButtonsCheckChanged;
                    rbtn1.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn1.Checked += radioButtonsCheckChanged;
                    // The analog output box is enabled only in layout 3, and only with a sample
                    // mode from 314 to 329.
                    if(SamplingMode >= 314 && SamplingMode <= 329)
                    {
                        AnalogOutputCheckbox.IsEnabled = true;
                    }
                    else
                    {
                        AnalogOutputCheckbox.IsEnabled = false;
                    }
                    break;
                case 4:
                    rbtn2.Checked -= radioButtonsCheckChanged;
                    rbtn2.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn2.Checked += radioButtonsCheckChanged;
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 5:
                    rbtn5.Checked -= radioButtonsCheckChanged;
                    rbtn5.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn5.Checked += radioButtonsCheckChanged;
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
            }
        }

        public int SamplingMode {
            get
            {
                return mSampleMode;
            }
            set {
                mSampleMode = value;
            }
        }

        /// <summary>
        /// dio_1 reads and writes mDIO_0, dio_2 maps to mDIO_1, and dio_3 maps to mDIO_2.
        /// </summary>
        public bool dio_1 {
            get 
            { 
                return mDIO_0;
            }
            set { 
                mDIO_0 = value;
            }
        }

        public bool dio_2{
            get 
            { 
                return mDIO_1;
            }
            set { 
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
        /// UpdateYVals re-sends the yMins/yMaxs arrays to the child controls. The value stored here
        /// is returned by the getter but is not copied into those arrays.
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

        public double yMaxAcc
        {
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

        private void ScaleChanged(Object sender, EventArgs a)
        {
            // The EMG control's bounds are divided by 1000 before storage, so YMax 5000 becomes 5.
            // The inertial bounds are stored unchanged, and index 3 keeps its value.
            yMins[0] = emgConfigControl.YMin / 1000;
            yMaxs[0] = emgConfigControl.YMax / 1000;
            yMins[1] = inertialConfigControl.AccYMin;
            yMins[2] = inertialConfigControl.GyroYMin;

            yMaxs[1] = inertialConfigControl.AccYMax;
            yMaxs[2] = inertialConfigControl.GyroYMax;

            if (ScalesChanged!=null)
            {
                ScalesChanged(this, new ScaleConfigs(yMins, yMaxs));
            }
        }

        public override void SetScales(double min, double max, int chan, string unit)
        {
            // Channels past the end of the four-slot arrays are ignored, and a negative channel
            // would throw. The unit argument is unused, and the children see new bounds only after
            // UpdateYVals.
            if(yMins.Length <= chan)
            {
                return;
            }
            yMins[chan] = min;
            yMaxs[chan] = max;
        }

        public override void UpdateYVals()
        {
            // Values go out exactly as stored, so EMG bounds taken in by ScaleChanged arrive here
            // already divided by 1000.
            emgConfigControl.SetYScales(yMins[0], yMaxs[0]);
            inertialConfigControl.SetAccYScales(yMins[1], yMaxs[1]);
            inertialConfigControl.SetGyroYScales(yMins[2], yMaxs[2]);
        }

        public int [] GetRateList()
        {
            // An int's text has no commas, so this yields a single filter value; for example, 17
            // gives just "17".
            var filtTypes =mSensorType.ToString().Split(',').Select(s => s.Trim());
            var key = $"EW4='1' AND AX='{configType}'";

            // Keeps rows whose Type list contains every filter value, so a Type of "17, 18" passes
            // for 17. It then applies the DataTable filter expression and returns each distinct
            // Rate in table order. CopyToDataTable throws when no row passes the type test, and
            // int.Parse throws on a Rate that is not a whole number.
            return Array.ConvertAll(sensorOptions.AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                .CopyToDataTable()
                .Select(key)
                .Select(r => r.Field<string>("Rate"))
                .Distinct()
                .ToArray(), s => int.Parse(s));
        }

        public void LoadConfigTable()
        {
            var filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            // The lookup uses sample mode, D1 and D0; D2 is not part of the key. Convert.ToInt32
            // turns each flag into 1 or 0 to match the text columns.
            var key = $"SampleMode='{mSampleMode}' AND D1='{Convert.ToInt32(mDIO_1)}' " +
                $"AND D0='{Convert.ToInt32(mDIO_0)}' AND EW4='1'";

            var filt = sensorOptions.AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                .CopyToDataTable()
                .Select(key);

            // Only the first matching row is used. With no match, every field keeps its earlier
            // value.
            if (filt.Length > 0)
            {
                var row=filt[0];

                // A column whose text is "null" gives a null setting. Any other value goes through
                // Convert.ToInt16, so it must fit in a 16-bit integer.
                bandwidth = row["BW"].ToString() != "null" ?(int) Convert.ToInt16(row["BW"]) : default(int?);
                range = row["R"].ToString() != "null" ? (int) Convert.ToInt16(row["R"]) : default(int?);
                acc = row["A"].ToString() != "null" ? (int) Convert.ToInt16(row["A"]) : default(int?);
                gyro = row["G"].ToString() != "null" ? (int) Convert.ToInt16(row["G"]) : default(int?);
                aRate= row["ARate"].ToString() != "null" ? (int) Convert.ToInt16(row["ARate"]) : default(int?);
                // A "null" AX falls back to layout 3.
                configType = row["AX"].ToString() != "null" ? Convert.ToInt16(row["AX"]) : 3;
                modeDesc = row["Mode"].ToString();

                // Orientation mode is 1 only in layout 4 and 0 otherwise.
                orient = (configType == 4) ? 1 : 0;

                // TryParse writes 0 when the text does not parse, so slotCount becomes 0, and rate
                // becomes 0 rather than null.
                int.TryParse(row["Bandwidth"].ToString(), out slotCount);
                int.TryParse(row["Rate"].ToString(), out int r);
                rate = r;
            }
        }

        public override event EventHandler ConfigChanged;

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the layout number. Every click saves, but the sample mode and
            // DIO bits are reset only when the layout actually changes, so rechecking the active
            // layout keeps the current mode.
            RadioButton btn = (RadioButton)sender;
            var previousType = configType;
            configType = Convert.ToInt16(btn.Tag);
            DoConfig(configType, true, configType != previousType);
        }

        public void DoConfig(int t, bool saveThis, bool reset)
        {
            switch (t)
            {
                case 0: //EMG + accel
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible =
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible =
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    inertialConfigControl.accGrid.Visibility =
                    inertialConfigControl.gyroGrid.Visibility =
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible=true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;

                    // Only the EMG border is shown. It spans rows 2 and 3 and borrows the inertial
                    // border's corner radius.
                    inertialBorder.Visibility = Visibility.Collapsed;
                    emgBorder.Visibility = Visibility.Visible;

                    emgBorder.CornerRadius = inertialBorder.CornerRadius;

                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 2);
                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);


                    // A reset sets the layout's starting point before LoadConfigTable runs below:
                    // sample mode 190 with only D1 set.
                    if (reset)
                    {
                        mSampleMode = 190;
                        mDIO_0 = mDIO_2 = false;
                        mDIO_1 = true;
                    }
                    break;

                case 3: //EMG+Inertial
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible =
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;

                    inertialConfigControl.accGrid.Visibility =
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    // Both borders are shown: EMG in row 2 with square corners and inertial in row
                    // 3.
                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);

                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);

                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);

                    // Detaching the handler while IsChecked is set keeps this sync from raising
                    // ConfigChanged. The box ends up checked for sample modes 314 through 329.
                    AnalogOutputCheckbox.Checked -= AnalogOutputCheckbox_Checked;
                    AnalogOutputCheckbox.IsChecked = (SamplingMode >= 314 && SamplingMode <= 329);
                    AnalogOutputCheckbox.Checked += AnalogOutputCheckbox_Checked;

                    // Reset values for this layout: sample mode 207 with only D1 set.
                    if (reset)
                    {
                        mSampleMode = 207;
                        mDIO_0 = mDIO_2 = false;
                        mDIO_1 = true;
                    }
                    break;

                case 4: //EMG + PRY
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;

                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    // This layout hides the EMG bandwidth choice and the third EMG column, and
                    // shows only inertial column 2 with the orientation grid.
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible =
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = true;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;

                    inertialConfigControl.accGrid.Visibility =
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Visible;

                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);

                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);

                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);

                    // Reset values for this layout: sample mode 208 with only D1 set.
                    if (reset)
                    {
                        mSampleMode = 208;
                        mDIO_0 = mDIO_2 = false;
                        mDIO_1 = true;
                    }
                    break;

                case 5: //Inertial only
                    // The EMG control and border are hidden, and the inertial border spans rows 2
                    // and 3.
                    emgConfigControl.Visibility = Visibility.Collapsed;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible =
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;

                    inertialConfigControl.accGrid.Visibility =
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Collapsed;

                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);

                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 2);
                    
                    // Reset values for this layout: sample mode 609 with all DIO bits cleared.
                    if (reset)
                    {
                        mSampleMode = 609;
                        mDIO_0 = mDIO_2 = false;
                        mDIO_1 = false;
                    }
                    break;
            }
            // For layouts other than 5, only the EMG rate buttons listed by some options row for
            // this layout stay enabled. Layout 5 leaves the buttons as they were.
            if (t != 5)
            {
                var rates = GetRateList();
                emgConfigControl.ToggleAllRateButtons(false);

                foreach (int r in rates)
                {
                    emgConfigControl.SetupRateButtons(r, true);
                }
            }

            // Must follow any reset above, so the row for the new sample mode and DIO bits is
            // loaded. It must also precede the copies below, which send that row's values to the
            // children.
            LoadConfigTable();

            emgConfigControl.bandwidth = bandwidth;
            emgConfigControl.range = range;
            emgConfigControl.rate = rate;
            emgConfigControl.DoConfig();

            inertialConfigControl.acc.mode = acc;
            inertialConfigControl.gyro.mode = gyro;
            inertialConfigControl.orient.mode = orient;
            inertialConfigControl.DoConfig();

            // Saving comes after the children are configured, because SaveConfig reads its values
            // back from them.
            if (saveThis)
            {
                SaveConfig();
            }

            var slotSource = "/UIHelpersWpf;component/Resources/1x_s.png";

            // Slot counts 1 to 4 pick the matching image. Anything else, including 0 from a failed
            // parse, keeps the 1x image.
            switch (slotCount)
            {
                case 1:
                    slotSource = "/UIHelpersWpf;component/Resources/1x_s.png";
                    break;
                case 2:
                    slotSource = "/UIHelpersWpf;component/Resources/2x_s.png";
                    break;
                case 3:
                    slotSource = "/UIHelpersWpf;component/Resources/3x_s.png";
                    break;
                case 4:
                    slotSource = "/UIHelpersWpf;component/Resources/4x_s.png";
                    break;
            }

            var src = new BitmapImage(new Uri(slotSource, UriKind.Relative));
            slotCountIndicator.Source = src;

            // Applies only to sensor type 17: the warning shows when rate is below 2000 or when
            // bandwidth or range is 1. A null value fails each test, so rate 1926 shows it, while
            // a null rate with bandwidth 0 and range 0 hides it. Hidden keeps the warning's layout
            // space.
            if ((rate<2000 || bandwidth==1||range==1)&&mSensorType==17)
            {
                decompWarning.Visibility = Visibility.Visible;
            }
            else
            {
                decompWarning.Visibility = Visibility.Hidden;
            }

        }

        public override event EventHandler ScalesChanged;

        public void SaveConfig()
        {
            // The children's current choices overwrite the values LoadConfigTable stored.
            rate = emgConfigControl.rate;
            bandwidth = emgConfigControl.bandwidth;
            range = emgConfigControl.range;

            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            pryEnabled = inertialConfigControl.pryEnabled;

            var gyroMode = "";
            var key = "";

            // Adds extra filters per layout: layout 1 constrains A, layout 2 constrains G, layouts
            // 3 and 5 constrain both, and layouts 0 and 4 neither. The pryEnabled value read from
            // the inertial control survives only in layout 4.
            switch (configType)
            {
                case 0: //DoubleEMG2
                    pryEnabled = false;
                    break;

                case 1: //Triple
                    gyroMode = $" AND A='{acc}'";
                    gyro3008enabled = false;
                    pryEnabled = false;
                    break;
                case 2: //Quad
                    gyroMode = $" AND G='{gyro}'";
                    gyro3008enabled = true;
                    pryEnabled = false;
                    break;
                case 3: //Full
                    gyroMode = $" AND A='{acc}' AND G='{gyro}'";
                    pryEnabled = false;
                    break;
                case 4: //PRY with Full
                    gyroMode = "";
                    break;
                case 5: //Inertial Only
                    gyroMode = $" AND A='{acc}' AND G='{gyro}'";
                    pryEnabled = false;
                    break;
            }

            var filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            // A null setting interpolates as an empty string, as in BW=''. With layout 3,
            // bandwidth 1, range 0, rate 2000, acc 2 and gyro 1, the key is EW4='1' AND BW='1' AND
            // R='0' AND AX='3' AND Rate='2000' AND A='2' AND G='1'.
            key = $"EW4='1' AND BW='{bandwidth}' AND R='{range}' AND AX='{configType}' AND Rate='{rate}'{gyroMode}" ?? "";

            var filt = sensorOptions.AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                .CopyToDataTable()
                .Select(key);

            // When a row matches, its sample mode and D0 to D2 become current, and ConfigChanged
            // reports them with layout 4 flagged as PRY. When none matches, nothing changes and
            // ConfigChanged is not raised.
            if (filt.Length > 0)
            {
                var row = filt[0];
                mSampleMode = Convert.ToInt16(row["SampleMode"]);
                mDIO_0 = row["D0"].ToString() == "1";
                mDIO_1 = row["D1"].ToString() == "1";
                mDIO_2 = row["D2"].ToString() == "1";

                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, configType == 4, pryEnabled));

            }

            // ScalesChanged is raised on every save, whether or not a row matched.
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void emgConfigChanged(object sender, EventArgs e)
        {
            doingConfig = true;
            SaveConfig();
            doingConfig = false;
        }


        private void AnalogOutputCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Reports the current sample mode with D1 set and D0, D2 and PRY cleared. It changes
            // no stored field and looks up no row.
            ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, false, true, false, false, false));
        }

        private void inertialConfigChanged(object sender, EventArgs e)
        {
            if (!doingConfig)
            {
                SaveConfig();
            }
        }

    }
}

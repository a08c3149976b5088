/*
 * Builds a settings panel that picks one sensor mode from a DataTable of options and shows
 * matching EMG and inertial child controls. The constructor looks up the row for the given sample
 * mode and DIO flags, creates both child controls from that row, places them in the grid and wires
 * their change events. Choosing a config type, through a radio button or SetConfigType, runs
 * DoConfig. DoConfig lays out the panels, enables the rates allowed for that type, reloads the row
 * and pushes its settings into the children. Edits in the children flow back through SaveConfig,
 * which finds the row for the chosen settings and raises ConfigChanged and then ScalesChanged.
 * Y-axis limits live in the shared yMins/yMaxs arrays, with index 0 for EMG, 1 for accelerometer
 * and 2 for gyro.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ColumnDefinitionExtended = ExtensionClasses.ColumnDefinitionExtended;



namespace UIHelpersWpf
{
    /// <summary>
    /// Type 17 config block
    /// </summary>
    public partial class Type17Config : BaseConfigClass
    {
        /// <summary>
        /// Sensor type number, matched against each option row's comma-separated Type column;
        /// DoConfig shows the decimation warning only when it equals 17.
        /// </summary>
        private int mSensorType;
        /// <summary>
        /// Current sample mode, used as the SampleMode key in LoadConfigTable; DoConfig can reset
        /// it and SaveConfig overwrites it from the matching row.
        /// </summary>
        private int mSampleMode;
        /// <summary>
        /// DIO flags kept as 0/1 keys for the option table; the public dio_1, dio_2 and dio_3
        /// properties read and write these three fields in order.
        /// </summary>
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;

        /// <summary>
        /// Four-slot scale arrays: slot 0 is EMG, slot 1 accelerometer, slot 2 gyro; slot 3 is
        /// written only through SetScales.
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;

        double mEmgYMin;
        double mEmgYMax;

        double mAccYMax;
        double mAccYMin;

        double mGyroYMax;
        double mGyroYMin;

        /// <summary>
        /// Child controls created in the constructor; DoConfig pushes settings into them and
        /// SaveConfig reads them back.
        /// </summary>
        QuadEmgConfig emgConfigControl;
        InertialConfigNew inertialConfigControl;
        /// <summary>
        /// Wrappers that give each child control the system control background and a margin inside
        /// configGrid.
        /// </summary>
        Border emgBorderStyle = new Border();
        Border inertialBorderStyle = new Border();

        /// <summary>
        /// Number of stream slots, parsed from the row's Bandwidth column; DoConfig maps 1 to 4 to
        /// an icon and uses the 1x icon for any other value.
        /// </summary>
        int slotCount = 1;

        /// <summary>
        /// Selected config type, the AX key in the option table; DoConfig lays out 0, 3, 4 and 5,
        /// while SaveConfig also builds filters for 1 and 2.
        /// </summary>
        public int configType = 3;

        /// <summary>
        /// Set false for config type 1 and true for type 2 by SaveConfig; no other shown code
        /// changes it.
        /// </summary>
        public Boolean gyro3008enabled;
        /// <summary>
        /// Settings taken from the selected option row; each stays null when the row holds the text
        /// "null" in that column.
        /// </summary>
        private int? rate = null;
        private int? bandwidth = null;
        private int? range = null;

        private int? acc = null;
        private int? gyro = null;
        /// <summary>
        /// Set by LoadConfigTable to 1 when the config type is 4 and to 0 otherwise, then handed to
        /// the inertial control's orientation mode.
        /// </summary>
        private int? orient = null;

        private int? aRate = null;
        private int? gRate = null;

        /// <summary>
        /// True when the constructor's sample mode lies in 30 to 39; passed to the inertial control
        /// at construction.
        /// </summary>
        private bool orientationEnabled = false;
        private bool pryEnabled = false;

        /// <summary>
        /// Text of the selected row's Mode column.
        /// </summary>
        public string modeDesc;

        /// <summary>
        /// Option table; rows are filtered on Type, SampleMode, D0, D1, EW4, AX, BW, R, A, G and
        /// Rate, and read for ARate, Mode, Bandwidth and D2.
        /// </summary>
        public DataTable sensorOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="Type17Config"/> class.
        /// </summary>
       public Type17Config(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2,
                            DataTable options, bool? pry, string[] chanNames, string[] units,
                            System.Windows.Media.Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            // Initialize this.
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            // The option table must be set before LoadConfigTable runs below, because that method
            // filters it.
            sensorOptions = options;

            yMins = new double[4];
            yMaxs = new double[4];

            // Load config.
            this.LoadViewFromUri("/UIHelpersWpf;component/Type17Config.xaml");
            // Runs before the child controls are built so that rate, bandwidth, range, acc, gyro
            // and aRate already hold the matching row's values when passed to their constructors.
            LoadConfigTable();
            // Example: a sample mode of 35 enables orientation, while 29 or 40 leaves it off.
            if ((sampleMode >= 30) && (sampleMode <= 39))
            {
                orientationEnabled = true;
            }
            else
            {
                orientationEnabled = false;
            }
            // The pry argument must carry a value; reading Value on a null nullable throws
            // InvalidOperationException.
            pryEnabled = pry.Value;
            // Setup control.
            this.emgConfigControl = new QuadEmgConfig(rate, bandwidth, range, pry, type);
            // Setup the style on the border around the emg controls.
            emgBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush; ;
            emgBorderStyle.Child = this.emgConfigControl;
            // Setup control.
            this.inertialConfigControl = new InertialConfigNew(acc, gyro, orientationEnabled, pryEnabled, aRate, gRate);
            // Setup the style on the border around the inertial controls.
            inertialBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush; ;
            inertialBorderStyle.Child = this.inertialConfigControl;
            // Add to the splitter.  Margin is adjustable.
            inertialBorderStyle.Margin = emgBorderStyle.Margin = new Thickness(15, 5, 5, 5);
            Grid.SetRow(emgBorderStyle, 2);
            Grid.SetColumn(emgBorderStyle, 1);
            configGrid.Children.Add(emgBorderStyle);
            Grid.SetRow(inertialBorderStyle, 3);
            Grid.SetColumn(inertialBorderStyle, 1);
            configGrid.Children.Add(inertialBorderStyle);
            // Add events.
            this.emgConfigControl.ConfigChanged += emgConfigChanged;
            this.emgConfigControl.ScalesChanged += ScaleChanged;
            this.inertialConfigControl.ConfigChanged += inertialConfigChanged;
            this.inertialConfigControl.ScalesChanged += ScaleChanged;

            // In basic mode the scale and info grids of both children stay collapsed; the other
            // controls remain.
            if (isBasic)
            {
                emgConfigControl.emgScaleGrid.Visibility = Visibility.Collapsed;
                inertialConfigControl.accInfoGrid.Visibility = inertialConfigControl.gyroInfoGrid.Visibility = inertialConfigControl.orientInfoGrid.Visibility = Visibility.Collapsed;
            }

                // Setup channel label
                channelList = chanInfoGrid;
            // Fills the channel list assigned just above with the given names, units, colours,
            // rates and active flags.
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        /// <summary>
        /// Selects the radio button for the current config type and lays out the panel without
        /// saving or resetting; a config type outside 0, 3, 4 and 5 changes nothing.
        /// </summary>
        public override void SetConfigType()
        {
            switch (configType)
            {
                case 0:
                    // The Checked handler is detached while IsChecked is set, so
                    // radioButtonsCheckChanged does not run and save or reset the settings; it is
                    // reattached afterwards.
                    rbtn0.Checked -= radioButtonsCheckChanged;
                    rbtn0.IsChecked = true;
                    rbtn0.Checked += radioButtonsCheckChanged;
                    DoConfig(configType, false, false);
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 3:
                    rbtn1.Checked -= radioButtonsCheckChanged;
                    rbtn1.IsChecked = true;
                    rbtn1.Checked += radioButtonsCheckChanged;
                    DoConfig(configType, false, false);
                    // Analog output can be chosen only for config type 3 with a sample mode from
                    // 314 to 329; for example 320 enables it, while 312 leaves it disabled.
                    if ((SamplingMode >= 314) && (SamplingMode <= 329))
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
                    rbtn2.Checked += radioButtonsCheckChanged;
                    DoConfig(configType, false, false);
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 5:
                    rbtn5.Checked -= radioButtonsCheckChanged;
                    rbtn5.IsChecked = true;
                    rbtn5.Checked += radioButtonsCheckChanged;
                    DoConfig(configType, false, false);
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sample mode read by SetConfigType, DoConfig and both ConfigChanged raisers; setting it
        /// does not reload the option row.
        /// </summary>
        public int SamplingMode
        {
            get { return this.mSampleMode; }
            set { this.mSampleMode = value; }
        }

        /// <summary>
        /// Gets or sets the dio_1.
        /// </summary>
        /// <value>The dio_1.</value>
        public bool dio_1
        {
            // dio_1 reads and writes the D0 flag, so SaveConfig's event carries D0, D1 and D2 in
            // that order.
            get { return this.mDIO_0; }
            set { this.mDIO_0 = value; }
        }

        /// <summary>
        /// Gets or sets the dio_2.
        /// </summary>
        /// <value>The dio_2.</value>
        public bool dio_2
        {
            // dio_2 maps to the D1 flag; the resets in DoConfig set it true for config types 0, 3
            // and 4.
            get { return this.mDIO_1; }
            set { this.mDIO_1 = value; }
        }

        /// <summary>
        /// Gets or sets the dio_3.
        /// </summary>
        /// <value>The dio_3.</value>
        public bool dio_3
        {
            // dio_3 maps to the D2 flag, which only SaveConfig and the resets in DoConfig write.
            get { return this.mDIO_2; }
            set { this.mDIO_2 = value; }
        }

        /// <summary>
        /// Gets or sets the yMinEmg.
        /// </summary>
        /// <value>The yMinEmg.</value>
        public double yMinEmg
        {
            // Each limit setter below stores the value in its field and in the matching array
            // slot, then UpdateYVals pushes all three min/max pairs to the child controls, so a
            // single change refreshes every axis.
            get { return mEmgYMin; }
            set
            {
                // Update value.
                this.mEmgYMin = value;
                yMins[0] = value;
                // Set.
                UpdateYVals();
            }
        }

        /// <summary>
        /// Gets or sets the yMaxEmg.
        /// </summary>
        /// <value>The yMaxEmg.</value>
        public double yMaxEmg
        {
            get { return mEmgYMax; }
            set
            {
                // Update value.
                this.mEmgYMax = value;
                yMaxs[0] = value;
                // Set.
                UpdateYVals();
            }
        }

        /// <summary>
        /// Gets or sets the yMaxAcc.
        /// </summary>
        /// <value>The yMaxAcc.</value>
        public double yMaxAcc
        {
            get { return mAccYMax; }
            set
            {
                // Update value.
                this.mAccYMax = value;
                yMaxs[1] = value;
                // Set.
                UpdateYVals();
            }
        }

        /// <summary>
        /// Gets or sets the yMinAcc.
        /// </summary>
        /// <value>The yMinAcc.</value>
        public double yMinAcc
        {
            get { return mAccYMin; }
            set
            {
                // Update value.
                mAccYMin = value;
                yMins[1] = value;
                // Set.
                UpdateYVals();
            }
        }

        /// <summary>
        /// Gets or sets the yMaxGyro.
        /// </summary>
        /// <value>The yMaxGyro.</value>
        public double yMaxGyro
        {
            get { return mGyroYMax; }
            set
            {
                // Update value.
                this.mGyroYMax = value;
                yMaxs[2] = value;
                // Set.
                UpdateYVals();
            }
        }

        /// <summary>
        /// Gets or sets the yMinGyro.
        /// </summary>
        /// <value>The yMinGyro.</value>
        public double yMinGyro
        {
            get { return mGyroYMin; }
            set
            {
                // Update value.
                this.mGyroYMin = value;
                yMins[2] = value;
                // Set.
                UpdateYVals();
            }
        }

        /// <summary>
        /// Handles the ScaleChanged event of the emgConfigControl and inertialConfigControl controls.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="a">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ScaleChanged(object sender, EventArgs a)
        {
            // Setup new array.
            yMins[0] = emgConfigControl.YMin / 1000.0;
            // The EMG control's limits are divided by 1000 here, so a YMax of 500 becomes 0.5 in
            // slot 0; the inertial limits are copied unchanged.
            yMaxs[0] = emgConfigControl.YMax / 1000.0;
            yMins[1] = inertialConfigControl.AccYMin;
            yMins[2] = inertialConfigControl.GyroYMin;
            yMaxs[1] = inertialConfigControl.AccYMax;
            yMaxs[2] = inertialConfigControl.GyroYMax;

            // Raise event...
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        /// <summary>
        /// Sets the scales.
        /// </summary>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        /// <param name="chan">The chan.</param>
        /// <param name="unit">The unit.</param>
        public override void SetScales(double min, double max, int chan, string unit)
        {
            // A channel of 4 or more is ignored, since the arrays hold four slots.
            if (yMins.Length <= chan)
            {
                return;
            }
            yMins[chan] = min;
            yMaxs[chan] = max;
        }

        /// <summary>
        /// Updates the Y vals.
        /// </summary>
        public override void UpdateYVals()
        {
            // Sends slots 0, 1 and 2 to the EMG, accelerometer and gyro scales; slot 3 is not
            // sent.
            emgConfigControl.SetYScales(yMins[0], yMaxs[0]);
            inertialConfigControl.SetAccYScales(yMins[1], yMaxs[1]);
            inertialConfigControl.SetGyroYScales(yMins[2], yMaxs[2]);
        }
        /// <summary>
        /// Gets the rate list.
        /// </summary>
        /// <returns>System.Int32[].</returns>
        public int[] GetRateList()
        {
            {
                // Setup filter.
                var filtTypes = this.mSensorType.ToString().Split(',').Select((s) => { return s.Trim(); });
                // A row passes the type test when any comma-separated, trimmed entry of its Type
                // column equals the sensor type number; for example type 17 matches "12, 17". The
                // remaining rows must also have EW4 of 1 and AX equal to the config type.
                string filt = "EW4='1' AND AX='" + this.configType + "'";

                // Filter.
                var a = (from DataRow row in this.sensorOptions.AsEnumerable()
                         where filtTypes.All((f) => { return row.Field<string>("Type").Split(',').Any((v) => { return (v.Trim() == f); }); })
                         select row).CopyToDataTable().Select(filt);

                // Get.
                var b = (from dr in a
                         select dr.Field<string>("Rate")).Distinct();

                // Return result.
                return Array.ConvertAll<string, int>(b.ToArray(), s => int.Parse(s));
            }
        }

        /// <summary>
        /// Loads the config table.
        /// </summary>
        public void LoadConfigTable()
        {
            {
                // Setup filter.
                var filtTypes = this.mSensorType.ToString().Split(',').Select((s) => { return s.Trim(); });
                // Booleans become 0 or 1 here, so the flags match the text 0/1 values in the D0
                // and D1 columns.
                string filt = "SampleMode='" + this.mSampleMode + "' AND D1='" + Convert.ToInt32(this.mDIO_1) + "' AND D0='" + Convert.ToInt32(this.mDIO_0) + "' AND EW4='1'";

                // Filter.
                var a = (from DataRow row in this.sensorOptions.AsEnumerable()
                         where filtTypes.All((f) => { return row.Field<string>("Type").Split(',').Any((v) => { return (v.Trim() == f); }); })
                         select row).CopyToDataTable().Select(filt);

                if (a.Length > 0)
                {
                    var dr = a[0];
                    // Save the various settings.
                    this.bandwidth = dr["BW"].ToString() == "null" ? (int?)null : (int)Convert.ToInt16(dr["BW"]);
                    this.range = dr["R"].ToString() == "null" ? (int?)null : (int)Convert.ToInt16(dr["R"]);
                    this.acc = dr["A"].ToString() == "null" ? (int?)null : (int)Convert.ToInt16(dr["A"]);
                    this.gyro = dr["G"].ToString() == "null" ? (int?)null : (int?)Convert.ToInt16(dr["G"]);
                    this.aRate = dr["ARate"].ToString() == "null" ? (int?)null : (int?)Convert.ToInt16(dr["ARate"]);
                    // An AX of "null" selects config type 3, and orient below becomes 1 only when
                    // the resulting type is 4.
                    this.configType = dr["AX"].ToString() == "null" ? 3 : Convert.ToInt16(dr["AX"]);
                    modeDesc = dr["Mode"].ToString();
                    orient = configType == 4 ? 1 : 0;

                    //Get whether bluetooth stream has three/four slots
                    Int32.TryParse(dr["Bandwidth"].ToString(), out slotCount);

                    int tempRate = 1000;
                    // When Rate is not a whole number, TryParse sets tempRate to 0.
                    Int32.TryParse(dr["Rate"].ToString(), out tempRate);
                    this.rate = tempRate;
                }

            }
        }

        /// <summary>
        /// Raised by SaveConfig when a matching option row is found, and by the analog output
        /// checkbox.
        /// </summary>
        public override event EventHandler ConfigChanged;

        /// <summary>
        /// The radio button's Tag holds the config type number; the settings are saved on every
        /// click, but the sample mode and DIO flags are reset only when the type really changes.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            var old = configType;
            configType = Convert.ToInt16(rb.Tag);
            DoConfig(configType, true, old != configType);
        }

        /// <summary>
        /// Applies the given config type to the child controls.
        /// </summary>
        /// <param name="t">The config type.</param>
        /// <param name="saveThis">Whether to save the config afterwards.</param>
        /// <param name="reset">Whether to reset the sample mode and DIO flags.</param>
        public void DoConfig(int t, bool saveThis, bool reset)
        {
            // Setup.
            switch (t)
            {
                
                // EMG only: the inertial panel is collapsed and the EMG border spans rows 2 and 3,
                // taking the inertial border's corner radius.
                case 0:
                    // Set columns visible.
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    inertialConfigControl.accGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    inertialBorder.Visibility = Visibility.Collapsed;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = inertialBorder.CornerRadius;
                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 2);
                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);
                    // Set.
                    if (reset)
                    {
                        // The reset sets sample mode 296 and D1 on with D0 and D2 off, so
                        // LoadConfigTable below looks up that row.
                        this.mSampleMode = 296;
                        dio_2 = true;
                        dio_1 = dio_3 = false;
                    }
                    break;
                // EMG with accelerometer and gyro: all three EMG columns are shown along with
                // inertial columns 0 and 1, and the two borders share rows 2 and 3 with square
                // corners.
                case 3:
                    // Set columns visible.
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    // Set columns visible.
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;
                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);
                    // The checkbox is set from the 314 to 329 range with its Checked handler
                    // detached, so laying out the panel does not raise ConfigChanged.
                    AnalogOutputCheckbox.Checked -= AnalogOutputCheckbox_Checked;
                    AnalogOutputCheckbox.IsChecked = (SamplingMode >= 314) && (SamplingMode <= 329);
                    AnalogOutputCheckbox.Checked += AnalogOutputCheckbox_Checked;
                    // Set.
                    if (reset)
                    {
                        this.mSampleMode = 312;
                        dio_2 = true;
                        dio_1 = dio_3 = false;
                    }
                    break;
                // EMG with orientation: the EMG bandwidth column and grid are hidden and only
                // inertial column 2, the orientation panel, is shown.
                case 4:
                    // Set columns visible.
                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Collapsed;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Visible;
                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;
                    emgBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);
                    // Set.
                    if (reset)
                    {
                        this.mSampleMode = 313;
                        dio_2 = true;
                        dio_1 = dio_3 = false;
                    }
                    break;
                // Inertial only: the EMG border is collapsed and the inertial border spans rows 2
                // and 3.
                case 5:
                    // Set columns visible.
                    emgConfigControl.Visibility = Visibility.Collapsed;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    // Set columns visible.
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;
                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Collapsed;
                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 2);
                    // Set.
                    if (reset)
                    {
                        // The reset sets sample mode 609 and clears all three DIO flags.
                        this.mSampleMode = 609;
                        dio_1 = dio_2 = dio_3 = false;
                    }
                    break;
                default:
                    break;
            }

            // Update the ranges...
            if (t != 5)
            {
                // Update the available rates.
                var b = GetRateList();
                emgConfigControl.ToggleAllRateButtons(false);
                foreach (var rat in b)
                {
                    emgConfigControl.SetupRateButtons(rat, true);
                }
            }

            // Update config.
            LoadConfigTable();
            emgConfigControl.bandwidth = this.bandwidth;
            emgConfigControl.range = this.range;
            emgConfigControl.rate = this.rate;
            emgConfigControl.DoConfig();
            inertialConfigControl.acc.mode = this.acc;
            inertialConfigControl.gyro.mode = this.gyro;
            inertialConfigControl.orient.mode = this.orient;
            inertialConfigControl.DoConfig();

            // Save...
            if (saveThis)
            {
                // Saving runs after the children have been updated, so SaveConfig reads the values
                // just pushed to them.
                SaveConfig();
            }

            // Setup icon.
            var x = "/UIHelpersWpf;component/Resources/1x_s.png";
            // Example: a slotCount of 3 shows 3x_s.png, while 0 or 5 keeps 1x_s.png.
            switch (this.slotCount)
            {
                case 1:
                    x = "/UIHelpersWpf;component/Resources/1x_s.png";
                    break;
                case 2:
                    x = "/UIHelpersWpf;component/Resources/2x_s.png";
                    break;
                case 3:
                    x = "/UIHelpersWpf;component/Resources/3x_s.png";
                    break;
                case 4:
                    x = "/UIHelpersWpf;component/Resources/4x_s.png";
                    break;
                default:
                    break;
            }
            var img = new BitmapImage(new Uri(x, UriKind.Relative));
            this.slotCountIndicator.Source = img;

            // Setup the decimation icon.
            if ((this.rate < 2000) || (this.bandwidth == 1) || (this.range == 1))
            {
                if (this.mSensorType == 17)
                {
                    this.decompWarning.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.decompWarning.Visibility = System.Windows.Visibility.Hidden; ;
                }
            }
            else
            {
                this.decompWarning.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Raised by ScaleChanged and at the end of every SaveConfig call.
        /// </summary>
        public override event EventHandler ScalesChanged;

        /// <summary>
        /// Saves the config.
        /// </summary>
        public void SaveConfig()
        {
            // Get the settings.
            this.rate = emgConfigControl.rate;
            this.bandwidth = emgConfigControl.bandwidth;
            this.range = emgConfigControl.range;
            this.acc = inertialConfigControl.acc.mode;
            this.gyro = inertialConfigControl.gyro.mode;
            pryEnabled = inertialConfigControl.pryEnabled;

            // Setup filter.
            string accFilt = "";
            string gyroFilt = "";
            switch (configType)
            {
                // Per config type, the filter gains accelerometer and gyro clauses, and pry is
                // turned off for every type except 4.
                case (0):   // EMG Only.
                    pryEnabled = false;
                    break;
                case (1):   // Inertial + acc.
                    accFilt = " AND A='" + acc + "'";
                    gyro3008enabled = false;
                    pryEnabled = false;
                    break;
                case (2):
                    gyroFilt = " AND G='" + gyro + "'";
                    gyro3008enabled = true;
                    pryEnabled = false;
                    break;
                case (3):
                    accFilt = " AND A='" + acc + "' AND G='" + gyro + "'";
                    pryEnabled = false;
                    break;
                case (4):
                    accFilt = "";
                    break;
                case (5):
                    accFilt = " AND A='" + acc + "' AND G='" + gyro + "'";
                    pryEnabled = false;
                    break;
                default:
                    break;
            }
            var filtTypes = this.mSensorType.ToString().Split(',').Select((s) => { return s.Trim(); });
            // Example: bandwidth 2, range 1, config type 3, rate 2000, acc 1 and gyro 0 give
            // "EW4='1' AND BW='2' AND R='1' AND AX='3' AND Rate='2000' AND A='1' AND G='0'".
            string filt = "EW4='1' AND BW='"
                + bandwidth
                + "' AND R='" + range
                + "' AND AX='" + configType
                + "' AND Rate='" + rate
                + "'" + accFilt + gyroFilt;

            // Filter.
            var a = (from DataRow row in this.sensorOptions.AsEnumerable()
                     where filtTypes.All((f) => { return row.Field<string>("Type").Split(',').Any((v) => { return (v.Trim() == f); }); })
                     select row).CopyToDataTable().Select(filt);

            // When no row matches, the sample mode and DIO flags stay as they were and
            // ConfigChanged is not raised, though ScalesChanged below still is.
            if (a.Length > 0)
            {
                var dr = a[0];
                this.mSampleMode = Convert.ToInt16(dr["SampleMode"]);
                mDIO_0 = dr["D0"].ToString() == "1";
                mDIO_1 = dr["D1"].ToString() == "1";
                mDIO_2 = dr["D2"].ToString() == "1";
                // The fifth argument is true only for config type 4.
                ConfigChanged?.Invoke(this, new SensorConfigs(this.SamplingMode, this.dio_1, this.dio_2, this.dio_3, configType == 4, pryEnabled));
            }

            // Raise event.
            ScalesChanged?.Invoke(this, new ScaleConfigs(this.yMins, this.yMaxs));
        }

        /// <summary>
        /// Emgs the config changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="a">The <see cref="EventArgs"/> instance containing the event data.</param>
        private bool doingConfig = false;
        /// <summary>
        /// The flag is set while this save runs, so inertialConfigChanged skips its own save if it
        /// fires during this call.
        /// </summary>
        private void emgConfigChanged(object sender, EventArgs e)
        {
            doingConfig = true;
            SaveConfig();
            doingConfig = false;
        }
        /// <summary>
        /// Handles the Checked event of the analog output checkbox.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void AnalogOutputCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Sends the current sample mode with fixed flag values instead of the stored DIO
            // flags.
            ConfigChanged?.Invoke(this, new SensorConfigs(this.SamplingMode, false, true, false, false, false));
        }

        /// <summary>
        /// Inerts the config changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="a">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void inertialConfigChanged(object sender, EventArgs e)
        {
            // Saves only when no EMG-triggered save is in progress.
            if (!doingConfig)
            {
                SaveConfig();
            }
        }

    }
}

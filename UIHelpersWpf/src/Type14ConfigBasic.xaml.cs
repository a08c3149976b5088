/*
 * Drives a two-panel sensor configuration view, one panel for EMG and one for inertial settings,
 * from a DataTable of sensor option rows. The constructor filters that table by sensor type,
 * sample mode and DIO flags to pick a starting row, then builds the two child controls from it.
 * Choosing a config type, through the radio buttons or SetConfigType, runs DoConfig. DoConfig
 * shows or hides panels and columns, enables the allowed rate buttons and reloads the row. When a
 * child reports a change, SaveConfig looks up the row that matches the current selections. It
 * copies that row's sample mode and DIO flags back and raises ConfigChanged with a SensorConfigs.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UIHelpersWpf {
    
    
    /// <summary>
    /// Type14ConfigBasic
    /// </summary>
    public partial class Type14ConfigBasic : UIHelpersWpf.BaseConfigClass {
        /// <summary>
        /// Wrapper that gives the EMG child a control-coloured background and margin inside
        /// configGrid.
        /// </summary>
        private System.Windows.Controls.Border emgBorderStyle = new System.Windows.Controls.Border();

        private System.Windows.Controls.Border inertialBorderStyle = new System.Windows.Controls.Border();

        /// <summary>
        /// Starts at 3, but LoadConfigTable replaces it with the matched row's AX value and radio
        /// button clicks replace it again.
        /// </summary>
        public int configType = 3;

        /// <summary>
        /// Only its ToString form is used, to match against the comma-separated Type column of
        /// sensorOptions.
        /// </summary>
        private int mSensorType;

        private int mSampleMode;

        private bool mDIO_0;

        private bool mDIO_1;

        private bool mDIO_2;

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

        private EmgConfigBasic emgConfigControl;

        private InertialConfigBasicNew inertialConfigControl;

        /// <summary>
        /// Set only by SaveConfig: false for config type 1, true for type 2, and left unchanged for
        /// the other types.
        /// </summary>
        public bool gyro3008enabled = false;

        /// <summary>
        /// The nullable fields below hold the current row's settings. LoadConfigTable fills them
        /// from the table, SaveConfig fills them from the child controls, and DoConfig pushes them
        /// into the children.
        /// </summary>
        private int? rate;

        private int? bandwidth;

        private int? range;

        private int? acc;

        private int? gyro;

        private int? orient;

        /// <summary>
        /// Passed to the inertial child at construction only; it is true when the initial sample
        /// mode lies in 30 to 39 inclusive.
        /// </summary>
        private bool orientationEnabled;

        private bool pryEnabled;

        public string modeDesc;

        /// <summary>
        /// Read from the row's Bandwidth column; it stays 0 when that text is not an integer.
        /// </summary>
        public int slotCount;

        public System.Data.DataTable sensorOptions;

        /// <summary>
        /// Set only while emgConfigChanged is saving, so inertialConfigChanged skips its own save
        /// if the inertial child reports a change during that save.
        /// </summary>
        private bool doingConfig;

        public Type14ConfigBasic(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, System.Data.DataTable options, bool? pry) {
            this.mSensorType = type;
            this.mSampleMode = sampleMode;
            this.mDIO_0 = DIO_0;
            this.mDIO_1 = DIO_1;
            this.mDIO_2 = DIO_2;
            this.sensorOptions = options;
            for (int a = 0; (a < 4); a++) {
                this.yMins = new double[4];
                this.yMaxs = new double[4];
            }
            // Must run first: it sets configGrid, the radio buttons and the other named XAML
            // elements that the code below uses.
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/Type14ConfigBasic.xaml");
            // Runs before the children are created because their constructors take rate,
            // bandwidth, range, acc and gyro from the matched row.
            this.LoadConfigTable();
            if (((sampleMode >= 30) 
                        && (sampleMode <= 39))) {
                this.orientationEnabled = true;
            }
            else {
                this.orientationEnabled = false;
            }
            // A null pry argument counts as false here, but the EMG child below still receives the
            // nullable value.
            this.pryEnabled = pry.GetValueOrDefault();
            this.emgConfigControl = new EmgConfigBasic(this.rate, this.bandwidth, this.range, pry);
            this.emgBorderStyle.Background = (this.FindResource(SystemColors.ControlBrushKey) as System.Windows.Media.Brush);
            this.emgBorderStyle.Child = this.emgConfigControl;
            // Sensor type 19 gets a different label on the EMG wide-bandwidth toggle.
            if ((this.mSensorType == 19)) {
                this.emgConfigControl.tbtnBwWide.Content = "10-2000Hz";
            }
            this.inertialConfigControl = new InertialConfigBasicNew(this.acc, this.gyro, this.orientationEnabled, this.pryEnabled);
            this.inertialBorderStyle.Background = (this.FindResource(SystemColors.ControlBrushKey) as System.Windows.Media.Brush);
            this.inertialBorderStyle.Child = this.inertialConfigControl;
            // Both wrappers share one Thickness of 15 on the left and 5 elsewhere. Row 2 holds EMG
            // and row 3 inertial, both in column 1.
            System.Windows.Thickness b = new System.Windows.Thickness(15.0, 5.0, 5.0, 5.0);
            this.inertialBorderStyle.Margin = b;
            this.emgBorderStyle.Margin = b;
            Grid.SetRow(this.emgBorderStyle, 2);
            Grid.SetColumn(this.emgBorderStyle, 1);
            this.configGrid.Children.Add(this.emgBorderStyle);
            Grid.SetRow(this.inertialBorderStyle, 3);
            Grid.SetColumn(this.inertialBorderStyle, 1);
            this.configGrid.Children.Add(this.inertialBorderStyle);
            // Subscribed last, so none of the setup above can reach SaveConfig through these
            // handlers.
            this.emgConfigControl.ConfigChanged += new System.EventHandler(this.emgConfigChanged);
            this.inertialConfigControl.ConfigChanged += new System.EventHandler(this.inertialConfigChanged);
        }
        
        /// <summary>
        /// Applies the config type chosen by LoadConfigTable once the view is loaded, when the XAML
        /// elements and children exist.
        /// </summary>
        private void BaseConfigClass_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.SetConfigType();
        }
        
        /// <summary>
        /// Each case unhooks the radio button's Checked handler before setting IsChecked. Otherwise
        /// radioButtonsCheckChanged would run DoConfig again with saving and resetting. DoConfig
        /// runs here with both flags off, so only the layout and child settings change. A
        /// configType outside 0 to 5 changes nothing.
        /// </summary>
        public override void SetConfigType() {
            switch (this.configType) {
                case 0:
                    this.rbtn0.Checked -= this.radioButtonsCheckChanged;
                    this.rbtn0.IsChecked = true;
                    this.DoConfig(this.configType, false, false);
                    this.rbtn0.Checked += this.radioButtonsCheckChanged;
                    // Analog output can be chosen only for config types 1 and 2.
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 1:
                    this.rbtn1.Checked -= this.radioButtonsCheckChanged;
                    this.rbtn1.IsChecked = true;
                    this.DoConfig(this.configType, false, false);
                    this.rbtn1.Checked += this.radioButtonsCheckChanged;
                    this.AnalogOutputCheckbox.IsEnabled = true;
                    break;
                case 2:
                    this.rbtn2.Checked -= this.radioButtonsCheckChanged;
                    this.rbtn2.IsChecked = true;
                    this.DoConfig(this.configType, false, false);
                    this.rbtn2.Checked += this.radioButtonsCheckChanged;
                    this.AnalogOutputCheckbox.IsEnabled = true;
                    break;
                case 3:
                    this.rbtn3.Checked -= this.radioButtonsCheckChanged;
                    this.rbtn3.IsChecked = true;
                    this.DoConfig(this.configType, false, false);
                    this.rbtn3.Checked += this.radioButtonsCheckChanged;
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 4:
                    this.rbtn4.Checked -= this.radioButtonsCheckChanged;
                    this.rbtn4.IsChecked = true;
                    this.DoConfig(this.configType, false, false);
                    this.rbtn4.Checked += this.radioButtonsCheckChanged;
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 5:
                    this.rbtn5.Checked -= this.radioButtonsCheckChanged;
                    this.rbtn5.IsChecked = true;
                    this.DoConfig(this.configType, false, false);
                    this.rbtn5.Checked += this.radioButtonsCheckChanged;
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    break;
            }
        }
        
        /// <summary>
        /// A plain setter: changing the mode here neither reloads the table nor raises
        /// ConfigChanged.
        /// </summary>
        public int SamplingMode {
            get {
                return this.mSampleMode;
            }
            set {
                this.mSampleMode = value;
            }
        }
        
        /// <summary>
        /// dio_1, dio_2 and dio_3 read and write mDIO_0, mDIO_1 and mDIO_2 in that order, and
        /// SaveConfig passes them to SensorConfigs in that order.
        /// </summary>
        public bool dio_1 {
            get {
                return this.mDIO_0;
            }
            set {
                this.mDIO_0 = value;
            }
        }
        
        public bool dio_2 {
            get {
                return this.mDIO_1;
            }
            set {
                this.mDIO_1 = value;
            }
        }
        
        public bool dio_3 {
            get {
                return this.mDIO_2;
            }
            set {
                this.mDIO_2 = value;
            }
        }
        
        /// <summary>
        /// Each y-limit setter stores its value and then calls UpdateYVals.
        /// </summary>
        public double yMinEmg {
            get {
                return this.mEmgYMin;
            }
            set {
                this.mEmgYMin = value;
                this.UpdateYVals();
            }
        }
        
        public double yMaxEmg {
            get {
                return this.mEmgYMax;
            }
            set {
                this.mEmgYMax = value;
                this.UpdateYVals();
            }
        }
        
        public double yMaxAcc {
            get {
                return this.mAccYMax;
            }
            set {
                this.mAccYMax = value;
                this.UpdateYVals();
            }
        }
        
        public double yMinAcc {
            get {
                return this.mAccYMin;
            }
            set {
                this.mAccYMin = value;
                this.UpdateYVals();
            }
        }
        
        public double yMaxGyro {
            get {
                return this.mGyroYMax;
            }
            set {
                this.mGyroYMax = value;
                this.UpdateYVals();
            }
        }
        
        public double yMinGyro {
            get {
                return this.mGyroYMin;
            }
            set {
                this.mGyroYMin = value;
                this.UpdateYVals();
            }
        }
        
        public double yMaxMag {
            get {
                return this.mMagYMax;
            }
            set {
                this.mMagYMax = value;
                this.UpdateYVals();
            }
        }
        
        public double yMinMag {
            get {
                return this.mMagYMin;
            }
            set {
                this.mMagYMin = value;
                this.UpdateYVals();
            }
        }
        
        /// <summary>
        /// Picks the first table row whose Type list contains the sensor type and whose SampleMode,
        /// D1 and D0 match the current fields with EW4 set to 1. It then copies that row's settings
        /// into the fields; mDIO_2 takes no part in the match.
        /// </summary>
        public void LoadConfigTable() {
            // mSensorType is an int, so this always yields one token, for example "19".
            IEnumerable<string> filtTypes = this.mSensorType.ToString().Split(',').Select<string, string>(s => s.Trim());
            // A row with Type "17, 19" matches 19 because each entry is trimmed. If no row matches
            // the type, CopyToDataTable throws InvalidOperationException. For mode 45, D1 true and
            // D0 false the filter reads SampleMode='45' AND D1='1' AND D0='0' AND EW4='1'.
            System.Data.DataRow[] rowArray = sensorOptions
                .AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable()
                .Select(("SampleMode='" 
                                + (this.mSampleMode + ("\' AND D1=\'" 
                                + (Convert.ToInt32(this.mDIO_1) 
                                + ("\' AND D0=\'" 
                                + (Convert.ToInt32(this.mDIO_0) + "\' AND EW4=\'1\'")))))));
            // With no matching row, every field keeps its previous value.
            if ((rowArray.Length != 0)) {
                System.Data.DataRow row = rowArray[0];
                // Cells holding the literal text "null" become null; any other text must convert
                // to a 16-bit integer or Convert throws.
                this.bandwidth = ((row["BW"].ToString() == "null") 
                            ? null 
                            : ((int?)(Convert.ToInt16(row["BW"]))));
                this.range = ((row["R"].ToString() == "null") 
                            ? null 
                            : ((int?)(Convert.ToInt16(row["R"]))));
                this.acc = ((row["A"].ToString() == "null") 
                            ? null 
                            : ((int?)(Convert.ToInt16(row["A"]))));
                this.gyro = ((row["G"].ToString() == "null") 
                            ? null 
                            : ((int?)(Convert.ToInt16(row["G"]))));
                // This can change configType while DoConfig is running, because DoConfig calls
                // this method after its switch.
                this.configType = ((row["AX"].ToString() == "null") 
                            ? 3 
                            : Convert.ToInt16(row["AX"]));
                int.TryParse(row["Bandwidth"].ToString(), out this.slotCount);
                this.modeDesc = row["Mode"].ToString();
                // Orientation mode is 1 only for config type 4 and 0 otherwise, so it follows AX
                // and has no column of its own.
                this.orient = ((this.configType == 4) 
                            ? ((int?)(1)) 
                            : ((int?)(0)));
                // An empty or non-numeric Rate leaves ra at 0, so rate becomes 0 and not null.
                int ra;
                int.TryParse(row["Rate"].ToString(), out ra);
                this.rate = ra;
            }
        }
        
        public override event System.EventHandler ConfigChanged;
        
        /// <summary>
        /// The radio button's Tag holds the config type number. It saves the new configuration, and
        /// it resets the sample mode and DIO flags only when the type actually changed. Clicking
        /// the same type again saves without a reset.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.RadioButton send = (System.Windows.Controls.RadioButton)(sender);
            int oldType = this.configType;
            this.configType = Convert.ToInt16(send.Tag);
            this.DoConfig(this.configType, true, (this.configType != oldType));
        }
        
        /// <summary>
        /// t selects the layout. In the inertial child, columns 0, 1 and 2 go with the acc, gyro
        /// and orient grids, and the EMG child's three columns follow the panel's visibility. reset
        /// writes a fixed starting sample mode and DIO set for t before LoadConfigTable runs, so
        /// the lookup uses those values. saveThis ends with SaveConfig, which raises ConfigChanged
        /// when a row matches.
        /// </summary>
        public void DoConfig(int t, bool saveThis, bool reset) {
            switch (t) {
                case 0:
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[0])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[1])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[2])).Visible = false;
                    // Type 0 hides everything inertial and shows only EMG.
                    this.inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.emgConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[2])).Visible = true;
                    this.emgConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.bandwidthGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.rangeGrid.Visibility = System.Windows.Visibility.Visible;
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    // The inertial border is collapsed and the EMG border spans rows 2 and 3,
                    // taking over the inertial border's rounded corners so the lone panel keeps
                    // its outline.
                    this.inertialBorder.Visibility = System.Windows.Visibility.Collapsed;
                    this.emgBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.CornerRadius = this.inertialBorder.CornerRadius;
                    Grid.SetRow(this.emgBorder, 2);
                    Grid.SetRowSpan(this.emgBorder, 2);
                    Grid.SetRow(this.inertialBorder, 3);
                    Grid.SetRowSpan(this.inertialBorder, 1);
                    // DIO 0 and 2 are cleared and DIO 1 is set, the same flags as types 1 to 4;
                    // only type 5 clears DIO 1 as well.
                    if (reset) {
                        this.mSampleMode = 40;
                        this.mDIO_0 = this.mDIO_2 = false;
                        this.mDIO_1 = true;
                    }
                    break;
                case 1:
                    this.emgConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[2])).Visible = true;
                    this.emgConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.bandwidthGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.rangeGrid.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[1])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[2])).Visible = false;
                    // Type 1 shows the accelerometer only.
                    this.inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Visible;
                    this.inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.AnalogOutputCheckbox.IsEnabled = true;
                    this.inertialBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.Visibility = System.Windows.Visibility.Visible;
                    // Two stacked borders share one outline, so the EMG border's own corners are
                    // squared.
                    this.emgBorder.CornerRadius = new System.Windows.CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(this.emgBorder, 2);
                    Grid.SetRowSpan(this.emgBorder, 1);
                    Grid.SetRow(this.inertialBorder, 3);
                    Grid.SetRowSpan(this.inertialBorder, 1);
                    // The handler is detached so that setting IsChecked here does not rewrite the
                    // sample mode or raise ConfigChanged. The box is ticked only when the current
                    // mode is the analog-output mode for this type, 3.
                    this.AnalogOutputCheckbox.Checked -= this.AnalogOutputCheckbox_Checked;
                    this.AnalogOutputCheckbox.IsChecked = (this.SamplingMode == 3);
                    this.AnalogOutputCheckbox.Checked += this.AnalogOutputCheckbox_Checked;
                    if (reset) {
                        this.mSampleMode = 45;
                        this.mDIO_0 = this.mDIO_2 = false;
                        this.mDIO_1 = true;
                    }
                    break;
                // Type 2 mirrors type 1 with the gyroscope in place of the accelerometer and
                // analog-output mode 7.
                case 2:
                    this.emgConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[2])).Visible = true;
                    this.emgConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.bandwidthGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.rangeGrid.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[0])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[2])).Visible = false;
                    this.inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Visible;
                    this.inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.AnalogOutputCheckbox.IsEnabled = true;
                    this.inertialBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.CornerRadius = new System.Windows.CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(this.emgBorder, 2);
                    Grid.SetRowSpan(this.emgBorder, 1);
                    Grid.SetRow(this.inertialBorder, 3);
                    Grid.SetRowSpan(this.inertialBorder, 1);
                    this.AnalogOutputCheckbox.Checked -= this.AnalogOutputCheckbox_Checked;
                    this.AnalogOutputCheckbox.IsChecked = (this.SamplingMode == 7);
                    this.AnalogOutputCheckbox.Checked += this.AnalogOutputCheckbox_Checked;
                    if (reset) {
                        this.mSampleMode = 49;
                        this.mDIO_0 = this.mDIO_2 = false;
                        this.mDIO_1 = true;
                    }
                    break;
                // Type 3 shows acc and gyro together; analog output is disabled.
                case 3:
                    this.emgConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[2])).Visible = true;
                    this.emgConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.bandwidthGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.rangeGrid.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[2])).Visible = false;
                    this.inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Visible;
                    this.inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Visible;
                    this.inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    this.inertialBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.CornerRadius = new System.Windows.CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(this.emgBorder, 2);
                    Grid.SetRowSpan(this.emgBorder, 1);
                    Grid.SetRow(this.inertialBorder, 3);
                    Grid.SetRowSpan(this.inertialBorder, 1);
                    if (reset) {
                        this.mSampleMode = 65;
                        this.mDIO_0 = this.mDIO_2 = false;
                        this.mDIO_1 = true;
                    }
                    break;
                // Type 4 shows only the orientation grid in the inertial panel.
                case 4:
                    this.emgConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[2])).Visible = true;
                    this.emgConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.bandwidthGrid.Visibility = System.Windows.Visibility.Visible;
                    this.emgConfigControl.rangeGrid.Visibility = System.Windows.Visibility.Visible;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[0])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[1])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[2])).Visible = true;
                    this.inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Visible;
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    this.inertialBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.Visibility = System.Windows.Visibility.Visible;
                    this.emgBorder.CornerRadius = new System.Windows.CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(this.emgBorder, 2);
                    Grid.SetRowSpan(this.emgBorder, 1);
                    Grid.SetRow(this.inertialBorder, 3);
                    Grid.SetRowSpan(this.inertialBorder, 1);
                    if (reset) {
                        this.mSampleMode = 66;
                        this.mDIO_0 = this.mDIO_2 = false;
                        this.mDIO_1 = true;
                    }
                    break;
                // Type 5 hides the EMG side entirely and shows acc and gyro.
                case 5:
                    this.emgConfigControl.Visibility = System.Windows.Visibility.Collapsed;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[0])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[1])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.emgConfigControl.emgConfigGrid.ColumnDefinitions[2])).Visible = false;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[0])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[1])).Visible = true;
                    ((global::ExtensionClasses.ColumnDefinitionExtended)(this.inertialConfigControl.gLayout.ColumnDefinitions[2])).Visible = false;
                    this.inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Visible;
                    this.inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Visible;
                    this.inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.AnalogOutputCheckbox.IsEnabled = false;
                    this.inertialBorder.Visibility = System.Windows.Visibility.Visible;
                    // Row placement is swapped: inertial spans rows 2 and 3 and the hidden EMG
                    // border is moved to row 3.
                    this.emgBorder.Visibility = System.Windows.Visibility.Collapsed;
                    Grid.SetRow(this.emgBorder, 3);
                    Grid.SetRowSpan(this.emgBorder, 1);
                    Grid.SetRow(this.inertialBorder, 2);
                    Grid.SetRowSpan(this.inertialBorder, 2);
                    if (reset) {
                        this.mSampleMode = 609;
                        this.mDIO_0 = this.mDIO_2 = false;
                        this.mDIO_1 = false;
                    }
                    break;
            }
            // Rate buttons are rebuilt only when the EMG panel is shown. All are disabled, then
            // each distinct rate listed for this config type is enabled again.
            if ((t != 5)) {
                int[] rates = this.GetRateList();
                this.emgConfigControl.ToggleAllRateButtons(false);
                foreach (int thisRate in rates) {
                    this.emgConfigControl.SetupRateButtons(thisRate, true);
                }
            }
            // Reloads using the possibly reset mode and flags. When the lookup fails, the previous
            // values stay and are pushed to the children unchanged.
            this.LoadConfigTable();
            // The children receive the values before their own DoConfig calls, which read them.
            this.emgConfigControl.bandwidth = this.bandwidth;
            this.emgConfigControl.range = this.range;
            this.emgConfigControl.rate = this.rate;
            this.emgConfigControl.DoConfig();
            this.inertialConfigControl.acc.mode = this.acc;
            this.inertialConfigControl.gyro.mode = this.gyro;
            this.inertialConfigControl.orient.mode = this.orient;
            this.inertialConfigControl.DoConfig();
            // Saving comes last, after the children hold the new values, because SaveConfig reads
            // its selections back from them.
            if (saveThis) {
                this.SaveConfig();
            }
        }
        
        /// <summary>
        /// Only the Checked event is handled. It sets the analog-output sample mode, 3 for type 1
        /// or 7 for type 2, and leaves the mode alone for other types. It raises ConfigChanged
        /// directly, without a table lookup.
        /// </summary>
        private void AnalogOutputCheckbox_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.configType == 1)) {
                this.SamplingMode = 3;
            }
            else if ((this.configType == 2)) {
                this.SamplingMode = 7;
            }
            this.ConfigChanged?.Invoke(this, new SensorConfigs(this.SamplingMode, false, true, false, false, false));
        }
        
        /// <summary>
        /// Returns the distinct rates of the rows for this sensor type with EW4 set to 1 and AX
        /// equal to configType. For Rate cells "1000", "2000" and "1000" it returns 1000 and 2000,
        /// in first-seen order.
        /// </summary>
        public int[] GetRateList() {
            IEnumerable<string> filtTypes = this.mSensorType.ToString().Split(',').Select<string, string>(s => s.Trim());
            string match = "EW4=\'1\' AND AX=\'" + (this.configType + "\'");
            return Array.ConvertAll(sensorOptions
                .AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable()
                .Select(match)
                .Select(r => r.Field<string>("Rate"))
                            .Distinct()
                            .ToArray(), s => int.Parse(s));
        }
        
        /// <summary>
        /// Reads the user's current choices back from both children, builds a filter for them and
        /// takes the first matching row. It then adopts that row's sample mode and DIO flags and
        /// raises ConfigChanged. If nothing matches, the state and event stay untouched.
        /// </summary>
        public void SaveConfig() {
            this.rate = this.emgConfigControl.rate;
            this.bandwidth = this.emgConfigControl.bandwidth;
            this.range = this.emgConfigControl.range;
            this.acc = this.inertialConfigControl.acc.mode;
            this.gyro = this.inertialConfigControl.gyro.mode;
            // Every type except 4 clears pryEnabled below, so only the orientation type reports
            // the child's pry setting.
            this.pryEnabled = this.inertialConfigControl.pryEnabled;
            string extra = "";
            string match = "";
            // The extra clause narrows the match by the inertial settings shown for this type: acc
            // for 1, gyro for 2, both for 3 and 5, none for 0 and 4.
            switch (this.configType) {
                case 0:
                    this.pryEnabled = false;
                    break;
                case 1:
                    extra = " AND A=\'" + (this.acc + "'");
                    this.gyro3008enabled = false;
                    this.pryEnabled = false;
                    break;
                case 2:
                    extra = " AND G=\'" + (this.gyro + "'");
                    this.gyro3008enabled = true;
                    this.pryEnabled = false;
                    break;
                case 3:
                    extra = " AND A=\'" + (this.acc + ("\' AND G=\'" + (this.gyro + "\'")));
                    this.pryEnabled = false;
                    break;
                case 4:
                    extra = "";
                    break;
                case 5:
                    extra = " AND A=\'" + (this.acc + ("\' AND G=\'" + (this.gyro + "\'")));
                    this.pryEnabled = false;
                    break;
            }
            // Same sensor-type filter as LoadConfigTable and GetRateList.
            IEnumerable<string> filtTypes = this.mSensorType.ToString().Split(',').Select<string, string>(s => s.Trim());
            // A null nullable field concatenates as an empty string. With bandwidth 1, range 0,
            // type 3, rate 2000, acc 2 and gyro 1 the filter reads EW4='1' AND BW='1' AND R='0'
            // AND AX='3' AND Rate='2000' AND A='2' AND G='1'. A null bandwidth gives BW=''.
            match = "EW4=\'1\' AND BW=\'" + (this.bandwidth + ("\' AND R=\'" + (this.range + ("\' AND AX=\'" + (this.configType + ("\' AND Rate=\'" + (this.rate + ("\'" + (extra + ""))))))))) ?? "";
            System.Data.DataRow[] rows = sensorOptions
                .AsEnumerable()
                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable()
                .Select(match);
            if ((rows.Length != 0)) {
                System.Data.DataRow configRow = rows[0];
                // D0, D1 and D2 count as set only when the cell text is exactly "1".
                this.mSampleMode = Convert.ToInt16(configRow["SampleMode"]);
                this.mDIO_0 = (configRow["D0"].ToString() == "1");
                this.mDIO_1 = (configRow["D1"].ToString() == "1");
                this.mDIO_2 = (configRow["D2"].ToString() == "1");
                // The fifth argument is true only for config type 4.
                this.ConfigChanged?.Invoke(this, new SensorConfigs(this.SamplingMode, this.dio_1, this.dio_2, this.dio_3, (this.configType == 4), this.pryEnabled));
            }
        }
        
        /// <summary>
        /// Saving from an EMG change sets doingConfig for the duration of the save.
        /// </summary>
        private void emgConfigChanged(object sender, System.EventArgs e) {
            this.doingConfig = true;
            this.SaveConfig();
            this.doingConfig = false;
        }
        
        /// <summary>
        /// Inertial changes save only when no EMG-triggered save is in progress.
        /// </summary>
        private void inertialConfigChanged(object sender, System.EventArgs e) {
            if (!this.doingConfig) {
                this.SaveConfig();
            }
        }
    }
}

#pragma warning restore 1591

/*
 * Lets a user pick which data a combined EMG and inertial sensor streams, and turns that choice
 * into a sample mode and three digital flags looked up in a table of options. The constructor
 * reads the current mode's row from that table, builds an EMG child control and an inertial child
 * control, and wires their change events back here. A radio button pick or SetConfigType runs
 * DoConfig, which shows the matching panels, rebuilds the rate buttons from the table and pushes
 * the stored settings into both children. Child changes flow into SaveConfig, which finds the
 * table row matching every current setting and raises ConfigChanged with its mode and flags. Scale
 * edits are gathered into four-entry min and max arrays and sent out through ScalesChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using ExtensionClasses;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for Type14Config.xaml
    /// </summary>
    public partial class Type14Config : BaseConfigClass
    {
        /// <summary>
        /// Sensor type number; its text form is matched against each comma separated entry of the
        /// Type column, and the values 19 and 21 also relabel buttons in the constructor.
        /// </summary>
        int mSensorType;

        /// <summary>
        /// Current sample mode; LoadConfigTable looks up a row by it, and SaveConfig, the analog
        /// output box and the reset branches of DoConfig overwrite it.
        /// </summary>
        int mSampleMode;
        /// <summary>
        /// With the sample mode these flags pick a table row: mDIO_0 and mDIO_1 are matched against
        /// the D0 and D1 columns, while mDIO_2 is only written from D2 and sent out with
        /// ConfigChanged.
        /// </summary>
        bool mDIO_0;
        bool mDIO_1;
        bool mDIO_2;

        /// <summary>
        /// Axis limits shared with the child controls: index 0 holds EMG limits (the child value
        /// divided by 1000), 1 the accelerometer and 2 the gyroscope; ScaleChanged does not write
        /// index 3.
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;
        /// <summary>
        /// Set through the y-axis properties below; the child scales are pushed from yMins and
        /// yMaxs, not from these fields.
        /// </summary>
        double mEmgYMin;
        double mEmgYMax;
        double mAccYMax;
        double mAccYMin;
        double mGyroYMax;
        double mGyroYMin;
        double mMagYMax;
        double mMagYMin;

        /// <summary>
        /// Selected data combination, 0 for EMG only up to 5 for IMU only as labelled in DoConfig;
        /// LoadConfigTable overwrites it from the AX column (3 when that cell is "null"), and it
        /// keys every rate query and the SaveConfig filter.
        /// </summary>
        public int configType = 3;

        /// <summary>
        /// Wrappers that hold the two child controls in configGrid; they are separate from the
        /// emgBorder and inertialBorder elements that DoConfig moves and hides.
        /// </summary>
        Border emgBorderStyle = new Border();
        Border inertialBorderStyle = new Border();

        EmgConfig emgConfigControl;
        InertialConfigNew inertialConfigControl;

        /// <summary>
        /// SaveConfig sets this true for EMG plus gyroscope, false for EMG plus accelerometer, and
        /// leaves it unchanged for every other type.
        /// </summary>
        public bool gyro3008enabled = false;

        /// <summary>
        /// Settings from the matched table row, null where the row holds the text "null"; they seed
        /// the child controls and SaveConfig copies the children's choices back into them.
        /// </summary>
        int? rate;
        int? bandwidth;
        int? range;
        int? acc;
        int? gyro;
        int? orient;
        int? aRate;
        int? gRate;
        /// <summary>
        /// True only when the starting sample mode lies in 30 to 39; it is handed once to the
        /// inertial control.
        /// </summary>
        bool orientationEnabled;
        bool pryEnabled;
        /// <summary>
        /// Text of the Mode column and the parsed Bandwidth column of the matched row; slotCount
        /// picks the slot picture at the end of DoConfig.
        /// </summary>
        public string modeDesc;
        public int slotCount;
        public DataTable sensorOptions;
        /// <summary>
        /// True while an EMG change is being saved, so inertial changes raised meanwhile don't
        /// start a second save.
        /// </summary>
        bool doingConfig;

        
        /// <summary>
        /// Order matters here: the table lookup runs before the child controls are built, because
        /// their starting rate, bandwidth, range, accelerometer, gyroscope and inertial rate
        /// settings come from the fields it fills. chanNames, units, colors, rates and actives go
        /// straight to UpdateChanInfo at the end.
        /// </summary>
        public Type14Config(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, DataTable options, bool? pry, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            mSensorType = type;

            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            sensorOptions = options;

            // Both arrays end up with four zeroed entries; each pass replaces them with new
            // arrays.
            for (int x = 0; x < 4; x++)
            {
                yMins = new double[4];
                yMaxs = new double[4];
            }

            //load the control
            this.LoadViewFromUri("/UIHelpersWpf;component/Type14Config.xaml");

            //load the options
            LoadConfigTable();

            //sampling modes 30-39 have orientation
            if (sampleMode >= 30 && sampleMode <= 39) orientationEnabled = true;
            else orientationEnabled = false;

            // The cast throws on a null pry, so callers must pass true or false.
            pryEnabled = (bool)pry;
            //setup the components
            emgConfigControl = new EmgConfig(rate, bandwidth, range, pry, mSensorType);
            // Each wrapper takes the system control brush as its background behind the child
            // panel.
            emgBorderStyle.Background = FindResource(System.Windows.SystemColors.ControlBrushKey) as Brush;
            emgBorderStyle.Child = emgConfigControl;

            // Type 19 relabels the wide bandwidth button, and type 21 relabels the first five
            // choices for EKG; rbtn5 keeps its label.
            if(mSensorType == 19) emgConfigControl.tbtnBwWide.Content = "10-2000Hz";
            if(mSensorType == 21)
            {
                rbtn0.Content = "EKG Only";
                rbtn1.Content = "EKG + Accelerometer";
                rbtn2.Content = "EKG + Gyroscope";
                rbtn3.Content = "EKG + IMU";
                rbtn4.Content = "EKG + Orientation";
            }

            inertialConfigControl = new InertialConfigNew(acc, gyro, orientationEnabled, pryEnabled, aRate, gRate);
            inertialBorderStyle.Background = FindResource(System.Windows.SystemColors.ControlBrushKey) as Brush;
            inertialBorderStyle.Child = inertialConfigControl;

            //add in the border tiles
            emgBorderStyle.Margin = inertialBorderStyle.Margin = new Thickness(15, 5, 5, 5);
            // The EMG wrapper sits in row 2 and the inertial wrapper in row 3, both in column 1 of
            // configGrid.
            Grid.SetRow(emgBorderStyle, 2);
            Grid.SetColumn(emgBorderStyle, 1);
            configGrid.Children.Add(emgBorderStyle);

            Grid.SetRow(inertialBorderStyle, 3);
            Grid.SetColumn(inertialBorderStyle, 1);
            configGrid.Children.Add(inertialBorderStyle);

            //event handler for the emg changes
            emgConfigControl.ConfigChanged += new EventHandler(emgConfigChanged);
            // Both children report scale edits to the same handler, which rebuilds the shared
            // arrays from both at once.
            emgConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

            //event handler for the imu changes
            inertialConfigControl.ConfigChanged += new EventHandler(inertialConfigChanged);
            inertialConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

            // In basic mode the EMG scale grid and the three inertial info grids are collapsed.
            if(isBasic)
            {
                emgConfigControl.emgScaleGrid.Visibility = Visibility.Collapsed;
                inertialConfigControl.accInfoGrid.Visibility = inertialConfigControl.gyroInfoGrid.Visibility = inertialConfigControl.orientInfoGrid.Visibility = Visibility.Collapsed;
            }


            // channelList is pointed at this control's channel grid before UpdateChanInfo runs.
            channelList = this.chanInfoGrid;

            UpdateChanInfo(chanNames, units, colors, rates, actives,isBasic);
        }

        /// <summary>
        /// Checks the radio button for the current configType and lays out the panels without
        /// saving or resetting. Each case removes radioButtonsCheckChanged before setting IsChecked
        /// and adds it back after, so the check made here does not run that handler, which would
        /// save and could reset the mode. Removing a freshly created delegate works because
        /// delegates compare by target and method. The analog output box is enabled only for types
        /// 1 and 2, the two types whose mode its handler changes. A configType outside 0 to 5 does
        /// nothing.
        /// </summary>
        public override void SetConfigType()
        {
            switch(configType)
            {
                case 0:
                    rbtn0.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    this.rbtn0.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn0.Checked += new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;

                case 1:
                    rbtn1.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    this.rbtn1.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn1.Checked += new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    AnalogOutputCheckbox.IsEnabled = true;
                    break;
                case 2:
                    rbtn2.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    this.rbtn2.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn2.Checked += new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    AnalogOutputCheckbox.IsEnabled = true;
                    break;
                case 3:
                    rbtn3.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    this.rbtn3.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn3.Checked += new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 4:
                    rbtn4.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    this.rbtn4.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn4.Checked += new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
                case 5:
                    rbtn5.Checked -= new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    this.rbtn5.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn5.Checked += new System.Windows.RoutedEventHandler(this.radioButtonsCheckChanged);
                    AnalogOutputCheckbox.IsEnabled = false;
                    break;
            }
        }

        //public properties
        public int SamplingMode
        { 
            get { return mSampleMode; }
            set { mSampleMode = value; }
        }
        /// <summary>
        /// dio_1 reads and writes mDIO_0, dio_2 reads and writes mDIO_1, and dio_3 reads and writes
        /// mDIO_2: each property number is one higher than its field's.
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


        //y axis configuration stuff
        public double yMinEmg
        {
            // Each setter stores its field and then calls UpdateYVals, which sends the current
            // yMins and yMaxs entries to the children.
            get { return mEmgYMin; }
            set { mEmgYMin = value; UpdateYVals(); }
        }
        public double yMaxEmg
        {
            get { return mEmgYMax; }
            set { mEmgYMax = value; UpdateYVals(); }
        }

        public double yMaxAcc
        {
            get { return mAccYMax; }
            set { mAccYMax = value; UpdateYVals(); }
        }
        public double yMinAcc
        {
            get { return mAccYMin; }
            set { mAccYMin = value; UpdateYVals(); }
        }

        public double yMaxGyro
        {
            get { return mGyroYMax; }
            set { mGyroYMax = value; UpdateYVals(); }
        }
        public double yMinGyro
        {
            get { return mGyroYMin; }
            set { mGyroYMin = value; UpdateYVals(); }
        }

        public double yMaxMag
        {
            get { return mMagYMax; }
            set { mMagYMax = value; UpdateYVals(); }
        }
        public double yMinMag
        {
            get
            { return mMagYMin; }
            set { mMagYMin = value; UpdateYVals(); }
        }

        /// <summary>
        /// Rebuilds indexes 0 to 2 of the shared arrays from both children and forwards them. The
        /// EMG limits are divided by 1000, so a child YMax of 5000 is stored as 5; accelerometer
        /// and gyroscope limits are copied as they are, and index 3 keeps whatever it held.
        /// </summary>
        private void ScaleChanged(object sender, EventArgs a)
        {
            yMins[0] = emgConfigControl.YMin / 1000d;
            yMaxs[0] = emgConfigControl.YMax / 1000d;
            yMins[1] = inertialConfigControl.AccYMin;
            yMins[2] = inertialConfigControl.GyroYMin;
            yMaxs[1] = inertialConfigControl.AccYMax;
            yMaxs[2] = inertialConfigControl.GyroYMax;

            if (ScalesChanged != null)
                ScalesChanged(this, new ScaleConfigs(yMins, yMaxs)); 
        }
        /// <summary>
        /// Stores the limits for one channel index without updating the children; UpdateYVals sends
        /// them on. In sample modes 4 to 7 and 30 to 39 channel 1 is moved to index 2: for example
        /// mode 5, chan 1, min -10 and max 10 set yMins[2] to -10 and yMaxs[2] to 10.
        /// </summary>
        public override void SetScales(double min, double max, int chan, string unit)
        {        
            //since im trying to keep acc and gyro combined, just set the channel to 2 to acc
            //because there are two sensor channels with the inertial config control
            if (SamplingMode > 3 && SamplingMode < 8)
            {
                if (chan == 1)
                    chan = 2;
            }
            else if (SamplingMode >= 30 && SamplingMode <= 39)
            {
                if (chan == 1)
                    chan = 2;
            }
        
            // The arrays hold four entries, so channel 4 and above is dropped without error.
            if(yMins.Length <= chan) 
                return;
        
            yMins[chan] = min;
            yMaxs[chan] = max;
        }
        /// <summary>
        /// Index 0 goes to the EMG control and indexes 1 and 2 to the accelerometer and gyroscope
        /// scales; index 3 is not sent.
        /// </summary>
        public override void UpdateYVals()
        {
            //update the configs so we can adjust the y axis correctly
            emgConfigControl.SetYScales(yMins[0], yMaxs[0]);
            inertialConfigControl.SetAccYScales(yMins[1], yMaxs[1]);
            inertialConfigControl.SetGyroYScales(yMins[2], yMaxs[2]);
        }


        /// <summary>
        /// Fills the stored settings from the first table row whose Type list contains this sensor
        /// type and whose SampleMode, D1 and D0 equal the current mode and flags, with EW4 equal to
        /// 1. For example mode 40 with mDIO_1 true and mDIO_0 false gives the filter
        /// SampleMode='40' AND D1='1' AND D0='0' AND EW4='1'. When no row matches, every field
        /// keeps its previous value.
        /// </summary>
        public void LoadConfigTable()
        {
            //split out the selected types
            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

            //parse the config mode
            string condition = ("SampleMode='" + mSampleMode +
                                      "' AND D1='" + Convert.ToInt32(mDIO_1) +
                                      "' AND D0='" + Convert.ToInt32(mDIO_0) +
                                     "' AND EW4='1'");

            // An int's text has no comma, so filtTypes holds one entry, and a row passes when any
            // trimmed part of its Type cell equals it; type 14 matches a cell of "12, 14".
            // CopyToDataTable throws when no row passes, so the table needs at least one row for
            // this type.
            DataRow[] temp = sensorOptions.AsEnumerable()
                                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                                                                    .CopyToDataTable().Select(condition);

            // Only the first matching row is used.
            if (temp.Length > 0)
            {
                // The cell text "null" becomes a C# null; any other cell goes through
                // Convert.ToInt16, so a non-numeric cell throws.
                bandwidth = (((temp[0])["BW"]).ToString() == "null") ? null : (int?)Convert.ToInt16((temp[0])["BW"]);
                range = (((temp[0])["R"]).ToString() == "null") ? null : (int?)Convert.ToInt16((temp[0])["R"]);
                acc = (((temp[0])["A"]).ToString() == "null") ? null : (int?)Convert.ToInt16((temp[0])["A"]);
                gyro = (((temp[0])["G"]).ToString() == "null") ? null : (int?)Convert.ToInt16((temp[0])["G"]);
                aRate = (((temp[0])["ARate"]).ToString() == "null") ? null : (int?)Convert.ToInt16((temp[0])["ARate"]);
                gRate = (((temp[0])["GRate"]).ToString() == "null") ? null : (int?)Convert.ToInt16((temp[0])["GRate"]);
                // A missing AX falls back to type 3, EMG plus IMU.
                configType = ((temp[0])["AX"].ToString() == "null") ? (int)3 : Convert.ToInt16((temp[0])["AX"]);
                // An unparsable Bandwidth cell leaves slotCount at 0, which DoConfig shows with
                // the one-slot picture.
                Int32.TryParse(temp[0]["Bandwidth"].ToString(), out slotCount);
                modeDesc = temp[0]["Mode"].ToString(); 
                // Orientation mode is 1 only for type 4 and 0 for every other type.
                orient = (configType == 4) ? 1 : 0;

                // Unlike the other settings, rate never becomes null: an unparsable Rate cell,
                // "null" included, gives 0.
                int parsedRate;
                Int32.TryParse(temp[0]["Rate"].ToString(), out parsedRate);
                rate = parsedRate;
            }
        }


         /// <summary>
         /// Raised with a SensorConfigs carrying mode, flags and orientation settings, by
         /// SaveConfig after a row match and by the analog output box.
         /// </summary>
         public override event EventHandler ConfigChanged;
        /// <summary>
        /// Handles a user pick, reading the type number from the button's Tag. DoConfig then saves,
        /// and resets mode and flags to the type's defaults only when the type changed, so
        /// re-checking the same type keeps the current mode.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            RadioButton test = (RadioButton)sender;

            int oldType = configType;

            configType = Convert.ToInt16(test.Tag);

            DoConfig(configType, true, (configType != oldType));
        }

        /// <summary>
        /// Shows the panels for type t, refreshes the rate choices, reloads settings from the table
        /// and pushes them into both children. The EMG border covers rows 2 and 3 alone for type 0,
        /// the inertial border does so for type 5, and otherwise they take one row each. With reset
        /// true, each case first writes that type's default mode and flags, which the later table
        /// reload uses to find its row. The rate queries read the configType field, not t, so
        /// callers set configType first.
        /// </summary>
        public void DoConfig(int t, bool saveThis, bool reset)
        {
            switch (t)
            {
                case 0: //emg only

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    inertialConfigControl.accGrid.Visibility =  Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    emgConfigControl.Visibility = Visibility.Visible;

                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    
                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility =Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;

                    inertialBorder.Visibility = Visibility.Collapsed;
                    emgBorder.Visibility = Visibility.Visible;

                    // The lone EMG border takes the inertial border's corner rounding, while the
                    // combined types use square corners.
                    emgBorder.CornerRadius = inertialBorder.CornerRadius;

                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 2);
                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);

                    // Mode 40 with only D1 on is the EMG-only default; the other cases use 45, 49,
                    // 65 and 66 with the same flags, and 609 with every flag off.
                    if (reset) { mSampleMode = 40; mDIO_0 = mDIO_2 = false; mDIO_1 = true; }
                    break;

                case 1: //emg + acc

                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;

                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;

                    emgBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);

                    // The handler is detached while the box is set, so showing the state here
                    // raises no ConfigChanged; the box is checked only when the mode is already 3,
                    // or 7 for EMG plus gyroscope below.
                    AnalogOutputCheckbox.Checked -= AnalogOutputCheckbox_Checked;
                    AnalogOutputCheckbox.IsChecked = (SamplingMode == 3);
                    AnalogOutputCheckbox.Checked += AnalogOutputCheckbox_Checked;

                    if (reset) { mSampleMode = 45; mDIO_0 = mDIO_2 = false; mDIO_1 = true; }
                    break;

                case 2: //emg + gyro

                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;

                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
                    emgConfigControl.rangeGrid.Visibility = Visibility.Visible;
                    
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Visible;

                    emgBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 3);
                    Grid.SetRowSpan(inertialBorder, 1);

                    AnalogOutputCheckbox.Checked -= AnalogOutputCheckbox_Checked;
                    AnalogOutputCheckbox.IsChecked = (SamplingMode == 7);
                    AnalogOutputCheckbox.Checked += AnalogOutputCheckbox_Checked;

                    if (reset) { mSampleMode = 49; mDIO_0 = mDIO_2 = false; mDIO_1 = true; }
                    break;

                case 3: //emg + imu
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
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = true;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Visible;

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
                   
                    if (reset) { mSampleMode = 65; mDIO_0 = mDIO_2 = false; mDIO_1 = true; }
                    break;

                case 4:  //emg + pry

                    emgConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = true;

                    emgConfigControl.rateGrid.Visibility = Visibility.Visible;
                    emgConfigControl.bandwidthGrid.Visibility = Visibility.Visible;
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
                    if (reset) { mSampleMode = 66; mDIO_0 = mDIO_2 = false; mDIO_1 = true; }
                    break;

                case 5:  //imu only
                    // IMU only hides the whole EMG control and its three columns, and the inertial
                    // rate grid stays collapsed too.
                    emgConfigControl.Visibility = Visibility.Collapsed;

                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)emgConfigControl.emgConfigGrid.ColumnDefinitions[2]).Visible = false;
 
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Visible;
                    emgBorder.Visibility = Visibility.Collapsed;

                    Grid.SetRow(emgBorder, 2);
                    Grid.SetRowSpan(emgBorder, 1);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 2);
                    if (reset) { mSampleMode = 609; mDIO_0 = mDIO_2 = false; mDIO_1 = false; }
                    break;
            }

            // EMG rate buttons are cleared and then enabled for each distinct Rate listed for the
            // current type; IMU only skips this step.
            if (t != 5)
            {
                int[] rateList = GetRateList();

                //update the emg
                emgConfigControl.ToggleAllRateButtons(false);

                foreach (var item in rateList)
                    emgConfigControl.SetupRateButtons(item, true);
            }
            //update the imu
            // Accel and gyro rate buttons are rebuilt only for EMG + IMU and IMU only, from the
            // accel and gyro rate pairs that the table rows list together.
            if(t == 3 || t == 5)
            {
                // GetRatePairs filters on emgConfigControl.rate, so the rate from the row for the
                // current mode is set on the control before the pairs are read.
                LoadConfigTable();
                emgConfigControl.rate = rate;

                inertialConfigControl.ToggleAllRateButtons(false);

                foreach (var pair in GetRatePairs())
                    inertialConfigControl.SetupRateButtons(pair.Item1, pair.Item2, true);
            }

            //reload the hardware
            LoadConfigTable();

            // Settings from the reloaded row go into the EMG control before its DoConfig applies
            // them; a null bandwidth or range is passed through as null.
            emgConfigControl.bandwidth = bandwidth;
            emgConfigControl.range = range;
            emgConfigControl.rate = rate;
            emgConfigControl.DoConfig();

            //update the imu
            inertialConfigControl.acc.mode = acc;
            // The gyroscope and orientation modes and both inertial rates follow the accelerometer
            // mode the same way, and then the inertial control applies them.
            inertialConfigControl.gyro.mode = gyro;
            inertialConfigControl.orient.mode = orient;
            inertialConfigControl.aRate = aRate;
            inertialConfigControl.gRate = gRate;
            inertialConfigControl.DoConfig();

            // Only radioButtonsCheckChanged asks for a save here; SetConfigType passes false.
            if(saveThis)
                SaveConfig(false);

            // The one-slot picture is the default; slotCount 1 to 4 picks the matching picture,
            // and any other count, 0 included, keeps the default.
            string imgSpec = "/UIHelpersWpf;component/Resources/1x_s.png";

            switch(slotCount)
            {
                case 1:
                    imgSpec = "/UIHelpersWpf;component/Resources/1x_s.png";
                    break;
                case 2:
                    imgSpec = "/UIHelpersWpf;component/Resources/2x_s.png";
                    break;
                case 3:
                    imgSpec = "/UIHelpersWpf;component/Resources/3x_s.png";
                    break;
                case 4:
                    imgSpec = "/UIHelpersWpf;component/Resources/4x_s.png";
                    break;
            }

            // The path names a resource in the UIHelpersWpf assembly and is built as a relative
            // URI.
            BitmapImage bimg = new BitmapImage(new Uri(imgSpec, UriKind.Relative));
            slotCountIndicator.Source = bimg;
        }
        /// <summary>
        /// Returns the distinct Rate values of rows for this sensor type with EW4 equal to 1 and AX
        /// equal to configType; Rate cells "1000", "2000" and "1000" give 1000 and 2000. int.Parse
        /// throws on any cell that is not a whole number, so every selected row must hold a numeric
        /// Rate.
        /// </summary>
        public int[] GetRateList()
        {
            //split out the selected types
            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

            //parse the config mode
            string condition = ("EW4='1' AND AX='" + configType + "'");

            //alter the table that we can type detect
            string[] templist = sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable()
                .Select(condition).Select(r => r.Field<string>("Rate")).Distinct().ToArray();
               
            return Array.ConvertAll(templist, s => int.Parse(s));
        }
        /// <summary>
        /// Same query as GetRateList narrowed to the EMG control's current rate, returning distinct
        /// Arate values; GetGRateList does the same for Grate. A null EMG rate puts Rate='' in the
        /// filter.
        /// </summary>
        public int[] GetARateList()
        {
            //split out the selected types
            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

            //parse the config mode
            string condition = ("EW4='1' AND AX='" + configType + "' AND Rate='"+ emgConfigControl.rate + "'");

            //alter the table that we can type detect
            string[] templist = sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable()
                .Select(condition).Select(r => r.Field<string>("Arate")).Distinct().ToArray();

            return Array.ConvertAll(templist, s => int.Parse(s));
        }
        public int[] GetGRateList()
        {
            //split out the selected types
            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

            //parse the config mode
            string condition = ("EW4='1' AND AX='" + configType + "' AND Rate='" + emgConfigControl.rate + "'");

            //alter the table that we can type detect
            string[] templist = sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable()
                .Select(condition).Select(r => r.Field<string>("Grate")).Distinct().ToArray();

            return Array.ConvertAll(templist, s => int.Parse(s));
        }
        /// <summary>
        /// Returns each distinct accelerometer and gyroscope rate pair listed with the EMG
        /// control's current rate. Tuples compare by value, so rows holding (148, 148), (148, 148)
        /// and (370, 370) give two pairs. Both cells go through int.Parse, so a non-numeric cell in
        /// either column throws.
        /// </summary>
        private List<Tuple<int, int>> GetRatePairs()
        {
            IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());
            string condition = ("EW4='1' AND AX='" + configType + "' AND Rate='" + emgConfigControl.rate + "'");
            return sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable()
                .Select(condition).Select(r => Tuple.Create(int.Parse(r.Field<string>("Arate")), int.Parse(r.Field<string>("Grate")))).Distinct().ToList();
        }

        /// <summary>
        /// When the analog output box is checked, EMG plus accelerometer switches to mode 3 and EMG
        /// plus gyroscope to mode 7, while other types keep their mode. The event reports D1 on and
        /// the other flags, orientation and pry off, without a table lookup and without changing
        /// the stored flags.
        /// </summary>
        private void AnalogOutputCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (configType == 1)
                SamplingMode = 3;
            else if (configType == 2)
                SamplingMode = 7;

            if (ConfigChanged != null)
                ConfigChanged(this, new SensorConfigs(SamplingMode, false, true, false, false, false));
        }

        //for scaling
        public override event EventHandler ScalesChanged;


        /// <summary>
        /// Turns the children's current choices into a sample mode and flags. It copies the EMG
        /// rate, bandwidth and range and the accelerometer and gyroscope modes into the fields,
        /// builds a filter from them with extra terms per type, and takes SampleMode and D0 to D2
        /// from the first matching row. When nothing matches, mode and flags stay as they were and
        /// ConfigChanged is not raised, though ScalesChanged still is.
        /// </summary>
        public void SaveConfig(bool im)
        {
            rate = emgConfigControl.rate;
            bandwidth = emgConfigControl.bandwidth;
            range = emgConfigControl.range;

            //get the new accel and gyro rates
            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            // The child's pry setting survives only for type 4; the other types 0 to 5 clear it
            // below.
            pryEnabled = inertialConfigControl.pryEnabled;

            string imuText = "";
            string extraText = "";

            switch(configType)
            {        
                case 0:
                    pryEnabled = false;
                    break;
                case 1:
                    imuText = " AND A='" + acc + "'";
                    gyro3008enabled = false;
                    pryEnabled = false;
                    break;
                case 2:
                    imuText = " AND G='" + gyro + "'";
                    gyro3008enabled = true;
                    pryEnabled = false;
                    break;
                case 3:
                    // With im true the EMG plus IMU filter also matches both inertial rates: acc
                    // 2, gyro 1 and rates of 148 give A='2' AND G='1' AND ARate='148' AND
                    // GRate='148'.
                    if (im)
                        imuText = " AND A='" + acc + "' AND G='" + gyro + "' AND ARate='" + inertialConfigControl.aRate + "' AND GRate='" + inertialConfigControl.gRate + "'";
                    else
                        imuText = " AND A='" + acc + "' AND G='" + gyro + "'";
                    pryEnabled = false;
                    break;
                // Orientation adds no inertial terms, so the first row matching the EMG settings
                // for type 4 is used.
                case 4:
                 
                    imuText = "";
                    break;
                case 5:
                    imuText = " AND A='" + acc + "' AND G='" + gyro + "'";
                    pryEnabled = false;
                    break;
            }

  IEnumerable<string> filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

            // A null setting concatenates as an empty string, so a null bandwidth becomes BW=''.
            // For type 1 with bandwidth 1, range 0, rate 2000 and acc 3 the filter reads EW4='1'
            // AND BW='1' AND R='0' AND AX='1' AND Rate='2000' AND A='3'.
            extraText = "EW4='1' AND BW='" + bandwidth + "' AND R='" + range + "' AND AX='" + configType + "' AND Rate='" + rate + "'" + imuText;

            //parse the config mode
            string condition = (extraText) ?? "";

            DataRow[] temp = sensorOptions.AsEnumerable()
                                .Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f)))
                                                                .CopyToDataTable().Select(condition);

            if (temp.Length > 0)
            {
                // A flag is on only when its cell reads exactly "1".
                mSampleMode = Convert.ToInt16((temp[0])["SampleMode"]);
                mDIO_0 = (temp[0])["D0"].ToString() == "1";
                mDIO_1 = (temp[0])["D1"].ToString() == "1";
                mDIO_2 = (temp[0])["D2"].ToString() == "1";

                // The orientation flag sent is true only for type 4.
                if (ConfigChanged != null)
                    ConfigChanged(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, (configType == 4), pryEnabled));

            }
            if(ScalesChanged != null) ScalesChanged(this, new ScaleConfigs(yMins, yMaxs));
        }

        /// <summary>
        /// Saves EMG changes without the inertial rates. The flag is set for as long as the save
        /// runs, so an inertial change raised during it on this thread does not start a nested
        /// save.
        /// </summary>
        private void emgConfigChanged(object sender, EventArgs e)
        {
            doingConfig = true;
            //save the emg sensor config
            SaveConfig(false);
            doingConfig = false;
        }

        /// <summary>
        /// Inertial changes save with im true, so the EMG plus IMU lookup also matches the chosen
        /// ARate and GRate.
        /// </summary>
        private void inertialConfigChanged(object sender, EventArgs e)
        {
            if(!doingConfig)
                SaveConfig(true);
        }
    }
}

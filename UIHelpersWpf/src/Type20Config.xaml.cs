/*
 * Provides a WPF configuration panel for a sensor of type mSensorType. The panel hosts an
 * FsrConfig analog control and an InertialConfigNew inertial control, and it offers mode types 0,
 * 3, 4 and 5 through radio buttons. LoadConfigTable reads the current sample mode and DIO flags,
 * finds the matching row in the sensorOptions table, and seeds the mode, rate, bandwidth and
 * sensor settings from it. DoConfig lays out the two controls for the chosen type and pushes those
 * values into them. SaveConfig works the other way: it takes the children's current choices, looks
 * up the row that matches them, and raises ConfigChanged and ScalesChanged to the host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media; 
using System.Windows.Media.Imaging;
using ExtensionClasses;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for Type20Config.xaml
    /// </summary>
    public partial class Type20Config : BaseConfigClass
    {
        /// <summary>
        /// Set by LoadConfigTable to 4 when the selected row's Mode text contains "raw x4",
        /// otherwise to 1, and passed to the analog control as its channel count.
        /// </summary>
        private int chanCount;
        private int mSensorType;
        private int mSampleMode;
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;
        /// <summary>
        /// Four scale slots per array; ScaleChanged and UpdateYVals only touch slot 1
        /// (accelerometer) and slot 2 (gyro).
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;
        double mEmgYMin;
        double mEmgYMax;
        double mAccYMax;
        double mAccYMin;
        double mGyroYMax;
        double mGyroYMin;
        double mMagYMax;
        double mMagYMin;
        /// <summary>
        /// Both child controls are built once in the constructor and reconfigured in place by
        /// DoConfig rather than recreated.
        /// </summary>
        InertialConfigNew inertialConfigControl;
        FsrConfig analogConfigControl;
        public bool gyro3008enabled;
        /// <summary>
        /// These nullable settings are null when the matching table cell holds the text "null";
        /// they flow into the child controls in DoConfig and back out of them in SaveConfig.
        /// </summary>
        int? rate;
        int? bandwidth;
        int? range;
        int? acc;
        int? gyro;
        int? orient;
        int? aRate;
        int? gRate;
        bool orientationEnabled;
        bool pryEnabled;
        /// <summary>
        /// Raw Mode text of the last matched row; LoadConfigTable checks it for "raw x4" to pick
        /// chanCount.
        /// </summary>
        public string modeDesc;
        /// <summary>
        /// Parsed from the row's Bandwidth column (0 if unparsable) and used only to choose the 1x
        /// to 4x slot image.
        /// </summary>
        public int slotCount;
        /// <summary>
        /// Rows are matched on columns such as Type, SampleMode, D0 to D2, EW4, AX, Rate, A and G;
        /// Type may hold several comma-separated type numbers.
        /// </summary>
        public DataTable sensorOptions;
        /// <summary>
        /// True only while emgConfigChanged runs SaveConfig, so that inertialConfigChanged does not
        /// start a nested save.
        /// </summary>
        bool doingConfig;
        /// <summary>
        /// Background hosts for the two child controls, placed into configGrid by the constructor.
        /// </summary>
        System.Windows.Controls.Border inertialBorderStyle = new Border();
        System.Windows.Controls.Border analogBorderStyle = new Border();

        /// <summary>
        /// Mode type 0, 3, 4 or 5 as used by DoConfig; LoadConfigTable overwrites it from the AX
        /// column and falls back to 3 when that cell is "null".
        /// </summary>
        public int configType = 3;


        /// <summary>
        ///  CONSTRUCTORS
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sampleMode"></param>
        /// <param name="DIO_0"></param>
        /// <param name="DIO_1"></param>
        /// <param name="DIO_2"></param>
        /// <param name="options"></param>
        /// <param name="pry"></param>
        /// <param name="chanNames"></param>
        /// <param name="units"></param>
        /// <param name="colors"></param>
        /// <param name="rates"></param>
        /// <param name="actives"></param>
        /// <param name="isBasic"></param>
        public Type20Config(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2,
           System.Data.DataTable options, bool? pry, string[] chanNames, string[] units, System.Windows.Media.Color[] colors,
           string[] rates, bool[] actives, bool isBasic)            // Constructor
        {
            // The incoming sample mode and DIO flags are stored first because LoadConfigTable uses
            // them to find the starting row.
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            sensorOptions = options;
            for (var i = 0; i < 4; i++)
            {
                yMins = new double[4];
                yMaxs = new double[4];
            }

            // The view is loaded before anything else because the later steps use configGrid and
            // chanInfoGrid.
            this.LoadViewFromUri("/UIHelpersWpf;component/Type20Config.xaml");
            // Runs before the child controls are built so that their constructors receive the
            // rate, bandwidth, chanCount, acc, gyro and rate values from the matched row.
            LoadConfigTable();

            // A null pry argument counts as false.
            pryEnabled = pry ?? false;

            analogConfigControl = new FsrConfig(rate, bandwidth, chanCount, mSensorType);
            analogBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush;
            analogBorderStyle.Child = analogConfigControl;

            inertialConfigControl = new InertialConfigNew(acc, gyro, orientationEnabled, pryEnabled, aRate, gRate);
            inertialBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush;
            inertialBorderStyle.Child = inertialConfigControl;

            // Both hosts share one margin; the analog host goes in row 1 and the inertial host in
            // row 2 of column 1.
            inertialBorderStyle.Margin = analogBorderStyle.Margin = new Thickness(15, 5, 5, 5);

            Grid.SetRow(analogBorderStyle, 1);
            Grid.SetColumn(analogBorderStyle, 1);
            configGrid.Children.Add(analogBorderStyle);

            Grid.SetRow(inertialBorderStyle, 2);
            Grid.SetColumn(inertialBorderStyle, 1);
            configGrid.Children.Add(inertialBorderStyle);

            // Both children feed the same ScaleChanged handler, but they have separate config
            // handlers so that emgConfigChanged can suppress the inertial save path.
            analogConfigControl.ConfigChanged += emgConfigChanged;             //cuz this control handles it's  own events internally
            analogConfigControl.ScalesChanged += ScaleChanged;     //handle events from emg control class by implementing EventHandler

            inertialConfigControl.ConfigChanged += inertialConfigChanged;
            inertialConfigControl.ScalesChanged += ScaleChanged;

            // In basic mode the accelerometer, gyro and orientation info grids are hidden; they
            // remain in the layout because Hidden, unlike Collapsed, keeps their space.
            if (isBasic)
            {
                inertialConfigControl.accInfoGrid.Visibility = Visibility.Hidden;
                inertialConfigControl.gyroInfoGrid.Visibility = Visibility.Hidden;
                inertialConfigControl.orientInfoGrid.Visibility = Visibility.Hidden;
            }

            // Channel info is filled last, once the view and both children exist.
            channelList = this.chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);

        }
        /// <summary>
        /// Selects the radio button for the current configType without triggering
        /// radioButtonsCheckChanged, then lays out that type. Any other configType value leaves the
        /// panel unchanged.
        /// </summary>
        public override void SetConfigType()
        {
            switch (this.configType)
            {
                case 0:
                    // The handler is detached while IsChecked changes. Otherwise the Checked event
                    // would run DoConfig with saving enabled and raise ConfigChanged. DoConfig is
                    // then called directly with no save and no reset.
                    rbtn0.Checked -= radioButtonsCheckChanged;
                    rbtn0.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn0.Checked += radioButtonsCheckChanged;
                    break;
                case 3:
                    rbtn3.Checked -= radioButtonsCheckChanged;
                    rbtn3.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn3.Checked += radioButtonsCheckChanged;

                    break;
                case 4:
                    rbtn4.Checked -= radioButtonsCheckChanged;
                    rbtn4.IsChecked = true;
                    DoConfig(configType, false, false);
                    rbtn4.Checked += radioButtonsCheckChanged;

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
            get { return (mSampleMode); }
            set { mSampleMode = value; }
        }
        /// <summary>
        /// dio_1, dio_2 and dio_3 map onto mDIO_0, mDIO_1 and mDIO_2 in that order.
        /// </summary>
        public bool dio_1
        {
            get { return (mDIO_0); }
            set { mDIO_0 = value; }
        }
        public bool dio_2
        {
            get { return (mDIO_1); }
            set { mDIO_1 = value; }
        }
        public bool dio_3
        {
            get { return (mDIO_2); }
            set { mDIO_2 = value; }
        }
        /// <summary>
        /// Each scale setter stores its own backing field and then calls UpdateYVals, which pushes
        /// the accelerometer and gyro values held in the yMins and yMaxs slots to the inertial
        /// control.
        /// </summary>
        public double yMinEmg
        {
            get { return (mEmgYMin); }
            set { mEmgYMin = value; UpdateYVals(); }
        }
        public double yMaxEmg
        {
            get { return (mEmgYMax); }
            set { mEmgYMax = value; UpdateYVals(); }
        }
         public double yMaxAcc
        {
            get { return (mAccYMax); }
            set { mAccYMax = value; UpdateYVals(); }
        }
        public double yMinAcc
        {
            get { return (mAccYMin); }
            set { mAccYMin = value; UpdateYVals(); }
        }
         public double yMaxGyro
        {
            get { return (mGyroYMax); }
            set { mGyroYMax = value; UpdateYVals(); }
        }
        public double yMinGyro
        {
            get { return (mGyroYMin); }
            set { mGyroYMin = value; UpdateYVals(); }
        }
         public double yMaxMag
        {
            get { return (mMagYMax); }
            set { mMagYMax = value; UpdateYVals(); }
        }
        public double yMinMag
        {
            get { return (mMagYMin); }
            set { mMagYMin = value; UpdateYVals(); }
        }
        /// <summary>
        /// Copies the inertial control's accelerometer and gyro limits into slots 1 and 2, leaving
        /// slots 0 and 3 as they were, and forwards all four slots to the host.
        /// </summary>
        private void ScaleChanged(object sender, EventArgs a)
        {
            yMins[1] = inertialConfigControl.AccYMin;
            yMins[2] = inertialConfigControl.GyroYMin;

            yMaxs[1] = inertialConfigControl.AccYMax;
            yMaxs[2] = inertialConfigControl.GyroYMax;

            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        /// <summary>
        /// A channel index at or beyond the array length (4) is ignored. This method only stores
        /// the values and does not push them to the inertial control; UpdateYVals does that.
        /// </summary>
        public override void SetScales(double min, double max, int chan, string unit)
        {
            if (yMins.Length > chan)
            {
                yMins[chan] = min;
                yMaxs[chan] = max;
            }
        }
        public override void UpdateYVals()
        {
            inertialConfigControl.SetAccYScales(yMins[1], yMaxs[1]);
            inertialConfigControl.SetGyroYScales(yMins[2], yMaxs[2]);
        }

        /// <summary>
        /// Finds the options row for the current sensor type, sample mode and DIO flags and loads
        /// the mode settings from it. If no row matches, every field keeps its previous value.
        /// </summary>
        public void LoadConfigTable()
        {

            // mSensorType is an int, so this yields a single token. A row matches when any of its
            // comma-separated Type entries equals that token, for example type 20 matches a row
            // whose Type is "20, 21".
            IEnumerable<string> filtTypes = (from s in mSensorType.ToString().Split(',') select s.Trim());


            // For mSampleMode 377, mDIO_1 false and mDIO_0 true this builds SampleMode='377' AND
            // D1='0' AND D0='1' AND EW4='1'. D2 plays no part in this lookup.
            string filtExpr = "SampleMode='" + mSampleMode + "' AND D1='" + Convert.ToInt32(mDIO_1) + "' AND D0='" + Convert.ToInt32(mDIO_0) + "' AND EW4='1'";


            // CopyToDataTable throws InvalidOperationException when no row matches the type, so
            // the empty-result check below only covers a failed filter expression.
            DataRow[] filterRows = sensorOptions.AsEnumerable().
                                        Where(row => filtTypes.All(f => row.Field<String>("Type").
                                        Split(',').Any(v => v.Trim() == f))).CopyToDataTable().Select(filtExpr);

            if (filterRows.Length == 0)
                return;
            DataRow cfgToDo = filterRows[0];

           
                // The cell's text "null" becomes a null setting; any other value must convert to a
                // 16-bit integer or Convert throws.
                acc = (cfgToDo["A"].ToString() == "null") ? null : (int?)(Convert.ToInt16(cfgToDo["A"]));

            gyro = (cfgToDo["G"].ToString() == "null") ? null : (int?)(Convert.ToInt16(cfgToDo["G"]));

            aRate = (cfgToDo["ARate"].ToString() == "null") ? null : (int?)(Convert.ToInt16(cfgToDo["ARate"]));

            gRate = (cfgToDo["GRate"].ToString() == "null") ? null : (int?)(Convert.ToInt16(cfgToDo["GRate"]));

            // The AX column selects the mode type, so a matched row can move configType away from
            // the radio button that was clicked.
            configType = (cfgToDo["AX"].ToString() == "null") ? 3 : Convert.ToInt16(cfgToDo["AX"]);

            bandwidth = cfgToDo["BW"].ToString() == "null" ? null : (int?)(Convert.ToInt16(cfgToDo["BW"]));

           // TryParse leaves slotCount at 0 when the text does not parse, and DoConfig then keeps
           // the default 1x image.
           Int32.TryParse(cfgToDo["Bandwidth"].ToString(), out slotCount);
            modeDesc = cfgToDo["Mode"].ToString();

            if(modeDesc.Contains("raw x4"))
                chanCount = 4;
            else chanCount = 1;
            
            // Only type 4 turns orientation on, mirroring the flag that SaveConfig sends with
            // ConfigChanged.
            if(configType==4)orient = 1; else orient = 0;

            int var;
            // An unparsable Rate gives a rate of 0 rather than null.
            Int32.TryParse(cfgToDo["Rate"].ToString(), out var);
            rate = var; ; //BASIC or higher.

        }

        public override event EventHandler ConfigChanged;

        /// <summary>
        /// The button's Tag holds the mode number. The mode defaults are reset only when the
        /// selection actually changes, so re-checking the same type keeps the current sample mode
        /// and DIO flags.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            var rb = (System.Windows.Controls.RadioButton)sender;
            var prevConfig = configType;
            configType = Convert.ToInt16(rb.Tag);
            DoConfig(configType, true, configType != prevConfig);
        }


        /// <summary>
        /// Arranges the two child controls for mode type t, optionally resets the sample mode
        /// defaults, reloads the table row, pushes its values into both children and, when saveThis
        /// is set, saves and notifies the host. Callers set configType before calling, because
        /// GetRateList and LoadConfigTable read the field, not t.
        /// </summary>
        public void DoConfig(int t, bool saveThis, bool reset)
        {
            switch (t)
            {
                case 0:         //EMG MODE
                    analogConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((ColumnDefinitionExtended)analogConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
                    analogConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialBorder.Visibility = Visibility.Collapsed;
                    anaBorder.Visibility = Visibility.Visible;
                    // With the inertial panel hidden, the analog border takes the inertial
                    // border's corner radius and spans both rows.
                    anaBorder.CornerRadius = inertialBorder.CornerRadius;
                    Grid.SetRow(anaBorder, 1);
                    Grid.SetRowSpan(anaBorder, 2);


                    // Each type has its own default sample mode, and the DIO flags are cleared.
                    // LoadConfigTable then looks these values up, for example switching to type 0
                    // filters SampleMode='244' AND D0='0' AND D1='0'.
                    if (reset == true)
                    {
                        mSampleMode = 244;
                        mDIO_0 = mDIO_1 = mDIO_2 = false;
                    }
                    break;
                case 3:         //EMG + IMU RAW MODE
                    analogConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((ColumnDefinitionExtended)analogConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
                    analogConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialBorder.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Visible;
                    // With both panels shown, each takes one row and the analog border loses its
                    // rounded corners.
                    anaBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(anaBorder, 1);
                    Grid.SetRowSpan(anaBorder, 1);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 1);

                    if (reset == true)
                    {
                        mSampleMode = 377;
                        mDIO_0 = mDIO_1 = mDIO_2 = false;
                    }
                    break;
                case 4:         //EMG + IMU QUAT MODE
                    analogConfigControl.Visibility = System.Windows.Visibility.Visible;
                    ((ColumnDefinitionExtended)analogConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
                    analogConfigControl.rateGrid.Visibility = System.Windows.Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Visible;
                    inertialBorder.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Visible;
                    anaBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(anaBorder, 1);
                    Grid.SetRowSpan(anaBorder, 1);
                    Grid.SetRow(inertialBorder, 2);
                    Grid.SetRowSpan(inertialBorder, 1);

                    if (reset == true)
                    {
                        mSampleMode = 378;
                        mDIO_0 = mDIO_1 = mDIO_2 = false;
                    }
                    break;
                case 5:         //IMU ONLY 
                    // In IMU-only mode the analog control is collapsed and the inertial border
                    // spans both rows.
                    analogConfigControl.Visibility = System.Windows.Visibility.Collapsed;
                    ((ColumnDefinitionExtended)analogConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = false;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;
                    inertialConfigControl.imRateGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = System.Windows.Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = System.Windows.Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = System.Windows.Visibility.Collapsed;
                    inertialBorder.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Collapsed;
                    Grid.SetRow(inertialBorder, 1);
                    Grid.SetRowSpan(inertialBorder, 2);


                    if (reset == true)
                    {
                        mSampleMode = 609;
                        mDIO_0 = mDIO_1 = mDIO_2 = false;
                    }
                    break;

            }

            // Rate buttons are rebuilt for every type except 5, whose analog control is collapsed:
            // all buttons are switched off and then each rate that the table offers for this type
            // is switched back on.
            if (t != 5)
            {
                int[] possRates = GetRateList();
                analogConfigControl.ToggleAllRateButtons(false);
                foreach (int rate in possRates)
                    analogConfigControl.SetupRateButtons(rate, true);
            }



            // Reloading after the layout step means a reset sample mode is looked up here and its
            // row's rate, bandwidth and sensor modes replace the previous ones.
            LoadConfigTable();

            // The children read these values only in their own DoConfig, so every value is
            // assigned before that call.
            analogConfigControl.bandwidth = bandwidth;
            analogConfigControl.chans = this.chanCount;
            analogConfigControl.rate = rate;
            analogConfigControl.DoConfig();

            inertialConfigControl.acc.mode = acc;
            inertialConfigControl.gyro.mode = gyro;
            inertialConfigControl.orient.mode = orient;
            inertialConfigControl.DoConfig();

            // Saving comes after both children are configured, so SaveConfig reads back the
            // settings that were just applied.
            if (saveThis == true)
                SaveConfig();

            //SET THE MODE IMAGE

            string uri = "/UIHelpersWpf;component/Resources/1x_s.png";
            // slotCount values 1 to 4 pick the matching image; any other value keeps the 1x image.
            switch (slotCount)
            {
                case 1:
                    uri = "/UIHelpersWpf;component/Resources/1x_s.png";
                    break;
                case 2:
                    uri = "/UIHelpersWpf;component/Resources/2x_s.png";
                    break;
                case 3:
                    uri = "/UIHelpersWpf;component/Resources/3x_s.png";
                    break;
                case 4:
                    uri = "/UIHelpersWpf;component/Resources/4x_s.png";
                    break;
            }
            BitmapImage theImg = new BitmapImage(new Uri(uri, UriKind.Relative));
            slotCountIndicator.Source = theImg;
           
        }

        /// <summary>
        /// Returns the distinct Rate values of the type-matched, EW4='1' rows for the current
        /// configType. For example, Rate cells "100", "200", "100" give [100, 200]. Int32.Parse
        /// throws on a Rate cell that is not a number.
        /// </summary>
        public int[] GetRateList()
        {

            IEnumerable<string> filtTypes = (from s in mSensorType.ToString().Split(',') select s.Trim());


            string filtExpr = "EW4='1' AND AX='" + configType + "'";

            int[] rates = Array.ConvertAll(sensorOptions.AsEnumerable().
                                        Where(row => filtTypes.All(f => row.Field<String>("Type").
                                        Split(',').Any(v => v.Trim() == f))).CopyToDataTable().Select(filtExpr).
                                        Select(r => r.Field<string>("Rate")).Distinct().ToArray(), str => Int32.Parse(str));

            return rates;
        }

        public override event EventHandler ScalesChanged;


        /// <summary>
        /// Reads the children's current choices, finds the options row that matches them, and
        /// adopts its sample mode and D0 to D2 flags. It raises ConfigChanged only when a row
        /// matches, but it raises ScalesChanged every time.
        /// </summary>
        public void SaveConfig()
        {

            rate = analogConfigControl.rate;
            bandwidth = analogConfigControl.bandwidth;
            range = 1;

            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            pryEnabled = inertialConfigControl.pryEnabled;

            string filtExpr = "";
            string configA = "";
            // Types 3 and 5 also match the accelerometer and gyro modes. Only type 4 keeps the
            // orientation (pry) choice from the inertial control; every other type forces it to
            // false.
            switch (configType)
            {
                case 0:     //MODE 4
                    pryEnabled = false;
                    break;
                case 3:     //MODE 18
                    configA = " AND A='" + acc + "' AND G='" + gyro + "'";
                    pryEnabled = false;
                    break;
                case 4:     //MODE 20
                    configA = "";
                    break;
                case 5:     //MODE 13
                    configA = " AND A='" + acc + "' AND G='" + gyro + "'";
                    pryEnabled = false;
                    break;

            }
            IEnumerable<string> filtTypes = (from s in mSensorType.ToString().Split(',') select s.Trim());

            // A null rate, acc or gyro concatenates as empty text, so the filter then compares
            // that column against ''.
            filtExpr = "EW4='1' AND AX='" + configType + "' AND Rate='" + rate + "'"+ configA ?? "";


            DataRow[] filterRows = sensorOptions.AsEnumerable().
                                        Where(row => filtTypes.All(f => row.Field<String>("Type").
                                        Split(',').Any(v => v.Trim() == f))).CopyToDataTable().Select(filtExpr);
            if (filterRows.Length != 0)
            {
                DataRow cfgToDo = filterRows[0];

                // The matched row becomes the new device state, which later LoadConfigTable calls
                // will look up again.
                mSampleMode = Convert.ToInt16(cfgToDo["SampleMode"]);

                mDIO_0 = cfgToDo["D0"].ToString() == "1";

                mDIO_1 = cfgToDo["D1"].ToString() == "1";

                mDIO_2 = cfgToDo["D2"].ToString() == "1";


                // The fifth argument is true only for type 4.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, configType==4, pryEnabled));
            }
            ScalesChanged?.Invoke(this, new ScaleConfigs(this.yMins, this.yMaxs));
        }

        /// <summary>
        /// The flag brackets the save so that, while it runs, inertialConfigChanged skips its own
        /// SaveConfig.
        /// </summary>
        void emgConfigChanged(object sender, EventArgs e)
        {
            this.doingConfig = true;
            SaveConfig();
            this.doingConfig = false;
        }
        /// <summary>
        /// Saves on inertial changes unless an analog-triggered save is already in progress.
        /// </summary>
        void inertialConfigChanged(object sender, EventArgs e)
        {
            if (!this.doingConfig)
                SaveConfig();
        }
    }
}

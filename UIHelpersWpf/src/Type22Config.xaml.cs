/*
 * Builds a WPF configuration panel for one sensor type by pairing a load-input control with an
 * inertial control and mapping the user's chosen layout onto a row of the sensorOptions table. The
 * constructor reads a starting row through LoadConfigTable, builds both child controls from it and
 * wires their events. A layout change from the radio buttons or from SetConfigType goes through
 * DoConfig, which rearranges the layout, reloads the row and pushes its modes into both children.
 * SaveConfig does the reverse lookup: it turns the children's current settings into a sample mode
 * and three DIO flags, then raises ConfigChanged and ScalesChanged. The yMins and yMaxs arrays are
 * shared by the scale paths.
 */
using ExtensionClasses;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for Type22Config.xaml
    /// </summary>
    public partial class Type22Config : BaseConfigClass
    {
        int chanCount;
        int mSensorType;
        int mSampleMode;
        bool mDIO_0, mDIO_1, mDIO_2;
        /// <summary>
        /// Y-axis limits with four slots. ScaleChanged fills slot 0 from the load control, slot 1
        /// from the accelerometer and slot 2 from the gyroscope; slot 3 is set only through
        /// SetScales.
        /// </summary>
        public double[] yMins, yMaxs;
        double mEmgYMin, mEmgYMax;
        double mAccYMax, mAccYMin;
        double mGyroYMax, mGyroYMin;
        double mMagYMax, mMagYMin;
        InertialConfigNew inertialConfigControl;
        LoadConfig loadConfigControl;
        public bool gyro3008enabled;
        /// <summary>
        /// Values read from the matched table row. A column holding the text null becomes a null
        /// here, meaning that part has no mode.
        /// </summary>
        int? rate, bandwidth, range, acc, gyro, orient, aRate, gRate;
        Border inertialBorderStyle = new Border(), loadBorderStyle = new Border();
        /// <summary>
        /// Current layout, matching a radio button Tag: 0 load only, 1 load and accelerometer, 3
        /// load, accelerometer and gyroscope, 4 load and orientation, 5 accelerometer and gyroscope
        /// without the load control. SaveConfig also uses it as the AX value in its query.
        /// </summary>
        public int configType = 3;
        bool orientationEnabled, pryEnabled;
        public string modeDesc;
        /// <summary>
        /// Parsed from the row's Bandwidth column and used by DoConfig to pick the 1x to 4x
        /// indicator image. It stays 0 when that column doesn't parse.
        /// </summary>
        public int slotCount;
        public DataTable sensorOptions;
        /// <summary>
        /// True while emgConfigChanged is saving, so that inertialConfigChanged skips a nested
        /// save.
        /// </summary>
        bool doingConfig;

        /// <summary>
        /// pry must hold a value because it is cast straight to bool. LoadConfigTable must run
        /// before the child controls are built, because the row's acc, gyro, aRate and gRate are
        /// their starting values.
        /// </summary>
        public Type22Config(int type, int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, DataTable options, bool? pry, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0; mDIO_1 = DIO_1; mDIO_2 = DIO_2;
            sensorOptions = options;
            // Leaves both arrays with four zeroed slots.
            for (int i = 0; i < 4; i++) 
            { 
                yMins = new double[4]; 
                yMaxs = new double[4]; 
            }
            this.LoadViewFromUri("/UIHelpersWpf;component/Type22Config.xaml");
            LoadConfigTable();

            pryEnabled = (bool)pry;

            loadConfigControl = new LoadConfig((bandwidth), mSensorType); 
            loadBorderStyle.Background = FindResource(SystemColors.ControlBrushKey) as Brush;
            loadBorderStyle.Child = loadConfigControl;

            // The inertial control starts from the row's accelerometer and gyroscope modes and
            // rates and the pry flag. orientationEnabled is never assigned in this class, so it
            // passes false.
            inertialConfigControl = new InertialConfigNew(acc, gyro, orientationEnabled, pryEnabled, aRate, gRate);
            inertialBorderStyle.Background = FindResource(SystemColors.ControlBrushKey) as Brush;
            inertialBorderStyle.Child = inertialConfigControl;

            // Both child borders sit in column 1 of configGrid, the load control in row 1 and the
            // inertial control in row 2.
            inertialBorderStyle.Margin = loadBorderStyle.Margin = new Thickness(15, 5, 5, 5);
            Grid.SetRow(loadBorderStyle, 1);
            Grid.SetColumn(loadBorderStyle,1);
            configGrid.Children.Add(loadBorderStyle);
            Grid.SetRow(inertialBorderStyle, 2);
            Grid.SetColumn(inertialBorderStyle, 1);
            configGrid.Children.Add(inertialBorderStyle);

            // Both children report scale edits to ScaleChanged. Config edits go to separate
            // handlers, so a save started by the load control can suppress one started by the
            // inertial control.
            loadConfigControl.ConfigChanged += new EventHandler(emgConfigChanged);
            loadConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

            inertialConfigControl.ConfigChanged += new EventHandler(inertialConfigChanged);
            inertialConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

            // Basic mode hides only the scale and info panels and leaves the mode controls
            // visible.
            if (isBasic)
            {
                loadConfigControl.loadScaleGrid.Visibility = Visibility.Collapsed;
                inertialConfigControl.accInfoGrid.Visibility = inertialConfigControl.gyroInfoGrid.Visibility = inertialConfigControl.orientInfoGrid.Visibility = Visibility.Collapsed;
            }

            // chanInfoGrid must be assigned to channelList before UpdateChanInfo fills it.
            channelList = chanInfoGrid; 

            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        //A general config method to force change to a setting.
        public override void SetConfigType()
        {
            // Checks the radio button for the current configType with its Checked handler
            // detached, so the check neither runs radioButtonsCheckChanged nor saves. DoConfig
            // then applies the layout with no save and no reset of sample mode or DIO flags. A
            // configType outside 0, 1, 3, 4 and 5 changes nothing.
            switch (configType)
            {
                case 0:
                    rbtn0.Checked -= new RoutedEventHandler(radioButtonsCheckChanged);
                    rbtn0.IsChecked = true; 
                    DoConfig(configType,false,false);
                    rbtn0.Checked += new RoutedEventHandler(radioButtonsCheckChanged);
                     break;
                case 1:
                    rbtn1.Checked -= new RoutedEventHandler(radioButtonsCheckChanged);
                    rbtn1.IsChecked = true;
                    DoConfig(configType,false,false);
                    rbtn1.Checked += new RoutedEventHandler(radioButtonsCheckChanged);
                    break;
                case 3:
                    rbtn3.Checked -= new RoutedEventHandler(radioButtonsCheckChanged);
                    rbtn3.IsChecked = true;
                    DoConfig(configType,false,false);
                    rbtn3.Checked += new RoutedEventHandler(radioButtonsCheckChanged);
                     break;
                case 4:
                     rbtn4.Checked -= new RoutedEventHandler(radioButtonsCheckChanged);
                     rbtn4.IsChecked = true;
                    DoConfig(configType,false,false);
                    rbtn4.Checked += new RoutedEventHandler(radioButtonsCheckChanged);
                    break;
                case 5:
                    rbtn5.Checked -= new RoutedEventHandler(radioButtonsCheckChanged);
                    rbtn5.IsChecked = true;
                    DoConfig(configType,false,false);
                    rbtn5.Checked += new RoutedEventHandler(radioButtonsCheckChanged);
                    break;
            }

        }

        public int SamplingMode
        {
            get { return mSampleMode; }
            set { mSampleMode = value; }
        }

        /// <summary>
        /// dio_1, dio_2 and dio_3 read and write mDIO_0, mDIO_1 and mDIO_2 in that order.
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
        /// Each Y-limit setter stores its own field and then calls UpdateYVals, which reads the
        /// yMins and yMaxs arrays rather than these fields.
        /// </summary>
        public double yMinEmg
        {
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
            set { mMagYMax = value; UpdateYVals();}
        }

        public double yMinMag
        {
            get { return mMagYMin; }
            set { mMagYMin = value; UpdateYVals(); }
        }

        /// <summary>
        /// Copies the current limits of the load, accelerometer and gyroscope controls into slots 0
        /// to 2 and passes the shared arrays to listeners. Slot 3 keeps its value.
        /// </summary>
        private void ScaleChanged(object sender, EventArgs a)
        {
             yMins[0] = loadConfigControl.YMin;
             yMins[1] = inertialConfigControl.AccYMin;
             yMins[2] = inertialConfigControl.GyroYMin;

             yMaxs[0] = loadConfigControl.YMax;
             yMaxs[1] = inertialConfigControl.AccYMax;
             yMaxs[2] = inertialConfigControl.GyroYMax;

             if (ScalesChanged != null)
                 ScalesChanged(this, new ScaleConfigs(yMins, yMaxs));
        }

        /// <summary>
        /// Writes one slot. A chan at or past the array length is ignored, so with four slots chan
        /// 4 does nothing.
        /// </summary>
        public override void SetScales(double min, double max, int chan, string unit)
        {
            if (yMins.Length > chan)
            {
                yMins[chan] = min;
                yMaxs[chan] = max;
            }
        }

        /// <summary>
        /// Pushes slots 1 and 2 to the inertial control's accelerometer and gyroscope scales. Slot
        /// 0 is not sent to the load control here.
        /// </summary>
        public override void UpdateYVals()
        {

            inertialConfigControl.SetAccYScales(yMins[1], yMaxs[1]);
            inertialConfigControl.SetGyroYScales(yMins[2], yMaxs[2]);
        }

        /// <summary>
        /// Finds the table row for the current sample mode and DIO flags and copies its settings
        /// into the fields. Rows are first narrowed to those whose comma-separated Type list
        /// contains each token of mSensorType; CopyToDataTable throws if none match. Only the first
        /// row that also passes the filter is used, and with no such row every field keeps its
        /// value.
        /// </summary>
        public void LoadConfigTable()
        {
            //do a search of the sensor type
            var filtTypes = (from s in mSensorType.ToString().Split(',')
                            select s.Trim());
            
            // With mSampleMode 65, mDIO_1 false and mDIO_0 true, the filter is SampleMode='65' AND
            // D1='0' AND D0='1' AND EW4='1'. mDIO_2 takes no part in the match.
            String filt = "SampleMode='"+mSampleMode +"' AND D1='"+Convert.ToInt32(mDIO_1)
                + "' AND D0='" + Convert.ToInt32(mDIO_0) + "' AND EW4='1'";

            DataRow[] ret = sensorOptions.AsEnumerable().Where(row =>filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable().Select(filt);

            if (ret.Length > 0)
            {
                DataRow r = ret[0];

                // A column holding the text null maps to a null mode. For AX, configType falls
                // back to 3 instead.
                acc = r["A"].ToString() == "null" ? null : (int?)(Convert.ToInt16(r["A"]));
                gyro = r["G"].ToString() == "null" ? null : (int?)(Convert.ToInt16(r["G"]));
                configType = r["AX"].ToString() == "null" ? 3 : Convert.ToInt16(r["AX"]);

                aRate = r["ARate"].ToString() == "null" ? null : (int?)(Convert.ToInt16(r["ARate"]));
                gRate = r["GRate"].ToString() == "null" ? null : (int?)(Convert.ToInt16(r["GRate"]));

                // TryParse writes 0 into slotCount when the text doesn't parse.
                Int32.TryParse(r["Bandwidth"].ToString(), out slotCount);
                modeDesc = r["Mode"].ToString();
                // Orientation mode is on only for layout 4.
                orient = configType == 4 ? 1 : 0;

                Int32 ratetemp=0;
                Int32.TryParse(r["Rate"].ToString(), out ratetemp);
                rate = ratetemp;
            }

        }

        public override event EventHandler ConfigChanged;

        /// <summary>
        /// The button's Tag gives the new layout. DoConfig always saves the result, and it resets
        /// sample mode and DIO flags to the layout's defaults only when the layout actually
        /// changed.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            RadioButton btn = (RadioButton)sender;

            int oldtype = configType;

            configType = Convert.ToInt16(btn.Tag);

            DoConfig(configType,true, configType!=oldtype);
        }

        /// <summary>
        /// Rearranges both child controls and the borders for layout t, then reloads the table row
        /// and pushes it into the children. With reset true, each case first sets a starting sample
        /// mode and clears all three DIO flags, so LoadConfigTable finds that mode's row. With
        /// reset false, the row for the present mode is reloaded.
        /// </summary>
        public void DoConfig(int t, bool saveThis, bool reset)
        {
            switch (t)
            {
                // Load only: all four inertial columns are hidden, and anaBorder spans rows 1 and
                // 2, taking inertialBorder's corner radius since it is the only visible border.
                case 0:
                    loadConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)loadConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
                    loadConfigControl.bandwidthGrid.Visibility = Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Collapsed;
                    anaBorder.Visibility = Visibility.Visible;
                    anaBorder.CornerRadius = inertialBorder.CornerRadius;
                    Grid.SetRow(anaBorder, 1); Grid.SetRowSpan(anaBorder, 2);
                    if (reset) { mSampleMode = 41; mDIO_0 = mDIO_1 = mDIO_2 = false; }
                    break;

                // Load plus accelerometer: only inertial column 0 is shown.
                case 1:
                    loadConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)loadConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
                    loadConfigControl.bandwidthGrid.Visibility = Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Visible;
                    anaBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(anaBorder, 1); Grid.SetRowSpan(anaBorder,1);
                    Grid.SetRow(inertialBorder, 2); Grid.SetRowSpan(inertialBorder, 1);
                    if (reset) { mSampleMode = 3; mDIO_0 = mDIO_1 = mDIO_2 = false; }
                    break;

                // Load plus accelerometer and gyroscope: inertial columns 0 and 1 are shown.
                case 3:
                    loadConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)loadConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
                    loadConfigControl.bandwidthGrid.Visibility = Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Visible;
                    anaBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(anaBorder, 1); Grid.SetRowSpan(anaBorder, 1);
                    Grid.SetRow(inertialBorder, 2); Grid.SetRowSpan(inertialBorder, 1);
                    if (reset) { mSampleMode = 65; mDIO_0 = mDIO_1 = mDIO_2 = false; }
                    break;

                // Load plus orientation: only inertial column 2 is shown.
                case 4:
                    loadConfigControl.Visibility = Visibility.Visible;
                    ((ColumnDefinitionExtended)loadConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
                    loadConfigControl.bandwidthGrid.Visibility = Visibility.Visible;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Visible;

                    inertialBorder.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Visible;
                    anaBorder.CornerRadius = new CornerRadius(0, 0, 0, 0);
                    Grid.SetRow(anaBorder, 1); Grid.SetRowSpan(anaBorder, 1);
                    Grid.SetRow(inertialBorder, 2); Grid.SetRowSpan(inertialBorder, 1);
                    if (reset) { mSampleMode = 67; mDIO_0 = mDIO_1 = mDIO_2 = false; }
                    break;

                // Inertial only: the load control is collapsed and inertialBorder spans rows 1 and
                // 2.
                case 5:
                    loadConfigControl.Visibility = Visibility.Collapsed;
                    ((ColumnDefinitionExtended)loadConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = false;

                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[0]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[1]).Visible = true;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[2]).Visible = false;
                    ((ColumnDefinitionExtended)inertialConfigControl.gLayout.ColumnDefinitions[3]).Visible = false;

                    inertialConfigControl.imRateGrid.Visibility = Visibility.Collapsed;
                    inertialConfigControl.accGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.gyroGrid.Visibility = Visibility.Visible;
                    inertialConfigControl.orientGrid.Visibility = Visibility.Collapsed;

                    inertialBorder.Visibility = Visibility.Visible;
                    anaBorder.Visibility = Visibility.Collapsed;
                    Grid.SetRow(inertialBorder, 1); Grid.SetRowSpan(inertialBorder, 2);
                    if (reset) { mSampleMode = 609; mDIO_0 = mDIO_1 = mDIO_2 = false; }
                    break;

            }
            // Runs after any reset, so the modes and slotCount used below come from the row for
            // the new sample mode.
            LoadConfigTable();

            // Gain packs the DIO flags as D0 plus twice D1: D0 on and D1 off gives 1, and both on
            // gives 3. SaveConfig maps gains 0 to 2 onto R and BW filters and adds none for 3.
            loadConfigControl.gain = (mDIO_0?1:0) + (mDIO_1 ? 2 : 0);
            loadConfigControl.DoConfig();
            inertialConfigControl.acc.mode = acc;inertialConfigControl.gyro.mode = gyro;inertialConfigControl.orient.mode = orient;
            inertialConfigControl.DoConfig();

            // Saving comes after the children are reconfigured, since SaveConfig reads their modes
            // back.
            if (saveThis) SaveConfig();

            // slotCount 1 to 4 picks the matching image. Any other value, including 0, keeps the
            // 1x image.
            string pic="/UIHelpersWpf;component/Resources/1x_s.png";
            switch (slotCount)
            {
                case 1: pic = "/UIHelpersWpf;component/Resources/1x_s.png"; break;
                case 2: pic = "/UIHelpersWpf;component/Resources/2x_s.png"; break;
                case 3: pic = "/UIHelpersWpf;component/Resources/3x_s.png"; break;
                case 4: pic = "/UIHelpersWpf;component/Resources/4x_s.png"; break;
            }
            BitmapImage b = new BitmapImage(new Uri(pic, UriKind.Relative));

            slotCountIndicator.Source = b;
        }

        /// <summary>
        /// Returns each distinct Rate among rows of this sensor type with EW4 set, in table order.
        /// int.Parse throws if a Rate is not numeric, and CopyToDataTable throws if no row matches
        /// the type.
        /// </summary>
        public int[] GetRateList()
        {
            var filtTypes = (from s in mSensorType.ToString().Split(',')
                             select s.Trim());

            string filt = "EW4='1'";

            DataRow[] ret = sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable().Select(filt);

            return Array.ConvertAll(ret.Select(r=>r.Field<string>("Rate")).Distinct().ToArray(),
                     s => int.Parse(s));
        }

        public override event EventHandler ScalesChanged;

        /// <summary>
        /// Works the reverse of LoadConfigTable: builds a query from the layout, the children's
        /// modes and the gain, then takes the first matching row's SampleMode and D0 to D2. When no
        /// row matches, the fields stay unchanged and ConfigChanged is not raised, but
        /// ScalesChanged is raised either way.
        /// </summary>
        public void SaveConfig()
        {
            acc = inertialConfigControl.acc.mode;
            gyro = inertialConfigControl.gyro.mode;
            pryEnabled = inertialConfigControl.pryEnabled;

            // pryEnabled is forced off in layouts 1, 3 and 5 and in layout 0. Layouts 0 and 4 add
            // no A or G terms to the query.
            string aQueryString = "";
            switch (configType)
            {
                case 0: pryEnabled = false; break;
                // A null acc or gyro concatenates as an empty string, giving A=''.
                case 1: aQueryString = " AND A='" + acc + "'"; gyro3008enabled = false; pryEnabled = false; break;
                case 3: aQueryString = " AND A='" + acc + "' AND G='" + gyro + "'"; pryEnabled = false; break;
                case 4: aQueryString = ""; break;
                case 5: aQueryString = " AND A='" + acc + "' AND G='" + gyro + "'"; pryEnabled = false; break;
            }

            //Grab the appropriate sampling mode
            string t = "";
            // Gain 3, or any other value, adds no R or BW term, so the query then matches
            // regardless of those columns.
            switch (loadConfigControl.gain)
            {
                case 0: t = " AND R='1' AND BW='0'"; break;
                case 1: t = " AND R='1' AND BW='1'"; break;
                case 2: t = " AND R='0' AND BW='0'"; break;
            }

            var filtTypes = (from s in mSensorType.ToString().Split(',')
                             select s.Trim());

            // For layout 3 with acc 2, gyro 1 and gain 1, the query is EW4='1' AND AX='3' AND
            // A='2' AND G='1' AND R='1' AND BW='1'.
            aQueryString = "EW4='1' AND AX='" + configType + "'" + aQueryString + t;

            DataRow[] ret = sensorOptions.AsEnumerable().Where(row => filtTypes.All(f => row.Field<string>("Type").Split(',').Any(v => v.Trim() == f))).CopyToDataTable().Select(aQueryString);

            if (ret.Length > 0)
            {
                DataRow r = ret[0];
                    mSampleMode = Convert.ToInt16(r["SampleMode"]);
                    // Each flag is true only when the column text is exactly 1.
                    mDIO_0 = r["D0"].ToString() == "1";
                    mDIO_1 = r["D1"].ToString() == "1";
                    mDIO_2 = r["D2"].ToString() == "1";

                if (ConfigChanged != null)
                {
                    // The fifth argument reports whether orientation is active, which is true only
                    // for layout 4.
                    ConfigChanged(this, new SensorConfigs(SamplingMode,
                     mDIO_0,
                      mDIO_1,
                      mDIO_2,
                      (configType == 4),
                      pryEnabled));
                }
            }

            if (ScalesChanged != null)
            {
                ScalesChanged(this, new ScaleConfigs(yMins, yMaxs));
            }
        }

        /// <summary>
        /// Sets doingConfig around the save, so an inertial ConfigChanged raised during it does not
        /// run SaveConfig again.
        /// </summary>
        private void emgConfigChanged(object sender, EventArgs e)
        {
            doingConfig = true;
            SaveConfig(); //save config only
            doingConfig = false;
        }

        private void inertialConfigChanged(object sender, EventArgs e)
        {
            // Skips saving while a save started from the load control is in progress.
            if (!doingConfig) SaveConfig(); //save config only
        }
    }
}

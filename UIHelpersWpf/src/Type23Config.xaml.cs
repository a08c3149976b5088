/*
 * Builds a WPF sensor-configuration panel whose choices come from a DataTable of sensor options,
 * and keeps a sample mode, three digital I/O flags, plot scale limits and a layout type (0, 3, 4
 * or 5) in step with two child controls. The constructor sets the sensor type, sample mode and
 * flags first, because LoadConfigTable uses them to find the matching option row. That row fills
 * the rate, accelerometer, gyro and layout values that the goniometer and inertial child controls
 * are built with. When a layout radio button or a child control changes, DoConfig and SaveConfig
 * look up the matching row again. The result is reported through the ConfigChanged and
 * ScalesChanged events.
 */
using System;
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
    /// Interaction logic for Type23Config.xaml
    /// </summary>
    public partial class Type23Config : BaseConfigClass
	{
		/// <summary>
		/// Every argument except pry and isBasic must be set before LoadConfigTable runs, since its
		/// row lookup reads the sensor type, sample mode, flags and options table. pry must be
		/// non-null, because pry.Value throws InvalidOperationException on null. The child controls
		/// are built only after the table lookup, so they start from the looked-up rate, acc, gyro
		/// and rate values.
		/// </summary>
		public Type23Config(int type,
                            int sampleMode,
                            bool DIO_0,
                            bool DIO_1,
                            bool DIO_2,
                            DataTable options,
                            bool? pry,
                            string[] chanNames,
                            string[] units,
                            System.Windows.Media.Color[] colors,
							string[] rates,
							bool[] actives,
							bool isBasic)
		{
			mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            sensorOptions = options;

			// Each scale array holds four slots. Slot 0 is fed to the goniometer control and slots
			// 1 and 2 to the accelerometer and gyro scales in UpdateYVals.
			for (int a = 0; a < 4; a++)
			{
				yMins = new double[4];
				yMaxs = new double[4];
			}

			// The XAML view must be loaded before any named element such as configGrid or
			// chanInfoGrid is used below.
			this.LoadViewFromUri("/UIHelpersWpf;component/Type23Config.xaml");
			LoadConfigTable();

			pryEnabled = pry.Value;

			// bandwidth is still null at this point, because LoadConfigTable does not assign it.
			goniConfigControl = new GoniConfig(rate, bandwidth, mSensorType);
			goniBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush;
			goniBorderStyle.Child = goniConfigControl;

			inertialConfigControl = new InertialConfigNew(acc, gyro, orientationEnabled, pryEnabled, aRate, gRate);
			inertialBorderStyle.Background = this.FindResource(SystemColors.ControlBrushKey) as Brush;
			inertialBorderStyle.Child = inertialConfigControl;

			goniBorderStyle.Margin = new Thickness(15, 5, 5, 5);
			inertialBorderStyle.Margin = new Thickness(15, 5, 5, 5);

			Grid.SetRow(goniBorderStyle, 1);
			Grid.SetColumn(goniBorderStyle, 1);
			configGrid.Children.Add(goniBorderStyle);

			Grid.SetRow(inertialBorderStyle, 2);
			Grid.SetColumn(inertialBorderStyle, 1);
			configGrid.Children.Add(inertialBorderStyle);

			// Both children raise ScaleChanged for scale edits. Their config changes go to
			// separate handlers, so the doingConfig flag can control which one saves.
			goniConfigControl.ConfigChanged += new EventHandler(emgConfigChanged);
			goniConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

			inertialConfigControl.ConfigChanged += new EventHandler(inertialConfigChanged);
			inertialConfigControl.ScalesChanged += new EventHandler(ScaleChanged);

			// Basic mode hides only the scale and info grids. The config selectors stay visible.
			if (isBasic == true)
			{
				goniConfigControl.goniScaleGrid.Visibility = Visibility.Collapsed;
				inertialConfigControl.accInfoGrid.Visibility = inertialConfigControl.gyroInfoGrid.Visibility = inertialConfigControl.orientInfoGrid.Visibility = Visibility.Collapsed;
			}
			channelList = chanInfoGrid;
			UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);

		}

		/// <summary>
		/// Selects the radio button for configType without running its Checked handler. A handled
		/// change would call DoConfig with saving and a possible reset, so the handler is detached
		/// first and DoConfig runs with neither. Values other than 0, 3, 4 and 5 change nothing.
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

        private int chanCount;

        private Border inertialBorderStyle = new Border();
        private Border goniBorderStyle = new Border();

        private int mSensorType;

        private int mSampleMode;

        public int SamplingMode
        {
            get { return mSampleMode; }
            set { mSampleMode = value; }
        }

        private bool mDIO_0;
        /// <summary>
        /// dio_1 reads and writes mDIO_0. In the same way, dio_2 maps to mDIO_1 and dio_3 maps to
        /// mDIO_2.
        /// </summary>
        public bool dio_1
        {
            get { return mDIO_0; }
            set { mDIO_0 = value; }
        }

        private bool mDIO_1;
        public bool dio_2
        {
            get { return mDIO_1; }
            set { mDIO_1 = value; }
        }

        private bool mDIO_2;
        public bool dio_3
        {
            get { return mDIO_2; }
            set { mDIO_2 = value; }
        }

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

        /// <summary>
        /// Each limit setter stores its field and then calls UpdateYVals. UpdateYVals pushes the
        /// yMins and yMaxs arrays, not these fields, to the child controls.
        /// </summary>
        public double yMinEmg
        {
            get { return mEmgYMin; }
            set {
                mEmgYMin = value;
                UpdateYVals();
            }
        }

        public double yMaxEmg
        {
            get { return mEmgYMax; }
            set {
                mEmgYMax = value;
                UpdateYVals();
            }
        }

        public double yMaxAcc
        {
            get { return mAccYMax; }
            set {
                mAccYMax = value;
                UpdateYVals();
            }
        }

        public double yMinAcc
        {
            get { return mAccYMin; }
            set {
                mAccYMin = value;
                UpdateYVals();
            }
        }

        public double yMaxGyro
        {
            get { return mGyroYMax; }
            set {
                mGyroYMax = value;
                UpdateYVals();
            }
        }

        public double yMinGyro
        {
            get { return mGyroYMin; }
            set {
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

		InertialConfigNew inertialConfigControl;
		GoniConfig goniConfigControl;

		public bool gyro3008enabled;

		/// <summary>
		/// Copies the inertial control's accelerometer limits into slot 1 and its gyro limits into
		/// slot 2, then reports all four slots. Slots 0 and 3 go out unchanged.
		/// </summary>
		private void ScaleChanged(object sender, EventArgs a)
		{
			this.yMins[1] = inertialConfigControl.AccYMin;
			this.yMins[2] = inertialConfigControl.GyroYMin;
			this.yMaxs[1] = inertialConfigControl.AccYMax;
			this.yMaxs[2] = inertialConfigControl.GyroYMax;
			ScalesChanged?.Invoke(this, new ScaleConfigs(this.yMins, this.yMaxs));
		}

		/// <summary>
		/// A channel index of 4 or more is ignored, so only the four existing slots can be written.
		/// The unit argument is not used.
		/// </summary>
		public override void SetScales(double min, double max, int chan, string unit)
		{
			if (yMins.Length <= chan)
				return;
			yMins[chan] = min;
			yMaxs[chan] = max;
		}


		/// <summary>
		/// Requires both child controls to exist, so it cannot be used before the constructor has
		/// built them.
		/// </summary>
		public override void UpdateYVals()
		{
			goniConfigControl.SetYScales(yMins[0], yMaxs[0]);
			inertialConfigControl.SetAccYScales(yMins[1], yMaxs[1]);
			inertialConfigControl.SetGyroYScales(yMins[2], yMaxs[2]);
		}

		/// <summary>
		/// These nullable values hold the current option row. A "null" text in the table becomes
		/// null here and is passed on as "no setting" to the child controls.
		/// </summary>
		private int? rate = null, bandwidth = null;
		private int? range = null;
		private int? acc = null;
		private int? gyro = null;
		private int? orient = null;

		private int? aRate = null;
		private int? gRate = null;

		private bool orientationEnabled = false;
		private bool pryEnabled = false;

		public string modeDesc;
		public int slotCount;

		/// <summary>
		/// Starts at 3 and stays 3 when the looked-up row has "null" in its AX column.
		/// </summary>
		public int configType = 3;

		public DataTable sensorOptions;

		/// <summary>
		/// Finds the option row for the current sample mode and flags. Rows are first kept only
		/// when their comma-separated Type column contains every token of the sensor type. Then the
		/// row filter is applied, for example "SampleMode='377' AND D1='0' AND D0='1' AND EW4='1'".
		/// mDIO_2 takes no part in the match. If no row passes the type filter, CopyToDataTable
		/// throws InvalidOperationException. If none passes the second filter, every field keeps
		/// its previous value.
		/// </summary>
		public void LoadConfigTable()
		{

			var filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

            String s1 = "SampleMode='" + mSampleMode + "' AND D1='" + System.Convert.ToInt32(mDIO_1) + "' AND D0='" + System.Convert.ToInt32(mDIO_0) + "' AND EW4='1'";
			var rows = sensorOptions.AsEnumerable().Where(
				row => filtTypes.All(f =>
				row.Field<string>("Type").Split(',').Any(v =>
				v.Trim() == f))).CopyToDataTable().Select(s1);

			if (rows.Length <= 0)
				return;

			var row = rows[0];

			// A cell whose text is "null" becomes a null value. Any other value is converted with
			// Convert.ToInt16.
			acc = row["A"].ToString() == "null" ? (int?)null : (int)System.Convert.ToInt16(row["A"]);
			gyro = row["G"].ToString() == "null" ? (int?)null : (int)System.Convert.ToInt16(row["G"]);

			configType = row["AX"].ToString() == "null" ? 3 : System.Convert.ToInt16(row["AX"]);

			aRate = row["ARate"].ToString() == "null" ? (int?)null : (int)System.Convert.ToInt16(row["ARate"]);
			gRate = row["GRate"].ToString() == "null" ? (int?)null : (int)System.Convert.ToInt16(row["GRate"]);

			// The Bandwidth column supplies the slot count that selects the indicator image. Text
			// that is not a number gives 0.
			int.TryParse(row["Bandwidth"].ToString(), out slotCount);

			modeDesc = row["Mode"].ToString();

			// Orientation is switched on only for layout 4. Every other layout gives 0.
			orient = configType == 4 ? (int?)1 : (int?)0;

			int tRate;
			// Unparsable Rate text leaves tRate at 0, so rate becomes 0 rather than null.
			int.TryParse(row["Rate"].ToString(), out tRate);
			rate = tRate;
		}

		public override event EventHandler ConfigChanged;

		/// <summary>
		/// The button's Tag holds the layout number. Reset is requested only when the layout
		/// actually changes, so clicking the current button again saves without loading preset
		/// sample modes.
		/// </summary>
		void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
		{
			RadioButton button = (RadioButton)sender;

			var prevConfig = configType;

			configType = System.Convert.ToInt16(button.Tag);

			DoConfig(configType, true, prevConfig != configType);
		}

		/// <summary>
		/// Applies layout t in a fixed order. It sets visibility and grid rows, optionally loads a
		/// preset sample mode, rebuilds the allowed rate buttons, and re-reads the option row. Then
		/// it pushes the resulting values into both child controls, optionally saves, and updates
		/// the slot indicator image. A t outside 0, 3, 4 and 5 skips the layout step but still runs
		/// the rest.
		/// </summary>
		public void DoConfig(int t, bool saveThis, bool reset)
		{
			switch (t)
			{
				case 0://Default
					goniConfigControl.Visibility = Visibility.Visible;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[1]).Visible = true;
					goniConfigControl.rateGrid.Visibility = Visibility.Visible;
					goniConfigControl.bandwidthGrid.Visibility = Visibility.Visible;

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
					// With the inertial border hidden, the analog border spans rows 1 and 2 and
					// takes the inertial border's corner rounding.
					anaBorder.CornerRadius = inertialBorder.CornerRadius;
					Grid.SetRow(anaBorder, 1);
					Grid.SetRowSpan(anaBorder, 2);


					// On a layout switch, the preset sample mode and cleared flags make the
					// LoadConfigTable call below pick that layout's default row.
					if (reset)
					{
						mSampleMode = 244;
						mDIO_0 = mDIO_1 = mDIO_2 = false;
					}

					break;
				case 3://9axis
					goniConfigControl.Visibility = Visibility.Visible;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[1]).Visible = true;
					goniConfigControl.rateGrid.Visibility = Visibility.Visible;
					goniConfigControl.bandwidthGrid.Visibility = Visibility.Visible;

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
					// The two borders are stacked in rows 1 and 2, so square corners are used
					// where they meet.
					anaBorder.CornerRadius = new CornerRadius(0,0,0,0);
					Grid.SetRow(anaBorder, 1);
					Grid.SetRowSpan(anaBorder, 1);
					Grid.SetRow(inertialBorder, 2);
					Grid.SetRowSpan(inertialBorder, 1);

					if (reset)
					{
						mSampleMode = 377;
						mDIO_0 = mDIO_1 = mDIO_2 = false;
					}

					break;
				case 4://MARG
					goniConfigControl.Visibility = Visibility.Visible;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = true;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[1]).Visible = true;
					goniConfigControl.rateGrid.Visibility = Visibility.Visible;
					goniConfigControl.bandwidthGrid.Visibility = Visibility.Visible;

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
					Grid.SetRow(anaBorder, 1);
					Grid.SetRowSpan(anaBorder, 1);
					Grid.SetRow(inertialBorder, 2);
					Grid.SetRowSpan(inertialBorder, 1);

					if (reset)
					{
						mSampleMode = 378;
						mDIO_0 = mDIO_1 = mDIO_2 = false;
					}

					break;
				case 5://Custom
					// The custom layout hides the analog section and gives the inertial border
					// both rows.
					goniConfigControl.Visibility = Visibility.Collapsed;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[0]).Visible = false;
					((ColumnDefinitionExtended)goniConfigControl.anaConfigGrid.ColumnDefinitions[1]).Visible = false;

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
					Grid.SetRow(inertialBorder, 1);
					Grid.SetRowSpan(inertialBorder, 2);

					if (reset)
					{
						mSampleMode = 609;
						mDIO_0 = mDIO_1 = mDIO_2 = false;
					}

					break;
			}

			// Only layouts that show the goniometer control rebuild its rate buttons. All of them
			// are disabled first, then each rate found for this layout is enabled.
			if (t != 5)
			{
				var rates = GetRateList();
				goniConfigControl.ToggleAllRateButtons(false);
				foreach (int r in rates)
				{
					goniConfigControl.SetupRateButtons(r, true);
				}
			}
			// This must run after any reset above so the new sample mode and flags pick the row.
			// Its values are then passed to the child controls.
			LoadConfigTable();

			// Gain packs D0 as bit 0 and D1 as bit 1. For example, D0 on and D1 off gives gain 1.
			// SaveConfig maps this gain back into R and BW conditions.
			goniConfigControl.gain = (mDIO_0 ? 1 : 0) + (mDIO_1 ? 2 : 0);
			goniConfigControl.rate = rate;
			goniConfigControl.DoConfig();

			inertialConfigControl.acc.mode = acc;
			inertialConfigControl.gyro.mode = gyro;
			inertialConfigControl.orient.mode = orient;
			inertialConfigControl.DoConfig();

			if (saveThis)
			SaveConfig();

			string indicatorPath = "/UIHelpersWpf;component/Resources/1x_s.png";

			// A slot count outside 1 to 4, including 0 from unparsable text, keeps the 1x image.
			switch (slotCount)
			{
				case 1:
					indicatorPath = "/UIHelpersWpf;component/Resources/1x_s.png";
					break;
				case 2:
					indicatorPath = "/UIHelpersWpf;component/Resources/2x_s.png";
					break;
				case 3:
					indicatorPath = "/UIHelpersWpf;component/Resources/3x_s.png";
					break;
				case 4:
					indicatorPath = "/UIHelpersWpf;component/Resources/4x_s.png";
					break;
			}

			var indicatorImage = new BitmapImage(new Uri(indicatorPath, UriKind.Relative));
			slotCountIndicator.Source = indicatorImage;
		}

		/// <summary>
		/// Returns the distinct rates of the type-matched rows for the current layout, using a
		/// filter such as "EW4='1' AND AX='3'". Each Rate text is parsed with int.Parse, which
		/// throws on text that is not an integer. CopyToDataTable throws when no row matches the
		/// sensor type.
		/// </summary>
		public int[] GetRateList()
		{
			var filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

			string rateString = "EW4='1' AND AX='" + configType + "'";

			var rates = Array.ConvertAll(sensorOptions.AsEnumerable().Where(
				row => filtTypes.All(f =>
				row.Field<string>("Type").Split(',').Any(v =>
				v.Trim() == f))).CopyToDataTable().Select(rateString
					).Select(r => r.Field<string>("Rate")).Distinct().ToArray(), s => int.Parse(s));

			return rates;
		}

		public override event EventHandler ScalesChanged;

		/// <summary>
		/// Reads the child controls' current selections and looks up the option row that matches
		/// them. From the first match it takes the sample mode and the three flags, then raises
		/// ConfigChanged. ScalesChanged is raised whether or not a row matched.
		/// </summary>
		public void SaveConfig()
		{
			rate = goniConfigControl.rate;
			acc = inertialConfigControl.acc.mode;
			gyro = inertialConfigControl.gyro.mode;
			pryEnabled = inertialConfigControl.pryEnabled;

			string gye = "";

			// Layouts 3 and 5 also match on accelerometer and gyro mode. Layout 4 matches on
			// neither and is the only layout that keeps the inertial control's pry setting. Any
			// other layout leaves pryEnabled as read from the control.
			switch (configType)
			{
				case 0:
					pryEnabled = false;
					break;
				case 3:
					// A null acc or gyro joins the string as empty text, which gives A='' or G=''.
					gye = " AND A='" + acc + "' AND G='" + gyro + "'";
					pryEnabled = false;

					break;
				case 4:
					gye = "";
					break;
				case 5:
					gye = " AND A='" + acc + "' AND G='" + gyro + "'";
					pryEnabled = false;

					break;
			}

			string anaEnabled = "";


			// This reverses the gain packing from DoConfig: gain 2 needs R 0 and BW 0, gain 0
			// needs R 1 and BW 0, and gain 1 needs R 1 and BW 1. Gain 3 or any other value adds no
			// analog condition.
			switch (goniConfigControl.gain)
			{
				case 2:
					anaEnabled = " AND R='0' AND BW='0'";
					break;
				case 0:
					anaEnabled = " AND R='1' AND BW='0'";
					break;
				case 1:
					anaEnabled = " AND R='1' AND BW='1'";
					break;
			}

			var filtTypes = mSensorType.ToString().Split(',').Select(s => s.Trim());

			// For example, layout 3, rate 2000, acc 1, gyro 2 and gain 0 give "EW4='1' AND AX='3'
			// AND Rate='2000' AND A='1' AND G='2' AND R='1' AND BW='0'".
			string rowString = "EW4='1' AND AX='" + configType + "' AND Rate='" + rate + "'" + gye + anaEnabled;

			var rows = sensorOptions.AsEnumerable().Where(
				row => filtTypes.All(f =>
				row.Field<string>("Type").Split(',').Any(v =>
				v.Trim() == f))).CopyToDataTable().Select(rowString);


			if (rows.Length > 0)
			{
				var row = rows[0];

				mSampleMode = System.Convert.ToInt16(row["SampleMode"]);
				mDIO_0 = row["D0"].ToString() == "1";
				mDIO_1 = row["D1"].ToString() == "1";
				mDIO_2 = row["D2"].ToString() == "1";

				// The fifth argument marks layout 4, the only layout where orientation is enabled.
				ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, configType == 4, pryEnabled));
			}
			ScalesChanged?.Invoke(this, new ScaleConfigs(this.yMins, this.yMaxs));
		}

		/// <summary>
		/// Set only while a goniometer change is being saved. Any inertial change raised during
		/// that save is then skipped instead of starting a second SaveConfig.
		/// </summary>
		bool doingConfig = false;

		private void emgConfigChanged(object sender, EventArgs e)
		{
			doingConfig = true;
			SaveConfig();
			doingConfig = false;
		}
		private void inertialConfigChanged(object sender, EventArgs e)
		{
			if (!doingConfig)
				SaveConfig();
		}
	}
}

/*
 * Builds a radio-button panel of sensor settings for one sensor type from the SensorOptions table
 * in a LocalDB database. The constructor loads the rows for the type and turns each setting column
 * into an OptionGroup of its distinct values. It lays each group out as a GroupBox row, then
 * checks the buttons that match the starting sample mode, bandwidth and range. Every button is
 * kept in selectableControls under the key Title_Value, which is also its Tag, so SetMode can find
 * a button by value and rbChecked can find the group and index from a clicked button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WPFControls
{
    /// <summary>
    /// Interaction logic for SensorConfig.xaml
    /// </summary>
    public partial class SensorConfig : Grid
    {
        public static readonly string[] acc_gains = {"±2g", "±4g", "±8g", "±16g"};
        public static readonly string[] gyro_gains = { "±250 deg/s", "±500 deg/s", "±1000 deg/s", "±2000 deg/s"};

        /// <summary>
        /// Set only at the end of the constructor; until then rbChecked still updates selections
        /// but does not call ValidateOptions.
        /// </summary>
        public bool setupComplete = false;
        private int mSensorType;
        private System.Data.DataTable mSensorOptions;
        /// <summary>
        /// Largest number of distinct values in any one group; PopulateUI uses it so that every
        /// group gets the same total of column stars.
        /// </summary>
        public int maxSensorOptions = 0;
        public Dictionary<string, FrameworkElement> selectableControls;
        public  System.Data.DataSet SensorConfigurations;

        private List<OptionGroup> options;

        public SensorConfig(int type, int sampleMode, bool lowRange, bool highBandwidth)
        {
            // Must be set before LoadConfigTable, which filters rows by this type.
            mSensorType = type;
            InitializeComponent();
            selectableControls = new Dictionary<string, FrameworkElement>();
            ContentGrid.Background = System.Windows.SystemColors.ControlBrush;

            // Order matters: options are built from the loaded table and controls from the
            // options, and SetMode needs both the table and the registered buttons.
            LoadConfigTable();

            options = new List<OptionGroup>();
            GenerateOptionsFromConfigTable();
            PopulateUI();

            // The constructor's flags are inverted into SetMode's: highBandwidth true gives
            // lowBandwidth false and so the 10-850Hz text, and lowRange true gives highRange false
            // and so the 11mV text.
            SetMode(sampleMode, !highBandwidth, !lowRange);
            
            setupComplete = true;
        }

        public void LoadConfigTable()
        {
            // Attaches SensorOptions.mdf from the process's current directory, so the database
            // file must sit in whatever directory the program is started from.
            SqlConnection connection = new SqlConnection("Data Source = (LocalDB)\\MSSQLLocalDB; AttachDbFilename = " + Environment.CurrentDirectory + "\\SensorOptions.mdf; Integrated Security = True;");
            connection.Open();
            SqlDataAdapter sensorOptionsAdapter = new SqlDataAdapter("Select * From SensorOptions WHERE Type=@type", connection);
            // Only rows of this sensor type are read, so mSensorOptions holds that type's
            // combinations alone.
            sensorOptionsAdapter.SelectCommand.Parameters.AddWithValue("@type", mSensorType);
            DataSet dataset = new DataSet("SensorOptions");
            // FillSchema copies the source column types and keys into the table before Fill adds
            // the rows.
            sensorOptionsAdapter.FillSchema(dataset, SchemaType.Source, "SensorOptions");
            sensorOptionsAdapter.Fill(dataset, "SensorOptions");
            DataTable dt = dataset.Tables["SensorOptions"];

            mSensorOptions = dt;
        }

        void GenerateOptionsFromConfigTable()
        {
            // Every column other than ID, Type, SampleMode and D0 to D2 becomes one option group,
            // in column order.
            foreach (string optionGroup in mSensorOptions.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray())
            {
                if (optionGroup != "ID" && optionGroup != "Type" && optionGroup != "SampleMode" && optionGroup != "D2" && optionGroup != "D1" && optionGroup != "D0")
                {
                    // ToTable with distinct set to true keeps one row per distinct value of this
                    // column, in order of first appearance; for example, Range values 11mV, 22mV,
                    // 11mV give two options.
                    DataTable optTable = mSensorOptions.DefaultView.ToTable(/*distinct*/ true, optionGroup);
                    OptionGroup options = new OptionGroup(this);
                    options.Title = optionGroup;
                    options.Options = new string[optTable.Rows.Count];
                    int i = 0;
                    foreach (DataRow row in optTable.Rows)
                    {
                        if (options.Title == "")
                            continue;
                        options.Options[i++] = row[0].ToString();
                    }

                    if (options.Options.Length > maxSensorOptions)
                        maxSensorOptions = options.Options.Length;

                    this.options.Add(options);
                }
            }
        }

        void PopulateUI()
        {
            int optCount = 0;
            foreach(OptionGroup option in options)
            {
                // max is maxSensorOptions + 3, so every group gets a padding column; with a
                // largest group of 4, max is 7, a two-option group gets two one-star columns plus
                // a 5-star pad, and each button spans 1/7 of the width, lining up with the largest
                // group's buttons.
                GroupBox optionsGroup = option.GenerateControl(maxSensorOptions + 3);
                // Groups stack down column 0 in the order they were generated, one row each.
                Grid.SetColumn(optionsGroup, 0);
                Grid.SetRow(optionsGroup, optCount++);
                ContentGrid.Children.Add(optionsGroup);
            }
        }

        /// <summary>
        /// The first flag picks the bandwidth text and the second picks the range text.
        /// </summary>
        void SetMode(int mode, bool lowBandwidth, bool highRange)
        {
            // Expects the table to have Bandwidth and Range columns and at least one row matching
            // the mode, bandwidth and range text; only the first match is used.
            DataRow[] rows = mSensorOptions.Select("SampleMode=" + mode 
                + " AND Bandwidth='" + (lowBandwidth ? "20-450Hz" : "10-850Hz") + "'" 
                + " AND Range='" + (highRange ? "22mV" : "11mV") + "'");
            // For each group the index is set and the button checked; checking raises Checked, so
            // rbChecked runs too, but setupComplete is still false during construction, so no
            // validation follows.
            foreach (OptionGroup currOpt in options)
            {
                string optTitle = currOpt.Title;
                // The matched row's value in the group's own column is the setting to show.
                string selVal = rows[0][optTitle].ToString();
                for (int i = 0; i < currOpt.Options.Length; i++)
                {
                    if (currOpt.Options[i] == selVal)
                    {
                        currOpt.selectedOption = i;
                        break;
                    }
                }
                ((RadioButton)selectableControls[optTitle + "_" + selVal]).IsChecked = true;
            }
        }

        public void rbChecked(object sender, RoutedEventArgs e)
        {
            // The Tag holds Title_Value as set in GenerateControl; it is split at every
            // underscore, and only the first two pieces are read as group title and value.
            string[] tag = ((RadioButton)(sender as FrameworkElement)).Tag.ToString().Split('_');
            string opt_Type = tag[0];
            string opt_Val = tag[1];

            // optLev becomes the index of the clicked group, and stays 0 if no title matches.
            int optLev = 0;
            for (int i = 0; i < options.Count; i++)
            {
                OptionGroup currOpt = options[i];
                if (currOpt.Title == opt_Type)
                {
                    optLev = i;
                    for (int j = 0; j < currOpt.Options.Length; j++)
                    {
                        if (currOpt.Options[j] == opt_Val)
                        {
                            currOpt.selectedOption = j;
                            break;
                        }
                    }
                    break;
                }
            }
            if (setupComplete)
                ValidateOptions(optLev);
        }
        
        public void ValidateOptions(int optLev)
        {
        }

        /// <summary>
        /// One setting column: its title, its distinct values and the index of the selected one;
        /// mParent gives the generated buttons the parent's handler and control registry.
        /// </summary>
        public class OptionGroup
        {
            private SensorConfig mParent;
            public OptionGroup(SensorConfig parent)
            {
                mParent = parent;
            }

            public string Title;
            public string[] Options;
            /// <summary>
            /// Index into Options; set by SetMode and rbChecked.
            /// </summary>
            public int selectedOption;

            public GroupBox GenerateControl(int max)
            {
                GroupBox GroupBox = new GroupBox();
                GroupBox.SetValue(GroupBox.NameProperty, Title);

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());

                Label label = new Label();
                label.Content = Title;
                Grid.SetColumn(label, 0);
                // The title label spans the first five columns of the group's grid.
                Grid.SetColumnSpan(label, 5);
                Grid.SetRow(label, 0);
                grid.Children.Add(label);

                for (int i = 0; i < Options.Length; i++)
                {
                    // One equal-width column per option, in the same order as Options.
                    ColumnDefinition col = new ColumnDefinition();
                    col.Width = new GridLength(1, GridUnitType.Star);
                    grid.ColumnDefinitions.Add(col);

                    RadioButton rb = new RadioButton()
                    {
                        Content = Options[i],
                        Tag = Title + "_" + Options[i]
                    };
                    // Buttons of one group share this grid as parent, and WPF treats radio buttons
                    // with no GroupName as exclusive within their parent, so only one value per
                    // group can be checked.
                    rb.Checked += new RoutedEventHandler(mParent.rbChecked);
                    // Dictionary.Add throws if the key is already present, so each Title_Value
                    // pair can be registered only once.
                    mParent.selectableControls.Add(Title + "_" + Options[i], rb);
                    Grid.SetColumn(rb, i);
                    Grid.SetRow(rb, 1);
                    grid.Children.Add(rb);
                }

                // The padding column takes the stars the group lacks, keeping one star per button
                // across groups of different sizes.
                if (Options.Length < max)
                {
                    ColumnDefinition col = new ColumnDefinition();
                    col.Width = new GridLength(max - Options.Length, GridUnitType.Star);
                    grid.ColumnDefinitions.Add(col);
                }

                GroupBox.Content = grid;
                return GroupBox;
            }

        }
    }
}

/*
 * Builds a WPF settings panel for a sensor with two two-state options, bandwidth and range, plus
 * Y-axis limits for channel 0. The constructor turns the two DIO flags into 0/1 values, looks up a
 * mode description in the options table and adds a channel info grid. Radio buttons inside
 * expanders change the options and raise ConfigChanged with the flags rebuilt from them. The min
 * and max text boxes show limits times 1000 and raise ScalesChanged after they are edited.
 * DoConfig sets the toggles from the fields, and the doingConfig flag keeps that from firing
 * ConfigChanged.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIHelpersWpf
{
    public partial class AvantiDEMGConfig : BaseConfigClass
    {
        /// <summary>
        /// Holds 0 or 1. It is matched against the D0 column and sent out as the first DIO flag.
        /// </summary>
        public int? bandwidth = 0;
        /// <summary>
        /// Holds 0 or 1. It is matched against the D1 column and sent out as the second DIO flag.
        /// </summary>
        public int? range = 0;
        string modeDesc;
        int mSampleMode;
        public DataTable sensorOptions;
        /// <summary>
        /// Stays true while DoConfig sets toggles, so the check handlers triggered by those changes
        /// do not call DoConfig again or raise ConfigChanged.
        /// </summary>
        public bool doingConfig;
        /// <summary>
        /// Four limits, one per channel, kept in base units; the text boxes show entry 0 times
        /// 1000.
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;
        public AvantiDEMGConfig(int sampleMode, bool DIO_1, bool DIO_2, DataTable options, string[] chanNames, string[] units, Color[] colors)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/AvantiDEMGConfig.xaml");
            bandwidth = DIO_1 ? 1 : 0;
            range = DIO_2 ? 1 : 0;
            mSampleMode = sampleMode;
            sensorOptions = options;
            yMaxs = new double[4];
            yMins = new double[4];
            // Must come after the four fields above are set, because the filter is built from
            // them.
            LoadConfigTable();
            for (int i = 0; i < 4; i++)
            {
                yMaxs[i] = 0;
                yMins[i] = 0;
            }
            Grid chanGrid = ExtensionClasses.GetChanInfoGrid(chanNames, units, colors);
            Grid.SetRow(chanGrid, 0);
            Grid.SetColumn(chanGrid, 0);
            chanInfoGrid.Children.Add(chanGrid);
        }
        public override void UpdateChanInfo(string[] chanNames, string[] units, Color[] colors)
        {
            chanInfoGrid.Children.Clear();
            Grid chanGrid = ExtensionClasses.GetChanInfoGrid(chanNames, units, colors);
            Grid.SetRow(chanGrid, 0);
            Grid.SetColumn(chanGrid, 0);
            chanInfoGrid.Children.Add(chanGrid);
        }

        public void LoadConfigTable()
        {
            // Example: sampleMode 5, DIO_1 true and DIO_2 false give "Type='17' AND SampleMode='5'
            // AND D1='0' AND D0='1' AND EW4='1'".
            string filter = string.Format("Type='{0}' AND SampleMode='{1}' AND D1='{2}' AND D0='{3}' AND EW4='1'", 17, mSampleMode, Convert.ToInt32(range), Convert.ToInt32(bandwidth));
            DataRow[] rowC = sensorOptions.Select(filter);
            // If no row matches, modeDesc keeps its earlier value, which is null on the first
            // call.
            if (rowC.Length > 0)
            {
                DataRow drow = rowC[0];
                modeDesc = drow["Mode"].ToString();
            }
        }

        public override event EventHandler ScalesChanged = null;
        /// <summary>
        /// Index must be 0 to 3 or the array write throws; whatever the index, the boxes are
        /// refreshed from channel 0 only.
        /// </summary>
        public override void SetScales(double min, double max, int index, string unit)
        {
            yMaxs[index] = max;
            yMins[index] = min;
            // Example: a max of 0.005 shows as "5".
            tbYMin.Text = (yMins[0] * 1000).ToString();
            tbYMax.Text = (yMaxs[0] * 1000).ToString();
        }
        private void EmgYMinLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the text does not parse, focus goes back to the box, the last good value is
                // shown again and no event is raised.
                yMins[0] = Convert.ToDouble(tbYMin.Text)/1000;
            }
            catch (Exception) { tbYMin.Focus(); tbYMin.Text = (yMins[0] * 1000).ToString(); return; }
            // The handler is copied to a local before the null check so the call uses the same
            // delegate that was checked.
            EventHandler handler2 = ScalesChanged;
            if (handler2 != null)
                handler2(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void EmgYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMaxs[0] = Convert.ToDouble(tbYMax.Text)/1000;
            }
            catch (Exception) { tbYMax.Focus(); tbYMax.Text = (yMaxs[0] * 1000).ToString(); return; }
            EventHandler handler2 = ScalesChanged;
            if (handler2 != null)
                handler2(this, new ScaleConfigs(yMins, yMaxs));
        }
        public bool IsStartup = true;
        public void DoConfig()
        {
            doingConfig = true;
            // Any value other than 0 or 1 leaves that group's toggles as they are.
            switch (bandwidth)
            {
                case 0: tbtnBwNarrow.IsChecked = true; expanderSelected_bandwidth.Content = tbtnBwNarrow.Content; break;
                case 1: tbtnBwWide.IsChecked = true; expanderSelected_bandwidth.Content = tbtnBwWide.Content; break;
            }
            switch (range)
            {
                case 0: tbtnRangeHigh.IsChecked = true; expanderSelected_range.Content = tbtnRangeHigh.Content; break;
                case 1: tbtnRangeLow.IsChecked = true; expanderSelected_range.Content = tbtnRangeLow.Content; break;
            }
            doingConfig = false;
        }
        public override event EventHandler ConfigChanged = null;
        public void SetYScales(double min, double max)
        {
            tbYMin.Text = (min * 1000).ToString();
            tbYMax.Text = (max * 1000).ToString();
        }
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Visual visual = e.OriginalSource as Visual;
            // Collapses an open expander when the press lands outside it, so it acts like a
            // dropdown.
            if (expander_bandwidth.IsExpanded && !visual.IsDescendantOf(expander_bandwidth))
                expander_bandwidth.IsExpanded = false;
            if (expander_range.IsExpanded && !visual.IsDescendantOf(expander_range))
                expander_range.IsExpanded = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.DoConfig();
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Visual visual = e.OriginalSource as Visual;
            if (expander_bandwidth.IsExpanded && !visual.IsDescendantOf(expander_bandwidth))
                expander_bandwidth.IsExpanded = false;
            if (expander_range.IsExpanded && !visual.IsDescendantOf(expander_range))
                expander_range.IsExpanded = false;
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // While IsStartup is true, check changes are ignored.
            if (!IsStartup)
            {
                RadioButton btn = sender as RadioButton;
                // Shows the chosen button's content on the label inside the expander that holds
                // it, then closes that expander.
                Expander ex = FindMyElementHelper<Expander>.FindAncestor(btn);
                Label l = FindMyElementHelper<Label>.GetChildOfType(ex);
                l.Content = btn.Content;
                ex.IsExpanded = false;
                switch (btn.GroupName)
                {
                    // The button's Tag carries the 0/1 value for its group.
                    case "bandwidth": bandwidth = Convert.ToInt16(btn.Tag); break;
                    case "range": range = Convert.ToInt16(btn.Tag); break;
                }
                if (!doingConfig)
                {
                    // Brings the other group's toggles and labels in line with the fields before
                    // raising the event.
                    this.DoConfig();
                    // Any nonzero value becomes true, the reverse of the mapping in the
                    // constructor.
                    bool DIO1 = bandwidth != 0;
                    bool DIO2 = range != 0;
                    if (ConfigChanged != null)
                        ConfigChanged(this, new SensorConfigs(mSampleMode, DIO1, DIO2, null, null, null));
                }
            }
        }

        private void tbRange_LostFocus(object sender, RoutedEventArgs e)
        {
        }

    }
}

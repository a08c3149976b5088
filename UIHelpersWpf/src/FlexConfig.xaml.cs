/*
 * Builds a configuration panel for a sensor whose bandwidth (narrow or wide) and range (high or
 * low) are set by two radio-button groups in collapsible expanders, plus an editable y-axis scale
 * shown multiplied by 1000. The two flags map to a sample mode of bandwidth + 2 × range, both in
 * the constructor and after each user choice, and that mode is sent with both flags through
 * ConfigChanged. DoConfig pushes the current flags into the buttons when the grid loads and after
 * each change, guarded by doingConfig. Scale edits raise ScalesChanged with the shared yMins and
 * yMaxs arrays.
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
    public partial class FlexConfig : BaseConfigClass
    {
        private string modeDesc;


        /// <summary>
        /// 0 means narrow bandwidth and 1 means wide; range uses 0 for high and 1 for low, matching
        /// the buttons DoConfig checks.
        /// </summary>
        public int? bandwidth = 0;
        public int? range = 0;
        private int mSampleMode;

        public DataTable sensorOptions;

        public bool IsStartup = true;

        /// <summary>
        /// True while DoConfig sets buttons, so the check handler does not call DoConfig again or
        /// raise ConfigChanged.
        /// </summary>
        public bool doingConfig = false;
        public double[] yMins;
        public double[] yMaxs;
        public FlexConfig(int sampleMode, bool DIO_1, bool DIO_2, DataTable options, string[] chanNames, string[] units, Color[] colors,
                    string[] rates, bool[] actives, bool isBasic)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/FlexConfig.xaml");
            bandwidth = DIO_1 ? 1 : 0;
            range = DIO_2 ? 1 : 0;

            // The sample mode is bandwidth + 2 × range: DIO_1 alone gives 1, DIO_2 alone gives 2,
            // and both give 3.
            if (DIO_1 == false && DIO_2 == false) mSampleMode = 0;
            if (DIO_1 == false && DIO_2 == true) mSampleMode = 2;
            if (DIO_1 == true && DIO_2 == false) mSampleMode = 1;
            if (DIO_1 == true && DIO_2 == true) mSampleMode = 3;

            sensorOptions = options;

            yMaxs = new double[4];
            yMins = new double[4];
            // Only modeDesc is read; with no matching row it stays null.
            LoadConfigTable();

            for (int i = 0; i < 4; i++)
            {
                yMaxs[i] = 0d;
                yMins[i] = 0d;
            }

            if (isBasic)
            {
                emgInfoGrid.Visibility = Visibility.Collapsed;
            }
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        public void LoadConfigTable()
        {
            // The type is fixed at 12; D1 carries range and D0 carries bandwidth, so wide
            // bandwidth with high range in mode 1 filters on SampleMode='1' AND D1='0' AND D0='1'.
            string cmd = "Type='12' AND SampleMode='" + mSampleMode + "' AND D1='" + Convert.ToInt32(range) + "' AND D0='" + Convert.ToInt32(bandwidth) + "' AND EW4='1'";

            DataRow[] rows = sensorOptions.Select(cmd);
            if (rows.Count() > 0)
            {
                DataRow row = rows[0];
                modeDesc = row["Mode"].ToString();
            }
        }

        /// <summary>
        /// This occurs when the min or max scale value has changed.
        /// </summary>
        public override event EventHandler ScalesChanged;

        /// <summary>
        /// Stores any index from 0 to 3 but refreshes only the boxes for index 0, shown times 1000.
        /// </summary>
        public override void SetScales(double min, double max, int index, string unit)
        {
            yMaxs[index] = max;
            yMins[index] = min;
            tbYMin.Text = (yMins[0] * 1000).ToString();
            tbYMax.Text = (yMaxs[0] * 1000).ToString();
        }

        private void EmgYMinLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The typed value is divided by 1000, so entering 250 stores 0.25; text that does
                // not parse refocuses the box, restores the previous value and raises nothing.
                yMins[0] = Convert.ToDouble(tbYMin.Text) / 1000;
            }
            catch (Exception)
            {
                this.tbYMin.Focus();
                this.tbYMin.Text = (yMins[0] * 1000).ToString();
                return;
            }
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void EmgYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMaxs[0] = Convert.ToDouble(tbYMax.Text) / 1000;
            }
            catch (Exception)
            {
                this.tbYMax.Focus();
                this.tbYMax.Text = (yMaxs[0] * 1000).ToString();
                return;
            }
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }



        public void DoConfig()
        {
            doingConfig = true;
            // Values other than 0 or 1, including null, leave the buttons untouched.
            switch (bandwidth)
            {
                case 0:
                    tbtnBwNarrow.IsChecked = true;
                    expanderSelected_bandwidth.Content = tbtnBwNarrow.Content;
                    break;
                case 1:
                    tbtnBwWide.IsChecked = true;
                    expanderSelected_bandwidth.Content = tbtnBwWide.Content;
                    break;
            }

            switch (range)
            {
                case 0:
                    tbtnRangeHigh.IsChecked = true;
                    expanderSelected_range.Content = tbtnRangeHigh.Content;
                    break;
                case 1:
                    tbtnRangeLow.IsChecked = true;
                    expanderSelected_range.Content = tbtnRangeLow.Content;
                    break;
            }
            doingConfig = false;
        }
        public override event EventHandler ConfigChanged;

        /// <summary>
        /// Shows min and max times 1000 without storing them in yMins or yMaxs, and raises nothing.
        /// </summary>
        public void SetYScales(double min, double max)
        {
            this.tbYMin.Text = (min * 1000).ToString();
            this.tbYMax.Text = (max * 1000).ToString();
        }



        /// <summary>
        /// Collapses any open expander when the press starts outside it; as a Preview event this
        /// runs before the clicked element handles the press.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Visual clickedElement = e.OriginalSource as Visual;

            if (expander_bandwidth.IsExpanded)
            {
                if (!clickedElement.IsDescendantOf(expander_bandwidth))
                {
                    expander_bandwidth.IsExpanded = false;
                }
            }
            if (expander_range.IsExpanded)
            {
                if (!clickedElement.IsDescendantOf(expander_range))
                {
                    expander_range.IsExpanded = false;
                }
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        /// <summary>
        /// Applies the same rule as the mouse handler, using the element that lost focus.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Visual clickedElement = e.OriginalSource as Visual;

            if (expander_bandwidth.IsExpanded)
            {
                if (!clickedElement.IsDescendantOf(expander_bandwidth))
                {
                    expander_bandwidth.IsExpanded = false;
                }
            }
            if (expander_range.IsExpanded)
            {
                if (!clickedElement.IsDescendantOf(expander_range))
                {
                    expander_range.IsExpanded = false;
                }
            }
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                RadioButton button = (RadioButton)sender;
                Expander expander = FindMyElementHelper<Expander>.FindAncestor(button);
                // The expander's Label is treated as its header and gets the chosen button's text.
                Label expanderLabel = FindMyElementHelper<Label>.GetChildOfType(expander);
                expanderLabel.Content = button.Content;
                expander.IsExpanded = false;

                // The Tag holds 0 or 1 as read by Convert.ToInt16; a group name other than these
                // two changes neither flag but still reaches the code below.
                switch (button.GroupName)
                {
                    case "bandwidth":
                        bandwidth = Convert.ToInt16(button.Tag);
                        break;
                    case "range":
                        range = Convert.ToInt16(button.Tag);
                        break;
                }

                if (!doingConfig)
                {
                    // DoConfig re-syncs both groups under the doingConfig guard before the mode is
                    // recomputed; for example, wide bandwidth (1) with low range (1) gives mode 3.
                    DoConfig();
                    if (bandwidth == 0 && range == 0) mSampleMode = 0;
                    if (bandwidth == 0 && range == 1) mSampleMode = 2;
                    if (bandwidth == 1 && range == 0) mSampleMode = 1;
                    if (bandwidth == 1 && range == 1) mSampleMode = 3;

                    // The flags are sent as booleans, with 1 becoming true.
                    this.ConfigChanged?.Invoke(this, new SensorConfigs(mSampleMode, bandwidth == 0 ? false : true, range == 0 ? false : true, null, null, null));
                }
            }
        }

        private void tbRange_LostFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}

/*
 * A WPF user control that shows and edits an EMG sensor's sample rate, bandwidth and range as
 * grouped radio buttons inside expanders, plus Y-axis min/max text boxes. The constructor loads
 * the XAML and seeds the nullable settings. When the grid loads, DoConfig checks the buttons that
 * match those settings and decides whether wideband can be chosen. When a radio button's check
 * state changes, radioButtonsCheckChanged writes its Tag into the matching field, calls DoConfig
 * again and raises ConfigChanged; the doingConfig flag keeps the checks DoConfig makes itself from
 * re-entering it or raising the event. Scale values go to the text boxes through SetYScales and
 * come back through tbRange_LostFocus, which raises ScalesChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for EmgConfig.xaml
    /// </summary>
    public partial class EmgConfig : UserControl
    {
        #region Members

        /// <summary>
        /// Compared only against 19 and 21 in DoConfig: 19 raises the wideband rate threshold from
        /// 1700 to 4000, and 21 hides the bandwidth group.
        /// </summary>
        public int sensorType;

        public event EventHandler ConfigChanged;

        public event EventHandler ScalesChanged;

        // Control settings
        public int? rate = 0;
        /// <summary>
        /// 0 selects the narrow button and 1 the wide one. A null in rate, bandwidth or range makes
        /// DoConfig leave that group's buttons as they are.
        /// </summary>
        public int? bandwidth = 0;
        /// <summary>
        /// 0 selects the low button and 1 the high one; any other value checks nothing.
        /// </summary>
        public int? range = 0;
        public bool? pry = false;
        /// <summary>
        /// True from construction until the constructor finishes, so check events raised while the
        /// XAML loads are ignored by radioButtonsCheckChanged.
        /// </summary>
        private Boolean IsStartup = true;

        /// <summary>
        /// Set while DoConfig checks buttons itself, so the resulting check handlers still update
        /// the fields but neither call DoConfig again nor raise ConfigChanged.
        /// </summary>
        public bool doingConfig;

        // EMG member variables

        // Scale range values
        public double YMin = 0;
        /// <summary>
        /// YMin and YMax hold the numbers last passed to SetYScales or last parsed from the text
        /// boxes.
        /// </summary>
        public double YMax = 0;

        #endregion




        #region Constructors / Init

        public EmgConfig(Nullable<int> ra, Nullable<int> b, Nullable<int> r, Nullable<bool> pryEn, int sType)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/EmgConfig.xaml");

            rate = ra;
            bandwidth = b;
            range = r;
            pry = pryEn;
            sensorType = sType;
            // Cleared only after the fields are set, so check events from loading the view can't
            // overwrite the values passed in.
            IsStartup = false;
        }

        #endregion

        #region UI Helpers

        /// <summary>
        /// Applies one enabled state to all ten rate buttons, while SetupRateButtons changes a
        /// single one.
        /// </summary>
        public void ToggleAllRateButtons(bool enabled)
        {
            // enable or disable all rate buttons
            tbtnRate4370.IsEnabled = tbtnRate4000.IsEnabled = tbtnRate3704.IsEnabled =
                tbtnRate2370.IsEnabled = tbtnRate2148.IsEnabled = tbtnRate1926.IsEnabled =
                tbtnRate1778.IsEnabled = tbtnRate1482.IsEnabled = tbtnRate1259.IsEnabled =
                tbtnRate148.IsEnabled = enabled;
        }

        /// <summary>
        /// A rate that matches none of the ten button values changes nothing.
        /// </summary>
        public void SetupRateButtons(int rate, bool enabled)
        {
            switch (rate)
            {
                case 148:
                    tbtnRate148.IsEnabled = enabled;
                    break;

                case 1259:
                    tbtnRate1259.IsEnabled = enabled;
                    break;

                case 1482:
                    tbtnRate1482.IsEnabled = enabled;
                    break;

                case 1778:
                    tbtnRate1778.IsEnabled = enabled;
                    break;

                case 1926:
                    tbtnRate1926.IsEnabled = enabled;
                    break;

                case 2148:
                    tbtnRate2148.IsEnabled = enabled;
                    break;

                case 2370:
                    tbtnRate2370.IsEnabled = enabled;
                    break;

                case 3704:
                    tbtnRate3704.IsEnabled = enabled;
                    break;

                case 4000:
                    tbtnRate4000.IsEnabled = enabled;
                    break;

                case 4370:
                    tbtnRate4370.IsEnabled = enabled;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Updates control panel (from device/config)
        /// </summary>
        public void DoConfig()
        {
            doingConfig = true;

            // Checking a button also runs radioButtonsCheckChanged, which copies the button's Tag
            // back into the field and updates the expander label. RadioButton grouping unchecks
            // the button that was checked before in the same group.
            if (rate != null)
                switch (rate)
                {
                    case 148:
                        tbtnRate148.IsChecked = true;
                        break;

                    case 1259:
                        tbtnRate1259.IsChecked = true;
                        break;

                    case 1482:
                        tbtnRate1482.IsChecked = true;
                        break;

                    case 1778:
                        tbtnRate1778.IsChecked = true;
                        break;

                    case 1926:
                        tbtnRate1926.IsChecked = true;
                        break;

                    case 2148:
                        tbtnRate2148.IsChecked = true;
                        break;

                    case 2370:
                        tbtnRate2370.IsChecked = true;
                        break;

                    case 3704:
                        tbtnRate3704.IsChecked = true;
                        break;

                    case 4000:
                        tbtnRate4000.IsChecked = true;
                        break;

                    case 4370:
                        tbtnRate4370.IsChecked = true;
                        break;

                    default:
                        break;
                }

            if (bandwidth != null)
                switch (bandwidth)
                {
                    case 0:
                        tbtnBwNarrow.IsChecked = true;
                        break;

                    case 1:
                        tbtnBwWide.IsChecked = true;
                        break;
                }

            if (range != null)
                switch (range)
                {
                    case 0:
                        tbtnRangeLow.IsChecked = true;
                        break;

                    case 1:
                        tbtnRangeHigh.IsChecked = true;
                        break;

                    default:
                        break;
                }

            // Wideband is only available at faster rates
            if (sensorType == 19)
            {
                // With a null rate the lifted comparison is false, so the wide button is enabled.
                // Example: sensorType 19 at rate 3704 disables it, while another sensor type at
                // 1778 enables it.
                if (rate < 4000)
                    tbtnBwWide.IsEnabled = false;
                else
                    tbtnBwWide.IsEnabled = true;
            }
            else
            {
                if (rate < 1700)
                    tbtnBwWide.IsEnabled = false;
                else
                    tbtnBwWide.IsEnabled = true;
            }

            // This only collapses the group; nothing here makes it visible again.
            if (sensorType == 21)
                bandwidthGrid.Visibility = System.Windows.Visibility.Collapsed;

            doingConfig = false;
        }

        // Set the scale from sensor EMG range values
        public void SetYScales(double min, double max)
        {
            YMin = min;
            YMax = max;
            // The text boxes show the values multiplied by 1000, so a max of 0.5 is shown as
            // "500"; YMin and YMax keep the unscaled values.
            tbYMin.Text = (min * 1000).ToString();
            tbYMax.Text = (max * 1000).ToString();
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// PreviewMouseDown tunnels, so this runs before the clicked child handles the press. Any
        /// open expander that does not contain the clicked element is collapsed, which leaves only
        /// the one clicked in open.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Visual visual = e.OriginalSource as Visual;

            if (expander_rate.IsExpanded && !visual.IsDescendantOf(expander_rate))
                expander_rate.IsExpanded = false;

            if (expander_bandwidth.IsExpanded && !visual.IsDescendantOf(expander_bandwidth))
                expander_bandwidth.IsExpanded = false;

            if (expander_range.IsExpanded && !visual.IsDescendantOf(expander_range))
                expander_range.IsExpanded = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        /// <summary>
        /// Uses the same collapse rule as the mouse handler, applied to the element whose lost
        /// focus bubbled up to the grid.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Visual visual = e.OriginalSource as Visual;

            if (expander_rate.IsExpanded && !visual.IsDescendantOf(expander_rate))
                expander_rate.IsExpanded = false;

            if (expander_bandwidth.IsExpanded && !visual.IsDescendantOf(expander_bandwidth))
                expander_bandwidth.IsExpanded = false;

            if (expander_range.IsExpanded && !visual.IsDescendantOf(expander_range))
                expander_range.IsExpanded = false;
        }

        /// <summary>
        /// Handles all config radio button check changes for all control settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {   // "All" event handler for tagged radio buttons

            if (!IsStartup)
            {
                RadioButton rb = ((RadioButton)sender);
                // The expander is found by walking up from the button, and the Label found inside
                // it gets the button's content, so the collapsed header shows the current choice.
                Expander exp = FindMyElementHelper<Expander>.FindAncestor(rb);
                Label exp_sel = FindMyElementHelper<Label>.GetChildOfType(exp);

                exp_sel.Content = rb.Content;

                exp.IsExpanded = false;

                string s = rb.GroupName;

                // Make sure settings are the same type as reported from SDK methods
                switch (s)
                {
                    case "rate":
                        // Convert.ToInt16 turns the Tag, for example "1482", into a short that
                        // widens into the int? field.
                        rate = Convert.ToInt16(rb.Tag);
                        break;

                    case "bandwidth":
                        bandwidth = Convert.ToInt16(rb.Tag);
                        break;

                    case "range":
                        range = Convert.ToInt16(rb.Tag);
                        break;
                }

                // Automatically revert to narrow band when slow rate is selected
                if (rate < 1700)
                {
                    // Example: choosing 1482 sets bandwidth to 0 and checks Narrow, and DoConfig
                    // below then disables Wide because 1482 is less than 1700.
                    bandwidth = 0;
                    tbtnBwNarrow.IsChecked = true;
                }

                // Outside DoConfig, the panel is refreshed so the wide button's enabled state
                // follows the new rate, and then listeners are notified.
                if (!doingConfig)
                {
                    DoConfig();
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        private void tbRange_LostFocus(object sender, RoutedEventArgs e)
        {
            // String -> number
            double min, max;
            // If either box fails to parse under the current culture, neither field changes and
            // ScalesChanged is not raised.
            if (!double.TryParse(tbYMin.Text, out min) || !double.TryParse(tbYMax.Text, out max))
                return;
            YMin = min;
            YMax = max;

            ScalesChanged?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}

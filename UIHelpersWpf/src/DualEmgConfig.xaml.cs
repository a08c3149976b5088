/*
 * Holds rate, bandwidth and range selections as nullable codes, mirrors them onto groups of radio
 * buttons inside expanders, and reports user changes through ConfigChanged and Y-axis edits
 * through ScalesChanged. The owner builds it with the initial codes and may enable rate buttons
 * one at a time with SetupRateButtons or all together with ToggleAllRateButtons. The Loaded
 * handler then calls DoConfig to check the matching buttons. A radio-button change stores the
 * button's Tag as the new code, copies the button's label into its expander's label and collapses
 * the expander. It then re-runs DoConfig before raising ConfigChanged, and rates below 1700
 * restrict bandwidth to the narrow code 0.
 */
using ExtensionClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.IO.Ports;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for DualEmgConfig.xaml
    /// </summary>
    public partial class DualEmgConfig : UserControl
    {
        public int sType;
        /// <summary>
        /// Rate code matched in DoConfig against 148, 1037, 1778, 1926 and 2148; null or any other
        /// value checks no rate button.
        /// </summary>
        public Nullable<int> rate = 0;
        /// <summary>
        /// Bandwidth code: 0 checks the narrow button, 1 the wide one.
        /// </summary>
        public Nullable<int> bandwidth = 0;
        /// <summary>
        /// Range code: 0 checks the low button, 1 the high one.
        /// </summary>
        public Nullable<int> range = 0;
        public Nullable<bool> pry = false;
        /// <summary>
        /// Set while DoConfig changes button states, so the check-change handler stores the value
        /// but does not call DoConfig again or raise ConfigChanged.
        /// </summary>
        public bool doingConfig = false;
        public event EventHandler ConfigChanged;
        public event EventHandler ScalesChanged;

        /// <summary>
        /// Stays true until the end of the constructor, so any check-change event arriving before
        /// the initial codes are stored returns at once.
        /// </summary>
        private Boolean IsStartup = true;

        /// <summary>
        /// Y-axis limits in the units SetYScales receives; the text boxes show them multiplied by
        /// 1000.
        /// </summary>
        public double YMin;
        public double YMax;

        public DualEmgConfig(Nullable<int> ra, Nullable<int> b, Nullable<int> r, Nullable<bool> pryEn, int type)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/DualEmgConfig.xaml");
            rate = ra;
            bandwidth = b;
            range = r;
            pry = pryEn;
            IsStartup = false;
            sType = type;
        }

        // Disables and graphically inhibits access to the rate settings if active streaming
        public void ToggleAllRateButtons(Boolean enabled)
        {
            tbtnRate148.IsEnabled = tbtnRate1037.IsEnabled = tbtnRate1778.IsEnabled = tbtnRate1926.IsEnabled = tbtnRate2148.IsEnabled = enabled;
        }

        // Set up the rate buttons based on what the particular station is capable of
        // Not all buttons need be enabled
        public void SetupRateButtons(int rate, Boolean enabled)
        {
            // A rate with no matching button is ignored.
            switch (rate)
            {
                case 148:
                    tbtnRate148.IsEnabled = enabled;
                    break;
                case 1037:
                    tbtnRate1037.IsEnabled = enabled;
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
            }
        }

        // Configure the control based on the private variables of object
        // Is is not known if the given combobox will be available to the user (e.g., disabled entirely, etc.)
        public void DoConfig()
        {
            doingConfig = true;
            if (rate != null)
            {
                switch(rate)
                {
                    case 148:
                        tbtnRate148.IsChecked = true;
                        break;
                    case 1037:
                        tbtnRate1037.IsChecked = true;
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
                }
            }
            if (bandwidth != null)
            {
                switch(bandwidth)
                {
                    case 0:
                        tbtnBwNarrow.IsChecked = true;
                        break;
                    case 1:
                        tbtnBwWide.IsChecked = true;
                        break;
                }
            }
            if (range != null)
            {
                switch (range)
                {
                    case 0:
                        tbtnRangeLow.IsChecked = true;
                        break;
                    case 1:
                        tbtnRangeHigh.IsChecked = true;
                        break;
                }
            }
            // A null rate compares false here, so wide bandwidth stays enabled; rate 1037 disables
            // it while 1778 enables it.
            if (rate < 1700)
            {
                tbtnBwWide.IsEnabled = false;
            } else
            {
                tbtnBwWide.IsEnabled = true;
            }
            doingConfig = false;
        }

        public void SetYScales(double min, double max)
        {
            YMin = min; YMax = max;
            // Shown scaled by 1000, so min 0.005 displays as 5.
            tbYMin.Text = (min * 1000).ToString();
            tbYMax.Text = (max * 1000).ToString();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Visual originalSource = e.OriginalSource as Visual;

            // An open expander collapses when the click lands outside it; a click inside an
            // expander leaves that one open.
            if (expander_rate.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_rate)) expander_rate.IsExpanded = false;
            if (expander_bandwidth.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_bandwidth)) expander_bandwidth.IsExpanded = false;
            if (expander_range.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_range)) expander_range.IsExpanded = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            // Applies the same collapse rule when focus leaves an element, judged by the element
            // that raised the event.
            Visual originalSource = e.OriginalSource as Visual;

            if (expander_rate.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_rate)) expander_rate.IsExpanded = false;
            if (expander_bandwidth.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_bandwidth)) expander_bandwidth.IsExpanded = false;
            if (expander_range.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_range)) expander_range.IsExpanded = false;
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (IsStartup) { return; }
            var thce = (RadioButton)sender;
            // The expander holding the clicked button; its label is rewritten below so the
            // collapsed expander shows the new choice.
            var thp = FindMyElementHelper<Expander>.FindAncestor(thce);
            var boxContent = FindMyElementHelper<Label>.GetChildOfType(thp);
            var tboxContent = (Label)null;
            thp.IsExpanded = false;
            switch (thce.GroupName)
            {
                case "rate":
                    // The Tag holds the numeric code, so a button tagged 1778 sets rate to 1778.
                    rate = Convert.ToInt16(thce.Tag);
                    tboxContent = FindMyElementHelper<Label>.GetLChildOfType(thce);
                    boxContent.Content = tboxContent.Content;
                    break;
                case "bandwidth":
                    bandwidth = Convert.ToInt16(thce.Tag);
                    tboxContent = FindMyElementHelper<Label>.GetLChildOfType(thce);
                    boxContent.Content = tboxContent.Content;
                    break;
                case "range":
                    range = Convert.ToInt16(thce.Tag);
                    boxContent = FindMyElementHelper<Label>.GetChildOfType(thp);
                    tboxContent = FindMyElementHelper<Label>.GetLChildOfType(thce);
                    boxContent.Content = tboxContent.Content;
                    break;
            }

            // Choosing a rate below 1700 forces narrow bandwidth, in line with DoConfig disabling
            // the wide button for such rates.
            if (rate < 1700)
            {
                bandwidth = 0;
                tbtnBwNarrow.IsChecked = true;
            }

            // Outside DoConfig, refresh the buttons, including whether wide bandwidth is enabled,
            // before telling listeners.
            if (doingConfig == false)
            {
                DoConfig();
                ConfigChanged?.Invoke(this, new EventArgs());
            }

        }

        private void tbRange_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that does not parse sets the limit to 0 before ScalesChanged is raised.
            Double.TryParse(tbYMin.Text, out YMin);
            Double.TryParse(tbYMax.Text, out YMax);
            ScalesChanged?.Invoke(this, new EventArgs());
        }

    }
}

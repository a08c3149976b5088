/*
 * Provides a user control for picking a sample rate and a bandwidth from radio buttons inside two
 * expanders, plus a Y-axis range in two text boxes. The constructor stores the initial settings,
 * and when the grid loads, DoConfig checks the matching buttons. A user's choice goes through
 * radioButtonsCheckChanged, which stores the button's Tag, forces low bandwidth below rate 2000,
 * reruns DoConfig and raises ConfigChanged. The doingConfig flag keeps the checks that DoConfig
 * makes itself from re-entering that path. Y limits are held unscaled in the fields but shown
 * multiplied by 1000, and edits to them raise ScalesChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

using ExtensionClasses;


namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for AnalogConfig.xaml
    /// </summary>
    public partial class AnalogConfig : UserControl
    {
        /// <summary>
        /// Compared with 3 in DoConfig: a value of 3 keeps the high-bandwidth button disabled at
        /// any rate.
        /// </summary>
        public int type;
        public int sensorType;
        public int? rate = 0;
        public int? bandwidth = 0;

        public int? chans = 0;
        /// <summary>
        /// True only while DoConfig runs, so the Checked events raised by its own IsChecked
        /// assignments neither call DoConfig again nor raise ConfigChanged.
        /// </summary>
        public bool doingConfig;
        /// <summary>
        /// Cleared at the end of the constructor, so radioButtonsCheckChanged ignores check events
        /// raised while the XAML view loads.
        /// </summary>
        private bool IsStartup = true;

        /// <summary>
        /// Y-axis limits in stored units; the text boxes show them multiplied by 1000.
        /// </summary>
        public double YMin;
        public double YMax;

        public AnalogConfig(int? ra, int? b, int? c, int sType)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/analogconfig.xaml");

            this.rate = ra;
            this.bandwidth = b;
            this.chans = c;
            this.sensorType = sType;

            IsStartup = false;
        }

        public void ToggleAllRateButtons(bool enabled)
        {
            tbtnRate296.IsEnabled = tbtnRate370.IsEnabled = tbtnRate519.IsEnabled = tbtnRate1111.IsEnabled = tbtnRate1259.IsEnabled = tbtnRate1482.IsEnabled = tbtnRate1926.IsEnabled = tbtnRate2222.IsEnabled = tbtnRate4444.IsEnabled = enabled;
        }

        /// <summary>
        /// Enables or disables the one button matching the given rate; a rate with no button is
        /// ignored.
        /// </summary>
        public void SetupRateButtons(int rate, bool enabled)
        {
            switch (rate)
            {
                case 296: tbtnRate296.IsEnabled = enabled; break;
                case 370: tbtnRate370.IsEnabled = enabled; break;
                case 519: tbtnRate519.IsEnabled = enabled; break;
                case 1111: tbtnRate1111.IsEnabled = enabled; break;
                case 1259: tbtnRate1259.IsEnabled = enabled; break;
                case 1482: tbtnRate1482.IsEnabled = enabled; break;
                case 1926: tbtnRate1926.IsEnabled = enabled; break;
                case 2222: tbtnRate2222.IsEnabled = enabled; break;
                case 4444: tbtnRate4444.IsEnabled = enabled; break;
                default: break;
            }
        }

        /// <summary>
        /// Pushes the stored rate and bandwidth onto the buttons; a null value skips that group,
        /// and a value with no matching button leaves the current check as it is.
        /// </summary>
        public void DoConfig()
        {
            this.doingConfig = true;

            if (this.rate != null)
                switch (this.rate)
                {
                    case 296: this.tbtnRate296.IsChecked = true; break;
                    case 370: this.tbtnRate370.IsChecked = true; break;
                    case 519: this.tbtnRate519.IsChecked = true; break;
                    case 1111: this.tbtnRate1111.IsChecked = true; break;
                    case 1259: this.tbtnRate1259.IsChecked = true; break;
                    case 1482: this.tbtnRate1482.IsChecked = true; break;
                    case 1926: this.tbtnRate1926.IsChecked = true; break;
                    case 2222: this.tbtnRate2222.IsChecked = true; break;
                    case 4444: this.tbtnRate4444.IsChecked = true; break;
                    default: break;
                }

            if (this.bandwidth != null)
                switch (this.bandwidth)
                {
                    case 0: this.tbtnBwLow.IsChecked = true; break;
                    case 1: this.tbtnBwHigh.IsChecked = true; break;
                    default: break;
                }

            // A null rate makes this comparison false, so high bandwidth stays enabled unless type
            // is 3; for example, rate 1926 disables it and rate 2222 enables it.
            if (this.rate < 2000 || this.type == 3)
            {
                this.tbtnBwHigh.IsEnabled = false;
            }
            else
            {
                this.tbtnBwHigh.IsEnabled = true;
            }

            this.doingConfig = false;
        }

        public event System.EventHandler ConfigChanged;
        public event System.EventHandler ScalesChanged;

        public void SetYScales(double min, double max)
        {
            YMin = min;
            YMax = max;
            // For example, min 0.05 is shown as 50; tbRange_LostFocus divides by 1000 to reverse
            // this.
            tbYMin.Text = (min * 1000).ToString();
            tbYMax.Text = (max * 1000).ToString();
        }

        /// <summary>
        /// As a preview handler this runs before the clicked control does, collapsing any open
        /// expander when the click lands outside it.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Visual v = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded && !v.IsDescendantOf(expander_rate)) expander_rate.IsExpanded = false;
            if (expander_bandwidth.IsExpanded && !v.IsDescendantOf(expander_bandwidth)) expander_bandwidth.IsExpanded = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Visual v = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded && !v.IsDescendantOf(expander_rate)) expander_rate.IsExpanded = false;
            if (expander_bandwidth.IsExpanded && !v.IsDescendantOf(expander_bandwidth)) expander_bandwidth.IsExpanded = false;
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                RadioButton rb = (RadioButton)sender;
                // The expander holding the clicked button; its Label then takes the button's
                // content, so the collapsed header shows the current choice.
                Expander exp = FindMyElementHelper<Expander>.FindAncestor(rb);

                ((Label)FindMyElementHelper<Label>.GetChildOfType(exp)).Content = rb.Content;
                exp.IsExpanded = false;

                switch (rb.GroupName)
                {
                    // The stored value comes from the button's Tag, not from its caption.
                    case "rate": this.rate = Convert.ToInt16(rb.Tag); break;
                    case "bandwidth": this.bandwidth = Convert.ToInt16(rb.Tag); break;
                }

                // Rates below 2000 allow only low bandwidth, so it is reset to 0 and its button is
                // checked; picking 1111 while high is selected drops back to low.
                if (this.rate < 2000)
                {
                    this.bandwidth = 0;
                    this.tbtnBwLow.IsChecked = true;
                }

                // Skipped when the event came from DoConfig's own checks, which avoids recursion
                // and duplicate ConfigChanged events.
                if (!doingConfig)
                {
                    this.DoConfig();
                    this.ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        private void tbRange_LostFocus(object sender, RoutedEventArgs e)
        {
            double min, max;
            // Each box is parsed on its own: text that fails to parse keeps the old limit, yet
            // ScalesChanged is still raised.
            if (double.TryParse(tbYMin.Text, out min)) YMin = min / 1000;
            if (double.TryParse(tbYMax.Text, out max)) YMax = max / 1000;

            this.ScalesChanged?.Invoke(this, new EventArgs());
        }
    }
}

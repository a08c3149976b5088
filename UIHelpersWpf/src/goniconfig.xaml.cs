/*
 * Provides a user control for picking a sample rate and a gain setting from radio buttons in two
 * expanders, plus a Y-axis range in two text boxes. The constructor stores the initial values, the
 * grid's Loaded event lets DoConfig check the matching buttons, and user choices go through
 * radioButtonsCheckChanged. That handler stores the button's Tag, reruns DoConfig and raises
 * ConfigChanged, while the doingConfig flag stops this path from running during DoConfig's own
 * checks. Y limits are shown unscaled, and a valid edit of both boxes raises ScalesChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ExtensionClasses;


namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for GoniConfig.xaml
    /// </summary>
    public partial class GoniConfig : UserControl
    {
        public int sensorType;
        public int? rate = 0;
        public int? gain = 0;
        /// <summary>
        /// True only while DoConfig runs, so its own IsChecked assignments do not trigger DoConfig
        /// again or raise ConfigChanged.
        /// </summary>
        public bool doingConfig;
        /// <summary>
        /// Cleared at the end of the constructor, so check events raised during XAML loading are
        /// ignored.
        /// </summary>
        private bool IsStartup = true;

        public double YMin;
        public double YMax;

        public GoniConfig(int? ra, int? g, int sType)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/goniconfig.xaml");

            this.rate = ra;
            this.gain = g;
            this.sensorType = sType;

            IsStartup = false;
        }

        public void ToggleAllRateButtons(bool enabled)
        {
            // Only four rate buttons exist in this control, so rates such as 1111 have no button
            // here.
            tbtnRate296.IsEnabled = tbtnRate370.IsEnabled = tbtnRate519.IsEnabled = tbtnRate1926.IsEnabled = enabled;
        }

        public void SetupRateButtons(int rate, bool enabled)
        {
            switch (rate)
            {
                case 296: tbtnRate296.IsEnabled = enabled; break;
                case 370: tbtnRate370.IsEnabled = enabled; break;
                case 519: tbtnRate519.IsEnabled = enabled; break;
                case 1926: tbtnRate1926.IsEnabled = enabled; break;
                default: break;
            }
        }

        /// <summary>
        /// A null value leaves its group untouched, and a value with no button leaves the current
        /// check as it is.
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
                    case 1926: this.tbtnRate1926.IsChecked = true; break;
                    default: break;
                }

            if (this.gain != null)
                switch (this.gain)
                {
                    // Gain codes don't follow button order: 0 checks the 1800 button, 1 the 2200
                    // button and 2 the 1400 button.
                    case 2: this.tbtnGain1400.IsChecked = true; break;
                    case 0: this.tbtnGain1800.IsChecked = true; break;
                    case 1: this.tbtnGain2200.IsChecked = true; break;
                    default: break;
                }
                
            this.doingConfig = false;
        }

        public event System.EventHandler ConfigChanged;
        public event System.EventHandler ScalesChanged;

        public void SetYScales(double min, double max)
        {
            YMin = min;
            YMax = max;
            // Shown as stored, with no factor of 1000 applied, so tbRange_LostFocus reads the
            // boxes back unchanged.
            tbYMin.Text = min.ToString();
            tbYMax.Text = max.ToString();
        }

        /// <summary>
        /// Collapses any open expander when a click lands outside it; as a preview handler it runs
        /// before the target control does.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Visual v = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded && !v.IsDescendantOf(expander_rate)) expander_rate.IsExpanded = false;
            if (expander_gain.IsExpanded && !v.IsDescendantOf(expander_gain)) expander_gain.IsExpanded = false;                        
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Visual v = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded && !v.IsDescendantOf(expander_rate)) expander_rate.IsExpanded = false;
            if (expander_gain.IsExpanded && !v.IsDescendantOf(expander_gain)) expander_gain.IsExpanded = false;
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                RadioButton rb = (RadioButton)sender;
                // The expander holding the clicked button; its Label takes the button's content so
                // the collapsed header shows the choice.
                Expander exp = FindMyElementHelper<Expander>.FindAncestor(rb);

                ((Label)FindMyElementHelper<Label>.GetChildOfType(exp)).Content = rb.Content;
                exp.IsExpanded = false;

                switch (rb.GroupName)
                {
                    // The stored value comes from the button's Tag; for gain this is the code
                    // DoConfig maps back to a button.
                    case "rate": this.rate = Convert.ToInt16(rb.Tag); break;
                    case "gain": this.gain = Convert.ToInt16(rb.Tag); break;
                }

                // Skipped for events that DoConfig caused, so there is no recursion or repeated
                // ConfigChanged.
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
            // Both boxes must parse; otherwise neither limit changes and ScalesChanged is not
            // raised.
            if (!double.TryParse(tbYMin.Text, out min) || !double.TryParse(tbYMax.Text, out max))
                return;
            YMin = min;
            YMax = max;

            this.ScalesChanged?.Invoke(this, new EventArgs());
        }
    }
}

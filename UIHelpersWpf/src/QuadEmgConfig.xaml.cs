/*
 * Hosts a quad EMG sensor settings panel in which rate, bandwidth and range are picked from radio
 * buttons inside expanders, and the Y-axis limits are typed in millivolts. The constructor stores
 * the starting values and the sensor type, and DoConfig (run on Grid_Loaded) checks the matching
 * buttons and gates the wide-bandwidth option by rate. A user pick goes through
 * radioButtonsCheckChanged, which updates the stored value and the expander caption, applies the
 * rate and EEG rules, reruns DoConfig and raises ConfigChanged. The doingConfig flag is shared by
 * DoConfig and the handler so that a DoConfig pass does not start another. Y-limit edits raise
 * ScalesChanged.
 */
using ExtensionClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for QuadEmgConfig.xaml
    /// </summary>
    public partial class QuadEmgConfig : UserControl
    {
        /// <summary>
        /// Only for this sensor type does radioButtonsCheckChanged show or hide the first three map
        /// images; for any other type the constructor hides all seven.
        /// </summary>
        private const int SensorTypeEeg = 17;

        /// <summary>
        /// These nullable fields hold the current selection; when a value is null or not one
        /// DoConfig lists, DoConfig leaves that group unchecked.
        /// </summary>
        public int? rate = 0;
        public int? bandwidth = 0;//0, 1
        public int? range = 0;//0,1
        public bool? pry = false;

        public int sType;

        /// <summary>
        /// Starts true and is cleared only after the view is loaded, so radioButtonsCheckChanged
        /// ignores any check change that arrives before the constructor reaches that point.
        /// </summary>
        private bool IsStartup = true;

        /// <summary>
        /// Set for the length of DoConfig; radioButtonsCheckChanged tests it so that it does not
        /// call DoConfig again or raise ConfigChanged while DoConfig is setting IsChecked.
        /// </summary>
        public bool doingConfig;

        public double YMin;//in mV
        public double YMax;//in mV

        /// <summary>
        /// The XAML has to be loaded first, because the named controls used below come from it.
        /// </summary>
        public QuadEmgConfig(int? ra, int? b, int? r, bool? pryEn, int type) : base()
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/QuadEmgConfig.xaml");

            rate = ra;
            bandwidth = b;
            range = r;
            pry = pryEn;
            IsStartup = false;
            sType = type;

            if (sType != SensorTypeEeg)
            {
                nMapImage0.Visibility = Visibility.Hidden;
                nMapImage1.Visibility = Visibility.Hidden;
                nMapImage2.Visibility = Visibility.Hidden;

                nMapImage3.Visibility = Visibility.Hidden;
                nMapImage4.Visibility = Visibility.Hidden;
                nMapImage5.Visibility = Visibility.Hidden;
                nMapImage6.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Sets all seven rate buttons to the same enabled state.
        /// </summary>
        public void ToggleAllRateButtons(bool enabled)
        {
            tbtnRate2000.IsEnabled = tbtnRate2222.IsEnabled = tbtnRate1926.IsEnabled = tbtnRate1704.IsEnabled = tbtnRate1111.IsEnabled = tbtnRate963.IsEnabled = tbtnRate222.IsEnabled = enabled;

        }
        /// <summary>
        /// Enables or disables the single button that matches the given rate; a rate with no button
        /// is ignored.
        /// </summary>
        public void SetupRateButtons(int rate, bool enabled)//i.e. disable a rate
        {
            switch (rate)
            {
                case (222):
                    tbtnRate222.IsEnabled = enabled;
                    break;
                case (963):
                    tbtnRate963.IsEnabled = enabled;
                    break;
                case (1111):
                    tbtnRate1111.IsEnabled = enabled;
                    break;
                case (1704):
                    tbtnRate1704.IsEnabled = enabled;
                    break;
                case (1926):
                    tbtnRate1926.IsEnabled = enabled;
                    break;
                case (2000):
                    tbtnRate2000.IsEnabled = enabled;
                    break;
                case (2222):
                    tbtnRate2222.IsEnabled = enabled;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pushes the stored rate, bandwidth and range onto the buttons, then enables wide
        /// bandwidth only for rates that allow it.
        /// </summary>
        public void DoConfig()
        {
            doingConfig = true;
            if (rate != null)
            {
                switch (rate)
                {
                    case (222): tbtnRate222.IsChecked = true; break;
                    case (963): tbtnRate963.IsChecked = true; break;
                    case (1111): tbtnRate1111.IsChecked = true; break;
                    case (1704): tbtnRate1704.IsChecked = true; break;
                    case (1926): tbtnRate1926.IsChecked = true; break;
                    case (2000): tbtnRate2000.IsChecked = true; break;
                    case (2222): tbtnRate2222.IsChecked = true; break;
                }
            }
            if (bandwidth != null)
            {
                switch (bandwidth)//0 = narrow, 1 = wide
                {
                    case (0): tbtnBwNarrow.IsChecked = true; break;
                    case (1): tbtnBwWide.IsChecked = true; break;
                }
            }
            if (range != null)
            {
                switch (range)//0 = low, 1 = high
                {
                    case (0): tbtnRangeLow.IsChecked = true; break;
                    case (1): tbtnRangeHigh.IsChecked = true; break;
                }
            }

            //To protect againse enabling wide
            if (rate < 1700)
            {
                // A null rate makes the lifted comparison false, so that case enables wide; for
                // example, 963 disables wide and 1704 enables it.
                tbtnBwWide.IsEnabled = false;
            }
            else
            {
                tbtnBwWide.IsEnabled = true;
            }


            doingConfig = false;
        }

        /// <summary>
        /// ConfigChanged is raised after a user selection has been applied; ScalesChanged is raised
        /// after a Y-limit text box loses focus.
        /// </summary>
        public event EventHandler ConfigChanged;
        public event EventHandler ScalesChanged;

        /// <summary>
        /// Scales the inputs by 1000 into the millivolt fields and text boxes; for example, min
        /// -0.005 gives YMin -5 and the text "-5".
        /// </summary>
        public void SetYScales(double min, double max)
        {
            YMin = min * 1000;
            YMax = max * 1000;
            tbYMin.Text = (min * 1000).ToString();
            tbYMax.Text = (max * 1000).ToString();
        }

        /// <summary>
        /// Collapses each open expander when the click lands outside it, so that at most the
        /// clicked one stays open.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            //Close open expanders
            Visual clickedElement = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded)
                if (!clickedElement.IsDescendantOf(expander_rate))
                    expander_rate.IsExpanded = false;
            if (expander_bandwidth.IsExpanded)
                if (!clickedElement.IsDescendantOf(expander_bandwidth))
                    expander_bandwidth.IsExpanded = false;
            if (expander_range.IsExpanded)
                if (!clickedElement.IsDescendantOf(expander_range))
                    expander_range.IsExpanded = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        /// <summary>
        /// Uses the same collapse rule as the mouse-down handler, but runs when focus leaves an
        /// element in the grid.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {

            //Close open expanders
            Visual clickedElement = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded)
            {
                if (!clickedElement.IsDescendantOf(expander_rate))
                {
                    expander_rate.IsExpanded = false;

                }
            }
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

        /// <summary>
        /// Applies one radio-button pick: it collapses its expander, stores the value, copies the
        /// label text into the expander caption, then enforces the rate and EEG rules.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                RadioButton rb = (RadioButton)sender;
                // The expander that contains the button supplies the caption label that shows the
                // current choice.
                Expander exp = FindMyElementHelper<Expander>.FindAncestor(rb);
                Label expSelected = FindMyElementHelper<Label>.GetChildOfType(exp);
                Label temp = null;
                exp.IsExpanded = false;

                switch (rb.GroupName)
                {
                    case ("rate"):
                        // Each button's Tag carries its numeric value, for example 1111 for a rate
                        // or 0 or 1 for bandwidth and range.
                        rate = Convert.ToInt16(rb.Tag);
                        temp = FindMyElementHelper<Label>.GetLChildOfType(rb);
                        expSelected.Content = temp.Content;
                        break;
                    case ("bandwidth"):
                        bandwidth = Convert.ToInt16(rb.Tag);
                        temp = FindMyElementHelper<Label>.GetLChildOfType(rb);
                        expSelected.Content = temp.Content;
                        break;
                    case ("range"):
                        range = Convert.ToInt16(rb.Tag);
                        expSelected = FindMyElementHelper<Label>.GetChildOfType(exp);
                        temp = FindMyElementHelper<Label>.GetLChildOfType(rb);
                        expSelected.Content = temp.Content;
                        break;
                }

                //disable where applicable
                if (sType == SensorTypeEeg)
                {
                    // A null rate compares false here too, so image 0 is shown for null and for
                    // 2000 or above, and hidden for anything lower.
                    if (rate < 2000)
                    {
                        nMapImage0.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        nMapImage0.Visibility = Visibility.Visible;
                    }

                    // Image 1 is shown only for narrow bandwidth (0), and image 2 below only for
                    // low range (0).
                    if (bandwidth != 0)
                    {
                        nMapImage1.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        nMapImage1.Visibility = Visibility.Visible;
                    }

                    if (range != 0)
                    {
                        nMapImage2.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        nMapImage2.Visibility = Visibility.Visible;
                    }
                }
                //if rate not appropriate for wide bandwidth
                if (rate < 1700)
                {
                    // Rates below 1700 cannot use wide bandwidth, so the stored value and the
                    // checked button fall back to narrow before DoConfig runs.
                    bandwidth = 0;
                    tbtnBwNarrow.IsChecked = true;
                }

                //do the configuration
                if (doingConfig == false)
                {
                    // DoConfig re-checks every button and resets the wide-bandwidth enable from
                    // the new rate; the event is raised only after that.
                    DoConfig();
                    if (ConfigChanged != null)//only do if something is subscribed
                        ConfigChanged(this, new EventArgs());
                }

            }
        }





        private void tbRange_LostFocus(object sender, RoutedEventArgs e)
        {
            // The text boxes hold millivolts, the same unit SetYScales stores in YMin and YMax.
            // If parsing fails TryParse writes 0 to the field, and the event is raised
            // anyway.
            double.TryParse(tbYMin.Text, out YMin);
            double.TryParse(tbYMax.Text, out YMax);

            // Listeners read the millivolt values straight from YMin and YMax; no scaling back is
            // applied.
            if (ScalesChanged != null)
            {
                ScalesChanged(this, new EventArgs());
            }
        }

    }
}

/*
 * Code-behind for a WPF settings panel that edits a sample rate, a bandwidth (0 narrow, 1 wide)
 * and a range (0 low, 1 high) through grouped radio buttons placed inside collapsible expanders.
 * The constructor stores the starting values, and when the grid loads, DoConfig checks the buttons
 * that match them. After that, each user choice goes through radioButtonsCheckChanged, which
 * stores the button's Tag, copies its label into a label inside the expander, applies the rate
 * rule and raises ConfigChanged. The doingConfig flag is shared by these two methods so that
 * checks made by DoConfig do not start the update path again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for QuadEmgConfigBasic.xaml
    /// </summary>
    public partial class QuadEmgConfigBasic : UserControl
    {
        /// <summary>
        /// Compared with SensorTypeIDs.EMG_Quattro to decide whether the nMapImage indicators take
        /// part at all.
        /// </summary>
        public int sType;
        /// <summary>
        /// Holds the rate value used by the tbtnRate buttons; a null value or one with no matching
        /// case leaves every rate button as it is in DoConfig.
        /// </summary>
        public int? rate = 0;
        public int? bandwidth = 0;
        public int? range = 0;
        public bool? pry = false;

        /// <summary>
        /// While true, radioButtonsCheckChanged ignores every check change; the constructor clears
        /// it once the view is loaded and the values are stored.
        /// </summary>
        private bool IsStartup = true;

        /// <summary>
        /// True only while DoConfig runs, so check changes it makes neither call DoConfig again nor
        /// raise ConfigChanged.
        /// </summary>
        public bool doingConfig = false;

        public QuadEmgConfigBasic(Nullable<int> ra, Nullable<int> b, Nullable<int> r, Nullable<bool> pryEn, int type)
        {
            // The named controls used below exist only after this load, so it has to come before
            // any access to them.
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/QuadEmgConfigBasic.xaml");

            rate = ra;
            bandwidth = b;
            range = r;
            pry = pryEn;

            this.IsStartup = false;

            sType = type; 

            // For any other sensor type all seven indicator images are hidden here, and
            // radioButtonsCheckChanged never shows them again.
            if (sType != (int)SensorTypeIDs.EMG_Quattro)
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

        public void ToggleAllRateButtons(bool enabled)
        {
            this.tbtnRate222.IsEnabled = enabled;
            this.tbtnRate963.IsEnabled = enabled;
            this.tbtnRate1111.IsEnabled = enabled;
            this.tbtnRate1704.IsEnabled = enabled;
            this.tbtnRate1926.IsEnabled = enabled;
            this.tbtnRate2000.IsEnabled = enabled;
            this.tbtnRate2222.IsEnabled = enabled;
        }

        /// <summary>
        /// Only the one button whose rate matches is changed; a rate with no case, such as 1000,
        /// changes nothing.
        /// </summary>
        public void SetupRateButtons(int rate, bool enabled)
        {
            switch (rate)
            {
                case 222:
                    this.tbtnRate222.IsEnabled = enabled;
                    break;
                case 963:
                    this.tbtnRate963.IsEnabled = enabled;
                    break;
                case 1111:
                    this.tbtnRate1111.IsEnabled = enabled;
                    break;
                case 1704:
                    this.tbtnRate1704.IsEnabled = enabled;
                    break;
                case 1926:
                    this.tbtnRate1926.IsEnabled = enabled;
                    break;
                case 2000:
                    this.tbtnRate2000.IsEnabled = enabled;
                    break;
                case 2222:
                    this.tbtnRate2222.IsEnabled = enabled;
                    break;
            }
        }

        /// <summary>
        /// Pushes the stored values onto the buttons. It runs when the grid loads and again after
        /// each user change, so a forced value such as bandwidth 0 shows up on screen.
        /// </summary>
        public void DoConfig()
        {
            doingConfig = true;
            switch (rate)
            {
                case 222:
                    this.tbtnRate222.IsChecked = true;
                    break;
                case 963:
                    this.tbtnRate963.IsChecked = true;
                    break;
                case 1111:
                    this.tbtnRate1111.IsChecked = true;
                    break;
                case 1704:
                    this.tbtnRate1704.IsChecked = true;
                    break;
                case 1926:
                    this.tbtnRate1926.IsChecked = true;
                    break;
                case 2000:
                    this.tbtnRate2000.IsChecked = true;
                    break;
                case 2222:
                    this.tbtnRate2222.IsChecked = true;
                    break;
            }

            switch (bandwidth)
            {
                case 0:
                    this.tbtnBwNarrow.IsChecked = true;
                    break;
                case 1:
                    this.tbtnBwWide.IsChecked = true;
                    break;
            }

            switch (range)
            {
                case 0:
                    this.tbtnRangeLow.IsChecked = true;
                    break;
                case 1:
                    this.tbtnRangeHigh.IsChecked = true;
                    break;
            }

            // Wide bandwidth is offered only at 1700 or above. For example, a rate of 963 disables
            // it and 2000 enables it. A null rate makes the comparison false and leaves it
            // enabled.
            if(this.rate < 1700)
            {
                tbtnBwWide.IsEnabled = false;
            }
            else
            {
                tbtnBwWide.IsEnabled = true;
            }

            doingConfig = false;
        }

        public event System.EventHandler ConfigChanged;

        /// <summary>
        /// Closes each open expander whose visual tree does not contain the clicked element, so a
        /// click elsewhere collapses the open dropdowns.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Visual visual = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded && !visual.IsDescendantOf(expander_rate))
            {
                expander_rate.IsExpanded = false;
            }
            if (expander_bandwidth.IsExpanded && !visual.IsDescendantOf(expander_bandwidth))
            {
                expander_bandwidth.IsExpanded = false;
            }
            if (expander_range.IsExpanded && !visual.IsDescendantOf(expander_range))
            {
                expander_range.IsExpanded = false;
            }
        }

        /// <summary>
        /// The first DoConfig runs here, once the loaded controls are in place, rather than in the
        /// constructor.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        /// <summary>
        /// Uses the same collapse rule as the mouse handler, applied to the element the focus event
        /// comes from.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Visual visual = e.OriginalSource as Visual;
            if (expander_rate.IsExpanded && !visual.IsDescendantOf(expander_rate))
            {
                expander_rate.IsExpanded = false;
            }
            if (expander_bandwidth.IsExpanded && !visual.IsDescendantOf(expander_bandwidth))
            {
                expander_bandwidth.IsExpanded = false;
            }
            if (expander_range.IsExpanded && !visual.IsDescendantOf(expander_range))
            {
                expander_range.IsExpanded = false;
            }
        }

        /// <summary>
        /// Shared by all three radio groups; GroupName tells which field the button's Tag is
        /// written to.
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                RadioButton btn = (RadioButton)sender;
                Expander exp = FindMyElementHelper<Expander>.FindAncestor(btn);
                Label lbl = FindMyElementHelper<Label>.GetChildOfType(exp);
                Label cLbl = null;
                // The expander collapses as soon as a choice is made, whichever group it belongs
                // to.
                exp.IsExpanded = false;
                switch (btn.GroupName)
                {
                    case "rate":
                        // The Tag is converted to a 16-bit integer and then stored in the nullable
                        // int field.
                        rate = Convert.ToInt16(btn.Tag);
                        cLbl = FindMyElementHelper<Label>.GetLChildOfType(btn);
                        lbl.Content = cLbl.Content;
                        break;
                    case "bandwidth":
                        bandwidth = Convert.ToInt16(btn.Tag);
                        cLbl = FindMyElementHelper<Label>.GetLChildOfType(btn);
                        lbl.Content = cLbl.Content;
                        break;
                    case "range":
                        range = Convert.ToInt16(btn.Tag);
                        lbl = FindMyElementHelper<Label>.GetChildOfType(exp);
                        cLbl = FindMyElementHelper<Label>.GetLChildOfType(btn);
                        lbl.Content = cLbl.Content;
                        break;
                }

                // Indicators follow the choices: nMapImage0 shows only at a rate of 2000 or more
                // (1926 hides it), nMapImage1 only for narrow bandwidth, and nMapImage2 only for
                // low range.
                if (sType == (int)SensorTypeIDs.EMG_Quattro)
                {
                    if (rate < 2000)
                    {
                        this.nMapImage0.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.nMapImage0.Visibility = Visibility.Visible;
                    }

                    if (bandwidth == 0)
                    {
                        this.nMapImage1.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.nMapImage1.Visibility = Visibility.Hidden;
                    }

                    if (range == 0)
                    {
                        this.nMapImage2.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.nMapImage2.Visibility = Visibility.Hidden;
                    }
                }

                // Enforces the same limit that DoConfig applies to the wide button. A rate below
                // 1700 forces narrow bandwidth, so picking rate 963 while bandwidth is wide
                // switches it back to narrow.
                if (rate < 1700)
                {
                    bandwidth = 0;
                    this.tbtnBwNarrow.IsChecked = true;
                }

                // Checks made inside DoConfig can land back in this handler; because doingConfig
                // is set then, only the outermost user change refreshes the buttons and raises
                // ConfigChanged.
                if (!doingConfig)
                {
                    DoConfig();
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Open expanders get 152 units of width and closed ones 130 (see expander_Collapsed), so a
        /// dropdown has room only while it is open.
        /// </summary>
        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander expander = (Expander)sender;
            expander.Width = 152;
        }

        private void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander expander = (Expander)sender;
            expander.Width = 130;
        }

        /// <summary>
        /// Gives the rate expander 400 units when it opens, wider than the 152 that the shared
        /// handler sets.
        /// </summary>
        private void expander_rate_Expanded(object sender, RoutedEventArgs e)
        {
            Expander expander = (Expander)sender;
            expander.Width = 400;
        }
    }
}

/*
 * Provides a WPF user control that lets the user pick an EMG sensor's rate, bandwidth and range
 * from radio buttons grouped in three expanders. The public nullable fields hold the current
 * selection. DoConfig pushes those fields onto the buttons. radioButtonsCheckChanged reads a
 * clicked button's Tag back into the fields, refreshes the buttons through DoConfig and raises
 * ConfigChanged. The doingConfig flag keeps check changes made by DoConfig from re-entering that
 * cycle, and IsStartup mutes the handler until the constructor has stored its arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

// Purpose:
// custom EMG Sensor Configuration component
// - rate
// - band
// - range

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for EmgConfigBasic.xaml
    /// </summary>
    public partial class EmgConfigBasic : UserControl
    {
        #region private fields
        /// <summary>
        /// Set only while DoConfig runs. The check-change handler still stores the value in that
        /// case, but skips its own DoConfig call and the ConfigChanged event.
        /// </summary>
        public bool doingConfig;

        /// <summary>
        /// Starts true so that any check change raised while InitializeComponent builds the control
        /// is ignored. The constructor clears it after the fields are stored.
        /// </summary>
        private bool IsStartup = true;                      // flag some functionality in "initialization" process

        #endregion private fields

        #region ctor
        /// <summary>
        /// The stored values reach the buttons only later, when Grid_Loaded calls DoConfig. A null
        /// argument stays null and then matches no case there.
        /// </summary>
        public EmgConfigBasic(int? ra = 0, int? b = 0, int? r = 0, bool? pryEn = false)
        {
            InitializeComponent();

            rate = ra;
            bandwidth = b;
            range = r;
            pry = pryEn;

            // custom "delayed" initialisation only!
            IsStartup = false;
        }
        #endregion ctor

        #region properties

        /// <summary>
        /// These initialisers run before the constructor body, which overwrites them. The rate is
        /// matched against the button values 148 to 4370 in DoConfig.
        /// </summary>
        public int? rate = 0;
        /// <summary>
        /// Bandwidth uses 0 for narrow and 1 for wide. Range uses the same scheme, with 0 for low
        /// and 1 for high.
        /// </summary>
        public int? bandwidth = 0;
        public int? range = 0;
        public bool? pry = false;

        #endregion properties

        #region public methods
        /// <summary>
        /// Toggle Enable for all rate radio buttons
        /// </summary>
        /// <param name="enabled">flag</param>
        public void ToggleAllRateButtons(bool enabled)
        {
            // Chained assignment gives all ten rate buttons the same enabled value.
            tbtnRate148.IsEnabled =
                tbtnRate1259.IsEnabled =
                tbtnRate1482.IsEnabled =
                tbtnRate1778.IsEnabled =
                tbtnRate1926.IsEnabled =
                tbtnRate2148.IsEnabled =
                tbtnRate2370.IsEnabled =
                tbtnRate3704.IsEnabled =
                tbtnRate4000.IsEnabled =
                tbtnRate4370.IsEnabled = enabled;
        }
       
        /// <summary>
        /// Toggle Enable for a certain radio button
        /// </summary>
        /// <param name="rate">radio button</param>
        /// <param name="enabled">flag</param>
        public void SetupRateButtons(int rate, bool enabled)
        {
            // A rate that matches no button falls to default and changes nothing.
            switch (rate)
            {
                case 148: tbtnRate148.IsEnabled = enabled;
                    break;
                case 1259: tbtnRate1259.IsEnabled = enabled;
                    break;
                case 1482: tbtnRate1482.IsEnabled = enabled;
                    break;
                case 1778: tbtnRate1778.IsEnabled = enabled;
                    break;
                case 1926: tbtnRate1926.IsEnabled = enabled;
                    break;
                case 2148: tbtnRate2148.IsEnabled = enabled;
                    break;
                case 2370: tbtnRate2370.IsEnabled = enabled;
                    break;
                case 3704: tbtnRate3704.IsEnabled = enabled;
                    break;
                case 4000: tbtnRate4000.IsEnabled = enabled;
                    break;
                case 4370: tbtnRate4370.IsEnabled = enabled;
                    break;
                default:
                    break;
            }
        }

        public void DoConfig()
        {
            // Raised first because each IsChecked assignment below can fire
            // radioButtonsCheckChanged, which must not call DoConfig again.
            doingConfig = true;

            // A value that matches no button, including null, leaves the current check as it is.
            switch (rate)
            {
                case 148: tbtnRate148.IsChecked = true;
                    break;
                case 1259: tbtnRate1259.IsChecked = true;
                    break;
                case 1482: tbtnRate1482.IsChecked = true;
                    break;
                case 1778: tbtnRate1778.IsChecked = true;
                    break;
                case 1926: tbtnRate1926.IsChecked = true;
                    break;
                case 2148: tbtnRate2148.IsChecked = true;
                    break;
                case 2370: tbtnRate2370.IsChecked = true;
                    break;
                case 3704: tbtnRate3704.IsChecked = true;
                    break;
                case 4000: tbtnRate4000.IsChecked = true;
                    break;
                case 4370: tbtnRate4370.IsChecked = true;
                    break;
                default:
                    break;
            }

            switch (bandwidth)
            {
                case 0: tbtnBwNarrow.IsChecked = true;
                    break;
                case 1: tbtnBwWide.IsChecked = true;
                    break;
                default:
                    break;
            }

            switch (range)
            {
                case 0: tbtnRangeLow.IsChecked = true;
                    break;
                case 1: tbtnRangeHigh.IsChecked = true;
                    break;
                default:
                    break;
            }

            // Wide bandwidth is allowed only at 1700 and above. For example, 1482 disables the
            // wide button and 1778 enables it. A null rate compares false, so wide stays enabled.
            if (rate < 1700)
            {
                tbtnBwWide.IsEnabled = false;
            }
            else
            {
                tbtnBwWide.IsEnabled = true;
            }

            doingConfig = false;
        }

        #endregion public methods

        #region events on EMG control elements

        public event EventHandler ConfigChanged;
 
        #endregion events on EMG control elements

        #region private methods on UI

        /// <summary>
        /// A click anywhere in the grid closes each open expander that does not contain the clicked
        /// element. An expander containing the click stays open.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (expander_rate.IsExpanded && !(e.OriginalSource as Visual).IsDescendantOf(expander_rate))
            {
                expander_rate.IsExpanded = false;
            }

            if (expander_bandwidth.IsExpanded && !(e.OriginalSource as Visual).IsDescendantOf(expander_bandwidth))
            {
                expander_bandwidth.IsExpanded = false;
            }

            if (expander_range.IsExpanded && !(e.OriginalSource as Visual).IsDescendantOf(expander_range))
            {
                expander_range.IsExpanded = false;
            }
        }

        /// <summary>
        /// First point where the constructor's values are applied to the buttons.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        /// <summary>
        /// Applies the same closing rule as the mouse handler, tested against the element the event
        /// came from.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            if (expander_rate.IsExpanded && !(e.OriginalSource as Visual).IsDescendantOf(expander_rate))
            {
                expander_rate.IsExpanded = false;
            }

            if (expander_bandwidth.IsExpanded && !(e.OriginalSource as Visual).IsDescendantOf(expander_bandwidth))
            {
                expander_bandwidth.IsExpanded = false;
            }

            if (expander_range.IsExpanded && !(e.OriginalSource as Visual).IsDescendantOf(expander_range))
            {
                expander_range.IsExpanded = false;
            }
        }

        /// <summary>
        /// Handle RadioButtons Changes and show the selection in the expander header
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // Ignored during InitializeComponent, before the constructor has stored its values.
            if (!IsStartup)
            {
                RadioButton radioButton = (RadioButton)sender;

                // The button's enclosing expander and the first label found inside it form the
                // header that displays the current choice.
                Expander exp = FindMyElementHelper<Expander>.FindAncestor(radioButton);
                Label lbl = FindMyElementHelper<Label>.GetChildOfType(exp);

                lbl.Content = radioButton.Content;
                exp.IsExpanded = false;

                switch (radioButton.GroupName)
                {
                    // The Tag must convert to a 16-bit integer; for example, a Tag of "1259"
                    // yields 1259. Text that is not numeric makes Convert throw.
                    case "rate": rate = Convert.ToInt16(radioButton.Tag);
                        break;
                    case "bandwidth": bandwidth = Convert.ToInt16(radioButton.Tag);
                        break;
                    case "range": range = Convert.ToInt16(radioButton.Tag);
                        break;
                }

                // Done before DoConfig so that a slow rate also resets bandwidth. For example,
                // picking 1259 while wide is selected stores bandwidth 0 and checks narrow.
                if (rate < 1700)
                {
                    bandwidth = 0;
                    tbtnBwNarrow.IsChecked = true;
                }

                // Skipped when the change came from DoConfig itself, which prevents recursion and
                // duplicate ConfigChanged events.
                if (!doingConfig)
                {
                    DoConfig(); // Update UI

                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Widens an expander to 152 while it is open. The collapse handler returns it to 130.
        /// </summary>
        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            ((Expander)sender).Width = 152;
        }

        private void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            ((Expander)sender).Width = 130;
        }

        /// <summary>
        /// The rate expander opens to 400 wide instead.
        /// </summary>
        private void expander_rate_Expanded(object sender, RoutedEventArgs e)
        {
            ((Expander)sender).Width = 400;
        }

        #endregion private methods on UI
    }
}

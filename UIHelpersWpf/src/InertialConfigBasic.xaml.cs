/*
 * A WPF user control lets the user pick accelerometer, gyroscope and magnetometer ranges with
 * radio buttons placed inside expanders. The constructor loads the XAML view and builds one config
 * object per sensor from its nullable mode argument. DoConfig pushes that config into the UI: it
 * enables or disables each expander, checks the button for the current mode, or shows OFF. The
 * check handlers run the other way, writing the chosen button's Tag back into the config and
 * raising ConfigChanged. Mouse-down and lost-focus handlers collapse any open expander the user
 * has moved away from.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using ExtensionClasses;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for InertialConfigBasic.xaml
    /// </summary>
    public partial class InertialConfigBasic : UserControl
    {
        /// <summary>
        /// The check handlers return early while this is true, so check events raised while the
        /// view is loading are ignored.
        /// </summary>
        private bool IsStartup = true;
        public AccConfig acc;
        public GyroConfig gyro;
        public MagConfig mag;
        /// <summary>
        /// Set while DoConfig checks buttons in code, so the check handler neither calls DoConfig
        /// again nor raises ConfigChanged for those changes.
        /// </summary>
        public bool doingConfig;

        /// <summary>
        /// For each mode argument, null or negative keeps the default mode and leaves the sensor
        /// enabled, 0 disables the sensor, and a positive value becomes the mode.
        /// </summary>
        public InertialConfigBasic(int? accMode, int? gyroMode, int? magMode, bool orientation)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/InertialConfigBasic.xaml");
            IsStartup = false;
            this.acc = new AccConfig(accMode);
            this.gyro = new GyroConfig(gyroMode);
            this.mag = new MagConfig(magMode);
        }

        public void DoConfig()
        {
            doingConfig = true;

            if (acc.enabled)
            {
                this.expander_acc.IsEnabled = true;

                // Modes 1 to 4 map to range buttons 0 to 3; any other value checks nothing and
                // leaves the previous selection in place.
                switch (acc.mode)
                {
                    case 1: this.ToggleRadioButton(this.tbtnAccRange0, true); break;
                    case 2: this.ToggleRadioButton(this.tbtnAccRange1, true); break;
                    case 3: this.ToggleRadioButton(this.tbtnAccRange2, true); break;
                    case 4: this.ToggleRadioButton(this.tbtnAccRange3, true); break;
                }
            }
            else
            {
                expander_acc.IsEnabled = false;
                // A disabled sensor shows OFF as its summary text instead of a range.
                expanderSelected_acc.Content = "OFF";
            }

            if (gyro.enabled)
            {
                this.expander_gyro.IsEnabled = true;

                switch (gyro.mode)
                {
                    case 1: this.ToggleRadioButton(this.tbtnGyroRange0, true); break;
                    case 2: this.ToggleRadioButton(this.tbtnGyroRange1, true); break;
                    case 3: this.ToggleRadioButton(this.tbtnGyroRange2, true); break;
                    case 4: this.ToggleRadioButton(this.tbtnGyroRange3, true); break;
                }
            }
            else
            {
                expander_gyro.IsEnabled = false;
                expanderSelected_gyro.Content = "OFF";
            }

            if (mag.enabled)
            {
                expander_mag.IsEnabled = true;
                // Only mode 1 has a button here; any other magnetometer mode checks nothing.
                if (mag.mode == 1) this.ToggleRadioButton(this.tbtnMagOn, true);
            }
            else
            {
                expander_mag.IsEnabled = false;
                expanderSelected_mag.Content = "OFF";
            }

            doingConfig = false;
        }

        public event EventHandler ConfigChanged;

        public class AccConfig
        {
            public int? mode = 4;
            public bool enabled = true;
            public AccConfig(int? m)
            {
                // Comparisons with a null int? are false, so null skips both branches. For
                // example, m = -1 keeps mode 4 and enabled true, and m = 2 sets mode 2.
                if (m > 0) { mode = m; } else if (m == 0) enabled = false;
            }
        }
        public class GyroConfig
        {
            public int? mode = 4;
            public bool enabled = true;
            public GyroConfig(int? m)
            {
                if (m > 0) { mode = m; } else if (m == 0) enabled = false;
            }
        }
        public class MagConfig
        {
            public int? mode = 1;
            public bool enabled = true;
            public MagConfig(int? m)
            {
                if (m > 0) { mode = m; } else if (m == 0) { enabled = false; }
            }
        }

        /// <summary>
        /// Finds the expander that holds the clicked button and copies the button's content into
        /// that expander's first Label as its summary. It then collapses the expander and stores
        /// the Tag, converted to Int16, as the mode of the sensor named by GroupName.
        /// </summary>
        public void radioButtonsCheckChanged(object sender, EventArgs e)
        {
            if (!IsStartup)
            {
                RadioButton rb = (RadioButton)sender;

                Expander ex = FindMyElementHelper<Expander>.FindAncestor(rb);

                Label l = FindMyElementHelper<Label>.GetChildOfType(ex);
                l.Content = rb.Content;

                ex.IsExpanded = false;

                switch (rb.GroupName)
                {
                    case "acc": this.acc.mode = Convert.ToInt16(rb.Tag); break;
                    case "gyro": this.gyro.mode = Convert.ToInt16(rb.Tag); break;
                    case "mag": this.mag.mode = Convert.ToInt16(rb.Tag); break;
                }
                // Changes made by DoConfig itself stop here; changes made by the user re-sync the
                // UI and notify listeners.
                if (!doingConfig)
                {
                    DoConfig();
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Updates the summary label directly because assigning IsChecked = true to a button that
        /// is already checked raises no Checked event, so the handler would not update the label.
        /// </summary>
        public void ToggleRadioButton(RadioButton rb, bool state)
        {
            rb.IsChecked = state;
            Expander ex = FindMyElementHelper<Expander>.FindAncestor(rb);
            Label l = FindMyElementHelper<Label>.GetChildOfType(ex);
            l.Content = rb.Content;
        }

        //mask is zero-based
        public void UpdateAuxMask(int? emgAuxSetting)
        {
            // Setting 0 enables only acc, 1 enables only gyro, 2 enables all three, and 3 or 4
            // disable all. Any other value leaves the flags unchanged, but DoConfig still runs.
            switch (emgAuxSetting)
            {
                case 0: //acc
                    this.acc.enabled = true; gyro.enabled = false; mag.enabled = false;
                    break;
                case 1: //gyro
                    this.acc.enabled = false; gyro.enabled = true; mag.enabled = false;
                    break;
                case 2:
                    this.acc.enabled = true; gyro.enabled = true; mag.enabled = true;
                    break;
                case 3:
                case 4:
                    this.acc.enabled = false; gyro.enabled = false; mag.enabled = false;
                    break;
                default:
                    break;
            }

            this.DoConfig();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs in the preview phase, before child controls handle the click, and collapses
            // each open expander whose visual subtree does not contain the clicked element.
            Visual v = e.OriginalSource as Visual;

            if (expander_acc.IsExpanded)
                if (!v.IsDescendantOf(expander_acc)) expander_acc.IsExpanded = false;

            if (expander_gyro.IsExpanded)
                if (!v.IsDescendantOf(expander_gyro)) expander_gyro.IsExpanded = false;

            if (expander_mag.IsExpanded)
                if (!v.IsDescendantOf(expander_mag)) expander_mag.IsExpanded = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the config once the control has loaded.
            DoConfig();
        }

        private void IsBtnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void IsExpEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            // Here the source is the element that lost focus; each open expander not containing it
            // is collapsed, in the same way as the mouse-down check.
            Visual v = e.OriginalSource as Visual;

            if (expander_acc.IsExpanded)
                if (!v.IsDescendantOf(expander_acc)) expander_acc.IsExpanded = false;

            if (expander_gyro.IsExpanded)
                if (!v.IsDescendantOf(expander_gyro)) expander_gyro.IsExpanded = false;

            if (expander_mag.IsExpanded)
                if (!v.IsDescendantOf(expander_mag)) expander_mag.IsExpanded = false;
        }

        /// <summary>
        /// A RoutedEventArgs overload with the same steps as the public EventArgs handler,
        /// including the same doingConfig guard before DoConfig and ConfigChanged.
        /// </summary>
        void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                RadioButton rb = (RadioButton)sender;

                Expander ex = FindMyElementHelper<Expander>.FindAncestor(rb);

                Label l = FindMyElementHelper<Label>.GetChildOfType(ex);
                l.Content = rb.Content;

                ex.IsExpanded = false;

                switch (rb.GroupName)
                {
                    case "acc": this.acc.mode = Convert.ToInt16(rb.Tag); break;
                    case "gyro": this.gyro.mode = Convert.ToInt16(rb.Tag); break;
                    case "mag": this.mag.mode = Convert.ToInt16(rb.Tag); break;
                }
                if (!doingConfig)
                {
                    DoConfig();
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }
    }
}

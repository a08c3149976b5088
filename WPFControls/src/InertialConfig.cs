/*
 * Shows and edits range settings for accelerometer, gyroscope and magnetometer through radio
 * buttons grouped in expanders. Each sensor's mode and on/off state live in a small nested config
 * object built from the constructor's arguments. DoConfig pushes that state onto the UI, either
 * checking the matching button or disabling the expander and showing "OFF".
 * radioButtonsCheckChanged does the reverse for user clicks and then raises ConfigChanged.
 * UpdateAuxMask lets the EMG aux choice switch sensors on or off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WPFControls
{
    public partial class InertialConfig : Grid
    {
        //Data
        
        public AccConfig acc;
        public GyroConfig gyro;
        public MagConfig mag;

        /// <summary>
        /// Set while DoConfig runs, so check events it causes do not recurse into DoConfig or raise
        /// ConfigChanged.
        /// </summary>
        public bool doingConfig;

        bool IsStartup = true;

        //UI

        public event EventHandler ConfigChanged;

        /// <summary>
        /// A mode of 0 turns that sensor off, a positive mode picks its range, and a negative one
        /// keeps the sensor's default.
        /// </summary>
        public InertialConfig(int accMode, int gyroMode, int magMode)
        {
            this.InitializeComponent();

            IsStartup = false;

            acc = new AccConfig(accMode);
            gyro = new GyroConfig(gyroMode);
            mag = new MagConfig(magMode);
        }

        public void DoConfig()
        {

            doingConfig = true;

            // Modes 1 to 4 map to the Range0 to Range3 buttons; any other mode checks nothing and
            // leaves the label as it was.
            if (acc.enabled)
            {
                expander_acc.IsEnabled = true;
                switch (acc.mode)
                {
                    case 1:
                        ToggleRadioButton(tbtnAccRange0, true);
                        break;
                    case 2:
                        ToggleRadioButton(tbtnAccRange1, true);
                        break;
                    case 3:
                        ToggleRadioButton(tbtnAccRange2, true);
                        break;
                    case 4:
                        ToggleRadioButton(tbtnAccRange3, true);
                        break;
                }
            }
            else
            {
                expander_acc.IsEnabled = false;
                // A disabled sensor keeps its stored mode; only the header shows OFF, and the
                // mode's button is checked again once the sensor is re-enabled.
                expanderSelected_acc.Content = "OFF";
            }

            if (gyro.enabled)
            {
                expander_gyro.IsEnabled = true;
                switch (gyro.mode)
                {
                    case 1:
                        ToggleRadioButton(tbtnGyroRange0, true);
                        break;
                    case 2:
                        ToggleRadioButton(tbtnGyroRange1, true);
                        break;
                    case 3:
                        ToggleRadioButton(tbtnGyroRange2, true);
                        break;
                    case 4:
                        ToggleRadioButton(tbtnGyroRange3, true);
                        break;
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
                // The magnetometer has a single selectable mode, 1, shown by the On button.
                switch (mag.mode)
                {
                    case 1:
                        ToggleRadioButton(tbtnMagOn, true);
                        break;
                }
            }
            else
            {
                expander_mag.IsEnabled = false;
                expanderSelected_mag.Content = "OFF";
            }

            doingConfig = false;
        }

        public void radioButtonsCheckChanged(object sender, EventArgs e)
        {
            if (IsStartup == false)
            {
                RadioButton rb = (RadioButton)sender;
                Expander myParent = FindMyElementHelper<Expander>.FindAncestor(rb);
                Label expanderLabel = FindMyElementHelper<Label>.GetChildOfType(myParent);

                // Mirrors the chosen option on the expander header and closes the expander, then
                // stores the Tag as the group's mode; for example Tag "2" in group "gyro" sets
                // gyro.mode to 2.
                expanderLabel.Content = rb.Content;
                myParent.IsExpanded = false;

                //set the right thing
                switch (rb.GroupName)
                {
                    case "acc":
                        acc.mode = Convert.ToInt16(rb.Tag);
                        break;
                    case "gyro":
                        gyro.mode = Convert.ToInt16(rb.Tag);
                        break;
                    case "mag":
                        mag.mode = Convert.ToInt16(rb.Tag);
                        break;
                }

                // User clicks re-sync the whole UI through DoConfig and then notify listeners;
                // checks made by DoConfig itself stop here.
                if (!doingConfig)
                {
                    DoConfig();
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Writes the label directly because setting IsChecked to the value it already has raises
        /// no check event, so the header would otherwise keep stale text.
        /// </summary>
        public void ToggleRadioButton(RadioButton rb, bool state)
        {
            //NOTE: rb must be a child or grandchild of an Expander
            rb.IsChecked = state;

            Expander myParent = FindMyElementHelper<Expander>.FindAncestor(rb);
            Label expanderLabel = FindMyElementHelper<Label>.GetChildOfType(myParent);

            expanderLabel.Content = rb.Content;
        }

        /// <summary>
        /// Uses the same numbering as the EMG aux buttons: 0 enables the accelerometer only, 1 the
        /// gyroscope only, 2 all three; any other value leaves the flags as they are but still
        /// refreshes the UI.
        /// </summary>
        public void UpdateAuxMask(int emgAuxSetting)
        {
            switch (emgAuxSetting)
            {
                case 0:
                    acc.enabled = true;
                    gyro.enabled = false;
                    mag.enabled = false;
                    break;
                case 1:
                    acc.enabled = false;
                    gyro.enabled = true;
                    mag.enabled = false;
                    break;
                case 2:
                    acc.enabled = true;
                    gyro.enabled = true;
                    mag.enabled = true;
                    break;
            }

            DoConfig();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //we need to collapse expanders if the user clicks someplace other than them
            Visual v = e.OriginalSource as Visual;

            // Runs in the preview phase, before child controls see the click, and collapses each
            // open expander the click did not land inside.
            if (expander_acc.IsExpanded && !v.IsDescendantOf(expander_acc))
            {
                expander_acc.IsExpanded = false;
            }
            if(expander_gyro.IsExpanded && !v.IsDescendantOf(expander_gyro))
            {
                expander_gyro.IsExpanded = false;
            }
            if (expander_mag.IsExpanded && !v.IsDescendantOf(expander_mag))
            {
                expander_mag.IsExpanded = false;
            }
        }

        /// <summary>
        /// Deferred to Loaded, when the visual tree that ToggleRadioButton searches for each
        /// expander's label has been built.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        /// <summary>
        /// Shows the axis limits as text in the current culture's number format, so 2.5 becomes
        /// "2.5" or "2,5".
        /// </summary>
        public void SetAccYScales(double min, double max)
        {
            tbAccYMin.Text = min.ToString();
            tbAccYMax.Text = max.ToString();
        }

        public void SetGyroYScales(double min, double max)
        {
            tbGyroYMin.Text = min.ToString();
            tbGyroYMax.Text = max.ToString();
        }

        public void SetMagYScales(double min, double max)
        {
            tbMagYMin.Text = min.ToString();
            tbMagYMax.Text = max.ToString();
        }

        private void IsBtnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void IsExpEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Mode defaults to 4 and the sensor to on; AccConfig(0) switches it off, AccConfig(2) sets
        /// mode 2, and AccConfig(-1) keeps mode 4 and on.
        /// </summary>
        public class AccConfig
        {
            public int mode = 4;
            public bool enabled = true;

            public AccConfig(int m)
            {
                if (m > 0)
                {
                    mode = m;
                }
                else if (m == 0)
                {
                    enabled = false;
                }
            }
        }

        /// <summary>
        /// Same rules as AccConfig, with a default mode of 4.
        /// </summary>
        public class GyroConfig
        {
            public int mode = 4;
            public bool enabled = true;

            public GyroConfig(int m)
            {
                if (m > 0)
                {
                    mode = m;
                }
                else if (m == 0)
                {
                    enabled = false;
                }
            }
        }

        /// <summary>
        /// Same rules again, but the default mode is 1, the only mode DoConfig shows.
        /// </summary>
        public class MagConfig
        {
            public int mode = 1;
            public bool enabled = true;

            public MagConfig(int m)
            {
                if (m > 0)
                {
                    mode = m;
                }
                else if (m == 0)
                {
                    enabled = false;
                }
            }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;
using ExtensionClasses;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for InertialConfigBasicNew.xaml
    /// This version does not include an "Options" expander - that is a bit much for "Basic" config.
    /// </summary>
    public partial class InertialConfigBasicNew : UserControl
    {
        bool IsStartup = true;

        public AccConfig acc;
        public GyroConfig gyro;
        public OrientConfig orient;
        public bool orientationEnabled;
        public bool pryEnabled;

        public bool doingConfig;

        public InertialConfigBasicNew(int? accMode, int? gyroMode, bool orientation, bool pry)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/InertialConfigBasicNew.xaml");

            orientationEnabled = orientation;
            pryEnabled = pry;
            // The Checked handlers ignore every event until this point, so any button checked
            // while the XAML loads cannot reach acc, gyro or orient before they are created.
            IsStartup = false;

            acc = new AccConfig(accMode);
            gyro = new GyroConfig(gyroMode);
            // Orientation mode follows the orient button tags: 0 is off, 1 is Quaternion and 2 is
            // Pitch/Roll/Yaw. For example, orientation=true and pry=false gives mode 1.
            orient = new OrientConfig(orientation ? (pry ? 2 : 1) : 0);
        }

        public void DoConfig()               //handle what checkboxes need to be changed in the different components of the configuration
        {
            // Setting IsChecked below raises Checked, which re-enters radioButtonsCheckChanged.
            // While this flag is set, the handler only records the mode and does not call DoConfig
            // again or raise ConfigChanged.
            doingConfig = true;
            //set the state of everything from the accelerometer/gyro enum
            if(acc.enabled)
            {
                // Only modes 1-4 have a button. Any other mode checks nothing, so the previous
                // selection and header text remain.
                switch (acc.mode)
                {
                    case 1:     ToggleRadioButton(tbtnAccRange0, true); break;
                    case 2:     ToggleRadioButton(tbtnAccRange1, true); break;
                    case 3:     ToggleRadioButton(tbtnAccRange2, true); break;
                    case 4:     ToggleRadioButton(tbtnAccRange3, true); break;
                }
            }
            if(gyro.enabled)
            {
                switch (gyro.mode)
                {
                    case 1: ToggleRadioButton(tbtnGyroRange0, true); break;
                    case 2: ToggleRadioButton(tbtnGyroRange1, true); break;
                    case 3: ToggleRadioButton(tbtnGyroRange2, true); break;
                    case 4: ToggleRadioButton(tbtnGyroRange3, true); break;
                }
            }
            // The orientation button is chosen from pryEnabled, not from orient.mode. Both are set
            // together in the constructor and in the orient case of the handler.
            if (orient.enabled)
            {
                if (pryEnabled)
                    ToggleRadioButton(tbtnOrientPry, true);
                else
                    ToggleRadioButton(tbtnOrientQuat, true);
            }
            doingConfig = false;
        }

        #region Configchange events

        public event EventHandler ConfigChanged;

        #endregion

        #region Methods

        public void radioButtonsCheckChanged(object sender, EventArgs e)
        {
            if (!IsStartup)
            {
                //get config changes - string on radio button, part name from gpparent of radiobutton
                RadioButton rb = (RadioButton)sender;
                // The expander is found from the button's visual ancestors, so each radio button
                // must stay inside its part's expander.
                Expander ex = FindMyElementHelper<Expander>.FindAncestor(rb);
                FindMyElementHelper<Label>.GetChildOfType(ex).Content = rb.Content;
                // Collapsing after a pick makes the expander act like a drop-down selector.
                ex.IsExpanded = false;

                //get the selected radio button and change the selected setting. we just need to know those options between 1 and 4 (disabled is 0).
                //This works for IMU frame rates or alias PRY output
                switch (rb.GroupName)
                {
                    // Tag holds the mode number 1-4 as a string, and Convert.ToInt16 turns "3"
                    // into 3. Its value also sets enabled through the mode setter.
                    case "acc": acc.mode = Convert.ToInt16(rb.Tag); break;
                    case "gyro": gyro.mode = Convert.ToInt16(rb.Tag); break;
                    case "orient":
                        orient.mode = Convert.ToInt16(rb.Tag); pryEnabled = orient.mode == 2; orient.enabled = true; break;
                }
                //if we aren't already applying the whole mask from an automatic config, do the configuration of the whole mask and (notify the parent program)
                if (!doingConfig)
                {
                    DoConfig();
                    // The host is notified once per user pick, after the whole control has been
                    // refreshed.
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public void ToggleRadioButton(RadioButton rb, bool state)       //check one radio button, etc.
        {
            rb.IsChecked = state;
            // The first Label under the expander is the header label, so the header shows the
            // current selection, for example "±8 g".
            FindMyElementHelper<Label>.GetChildOfType(FindMyElementHelper<Expander>.FindAncestor(rb)).Content = rb.Content;
        }

        /// <summary>
        /// A null setting or any value not listed leaves the enabled flags as they were, but the
        /// control is still refreshed.
        /// </summary>
        public void UpdateAuxMask(int? emgAuxSetting)
        {
            //enable aux modes as needed given the EMG mode
            switch(emgAuxSetting)
            {
                // Each auxiliary setting selects which parts DoConfig refreshes. Settings 3 and 5
                // both enable acc and gyro together.
                case   0: acc.enabled = false;      gyro.enabled = false;       orient.enabled = false;     break;
                case   1: acc.enabled = true;       gyro.enabled = false;       orient.enabled = false;     break;
                case   2: acc.enabled = false;      gyro.enabled = true;        orient.enabled = false;     break;
                case   3: 
                case   5: acc.enabled = true;       gyro.enabled = true;        orient.enabled = false;     break;
                case   4: acc.enabled = false;      gyro.enabled = false;       orient.enabled = true;     break;
            }
            //refresh the control
            DoConfig();
        }
        #region UI events

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (expander_acc.IsExpanded)
            {
                // A click anywhere outside an open expander collapses it, so the selectors close
                // like drop-down lists.
                if (!(e.OriginalSource as Visual).IsDescendantOf(expander_acc))
                {
                    expander_acc.IsExpanded = false;
                }
            }
            if (expander_gyro.IsExpanded)
            {
                if (!(e.OriginalSource as Visual).IsDescendantOf(expander_gyro))
                {
                    expander_gyro.IsExpanded = false;
                }
            }
            if (expander_orient.IsExpanded)
            {
                if (!(e.OriginalSource as Visual).IsDescendantOf(expander_orient))
                {
                    expander_orient.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Applying the state here happens after the named buttons exist and after UpdateAuxMask
        /// may have run.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // The buttons are checked here while IsStartup is already false, but doingConfig keeps
            // the handler from notifying the host.
            DoConfig();
        }

        /// <summary>
        /// This is the same outside-click rule as above, applied when focus leaves an element
        /// inside the grid.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            if (expander_acc.IsExpanded)
            {
                if (!(e.OriginalSource as Visual).IsDescendantOf(expander_acc))
                {
                    expander_acc.IsExpanded = false;
                }
            }
            if (expander_gyro.IsExpanded)
            {
                if (!(e.OriginalSource as Visual).IsDescendantOf(expander_gyro))
                {
                    expander_gyro.IsExpanded = false;
                }
            }
            if (expander_orient.IsExpanded)
            {
                if (!(e.OriginalSource as Visual).IsDescendantOf(expander_orient))
                {
                    expander_orient.IsExpanded = false;
                }
            }
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                //get config changes - string on radio button, part name from gpparent of radiobutton
                RadioButton rb = (RadioButton)sender;
                Expander ex = FindMyElementHelper<Expander>.FindAncestor(rb);
                FindMyElementHelper<Label>.GetChildOfType(ex).Content = rb.Content;
                ex.IsExpanded = false;

                //get the selected radio button and change the selected setting. we just need to know those options between 1 and 4 (disabled is 0).
                //This works for IMU frame rates or alias PRY output
                switch (rb.GroupName)
                {
                    case "acc": acc.mode = Convert.ToInt16(rb.Tag); break;
                    case "gyro": gyro.mode = Convert.ToInt16(rb.Tag); break;
                    case "orient":
                        orient.mode = Convert.ToInt16(rb.Tag);
                        // PRY is tag 2. Any other orient tag selects quaternion output on the next
                        // DoConfig.
                        pryEnabled = orient.mode == 2;
                        break;
                }
                //if we aren't already applying the whole mask from an automatic config, do the configuration of the whole mask and (notify the parent program)
                if (!doingConfig)
                {
                    DoConfig();
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The expanded selector widens from 130 to 152 to make room for the option list. Collapsed
        /// restores the XAML width.
        /// </summary>
        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            (sender as Expander).Width = 152;
        }

        private void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            (sender as Expander).Width = 130;
        }

        #endregion
        #endregion

        #region Subclasses

        //many buttons are 1-N for modes, with a 0 as disabled.
        public class OrientConfig
        {
            /// <summary>
            /// A null or non-positive value disables the part, because the lifted comparison null
            /// &gt; 0 is false.
            /// </summary>
            public int? mode { get { return mMode; } set { mMode = value; enabled = value > 0; } }
            /// <summary>
            /// This default is used only when the constructor receives null or a negative value.
            /// </summary>
            int? mMode = 39;
            public bool enabled = true;

            public OrientConfig(int? m)
            {
                // If m is null or negative, the default mode stays and enabled stays true. Only an
                // explicit 0 disables the part.
                if (m > 0)
                    mode = m;
                else if (m == 0)
                    enabled = false;
            }
        }
        
        //many buttons are 1-N for modes, with a 0 as disabled.
        public class AccConfig
        {
            public int? mode { get { return mMode; } set { mMode = value; enabled = value > 0; } }
            int? mMode = 4;
            public bool enabled = true;

            public AccConfig(int? m)
            {
                if (m > 0)
                    mode = m;
                else if (m == 0)
                    enabled = false;
            }
        }

        //many buttons are 1-N for modes, with a 0 as disabled.
        public class GyroConfig
        {
            public int? mode { get { return mMode; } set { mMode = value; enabled = value > 0; } }
            int? mMode = 4;
            public bool enabled = true;

            public GyroConfig(int? m)
            {
                if (m > 0)
                    mode = m;
                else if (m == 0)
                    enabled = false;
            }
        }
        //many buttons are 1-N for modes, with a 0 as disabled.
        public class MagConfig
        {
            public int? mode { get { return mMode; } set { mMode = value; enabled = value > 0; } }
            int? mMode = 1;
            public bool enabled = true;

            public MagConfig(int? m)
            {
                if (m > 0)
                    mode = m;
                else if (m == 0)
                    enabled = false;
            }
        }
        #endregion
    }
}

/*
 * A WPF user control that lets the user pick a sensor's bandwidth and range from radio buttons
 * placed inside collapsible expanders. The two choices are kept as 0/1 values, seeded from two DIO
 * flags in the constructor. When the grid loads, DoConfig copies them onto the toggle buttons and
 * the expander headers. A user's pick updates the value from the button's Tag, runs DoConfig again
 * and raises ConfigChanged with the sample mode and both choices as flags.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace UIHelpersWpf.SensorConfigControls.AvantiDEMGConfigBasic
{
    /// <summary>
    /// Interaction logic for AvantiDEMGConfigBasic.xaml
    /// </summary>
    public partial class AvantiDEMGConfigBasic : UserControl
    {
        /// <summary>
        /// 0 checks the narrow button and 1 the wide one; it is reported to listeners as the flag
        /// bandwidth != 0.
        /// </summary>
        public int? bandwidth = 0;

        /// <summary>
        /// 0 checks the high button and 1 the low one; it is reported to listeners as the flag
        /// range != 0.
        /// </summary>
        public int? range = 0;

        private int mSampleMode = 0;

        /// <summary>
        /// While this is true the radio handler returns at once, so button changes make no updates
        /// and raise no events.
        /// </summary>
        public bool IsStartup = true;

        public DataTable sensorOptions = null;

        /// <summary>
        /// Set while DoConfig changes IsChecked, so the check-changed handlers this triggers
        /// neither call DoConfig again nor raise ConfigChanged.
        /// </summary>
        public bool doingConfig = false;

        public AvantiDEMGConfigBasic(int sampleMode, bool DIO_1, bool DIO_2, DataTable options)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/SensorConfigControls/AvantiDEMGConfigBasic/AvantiDEMGConfigBasic.xaml");
            // DIO_1 true gives bandwidth 1 and DIO_2 true gives range 1; the buttons are set
            // later, when Grid_Loaded calls DoConfig.
            bandwidth = DIO_1 ? 1 : 0;
            range = DIO_2 ? 1 : 0;

            mSampleMode = sampleMode;

            sensorOptions = options;

            LoadConfigTable();

        }

        public void LoadConfigTable()
        {
            // range fills D1 and bandwidth fills D0; with sample mode 3, range 1 and bandwidth 0
            // the filter is Type='17' AND SampleMode='3' AND D1='1' AND D0='0' AND EW4='1'. A null
            // value converts to 0.
            string query = "Type='17' AND SampleMode='" + mSampleMode + "' AND D1='" + Convert.ToInt32(range) + "' AND D0='" + Convert.ToInt32(bandwidth) + "' AND EW4='1'";
            DataRow[] foundRows = sensorOptions.Select(query);

            if (foundRows.Length > 0)
            {
                DataRow sensorOption = foundRows[0];
            }
        }

        public void DoConfig()
        {
            doingConfig = true;

            // Values other than 0 or 1, null included, match no case and leave the buttons as they
            // are.
            switch (bandwidth)
            {
                case 0:
                    tbtnBwNarrow.IsChecked = true;
                    expanderSelected_bandwidth.Content = tbtnBwNarrow.Content;
                    break;
                case 1:
                    tbtnBwWide.IsChecked = true;
                    expanderSelected_bandwidth.Content = tbtnBwWide.Content;
                    break;
            }

            switch (range)
            {
                case 0:
                    tbtnRangeHigh.IsChecked = true;
                    expanderSelected_range.Content = tbtnRangeHigh.Content;
                    break;
                case 1:
                    tbtnRangeLow.IsChecked = true;
                    expanderSelected_range.Content = tbtnRangeLow.Content;
                    break;
            }

            doingConfig = false;
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (IsStartup)
                return;
            RadioButton rbtnObject = (RadioButton)sender;
            // Shows the chosen option's content in the Label found in the enclosing expander, then
            // collapses that expander.
            Expander containingExpander = (Expander)FindMyElementHelper<Expander>.FindAncestor(rbtnObject);
            Label headerContainer = (Label)FindMyElementHelper<Label>.GetChildOfType(containingExpander);
            headerContainer.Content = rbtnObject.Content;
            containingExpander.IsExpanded = false;

            switch (rbtnObject.GroupName)
            {
                case "bandwidth":
                    // The Tag holds the option's number, so a Tag of "1" gives 1.
                    bandwidth = Convert.ToInt16(rbtnObject.Tag);
                    break;
                case "range":
                    range = Convert.ToInt16(rbtnObject.Tag);
                    break;

            }

            // Only a change the user made runs DoConfig and notifies listeners.
            if (!doingConfig)
            {
                DoConfig();

                if (ConfigChanged != null)
                    ConfigChanged(this, new SensorConfigs(mSampleMode, bandwidth!=0, range != 0, null, null, null));
            }
        }

        public event EventHandler ConfigChanged;

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Visual v = e.OriginalSource as Visual;

            // Each expander is checked on its own, so a click inside one open expander still
            // collapses the other.
            if (expander_bandwidth.IsExpanded && !v.IsDescendantOf(expander_bandwidth))
            {
                expander_bandwidth.IsExpanded = false;
            }

            if (expander_range.IsExpanded && !v.IsDescendantOf(expander_range))
            {
                expander_range.IsExpanded = false;
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            // Does the same as the mouse-down handler when focus moves to an element outside an
            // open expander.
            Visual v = e.OriginalSource as Visual;

            if (expander_bandwidth.IsExpanded && !v.IsDescendantOf(expander_bandwidth))
            {
                expander_bandwidth.IsExpanded = false;
            }

            if (expander_range.IsExpanded && !v.IsDescendantOf(expander_range))
            {
                expander_range.IsExpanded = false;
            }
        }
    }
}

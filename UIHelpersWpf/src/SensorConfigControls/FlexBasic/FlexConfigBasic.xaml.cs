/*
 * Shows a sensor's bandwidth and range as two groups of radio buttons, each inside an expander,
 * and turns the chosen pair into a sample mode that it reports through ConfigChanged. The
 * constructor seeds bandwidth and range from two digital line states, and Grid_Loaded then calls
 * DoConfig so the matching buttons appear checked. Clicks are ignored until the owner sets
 * IsStartup to false. DoConfig and radioButtonsCheckChanged call each other through the Checked
 * events, and doingConfig keeps that from looping.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Xceed.Wpf.Toolkit;
using System.Windows.Markup;

namespace UIHelpersWpf.SensorConfigControls.FlexBasic
{
    /// <summary>
    /// Interactions logic for FlexConfigBasic.xaml
    /// </summary>
    public partial class FlexConfigBasic : UserControl
    {


        /// <summary>
        /// Holds 0 or 1; any other value matches no case in DoConfig, so no bandwidth button gets
        /// checked.
        /// </summary>
        public int? bandwidth = 0;
        public int? range = 0;
        public DataTable sensorOptions;
        public bool IsStartup = true;
        /// <summary>
        /// While true, Checked events raised by DoConfig only update the fields and labels, and
        /// they neither re-enter DoConfig nor raise ConfigChanged.
        /// </summary>
        public bool doingConfig = false;

        /// <summary>
        /// Occurs when config changed.
        /// </summary>
        public event EventHandler ConfigChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexConfigBasic"/> class.
        /// </summary>
        /// <param name="sampleMode">The sample mode.</param>
        /// <param name="DIO_1">The bandwidth line state.</param>
        /// <param name="DIO_2">The range line state.</param>
        /// <param name="options">The sensor options table.</param>
        public FlexConfigBasic(int sampleMode, bool DIO_1, bool DIO_2, DataTable options)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/SensorConfigControls/FlexBasic/FlexConfigBasic.xaml");

            // Convert.ToInt32 of a bool gives 1 for true and 0 for false, so DIO_1 true starts the
            // control at bandwidth 1.
            this.bandwidth = Convert.ToInt32(DIO_1);
            this.range = Convert.ToInt32(DIO_2);

            mSampleMode = sampleMode;
            sensorOptions = options;


            LoadConfigTable();



        }
        private int mSampleMode;

        /// <summary>
        /// Loads the Config table.
        /// </summary>
        public void LoadConfigTable()
        {
            // For mSampleMode 2, range 1 and bandwidth 0 the filter reads Type='12' AND
            // SampleMode='2' AND D1='1' AND D0='0' AND EW4='1'; when no row matches, Select
            // returns an empty array and nothing more happens.
            string query = "Type='12' AND SampleMode='" + mSampleMode + "' AND D1='" + Convert.ToInt32(this.range) + "' AND D0='" + Convert.ToInt32(this.bandwidth) + "' AND EW4='1'" ;
            DataRow[] foundModes = sensorOptions.Select(query);
            if (foundModes.Length != 0)
            {
                DataRow row = foundModes[0];

            }
        }

        /// <summary>
        /// Dos the config.
        /// </summary>
        public void DoConfig()
        {
            // Setting IsChecked below raises Checked synchronously, which runs
            // radioButtonsCheckChanged while this flag is still set.
            doingConfig = true;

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



        /// <summary>
        /// Handles the Checked event of the bandwidth and range radio buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // IsStartup is never cleared in this class, so the owner must set it to false before
            // clicks have any effect.
            if (!IsStartup)
            {

                RadioButton radioButton = ((RadioButton)(sender));
                Expander parent = FindMyElementHelper<Expander>.FindAncestor(radioButton);

                // The selected option is shown in the first Label found inside the expander, and
                // the expander is then collapsed.
                FindMyElementHelper<Label>.GetChildOfType(parent).Content = radioButton.Content;
                parent.IsExpanded = false;


                switch (radioButton.GroupName)
                {
                    case "bandwidth":

                        // The button's Tag supplies 0 or 1, and GroupName decides whether
                        // bandwidth or range receives it.
                        bandwidth = Convert.ToInt16(radioButton.Tag);
                        break;

                    case "range":

                        range = Convert.ToInt16(radioButton.Tag);
                        break;
                }

                // On a user click doingConfig is false, so both groups are synced through DoConfig
                // and a new sample mode is worked out; on clicks that DoConfig raises itself, this
                // block is skipped.
                if (!doingConfig)
                {
                    DoConfig();

                    // The mode equals d0 plus twice d1. Wide with low (d0 and d1 both true) gives
                    // 3, narrow with low gives 2, and wide with high gives 1.
                    bool d0, d1;
                    d0 = (!(bandwidth == 0)); //FALSE=NARROW: TRUE=WIDE
                    d1 = (!(range == 0)); //FALSE=HIGH: TRUE=LOW

                    //get new SampleMode
                    if (!d0 && !d1)
                    {
                        mSampleMode = 0;
                    }
                    else if (!d0 && d1)
                    {
                        mSampleMode = 2;
                    }
                    else if (d0 && !d1)
                    {
                        mSampleMode = 1;
                    }
                    else
                    {
                        mSampleMode = 3;
                    }


                    if (ConfigChanged != null)
                    {
                        // The event carries the new mode and both line states; the remaining
                        // fields stay null.
                        ConfigChanged(this, new SensorConfigs(mSampleMode, d0, d1, null,null,null));
                    }
                }
              
                return;
            }
        }

        #region event handlers

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collapses any open expander when a click lands outside it, so a list closes as soon
            // as the user clicks elsewhere.
            var visual = e.OriginalSource as Visual;
            if (this.expander_bandwidth.IsExpanded && !visual.IsDescendantOf(this.expander_bandwidth))
            {
                this.expander_bandwidth.IsExpanded = false;
            }
            if (this.expander_range.IsExpanded && !visual.IsDescendantOf(this.expander_range))
            {
                this.expander_range.IsExpanded = false;
            }
        }
        /// <summary>
        /// Runs once the named elements exist, so the states set in the constructor show as checked
        /// buttons and labels.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        /// <summary>
        /// Uses the same rule as the mouse handler, so focus moving outside an open expander also
        /// collapses it.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            var visual = e.OriginalSource as Visual;

            if (this.expander_bandwidth.IsExpanded && !visual.IsDescendantOf(this.expander_bandwidth))
            {
                this.expander_bandwidth.IsExpanded = false;

            }
            if (this.expander_range.IsExpanded && !visual.IsDescendantOf(this.expander_range))
            {
                this.expander_range.IsExpanded = false;

            }
        }
        #endregion
    }
}

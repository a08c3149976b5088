/*
 * Holds three EMG settings as integers (bandwidth, range, aux) and keeps radio buttons inside
 * expanders in step with them. DoConfig pushes the fields onto the buttons.
 * radioButtonsCheckChanged reads a clicked button's Tag back into the matching field, shows the
 * button's text on its expander's label, re-runs DoConfig and raises ConfigChanged. While DoConfig
 * is checking buttons, the doingConfig flag stops that handler from re-entering DoConfig or
 * raising the event. A preview mouse handler folds away any open expander the user clicks outside
 * of.
 */
namespace WPFControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class EmgConfig : Grid
    {
        //Data
        public int bandwidth;
        public int range;
        public int aux;

        /// <summary>
        /// True only while DoConfig runs; radioButtonsCheckChanged reads it to tell programmatic
        /// checks from user clicks.
        /// </summary>
        public bool doingConfig;

        /// <summary>
        /// Stays true until InitializeComponent has finished, so check events raised while the
        /// markup builds the buttons are ignored.
        /// </summary>
        bool IsStartup = true;

        //UI Elements

        public event EventHandler ConfigChanged;


        // **************************** Public Members ****************************

        public EmgConfig(int b, int r, int a)
        {
            this.InitializeComponent();

            bandwidth = b;
            range = r;
            aux = a;

            IsStartup = false;
        }

        public void DoConfig()
        {

            doingConfig = true;

            //check the right RadioButtons
            switch (bandwidth)
            {
                case 0:
                    tbtnBwNarrow.IsChecked = true;
                    tbtnAuxDataAll.IsEnabled = true;
                    break;

                // Wide bandwidth rules out the all-sensors aux choice: if All was checked, Acc is
                // checked instead and All is greyed out.
                case 1:
                    tbtnBwWide.IsChecked = true;
                    if (tbtnAuxDataAll.IsChecked == true)
                        tbtnAuxDataAcc.IsChecked = true;
                    tbtnAuxDataAll.IsEnabled = false;
                    break;
            }

            switch (range)
            {
                case 0:
                    tbtnRangeLow.IsChecked = true;
                    break;
                case 1:
                    tbtnRangeHigh.IsChecked = true;
                    break;
            }

            switch (aux)
            {
                case 0:
                    tbtnAuxDataAcc.IsChecked = true;
                    break;
                case 1:
                    tbtnAuxDataGyro.IsChecked = true;
                    break;
                case 2:
                    tbtnAuxDataAll.IsChecked = true;
                    break;
            }

            doingConfig = false;
        }

        public void radioButtonsCheckChanged(object sender, EventArgs e)
        {
            if (IsStartup == false)
            {
                RadioButton rb = (RadioButton) sender;
                Expander myParent = WPFControls.FindMyElementHelper<Expander>.FindAncestor(rb);
                Label expanderLabel = WPFControls.FindMyElementHelper<Label>.GetChildOfType(myParent);

                // Shows the chosen option on the expander header's label and closes the expander
                // found above the button.
                expanderLabel.Content = rb.Content;
                myParent.IsExpanded = false;

                //set the right thing
                switch (rb.GroupName)
                {
                    case "bandwidth":
                        // Tag holds the option's number, so a Tag of "1" in the bandwidth group
                        // sets bandwidth to 1, the Wide button.
                        bandwidth = Convert.ToInt16(rb.Tag);
                        break;
                    case "range":
                        range = Convert.ToInt16(rb.Tag);
                        break;
                    case "aux":
                        aux = Convert.ToInt16(rb.Tag);
                        break;
                }

                // Re-running DoConfig applies knock-on rules, such as disabling All when Wide is
                // picked, before listeners are told.
                if (!doingConfig)
                {
                    DoConfig();
                    ConfigChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public void SetYScales(double min, double max)
        {
            tbYMin.Text = min.ToString();
            tbYMax.Text = max.ToString();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //collapse expanders
            Visual v = e.OriginalSource as Visual;

            // The preview event fires before child controls handle the click, so each open
            // expander that does not contain the clicked element is collapsed.
            if (expander_bandwidth.IsExpanded && !v.IsDescendantOf(expander_bandwidth))
            {
                expander_bandwidth.IsExpanded = false;
            }
            if (expander_range.IsExpanded && !v.IsDescendantOf(expander_range))
            {
                expander_range.IsExpanded = false;
            }
            if (expander_auxdata.IsExpanded && !v.IsDescendantOf(expander_auxdata))
            {
                expander_auxdata.IsExpanded = false;
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }
    }
}

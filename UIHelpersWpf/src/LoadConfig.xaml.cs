/*
 * Holds a gain code, shows it as one of three radio buttons in an expander, and raises
 * ConfigChanged when the user picks a gain and ScalesChanged when a Y-axis text box loses focus.
 * The Loaded handler calls DoConfig to check the button for the stored code. Selecting a button
 * copies its content to the expander's label, collapses the expander and stores the button's Tag
 * as the new code. Y limits appear in the text boxes multiplied by 1000 and are divided by 1000
 * again when read back.
 */
using ExtensionClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.IO.Ports;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for LoadConfig.xaml
    /// </summary>
    public partial class LoadConfig : UserControl
    {
        public int sensorType;
        public Nullable<int> gain = 0;
        public bool doingConfig = false;
        public event EventHandler ConfigChanged;
        public event EventHandler ScalesChanged;

        /// <summary>
        /// Stays true until the constructor ends, so earlier check-change events return at once.
        /// </summary>
        private Boolean IsStartup = true;

        public double YMin;
        public double YMax;

        public LoadConfig(Nullable<int> g, int sType)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/LoadConfig.xaml");
            gain = g;
            sensorType = sType;
            IsStartup = false;
        }

        // Configure the control based on the private variables of object
        // Is is not known if the given combobox will be available to the user (e.g., disabled entirely, etc.)
        public void DoConfig()
        {
            doingConfig = true;
            if (gain != null)
            {
                // The codes do not follow button order: 2 checks tbtnGain500, 0 checks
                // tbtnGain1000 and 1 checks tbtnGain2000; any other value checks none.
                switch (gain)
                {
                    case 2:
                        tbtnGain500.IsChecked = true;
                        break;
                    case 0:
                        tbtnGain1000.IsChecked = true;
                        break;
                    case 1:
                        tbtnGain2000.IsChecked = true;
                        break;
                }
            }
            doingConfig = false;
        }

        public void SetYScales(double min, double max)
        {
            YMin = min; YMax = max;
            // Shown scaled by 1000, so max 0.25 displays as 250.
            tbYMin.Text = (min * 1000).ToString();
            tbYMax.Text = (max * 1000).ToString();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Visual originalSource = e.OriginalSource as Visual;

            // The open gain expander collapses when a click lands outside it.
            if (expander_gain.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_gain)) expander_gain.IsExpanded = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Visual originalSource = e.OriginalSource as Visual;

            // Applies the same collapse rule when focus leaves an element outside the expander.
            if (expander_gain.IsExpanded)
                if (!originalSource.IsDescendantOf(expander_gain)) expander_gain.IsExpanded = false;
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (IsStartup) { return; }
            var thce = (RadioButton)sender;
            var thp = FindMyElementHelper<Expander>.FindAncestor(thce);
            var boxContent = FindMyElementHelper<Label>.GetChildOfType(thp);
            // The expander's label shows the chosen button's own content, so the collapsed
            // expander names the current gain.
            boxContent.Content = thce.Content;
            thp.IsExpanded = false;
            switch (thce.GroupName)
            {
                case "gain":
                    // The Tag holds the gain code, for example 2 for the button tbtnGain500.
                    gain = Convert.ToInt16(thce.Tag);
                    break;
            }

            // Outside DoConfig, re-sync the buttons before telling listeners.
            if (doingConfig == false)
            {
                DoConfig();
                ConfigChanged?.Invoke(this, new EventArgs());
            }
        }

        private void tbRange_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text that does not parse leaves the value at 0. The value is converted from
            // millivolts back to volts.
            Double.TryParse(tbYMin.Text, out YMin);
            Double.TryParse(tbYMax.Text, out YMax);
            // A box reading 250 gives 0.25, the value SetYScales was given for that text.
            YMin /= 1000;
            YMax /= 1000;
            ScalesChanged?.Invoke(this, new EventArgs());
        }

    }
}

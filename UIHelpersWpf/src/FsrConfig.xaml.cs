/*
 * Holds a rate choice and bandwidth and channel codes, mirrors the rate onto five radio buttons,
 * and raises ConfigChanged when the user picks a rate or bandwidth. Rate buttons can be enabled
 * one at a time with SetupRateButtons or all together with ToggleAllRateButtons. The Loaded
 * handler calls DoConfig to check the button matching the stored rate. ScalesChanged is raised
 * when a range text box loses focus, while YMin and YMax keep the values last passed to
 * SetYScales.
 */
using ExtensionClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.IO.Ports;

namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for FsrConfig.xaml
    /// </summary>
    public partial class FsrConfig : UserControl
    {
        public int type;
        public int sensorType;
        /// <summary>
        /// Rate code matched in DoConfig against 296, 370, 519, 1111 and 1926.
        /// </summary>
        public Nullable<int> rate = 0;
        public Nullable<int> bandwidth = 0;
        public Nullable<int> chans = 0;
        /// <summary>
        /// Set while DoConfig checks a button, so the handler then only stores the value and raises
        /// nothing.
        /// </summary>
        public bool doingConfig = false;
        public event EventHandler ConfigChanged;
        public event EventHandler ScalesChanged;

        /// <summary>
        /// Stays true until the constructor ends, so earlier check-change events return without
        /// storing anything.
        /// </summary>
        private Boolean IsStartup = true;
        public double YMin;
        public double YMax;

        public FsrConfig(Nullable<int> ra, Nullable<int> b, Nullable<int> c, int sType)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/FsrConfig.xaml");
            rate = ra;
            bandwidth = b;
            chans = c;
            sensorType = sType;
            IsStartup = false;
        }

        // Disables and graphically inhibits access to the rate settings if active streaming
        public void ToggleAllRateButtons(Boolean enabled)
        {
            tbtnRate296.IsEnabled = tbtnRate370.IsEnabled = tbtnRate519.IsEnabled = tbtnRate1111.IsEnabled = tbtnRate1926.IsEnabled = enabled;
        }

        // Set up the rate buttons based on what the particular station is capable of
        // Not all buttons need be enabled
        public void SetupRateButtons(int rate, Boolean enabled)
        {
            // A rate the control has no button for changes nothing.
            switch (rate)
            {
                case 296:
                    tbtnRate296.IsEnabled = enabled;
                    break;
                case 370:
                    tbtnRate370.IsEnabled = enabled;
                    break;
                case 519:
                    tbtnRate519.IsEnabled = enabled;
                    break;
                case 1111:
                    tbtnRate1111.IsEnabled = enabled;
                    break;
                case 1926:
                    tbtnRate1926.IsEnabled = enabled;
                    break;
            }
        }

        // Configure the control based on the private variables of object
        // Is is not known if the given combobox will be available to the user (e.g., disabled entirely, etc.)
        public void DoConfig()
        {
            doingConfig = true;
            if (rate != null)
            {
                // Only the rate is reflected on screen; a null or unmatched rate leaves the
                // current check in place.
                switch (rate)
                {
                    case 296:
                        tbtnRate296.IsChecked = true;
                        break;
                    case 370:
                        tbtnRate370.IsChecked = true;
                        break;
                    case 519:
                        tbtnRate519.IsChecked = true;
                        break;
                    case 1111:
                        tbtnRate1111.IsChecked = true;
                        break;
                    case 1926:
                        tbtnRate1926.IsChecked = true;
                        break;
                }
            }
            doingConfig = false;
        }

        public void SetYScales(double min, double max)
        {
            // Only stores the limits; no text box is updated.
            YMin = min; YMax = max;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DoConfig();
        }

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (IsStartup) { return; }
            var thce = (RadioButton)sender;
            switch (thce.GroupName)
            {
                case "rate":
                    // The button's Tag, such as 519, becomes the rate code.
                    rate = Convert.ToInt16(thce.Tag);
                    break;
                case "bandwidth":
                    bandwidth = Convert.ToInt16(thce.Tag);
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
            // Listeners see YMin and YMax as they were, since nothing is read from the text boxes
            // here.
            ScalesChanged?.Invoke(this, new EventArgs());
        }

    }
}

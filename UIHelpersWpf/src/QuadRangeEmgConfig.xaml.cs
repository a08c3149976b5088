using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;


namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for QuadRangeEmgConfig.xaml
    /// </summary>
    public partial class QuadRangeEmgConfig : BaseConfigClass
    {
        /// <summary>
        /// Colors, one per channel.
        /// </summary>
        public System.Windows.Media.Color[] chanColors;
        /// <summary>
        /// Four slots. Slot 0 holds the EMG limits and slot 1 the accelerometer limits, as
        /// SetScales and the LostFocus handlers use them. The values are in stored units, not the
        /// units shown in the text boxes.
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;
        /// <summary>
        /// While true, radioButtonsCheckChanged ignores checks, so radio buttons set from code
        /// raise no ConfigChanged or ScalesChanged.
        /// </summary>
        public bool IsStartup = true;
        /// <summary>
        /// Indicates which settings are active
        /// </summary>
        public QuadRangeEmgConfig(int sampleMode,bool DIO_0, bool DIO_1, bool DIO_2, string[] chanNames, string[] units, System.Windows.Media.Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            // Intializations
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/QuadRangeEmgConfig.xaml");
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            yMaxs = new double[4];
            yMins = new double[4];

            for (int i = 0; i < 4; i++)
            {
                yMaxs[i] = 0;
                yMins[i] = 0;
            }

            // The basic view hides only the scale text boxes. The yMins and yMaxs arrays are still
            // kept and still reported.
            if (isBasic)
            {
                emgInfoGrid.Visibility = System.Windows.Visibility.Collapsed;
                accInfoGrid.Visibility = System.Windows.Visibility.Collapsed;
            }

            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates,actives,isBasic);
        }

        /// <summary>
        /// Puts the UI in a state to reflect the DIO modes
        /// </summary>
        public void DoConfig()
        {
            // mDIO_0 gives bit 0 and mDIO_1 gives bit 1, so the mode is 0 to 3. For example, DIO_0
            // false and DIO_1 true gives 2, which checks tbtnAccRange2. mDIO_2 plays no part.
            // radioButtonsCheckChanged uses the reverse of this mapping.
            int diomode = (mDIO_0 ? 1 : 0) + (mDIO_1 ? 2 : 0);
            switch (diomode)
            {
                case 0:
                    ToggleRadioButton(tbtnAccRange0, true);
                    return;
                case 1:
                    ToggleRadioButton(tbtnAccRange1, true);
                    return;
                case 2:
                    ToggleRadioButton(tbtnAccRange2, true);
                    return;
                case 3:
                    ToggleRadioButton(tbtnAccRange3, true);
                    return;
            }
        }


        private int mSampleMode;
        /// <summary>
        /// Property for the current sampling mode
        /// </summary>
        public int SamplingMode
        {
            set
            {
                mSampleMode = value;
            }
            get
            {
                return mSampleMode;
            }
        }

        /// <summary>
        /// Internal property for the first DIO
        /// </summary>
        private bool mDIO_0;
        /// <summary>
        /// The name is numbered one higher than its field: dio_1 wraps mDIO_0.
        /// </summary>
        public bool dio_1
        {
            set
            {
                mDIO_0 = value;
            }
            get
            {
                return mDIO_0;
            }
        }

        /// <summary>
        /// Internal property for the second DIO
        /// </summary>
        private bool mDIO_1;
        /// <summary>
        /// dio_2 wraps mDIO_1.
        /// </summary>
        public bool dio_2
        {
            set
            {
                mDIO_1 = value;
            }
            get
            {
                return mDIO_1;
            }
        }

        /// <summary>
        /// Internal property for the third DIO
        /// </summary>
        private bool mDIO_2;
        /// <summary>
        /// dio_3 wraps mDIO_2.
        /// </summary>
        public bool dio_3
        {
            set
            {
                mDIO_2 = value;
            }
            get
            {
                return mDIO_2;
            }
        }

        /// <summary>
        /// Event for when this config changes
        /// </summary>
        public override event EventHandler ConfigChanged;

        /// <summary>
        /// Event for when one of the radio boxes are pressed to determine which setting to select
        /// </summary>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
            {
                // Determines which was check/selected and using the radio button tag
                // determine the new configuration
                var button = (System.Windows.Controls.RadioButton)sender;
                // Every range button sits inside expander_acc, so this finds that expander and
                // collapses it once a choice is made.
                var expander = FindMyElementHelper<Expander>.FindAncestor(button);
                expanderSelected_acc.Content = button.Content;
                expander.IsExpanded = false;
                // The Tag holds the strings "0" to "3" from the XAML. A Tag outside 0 to 3 hits
                // the default case and leaves both DIO flags as they were.
                mSampleMode = System.Convert.ToInt16(button.Tag);
                // This is the reverse of DoConfig: bit 0 of the mode sets mDIO_0 and bit 1 sets
                // mDIO_1. mDIO_2 is passed on unchanged.
                switch (mSampleMode)
                {
                    case 0:
                        mDIO_0 = false;
                        mDIO_1 = false;
                        break;
                    case 1:
                        mDIO_0 = true;
                        mDIO_1 = false;
                        break;
                    case 2:
                        mDIO_0 = false;
                        mDIO_1 = true;
                        break;
                    case 3:
                        mDIO_0 = true;
                        mDIO_1 = true;
                        break;
                    default:
                        break;
                }

                // Raise event
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, null, false));

                // Need to set scales here since parent may just resize scales
                ScalesChanged?.Invoke(this, new ScaleConfigs(yMins,yMaxs));
            }
        }

        /// <summary>
        /// Stores the y scale values and shows them in the text boxes
        /// </summary>
        public override void SetScales(double min, double max, int index,string units)
        {
            // The index must be 0 to 3, or the array throws. Only slots 0 and 1 have text boxes.
            yMaxs[index] = max;
            yMins[index] = min;

            // Always assume independanct scaling which requires us
            // to hardcode the numbers below
            tbYMin.Text = (yMins[0] * 1000).ToString();
            tbYMax.Text = (yMaxs[0] * 1000).ToString();
            tbAccYMin.Text = yMins[1].ToString();
            tbAccYMax.Text = yMaxs[1].ToString();
        }

        /// <summary>
        /// Initiates a toggling of the radio buttons
        /// </summary>
        public void ToggleRadioButton(RadioButton rb, bool state)
        {
            // Setting IsChecked to true fires Checked. That reaches radioButtonsCheckChanged,
            // which does nothing while IsStartup is true.
            rb.IsChecked = state;
            expanderSelected_acc.Content = rb.Content;
        }

        /// <summary>
        /// Property for when the scales change
        /// </summary>
        public override event EventHandler ScalesChanged;

        
        /// <summary>
        /// Tries to synch the text box values for y axes scale for emg channels
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmgYMinLostFocus(object sender, RoutedEventArgs e)
        {
            // Parsing follows the current culture, as ToString does, so the decimal separator
            // matches the locale both ways.
            try
            {
                // The text box shows the stored value scaled by 1000
                yMins[0] = System.Convert.ToDouble(tbYMin.Text) / 1000;

            }
            catch (Exception)
            {
                // If the text does not parse, focus goes back to the box and the last good value
                // is shown again. No event is raised, so the parent never sees a half-typed value.
                tbYMin.Focus();
                tbYMin.Text = (yMins[0] * 1000).ToString();
                return;
            }

            // Sends both full arrays, so the parent gets all channels even though only one
            // changed.
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        /// <summary>
        /// Tries to synch the text box values for y axes scale for emg channels
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmgYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The text box shows the stored value scaled by 1000
                yMaxs[0] = System.Convert.ToDouble(tbYMax.Text) / 1000;
            }
            catch (Exception)
            {
                tbYMax.Focus();
                tbYMax.Text = (yMaxs[0] * 1000).ToString();
                return;
            }

            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }


        private void AccYMinLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Accelerometer limits are entered as they are, without the factor of 1000 used
                // for EMG.
                yMins[1] = System.Convert.ToDouble(tbAccYMin.Text);

            }
            catch (Exception)
            {
                tbAccYMin.Focus();
                tbAccYMin.Text = yMins[1].ToString();
                return;
            }

            ScalesChanged?.Invoke(this,new ScaleConfigs(yMins,yMaxs));

        }

        private void AccYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMaxs[1] = System.Convert.ToDouble(tbAccYMax.Text);

            }
            catch (Exception)
            {
                tbAccYMax.Focus();
                tbAccYMax.Text = yMaxs[1].ToString();
                return;
            }

            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));

        }
    }
}

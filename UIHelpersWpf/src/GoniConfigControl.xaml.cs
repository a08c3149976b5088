/*
 * Runs the goniometer configuration panel: gain radio buttons in an expander, two text boxes for a
 * Y range, and the channel grid filled by the base class. The constructor stores the sample mode,
 * and DoConfig then checks the matching button. After IsStartup is cleared, a button change
 * updates the mode and raises ConfigChanged. The text boxes show and edit slot 1 of yMins/yMaxs,
 * and each accepted edit raises ScalesChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for GoniConfigControl.xaml
    /// </summary>
    public partial class GoniConfigControl : BaseConfigClass
    {
        private int mSampleMode;
        public double[] yMins;
        public double[] yMaxs;
        public bool IsStartup = true;


        public GoniConfigControl(int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/GoniConfigControl.xaml");
            mSampleMode = sampleMode;
            yMaxs = new double[4];
            yMins = new double[4];
            // Every slot starts at 0 until SetScales or a text-box edit changes it.
            for (int i = 0; i < 4; i++)
            {
                yMaxs[i] = 0;
                yMins[i] = 0;
            }
            if (isBasic)
                goniInfoGrid.Visibility = Visibility.Hidden;
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        public void DoConfig()
        {
            // Mode 2 selects tbtnGoniGain0, mode 0 selects tbtnGoniGain1 and mode 1 selects
            // tbtnGoniGain2. Any other mode leaves every button as it is.
            switch (mSampleMode)
            {
                case 2:
                    ToggleRadioButton(tbtnGoniGain0, true);
                    break;

                case 0:
                    ToggleRadioButton(tbtnGoniGain1, true);
                    break;

                case 1:
                    ToggleRadioButton(tbtnGoniGain2, true);
                    break;

                default:
                    break;
            }
        }

        public int SamplingMode
        {
            get
            {
                return mSampleMode;
            }

            set
            {
                mSampleMode = value;
            }
        }

        public override event EventHandler ConfigChanged;
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // While IsStartup is true this handler does nothing and raises no ConfigChanged.
            if (IsStartup == false)
            {
                RadioButton tbtn = (RadioButton)sender;
                Expander ex = FindMyElementHelper<Expander>.FindAncestor(tbtn);
                expanderSelected_goni.Content = tbtn.Content;
                ex.IsExpanded = false;
                // The button's Tag holds the mode number. For example, a Tag of "2" sets mode 2,
                // which DoConfig maps back to tbtnGoniGain0.
                mSampleMode = Convert.ToInt16(tbtn.Tag);

                // Only the sampling mode varies here, and the other arguments are constants.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, false, false, false, null, false));
            }
        }


        /// <summary>
        /// Any index from 0 to 3 is stored, but the text boxes always show slot 1. So SetScales(0,
        /// 10, 0, units) changes no visible number, while the unit labels still update.
        /// </summary>
        public override void SetScales(double min, double max, int index, string units)
        {
            yMaxs[index] = max;
            yMins[index] = min;
            tbAccYMin.Text = yMins[1].ToString();
            tbAccYMax.Text = yMaxs[1].ToString();
            minUnits.Content = units;
            maxUnits.Content = units;

        }

        public void ToggleRadioButton(RadioButton rb, bool state)
        {
            rb.IsChecked = state;
            expanderSelected_goni.Content = rb.Content;
        }

        public override event EventHandler ScalesChanged;

        private void AccYMinLostFocus(object sender, RoutedEventArgs e)
        {
            // If the text is not a number, such as "abc", focus returns to the box, the last
            // stored value is put back and no event is raised.
            try
            {
                yMins[1] = Convert.ToDouble(tbAccYMin.Text);
            }
            catch (Exception)
            {
                tbAccYMin.Focus();
                tbAccYMin.Text = yMins[1].ToString();
                return;
            }
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void AccYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMaxs[1] = Convert.ToDouble(tbAccYMax.Text);
            }
            catch (Exception)
            {
                tbAccYMax.Focus();
                tbAccYMax.Text = yMaxs[1].ToString();
                return;
            }
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        /// <summary>
        /// Changes only the unit labels and leaves the stored range as it is.
        /// </summary>
        public void UpdateUnits(string units)
        {
            minUnits.Content = units;
            maxUnits.Content = units;
        }
    }
}

/*
 * Runs the load-cell configuration panel: gain radio buttons in an expander, two text boxes for a
 * Y range, and the base class's channel grid. The constructor stores the sample mode, DoConfig
 * checks the matching button, and after IsStartup is cleared a button change updates the mode and
 * raises ConfigChanged. Unlike the goniometer panel, the text boxes here show and edit slot 0 of
 * yMins/yMaxs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace UIHelpersWpf
{
    /// <summary>
    /// Interaction logic for LoadCellConfig.xaml
    /// </summary>
    public partial class LoadCellConfig : BaseConfigClass
    {
        private int mSampleMode;
        public int mChanCount = 1;
        public double[] yMins;
        public double[] yMaxs;
        public bool IsStartup = true;


        public LoadCellConfig(int sampleMode, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            this.LoadViewFromUri("/UIHelpersWpf;component/LoadCellConfig.xaml");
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
                loadCellInfoGrid.Visibility = System.Windows.Visibility.Hidden;
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        public void DoConfig()
        {
            // Mode 2 selects tbtnLcGain0, mode 0 selects tbtnLcGain1 and mode 1 selects
            // tbtnLcGain2. Other modes leave the buttons unchanged.
            switch (mSampleMode)
            {
                case 2:
                    ToggleRadioButton(tbtnLcGain0, true);
                    break;

                case 0:
                    ToggleRadioButton(tbtnLcGain1, true);
                    break;

                case 1:
                    ToggleRadioButton(tbtnLcGain2, true);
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
            // While IsStartup is true nothing here runs, so no ConfigChanged is raised.
            if (IsStartup == false)
            {
                RadioButton tbtn = (RadioButton)sender;
                Expander ex = FindMyElementHelper<Expander>.FindAncestor(tbtn);
                expanderSelected_lc.Content = tbtn.Content;
                ex.IsExpanded = false;
                // Reads the new mode from the button's Tag, so a Tag of "1" gives mode 1.
                mSampleMode = Convert.ToInt16(tbtn.Tag);

                // Only the sampling mode varies, and the other arguments are constants.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, false, false, false, null, false));
            }
        }

        public override void SetScales(double min, double max, int index, string units)
        {
            yMaxs[index] = max;
            yMins[index] = min;
            // The text boxes always reflect slot 0. So SetScales(0, 10, 2, units) stores slot 2
            // and changes only the unit labels on screen.
            tbAccYMin.Text = yMins[0].ToString();
            tbAccYMax.Text = yMaxs[0].ToString();
            minUnits.Content = units;
            maxUnits.Content = units;

        }

        public void ToggleRadioButton(RadioButton rb, bool state)
        {
            rb.IsChecked = state;
            expanderSelected_lc.Content = rb.Content;
        }

        public override event EventHandler ScalesChanged;

        private void AccYMinLostFocus(object sender, RoutedEventArgs e)
        {
            // On text that does not parse, the box regains focus, shows the previous slot-0 value
            // again and raises no event.
            try
            {
                yMins[0] = Convert.ToDouble(tbAccYMin.Text);
            }
            catch (Exception)
            {
                tbAccYMin.Focus();
                tbAccYMin.Text = yMins[0].ToString();
                return;
            }
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void AccYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            // A parsed value is stored without comparing it with the minimum, and then
            // ScalesChanged carries both arrays.
            try
            {
                yMaxs[0] = Convert.ToDouble(tbAccYMax.Text);
            }
            catch (Exception)
            {
                tbAccYMax.Focus();
                tbAccYMax.Text = yMaxs[0].ToString();
                return;
            }
            ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

    }
}

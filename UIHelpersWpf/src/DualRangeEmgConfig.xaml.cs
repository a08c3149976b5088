/*
 * Builds a sensor configuration panel that has an accelerometer range chosen by radio buttons and
 * editable y-axis scales for an EMG channel (index 0, shown multiplied by 1000) and an
 * accelerometer channel (index 1). The constructor finds its starting row in the options table
 * from sensor type, sample mode and D1. A radio button choice sets acc and calls SaveConfig, which
 * finds the row again by A and type and raises ConfigChanged. Scale edits and SaveConfig raise
 * ScalesChanged with the shared yMins and yMaxs arrays.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UIHelpersWpf
{
    public partial class DualRangeEmgConfig : BaseConfigClass
    {
        public bool IsStartup = true;
        private int mSensorType;
        public DataTable sensorOptions;
        private int mSampleMode;
        private bool mDIO_1;
        /// <summary>
        /// Four slots per array; the text boxes show index 0 (EMG) and index 1 (accelerometer), and
        /// the other two slots are only stored.
        /// </summary>
        public double[] yMins;
        public double[] yMaxs;
        private string modeDesc;

        /// <summary>
        /// Accelerometer choice, taken from a button Tag (1 or 2) or from the table's A column; it
        /// is null when that column holds the text "null".
        /// </summary>
        private int? acc;

        public DualRangeEmgConfig(int type, int sampleMode, bool DIO_1, DataTable options, string[] chanNames, string[] units, Color[] colors, string[] rates, bool[] actives, bool isBasic)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/DualRangeEmgConfig.xaml");
            mSensorType = type;
            mSampleMode = sampleMode;
            mDIO_1 = DIO_1;
            sensorOptions = options;

            yMaxs = new double[4];
            yMins = new double[4];
            // Sets acc and modeDesc from the first row that matches the constructor's type, sample
            // mode and D1; with no match both stay null.
            LoadConfigTable();

            for (int i = 0; i < 4; i++)
            {
                yMaxs[i] = 0d;
                yMins[i] = 0d;
            }

            if (isBasic)
            {
                emgInfoGrid.Visibility = Visibility.Collapsed;
                accInfoGrid.Visibility = Visibility.Collapsed;
            }
            // Points the base class's channel list at this view's grid before the channel info is
            // filled in.
            channelList = chanInfoGrid;
            UpdateChanInfo(chanNames, units, colors, rates, actives, isBasic);
        }

        public void DoConfig()
        {
            // D1 false checks the range-0 button and D1 true checks the range-1 button, and the
            // chosen button's text is copied into the expander header.
            switch (mDIO_1 ? 1 : 0)
            {
                case 0:
                    ToggleRadioButton(tbtnAccRange0, true);
                    break;
                case 1:
                    ToggleRadioButton(tbtnAccRange1, true);
                    break;
            }
        }

        public int SamplingMode { get { return mSampleMode; } set { mSampleMode = value; } }

        public override event EventHandler ConfigChanged;

        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // Changes made while IsStartup is true are ignored, so nothing is saved or raised.
            if (!IsStartup)
            {
                RadioButton button = (RadioButton)sender;
                Expander expander = FindMyElementHelper<Expander>.FindAncestor(button);
                expanderSelected_acc.Content = button.Content;
                expander.IsExpanded = false;

                acc = Convert.ToInt16(button.Tag);

                // Tag 1 maps to sample mode 0 with D1 off, and tag 2 maps to mode 2 with D1 on;
                // any other tag leaves both as they were, and SaveConfig then overwrites them from
                // the table if a row matches.
                switch (acc)
                {
                    case 1:
                        mSampleMode = 0;
                        mDIO_1 = false;
                        break;
                    case 2:
                        mSampleMode = 2;
                        mDIO_1 = true;
                        break;
                }
                SaveConfig();
            }
        }

        public void LoadConfigTable()
        {
            // Every column is compared as a quoted string and D1 becomes 0 or 1, so type 5, mode 0
            // and D1 false give Type='5' AND SampleMode='0' AND D1='0' AND EW4='1'.
            string cmd = "Type='" + mSensorType + "' AND SampleMode='" + mSampleMode +
                         "' AND D1='" + Convert.ToInt32(mDIO_1) + "' AND EW4='1'";

            DataRow[] rows = sensorOptions.Select(cmd);
            if (rows.Count() > 0)
            {
                DataRow row = rows[0];

                acc = row["A"].ToString() == "null" ? (int?)null : Convert.ToInt16(row["A"]);
                modeDesc = row["Mode"].ToString();
            }
        }

        public void SaveConfig()
        {
            // The row is found by acc rather than by mode, so the table supplies the sample mode,
            // D1 and mode text for the chosen range.
            string cmd = "EW4='1' AND " +
                          "A='" + acc + "' AND Type='" + mSensorType + "'";

            DataRow[] rows = sensorOptions.Select(cmd);
            if (rows.Count() > 0)
            {
                DataRow row = rows[0];

                mSampleMode = Convert.ToInt16(row["SampleMode"]);
                mDIO_1 = row["D1"].ToString() == "1";
                modeDesc = row["Mode"].ToString();
                // Raised only when a row matches; only the sample mode and D1 are passed, and the
                // other arguments are null.
                this.ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, null, mDIO_1, null, null, null));
            }
            // Raised whether or not a row matched.
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));

        }

        #region BaseConfig implementation
        public override void SetScales(double min, double max, int index, string units)
        {
            // An index outside 0 to 3 throws IndexOutOfRangeException.
            yMaxs[index] = max;
            yMins[index] = min;
            // The boxes show indices 0 and 1 whatever index was set; EMG values are shown times
            // 1000, so a max of 0.005 appears as 5.
            tbYMin.Text = (yMins[0] * 1000).ToString();
            tbYMax.Text = (yMaxs[0] * 1000).ToString();
            tbAccYMin.Text = yMins[1].ToString();
            tbAccYMax.Text = yMaxs[1].ToString();
        }

        public void ToggleRadioButton(RadioButton rb, bool state)
        {
            rb.IsChecked = state;
            expanderSelected_acc.Content = rb.Content;
        }
        #endregion BaseConfig implementation

        /// <summary>
        /// This occurs when the min or max scale value has changed.
        /// </summary>
        public override event EventHandler ScalesChanged;

        private void EmgYMinLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The typed value is divided by 1000, so entering 5 stores 0.005; text that does
                // not parse puts focus back in the box, restores the previous value and raises
                // nothing.
                yMins[0] = Convert.ToDouble(tbYMin.Text) / 1000;
            }
            catch (Exception)
            {
                this.tbYMin.Focus();
                this.tbYMin.Text = (yMins[0] * 1000).ToString();
                return;
            }
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void EmgYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMaxs[0] = Convert.ToDouble(tbYMax.Text) / 1000;
            }
            catch (Exception)
            {
                this.tbYMax.Focus();
                this.tbYMax.Text = (yMaxs[0] * 1000).ToString();
                return;
            }
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void AccYMinLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The accelerometer scale is stored as typed, with no factor of 1000; a parse
                // failure restores the old value and raises nothing.
                yMins[1] = Convert.ToDouble(tbAccYMin.Text);
            }
            catch (Exception)
            {
                this.tbAccYMin.Focus();
                this.tbAccYMin.Text = yMins[1].ToString();
                return;
            }
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }

        private void AccYMaxLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                yMaxs[1] = Convert.ToDouble(tbAccYMax.Text);
            }
            catch (Exception)
            {
                this.tbAccYMax.Focus();
                this.tbAccYMax.Text = yMaxs[1].ToString();
                return;
            }
            this.ScalesChanged?.Invoke(this, new ScaleConfigs(yMins, yMaxs));
        }
    }
}

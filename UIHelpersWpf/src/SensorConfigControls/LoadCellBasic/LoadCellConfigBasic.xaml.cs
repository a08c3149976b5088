using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Xceed.Wpf.Toolkit;
using System.Windows.Markup;

namespace UIHelpersWpf.SensorConfigControls.LoadCellBasic
{
    /// <summary>
    /// Interaction logic for LoadCellConfigBasic.xaml
    /// </summary>
    public partial class LoadCellConfigBasic : UserControl
    {


        /// <summary>
        /// Holds the gain as the sample mode taken from the selected button's Tag.
        /// </summary>
        private int mSampleMode;

        public bool IsStartup = true;
        /// <summary>
        /// Gets or sets SamplingMode
        /// </summary>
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

        /// <summary>
        /// Occurs when config changed.
        /// </summary>
        public event EventHandler ConfigChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadCellConfigBasic"/> class.
        /// </summary>
        /// <param name="sampleMode">The sample mode.</param>
        public LoadCellConfigBasic(int sampleMode)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/SensorConfigControls/LoadCellBasic/LoadCellConfigBasic.xaml");

            mSampleMode = sampleMode;
            
        }
        

        public void DoConfig()
        {
            // The gain buttons are not in Tag order: sample mode 2 checks Gain 0, 0 checks Gain 1
            // and 1 checks Gain 2, matching the Tags set in the XAML. Any other value leaves
            // nothing checked.
            switch(mSampleMode)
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

            }
        }

        /// <summary>
        /// Handles the Checked event of the gain radio buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // While IsStartup is true, checks made by DoConfig update nothing and raise no event.
            if (!IsStartup)
            {
                RadioButton radioButton = ((RadioButton)(sender));
                Expander parent = FindMyElementHelper<Expander>.FindAncestor(radioButton);
                expanderSelected_lc.Content = radioButton.Content;
                parent.IsExpanded = false;

                mSampleMode = Convert.ToInt16(radioButton.Tag);

                // This sensor uses no digital lines, so all three always go out false.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, false, false, false, null, false)); ;

                

                return;
            }
        }
        /// <summary>
        /// Toggles the radio button.
        /// </summary>
        /// <param name="rb">The rb.</param>
        /// <param name="state">if set to <c>true</c> [state].</param>
        public void ToggleRadioButton(RadioButton rb, bool state)
        {

            rb.IsChecked = state;
            expanderSelected_lc.Content = rb.Content;

        }
    }
}

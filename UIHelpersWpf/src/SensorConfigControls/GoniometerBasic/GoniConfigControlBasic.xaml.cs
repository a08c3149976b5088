using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Xceed.Wpf.Toolkit;
using System.Windows.Markup;

namespace UIHelpersWpf.SensorConfigControls.GoniometerBasic
{
    /// <summary>
    /// Interaction logic for GoniConfigControlBasic.xaml
    /// </summary>
    public partial class GoniConfigControlBasic : UserControl
    {


        /// <summary>
        /// Holds the gain as the sample mode taken from the selected button's Tag.
        /// </summary>
        private int mSampleMode;
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;

        public double[] yMins;
        public double[] yMaxs;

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
        public bool dio_1
        {
            get { return mDIO_0; }
            set { mDIO_0 = value;}
        }

        public bool dio_2
        {
            get { return mDIO_1; }
            set { mDIO_1 = value;}
        }

        public bool dio_3
        {
            get { return mDIO_2; }
            set { mDIO_2 = value;}
        }

        /// <summary>
        /// Occurs when config changed.
        /// </summary>
        public event EventHandler ConfigChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoniConfigControlBasic"/> class.
        /// </summary>
        /// <param name="sampleMode">The sample mode.</param>
        /// <param name="DIO_0">The state of digital line 0.</param>
        /// <param name="DIO_1">The state of digital line 1.</param>
        /// <param name="DIO_2">The state of digital line 2.</param>
        public GoniConfigControlBasic(int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/SensorConfigControls/GoniometerBasic/GoniConfigControlBasic.xaml");

            mSampleMode = sampleMode;
            // Four scale bounds per direction, all starting at zero.
            yMaxs=new double[4];
            yMins = new double[4];
            for(int k = 0; k<4; k++)
            {
                yMaxs[k] = 0;
                yMins[k] = 0;
            }
            
        }
        

        public void DoConfig()
        {
           
            // Same out-of-order mapping as the XAML Tags: mode 2 is Gain 0, mode 0 is Gain 1, mode
            // 1 is Gain 2. Other values leave nothing checked.
            switch(mSampleMode)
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
                expanderSelected_goni.Content = radioButton.Content;
                parent.IsExpanded = false;

                mSampleMode = Convert.ToInt16(radioButton.Tag);

                // The gain alone decides the mode here; all three digital lines always go out
                // false.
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
            expanderSelected_goni.Content = rb.Content;

        }

        public event EventHandler ScalesChanged;
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Xceed.Wpf.Toolkit;
using System.Windows.Markup;

namespace UIHelpersWpf.SensorConfigControls.QuadRangeEmgBasic
{
    /// <summary>
    /// Interaction logic for QuadRangeEmgConfigBasic.xaml
    /// </summary>
    public partial class QuadRangeEmgConfigBasic : UserControl
    {


        /// <summary>
        /// Tracks the selected range as a sample mode from 0 to 3; the two lines below encode it in
        /// binary with line 0 as the low bit.
        /// </summary>
        private int mSampleMode;
        private bool mDIO_0;
        private bool mDIO_1;
        private bool mDIO_2;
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
        /// dio_1 maps to line 0, dio_2 to line 1 and dio_3 to line 2, so each property sits one
        /// number above the line it exposes.
        /// </summary>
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
        /// Initializes a new instance of the <see cref="QuadRangeEmgConfigBasic"/> class.
        /// </summary>
        /// <param name="sampleMode">The sample mode.</param>
        /// <param name="DIO_0">The state of digital line 0.</param>
        /// <param name="DIO_1">The state of digital line 1.</param>
        /// <param name="DIO_2">The state of digital line 2.</param>
        public QuadRangeEmgConfigBasic(int sampleMode, bool DIO_0, bool DIO_1, bool DIO_2)
        {
            // The view has to be loaded before DoConfig or the handler touch the named radio
            // buttons and header label.
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/SensorConfigControls/QuadRangeEmgBasic/QuadRangeEmgConfigBasic.xaml");
            mSampleMode = sampleMode;
            mDIO_0 = DIO_0;
            mDIO_1 = DIO_1;
            mDIO_2 = DIO_2;
            
        }
        

        /// <summary>
        /// Chooses the radio button from the two line states, not from the sample mode: line 0 adds
        /// 1 and line 1 adds 2, so line 0 on with line 1 off selects Range 1. Line 2 plays no part.
        /// </summary>
        public void DoConfig()
        {
            // Any pair of states gives 0 to 3, so exactly one case always runs.
            int dioval = (mDIO_0? 1: 0) + (mDIO_1 ? 2:0) ;
            switch (dioval)
            {
                case 0:
                    ToggleRadioButton(tbtnAccRange0, true);
                    break;

                case 1:
                    ToggleRadioButton(tbtnAccRange1, true);
                    break;

                case 2:
                    ToggleRadioButton(tbtnAccRange2, true);
                    break;

                case 3:
                    ToggleRadioButton(tbtnAccRange3, true);
                    break;

            }
        }

        /// <summary>
        /// Handles the Checked event of the range radio buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            // While IsStartup is true, checking a button from DoConfig only moves the selection
            // and raises nothing; the host has to clear the flag afterwards for user picks to be
            // reported.
            if (!IsStartup)
            {
                RadioButton radioButton = ((RadioButton)(sender));
                Expander parent = FindMyElementHelper<Expander>.FindAncestor(radioButton);
                expanderSelected_acc.Content = radioButton.Content;
                parent.IsExpanded = false;

                // The button's Tag is the sample mode. The switch below turns it back into the
                // same bit pattern DoConfig reads, e.g. 2 sets line 0 off and line 1 on.
                mSampleMode = Convert.ToInt16(radioButton.Tag);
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
                }
                

                // Line 2 goes out exactly as it came in, because no range choice changes it.
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, mDIO_0, mDIO_1, mDIO_2, null, false)); ;

                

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
            expanderSelected_acc.Content = rb.Content;

        }
    }
}

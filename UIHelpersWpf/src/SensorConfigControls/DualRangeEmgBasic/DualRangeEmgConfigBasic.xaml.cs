using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Xceed.Wpf.Toolkit;
using System.Windows.Markup;

namespace UIHelpersWpf.SensorConfigControls.DualRangeEmgBasic
{
    /// <summary>
    /// Interaction logic for DualRangeEmgConfigBasic.xaml
    /// </summary>
    public partial class DualRangeEmgConfigBasic : UserControl
    {


        /// <summary>
        /// Sensor type used to filter the options table in both lookups.
        /// </summary>
        private int mSensorType;
        private string modeDesc;
        public DataTable sensorOptions;
        /// <summary>
        /// Selected range code from the table's A column: 1 for Range 0, 2 for Range 1. It stays
        /// null when no row matches or the column holds "null".
        /// </summary>
        private int? acc;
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
        /// Initializes a new instance of the <see cref="DualRangeEmgConfigBasic"/> class.
        /// </summary>
        /// <param name="type">The sensor type.</param>
        /// <param name="sampleMode">The sample mode.</param>
        /// <param name="options">The sensor options table.</param>
        public DualRangeEmgConfigBasic(int type, int sampleMode, DataTable options)
        {
            ExtensionClasses.LoadViewFromUri(this, "/UIHelpersWpf;component/SensorConfigControls/DualRangeEmgBasic/DualRangeEmgConfigBasic.xaml");
            mSensorType = type;
            mSampleMode = sampleMode;
            sensorOptions = options;

            LoadConfigTable();
        }

        public void DoConfig()
        {
            // A null acc leaves both buttons unchecked.
            if(acc != null)
            {
                switch(acc)
                {
                    
                        case 1:
                            ToggleRadioButton(tbtnAccRange0, true);
                            break;

                        case 2:
                            ToggleRadioButton(tbtnAccRange1, true);
                            break;
                    
                }
                
            }
            
        }

        /// <summary>
        /// Handles the Checked event of the range radio buttons.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void radioButtonsCheckChanged(object sender, RoutedEventArgs e)
        {
            if (!IsStartup)
{
                RadioButton radioButton = ((RadioButton)(sender));
                Expander parent = FindMyElementHelper<Expander>.FindAncestor(radioButton);
                expanderSelected_acc.Content = radioButton.Content;
                parent.IsExpanded = false;

                // Mode 0 for code 1 and mode 2 for code 2 is only provisional; SaveConfig replaces
                // it with the SampleMode of the first matching table row.
                acc = Convert.ToInt16(radioButton.Tag);
                if(acc !=null)
                {
                    switch(acc)
                    {
                        case 1:
                            mSampleMode = 0;
                            break;

                        case 2:
                            mSampleMode = 2;
                            break;

                    }
                }

                SaveConfig();

               
            }
        }
        /// <summary>
        /// Loads the Config table.
        /// </summary>
        public void LoadConfigTable()
        {
            // Takes the range code from the first row matching the type and the current mode.
            string query = "Type='" + mSensorType + "' AND SampleMode='" + mSampleMode + "' AND EW4='1'";
            DataRow[] foundModes = sensorOptions.Select(query);
            if (foundModes.Length != 0)
            {
                DataRow row = foundModes[0];
                acc = (row["A"].ToString() != "null") ? Convert.ToInt16(row["A"]): (int?)null;

                modeDesc = row["Mode"].ToString();
            }
        }

        /// <summary>
        /// Saves the config.
        /// </summary>
        public void SaveConfig()
        {
            // Reverse lookup from range code to sample mode. If no row matches, the mode keeps the
            // provisional value and nothing is raised.
            string query = "EW4='1' AND A='" + acc + "' AND Type='" + mSensorType + "'" ;
            DataRow[] foundModes = sensorOptions.Select(query);
            if (foundModes.Length != 0)
            {
                DataRow row = foundModes[0];
                mSampleMode = Convert.ToInt16(row["SampleMode"]);
                modeDesc = row["Mode"].ToString();
                ConfigChanged?.Invoke(this, new SensorConfigs(SamplingMode, null, null,null,null, null));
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

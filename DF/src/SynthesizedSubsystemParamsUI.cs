/*
 * A user control that edits synthesized-subsystem settings. Its public properties hold the
 * committed values, LoadUI copies those values into the controls, and ProcessDataFields parses the
 * controls back into the properties. A host sets the properties and then calls LoadUI to show
 * them. It calls ProcessDataFields and checks the result before it reads the properties back.
 * ApplyButton exposes the Apply button so the host can attach its own handler.
 */
using System;
using System.Windows.Forms;

namespace DF
{
    public partial class SynthesizedSubsystemParamsUI : UserControl
    {
        public SynthesizedSubsystemParamsUI()
        {
            InitializeComponent();

            // The items are enum names as strings, so LoadUI selects by WaveformType.ToString()
            // and ProcessDataFields turns the selected string back into the enum with Enum.Parse;
            // both rely on these names.
            waveformTypeComboBox.DataSource = System.Enum.GetNames(typeof(ESynthesizedWaveformType));
            // Selecting the first name gives SelectedItem a value before any LoadUI call.
            waveformTypeComboBox.SelectedIndex = 0;

        }

        public bool StreamData
        {
            get { return mStreamData; }
            set { mStreamData = value; }
        }

        public ESynthesizedWaveformType WaveformType
        {
            get { return mWaveformType; }
            set { mWaveformType = value; }
        }

        public float Volts
        {
            get { return mVolts; }
            set { mVolts = value; }
        }

        public float Offset
        {
            get { return mOffset; }
            set { mOffset = value; }
        }

        public int Frequency
        {
            get { return mFrequency; }
            set { mFrequency = value; }
        }

        public Button ApplyButton
        {
            get { return button1; }
        }

        public void LoadUI()
        {
             
            waveformTypeComboBox.SelectedItem = WaveformType.ToString();
            voltsTextBox.Text = Volts.ToString();
            offsetTextBox.Text = Offset.ToString();
            frequencyTextBox.Text = Frequency.ToString();
            streamDataCheckBox.CheckState = StreamData ? CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>
        /// Properties are assigned one by one as each parse succeeds, so a failure part way leaves
        /// the earlier properties updated and the later ones unchanged.
        /// </summary>
        public bool ProcessDataFields()
        {
            // Tracks the text box being parsed so the catch block can flash the field that caused
            // the error.
            Control control = null;
            try
            {
                // The enum is parsed while control is still null, so a failure here shows the
                // message without flashing any field.
                WaveformType = (ESynthesizedWaveformType)System.Enum.Parse(typeof(ESynthesizedWaveformType), waveformTypeComboBox.SelectedItem.ToString());

                control = voltsTextBox;
                // Empty or non-numeric text makes float.Parse and int.Parse throw, and an int out
                // of range throws an overflow; the catch below handles each case.
                Volts = float.Parse(voltsTextBox.Text);

                control = offsetTextBox;
                Offset = float.Parse(offsetTextBox.Text);

                control = frequencyTextBox;
                Frequency = int.Parse(frequencyTextBox.Text);

                StreamData = (streamDataCheckBox.CheckState == CheckState.Checked);

                control = null;

            }
            catch (Exception error)
            {
                if (control != null)
                {
                    Base.Sysout.FlashControl(control);
                }

                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.eMSSError, Base.EDUMOptions.eDUMONone,
                      "Error: " + error.Message + "\n\n" + "You must correct this error before moving on", "Data error synthesized subsystem settings");

                // False tells the caller the fields were not all accepted.
                return false;
            }

            return true;
        }

        private bool mStreamData;
        private ESynthesizedWaveformType mWaveformType;
        private float mVolts;
        private float mOffset;
        private int mFrequency;
    }
}

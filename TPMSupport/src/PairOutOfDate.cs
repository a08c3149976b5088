/*
 * Dialog that reports a sensor whose firmware or model the monitor cannot use. The caller fills
 * the public fields, and the Load handler turns them into the status line, the details text and
 * whether the downgrade hint and link are shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TPMSupport
{
    public partial class PairOutOfDate : Form
    {
        public int sn;
        /// <summary>
        /// type, fw and serial must be set before the form loads, because the Load handler reads
        /// them only once.
        /// </summary>
        public int type;
        public UInt16 fw;
        public UInt32 serial;

        /**
         * Constructor
         */
        public PairOutOfDate()
        {
            InitializeComponent();
        }

        private void Default_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog and returns OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
        }

        private void PairComplete_Load(object sender, EventArgs e)
        {
            string stat;
            // Avanti sensors get their own message and also hide the downgrade hint and its link.
            if(type == (int)Base.SensorTypeFXP.TrignoAvantiSensor)
            {
                stat = "Avanti Sensors (T14) are not supported with the Trigno Personal Monitor";
                label1.Visible = false;
                linkLabel1.Visible = false;
            }
            else
            {
                stat = "New firmware is not supported with the Trigno Personal Monitor";
            }
            this.Default.Text = "OK";

            this.Status.Text = stat;

            string letter;
            // Type codes map to letters: 0 gives "A" and 25 gives "Z". From 26 on the letter takes
            // a two-letter form, so 26 gives "AA" and 27 gives "AB".
            if(type < 26)
            {
                letter = ((char)(type + 65)).ToString();
            }
            else
            {
                letter = "A" + ((char)(type + 39)).ToString();
            }

            this.pictureBox1.Image = TPMSupport.Properties.Resources.sensor_out_of_range;

            // From the Avanti type up, each firmware byte's decimal text is re-read as hex so that
            // the x2 format prints its decimal digits. A byte of 12 becomes 0x12 and shows as
            // "12", while below this type the same byte shows as "0c".
            if(type >= (int)Base.SensorTypeFXP.TrignoAvantiSensor)
            {
                stat = string.Format("SID-{0:0000}\nFirmware {1:x2}-{2:x2}\nType {3}", serial,
                    short.Parse((fw >> 8).ToString(), System.Globalization.NumberStyles.HexNumber),
                    short.Parse((fw & 0xFF).ToString(), System.Globalization.NumberStyles.HexNumber),
                    letter);
            }
            else
            {
                stat = string.Format("SID-{0:0000}\nFirmware {1:x2}-{2:x2}\nType {3}", serial, fw >> 8, fw & 0xFF, letter);
            }
            this.Info.Text = stat;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://service-portal.example");
        }
    }
}

/*
 * Confirms a finished pairing and can replace the sensor's calibration with a factory code. Before
 * showing the form, the caller sets si and sn, and sets factory to choose whether the factory
 * option is offered; Load reads si, so si must not be null. Load writes the status, serial,
 * firmware and type text and picks a picture for types 0 to 13. The factory button decodes a hex
 * code and checks two XOR checksums and the serial number. It then overwrites the four gains and
 * offsets in si, sets si.Factory and closes with OK.
 */
using System;
using System.Windows.Forms;

namespace TPMSupport
{
    public partial class PairComplete : Form
    {
        public SensorInfo si;
        public int sn;
        public bool factory = false;
        public bool oldBase = false;
        public PairComplete()
        {
            InitializeComponent();
        }


        private void FactoryCalibration_Click(object sender, EventArgs e)
        {
            FactoryInfoDlg fid = new FactoryInfoDlg();
            if (fid.ShowDialog() == DialogResult.OK)
            {
                string factoryCode = fid.CalibrationString.Text;
                factoryCode = factoryCode.Replace(" ", "");
                factoryCode = factoryCode.Replace("\r", "");
                factoryCode = factoryCode.Replace("\n", "");
                // Length/2 drops a trailing odd character. A code with fewer than four hex digits
                // cannot hold the two checksum bytes, so it is rejected.
                byte[] codeBytes = new byte[factoryCode.Length / 2];
                if (codeBytes.Length < 2)
                {
                    MessageBox.Show("You have entered and invalid code.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The payload is the code without its two checksum bytes.
                byte[] payloadBytes = new byte[codeBytes.Length - 2];
                try
                {
                    for (int i = 0; i < factoryCode.Length/2; i++)
                    {
                        // A pair that is not hex makes byte.Parse throw, and the catch below
                        // handles it.
                        codeBytes[i] = byte.Parse(factoryCode.Substring(i*2,2), System.Globalization.NumberStyles.HexNumber);
                    }
                    byte checksum = 0;
                    int c = 0;
                    // The code has two halves, and each ends in an XOR checksum byte. For 30
                    // bytes, bytes 0 to 13 are XORed and checked against byte 14, then bytes 15 to
                    // 28 are checked against byte 29, which leaves a 28-byte payload.
                    for (; c < codeBytes.Length/2-1; c++)
                    {
                        checksum ^= codeBytes[c];
                        payloadBytes[c] = codeBytes[c];
                    }
                    if (checksum != codeBytes[c])
                    {
                        throw new Exception();
                    }
                    c++;
                    checksum = 0;
                    for (; c < codeBytes.Length-1; c++)
                    {
                        checksum ^= codeBytes[c];
                        // The index is shifted by one to skip the first checksum byte, so the
                        // payload stays contiguous.
                        payloadBytes[c-1] = codeBytes[c];
                    }
                    if (checksum != codeBytes[c])
                    {
                        throw new Exception();
                    }
                    // BinaryReader reads little-endian. The payload is a uint serial followed by
                    // four pairs of float gain and short offset, 28 bytes in all. A shorter
                    // payload throws EndOfStreamException, which the catch handles.
                    System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream(payloadBytes));
                    if (br.ReadUInt32() != si.Serial)
                    {
                        MessageBox.Show("The serial number for this factory code does not match the sensor you have paired.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Returns without closing, so the user can enter another code or use the
                        // auto-detected calibration.
                        return;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        si.Gain[i] = br.ReadSingle();
                        si.Offset[i] = br.ReadInt16();
                    }
                    si.Factory = true;
                    DialogResult = DialogResult.OK;
                }
                catch
                {
                    MessageBox.Show("You have entered and invalid code.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
        }

        private void Default_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void PairComplete_Load(object sender, EventArgs e)
        {
            string status;
            if (factory)
            {
                status = string.Format("Sensor {0} Paired. Calibration auto-detected.", sn);
            }
            else
            {
                status = string.Format("Sensor {0} Paired.", sn);
                // When calibration was not auto-detected, the factory option is hidden and the
                // Default button becomes a plain OK.
                Default.Text = "OK";
                FactoryCalibration.Hide();
            }
            Status.Text = status;
            // The high and low firmware bytes print as two hex digits each, so 0x0213 gives 02-13.
            // The serial is padded to four digits.
            status = string.Format("SID-{0:0000}\nFirmware {1:x2}-{2:x2}\nType {3}",
                   si.Serial, (byte)(si.Firmware >> 8), (byte)(si.Firmware & 0xff), si.Type);
            Info.Text = status;

            // Types outside 0 to 13 keep the designer's default image.
            switch(si.Type)
            {
                case (0):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeA;
                    break;
                case (1):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeB;
                    break;
                case (2):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeC;
                    break;
                case (3):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeD;
                    break;
                case (4):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeE;
                    break;
                case (5):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeF;
                    break;
                case (6):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeG;
                    break;
                case (7):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeH;
                    break;
                case (8):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeI;
                    break;
                case (9):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeJ;
                    break;
                case (10):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeK;
                    break;
                case (11):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeL;
                    break;
                case (12):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeM;
                    break;
                case (13):
                    pictureBox1.Image = global::TPMSupport.Properties.Resources.SensorTypeN;
                    break;

            }
        }
    }
}

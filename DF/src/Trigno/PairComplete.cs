/*
 * Shows the result of pairing one sensor as a fixed modal dialog and lets the user either keep the
 * auto-detected calibration or type a factory calibration code. The caller fills si, sn and
 * factory before showing the form, because the Load handler reads all three to build the status
 * line, pick the sensor picture and format the serial and firmware text. Either button ends the
 * dialog with DialogResult.OK. On the factory path it first decodes the typed hex code and checks
 * it against si.Serial. It then writes the code's gains and offsets into si, which the caller
 * keeps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DF.Trigno
{
    public class PairComplete : System.Windows.Forms.Form
    {
        private Bitmap typesprite = Properties.Resources.sensor_type_sprite;
        private Bitmap imuImg =     Properties.Resources.SensorTypeLSmall;

        /// <summary>
        /// Sensor record shared with the caller. The Load handler reads it for the picture and info
        /// text, and it is updated in place with gains, offsets and Factory when a factory code is
        /// accepted.
        /// </summary>
        public DF.Trigno.SensorInfo si;
        /// <summary>
        /// Sensor number shown in the status line; it is only displayed.
        /// </summary>
        public int sn;
        /// <summary>
        /// When false, the Load handler hides the factory-code button and relabels the other button
        /// OK, so the only way out is accepting the pairing as it is.
        /// </summary>
        public bool factory;
        public bool oldBase = false;

        private System.ComponentModel.IContainer components = null;



        private System.Windows.Forms.Button FactoryCalibration;
        private System.Windows.Forms.Button Default;
        private Label Status;
        private PictureBox pictureBox1;
        private TextBox Info;

        public PairComplete()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Decodes the calibration code typed into FactoryInfoDlg. Cancelling that dialog does
        /// nothing. Any rejected code shows an error and leaves this form open, because
        /// DialogResult is not set.
        /// </summary>
        private void FactoryCalibration_Click(object sender, EventArgs e)
        {
            FactoryInfoDlg dlg = new FactoryInfoDlg(si);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                String buf = dlg.CalibrationString.Text;
                // Spaces and line breaks are stripped so the code may be pasted in groups or
                // across lines. Each remaining pair of characters is one hex byte, and an odd
                // trailing character is dropped by the integer division.
                buf = buf.Replace(" ", "");
                buf = buf.Replace("\r", "");
                buf = buf.Replace("\n", "");
                byte[] tbuf = new byte[buf.Length / 2];
                // Fewer than two bytes cannot hold the two checksum bytes, and rbuf below would
                // get a negative length.
                if (tbuf.Length < 2)
                {
                    System.Windows.Forms.MessageBox.Show("You have entered and invalid code.","Error!",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
                // rbuf receives the payload without the two checksum bytes.
                byte[] rbuf = new byte[tbuf.Length - 2];
                try
                {
                    // A non-hex pair makes Byte.Parse throw, which lands in the catch below and is
                    // reported as an invalid code.
                    for (int i=0;i<(buf.Length/2);i++)
                    {
                        tbuf[i] = System.Byte.Parse(buf.Substring(i*2,2),System.Globalization.NumberStyles.HexNumber);
                    }
                    // The code is two halves, each ending in the XOR of its own bytes. With 30
                    // bytes, indices 0 to 13 are the first half's data and 14 is its checksum.
                    // Indices 15 to 28 are the second half's data and 29 is its checksum, leaving
                    // 28 payload bytes.
                    byte xor = 0;
                    int bufi = 0;
                    for (;bufi < (tbuf.Length/2-1);bufi++)
                    {
                        xor ^= tbuf[bufi];
                        rbuf[bufi] = tbuf[bufi];
                    }
                    if (xor != tbuf[bufi])
                    {
                        throw (new Exception("XOR error"));
                    }
                    // Skip the first checksum byte; from here each payload byte lands one slot
                    // earlier in rbuf.
                    bufi++;
                    xor = 0;
                    for (; bufi < tbuf.Length-1; bufi++)
                    {
                        xor ^= tbuf[bufi];
                        rbuf[bufi - 1] = tbuf[bufi];
                    }
                    if (xor != tbuf[bufi])
                    {
                        throw (new Exception("XOR error"));
                    }
                    // BinaryReader reads little-endian: a 4-byte serial, then four pairs of a
                    // 4-byte float gain and a 2-byte offset, 28 bytes in all. A shorter payload
                    // makes a read throw, which the catch reports as an invalid code.
                    BinaryReader br = new BinaryReader(new MemoryStream(rbuf));

                    // The serial is checked before any gain or offset is written, so a code for
                    // another sensor leaves si untouched.
                    if (br.ReadUInt32() != this.si.Serial)
                    {
                        System.Windows.Forms.MessageBox.Show("The serial number for this factory code does not match the sensor you have paired.", "Error!",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return;
                    }
                    for (int i=0;i<4;i++)
                    {
                        si.Gain[i]=br.ReadSingle();
                        si.Offset[i]=br.ReadInt16();
                    }
                    si.Factory = true;
                    // Setting DialogResult on the modal form closes it and returns OK to the
                    // caller.
                    this.DialogResult = DialogResult.OK;
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("You have entered and invalid code.", "Error!",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Keeps the calibration already in si and closes the dialog with OK.
        /// </summary>
        private void Default_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs once when the form first loads, so si, sn and factory must be set before the form
        /// is shown.
        /// </summary>
        private void PairComplete_Load(object sender, EventArgs e)
        {

            string s = "Sensor " + sn.ToString() + " Paired. Calibration auto-detected.";
            if (!this.factory)
            {
                s = "Sensor " + sn.ToString() + " Paired.";
                this.Default.Text = "OK";
                this.FactoryCalibration.Hide();
            }
            this.Status.Text = s;

            // The case chooses the picture for si.Type, and most cases also construct the matching
            // sensor class. A type with no case keeps the default picture set in
            // InitializeComponent.
            switch (si.Type)
            {
                case 0:
                    SensorTrignoDefault temp0 = new SensorTrignoDefault((object)0);
                    pictureBox1.Image = Properties.Resources.SensorTypeA;
                    break;
                case 1:
                    SensorTrignoSpringContact temp1 = new SensorTrignoSpringContact();
                    pictureBox1.Image = Properties.Resources.SensorTypeB;
                    break;
                case 2:
                    SensorTrignoSnapLead temp2 = new SensorTrignoSnapLead();
                    pictureBox1.Image = Properties.Resources.SensorTypeC;
                    break;
                case 3:
                    SensorTrignoDefault temp3 = new SensorTrignoDefault((object)3);
                    pictureBox1.Image = Properties.Resources.SensorTypeD;
                    break;
                case 4:
                    SensorTrignoFSR temp4 = new SensorTrignoFSR();
                    pictureBox1.Image = Properties.Resources.SensorTypeE;
                    break;
                case 5:
                    SensorTrignoEKG temp5 = new SensorTrignoEKG();
                    pictureBox1.Image = Properties.Resources.SensorTypeF;
                    break;
                case 6:
                    SensorTrignoLoadCellAdapter temp6 = new SensorTrignoLoadCellAdapter();
                    pictureBox1.Image = Properties.Resources.SensorTypeG;
                    break;
                case 7:
                    SensorTrignoGoniometerAdapter temp7 = new SensorTrignoGoniometerAdapter();
                    pictureBox1.Image = Properties.Resources.SensorTypeH;
                    break;
                case 8:
                    pictureBox1.Image = Properties.Resources.SensorTypeI;
                    break;
                case 9:
                    SensorTrignoMiniHead temp9 = new SensorTrignoMiniHead();
                    pictureBox1.Image = Properties.Resources.SensorTypeJ;
                    break;
                case 10:
                    SensorTrignoAnalogAdapter temp10 = new SensorTrignoAnalogAdapter();
                    pictureBox1.Image = Properties.Resources.SensorTypeK;
                    break; 
                case 11:
                    SensorTrignoIMU temp11 = new SensorTrignoIMU();
                    pictureBox1.Image = Properties.Resources.SensorTypeL;
                    break;
                case 12:
                    SensorTrignoTriggerAdapter temp13 = new SensorTrignoTriggerAdapter();
                    pictureBox1.Image = Properties.Resources.SensorTypeM;
                    break;
                case 13:
                    SensorTrignoDR temp13a = new SensorTrignoDR();
                    pictureBox1.Image = Properties.Resources.SensorTypeN;
                    break;
                case 14:// AVANTI
                    SensorTrignoAvanti temp14 = new SensorTrignoAvanti();
                    pictureBox1.Image = Properties.Resources.SensorTypeO;
                    break;
                case 16:
                    SensorTrignoQuattro temp16 = new SensorTrignoQuattro();
                    pictureBox1.Image = Properties.Resources.SensorType16;
                    break;
                case 17:
                    SensorTrignoGalileo temp17 = new SensorTrignoGalileo();
                    pictureBox1.Image = Properties.Resources.SensorType17;
                    break;
                case 18:
                    pictureBox1.Image = Properties.Resources.SensorType18;
                    SensorTrignoBtSnapLead temp18 = new SensorTrignoBtSnapLead();
                    break;
                case 19:
                    pictureBox1.Image = Properties.Resources.SensorType19;
                    SensorTrignoBtSpringContact temp19 = new SensorTrignoBtSpringContact();
                    break;
                case 20:
                    pictureBox1.Image = Properties.Resources.SensorType20;
                    SensorTrignoBtFSR temp20 = new SensorTrignoBtFSR();
                    break;
                case 21:
                    pictureBox1.Image = Properties.Resources.SensorType21;
                    SensorTrignoBtEKG temp21 = new SensorTrignoBtEKG();
                    break;
                case 22:
                    pictureBox1.Image = Properties.Resources.SensorType22;
                    SensorTrignoBtLoadCellAdapter temp22 = new SensorTrignoBtLoadCellAdapter();
                    break;
                case 23:
                    pictureBox1.Image = Properties.Resources.SensorType23;
                    SensorTrignoBtGoniometerAdapter temp23 = new SensorTrignoBtGoniometerAdapter();
                    break;
                case 24:
                    pictureBox1.Image = Properties.Resources.SensorType24;
                    SensorTrignoBtMiniHead temp24 = new SensorTrignoBtMiniHead();
                    break;
                case 25:
                    pictureBox1.Image = Properties.Resources.SensorType25;
                    SensorTrignoBtAnalogAdapter temp25 = new SensorTrignoBtAnalogAdapter();
                    break;
                case 26:
                    pictureBox1.Image = Properties.Resources.no_image;
                    SensorTrignoBtTriggerAdapter temp26 = new SensorTrignoBtTriggerAdapter();
                    break;
                case 27://mini emg sensor double differential
                    pictureBox1.Image = Properties.Resources.SensorType27;
                    SensorTrignoBtDoubleMini temp27 = new SensorTrignoBtDoubleMini();
                    break;
                case 28:
                    pictureBox1.Image = Properties.Resources.no_image;
                    SensorTrignoBtDoubleSnap temp28 = new SensorTrignoBtDoubleSnap();
                    break;
                case 29:
                case 30:
                    pictureBox1.Image = Properties.Resources.no_image;
                    SensorTrignoMaize avaSensor = new SensorTrignoMaize();
                    break;
             }


            // For types 14 and up, the decimal digits of each firmware byte are reread as hex, so
            // the x2 format prints them unchanged. A low byte of 16 becomes 0x16 and shows as 16,
            // where the other branch would show 10.
            if (si.Type >= 14)
            {
                s = String.Format("SID-{0:0000}\r\nFirmware {1:x2}-{2:x2}\r\nType {3}",
                    si.Serial,
                    short.Parse((si.Firmware >> 8).ToString(),
                    System.Globalization.NumberStyles.HexNumber),
                    short.Parse((si.Firmware & 0xff).ToString(), System.Globalization.NumberStyles.HexNumber),
                    si.Type);
            }
            else
            {
              

                // Other types show each firmware byte as two hex digits, so firmware 0x0110 shows
                // as 01-10.
                s = String.Format("SID-{0:0000}\r\nFirmware {1:x2}-{2:x2}\r\nType {3}",
              si.Serial,
              ((uint)si.Firmware >> 8),
              ((uint)si.Firmware & 0xff),
              si.Type);
            }

            this.Info.Text = s;
        }

        /// <summary>
        /// Disposes the designer container; this form never assigns components, so it stays null
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the dialog: the factory button sits left of the default button on the same row.
        /// Info is a borderless read-only multiline box, so it reads like a label but its text can
        /// still be selected.
        /// </summary>
        private void InitializeComponent()
        {
            this.FactoryCalibration = new System.Windows.Forms.Button();
            this.Default = new System.Windows.Forms.Button();
            this.Status = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Info = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // FactoryCalibration
            // 
            this.FactoryCalibration.AutoSize = true;
            this.FactoryCalibration.Location = new System.Drawing.Point(88, 148);
            this.FactoryCalibration.Name = "FactoryCalibration";
            this.FactoryCalibration.Size = new System.Drawing.Size(190, 23);
            this.FactoryCalibration.TabIndex = 0;
            this.FactoryCalibration.Text = "Enter Evrelix Factory Calibration";
            this.FactoryCalibration.UseVisualStyleBackColor = true;
            this.FactoryCalibration.Click += new System.EventHandler(this.FactoryCalibration_Click);
            // 
            // Default
            // 
            this.Default.Location = new System.Drawing.Point(300, 148);
            this.Default.Name = "Default";
            this.Default.Size = new System.Drawing.Size(190, 23);
            this.Default.TabIndex = 1;
            this.Default.Text = "Use Auto-detected Calibration";
            this.Default.UseVisualStyleBackColor = true;
            this.Default.Click += new System.EventHandler(this.Default_Click);
            // 
            // Status
            // 
            this.Status.AutoSize = true;
            this.Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Status.Location = new System.Drawing.Point(85, 12);
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(129, 16);
            this.Status.TabIndex = 2;
            this.Status.Text = "Status goes here.";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DF.Properties.Resources.trigno_sensor;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // Info
            // 
            this.Info.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Info.Location = new System.Drawing.Point(88, 40);
            this.Info.Multiline = true;
            this.Info.Name = "Info";
            this.Info.ReadOnly = true;
            this.Info.Size = new System.Drawing.Size(402, 102);
            this.Info.TabIndex = 5;
            this.Info.TabStop = false;
            this.Info.WordWrap = false;
            // 
            // PairComplete
            // 
            // The caption comes before the client size: Mono sizes the window for the caption the
            // form has when its client size is set.
            this.Text = "Pairing Completed";
            this.ClientSize = new System.Drawing.Size(502, 183);
            this.ControlBox = false;
            this.Controls.Add(this.Info);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.Status);
            this.Controls.Add(this.Default);
            this.Controls.Add(this.FactoryCalibration);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PairComplete";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.PairComplete_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

   
}

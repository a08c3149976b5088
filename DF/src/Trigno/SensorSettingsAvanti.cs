/*
 * Builds a settings dialog for one wireless sensor. The constructor reads the sensor's type code,
 * chooses a picture, a display name and a sensor model object, loads the sampling mode from the
 * per-base WSSettings slot, and copies the user-visible channels into parallel name, unit, colour,
 * rate and active arrays. A second switch on the same type code builds a WPF configuration control
 * from those arrays and hosts it in the table panel through an ElementHost. When that control
 * raises ConfigChanged, sensorConfigChanged writes the choices into both the saved WSSettings and
 * the live sensor in ws. The constructor never sets ws, so the caller must assign it before the
 * control raises events or a button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using UIHelpersWpf;
using System.Reflection;
using System.IO;
using System.Windows.Media;
using System.Windows.Forms.Integration;

namespace DF.Trigno
{
    public partial class SensorSettingsAvanti : Form
    {
        public SensorStatus parentSensorStatus;
        /// <summary>
        /// The SensorInfo passed to the constructor, kept so the dialog's source sensor stays
        /// reachable after construction.
        /// </summary>
        public SensorInfo thisSensor;
        /// <summary>
        /// Live system object whose sensors array is indexed by the global sensor number and which
        /// is stopped, updated and restarted by the apply buttons; it must be assigned by whoever
        /// opens the form.
        /// </summary>
        public WS ws;
        /// <summary>
        /// sensorNumber is the sensor's global index across all bases, and baseNum selects the
        /// base; the per-base slot used everywhere below is sensorNumber - baseNum * 16, so each
        /// base holds 16 slots.
        /// </summary>
        public int sensorNumber, baseNum;
        /// <summary>
        /// Sensor model object chosen by the first type switch, stored so the form keeps the same
        /// instance whose channels filled the arrays.
        /// </summary>
        public SensorBase sensorTypeClass;

        /// <summary>
        /// Parallel arrays with one entry per channel not hidden from the user, filled in the same
        /// order as the filtered Chans sequence so that index i describes the same channel in every
        /// array.
        /// </summary>
        private string[] chanUnits, chanNames, chanRates;
        /// <summary>
        /// Active state of each visible channel, indexed the same way as the private arrays above
        /// and handed to the config control, which receives this same array object.
        /// </summary>
        public bool[] chanActiveFlags;


        /// <summary>
        /// Parameterless form used by the designer; it sets up only the controls, so the sensor
        /// labels keep their designer text and no config control is created, which leaves OnLoad
        /// with nothing to configure.
        /// </summary>
        public SensorSettingsAvanti()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the header labels, resolves the sensor model and builds the config control for
        /// sensor n on base bID; the fields are assigned before InitializeComponent, and the later
        /// steps depend on baseNum and sensorNumber being set first.
        /// </summary>
        public SensorSettingsAvanti(SensorInfo sensor, int n, int bID)
        {
            sensorNumber = n;
            baseNum = bID;
            thisSensor = sensor;
            InitializeComponent();

            // The label shows a one-based number, so global index 0 appears as 1.
            lbl_SensorNumber.Text = (n + 1).ToString();
            // For type 14 and above each firmware byte is printed as a decimal string, that string
            // is parsed as hex and then formatted as two hex digits, so the byte's decimal digits
            // are what appear; Firmware 0x0A05 gives "10-05" here, while older types show the raw
            // hex bytes as "0a-05".
            if (sensor.Type >= 14)
                lbl_SensorFirmware.Text = string.Format("{0:x2}-{1:x2}", Int16.Parse((sensor.Firmware >> 8).ToString(), NumberStyles.HexNumber), Int16.Parse((sensor.Firmware & 0xFF).ToString(), NumberStyles.HexNumber));
            else
                lbl_SensorFirmware.Text = string.Format("{0:x2}-{1:x2}", (sensor.Firmware >> 8), (sensor.Firmware & 0xFF));
            
            lbl_SensorId.Text = sensor.Serial.ToString();
            // Cleared so that each case below can append its own display name to an empty label.
            lbl_SensorTypeName.Text = "";


            SensorBase tmpSensor = null;
            // Saved settings for this sensor's base; its arrays are indexed by the per-base slot,
            // not by the global sensor number.
            WSSettings wsSettings = WSSettingsManager.Get().Settings[baseNum];

            // Sets the image, display name and sensor model for each known type code. Cases 14 and
            // 16 to 28 pass the saved sampling mode to the model's constructor, and 29 and 30
            // share one branch. There is no default branch, so the type must be one of the listed
            // codes, because tmpSensor is used right after the switch.
            switch (sensor.Type)
            {
                case 0:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeA;
                        lbl_SensorTypeName.Text += "EMG (Legacy)";
                        tmpSensor = new SensorTrignoDefault();
                        break;
                    }

                case 1:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeB;
                        lbl_SensorTypeName.Text += "Spring Contact EMG";
                        tmpSensor = new SensorTrignoSpringContact();
                        break;
                    }
                case 2:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeC;
                        lbl_SensorTypeName.Text += "Snap-Lead EMG";
                        tmpSensor = new SensorTrignoSnapLead();
                        break;
                    }
                case 3:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeD;
                        lbl_SensorTypeName.Text += "EMG";
                        tmpSensor = new SensorTrignoDefault(3);
                        break;
                    }
                case 4:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeE;
                        lbl_SensorTypeName.Text += "FSR Adapter";
                        tmpSensor = new SensorTrignoFSR();
                        break;
                    }
                case 5:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeF;
                        lbl_SensorTypeName.Text += "EKG Biofeedback";
                        tmpSensor = new SensorTrignoEKG();
                        break;
                    }
                case 6:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeG;
                        lbl_SensorTypeName.Text += "Load Cell Adapter";
                        tmpSensor = new SensorTrignoLoadCellAdapter();
                        break;
                    }
                case 7:
                    {
                        pictureBox_SensorTypeImage.Image = Properties.Resources.SensorTypeH;
                        lbl_SensorTypeName.Text += "Goniometer";
                        tmpSensor = new SensorTrignoGoniometerAdapter();
                        break;
                    }
                case 9:
                    {
                        pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorTypeJ;
                        lbl_SensorTypeName.Text += "Mini";
                        tmpSensor = new SensorTrignoMiniHead();
                        break;
                    }
                case 10:
                    {
                        pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorTypeK;
                        lbl_SensorTypeName.Text += "Analog Input Adapter";
                        tmpSensor = new SensorTrignoAnalogAdapter();
                        break;
                    }
                case 11:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorTypeL;
                        lbl_SensorTypeName.Text += "IM";
                        tmpSensor = new SensorTrignoIMU();
                        break;
                    }

                case 12:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorTypeM;
                        lbl_SensorTypeName.Text += "Flex";
                        tmpSensor = new SensorTrignoDR();
                        break;
                    }

                case 13:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorTypeN;
                        lbl_SensorTypeName.Text += "Trigger Adapter";
                        tmpSensor = new SensorTrignoTriggerAdapter();
                        break;
                    }

                case 14:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorTypeO;
                        lbl_SensorTypeName.Text += "Avanti";
                        // Slot example: sensor 18 on base 1 reads SensorSampleMode[18 - 16] =
                        // SensorSampleMode[2].
                        tmpSensor = new SensorTrignoAvanti(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 16:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType16;
                        lbl_SensorTypeName.Text += "Quattro";
                        tmpSensor = new SensorTrignoQuattro(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }

                case 17:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType17;
                        lbl_SensorTypeName.Text += "Galileo";
                        tmpSensor = new SensorTrignoGalileo();
                        break;
                    }
                case 18:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType18;
                        lbl_SensorTypeName.Text += "Snap-Lead";
                        tmpSensor = new SensorTrignoBtSnapLead(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 19:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType19;
                        lbl_SensorTypeName.Text += "Spring Contact";
                        tmpSensor = new SensorTrignoBtSpringContact(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 20:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType20;
                        lbl_SensorTypeName.Text += "FSR Adapter";
                        tmpSensor = new SensorTrignoBtFSR(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 21:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType21;
                        lbl_SensorTypeName.Text += "EKG";
                        tmpSensor = new SensorTrignoBtEKG(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 22:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType22;
                        lbl_SensorTypeName.Text += "Load Cell Adapter";
                        tmpSensor = new SensorTrignoBtLoadCellAdapter(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 23:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType23;
                        lbl_SensorTypeName.Text += "Goniometer";
                        tmpSensor = new SensorTrignoBtGoniometerAdapter(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 24:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType24;
                        lbl_SensorTypeName.Text += "Mini";
                        tmpSensor = new SensorTrignoBtMiniHead(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 25:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType25;
                        lbl_SensorTypeName.Text += "Analog Input Adapter";
                        tmpSensor = new SensorTrignoBtAnalogAdapter(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                case 26:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.no_image;
                        lbl_SensorTypeName.Text += "Trigger Adapter";
                        tmpSensor = new SensorTrignoBtTriggerAdapter(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                //double mini
                case 27:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.SensorType27;
                        lbl_SensorTypeName.Text += "Double Mini";
                        tmpSensor = new SensorTrignoBtDoubleMini(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }
                //double snap
                case 28:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.no_image;
                        lbl_SensorTypeName.Text += "Double Snap-Lead";
                        tmpSensor = new SensorTrignoBtDoubleSnap(wsSettings.SensorSampleMode[sensorNumber - baseNum * 16]);
                        break;
                    }


                case 29:
                case 30:
                    {
                        this.pictureBox_SensorTypeImage.Image = global::DF.Properties.Resources.no_image;
                        lbl_SensorTypeName.Text += "Maize";
                        tmpSensor = new SensorTrignoMaize();
                        break;
                    }
            }

            this.sensorTypeClass = tmpSensor;

            // Sensor modes are loaded before the saved sampling mode is assigned, so the model is
            // set up before SensorSamplingMode receives the slot's stored index.
            tmpSensor.GetSensorModes();
            int index = wsSettings.SensorSampleMode[sensorNumber - baseNum * 16];
            tmpSensor.SensorSamplingMode = index;

            // Only channels with HideFromUser false are counted, and the arrays are sized to that
            // count; the loop below uses the same filter and order, so aT never passes the array
            // bounds.
            int numChans = tmpSensor.Chans.Where(x => x.HideFromUser == false).Count();
            // WPF colours are needed because the config controls are WPF elements; each
            // System.Drawing colour is converted channel by channel in the loop below.
            chanColors = new System.Windows.Media.Color[numChans];
            chanUnits = new string[numChans];
            chanNames = new string[numChans];
            chanRates = new string[numChans];
            chanActiveFlags = new bool[numChans];

            int aT = 0;
            foreach (Channel c in tmpSensor.Chans.Where(x => x.HideFromUser == false))
            {
                System.Drawing.Color tempColor = tmpSensor.ColorForChannel(c.chanIndex);
                chanColors[aT] = System.Windows.Media.Color.FromArgb(tempColor.A, tempColor.R, tempColor.G, tempColor.B);
                chanUnits[aT] = c.Unit;
                chanNames[aT] = c.Name;
                chanActiveFlags[aT] = c.Active;
                // The rate is rounded to a whole number and marked approximate, for example Fs
                // 1925.93 becomes "~1926"; aT is advanced only here, after all five arrays have
                // been written for this channel.
                chanRates[aT++] = "~" + ((int)Math.Round(c.Fs)).ToString();
            }

            Assembly asm = GetType().Assembly;
            DataSet configs = new DataSet();
            // Sensor option tables are read from an XML file embedded in the assembly; Tables[0]
            // of the resulting DataSet is handed to several of the config controls below.
            using (Stream s = asm.GetManifestResourceStream("JALNERO.SensorOptions.xml"))
            {
                configs.ReadXml(s);
            }
            // Chooses the WPF config control for the type code. Some controls take the digital
            // output values and the saved option table, and several later types also take
            // PryEnabled. The Quad, Dual, LoadCell, Goni and Flex controls run DoConfig and then
            // clear IsStartup right after construction. Type codes with no case here leave iConfig
            // unchanged.
            switch (sensor.Type)
            {
                case 3:
                    {
                        // Type 3 receives all three digital output values, while types 0, 1, 2, 5
                        // and 9 below receive only dio_2 together with the option table.
                        iConfig = new QuadRangeEmgConfig(tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        ((QuadRangeEmgConfig)iConfig).DoConfig();
                        ((QuadRangeEmgConfig)iConfig).IsStartup = false;
                        break;
                    }
                case 0:
                case 1:
                case 2:
                case 5:
                case 9:

                    {
                        iConfig = new DualRangeEmgConfig(sensor.Type,
                            tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_2, configs.Tables[0], chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        ((DualRangeEmgConfig)iConfig).DoConfig();
                        ((DualRangeEmgConfig)iConfig).IsStartup = false;
                        break;
                    }
                case 6:
                    {
                        iConfig = new LoadCellConfig(tmpSensor.SensorSamplingMode, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        ((LoadCellConfig)iConfig).DoConfig();
                        ((LoadCellConfig)iConfig).IsStartup = false;
                        break;
                    }
                case 4:
                    {
                        // FSR, analog and trigger adapter controls get only the channel arrays,
                        // with no sampling mode or digital outputs.
                        iConfig = new FsrAdapterConfig(chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                case 10:
                    {
                        iConfig = new AnalogAdapterConfig(chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                case 13:
                    {
                        iConfig = new TriggerAdapterConfig(chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                case 7:
                    {
                        iConfig = new GoniConfigControl(tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        ((GoniConfigControl)iConfig).DoConfig();
                        ((GoniConfigControl)iConfig).IsStartup = false;
                        break;
                    }
                case 11:
                    {
                        iConfig = new ClassicImuConfig(tmpSensor.SensorSamplingMode, sensor.Type, configs.Tables[0], chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                case 12:
                    {
                        iConfig = new FlexConfig(tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, configs.Tables[0], chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        ((FlexConfig)iConfig).DoConfig();
                        ((FlexConfig)iConfig).IsStartup = false;
                        break;
                    }
                // These five type codes share one control class; the type code is passed in so
                // that one control can serve all five.
                case 14:
                case 18:
                case 19:
                case 21:
                case 24:
                    {
                        iConfig = new Type14Config(sensor.Type, tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, configs.Tables[0], tmpSensor.PryEnabled, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                // quattro
                case 16:
                // galileo
                case 17:
                    {
                        iConfig = new Type17Config(sensor.Type, tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, configs.Tables[0], tmpSensor.PryEnabled, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                // double mini sensor
                case 27:
                    {
                        iConfig = new Type27Config(sensor.Type, tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, configs.Tables[0], tmpSensor.PryEnabled, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                // analog adapter
                case 25:
                    {
                        iConfig = new Type25Config(sensor.Type, tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, configs.Tables[0], tmpSensor.PryEnabled, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                case 20:
                    {
                        iConfig = new Type20Config(sensor.Type, tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, configs.Tables[0], tmpSensor.PryEnabled, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                case 22:
                    {
                        iConfig = new Type22Config(sensor.Type, tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, configs.Tables[0], tmpSensor.PryEnabled, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
                case 23:
                    {
                        iConfig = new Type23Config(sensor.Type, tmpSensor.SensorSamplingMode,
                            tmpSensor.dio_1, tmpSensor.dio_2, tmpSensor.dio_3, configs.Tables[0], tmpSensor.PryEnabled, chanNames, chanUnits, chanColors, chanRates, chanActiveFlags, true);
                        break;
                    }
            }

            // Types with a sensor model but no config case, such as 26, 28, 29 and 30, reach this
            // branch when iConfig is still null and show a plain text label in place of a control.
            if (iConfig == null)
            {
                Label lbl = new Label();
                lbl.Text = "Sensor does not have multiple configurations, default selected";
                configTableLayoutPanel.Controls.Add(lbl);
            }
            else
            {
                // The change handler is attached before the control is placed in the panel.
                // ElementHost lets the WinForms panel show the WPF control, which is why iConfig
                // is cast to UIElement, and docking it to Fill makes it take up the panel cell.
                iConfig.ConfigChanged += new EventHandler(sensorConfigChanged);
                ElementHost host = new ElementHost();
                host.Dock = System.Windows.Forms.DockStyle.Fill;
                host.Child = (System.Windows.UIElement)iConfig;
                configTableLayoutPanel.Controls.Add(host);
            }
        }

        /// <summary>
        /// Applies one change from the config control immediately: the event args must be
        /// SensorConfigs, and every nullable field read through Value must hold a value. Saved
        /// settings use the per-base slot and the live sensor uses the global index, and
        /// ConfigSensor is called last, after all fields are updated.
        /// </summary>
        void sensorConfigChanged(object sender, EventArgs e)
        {
            SensorConfigs configs = (SensorConfigs)e;
            WSSettings wsSettings = WSSettingsManager.Get().Settings[baseNum];
            // OrientationOutputType is a single per-base setting, so a change on this sensor sets
            // it to 1 or 0 for the whole base.
            wsSettings.OrientationOutputType = configs.pryEnabled.Value ? 1 : 0;
            ws.sensors[sensorNumber].PryEnabled = configs.pryEnabled.Value;
            wsSettings.SensorSampleMode[sensorNumber - baseNum * 16] = configs.samplingMode;
            wsSettings.DigitalOutput1[sensorNumber - baseNum * 16] = configs.dio1.Value;
            wsSettings.DigitalOutput2[sensorNumber - baseNum * 16] = configs.dio2.Value;
            wsSettings.DigitalOutput3[sensorNumber - baseNum * 16] = configs.dio3.Value;
            ws.sensors[sensorNumber].SensorSamplingMode = configs.samplingMode;
            ws.sensors[sensorNumber].dio_1 = configs.dio1.Value;
            ws.sensors[sensorNumber].dio_2 = configs.dio2.Value;
            ws.sensors[sensorNumber].dio_3 = configs.dio3.Value;
            ws.sensors[sensorNumber].SensorSamplingMode = configs.samplingMode;
            ws.sensors[sensorNumber].OrientationEnabled = configs.orientationEnabled.Value;
            ws.sensors[sensorNumber].ConfigSensor();
        }

        /// <summary>
        /// Splits the value into low and high bytes in that order, because BitArray numbers bits
        /// from the least significant bit of the first byte; offset 0 to 15 then maps directly to
        /// the bit of the ushort. For example, bits 0x0100 with offset 8 returns true, and an
        /// offset outside 0 to 15 throws from the BitArray indexer.
        /// </summary>
        bool GetBit(ushort bits, int offset)
        {
            byte[] bytePair = new byte[2];
            bytePair[0] = (byte)bits;
            bytePair[1] = (byte)((bits >> 8));
            BitArray b = new BitArray(new byte[] { bytePair[0], bytePair[1] });
            return b[offset];
        }

        /// <summary>
        /// Uses the same byte split as GetBit, sets one bit, then rebuilds the ushort from the two
        /// bytes; SetBit(0x0000, 9, true) copies back {0x00, 0x02} and returns 0x0200.
        /// </summary>
        ushort SetBit(ushort bits, int offset, bool bit)
        {
            byte[] bytePair = new byte[2];
            bytePair[0] = (byte)bits;
            bytePair[1] = (byte)((bits >> 8));
            BitArray b = new BitArray(new byte[] { bytePair[0], bytePair[1] });
            b.Set(offset, bit);
            byte[] ba = new byte[2];
            b.CopyTo(ba, 0);
            return (ushort)(ba[0] + (ba[1] << 8));
        }

        /// <summary>
        /// Encodes a two-bit mode across two words at the same bit offset, with pin1 holding the
        /// high bit and pin2 the low bit: mode 2 sets the bit in pin1 and clears it in pin2, and
        /// mode 3 sets both. Modes outside 0 to 3 return both inputs unchanged, so the out
        /// parameters are always assigned.
        /// </summary>
        void SetSensorMode(ushort pin1, ushort pin2, int mode, int offset, out ushort p1, out ushort p2)
        {
            switch (mode)
            {
                case 0:
                    {
                        p1 = SetBit(pin1, offset, false);
                        p2 = SetBit(pin2, offset, false);
                        break;
                    }
                case 1:
                    {
                        p1 = SetBit(pin1, offset, false);
                        p2 = SetBit(pin2, offset, true);
                        break;
                    }
                case 2:
                    {
                        p1 = SetBit(pin1, offset, true);
                        p2 = SetBit(pin2, offset, false);
                        break;
                    }
                case 3:
                    {
                        p1 = SetBit(pin1, offset, true);
                        p2 = SetBit(pin2, offset, true);
                        break;
                    }
                default:
                    {
                        p1 = pin1;
                        p2 = pin2;
                        break;
                    }
            }
        }
        /// <summary>
        /// base.OnLoad runs first so the Load event fires before SetConfigType; iConfig stays null
        /// for the parameterless constructor and for types without a config control, so the call is
        /// skipped then.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (iConfig != null)
                iConfig.SetConfigType();
        }

        #region Button Event Handlers

        /// <summary>
        /// The form must have an Owner whose active control is a StatusControl, or the cast fails.
        /// The mode change goes to that control first, then the base is stopped before digital
        /// gains for this slot are sent, and it is restarted only after the dialog has closed.
        /// </summary>
        private void buttonApplyAndClose_Click(object sender, EventArgs e)
        {
            StatusControl statusControl = ((DF.Trigno.StatusControl)Owner.ActiveControl);
            statusControl.ChangeSensorSamplingMode(baseNum, sensorNumber);
            ws.StopBase();
            ws.UpdateDigitalGains(baseNum, sensorNumber - baseNum * 16);
            Close();
            ws.Start();
        }

        /// <summary>
        /// Hooked to Paint by the designer; the body is empty, so drawing is left to the base form.
        /// </summary>
        private void SensorSettings_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Closes the dialog as soon as it loses focus. This path skips the stop, gain update and
        /// restart done by Apply and Close, though changes already pushed by sensorConfigChanged
        /// remain in place.
        /// </summary>
        private void SensorSettings_Deactivate(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        /// <summary>
        /// The designer creates this button hidden. When shown and clicked, it passes -1 as the
        /// slot to UpdateDigitalGains in place of a per-base index, and it closes without stopping
        /// or restarting the base.
        /// </summary>
        private void buttonApplytoAll_Click(object sender, EventArgs e)
        {
            StatusControl statusControl = ((DF.Trigno.StatusControl)Owner.ActiveControl);
            ws.UpdateDigitalGains(baseNum, -1);
            Close();
        }

        /// <summary>
        /// Click handlers wired by the designer to the ID label and sensor picture; both bodies are
        /// empty.
        /// </summary>
        private void lbl_SensorId_Click(object sender, EventArgs e)
        {

        }

        private void pictureBox_SensorTypeImage_Click(object sender, EventArgs e)
        {

        }
    }
}

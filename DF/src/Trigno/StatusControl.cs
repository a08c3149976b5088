/*
 * A status panel for one or two connected sensor bases, with one tile per sensor slot. The
 * constructor counts the bases, builds the tile array and hides slots a base does not have. After
 * Start, a 500 ms timer polls the shared WS object and repaints each tile's signal bar, battery
 * bar, LED, icon and tooltip. The public methods for pairing, mode changes, settings, base reset
 * and sensors off mostly stop acquisition through WS, change WS sensor info or saved settings, and
 * call ws.Start again. Set ws before Start or any of these methods, since they use it without a
 * null check.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using TPMSupport;


namespace DF.Trigno
{
    /// <summary>
    /// Summary description for StatusControl.
    /// </summary>
    public class StatusControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Shared acquisition object that supplies sensor status, sensor info and start/stop
        /// control. The timer and most public methods use it unchecked, so it must be assigned
        /// before Start.
        /// </summary>
        public WS ws;

        /// <summary>
        /// Number of timer ticks still to skip. Start sets it to 5, so at the 500 ms interval the
        /// first refresh comes about 2.5 seconds after starting.
        /// </summary>
        private int ignoreUpdates = 0;
        /// <summary>
        /// Sensor settings dialog. It is created before InitializeComponent so the Enter, Move and
        /// MouseCaptureChanged handlers always have an instance to close. ShowSensorSettingsWindow
        /// replaces it with a new instance each time it opens one.
        /// </summary>
        private SensorSettingsAvanti sSettingsDlg;
        /// <summary>
        /// Number of connected bases found by the constructor. The timer polls 16 slots per base.
        /// </summary>
        public int BaseCount = 0;
        /// <summary>
        /// Tiles indexed by base * 16 + slot, with slot counted from zero. It holds 16 entries for
        /// one base and 32 for two. It stays unset when no base or more than two bases are found.
        /// </summary>
        private SensorStatus[] sensor;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Designer-created tiles for the first base. They fill sensor[0..15] in order.
        /// </summary>
        private SensorStatus s1;
        private SensorStatus s2;
        private SensorStatus s3;
        private SensorStatus s4;
        private SensorStatus s5;
        private SensorStatus s6;
        private SensorStatus s7;
        private SensorStatus s8;
        private SensorStatus s9;
        private SensorStatus s10;
        private SensorStatus s11;
        private SensorStatus s12;
        private SensorStatus s13;
        private SensorStatus s14;
        private SensorStatus s15;
        private SensorStatus s16;
        private System.Windows.Forms.Button ResetBase;
        private System.Windows.Forms.Button SensorsOff;
        /// <summary>
        /// Vertical bar between the two bases' columns. It is shown, and shortened, only when two
        /// bases are connected.
        /// </summary>
        private System.Windows.Forms.Panel panelBaseDivider;


        /// <summary>
        /// Gives callers the same tile array the control uses, not a copy.
        /// </summary>
        public SensorStatus[] SensorStatus
        {
            get { return sensor; }
        }
        

        public void UpdateSensorMode(SensorInfo sensor, int sensorNumber)
        {
        }
        /// <summary>
        /// One communication object per connected base, in base order. ResetBase_Click and
        /// SensorsOff_Click send commands through each of them.
        /// </summary>
        List<BaseComms> comms = new List<BaseComms>();
        /// <summary>
        /// Slot count reported by each base, indexed by base number. Only two entries exist.
        /// </summary>
        int[] nSensors = new int[2];


        /// <summary>
        /// Builds the tile layout from the hardware that is connected when the control is created.
        /// Later changes to the connected bases are not reflected.
        /// </summary>
        public StatusControl()
        {
            sSettingsDlg = new SensorSettingsAvanti();

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The base count decides which branch below builds the tile array, and how many times
            // the timer loop runs on each tick.
            BaseCount = BaseComms.CountConnectedBases();
            for (int ix = 0; ix < BaseCount; ix++)
            {

                comms.Add(new BaseComms(ix));


                // A base smaller than 16 slots gets its extra tiles hidden at the end of the
                // constructor.
                nSensors[ix] = comms[ix].BaseSize();
            }
            if (BaseCount == 1)
            {

                // With one base, the 16 designer tiles fill the array directly.
                sensor = new SensorStatus[16];
                sensor[0] = s1;
                sensor[1] = s2;
                sensor[2] = s3;
                sensor[3] = s4;
                sensor[4] = s5;
                sensor[5] = s6;
                sensor[6] = s7;
                sensor[7] = s8;
                sensor[8] = s9;
                sensor[9] = s10;
                sensor[10] = s11;
                sensor[11] = s12;
                sensor[12] = s13;
                sensor[13] = s14;
                sensor[14] = s15;
                sensor[15] = s16;

            }
            else if (BaseCount == 2)
            {
                sensor = new SensorStatus[32];
                sensor[0] = s1;
                sensor[1] = s2;
                sensor[2] = s3;
                sensor[3] = s4;
                sensor[4] = s5;
                sensor[5] = s6;
                sensor[6] = s7;
                sensor[7] = s8;
                sensor[8] = s9;
                sensor[9] = s10;
                sensor[10] = s11;
                sensor[11] = s12;
                sensor[12] = s13;
                sensor[13] = s14;
                sensor[14] = s15;
                sensor[15] = s16;
                // The divider starts at 342 pixels tall and loses 81 pixels for each unused row of
                // four tiles. For a largest base of 8 sensors, (8 + 3) / 4 = 2 rows are used, so
                // (4 - 2) * 81 = 162 pixels are removed. A base of 16 removes nothing.
                panelBaseDivider.Visible = true;
                panelBaseDivider.Height -= (4 - (Math.Max(nSensors[0], nSensors[1]) + 3) / 4) * 81;
                // Tiles 17 to 32 are generated at run time as copies of tiles 1 to 16, shifted
                // right to sit beside the divider.
                for (int ix = 16; ix < 32; ix++)
                {
                    sensor[ix] = MakeSensorStatus(ix);
                }
            }
            else if (BaseCount > 2)
            {
                // Only a message is shown here; the tile array is not built in this case.
                MessageBox.Show("More than 2 bases are not supported.");
            }
            // Hides the highest-numbered tiles in each base's block of 16. For example, a base
            // that reports 8 sensors hides block positions 15 down to 8, so only its first eight
            // tiles stay visible.
            for (int b = 0; b < BaseCount; b++)
            {
                for (int ix = 0; ix < 16 - nSensors[b]; ix++)
                {
                    sensor[(15 - ix) + (b * 16)].Visible = false;
                }
            }
        }
        /// <summary>
        /// When the flag is true, shows the 16 first-base tiles and raises each to the front. Show
        /// sets Visible, so any of these tiles the constructor hid become visible again. Tiles 17
        /// to 32 are not touched.
        /// </summary>
        public void ShowSensorStatus(bool statwinclosed)
        {
            if (statwinclosed)
            {
                s1.Show();
                s1.BringToFront();
                s2.Show();
                s2.BringToFront();
                s3.Show();
                s3.BringToFront();
                s4.Show();
                s4.BringToFront();
                s5.Show();
                s5.BringToFront();
                s6.Show();
                s6.BringToFront();
                s7.Show();
                s7.BringToFront();
                s8.Show();
                s8.BringToFront();
                s9.Show();
                s9.BringToFront();
                s10.Show();
                s10.BringToFront();
                s11.Show();
                s11.BringToFront();
                s12.Show();
                s12.BringToFront();
                s13.Show();
                s13.BringToFront();
                s14.Show();
                s14.BringToFront();
                s15.Show();
                s15.BringToFront();
                s16.Show();
                s16.BringToFront();
            }
        }
        /// <summary>
        /// Subscribes the handler to PairInitiated on every entry in the tile array. It needs the
        /// array the constructor built, so call it after construction.
        /// </summary>
        public void SetPairHandler(EventHandler PairInitiated_Click)
        {
            for (int i = 0; i < sensor.Length; i++)
            {
                sensor[i].PairInitiated += PairInitiated_Click;
            }
        }
        /// <summary>
        /// Copies the look of the designer tile whose SensorNumber is sensorNum - 15. For sensorNum
        /// 16, that is tile 1, and the copy becomes "s17" with SensorNumber 17 and TabIndex 16. It
        /// returns null if no reference tile is found.
        /// </summary>
        private SensorStatus MakeSensorStatus(int sensorNum)
        {
            SensorStatus ReferenceCtrl = null;
            foreach (Control ctrl in this.Controls)
            {
                // The generated tiles carry SensorNumber 17 and up, so they never match the 1 to
                // 16 reference search on later calls.
                if (ctrl is SensorStatus // ...and reference sensor number is expected
                    && ((SensorStatus)ctrl).SensorNumber == sensorNum - 15)
                {
                    ReferenceCtrl = (SensorStatus)ctrl;
                    break;
                }
            }
            if (ReferenceCtrl == null)
            {
                return null;
            }
            SensorStatus NewCtrl = new SensorStatus();
            NewCtrl.BackgroundImage = ReferenceCtrl.BackgroundImage;
            NewCtrl.BackgroundImageLayout = ReferenceCtrl.BackgroundImageLayout;
            // Keeps the reference tile's row and moves the copy right by the control's full width
            // plus 7 pixels. With the designer width of 450, tile 1 at X 3 gives a copy at X 460,
            // just right of the divider at X 453.
            NewCtrl.Location = new Point(ReferenceCtrl.Location.X + Width + 7, ReferenceCtrl.Location.Y);
            NewCtrl.Name = "s" + (sensorNum + 1);
            NewCtrl.SensorNumber = sensorNum + 1;
            NewCtrl.Size = ReferenceCtrl.Size;
            NewCtrl.TabIndex = sensorNum;
            Controls.Add(NewCtrl);

            return NewCtrl;
        }

        /// <summary>
        /// Exposes the polling timer itself, so callers can change its interval or subscribe to its
        /// Tick.
        /// </summary>
        public Timer RefreshTimer
        {
            get { return timer1; }
        }
        /// <summary>
        /// Resets the skip counter before starting, so each restart waits five ticks before the
        /// tiles repaint.
        /// </summary>
        public void Start()
        {
            ignoreUpdates = 5;
            timer1.Start();
        }
        public void Stop()
        {
            timer1.Stop();
        }


        /// <summary>
        /// Byte 0 of the BitArray is the low byte, so offset 0 is the least significant bit and
        /// offset 8 is bit 0 of the high byte. Offsets outside 0 to 15 throw.
        /// </summary>
        private Boolean GetBit(UInt16 bits, int offset)
        {
            BitArray ba = new BitArray(new byte[] { (byte)bits, (byte)(bits >> 8) });
            return ba[offset];
        }
        /// <summary>
        /// Sets one bit through a BitArray and rebuilds the 16-bit value, low byte first. For
        /// example, bits 0x0001, offset 9, true gives bytes {0x01, 0x02} and returns 0x0201.
        /// </summary>
        private UInt16 SetBit(UInt16 bits, int offset, Boolean bit)
        {
            byte[] bytes = new byte[] { (byte)bits, (byte)(bits >> 8) };
            BitArray ba = new BitArray(bytes);
            ba.Set(offset, bit);
            ba.CopyTo(bytes, 0);
            return (UInt16)(bytes[0] + (bytes[1] << 8));
        }
        /// <summary>
        /// Stores a two-bit mode across two words at the same bit offset: pin1 takes the high bit
        /// and pin2 the low bit. Mode 2 sets the bit in p1 and clears it in p2. A mode outside 0 to
        /// 3 returns both words unchanged.
        /// </summary>
        private void SetSensorMode(UInt16 pin1, UInt16 pin2, int offset, int mode, out UInt16 p1, out UInt16 p2)
        {
            switch (mode)
            {
                case 0:
                    p1 = SetBit(pin1, offset, false);
                    p2 = SetBit(pin2, offset, false);
                    break;
                case 1:
                    p1 = SetBit(pin1, offset, false);
                    p2 = SetBit(pin2, offset, true);
                    break;
                case 2:
                    p1 = SetBit(pin1, offset, true);
                    p2 = SetBit(pin2, offset, false);
                    break;
                case 3:
                    p1 = SetBit(pin1, offset, true);
                    p2 = SetBit(pin2, offset, true);
                    break;
                default:
                    p1 = pin1;
                    p2 = pin2;
                    break;
            }
        }

        /// <summary>
        /// Here sn is one-based within base bn. Acquisition is stopped, the settings for bn are
        /// saved, the mode is written into WS sensor info, and acquisition is started again, in
        /// that order.
        /// </summary>
        public void ChangeSensorMode(int bn, int sn, int mode)
        {
            ws.StopBase();
            WSSettings settings = WSSettingsManager.Get().Settings[bn];
            WSSettingsManager.Get().SaveSettings(true, bn);
            ws.sensorInfo[bn][sn - 1].mode = mode;
            ws.Start();
        }

        /// <summary>
        /// Here sn is a zero-based index across both bases. For bn 1 and sn 18, it updates
        /// sensorInfo[1][2] and sensors[18] with the sampling mode WSSettings reports for slot 2 of
        /// base 1.
        /// </summary>
        public void ChangeSensorSamplingMode(int bn, int sn)
        {
            ws.sensorInfo[bn][sn - bn * 16].mode = WSSettings.GetSensorSamplingMode(sn - bn * 16, bn);
            ws.sensors[sn].SensorSamplingMode = WSSettings.GetSensorSamplingMode(sn - bn * 16, bn);
        }
        /// <summary>
        /// For every tile whose displayed SensorType equals type, stops the base, saves the
        /// settings for bn and writes the mode into WS sensor info. This method itself never
        /// restarts acquisition.
        /// </summary>
        public void ChangeAllSameTypeSensorMode(SensorBase sensType, int bn, int type, int mode)
        {
            if (bn == 0)
            {
                // With bn 0, every tile in the array is checked, including the second base's block
                // when two bases exist.
                for (int ix = 0; ix < sensor.Length; ix++)
                {
                    if (sensor[ix].SensorType == type)
                    {
                        ws.StopBase();
                        WSSettings settings = WSSettingsManager.Get().Settings[bn];
                        WSSettingsManager.Get().SaveSettings(true, bn);
                        ws.sensorInfo[bn][ix].mode = mode;
                    }
                }
            }
            else
            {
                // For a later base, the first-base block and the rest of the array are checked in
                // separate loops. Both write into sensorInfo[bn] at the tile index.
                for (int ix = 0; ix < 16; ix++)
                {
                    if (sensor[ix].SensorType == type)
                    {
                        ws.StopBase();
                        WSSettings settings = WSSettingsManager.Get().Settings[bn-1];
                        WSSettingsManager.Get().SaveSettings(true, bn);
                        ws.sensorInfo[bn][ix].mode = mode;
                    }
                }
                for (int ix = 16; ix < sensor.Length; ix++)
                {
                    if (sensor[ix].SensorType == type)
                    {
                        ws.StopBase();
                        WSSettings settings = WSSettingsManager.Get().Settings[bn];
                        WSSettingsManager.Get().SaveSettings(true, bn);
                        ws.sensorInfo[bn][ix].mode = mode;
                    }
                }
            }
        }
        /// <summary>
        /// Runs every 500 ms while the timer is started. The first loop repaints each slot from its
        /// current status. The second loop marks slots taken over by a sensor that spans several
        /// slots.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (ignoreUpdates > 0)
            {
                ignoreUpdates--;
                return;
            }

            // Gives the settings dialog the WS object once ws is available, if the dialog has none
            // yet.
            if (ws != null && sSettingsDlg.ws == null)
            {
                sSettingsDlg.ws = ws;
            }

            SensorBase tmp;
            float sig;
            float dropped;
            float batt;
            bool test;
            // Slot ix belongs to base ix / 16 at position ix % 16. For example, ix 20 is base 1,
            // slot 4.
            for (int ix = 0; ix < 16 * BaseCount; ix++)
            {
                ws.GetStatus(ix, out tmp);
                dropped = tmp.GetDroppedFramesAvg();
                // Converts the dropped-frame average into a percentage of 222. For example, 44.4
                // dropped frames gives sig 20. The signal bar and LED thresholds below are applied
                // to this value.
                sig = dropped / 222f * 100f;
                batt = tmp.batteryVoltage;
                test = tmp.selfTestPassed;
                bool mismatch = false;

                SensorInfo si = ws.GetSensorInfo(ix/16, ix%16);
                // A slot is checked for a mismatch when it has no stored info, or when the stored
                // serial differs from the ID the base reports.
                if(si == null || (long)si.Serial != ws.GetSensorId(ix))
                {
                    // A mismatch is flagged only when a sensor was paired before (stored serial is
                    // not 0) and the signal is at or below 30 percent. A silent slot is not
                    // reported as a mismatch.
                    if(si != null && si.Serial != 0)
                    {
                        if (sig <= 30.0f)
                        {
                            mismatch = true;
                            sensor[ix].LedColor = 2;
                            sensor[ix].SignalBar = 4;
                            sensor[ix].BattBar = 4;
                            sensor[ix].defaultToolTip = "Current sensor does not match last paired sensor.  Re-pair the sensor." + Environment.NewLine +
                                "Current sensor: " + string.Format("SID-{0:0000}", tmp.sensorID) + " firmware " + this.GetSensorFirmwareString(tmp.sensorFw, tmp.sensorType) +
                                Environment.NewLine + "Last paired sensor: " + (si == null ? "none" : string.Format("SID-{0:0000}", si.Serial)) + (si == null ? "none" : "firmware " + GetSensorFirmwareString(si.Firmware, si.Type));
                            sensor[ix].SetToolTip(sensor[ix].defaultToolTip);
                        }
                    }
                }
                // A mismatched tile keeps the red LED and worst bars set above, and its settings
                // button is disabled. The normal repaint below is skipped.
                if (mismatch)
                {
                    sensor[ix].EnableSensorSettingsButton(false);
                }

                if (!mismatch)
                {
                    // Bar 0 means fewer than 2 dropped frames. Bars 1 to 3 cover signal up to 10,
                    // 20 and 30 percent, and anything above 30 gives bar 4. For example, sig 15
                    // gives bar 2.
                    if (dropped < 2.0f)
                    {
                        sensor[ix].SignalBar = 0;
                    }
                    else if (sig <= 10.0f)
                    {
                        sensor[ix].SignalBar = 1;
                    }
                    else if (sig <= 20.0f)
                    {
                        sensor[ix].SignalBar = 2;
                    }
                    else if (sig <= 30.0f)
                    {
                        sensor[ix].SignalBar = 3;
                    }
                    else
                    {
                        sensor[ix].SignalBar = 4;
                    }

                    // Above 30 percent the LED becomes color 1 and the status's self-test flag is
                    // forced to true, so the self-check shown later passes. Otherwise the LED is
                    // color 0.
                    if (sig > 30.0f)
                    {
                        sensor[ix].LedColor = 1;
                        tmp.selfTestPassed = true; //hack to clear selftest icon if signal returns
                    }
                    else
                    {
                        sensor[ix].LedColor = 0;
                    }
                    // 0 = 4.103, 25 = 3.927, 50 = 3.75, 75 = 3.572, 100 = 3.395
                    if (batt > 4.02)
                    {
                        // Each voltage threshold lies between two adjacent points of the table
                        // above. Bar 0 needs more than 4.02 V. For example, a 3.7 V reading gives
                        // bar 2.
                        sensor[ix].BattBar = 0;
                    }
                    else if (batt > 3.84)
                    {
                        sensor[ix].BattBar = 1;
                    }
                    else if (batt > 3.66)
                    {
                        sensor[ix].BattBar = 2;
                    }
                    else if (batt > 3.48)
                    {
                        sensor[ix].BattBar = 3;
                    }
                    else
                    {
                        sensor[ix].BattBar = 4;
                    }
                    // A slot with no stored info also ends up in the catch here, through
                    // si.Serial, and its icon stays as it was.
                    try
                    {
                        if (si.Serial == 0)
                        {
                            //if no sensor was paired
                            //set the icon type to the type of sensor plugged in, and update the sensor info with that type (so that
                            //the sensor dialogs are appropriate type for attempting to pair with the wrong type sensor
                            sensor[ix].SensorType = tmp.sensorType;
                            // Writes the detected type back into WS sensor info, so later settings
                            // dialogs for this unpaired slot use that type.
                            ws.sensorInfo[ix / 16][ix % 16].Type = tmp.sensorType;
                        }
                        else
                        {
                            //if a sensor was paired, set the last paired sensor type as the icon type
                            sensor[ix].SensorType = ws.GetSensorType(ix);
                        }
                    }
                    catch (Exception)
                    {
                        //this can happen if the x2 base is just plugged in to the computer because the base hasn't had
                        //a chance to enumerate the x16s.  Don't try to set the icon in this case.
                    }

                    // A zero sensor ID or zero firmware is treated as an empty slot. The tooltip
                    // reads "No sensor" and the settings button is disabled.
                    if (tmp.sensorID == 0 || tmp.sensorFw == 0)
                    {
                        sensor[ix].defaultToolTip = "No sensor";
                        sensor[ix].SetToolTip(sensor[ix].defaultToolTip);
                        sensor[ix].EnableSensorSettingsButton(false);
                    }
                    else
                    {
                        sensor[ix].defaultToolTip = "Current sensor: " + string.Format("SID-{0:0000}", tmp.sensorID) + " firmware " + this.GetSensorFirmwareString(tmp.sensorFw, tmp.sensorType);
                        sensor[ix].SetToolTip(sensor[ix].defaultToolTip);
                        sensor[ix].EnableSensorSettingsButton(true);
                    }

                    sensor[ix].SetSelfCheckPassed(test);
                }

                // The Reset Base and Sensors Off buttons are enabled only in monitor mode. They
                // are set on every pass of the loop, from the same WS query.
                if (!ws.InMonitorMode())
                {
                    ResetBase.Enabled = false;
                    SensorsOff.Enabled = false;
                }
                else
                {
                    ResetBase.Enabled = true;
                    SensorsOff.Enabled = true;
                }
            }
            // Second pass over the WS sensor list. A slot is covered when it belongs to a sensor
            // spanning several slots but is not that sensor's parent slot.
            SensorBase[] sl = ws.sensors;
            for (int i = 0; i < sl.Length; i++)
            {
                SensorBase q = sl[i];
                int index = ws.GetParentSlot(i, q.SlotCount);
                SensorBase myparent = sl[index];
                ws.GetStatus(index, out tmp);
                if (q.SlotCount > 1)
                {
                    // A covered slot is locked only while its parent also spans several slots and
                    // reports more than 3.3 V. It then gets the multi-slot image, a disabled pair
                    // button and a tooltip naming the parent's one-based number.
                    if (i != index && myparent.SlotCount > 1 && tmp.batteryVoltage > 3.3)
                    {
                        sensor[i].pairButton.Enabled = false;
                        sensor[i].BackgroundImage = Properties.Resources.sensorMulti;
                        sensor[i].SetToolTip("Sensor slot being used by Sensor " + (index + 1));
                    }
                    else
                    {
                        // Every other slot of a multi-slot sensor gets the normal image, an
                        // enabled pair button and the tooltip set in the first pass. Single-slot
                        // sensors are not touched here.
                        sensor[i].pairButton.Enabled = true;
                        sensor[i].BackgroundImage = Properties.Resources.sensor;
                        sensor[i].SetToolTip(sensor[i].defaultToolTip);
                    }
                }
            }

        }
        /// <summary>
        /// Formats firmware as "high-low". For type 14 and up, each byte's decimal text is read
        /// back as hex before formatting, so the digits shown match the decimal value: fw 0x0A22
        /// gives "10-34". Lower types print raw hex bytes, so the same value gives "0a-22".
        /// </summary>
        public string GetSensorFirmwareString(UInt16 fw, int type)
        {
            string sensorFirmwareString = "";
            if (type >= 14)
            {
                sensorFirmwareString = string.Format("{0:x2}-{1:x2}", Int16.Parse((fw >> 8).ToString(), System.Globalization.NumberStyles.HexNumber), Int16.Parse((fw & 0xFF).ToString(), System.Globalization.NumberStyles.HexNumber));
            }
            else
            {
                sensorFirmwareString = string.Format("{0:x2}-{1:x2}", fw >> 8, fw & 0xff);
            }
            return sensorFirmwareString;
        }
        /// <summary>
        /// Here n is the one-based tile number across both bases. The dialog opens only in monitor
        /// mode; during acquisition an error box is shown instead.
        /// </summary>
        public void ShowSensorSettings(int n)
        {
            if (!ws.InMonitorMode())
            {
                MessageBox.Show("Can't show settings while acquiring data!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ShowSensorSettingsWindow(n);
        }
        /// <summary>
        /// Maps n to base (n - 1) / 16 and slot (n - 1) % 16. For example, n 20 opens base 1, slot
        /// 3. A new modal dialog is built each time and owned by this control.
        /// </summary>
        public void ShowSensorSettingsWindow(int n)
        {

            SensorInfo si = new SensorInfo();
            si = ws.GetSensorInfo((n-1) / 16, (n-1) % 16);
            sSettingsDlg = new SensorSettingsAvanti(si, n - 1, (n-1)/16);
            sSettingsDlg.ws = ws;
            sSettingsDlg.StartPosition = FormStartPosition.CenterParent;
            sSettingsDlg.ShowDialog(this);

        }
        /// <summary>
        /// Splits on '.' or ',' and compares up to three integer parts, treating a missing part as
        /// 0. So "1.2" and "1.2.0" compare equal, and "3018" against "3020" returns -1. A part that
        /// is not a decimal integer makes Convert.ToInt32 throw.
        /// </summary>
        public static int CompareVersions(string strA, string strB)
        {
            char[] split = new char[] { '.', ',' };
            string[] versionAStrings = strA.Split(split,
                   StringSplitOptions.RemoveEmptyEntries);
            string[] versionBStrings = strB.Split(split,
                StringSplitOptions.RemoveEmptyEntries);
            int[] versionA = new int[3];
            int[] versionB = new int[3];
            for (int i = 0; i < 3; i++)
            {
                if (i + 1 > versionAStrings.Length)
                {
                    versionA[i] = 0;
                }
                else
                {
                    versionA[i] = Convert.ToInt32(versionAStrings[i]);
                }
                if (i + 1 > versionBStrings.Length)
                {
                    versionB[i] = 0;
                }
                else
                {
                    versionB[i] = Convert.ToInt32(versionBStrings[i]);
                }

            }
            return RecursiveCompareArrays(versionA, versionB, 0);
        }

        /// <summary>
        /// Walks both arrays from idx and returns -1 or 1 at the first differing part. It returns 0
        /// only after the last index matches. Both arrays must be the same length.
        /// </summary>
        static int RecursiveCompareArrays(int[] versionA, int[] versionB, int idx)
        {
            if (versionA[idx] < versionB[idx]) return -1;
            if (versionA[idx] > versionB[idx]) return 1;
            if (idx == versionA.Length - 1)
            {
                //yay we checked all the numbers
                return 0;
            }
            return RecursiveCompareArrays(versionA, versionB, idx + 1);

        }

        /// <summary>
        /// Here n is the one-based tile number across both bases: 1 to 16 is base 0, and 17 and up
        /// is base 1. Pairing requires monitor mode and stops the base before the pairing dialog
        /// runs.
        /// </summary>
        public void PairSensor(int n)
        {
            SensorInfo si = null;
            if (!ws.InMonitorMode())
            {
                MessageBox.Show("Can't pair while acquiring data!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ws.StopBase();
            PairingWait tk = new PairingWait();
            tk.sensorNumber = n - 1; //sn is the index number of the sensor in question
            tk.ShowDialog();

            // Returns here on cancel, before any WS sensor info or settings change.
            if (tk.DialogResult == DialogResult.Cancel)
            {
                return;
            }

            // Builds the firmware as four digits with no separator, using the same per-byte
            // conversion as GetSensorFirmwareString, so CompareVersions reads it as one number.
            string fwString;
            if (tk.sensorType >= 14)
            {
                fwString = string.Format("{0:x2}{1:x2}", Int16.Parse((tk.fw >> 8).ToString(), NumberStyles.HexNumber), Int16.Parse((tk.fw & 0xFF).ToString(), NumberStyles.HexNumber));
            }
            else
            {
                fwString = string.Format("{0:x2}{1:x2}", tk.fw >> 8, tk.fw & 0xff);
            }

            // Firmware floors by type: 3018 for types below 14 other than 11, 2566 for type 11,
            // and 4034 for types 14 and up. A sensor below its floor gets the out-of-date dialog,
            // and pairing ends without storing anything.
            if (CompareVersions(fwString, "3018") < 0 && tk.sensorType < 14 && tk.sensorType != 11)
            {
                PairOutOfDate pol = new PairOutOfDate();
                pol.sn = n;
                pol.fw = tk.fw;
                pol.serial = tk.id;
                pol.type = tk.sensorType;
                pol.ShowDialog();
                return;
            }
            if(CompareVersions(fwString, "2566") < 0 && tk.sensorType == 11)
            {
                PairOutOfDate pol = new PairOutOfDate();
                pol.sn = n;
                pol.fw = tk.fw;
                pol.serial = tk.id;
                pol.type = tk.sensorType;
                pol.ShowDialog();
                return;
            }
            if (CompareVersions(fwString, "4034") < 0 && tk.sensorType >= 14)
            {
                PairOutOfDate pol = new PairOutOfDate();
                pol.sn = n;
                pol.fw = tk.fw;
                pol.serial = tk.id;
                pol.type = tk.sensorType;
                pol.ShowDialog();
                return;
            }

            // For type 31, all slot updates are skipped and only the base restart at the end runs.
            if (tk.sensorType != 31)
            {
                SensorBase s;


                for (int b = 0; b < ws.BaseCount; b++)
                {
                    // Clears this serial from every slot on every base, so it is paired to only
                    // one location. If the target slot held it, that slot is reset too before si
                    // is read.
                    for (int ix = 0; ix < ws.sensorInfo[b].Length; ix++)
                    {
                        //set it to default if this serial number will be paired to a new location		
                        if (ws.sensorInfo[b][ix].Serial == tk.id)
                        {
                            ws.sensorInfo[b][ix] = new SensorInfo();
                        }
                    }
                }
                //populate the new sensor info
                if (n < 17)
                {
                    si = ws.GetSensorInfo(0, n - 1);
                }
                else
                {
                    si = ws.GetSensorInfo(1, n - 17);
                }
                si.Type = tk.sensorType;
                si.Serial = tk.id;
                si.Firmware = tk.fw;
                si.Type = tk.sensorType;
                //then open the pair complete window
                PairComplete pc = new PairComplete();
                pc.si = si;
                pc.sn = n;
                pc.factory = si.Factory;
                pc.ShowDialog();

                s = new SensorBase();
                //Define the SensorBase on this pairing
                switch (si.Type)
                {
                    case 0:
                        s = new SensorTrignoDefault(0);
                        break;
                    case 1:
                        s = new SensorTrignoSpringContact();
                        break;
                    case 2:
                        s = new SensorTrignoSnapLead();
                        break;
                    case 3:
                        s = new SensorTrignoDefault(3);
                        break;
                    case 4:
                        s = new SensorTrignoFSR();
                        break;
                    case 5:
                        s = new SensorTrignoEKG();
                        break;
                    case 6:
                        s = new SensorTrignoLoadCellAdapter();
                        break;
                    case 7:
                        s = new SensorTrignoGoniometerAdapter();
                        break;
                    case 9:
                        s = new SensorTrignoMiniHead();
                        break;
                    case 10:
                        s = new SensorTrignoAnalogAdapter();
                        break;
                    case 11:
                        s = new SensorTrignoIMU();
                        break;
                    case 12:
                        s = new SensorTrignoTriggerAdapter();
                        break;
                    case 13:
                        s = new SensorTrignoDR();
                        break;
                    case 14:
                        s = new SensorTrignoAvanti();
                        break;
                    case 16:
                        s = new SensorTrignoQuattro();
                        break;
                    case 17:
                        s = new SensorTrignoGalileo();
                        break;
                    case 18:
                        s = new SensorTrignoBtSnapLead();
                        break;
                    case 19:
                        s = new SensorTrignoBtSpringContact();
                        break;
                    case 20:
                        s = new SensorTrignoBtFSR();
                        break;
                    case 21:
                        s = new SensorTrignoBtEKG();
                        break;
                    case 22:
                        s = new SensorTrignoBtLoadCellAdapter();
                        break;
                    case 23:
                        s = new SensorTrignoBtGoniometerAdapter();
                        break;
                    case 24:
                        s = new SensorTrignoBtMiniHead();
                        break;
                    case 25:
                        s = new SensorTrignoBtAnalogAdapter();
                        break;
                    case 27:
                        s = new SensorTrignoBtDoubleMini();
                        break;
                    case 28:
                        s = new SensorTrignoBtDoubleSnap();
                        break;
                }
                // Both branches store si into the slot and push gain and offset to WS. Non-factory
                // sensors first get gain 1 and offset 0 on four channels.
                if (si.Factory)
                {
                    if (n < 17)
                    {
                        ws.sensorInfo[0][n - 1] = si;
                    }
                    else
                    {
                        ws.sensorInfo[1][n - 17] = si;
                    }
                    ws.UpdateGainAndOffset(n - 1, si);
                    ws.UpdateGainAndOffset(n - 1, si, s);
                }
                else
                {
                    for (int j = 0; j < 4; j++)
                    {
                        si.Gain[j] = 1f;
                        si.Offset[j] = 0;
                    }
                    if (n < 17)
                    {
                        ws.sensorInfo[0][n - 1] = si;
                    }
                    else
                    {
                        ws.sensorInfo[1][n - 17] = si;
                    }
                    ws.UpdateGainAndOffset(n - 1, si);
                    ws.UpdateGainAndOffset(n - 1, si, s);
                }
                // Marks WS as holding changes. The per-sensor settings below are then saved for
                // the base that owns the slot.
                ws.FlashModified = true;
                if (n < 17)
                {
                    WSSettings settings = WSSettingsManager.Get().Settings[0];
                    settings.SensorSampleMode[n - 1] = s.SensorSamplingMode;
                    // The gain and offset tables are filled from WSSettings by slot index, type
                    // and channel number. Channel 0 goes to the HF entry and channels 1 to 3 to
                    // the LF entries.
                    settings.HFChannelGain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 0, 0);
                    settings.LFChannel1Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 1, 0);
                    settings.LFChannel2Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 2, 0);
                    settings.LFChannel3Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 3, 0);
                    settings.HFChannelOffsets[n - 1] = WSSettings.GetSensorOffset(n - 1, si.Type, 0, 0);
                    settings.LFChannel1Offsets[n - 1] = WSSettings.GetSensorOffset(n - 1, si.Type, 1, 0);
                    settings.LFChannel2Offsets[n - 1] = WSSettings.GetSensorOffset(n - 1, si.Type, 2, 0);
                    settings.LFChannel3Offsets[n - 1] = WSSettings.GetSensorOffset(n - 1, si.Type, 3, 0);
                    // Type 11 also fills nine IM channel gains, numbered 1 to 9.
                    if (si.Type == 11)
                    {
                        settings.ImChannel1Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 1, 0);
                        settings.ImChannel2Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 2, 0);
                        settings.ImChannel3Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 3, 0);
                        settings.ImChannel4Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 4, 0);
                        settings.ImChannel5Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 5, 0);
                        settings.ImChannel6Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 6, 0);
                        settings.ImChannel7Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 7, 0);
                        settings.ImChannel8Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 8, 0);
                        settings.ImChannel9Gain[n - 1] = WSSettings.GetSensorGain(n - 1, si.Type, 9, 0);
                    }
                    WSSettingsManager.Get().SaveSettings(true, 0);
                }
                else
                {
                    // For base 1, x8SensorIndex - 1 equals n - 17, the same slot used for
                    // sensorInfo above. For example, n 18 writes index 1 of the base 1 settings.
                    const int offset = 16;
                    int x8SensorIndex = n - offset;
                    WSSettings settings = WSSettingsManager.Get().Settings[1];
                    settings.SensorSampleMode[x8SensorIndex - 1] = s.SensorSamplingMode;
                    settings.HFChannelGain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 0, 1);
                    settings.LFChannel1Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 1, 1);
                    settings.LFChannel2Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 2, 1);
                    settings.LFChannel3Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 3, 1);
                    settings.HFChannelOffsets[x8SensorIndex - 1] = WSSettings.GetSensorOffset(x8SensorIndex - 1, si.Type, 0, 0);
                    settings.LFChannel1Offsets[x8SensorIndex - 1] = WSSettings.GetSensorOffset(x8SensorIndex - 1, si.Type, 1, 0);
                    settings.LFChannel2Offsets[x8SensorIndex - 1] = WSSettings.GetSensorOffset(x8SensorIndex - 1, si.Type, 2, 0);
                    settings.LFChannel3Offsets[x8SensorIndex - 1] = WSSettings.GetSensorOffset(x8SensorIndex - 1, si.Type, 3, 0);
                    if (si.Type == 11)
                    {
                        settings.ImChannel1Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 1, 0);
                        settings.ImChannel2Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 2, 0);
                        settings.ImChannel3Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 3, 0);
                        settings.ImChannel4Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 4, 0);
                        settings.ImChannel5Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 5, 0);
                        settings.ImChannel6Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 6, 0);
                        settings.ImChannel7Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 7, 0);
                        settings.ImChannel8Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 8, 0);
                        settings.ImChannel9Gain[x8SensorIndex - 1] = WSSettings.GetSensorGain(x8SensorIndex - 1, si.Type, 9, 0);
                    }
                    WSSettingsManager.Get().SaveSettings(true, 1);
                }
            }
            // Restarts acquisition on every path past the cancel and firmware checks, including
            // type 31.
            ws.Start();
        }

        /// <summary>
        /// Stops the base, sends command 250 to each base, shows one result box per base, then
        /// restarts and restores the cursor. A failure on one base does not stop the others from
        /// being sent the command.
        /// </summary>
        public void ResetBase_Click(object sender, System.EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            ws.StopBase();
            int count;
            foreach (BaseComms c in comms)
            {
                if (!c.SendCommandWithReply(250, 0, null, out count))
                {
                    MessageBox.Show("Failed to reset base!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("The base has been reset.", "Confirmation.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            ws.Start();
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Same flow as the reset handler but with command 248. It has no wait cursor and still
        /// restarts acquisition after each base has been sent the command.
        /// </summary>
        public void SensorsOff_Click(object sender, System.EventArgs e)
        {
            ws.StopBase();
            int count;
            foreach (BaseComms c in comms)
            {
                if (!c.SendCommandWithReply(248, 0, null, out count))
                {
                    MessageBox.Show("Failed to turn off sensors!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Sensors have been turned off.", "Confirmation.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            ws.Start();
        }

        /// <summary>
        /// Closes the dialog instance currently held in sSettingsDlg when the control gains focus.
        /// The Move and MouseCaptureChanged handlers below do the same.
        /// </summary>
        private void StatusControl_Enter(object sender, EventArgs e)
        {
            sSettingsDlg.Close();
        }

        private void StatusControl_Move(object sender, EventArgs e)
        {
            sSettingsDlg.Close();
        }

        private void StatusControl_MouseCaptureChanged(object sender, EventArgs e)
        {
            sSettingsDlg.Close();           
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The tiles made at run time were added to Controls, so they are disposed with the
            // other child controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusControl));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SensorsOff = new System.Windows.Forms.Button();
            this.ResetBase = new System.Windows.Forms.Button();
            this.panelBaseDivider = new System.Windows.Forms.Panel();
            this.s16 = new DF.Trigno.SensorStatus();
            this.s15 = new DF.Trigno.SensorStatus();
            this.s14 = new DF.Trigno.SensorStatus();
            this.s13 = new DF.Trigno.SensorStatus();
            this.s12 = new DF.Trigno.SensorStatus();
            this.s11 = new DF.Trigno.SensorStatus();
            this.s10 = new DF.Trigno.SensorStatus();
            this.s9 = new DF.Trigno.SensorStatus();
            this.s8 = new DF.Trigno.SensorStatus();
            this.s7 = new DF.Trigno.SensorStatus();
            this.s6 = new DF.Trigno.SensorStatus();
            this.s5 = new DF.Trigno.SensorStatus();
            this.s4 = new DF.Trigno.SensorStatus();
            this.s3 = new DF.Trigno.SensorStatus();
            this.s2 = new DF.Trigno.SensorStatus();
            this.s1 = new DF.Trigno.SensorStatus();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // SensorsOff
            // 
            this.SensorsOff.Image = global::DF.Properties.Resources.turnoff;
            this.SensorsOff.Location = new System.Drawing.Point(342, 3);
            this.SensorsOff.Name = "SensorsOff";
            this.SensorsOff.Size = new System.Drawing.Size(107, 42);
            this.SensorsOff.TabIndex = 17;
            this.SensorsOff.Text = "Sensors Off";
            this.SensorsOff.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.SensorsOff.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.SensorsOff.UseVisualStyleBackColor = true;
            this.SensorsOff.Click += new System.EventHandler(this.SensorsOff_Click);
            // 
            // ResetBase
            // 
            this.ResetBase.Image = global::DF.Properties.Resources.refresh;
            this.ResetBase.Location = new System.Drawing.Point(229, 3);
            this.ResetBase.Name = "ResetBase";
            this.ResetBase.Size = new System.Drawing.Size(107, 42);
            this.ResetBase.TabIndex = 16;
            this.ResetBase.Text = "Reset Base";
            this.ResetBase.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ResetBase.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.ResetBase.UseVisualStyleBackColor = true;
            this.ResetBase.Click += new System.EventHandler(this.ResetBase_Click);
            // 
            // panelBaseDivider
            // 
            this.panelBaseDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelBaseDivider.BackColor = System.Drawing.Color.Black;
            this.panelBaseDivider.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelBaseDivider.Location = new System.Drawing.Point(453, 56);
            this.panelBaseDivider.Name = "panelBaseDivider";
            this.panelBaseDivider.Size = new System.Drawing.Size(3, 342);
            this.panelBaseDivider.TabIndex = 18;
            this.panelBaseDivider.Visible = false;
            // 
            // s16
            // 
            this.s16.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s16.BackgroundImage")));
            this.s16.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s16.BattBar = 4;
            this.s16.LedColor = 1;
            this.s16.Location = new System.Drawing.Point(342, 313);
            this.s16.Name = "s16";
            this.s16.SensorNumber = 16;
            this.s16.SensorType = -1;
            this.s16.SignalBar = 4;
            this.s16.Size = new System.Drawing.Size(107, 79);
            this.s16.TabIndex = 15;
            // 
            // s15
            // 
            this.s15.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s15.BackgroundImage")));
            this.s15.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s15.BattBar = 4;
            this.s15.LedColor = 1;
            this.s15.Location = new System.Drawing.Point(229, 313);
            this.s15.Name = "s15";
            this.s15.SensorNumber = 15;
            this.s15.SensorType = -1;
            this.s15.SignalBar = 4;
            this.s15.Size = new System.Drawing.Size(107, 79);
            this.s15.TabIndex = 14;
            // 
            // s14
            // 
            this.s14.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s14.BackgroundImage")));
            this.s14.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s14.BattBar = 4;
            this.s14.LedColor = 1;
            this.s14.Location = new System.Drawing.Point(116, 313);
            this.s14.Name = "s14";
            this.s14.SensorNumber = 14;
            this.s14.SensorType = -1;
            this.s14.SignalBar = 4;
            this.s14.Size = new System.Drawing.Size(107, 79);
            this.s14.TabIndex = 13;
            // 
            // s13
            // 
            this.s13.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s13.BackgroundImage")));
            this.s13.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s13.BattBar = 4;
            this.s13.LedColor = 1;
            this.s13.Location = new System.Drawing.Point(3, 313);
            this.s13.Name = "s13";
            this.s13.SensorNumber = 13;
            this.s13.SensorType = -1;
            this.s13.SignalBar = 4;
            this.s13.Size = new System.Drawing.Size(107, 79);
            this.s13.TabIndex = 12;
            // 
            // s12
            // 
            this.s12.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s12.BackgroundImage")));
            this.s12.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s12.BattBar = 4;
            this.s12.LedColor = 1;
            this.s12.Location = new System.Drawing.Point(342, 228);
            this.s12.Name = "s12";
            this.s12.SensorNumber = 12;
            this.s12.SensorType = -1;
            this.s12.SignalBar = 4;
            this.s12.Size = new System.Drawing.Size(107, 79);
            this.s12.TabIndex = 11;
            // 
            // s11
            // 
            this.s11.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s11.BackgroundImage")));
            this.s11.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s11.BattBar = 4;
            this.s11.LedColor = 1;
            this.s11.Location = new System.Drawing.Point(229, 228);
            this.s11.Name = "s11";
            this.s11.SensorNumber = 11;
            this.s11.SensorType = -1;
            this.s11.SignalBar = 4;
            this.s11.Size = new System.Drawing.Size(107, 79);
            this.s11.TabIndex = 10;
            // 
            // s10
            // 
            this.s10.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s10.BackgroundImage")));
            this.s10.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s10.BattBar = 4;
            this.s10.LedColor = 1;
            this.s10.Location = new System.Drawing.Point(116, 228);
            this.s10.Name = "s10";
            this.s10.SensorNumber = 10;
            this.s10.SensorType = -1;
            this.s10.SignalBar = 4;
            this.s10.Size = new System.Drawing.Size(107, 79);
            this.s10.TabIndex = 9;
            // 
            // s9
            // 
            this.s9.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s9.BackgroundImage")));
            this.s9.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s9.BattBar = 4;
            this.s9.LedColor = 1;
            this.s9.Location = new System.Drawing.Point(3, 228);
            this.s9.Name = "s9";
            this.s9.SensorNumber = 9;
            this.s9.SensorType = -1;
            this.s9.SignalBar = 4;
            this.s9.Size = new System.Drawing.Size(107, 79);
            this.s9.TabIndex = 8;
            // 
            // s8
            // 
            this.s8.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s8.BackgroundImage")));
            this.s8.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s8.BattBar = 4;
            this.s8.LedColor = 1;
            this.s8.Location = new System.Drawing.Point(342, 143);
            this.s8.Name = "s8";
            this.s8.SensorNumber = 8;
            this.s8.SensorType = -1;
            this.s8.SignalBar = 4;
            this.s8.Size = new System.Drawing.Size(107, 79);
            this.s8.TabIndex = 7;
            // 
            // s7
            // 
            this.s7.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s7.BackgroundImage")));
            this.s7.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s7.BattBar = 4;
            this.s7.LedColor = 1;
            this.s7.Location = new System.Drawing.Point(229, 143);
            this.s7.Name = "s7";
            this.s7.SensorNumber = 7;
            this.s7.SensorType = -1;
            this.s7.SignalBar = 4;
            this.s7.Size = new System.Drawing.Size(107, 79);
            this.s7.TabIndex = 6;
            // 
            // s6
            // 
            this.s6.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s6.BackgroundImage")));
            this.s6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s6.BattBar = 4;
            this.s6.LedColor = 1;
            this.s6.Location = new System.Drawing.Point(116, 143);
            this.s6.Name = "s6";
            this.s6.SensorNumber = 6;
            this.s6.SensorType = -1;
            this.s6.SignalBar = 4;
            this.s6.Size = new System.Drawing.Size(107, 79);
            this.s6.TabIndex = 5;
            // 
            // s5
            // 
            this.s5.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s5.BackgroundImage")));
            this.s5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s5.BattBar = 4;
            this.s5.LedColor = 1;
            this.s5.Location = new System.Drawing.Point(3, 143);
            this.s5.Name = "s5";
            this.s5.SensorNumber = 5;
            this.s5.SensorType = -1;
            this.s5.SignalBar = 4;
            this.s5.Size = new System.Drawing.Size(107, 79);
            this.s5.TabIndex = 4;
            // 
            // s4
            // 
            this.s4.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s4.BackgroundImage")));
            this.s4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s4.BattBar = 4;
            this.s4.LedColor = 1;
            this.s4.Location = new System.Drawing.Point(342, 58);
            this.s4.Name = "s4";
            this.s4.SensorNumber = 4;
            this.s4.SensorType = -1;
            this.s4.SignalBar = 4;
            this.s4.Size = new System.Drawing.Size(107, 79);
            this.s4.TabIndex = 3;
            // 
            // s3
            // 
            this.s3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s3.BackgroundImage")));
            this.s3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s3.BattBar = 4;
            this.s3.LedColor = 1;
            this.s3.Location = new System.Drawing.Point(229, 58);
            this.s3.Name = "s3";
            this.s3.SensorNumber = 3;
            this.s3.SensorType = -1;
            this.s3.SignalBar = 4;
            this.s3.Size = new System.Drawing.Size(107, 79);
            this.s3.TabIndex = 2;
            // 
            // s2
            // 
            this.s2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s2.BackgroundImage")));
            this.s2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s2.BattBar = 4;
            this.s2.LedColor = 1;
            this.s2.Location = new System.Drawing.Point(116, 58);
            this.s2.Name = "s2";
            this.s2.SensorNumber = 2;
            this.s2.SensorType = -1;
            this.s2.SignalBar = 4;
            this.s2.Size = new System.Drawing.Size(107, 79);
            this.s2.TabIndex = 1;
            // 
            // s1
            // 
            this.s1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("s1.BackgroundImage")));
            this.s1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.s1.BattBar = 4;
            this.s1.LedColor = 1;
            this.s1.Location = new System.Drawing.Point(3, 58);
            this.s1.Name = "s1";
            this.s1.SensorNumber = 1;
            this.s1.SensorType = -1;
            this.s1.SignalBar = 4;
            this.s1.Size = new System.Drawing.Size(107, 79);
            this.s1.TabIndex = 0;
            // 
            // StatusControl
            // 
            this.Controls.Add(this.panelBaseDivider);
            this.Controls.Add(this.SensorsOff);
            this.Controls.Add(this.ResetBase);
            this.Controls.Add(this.s16);
            this.Controls.Add(this.s15);
            this.Controls.Add(this.s14);
            this.Controls.Add(this.s13);
            this.Controls.Add(this.s12);
            this.Controls.Add(this.s11);
            this.Controls.Add(this.s10);
            this.Controls.Add(this.s9);
            this.Controls.Add(this.s8);
            this.Controls.Add(this.s7);
            this.Controls.Add(this.s6);
            this.Controls.Add(this.s5);
            this.Controls.Add(this.s4);
            this.Controls.Add(this.s3);
            this.Controls.Add(this.s2);
            this.Controls.Add(this.s1);
            this.Name = "StatusControl";
            this.Size = new System.Drawing.Size(450, 401);
            this.Enter += new System.EventHandler(this.StatusControl_Enter);
            this.MouseCaptureChanged += new System.EventHandler(this.StatusControl_MouseCaptureChanged);
            this.Move += new System.EventHandler(this.StatusControl_Move);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace TPMSupport
{
    /// <summary>
    /// This class provides the main screen display that shows the current
    /// status of the TPM.
    /// </summary>
    public partial class StatusControl : UserControl
    {
        /// <summary>
        /// The number of sensors the TPM supports.
        /// </summary>
        private const int nSensors = 16;

        /// <summary>
        /// Provides direct access to the TPM object.
        /// </summary>
        public TPM tpm;

        /// <summary>
        /// Provides database for individual sensors.
        /// </summary>
        private SensorStatus[] sensor;

        /// <summary>
        /// Initialize the screen display
        /// </summary>
        public StatusControl()
        {
            // s1-s16 are created inside InitializeComponent, so the array can only be filled after
            // it runs.
            InitializeComponent();

            sensor = new SensorStatus[nSensors];
            // Index i holds the control for port i + 1, which matches the 0-based port numbers
            // passed to tpm.GetStatus.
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

        /// <summary>
        /// Provide public access to SensorStatus.
        /// </summary>
        public SensorStatus[] SensorStatus
        {
            // This returns the internal array itself, so callers change the same controls the
            // timer updates.
            get { return sensor; }
        }

        /// <summary>
        /// Provides access to the 1 second timer used to update display.
        /// </summary>
        public Timer RefreshTimer
        {
            // The designer sets the interval to 1000 ms and wires Tick to timer1_Tick.
            get { return timer1; }
        }

        /// <summary>
        /// Start updating display.
        /// </summary>
        public void Start()
        {           
            timer1.Start();
        }

        /// <summary>
        /// Stop updating display.
        /// </summary>
        public void Stop()
        {
            timer1.Stop();
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // While datalogger data is in use, the live display is left unchanged.
            if(tpm.UsingDataloggerData)
                return;

            // Update status of current sensor paired with each base unit  
            // port.
            for (int i = 0; i < nSensors; i++)
            {
                Sensor status;
                tpm.GetStatus(i, out status);

                float quality = (float)status.signal;
                float battery = status.batteryVoltage;
                bool selfcheck = status.selfTestPassed;

                // Check if the last connected sensor is the same sensor as the last
                // sensor we paired with.  If we detect it's a different sensor, then
                // we need to break the connection.
                bool sensorMismatch = false;
                SensorInfo si = tpm.GetSensorInfo(i);
                if (si == null || si.Serial != tpm.GetSensorId(i)) 
                {                  
                    // A mismatch is only flagged above the 70 signal threshold. A mismatched
                    // sensor with weaker signal falls through to the normal display.
                    if (quality > 70.0f) 
                    {
                        sensorMismatch = true;

                        // LED 2 and both bars at 4 (empty) mark the mismatch. The normal update
                        // below is skipped so it does not overwrite this state.
                        sensor[i].LedColor = 2;
                        sensor[i].SignalBar = 4;
                        sensor[i].BattBar = 4;        
                        sensor[i].SetToolTip("Current sensor does not match last paired sensor.  Re-pair the sensor."
                            + Environment.NewLine
                            + "Current sensor: "
                            + string.Format("SID-{0:0000}", status.sensorID)
                            + string.Format(" firmware {0:x2}-{1:x2}", status.sensorFw >> 8, status.sensorFw & 0x00FF)
                            + Environment.NewLine 
                            + "Last paired sensor: "
                            + (si == null ? "none" : string.Format("SID-{0:0000}", si.Serial))
                            + (si == null ? "" : string.Format(" firmware {0:x2}-{1:x2}", si.Firmware >> 8, si.Firmware & 0x00FF))
                            );
                    }
                }            

                if (!sensorMismatch) 
                {
                    // update signal bar
                    if (quality > 95)
                        sensor[i].SignalBar = 0;
                    else if (quality > 90)
                        sensor[i].SignalBar = 1;
                    else if (quality > 80)
                        sensor[i].SignalBar = 2;
                    else if (quality > 70)
                        sensor[i].SignalBar = 3;
                    else
                        sensor[i].SignalBar = 4;

                    // Update LED when less than RF threshold and not a sensor mismatch.
                    if (quality <= 70)
                        sensor[i].LedColor = 1;
                    else
                        sensor[i].LedColor = 0;

                    // update battery bar
                    if (battery > 4.05)
                        sensor[i].BattBar = 0;
                    else if (battery > 3.9)
                        sensor[i].BattBar = 1;
                    else if (battery > 3.75)
                        sensor[i].BattBar = 2;
                    else if (battery > 3.6)
                        sensor[i].BattBar = 3;
                    else
                        sensor[i].BattBar = 4;

                    // update sensor type
                    sensor[i].SensorType = tpm.GetSensorType(i);

                    // Update tooltip to display current sensor ID.
                    if (status.sensorID == 0 || status.sensorFw == 0)          // Patch for USB connection issue.
                        sensor[i].SetToolTip("No sensor");
                    else
                        sensor[i].SetToolTip("Current sensor: " + string.Format("SID-{0:0000}",
                            status.sensorID)
                            + string.Format(" firmware {0:x2}-{1:x2}", status.sensorFw >> 8, status.sensorFw & 0x00FF)
                            );

                    //update selfCheck returned value
                    sensor[i].SetSelfCheckPassed(selfcheck);
                }

                //update Battery Charging state
                byte internalPercent;
                byte externalPercent;
                byte chargingState;
                byte powerSource;
                // This and the code below sit inside the per-sensor loop, so base unit status and
                // the Sensors Off button are refreshed once per port on every tick.
                tpm.GetTPMData(out internalPercent, out externalPercent, out chargingState, out powerSource);

                //is battery info available
                InternalBattery.Percent = internalPercent;
                ExternalBattery.Percent = externalPercent;
                // An external percent of 0 is treated as no external battery, which hides both its
                // gauge and its icon.
                if (ExternalBattery.Percent == 0)
                {
                    ExternalBattery.Visible = false;
                    pictureBoxExternalBattery.Visible = false;
                }
                //is External battery connected
                else
                {
                    ExternalBattery.Visible = true;
                    pictureBoxExternalBattery.Visible = true;
                }
                //is BU charging

                switch (chargingState)
                {
                    // A charging state outside 0-3 leaves the previous image in place. PowerSource
                    // below does the same for values outside 0-2.
                    case 0: ChargingState.Image = null;
                        break;
                    case 1: ChargingState.Image = Properties.Resources.ok;
                        break;
                    case 2: ChargingState.Image = Properties.Resources.charge_fast;
                        break;
                    case 3: ChargingState.Image = Properties.Resources.charge;
                        break;
                }

                //is BU AC powered
                switch (powerSource)
                {
                    case 0:
                        PowerSource.Image = null;
                        break;
                    case 1:
                        PowerSource.Image = Properties.Resources.charge_source_usb;
                        break;
                    case 2:
                        PowerSource.Image = Properties.Resources.charge_source_ac;
                        break;
                }

                
                if (!tpm.InMonitorMode())
                {
                    // Sensors Off is only usable in monitor mode.
                    SensorsOff.Enabled = false;
                }
                else
                {
                    SensorsOff.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Compare two version number strings and return a value indicating
        /// their relationship.
        /// </summary>
        /// <param name="strA">Version string A</param>
        /// <param name="strB">Version string B</param>
        /// <returns>
        /// A value greater than zero if strA is greater
        /// the zero if they are equal
        /// A value less than zero if strB is greater
        /// </returns>
        /// <remarks>STATIC</remarks>
        public static int CompareVersions(string strA, string strB)
        {
            char[] delimiterChars = { '.', ',' };

            // Components missing from either string count as 0, so "3.1" equals "3.1.0".
            // Components past the third are ignored. A non-numeric component makes Convert.ToInt32
            // throw FormatException.
            string[] strVerA = strA.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            string[] strVerB = strB.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            int[] verA = new int[3] { 0, 0, 0 };
            int[] verB = new int[3] { 0, 0, 0 };

            for (int i = 0; i < 3; i++)
            {
                if (i + 1 > strVerA.Length)
                {
                    verA[i] = 0;
                }
                else
                {
                    verA[i] = Convert.ToInt32(strVerA[i]);
                }

                if (i + 1 > strVerB.Length)
                {
                    verB[i] = 0;
                }
                else
                {
                    verB[i] = Convert.ToInt32(strVerB[i]);
                }
            }

            // Returns only -1, 0 or 1.
            return RecursiveCompareArrays(verA, verB, 0);
        }

        /// <summary>
        /// Recursively compare two arrays of three integers each.
        /// </summary>
        /// <param name="versionA">Array of three integers.</param>
        /// <param name="versionB">Array of three integers.</param>
        /// <param name="idx">The array index we are currently evaluating >= 0.</param>
        /// <returns>
        /// A value greater than zero if versionA is greater
        /// the zero if they are equal
        /// A value less than zero if versionB is greater
        /// </returns>
        /// <remarks>PRIVATE - recursive - STATIC</remarks>
        private static int RecursiveCompareArrays(int[] versionA, int[] versionB, int idx)
        {
            // The arrays contain three integers.  If the current position is the last
            // then it's the final loop (cut recursion here).
            if (versionA[idx] < versionB[idx])
            {
                return -1;
            }
            else if (versionA[idx] > versionB[idx])
            {
                return 1;
            }

            // Both arrays must have the same length, and idx must start below it. The first
            // unequal component decides the result.
            if (idx == (versionA.Length - 1))
            {
                return 0;
            }
            else
            {
                return StatusControl.RecursiveCompareArrays(versionA, versionB, idx + 1);
            }                       
        }

        /// <summary>
        /// Pair a sensor with the indicated port number on the base unit.
        /// </summary>
        /// <param name="n">The port number to pair.</param>
        public void PairSensor(int n)
        {
            // Don't do anything if the TPM is not connected.
            if (!tpm.IsConnected()) {
                MessageBox.Show("Can't pair while Trigno Personal Monitor is not connected!",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SensorInfo oldsi = null;
            SmartCache sc = new SmartCache();

            // Only let this dialog be opened if we are not acquiring data.
            if (!tpm.InMonitorMode()) {
                // InMonitorMode() false is treated as acquiring, so pairing is refused.
                MessageBox.Show("Can't pair while acquiring data!",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The TPM is now sending down single sensor mode, so stop acquiring
            // data. It will automatically come out of single sensor mode when 
            // StartMonitorMode() is called again 2 seconds after stopping acquisition.
            tpm.StopMonitorMode();

            PairingWait pw = new PairingWait();
            // The dialog takes a 0-based port while n is 1-based, so port 1 is index 0. This
            // matches sensorInfo[n - 1] below.
            pw.sensorNumber = (byte)(n - 1);
            pw.tpm = tpm;
            // The dialog is modal. Its sensorType, fw and id fields are read only after it closes.
            pw.ShowDialog();

            // If canceled, exit.
            if (pw.DialogResult == DialogResult.Cancel) {
                return;
            }

            // Proceed, with sensor info in the dialog
            string firmware;

            // The current WFSS FW is 'decimal encoded BCD'. Convert that to hex so we
            // display the value XX-XX rather than first-two-digits-of-decimal
            //  -YY
            if (pw.sensorType >= 14) {
                // WFSS firmware bytes hold decimal digits, so each byte's decimal text is reparsed
                // as hex to display the same digits. Example: fw = (30 << 8) | 8 gives "30" → 0x30
                // and "8" → 0x08, so firmware becomes "3008" rather than "1e08".
                firmware = string.Format("{0:x2}{1:x2}",
                    System.Int16.Parse((pw.fw >> 8).ToString(),
                        System.Globalization.NumberStyles.HexNumber),
                    System.Int16.Parse((pw.fw & 0x00FF).ToString(),
                        System.Globalization.NumberStyles.HexNumber)
                    );
            }
            else {
                firmware = string.Format("{0:x2}{1:x2}",
                    pw.fw >> 8, pw.fw & 0x00FF);
            }

            // Check the sensor firmware against version 30.08 (Trigno 3008).
            if (CompareVersions(firmware,"3008") > 0 && pw.sensorType < 14 && pw.sensorType != 11) {
                PairOutOfDate pod = new PairOutOfDate();
                pod.sn = n;
                pod.fw = pw.fw;
                pod.serial = pw.id;
                pod.type = pw.sensorType;
                pod.ShowDialog();

                // Restart data collection, since we've already stopped it.
                tpm.StartMonitorMode();
                return;
            }
            else if (CompareVersions(firmware, "2508") > 0 && pw.sensorType == 11) {
                PairOutOfDate pod = new PairOutOfDate();
                pod.sn = n;
                pod.fw = pw.fw;
                pod.serial = pw.id;
                pod.type = pw.sensorType;
                pod.ShowDialog();

                // Restart data collection, since we've already stopped it.
                tpm.StartMonitorMode();
                return;
            }
            else if (pw.sensorType == 14) {
                PairOutOfDate pod = new PairOutOfDate();
                pod.sn = n;
                pod.fw = pw.fw;
                pod.serial = pw.id;
                pod.type = pw.sensorType;
                pod.ShowDialog();

                // Restart data collection, since we've already stopped it.
                tpm.StartMonitorMode();
                return;
            }
            else if (pw.sensorType == 31) {
                // This sensor type is not paired.
                // Restart data collection, since we've already stopped it.
                tpm.StartMonitorMode();
                // Type 31 returns before sensorInfo is touched, so the port keeps its previous
                // entry.
                return;
            }

            // Delete existing sensor with the same serial as the one we've just paired.
            for (int j = 0; j < tpm.sensorInfo.Length; j++) {
                // Every port already holding this serial is cleared and written to flash, so one
                // serial never sits on two ports. oldsi keeps the last match so its calibration
                // carries over to port n.
                if (tpm.sensorInfo[j].Serial == pw.id) {
                    oldsi = tpm.sensorInfo[j];
                    tpm.sensorInfo[j] = new SensorInfo();
                    tpm.WriteFlashSensorData(j);
                }
            }

            // Only when no port held this serial is the SmartCache searched for saved gain and
            // offset values.
            if (oldsi == null) {
                // Search the smart cache for a previously saved factory GC&O value.
                oldsi = sc.Find(pw.id);
            }

            // Store the newly paired sensor data on the TPM.
            //   This consists of the sensor id and gain values, possibly
            // the factory-supplied gain values, and either default or factory-supplied
            // offset values.
            if (oldsi != null) {
                // Immediately save Gain and Offset data
                tpm.sensorInfo[n - 1] = oldsi;
            }

            // This reads the entry just assigned from oldsi if there was one. Otherwise a fresh
            // entry is created, and its type and serial are set next.
            SensorInfo si = tpm.GetSensorInfo(n - 1);
            if (oldsi == null) {
                si = new SensorInfo();
                si.Type = pw.sensorType;
                si.Serial = pw.id;
            }
            // Firmware and type always come from the new pairing, even when the calibration came
            // from oldsi.
            si.Firmware = pw.fw;
            si.Type = pw.sensorType;

            // Provide feedback to the user that the pairing is complete, and show the 
            // factory gain and offset values, if any.
            PairComplete pc = new PairComplete();
            pc.si = si;
            pc.sn = n;
            pc.factory = si.Factory;
            pc.ShowDialog();

            // Save off the GC&O from the SS, or revert to default
            if (si.Factory) {
                // Factory values are added to the SmartCache and saved, so they can be found by
                // serial on a later pairing.
                sc.Add(si, true);
                sc.SaveTable();

                // Immediately save into TPM, and apply via updater
                tpm.sensorInfo[n - 1] = si;
                tpm.UpdateGainAndOffset(n - 1, si);
            }
            else {
                // Without factory values, all four channels return to gain 1 and offset 0, so
                // calibration from a previous pairing is discarded.
                for (int j = 0; j < 4; j++) {
                    si.Gain[j] = 1.0f;
                    si.Offset[j] = 0;
                }
                tpm.sensorInfo[n - 1] = si;
                tpm.UpdateGainAndOffset(n - 1, si);
            }

            // The flash write comes after the in-memory entry and UpdateGainAndOffset, so flash
            // receives the final values.
            tpm.WriteFlashSensorData(n - 1);

            // Start acquiring data
            tpm.StartMonitorMode();
        }

        /// <summary>
        /// Send a message down the chain to all the sensors to shut down.
        /// </summary>
        public void SensorsOff_Click(object sender, EventArgs e)
        {
            tpm.AllSensorsOff();
        }

        /// <summary>
        /// Draw a border around the UserControl.
        /// </summary>
        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            //Draw a border around the controls.
            Rectangle rect = panel1.ClientRectangle;
            // The 2-pixel pen straddles the rectangle edge, so shrinking it by 1 keeps the stroke
            // inside the panel. A 443x40 panel draws at (1,1) with size 441x38.
            rect.Inflate(-1, -1);
            using (Pen pen = new Pen(Brushes.Black, 2))
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }             
    }
}

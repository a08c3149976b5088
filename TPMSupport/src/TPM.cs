/*
 * Turns the input reports of a USB HID unit into per-sensor, GPS and accelerometer frames.
 * ReadReportWorker feeds each report to HMReportParser and signals mInputCommandReportRead on a
 * command response, which SendCommand and SendCommandWithReply wait on. Init connects, starts that
 * worker, then ExitUI reopens the device on other threads, finds its mass-storage volume, sets its
 * clock, may load flash calibration and starts monitor mode. Start and Stop swap monitor mode for
 * acquisition; either way ReadThread or ReadThreadSdk drains parsed frames under the sensors lock
 * into queues that GetData and its siblings empty. A hidden form relays device-change messages
 * that raise DeviceDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TPMComms;
using Base;

namespace TPMSupport {
    /// <summary>
    /// One instance drives one device. Its fields are touched by the caller's thread,
    /// ReadReportWorker, the acquisition read thread, the exit-UI threads and the notification
    /// form's thread, so a change to what a field means has to be followed through all of them.
    /// </summary>
    public class TPM : IDisposable {
        /// <summary>
        /// Owns the HID handle. ExitUI and EnterUI close it and poll FindHidDevice until the
        /// re-enumerated device is found again, so for a while no handle is open.
        /// </summary>
        private HipBaseComms comms;
        private HMReportParser mParser;
        /// <summary>
        /// While set, ReadReportWorker stops reading and keeps setting receiveThreadPaused. Callers
        /// set this, wait on receiveThreadPaused, close or reopen the handle, then clear it, so no
        /// read is in flight while the handle changes.
        /// </summary>
        private bool pauseReceive;
        private TpmMassStorage massStorageDevice;
        /// <summary>
        /// Sixteen entries, created in the constructor; this class updates them in place. The array
        /// doubles as the lock that the read threads and the GetData family take around the frame
        /// queues.
        /// </summary>
        public Sensor[] sensors;
        public int nSensors;
        /// <summary>
        /// Four flags per sensor at index sensor * 4 + subchannel, so it needs at least 64 entries.
        /// Config stores the caller's array reference, so later changes the caller makes to that
        /// array are seen here.
        /// </summary>
        public bool[] channelMask;
        /// <summary>
        /// Rebuilt by Config: sensor i is enabled when any of its four channelMask flags is set.
        /// The read threads queue and pad frames only for enabled sensors.
        /// </summary>
        public bool[] sensorMask;
        /// <summary>
        /// Bit i of each word belongs to sensor i. SetDigitalIOPins spreads the bits into
        /// Sensor.digitalIO, and Start or SendDigitalIOPinConfigCommands sends both words to the
        /// device.
        /// </summary>
        private ushort digIOPin1;
        private ushort digIOPin2;


        /// <summary>
        /// True while a read thread runs, for acquisition or for monitor mode. The read loops test
        /// it on each pass, so callers clear it and then Join readThread to be sure no pass is
        /// still running.
        /// </summary>
        private bool run;
        /// <summary>
        /// Also decides the base gathering mode byte in StartGatheringData: 0 in monitor mode, 1
        /// for plain acquisition.
        /// </summary>
        private bool monitorMode;
        private Thread readThread;
        private Thread readReportThread;
        /// <summary>
        /// Stop flag for ReadReportWorker; Init sets it and joins the old worker before starting a
        /// new one.
        /// </summary>
        private bool bExitReadReportWorker;
        /// <summary>
        /// Null before the first reopen. Once ExitUI creates it, SendCommand and
        /// SendCommandWithReply wait on it, so commands from other threads stall while the handle
        /// is closed and reopened and go on once it is set.
        /// </summary>
        private ManualResetEvent exitUIcomplete;

        private Status statWin;
        private bool disableStatWin;

        /// <summary>
        /// Progress window shown during initialization. FinalizeInit marks its stages 1 to 3 and
        /// closes it, and its FormClosed handler reports a user exit.
        /// </summary>
        private TpmInitializationForm initForm;
        /// <summary>
        /// Bit set sent whole by SetGatheringOptions: 0x1 follows simData, 0x2 follows sensorInfo
        /// and 0x4 follows testMode.
        /// </summary>
        private byte gatheringMode;
        /// <summary>
        /// When set, GetGPSStatus answers from its cached status, and sensor-info groups in the
        /// read threads no longer overwrite a sensor's SensorType.
        /// </summary>
        public bool UsingDataloggerData;

        /// <summary>
        /// Raised from OnDeviceChange or from initForm_FormClosed, so handlers run on the
        /// notification form's thread or on the initialization form's thread.
        /// </summary>
        public event DisconnectedEventHandler DeviceDisconnected;
        public class DisconnectedEventArgs : EventArgs {
            /// <summary>
            /// ProgramInternal is chosen while mInInternalDisconnectOperation is set,
            /// HardwareDisconnect otherwise, and UserRequested when the user leaves the
            /// initialization form.
            /// </summary>
            public enum Reason { HardwareDisconnect, UserRequested, ProgramInternal };
            public Reason DisconnectReason;
            public DisconnectedEventArgs(Reason disconnectReason) {
                DisconnectReason = disconnectReason;
            }
        };
        public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);

        /// <summary>
        /// Window whose job here is to receive WM_DEVICECHANGE. FinalizeInit runs it with its own
        /// message loop on a separate thread, on Windows only.
        /// </summary>
        private class DeviceNotificationForm : Form {
            TPM mParent;
            public DeviceNotificationForm(TPM inParent) {
                mParent = inParent;
            }
            /// <summary>
            /// Invoke runs Close on the form's own thread and blocks the caller until it has run,
            /// so the form's handle must already exist.
            /// </summary>
            public void ThreadSafeClose() {
                this.Invoke(new MethodInvoker(() => {
                    this.Close();
                }));
            }
            protected override void OnShown(EventArgs e) {
                base.OnShown(e);
                // Registration happens here because the window handle exists by the time OnShown
                // runs.
                mParent.comms.RegisterForDeviceChangedNotification(this);
                this.Hide();        // Do not want to flash a window!
            }

            protected override void WndProc(ref Message m) {
                // Device change message processing
                if (m.Msg == USBNative.WM_DEVICECHANGE) {
                    // App received a device-change message
                    mParent.OnDeviceChange(m);
                }
                base.WndProc(ref m); //Always let us process the original message.
            }
        };
        /// <summary>
        /// Set at the end of FinalizeInit. Disconnect, CopyErrorLog and FormatDataPartition close
        /// it, which stops the old window from relaying device changes.
        /// </summary>
        private DeviceNotificationForm mDeviceNotificationForm;
        /// <summary>
        /// Set by CopyErrorLog and FormatDataPartition around a deliberate re-enumeration, so
        /// OnDeviceChange reports ProgramInternal rather than HardwareDisconnect.
        /// </summary>
        private bool mInInternalDisconnectOperation;
        /// <summary>
        /// Held by ReadReportWorker over each receive-and-parse pass.
        /// </summary>
        private object mUsbSync = new object();
        /// <summary>
        /// Auto-reset, so each Set releases one waiting sender. ReadReportWorker sets it whenever
        /// the parser accepts a report whose third byte is not 1.
        /// </summary>
        private AutoResetEvent mInputCommandReportRead = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset. It is set on each idle pass while pauseReceive is true and reset on each
        /// active pass, so a waiter knows the worker has left its read.
        /// </summary>
        public ManualResetEvent receiveThreadPaused = new ManualResetEvent(false);

        /// <summary>
        /// Static so the named semaphore handle stays open for the life of the process, and a later
        /// check sees the semaphore as already created.
        /// </summary>
        private static Semaphore sem;
        private bool pairingInProgress;

        /// <summary>
        /// Only builds objects; no device I/O happens before Init.
        /// </summary>
        public TPM() {
            mParser = new HMReportParser();
            comms = new HipBaseComms();

            sensors = new Sensor[16];
            for(int i = 0; i < 16; i++)
                sensors[i] = new Sensor();
        }

        /// <summary>
        /// Returns false only when no HID device is found. The report worker is restarted before
        /// ExitUI because ExitUI's commands rely on it to signal their replies. The rest of
        /// initialization runs on other threads and may still be going when this returns with
        /// waitForCompletion false.
        /// </summary>
        public bool Init(bool waitForCompletion, bool writeCache) {
            if(!Connect())
                return false;

            connected = true;

            SetInputReportBufferSize();
            // Stops a previous worker by flag and Join before a new one starts, so two workers do
            // not read the same handle at once.
            if((readReportThread != null) && readReportThread.IsAlive) {
                bExitReadReportWorker = true;
                readReportThread.Join();
            }
            bExitReadReportWorker = false;
            readReportThread = new Thread(new ThreadStart(ReadReportWorker));
            readReportThread.IsBackground = true;
            readReportThread.Start();

            ExitUI(waitForCompletion, writeCache);
            return true;
        }

        /// <summary>
        /// Only unregisters device notifications; it neither closes the HID handle nor stops a
        /// thread.
        /// </summary>
        void IDisposable.Dispose() {
            // Remove our device notification handle.
            comms.UnregisterForDeviceNotifications();
        }

        /// <summary>
        /// Only the sensor-info bit of gatheringMode changes, because infoOnly leaves the other
        /// bits alone. monitorMode is set before Start, so Start's own StopMonitorMode call finds
        /// run false and does nothing, and StartGatheringData picks mode 0.
        /// </summary>
        public void StartMonitorMode() {
            if(!run) {
                SetGatheringOptions(false, true, false, true);
                monitorMode = true;
                Start();
            }
        }

        /// <summary>
        /// The device is told to stop before run is cleared and the thread joined. monitorMode is
        /// cleared last, so the exiting read thread still treats the remaining frames as monitor
        /// frames.
        /// </summary>
        public void StopMonitorMode() {
            if(monitorMode && run) {
                StopGatheringData();
                SetGatheringOptions(false, false, false, true);
                run = false;
                readThread.Join();
                monitorMode = false;
            }
        }

        /// <summary>
        /// Copies type and calibration into the existing Sensor objects rather than replacing them.
        /// s may hold at most sixteen entries, and each source gain array is copied by its own
        /// length into the target's gain and offset arrays, so the target arrays must be at least
        /// that long.
        /// </summary>
        public void SetSensorList(Sensor[] s) {
            lock(sensors) {
                for(int i = 0; i < s.Length; i++) {
                    sensors[i].SensorType = s[i].SensorType;
                    sensors[i].sensorTypeSet = s[i].sensorTypeSet;
                    for(int j = 0; j < s[i].gain.Length; j++) {
                        sensors[i].gain[j] = s[i].gain[j];
                        sensors[i].offset[j] = s[i].offset[j];
                    }
                }
            }
        }

        /// <summary>
        /// Mode 0 turns accelerometer processing off. A mode above 0 also selects calibration entry
        /// ACCCals[mode - 1] in the read threads, so with four calibrations loaded it has to stay
        /// within 1 to 4.
        /// </summary>
        public void SetAccMode(int mode) {
            AccMode = mode;
            ACCEnabled = (mode > 0);
            byte[] cmdStr2 = new byte[4] { 0x01, 0x32, 0x00, (byte)mode };
            SendCommand(cmdStr2);
        }
        /// <summary>
        /// Resets trigger and accelerometer state, sends the accelerometer mode and derives
        /// sensorMask. With a start trigger, accWait holds accelerometer frames back until the
        /// trigger arrives. Returns false only when the ConfigCheck dialog is shown and not
        /// confirmed.
        /// </summary>
        public bool Config(int nSensors, bool[] cm, bool startTrig, bool stopTrig, int AccMode, bool useConfigCheck) {
            this.startTrig = startTrig;
            accWait = startTrig;
            accStart = false;
            lastTPMAccGroup = null;
            this.stopTrig = stopTrig;
            channelMask = cm;
            this.nSensors = nSensors;

            this.AccMode = AccMode;
            ACCEnabled = (AccMode > 0);

            byte[] cmdStr2 = new byte[4] { 0x01, 0x32, 0x00, (byte)AccMode };
            SendCommand(cmdStr2);

            sensorMask = new bool[16];

            for(int i = 0; i < sensorMask.Length; i++) {
                // Example: if only channelMask[9] is set, i = 2 covers indices 8 to 11, so only
                // sensorMask[2] becomes true.
                if(channelMask[i * 4] || channelMask[(i * 4) + 1] || channelMask[(i * 4) + 2] || channelMask[(i * 4) + 3]) {
                    sensorMask[i] = true;
                } else {
                    sensorMask[i] = false;
                }
            }

            if(useConfigCheck) {
                // The dialog is shown modally only when AllSensorsPresent is false; cancelling it
                // leaves the masks and the accelerometer mode already applied.
                ConfigCheck cc = new ConfigCheck(this);
                if(!(cc.AllSensorsPresent())) {
                    if(cc.ShowDialog() != DialogResult.OK) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets GPSEnabled and delegates to the shorter overload.
        /// </summary>
        public bool Config(short nChannels, int nSensors, bool[] cm, bool startTrig, bool stopTrig, bool useGps, int AccMode, bool useConfigCheck) {
            GPSEnabled = useGps;
            return Config(nSensors, cm, startTrig, stopTrig, AccMode, useConfigCheck);
        }

        /// <summary>
        /// StopMonitorMode runs first, so the monitor read thread has exited before every queue and
        /// parser list is cleared, and no monitor-mode frame reaches the acquisition stream.
        /// </summary>
        public bool Start() {
            StopMonitorMode();
            for(int i = 0; i < 16; i++) {
                sensors[i].FlushQueues();
            }
            ACCFrames.Clear();
            GPSFrames.Clear();
            mParser.CommandResponseReports.Clear();
            mParser.SensorFrames.Clear();
            // Frames of the monitor stream still waiting to be parsed go too.
            lock(mParser.SensorFramesCompleteSync)
                mParser.SensorFramesCompletePendingProcessing.Clear();
            mParser.SensorFramesComplete.Clear();

            firstSensor = false;
            firstTPM = false;

            // send digital IO pin configuration command
            byte pin1Hi = (byte)((digIOPin1 & 0xFF00) >> 8);
            byte pin1Lo = (byte)(digIOPin1 & 0xFF);

            byte pin2Hi = (byte)((digIOPin2 & 0xFF00) >> 8);
            byte pin2Lo = (byte)(digIOPin2 & 0xFF);

            byte[] cmdStr = new byte[7] { 0x01, 0x06, 0x00, pin2Hi, pin2Lo, pin1Hi, pin1Lo };
            // On failure no thread is started and run stays false.
            if(!SendCommand(cmdStr)) {
                return false; // command unsuccessful
            }

            // ReadThreadSdk differs in writing exactly four subchannels per sensor instead of
            // sensors[i].SubChannels.
            if(!Sdk) {
                readThread = new Thread(new ThreadStart(ReadThread));
            } else // Sdk
              {
                readThread = new Thread(new ThreadStart(ReadThreadSdk));
            }
            readThread.IsBackground = true;
            // run must be true before the thread starts, or its loop would exit on its first test.
            run = true;
            readThread.Start();
            // The read thread is already running when the device is told to gather, so the first
            // frames are drained.
            StartGatheringData();
            return true;
        }

        /// <summary>
        /// Acts only during acquisition: it stops the device and the read thread and clears every
        /// trigger and accelerometer-wait flag, so the next Config and Start begin clean, then
        /// falls back to monitor mode. In monitor mode nothing changes, and with nothing running it
        /// starts monitor mode; it returns true in each case.
        /// </summary>
        public bool Stop() {
            if(run && !monitorMode) {
                StopGatheringData();
                run = false;
                readThread.Join();

                startTrig = false;
                stopTrig = false;
                startTrigReceived = false;
                stopTrigReceived = false;
                accWait = false;
                accStart = false;
                lastTPMAccGroup = null;
            }
            if(!run) {
                StartMonitorMode();
            }

            return true;
        }

        public TpmMassStorage MassStorageDevice {
            get { return massStorageDevice; }
        }

        public HMReportParser Parser {
            get { return mParser; }
        }

        /// <summary>
        /// createdNew is false when the named semaphore already exists, whether from another
        /// process or from an earlier call here, since the first handle stays open.
        /// </summary>
        public static bool InstanceRunning() {
            bool createdNew;
            sem = new Semaphore(0, 1, "EvrelixTPM", out createdNew);
            if(createdNew == false) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any exception from the device search counts as no device found.
        /// </summary>
        private bool Connect() {
            try {
                return comms.FindHidDevice();
            } catch(Exception) {
                return false;
            }
        }

        private void SetInputReportBufferSize() {
            comms.SetInputReportBufferSize();
        }

        /// <summary>
        /// Fails without sending when connected is false.
        /// </summary>
        private bool SendReport(byte[] data) {
            if(!IsConnected())
                return false;

            return comms.SendReport(data);
        }

        /// <summary>
        /// Commands whose reply payload is not needed go through here, except PairSensorAbort. The
        /// wait on exitUIcomplete holds commands while ExitUI reopens the handle.
        /// </summary>
        private bool SendCommand(byte[] data) {
            if(exitUIcomplete != null)
                exitUIcomplete.WaitOne();
            // send a command report and read back the command response report
            if(SendReport(data)) {
                // The worker thread sets this event when it parses a command response. The
                // response list is cleared after the wait, so a stale reply never carries over to
                // the next command. A unit that is unplugged or silent fails the command after two
                // seconds, the time ExitUI gives the unit; a reply that comes later is taken as the
                // next command's.
                if(!mInputCommandReportRead.WaitOne(2000)) // Command response report will get read in a different thread. This waits and accounts for the time to do the read.
                    return false;
                mParser.CommandResponseReports.Clear();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike SendCommand it waits with no timeout, so each call needs a reply. null comes back
        /// only when the report could not be sent, which is what ExitUI's retry loop relies on.
        /// </summary>
        private HMReportCommandResponse SendCommandWithReply(byte[] data) {
            if(exitUIcomplete != null)
                exitUIcomplete.WaitOne();
            // send a command report and read back the command response report
            if(SendReport(data)) {
                mInputCommandReportRead.WaitOne(); // Command response report will get read in a different thread. This waits and accounts for the time to do the read.
                // If several responses have queued, the newest is taken and the rest are dropped
                // by the Clear.
                HMReportCommandResponse reportCommandResponse = mParser.CommandResponseReports[mParser.CommandResponseReports.Count - 1];
                mParser.CommandResponseReports.Clear();

                return reportCommandResponse;
            }
            return null;
        }

        /// <summary>
        /// Runs until bExitReadReportWorker is set or connected goes false. Paused passes only
        /// signal and yield, so the loop spins instead of sleeping. Each active pass waits up to
        /// 100 ms for reports and hands every one to the parser.
        /// </summary>
        private void ReadReportWorker() {
            while(!bExitReadReportWorker && IsConnected()) {
                if(pauseReceive) {
                    receiveThreadPaused.Set();
                    Thread.Yield();
                    continue;
                }
                receiveThreadPaused.Reset();

                List<byte[]> responseList;
                lock(mUsbSync) {
                    bool rxData = comms.ReceiveReportAsync(100, out responseList);
                    if(rxData) {
                        foreach(byte[] response in responseList) {
                            bool gotResponse = mParser.AddReport(response);
                            // Reports the parser accepts with a third byte other than 1 count as
                            // command responses, and each releases one waiting sender.
                            if(gotResponse && response[2] != 1) { // Handling when command response report is received
                                mInputCommandReportRead.Set();
                            }
                        }
                    }
                }
                Thread.Yield();
            }
        }

        /// <summary>
        /// Starts the initialization form on its own STA thread, as a WinForms message loop needs,
        /// and runs the reopen sequence on a second thread. The status window and monitor mode are
        /// then started on Sysout.MF's thread; the caller either waits for that here or leaves it
        /// to a third thread, depending on waitForCompletion.
        /// </summary>
        private void ExitUI(bool waitForCompletion, bool writeCache) {
            // Call the GUI that notifies the user that they have to remain in the UI.
            Thread UIThread = new Thread(new ThreadStart(delegate () {
                initForm = new TpmInitializationForm();
                initForm.FormClosed += new FormClosedEventHandler(initForm_FormClosed);
                Application.Run(initForm);
            }));
            UIThread.IsBackground = true;
            UIThread.SetApartmentState(ApartmentState.STA);
            UIThread.Start();

            Thread exitThread = new Thread(new ThreadStart(delegate () {
                // We have been asked to exit the UI. Block outgoing commands until exit process is complete.
                // This event should be waiting for us for any pending command.
                exitUIcomplete = null;
                byte[] enterUsbCmd = { 0x01, 0xE4 };

                // Retries every 100 ms only while the report cannot be sent; once it is sent, the
                // reply wait has no limit.
                while(SendCommandWithReply(enterUsbCmd) == null) {
                    Thread.Sleep(100);
                } // wait for TDR

                // Close any open USB device.
                exitUIcomplete = new ManualResetEvent(false);
                pauseReceive = true;
                // The handle is closed only after the worker confirms it has left its read.
                receiveThreadPaused.WaitOne();
                Thread.Sleep(2000);
                comms.CloseHidDevice();
                // Polls every 100 ms with no limit until the re-enumerated device is found.
                while(!comms.FindHidDevice()){Thread.Sleep(100);}
                pauseReceive = false;
                exitUIcomplete.Set();

                FinalizeInit(writeCache);
            }));
            exitThread.Start();
            // Under Mono the form's second message loop takes the X events that a window made on
            // the caller's thread meanwhile waits for, which then hangs: the caller goes on once
            // the form has closed.
            if(Type.GetType("Mono.Runtime") != null)
                UIThread.Join();

            if(waitForCompletion) {
                exitThread.Join();
                // Invoke needs a created window handle, so this polls every 100 ms until Sysout.MF
                // exists and has one.
                while(Sysout.MF == null || !Sysout.MF.IsHandleCreated) {
                    Thread.Sleep(100);
                }
                Sysout.MF.Invoke(new MethodInvoker(
                    () => {
                        // Display status window
                        DisplayStatusWindow();
                        // Exit TPM UI is a unique situation. We want to execute this block on GUI thread.
                        StartMonitorMode();
                    })
                );
            } else {
                // Waiting here would block the caller, so a separate thread does the Join and the
                // Invoke.
                new Thread(new ThreadStart(delegate () {
                    // No reason to wait on THIS thread.  Create a new one to wait around for completion then this code executes
                    exitThread.Join();
                    while(Sysout.MF == null || !Sysout.MF.IsHandleCreated) {
                        Thread.Sleep(100);
                    }
                    Sysout.MF.Invoke(new MethodInvoker(
                        () => {
                            // Display status window
                            DisplayStatusWindow();

                            // Exit TPM UI is a unique situation. We want to execute this block on GUI thread.
                            StartMonitorMode();
                        })
                    );
                })).Start();
            }
        }

        /// <summary>
        /// Runs on the exit-UI thread after the handle is reopened and advances the initialization
        /// form through its three stages. Each loop here retries without a limit, so initialization
        /// stalls until the mass-storage volume is found and the time command gets a reply.
        /// </summary>
        private void FinalizeInit(bool writeCache) {
            initForm.InitializationStageComplete(1);
            while(massStorageDevice == null) {
                Thread.Sleep(100);
                FindMassStorageDevice();
            }
            initForm.InitializationStageComplete(2);

            UInt16 productionYear = 0;
            HMReportCommandResponse crDateTime = null;
            do {
                byte[] getTimeCmd = { 0x01, 0xEA };
                crDateTime = SendCommandWithReply(getTimeCmd);
                if(crDateTime != null) {
                    // The year is big-endian in reply bytes 3 and 4; for example 0x01 and 0x02
                    // give 0x0102 = 258.
                    productionYear = (UInt16)((crDateTime.Data[3]) * 0x100 + (crDateTime.Data[4]));
                }
            } while(crDateTime == null);
            // A year below the threshold gets the device clock written from the PC's UTC time;
            // SynchClock then writes local time with a separate command in every case.
            if(productionYear < 2011) {
                System.DateTime date = System.DateTime.Now.ToUniversalTime();
                byte yearHi = (byte)(date.Year >> 8);
                byte yearLo = (byte)(date.Year & 0xFF);
                // The response object only serves to build the bytes; its Data is what gets sent
                // as a command.
                HMReportCommandResponse crReport = new HMReportCommandResponse((byte)0xEB, (byte)0x00, new byte[] { yearHi, yearLo,
                         (byte)date.Month, (byte)date.Day,
                         (byte)date.Hour, (byte)date.Minute, (byte)date.Second });
                SendCommand(crReport.Data);
            }
            SynchClock();

            initForm.InitializationStageComplete(3);
            // With writeCache, segment 0 goes into flash, segments 1 to 16 into sensorInfo and the
            // live gains and offsets, sensors with Factory set into the SmartCache table, and
            // segments 17 to 20 into the accelerometer calibrations, before settings are saved.
            if(writeCache) {
                SmartCache sc = new SmartCache();
                // ReadFlash refuses in monitor mode, which has not been started yet at this point.
                flashValid = ReadFlash(0x00, out flash);
                int nSensors = 16;
                sensorInfo = new SensorInfo[nSensors];

                for(int i = 0; i < nSensors; i++) {
                    sensorInfo[i] = new SensorInfo();
                    ReadFlashSensorData(i);

                    for(int j = 0; j < 4; j++) {
                        sensors[i].gain[j] = sensorInfo[i].Gain[j];
                        sensors[i].offset[j] = sensorInfo[i].Offset[j];
                    }

                    if(sensorInfo[i].Factory) {
                        sc.AddIfMissing(sensorInfo[i]);
                    }
                }
                sc.SaveTable();

                ReadFlashACCCalibrations();

                WSSettingsManager.tpm = this;
                WSSettingsManager.Get().SaveSettings(false);
            }
            // Closes the form through Invoke from this worker thread.
            initForm.ThreadSafeClose();

            // Mono's WinForms has no WM_DEVICECHANGE, and a second message loop there takes the X
            // expose events a scroll on the main window waits for, which then hangs: the loop runs
            // on Windows only.
            if(Type.GetType("Mono.Runtime") == null)
                new Thread(new ThreadStart(delegate () {
                    mDeviceNotificationForm = new DeviceNotificationForm(this);
                    Application.Run(mDeviceNotificationForm);
                })).Start();
        }

        /// <summary>
        /// Runs on the initialization form's thread when that form closes. Only a close with
        /// UserExit set drops connected and raises UserRequested, so the normal close after
        /// FinalizeInit changes nothing.
        /// </summary>
        private void initForm_FormClosed(object sender, FormClosedEventArgs e) {
            if(initForm.UserExit) {
                // Means that the user wants to exit instead of proceeding through initialization
                connected = false;
                if(!connected && DeviceDisconnected != null) {
                    DeviceDisconnected(this, new DisconnectedEventArgs(DisconnectedEventArgs.Reason.UserRequested));
                }
            }
        }

        /// <summary>
        /// Sends the command and, with waitForDevice, pauses the worker, closes the handle and
        /// polls every 100 ms without limit until the device is found again. It leaves connected as
        /// it is, so callers set it themselves.
        /// </summary>
        private void EnterUI(bool waitForDevice) {
            byte[] cmdStr = { 0x01, 0xE3 };
            SendCommand(cmdStr);
            if(!waitForDevice)
                return;

            // At this point, the device is going to disconnect and re-enumerate as a CDC device
            pauseReceive = true;
            receiveThreadPaused.WaitOne();
            comms.CloseHidDevice();
            // We were asked to exit the UI. Block outgoing commands while we monitor for connect event.

            // If we started connected and are now disconnected, wait for the re-connect
            while(!comms.FindHidDevice()) {
                Thread.Sleep(100);
            }
            pauseReceive = false;
        }

        /// <summary>
        /// The base mode is 0 in monitor mode and 1 otherwise, and the trigger flags override it:
        /// start only gives 3, stop only 4, both 5. Example: acquisition with stopTrig alone sends
        /// mode 4.
        /// </summary>
        private void StartGatheringData() {
            byte mode = (byte)(monitorMode ? 0 : 1);
            if(startTrig && !stopTrig) {
                mode = 3;
            } else if(!startTrig && stopTrig) {
                mode = 4;
            } else if(startTrig && stopTrig) {
                mode = 5;
            }
            byte[] cmdStr = { 0x01, 0x21, 0x00, mode };
            SendCommand(cmdStr);
        }

        private void StopGatheringData() {
            byte[] cmdStr = { 0x01, 0x22 };
            SendCommand(cmdStr);
        }

        /// <summary>
        /// Runs under comms.SyncRoot, so a caller that had to wait finds massStorageDevice already
        /// set and returns. It looks for the PNP ID whose VID and PID fields match the two
        /// constants and locks that entry's volume.
        /// </summary>
        private void FindMassStorageDevice() {
            lock(comms.SyncRoot) {
                if(massStorageDevice != null) {
                    return;
                }

                int VID = 0x24B2;
                int PID = 0x0001;

                string[] deviceIDs = new string[128];
                string[] pnpDeviceIDs = new string[128];
                string[] volumeNames = new string[128];

                MassStorage.FindMassStorageDevices(ref deviceIDs, ref pnpDeviceIDs, ref volumeNames);

                int deviceIndex = -1;
                for(int i = 0; i < pnpDeviceIDs.Length; i++) {
                    if(pnpDeviceIDs[i] != null && pnpDeviceIDs[i].Contains("VID_") && pnpDeviceIDs[i].Contains("PID_")) {
                        // The hex text runs from after the marker to the next backslash or
                        // ampersand; for example "USB\VID_1234&PID_5678\1" gives "1234" and
                        // "5678", read as 0x1234 and 0x5678. Convert.ToInt32 with base 16 throws
                        // FormatException if the text is not hex.
                        string VIDstr = pnpDeviceIDs[i].Substring(pnpDeviceIDs[i].IndexOf("VID_") + 4);

                        if(VIDstr.Contains("\\"))
                            VIDstr = VIDstr.Substring(0, VIDstr.IndexOf('\\'));
                        if(VIDstr.Contains("&"))
                            VIDstr = VIDstr.Substring(0, VIDstr.IndexOf('&'));

                        string PIDstr = pnpDeviceIDs[i].Substring(pnpDeviceIDs[i].IndexOf("PID_") + 4);
                        if(PIDstr.Contains("\\"))
                            PIDstr = PIDstr.Substring(0, PIDstr.IndexOf('\\'));
                        if(PIDstr.Contains("&"))
                            PIDstr = PIDstr.Substring(0, PIDstr.IndexOf('&'));

                        int foundVID = Convert.ToInt32(VIDstr, 16);
                        int foundPID = Convert.ToInt32(PIDstr, 16);

                        if(VID == foundVID && PID == foundPID) {
                            deviceIndex = i;
                            break;
                        }
                    }
                }

                // A failed lock leaves massStorageDevice null, so FinalizeInit's loop tries again
                // 100 ms later.
                if(deviceIndex != -1 && volumeNames[deviceIndex] != null) {
                    TpmMassStorage found = MassStorage.LockVolume(volumeNames[deviceIndex]);
                    if(found != null) {
                        massStorageDevice = found;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when not connected. The notification form is closed first, so the coming
        /// drop is not relayed. With PowerDownMode 0 or allowShutdown false the device is sent back
        /// to its own UI and awaited; otherwise a single command is sent instead. connected is
        /// cleared directly, so DeviceDisconnected is not raised here.
        /// </summary>
        public void Disconnect(bool allowShutdown) {
            if(IsConnected()) {
                if(mDeviceNotificationForm != null)
                    mDeviceNotificationForm.ThreadSafeClose();

                if((WSSettingsManager.Get().Settings.PowerDownMode == 0) || (allowShutdown == false)) {
                    EnterUI(true);
                } else {
                    byte[] cmdStr = { 0x01, 0xFE };
                    SendCommand(cmdStr);
                }
                comms.CloseHidDevice();
                connected = false;
            }
        }

        /// <summary>
        /// Returns count bytes from data[start] in reverse order, turning a most-significant-first
        /// field into the order BitConverter reads on a little-endian machine. Example: bytes A B C
        /// D at start come back as D C B A.
        /// </summary>
        private byte[] Flip(byte[] data, int start, int count) {
            byte[] rtn = new byte[count];
            int f = 0;
            while(count > 0) {
                rtn[f] = data[start + count - 1];
                count--;
                f++;
            }
            return rtn;
        }
        /// <summary>
        /// frames needs one list per enabled channel, in sensor then subchannel order, since k
        /// advances once per enabled channel. Returns false when no read thread runs or when a
        /// frame numbered stopFrame was handed out after the stop trigger, and true otherwise.
        /// </summary>
        public bool GetDataSdk(List<Frame>[] frames) {
            bool rtn = false;
            if(!run) {
                return false;
            }

            lock(sensors) {
                int k = 0;
                for(int i = 0; i < 16; i++) {
                    for(int j = 0; j < 4; j++) {
                        if(channelMask[(i * 4) + Math.Min(j, 3)]) {
                            int numFrames = sensors[i].GetFrameCount(j);
                            for(int s = 0; s < numFrames; s++) {
                                Frame frame = sensors[i].GetFrame(j);
                                frames[k].Add(frame);
                                if(stopTrigReceived && frame.frameNumber == stopFrame) {
                                    rtn = true;
                                    break;
                                }
                            }
                            k++;
                        }
                    }
                }
            }

            if(!rtn) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Walks max(SubChannels, 4) subchannels per sensor; subchannels above 3 share channel 3's
        /// mask flag through Math.Min. Example: with SubChannels 7, j = 4, 5 and 6 all test
        /// channelMask[i * 4 + 3], and each still takes its own list. Returns as GetDataSdk does.
        /// </summary>
        public bool GetData(List<Frame>[] frames) {
            bool rtn = false;
            if(!run) {
                return false;
            }

            lock(sensors) {
                int k = 0;
                for(int i = 0; i < 16; i++) {
                    for(int j = 0; j < Math.Max(sensors[i].SubChannels, 4); j++) {
                        if(channelMask[(i * 4) + Math.Min(j, 3)]) {
                            int numFrames = sensors[i].GetFrameCount(j);
                            for(int s = 0; s < numFrames; s++) {
                                Frame frame = sensors[i].GetFrame(j);
                                frames[k].Add(frame);
                                if(stopTrigReceived && frame.frameNumber == stopFrame) {
                                    rtn = true;
                                    break;
                                }
                            }
                            k++;
                        }
                    }
                }
            }

            if(!rtn) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Moves the whole GPS queue into frames and returns true whenever a read thread runs.
        /// </summary>
        public bool GetGPSData(List<Frame> frames) {
            bool rtn = false;
            if(!run) {
                return false;
            }
            lock(sensors) {
                int numFrames = GPSFrames.Count;
                for(int j = 0; j < numFrames; j++) {
                    Frame gf = GPSFrames.Dequeue();
                    frames.Add(gf);
                }
            }

            if(!rtn) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Stops moving frames at the first one numbered stopFrame once the stop trigger has
        /// arrived, and returns false then; later frames stay queued.
        /// </summary>
        public bool GetACCData(List<AccFrame> frames) {
            bool rtn = false;
            if(!run) {
                return false;
            }
            lock(sensors) {
                int numFrames = ACCFrames.Count;
                for(int j = 0; j < numFrames; j++) {
                    AccFrame af = ACCFrames.Dequeue();
                    frames.Add(af);
                    if(stopTrigReceived && af.frameNumber == stopFrame) {
                        rtn = true;
                        break;
                    }
                }
            }

            if(!rtn) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Decodes the parser's completed frames itself without needing run, with no trigger gate
        /// and no DIO check. Unlike ReadThread it pads every sensor without data, not only enabled
        /// ones, queues accelerometer samples uncalibrated, and then hands out each sensor's frames
        /// through GetDataloggerFrame.
        /// </summary>
        public bool GetDataloggerData(List<Frame>[] frames, List<AccFrame> accFrames) {
            bool[] foundFrames = new bool[16];
            bool rtn = false;
            int[] maxDelta = new int[16];
            for(int i = 0; i < 16; i++) {
                maxDelta[i] = 0;
            }

            int[] counts = new int[64];
            for(int i = 0; i < 64; i++) {
                counts[i] = 0;
            }


            lock(mParser.SensorFramesComplete) {
                foreach(HMFrameSensorData sensorFrame in mParser.SensorFramesComplete) {
                    foreach(HMSensorDataGroup group in sensorFrame.Groups) {
                        HMDataWsData groupWsData = group as HMDataWsData;

                        HMDataStartTrigger trigger = group as HMDataStartTrigger;
                        if(trigger != null) {
                            startTrigReceived = true;
                            int time = trigger.GetTimeOffset();

                            // fraction is the trigger's time offset over 13500. Example: an offset
                            // of 2700 gives 0.2; a sensor whose type is not 11 then gets
                            // startSample (byte)(0.2 * 26) + 1 = 6, keeping samples 6 to 25 (20
                            // samples) of channel 0 and one sample, data[k][1], on channels 1 to
                            // 3, since 6 is not above 13.
                            fraction = ((double)time) / 13500;
                            startFrame = sensorFrame.frameNo;
                        }
                        if(groupWsData != null) {
                            int sensorNum = groupWsData.GetSensorNum();
                            maxDelta[sensorNum]++;
                            // The group's type is taken only once; later groups leave it alone
                            // while sensorTypeSet stays true.
                            if(!sensors[sensorNum].sensorTypeSet) {
                                sensors[sensorNum].SensorType = groupWsData.GetSensorType();
                                sensors[sensorNum].sensorTypeSet = true;
                            }

                            sensors[sensorNum].signal.AppendValue(groupWsData.GetSensorSignal());

                            // In monitor mode or for a disabled sensor the group still updates
                            // type and signal but queues nothing, and foundFrames stays false, so
                            // the padding below queues zeros for it.
                            if(!monitorMode && sensorMask[sensorNum]) {
                                foundFrames[sensorNum] = true;
                                float[][] data = groupWsData.GetData(sensors, true);
                                // counts only feeds the per-channel trace written at the end.
                                counts[sensorNum * 4] += data[0].Length;
                                counts[(sensorNum * 4) + 1] += data[1].Length;
                                counts[(sensorNum * 4) + 2] += data[2].Length;
                                counts[(sensorNum * 4) + 3] += data[3].Length;
                                if(startTrigReceived) {
                                    Trace.WriteLine("Got StartTriggerFrameGroup for sensor: " + sensorNum);
                                    int upper;

                                    if(sensors[sensorNum].SensorType == 11) {
                                        startSample = (byte)(fraction * 15);
                                        upper = 15;
                                    } else {
                                        startSample = (byte)(fraction * 26);
                                        upper = 26;
                                    }
                                    startSample++;
                                    float[] newData = new float[upper - startSample];
                                    Array.Copy(data[0], startSample, newData, 0, newData.Length);
                                    sensors[sensorNum].NewFrame(0, newData, sensorFrame.frameNo);
                                    for(int k = 1; k < 4; k++) {
                                        if(startSample > 13) {
                                            newData = new float[0];
                                            data[k] = newData;
                                        } else {
                                            newData = new float[1];
                                            newData[0] = data[k][1];
                                            data[k] = newData;
                                        }
                                    }
                                    for(int k = 1; k < data.Length; k++) {
                                        sensors[sensorNum].NewFrame(k, data[k], sensorFrame.frameNo);
                                    }
                                    // Trimming applies to the first accepted group after the
                                    // trigger; later groups are queued whole.
                                    startTrigReceived = false;
                                } else {
                                    for(int k = 0; k < data.Length; k++) {
                                        sensors[sensorNum].NewFrame(k, data[k], sensorFrame.frameNo);
                                    }
                                }
                            }

                            sensors[sensorNum].signal.AppendValue(groupWsData.GetSensorSignal());
                        }

                        HMDataTPMAcc accGroup = group as HMDataTPMAcc;
                        if(accGroup != null && ACCEnabled) {
                            float[][] data = new float[3][];
                            byte[] dat = accGroup.GetData();
                            int x = 0;
                            int y = 0;
                            int z = 0;
                            // A group holds dat[2] blocks. Each block has a 2-byte big-endian
                            // frame number, one more byte, a sample-byte count, then x, y and z
                            // runs spaced numSamples + 1 bytes apart, each holding numSamples / 2
                            // big-endian 16-bit values.
                            int accGroups = dat[2];
                            int acc = 3;
                            for(int i = 0; i < accGroups; i++) {
                                UInt16 accFrameNo = (UInt16)(dat[acc] * 0x100);
                                accFrameNo += dat[acc + 1];

                                int numSamples = dat[acc + 3];
                                int ptr;
                                acc += 4;
                                int increment = numSamples + 1;
                                for(int k = 0; k < 3; k++) {
                                    data[k] = new float[numSamples / 2];
                                }
                                for(int k = 0; k < numSamples / 2; k++) {
                                    ptr = acc + (k * 2);
                                    x = (dat[ptr] * 0x100) + dat[ptr + 1];
                                    y = (dat[ptr + increment] * 0x100) + dat[ptr + increment + 1];
                                    z = (dat[ptr + (2 * increment)] * 0x100) + dat[ptr + (2 * increment) + 1];
                                    // Each raw value is scaled by 64 and shifted down by 0x8000;
                                    // for example raw 512 gives 32768 - 32768 = 0, and raw 0 gives
                                    // -32768.
                                    data[0][k] = (x * 64) - 0x8000;
                                    data[1][k] = (y * 64) - 0x8000;
                                    data[2][k] = (z * 64) - 0x8000;
                                }

                                AccFrame af = new AccFrame(accFrameNo, data);
                                ACCFrames.Enqueue(af);

                                // Example: numSamples 4 gives increment 5; x is read at acc and
                                // acc + 2, y at acc + 5 and acc + 7, z at acc + 10 and acc + 12,
                                // and the next block starts at acc + 14.
                                acc += 3 * increment - 1; // this effectively jumps to the time stamp for the next frame number
                            }
                        }
                    }

                    // Every sensor without data in this frame gets zeros, so each channel keeps
                    // one frame per frame number: 27 samples on channel 0 for a type other than 11
                    // with nonzero sensorFw below 12288, otherwise 15 for type 11 and 26 for the
                    // rest, plus 2 on each other channel.
                    for(int i = 0; i < 16; i++) {
                        int normFrameSamples;
                        int otherSubChansSamples = 2;
                        int zFrameCount = 1;

                        bool isStrain = (sensors[i].SensorType == 11);

                        if((sensors[i].sensorFw < 12288) && (sensors[i].sensorFw != 0) && !isStrain) {
                            normFrameSamples = 27;
                        } else {
                            normFrameSamples = isStrain ? 15 : 26;
                        }

                        if(!foundFrames[i]) {
                            sensors[i].NewFrame(0, new float[normFrameSamples], sensorFrame.frameNo);
                            counts[i * 4] += normFrameSamples;

                            // For type 11 the last three subchannels get one sample each and those
                            // before them two; with SubChannels 7, channels 1 to 3 get two and
                            // channels 4 to 6 get one.
                            if(isStrain) {
                                for(int j = 1; j < (sensors[i].SubChannels - 3); j++)
                                    sensors[i].NewFrame(j, new float[otherSubChansSamples], sensorFrame.frameNo);
                                for(int j = (sensors[i].SubChannels - 3); j < sensors[i].SubChannels; j++)
                                    sensors[i].NewFrame(j, new float[zFrameCount], sensorFrame.frameNo);
                            } else {
                                for(int j = 1; j < 4; j++) {
                                    sensors[i].NewFrame(j, new float[otherSubChansSamples], sensorFrame.frameNo);
                                    counts[(i * 4) + j] += otherSubChansSamples;
                                }
                            }
                        } else {
                            // Resetting the flag here makes it apply to one frame only.
                            foundFrames[i] = false;
                        }
                    }
                }
                // Cleared inside the lock, so each completed frame is decoded once.
                mParser.SensorFramesComplete.Clear();
            }
            for(int i = 0; i < 16; i++) {
                maxDelta[i] = 0;
            }

            for(int i = 0; i < 64; i++) {
                Trace.WriteLine("Channel " + i + ": Samples: " + counts[i]);
            }
            int listIndex = 0;

            // All of a sensor's subchannels are handed out when its first channel flag is set,
            // each into the next list in frames, so frames needs one list per such subchannel.
            for(int i = 0; i < 16; i++) {
                for(int j = 0; j < sensors[i].SubChannels; j++) {
                    if(channelMask[(i * 4)]) {
                        int numFrames = sensors[i].GetFrameCount(j);
                        for(int s = 0; s < numFrames; s++) {
                            Frame frame = sensors[i].GetDataloggerFrame(j);
                            frames[listIndex].Add(frame);
                        }
                        listIndex++;
                    }
                }
            }

            // The accelerometer queue is emptied whole, with no stop-frame check.
            int accFrameCount = ACCFrames.Count;
            for(int i = 0; i < accFrameCount; i++) {
                AccFrame accFrame = ACCFrames.Dequeue();
                accFrames.Add(accFrame);
            }
            return rtn;
        }
        /// <summary>
        /// When true, DisplayStatusWindow and CloseStatusWindow return at once;
        /// IconClickDisplayStatusWindows ignores it.
        /// </summary>
        public bool DiasbleStatWin {
            get { return disableStatWin; }
            set { disableStatWin = value; }
        }

        /// <summary>
        /// Creates the status window once; later calls do nothing while statWin is set.
        /// </summary>
        public void DisplayStatusWindow() {
            if(disableStatWin) {
                return;
            }
            if(statWin == null)
                statWin = new Status(this);
        }

        /// <summary>
        /// Creates the window if needed and shows it even when disableStatWin is set.
        /// </summary>
        public void IconClickDisplayStatusWindows() {
            if(statWin == null) {
                statWin = new Status(this);
            }
            statWin.showStatusWin();
        }

        /// <summary>
        /// Closing also disposes and nulls it, so the next display call builds a new window.
        /// </summary>
        public void CloseStatusWindow() {
            if(disableStatWin) {
                return;
            }
            if(statWin != null) {
                statWin.Close();
                statWin.Dispose();
                statWin = null;
            }
        }

        public bool InMonitorMode() {
            return monitorMode;
        }

        /// <summary>
        /// Reads the element without taking the sensors lock.
        /// </summary>
        public void GetStatus(int sensor, out Sensor s) {
            s = sensors[sensor];
        }

        /// <summary>
        /// While pairingInProgress is set, GetGPSStatus answers from its cache and sends no command
        /// of its own, while this call waits with no timeout for the pairing reply.
        /// </summary>
        public bool PairSensor(byte n, out UInt32 id, out UInt16 fw, out byte type) {
            pairingInProgress = true;
            byte[] pairCmd = { 0x01, 0x01, 0x00, n };
            HMReportCommandResponse resp = SendCommandWithReply(pairCmd);
            pairingInProgress = false;
            return resp.ParsePairSensor(out n, out id, out fw, out type);
        }

        /// <summary>
        /// Goes through SendReport, so it waits neither on exitUIcomplete nor for a response.
        /// </summary>
        public void PairSensorAbort() {
            byte[] pairAbortCmd = { 0x01, 0x02 };
            SendReport(pairAbortCmd);
        }

        /// <summary>
        /// Does nothing outside monitor mode; otherwise the monitor read thread is stopped around
        /// the command and started again.
        /// </summary>
        public void AllSensorsOff() {
            if(InMonitorMode() == false) {
                // This command is unnecessary unless we're in monitor mode
                return;
            }
            StopMonitorMode();
            byte[] stopSensorCmd = { 0x01, 0x25 };
            SendCommand(stopSensorCmd);
            StartMonitorMode();
        }

        /// <summary>
        /// Returns 0 when the index is past the array or the entry is missing; otherwise the ID
        /// stored from the last sensor-info group.
        /// </summary>
        public int GetSensorId(int i) {
            if(sensors == null) {
                return 0;
            }
            if(i >= sensors.Length) {
                return 0;
            }
            if(sensors[i] == null) {
                return 0;
            }

            return sensors[i].sensorID;
        }
        /// <summary>
        /// Returns the values the read thread last copied from the unit's status group.
        /// </summary>
        public void GetTPMData(out byte ib, out byte eb, out byte bcs, out byte ps) {
            ib = internalBatteryCapacity;
            eb = externalBatteryCapacity;
            bcs = batteryChargingStatus;
            ps = powerSource;
        }

        /// <summary>
        /// A failed send returns 0 without changing the cache; a reply stores byte 3 of its Data as
        /// the new cached status.
        /// </summary>
        public byte GetGPSStatus() {
            if(pairingInProgress || UsingDataloggerData) {
                return lastGPSStatus;
            } else {
                // send the command querying what the GPS status is
                byte[] cmdStr = { 0x01, 0x35, 0x00 };
                HMReportCommandResponse crStatus = SendCommandWithReply(cmdStr);

                if(crStatus == null)
                    return 0;
                return lastGPSStatus = crStatus.Data[3];
            }
        }

        public Control GetConfigControl() {
            return new TrignoConfigControl(this);
        }
        public void CloseConfigControl() {
            DisplayStatusWindow();
        }

        /// <summary>
        /// Sends the same pin command as Start, built from the stored pin words.
        /// </summary>
        public bool SendDigitalIOPinConfigCommands() {
            // send digital IO pin configuration command
            byte pin1Hi = (byte)((digIOPin1 & 0xFF00) >> 8);
            byte pin1Lo = (byte)(digIOPin1 & 0xFF);

            byte pin2Hi = (byte)((digIOPin2 & 0xFF00) >> 8);
            byte pin2Lo = (byte)(digIOPin2 & 0xFF);

            byte[] cmdStr = { 0x01, 0x06, 0x00, pin2Hi, pin2Lo, pin1Hi, pin1Lo };
            if(!SendCommand(cmdStr)) {
                return false; // command unsuccessful
            }

            return true;
        }

        /// <summary>
        /// Stores both words, then gives sensor i the two-bit value (pin2 bit i &lt;&lt; 1) | pin1
        /// bit i. Example: pin1 0b0101 and pin2 0b0011 give sensors 0 to 3 the values 3, 2, 1 and
        /// 0. The read threads accept a sensor's data only when its DIO matches this value. Nothing
        /// is sent to the device here.
        /// </summary>
        public void SetDigitalIOPins(ushort pin1, ushort pin2) {
            digIOPin1 = pin1;
            digIOPin2 = pin2;

            byte trialArray;
            for(int i = 0; i < 16; i++) {
                trialArray = (byte)(pin2 & 0x1);
                trialArray <<= 1;
                trialArray |= (byte)(pin1 & 0x1);
                sensors[i].digitalIO = trialArray;
                pin1 >>= 1; // get the pin1 y bit
                pin2 >>= 1; // get the pin2 y+1 bit
            }
        }

        /// <summary>
        /// Copies six bytes starting at byte 3 of the reply's Data.
        /// </summary>
        public byte[] GetFirmwareVersion() {
            byte[] firmware = new byte[6];
            byte[] cmdStr = { 0x01, 0xE2 };
            Array.Copy(SendCommandWithReply(cmdStr).Data, 3, firmware, 0, 6);

            return firmware;
        }

        /// <summary>
        /// With infoOnly only bit 0x2 changes; otherwise bits 0x1 and 0x4 change and 0x2 is kept.
        /// Example: from 0x03, a call with simData false, testMode true and infoOnly false clears
        /// 0x1 and sets 0x4, giving 0x06, which is sent and returned.
        /// </summary>
        public byte SetGatheringOptions(bool simData, bool sensorInfo, bool testMode, bool infoOnly) {
            if(infoOnly) {
                if(sensorInfo)
                    gatheringMode |= 0x2;
                else
                    gatheringMode &= 0xFD;
            } else {
                if(simData)
                    gatheringMode |= 0x1;
                else
                    gatheringMode &= 0xFE;

                if(testMode)
                    gatheringMode |= 0x4;
                else
                    gatheringMode &= 0xFB;
            }

            byte[] cmdStr = { 0x01, 0x08, 0x00, 0x00, gatheringMode };
            SendCommand(cmdStr);

            return gatheringMode;
        }

        /// <summary>
        /// The first four bytes of set go into command bytes 3 to 6; the same bytes are then sent
        /// again under a second command code, 0x0A.
        /// </summary>
        public void SetFrequencySet(byte[] set) {
            byte[] cmdStr = { 0x01, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00 };
            Array.Copy(set, 0, cmdStr, 3, 4);
            SendCommand(cmdStr);
            cmdStr[1] = 0x0A;
            SendCommand(cmdStr);
        }

        /// <summary>
        /// Copies four bytes starting at byte 3 of the reply's Data.
        /// </summary>
        public byte[] GetDefaultFrequencySet() {
            byte[] @set = new byte[4];
            byte[] cmdStr = { 0x01, 0x09, 0x00 };
            Array.Copy(SendCommandWithReply(cmdStr).Data, 3, @set, 0, 4);
            return @set;
        }

        public string GetSerialNumber() {
            return comms.SerialNumber;
        }

        private string RFBoardSerial;
        /// <summary>
        /// Empty until ReadFlashACCCalibrations reads a calibration segment that carries the
        /// serial.
        /// </summary>
        public string RFBoardSerialNumber {
            get {
                if(RFBoardSerial != null)
                    return RFBoardSerial;
                else
                    return "";
            }
        }

        /// <summary>
        /// Sends the PC's local time: year high byte first, then month, day, hour, minute and
        /// second as one byte each.
        /// </summary>
        public void SynchClock() {
            HMReportCommandResponse crDateTime;
            {
                System.DateTime date = System.DateTime.Now;
                byte yearHi = (byte)(date.Year >> 8);
                byte yearLo = (byte)(date.Year & 0xFF);
                crDateTime = new HMReportCommandResponse((byte)0xE7, (byte)0x00, new byte[] { yearHi, yearLo,
                         (byte)date.Month, (byte)date.Day,
                         (byte)date.Hour, (byte)date.Minute, (byte)date.Second });
                SendCommand(crDateTime.Data);
            }
        }

        /// <summary>
        /// Puts the device back into its own UI, requests the error log copy,
        /// then re-initializes the connection.
        /// </summary>
        public void CopyErrorLog() {
            // The flag is set before re-enumeration, so any device change handled meanwhile is
            // reported as ProgramInternal.
            mInInternalDisconnectOperation = true;
            StopMonitorMode();
            byte[] sendCmd = { 0x01, 0xED };
            EnterUI(true);
            // OnDeviceChange may have cleared connected while the device re-enumerated; setting it
            // lets SendReport pass again.
            connected = true;
            SendCommandWithReply(sendCmd);
            // Init's FinalizeInit starts a new notification form, so the old one is closed first.
            mDeviceNotificationForm?.ThreadSafeClose();
            // Init reconnects and repeats the whole initialization, flash cache included, and
            // waits for it to finish before the flag is cleared.
            Init(true, true);
            mInInternalDisconnectOperation = false;
        }

        /// <summary>
        /// Unlike CopyErrorLog it does not call Init afterwards, and the flag stays set, so a later
        /// disconnect is still reported as ProgramInternal.
        /// </summary>
        public void FormatDataPartition() {
            mInInternalDisconnectOperation = true;
            StopMonitorMode();
            mDeviceNotificationForm?.ThreadSafeClose();
            EnterUI(true);
            byte[] cmdStr = { 0x01, 0xEC };
            SendCommand(cmdStr);
        }

        /// <summary>
        /// Called from the notification form's WndProc. comms updates connected through the
        /// reference, and the event is raised only on a change from connected to disconnected.
        /// </summary>
        public void OnDeviceChange(Message m) {
            bool orig = this.connected;
            comms.OnDeviceChange(m, ref this.connected);
            if(orig && !connected) {
                if(DeviceDisconnected != null) {
                    if(mInInternalDisconnectOperation) {
                        DeviceDisconnected(this, new DisconnectedEventArgs(DisconnectedEventArgs.Reason.ProgramInternal));
                    } else {
                        DeviceDisconnected(this, new DisconnectedEventArgs(DisconnectedEventArgs.Reason.HardwareDisconnect));
                    }
                }
            }
        }

        public bool IsConnected() {
            return connected;
        }

        /// <summary>
        /// Type 7 maps every nonzero subchannel to 3; example: index 2 gives 3. Other types pass
        /// the index through.
        /// </summary>
        private int GetIndexForSubchannel(int index_in, int sensor_type) {
            if(sensor_type == 7) {
                if(index_in != 0)
                    return 3;
                else
                    return 0;
            }

            return index_in;
        }

        /// <summary>
        /// Each pass holds the sensors lock and then the parser's SensorFramesComplete lock while
        /// every completed frame is handled, so other code taking both should take them in that
        /// order. Per frame it handles triggers, sensor data, sensor info, presence masks, unit
        /// status, GPS and accelerometer groups, then pads enabled sensors that sent nothing.
        /// </summary>
        private void ReadThread() {
            // found[i] marks real data queued for sensor i in the current frame; the padding step
            // clears it, so it covers one frame.
            bool[] found = new bool[16];
            while(run && IsConnected()) {
                lock(sensors) {
                    lock(mParser.SensorFramesComplete) {
                        foreach(HMFrameSensorData sensorFrame in mParser.SensorFramesComplete) {
                            foreach(HMSensorDataGroup group in sensorFrame.Groups) {
                                HMDataStartTrigger trigger = group as HMDataStartTrigger;
                                if(trigger != null) {
                                    // accStart releases the accelerometer frames that accWait
                                    // holds back.
                                    startTrigReceived = true;
                                    accStart = true;
                                    int time = trigger.GetTimeOffset();
                                    fraction = ((double)time) / 13500;
                                    startFrame = sensorFrame.frameNo;
                                }
                                if(group as HMDataStopTrigger != null) {
                                    // GetData and GetACCData stop handing out frames at stopFrame.
                                    stopTrigReceived = true;
                                    stopFrame = sensorFrame.frameNo;
                                }
                                HMDataWsData groupWsData = group as HMDataWsData;
                                if(groupWsData != null) {
                                    int sensorNum = groupWsData.GetSensorNum();
                                    // sensor type 31 carries sensor info instead of samples
                                    if(!monitorMode && groupWsData.GetSensorType() != 31) {
                                        // While a start trigger is armed but not yet received,
                                        // sensor data is dropped.
                                        if(!startTrig || (startTrig && startTrigReceived)) {
                                            // Data is queued only for enabled sensors whose DIO
                                            // bits match the value SetDigitalIOPins stored.
                                            if(sensorMask[sensorNum] && (groupWsData.GetSensorDIO() == sensors[sensorNum].digitalIO)) {
                                                found[sensorNum] = true;
                                                // startSample is computed for every accepted frame,
                                                // but it is only used for trimming in the trigger
                                                // frame. The stop frame's padding still reads the
                                                // value last stored.
                                                int upper = (sensors[sensorNum].SensorType == 11) ? 15 : 26;
                                                startSample = (byte)(fraction * upper);
                                                startSample++;
                                                float[][] data = groupWsData.GetData(sensors, false);
                                                if(startTrig && startTrigReceived) {
                                                    // upper - startSample samples remain; for a type-11
                                                    // sensor with fraction 0.5, startSample is (byte)7.5
                                                    // + 1 = 8, so 15 - 8 = 7 samples are kept.
                                                    float[] newData = new float[upper - startSample];
                                                    Array.Copy(data[0], startSample, newData, 0, newData.Length);
                                                    data[0] = newData;
                                                    for(int k = 1; k < 4; k++) {
                                                        if(startSample > 13) {
                                                            newData = new float[0];
                                                            data[k] = newData;
                                                        } else {
                                                            newData = new float[1];
                                                            newData[0] = data[k][1];
                                                            data[k] = newData;
                                                        }
                                                    }
                                                }
                                                if(!firstSensor && !monitorMode) {
                                                    firstSensor = true;
                                                }
                                                // With type 7, i = 0 writes channel 0 and every
                                                // higher i writes data[3] to channel 3; with
                                                // SubChannels 2 that fills channels 0 and 3.
                                                for(int i = 0; i < sensors[sensorNum].SubChannels; i++) {
                                                    sensors[sensorNum].NewFrame(
                                                        GetIndexForSubchannel(i, sensors[sensorNum].SensorType),
                                                        data[GetIndexForSubchannel(i, sensors[sensorNum].SensorType)], sensorFrame.frameNo);
                                                }
                                            }
                                        }
                                    }
                                    // Type 31 carries the sensor's ID as three bytes and its
                                    // firmware as two, most significant first; example ID bytes
                                    // 0x01, 0x02, 0x03 give 0x010203 = 66051.
                                    if(groupWsData.GetSensorType() == 31) {
                                        byte[][] data = groupWsData.GetInfoData();
                                        int sensorId = data[0][0];
                                        sensorId <<= 8;
                                        sensorId += data[0][1];
                                        sensorId <<= 8;
                                        sensorId += data[0][2];

                                        ushort sensorFw = data[1][0];
                                        sensorFw <<= 8;
                                        sensorFw += data[1][1];

                                        sensors[sensorNum].sensorID = sensorId;
                                        sensors[sensorNum].sensorFw = sensorFw;

                                        if(!UsingDataloggerData) {
                                            sensors[sensorNum].SensorType = data[2][0];
                                        }
                                        // sensorTypeSet is set even when UsingDataloggerData keeps
                                        // the old type.
                                        sensors[sensorNum].sensorTypeSet = true;
                                    }

                                    // A smoothed value floored at 3.5: 0.9 of the previous value
                                    // plus about half the battery byte over 255. Example: previous
                                    // 3.5 and byte 204 give 3.15 + 0.4 = 3.55.
                                    sensors[sensorNum].batteryVoltage = Math.Max(3.5f, (0.9f * sensors[sensorNum].batteryVoltage)
                                                                                            + (0.5000001f * groupWsData.GetSensorBattery() / 255.0f)
                                                                                      );

                                    sensors[sensorNum].signal.AppendValue(groupWsData.GetSensorSignal());
                                } // HMDataWsData group

                                // The presence mask is the 16-bit value in bytes 2 and 3, most
                                // significant first, with bit i for sensor i. Example: 0x0005
                                // keeps sensors 0 and 2; every other sensor has its signal cleared
                                // and its battery reset to 3.5.
                                HMDataWsDataExists groupWsDataExists = group as HMDataWsDataExists;
                                if(groupWsDataExists != null) {
                                    byte[] data = groupWsDataExists.GetData();
                                    ushort sensors_found = data[2];
                                    sensors_found <<= 8;
                                    sensors_found += data[3];

                                    for(int i = 0; i < 16; i++) {
                                        if((sensors_found & 0x1) == 0) {
                                            sensors[i].signal.Clear();
                                            sensors[i].batteryVoltage = 3.5f;
                                        }

                                        sensors_found >>= 1;
                                    }
                                }

                                // Update TPM GUI
                                HMDataHipModule tpmStatusGroup = group as HMDataHipModule;
                                if(tpmStatusGroup != null) {
                                    // Get TPM Status
                                    tpmStatusGroup.GetTPMData(out internalBatteryCapacity, out externalBatteryCapacity, out batteryChargingStatus, out powerSource);
                                }

                                HMDataGPS gpsGroup = group as HMDataGPS;
                                // GPS frames are kept only during acquisition with GPS enabled
                                // and, with a start trigger armed, only once it has arrived.
                                if(gpsGroup != null && !InMonitorMode() && GPSEnabled) {
                                    if(!startTrig || (startTrig && startTrigReceived)) {
                                        byte[] dat = gpsGroup.GetData();
                                        // Fields sit at fixed offsets, most significant byte
                                        // first: latitude and longitude as doubles at 3 and 11,
                                        // then four floats at 19, 23, 27 and 31. The doubles are
                                        // narrowed to float.
                                        float lat = (float)BitConverter.ToDouble(Flip(dat, 3, 8), 0);
                                        float lon = (float)BitConverter.ToDouble(Flip(dat, 11, 8), 0);
                                        float msl = BitConverter.ToSingle(Flip(dat, 19, 4), 0);
                                        float horiz = BitConverter.ToSingle(Flip(dat, 23, 4), 0);
                                        float track = BitConverter.ToSingle(Flip(dat, 27, 4), 0);
                                        float speed = BitConverter.ToSingle(Flip(dat, 31, 4), 0);
                                        float[] d = { lat, lon, msl, horiz, track, speed };
                                        Frame gf = new Frame(sensorFrame.frameNo, d);
                                        GPSFrames.Enqueue(gf);
                                    }
                                }

                                // Each group is decoded one step late: the current group is stored
                                // and the previous one decoded. The first group after
                                // lastTPMAccGroup is reset yields a frame numbered 0 with two
                                // zeros per axis.
                                HMDataTPMAcc accGroup = group as HMDataTPMAcc;
                                if(accGroup != null && !InMonitorMode() && ACCEnabled) {
                                    if(!accWait || accStart) {
                                        HMDataTPMAcc lastAcc = lastTPMAccGroup;
                                        lastTPMAccGroup = accGroup;
                                        if(lastAcc != null) {
                                            float[][] data = new float[3][];
                                            byte[] dat = lastAcc.GetData();
                                            int x = 0;
                                            int y = 0;
                                            int z = 0;
                                            byte ACCMode = dat[1];
                                            int accGroups = dat[2];
                                            int acc = 3;
                                            for(int i = 0; i < accGroups; i++) {
                                                UInt16 accFrameNo = (UInt16)(dat[acc] * 0x100);
                                                accFrameNo += dat[acc + 1];

                                                byte freqSet = dat[acc + 2];
                                                int numSamples = dat[acc + 3];
                                                int ptr;
                                                acc += 4;
                                                int increment = numSamples + 1;
                                                for(int k = 0; k < 3; k++) {
                                                    data[k] = new float[numSamples / 2];
                                                }
                                                for(int k = 0; k < numSamples / 2; k++) {
                                                    ptr = acc + (k * 2);
                                                    x = (dat[ptr] * 0x100) + dat[ptr + 1];
                                                    y = (dat[ptr + increment] * 0x100) + dat[ptr + increment + 1];
                                                    z = (dat[ptr + (2 * increment)] * 0x100) + dat[ptr + (2 * increment) + 1];
                                                    data[0][k] = (x * 64) - 0x8000;
                                                    data[1][k] = (y * 64) - 0x8000;
                                                    data[2][k] = (z * 64) - 0x8000;

                                                    // Calibration is applied only when exactly four
                                                    // entries are loaded; AccMode picks entry AccMode -
                                                    // 1, so AccMode 2 uses ACCCals[1], and each axis
                                                    // becomes (value - offset) / gain.
                                                    if(this.ACCCals.Count == 4) {
                                                        data[0][k] -= (float)this.ACCCals[this.AccMode - 1].XOffset;
                                                        data[0][k] /= (float)this.ACCCals[this.AccMode - 1].XGain;
                                                        data[1][k] -= (float)this.ACCCals[this.AccMode - 1].YOffset;
                                                        data[1][k] /= (float)this.ACCCals[this.AccMode - 1].YGain;
                                                        data[2][k] -= (float)this.ACCCals[this.AccMode - 1].ZOffset;
                                                        data[2][k] /= (float)this.ACCCals[this.AccMode - 1].ZGain;
                                                    }
                                                }

                                                // While waiting for the trigger, blocks before
                                                // startFrame are dropped, the block numbered
                                                // startFrame yields one sample per axis, data[k][1],
                                                // and the first block at or past startFrame ends the
                                                // wait, so later blocks pass whole.
                                                if(accWait && accStart) {
                                                    if(accFrameNo == startFrame) {
                                                        float[][] accData = new float[3][];
                                                        for(int k = 0; k < 3; k++) {
                                                            accData[k] = new float[1];
                                                            accData[k][0] = data[k][1];
                                                        }
                                                        if(!firstTPM && !monitorMode) {
                                                            firstTPM = true;
                                                        }
                                                        AccFrame af = new AccFrame(accFrameNo, accData);
                                                        ACCFrames.Enqueue(af);
                                                    }
                                                    if(accFrameNo >= startFrame) {
                                                        accWait = false;
                                                        accStart = false;
                                                    }
                                                } else {
                                                    if(!firstTPM && !monitorMode) {
                                                        firstTPM = true;
                                                    }
                                                    AccFrame af = new AccFrame(accFrameNo, data);
                                                    ACCFrames.Enqueue(af);
                                                }

                                                acc += 3 * increment - 1; // this effectively jumps to the time stamp for the next frame number
                                            }
                                        } else {
                                            float[][] data = new float[3][];
                                            for(int i = 0; i < 3; i++) {
                                                data[i] = new float[2];
                                            }
                                            AccFrame af = new AccFrame(0, data);
                                            ACCFrames.Enqueue(af);
                                        }
                                    }
                                }
                            }

                            // Padding keeps every enabled sensor's channels at one frame per frame
                            // number when its data is missing from this frame, using the same base
                            // sizes as GetDataloggerData.
                            if(!monitorMode) {
                                if(!startTrig || (startTrig && startTrigReceived)) {
                                    for(int i = 0; i < 16; i++) {
                                        if(sensorMask[i]) {
                                            int normFrameSamples = 26;
                                            int otherSubChansSamples = 2;
                                            int zFrameCount = 1;

                                            bool isStrain = (sensors[i].SensorType == 11);

                                            if((sensors[i].sensorFw < 12288) && (sensors[i].sensorFw != 0) && !isStrain) {
                                                normFrameSamples = 27;
                                            } else {
                                                normFrameSamples = isStrain ? 15 : 26;
                                            }

                                            if(startTrig && startTrigReceived) {
                                                // In the trigger frame, padding shrinks to match the
                                                // trimmed real data of this sensor's type. For
                                                // example, trimSample 14 leaves 26 - 14 = 12
                                                // samples and 1 - 14/14 = 0 subchannel samples.
                                                int trimSample = (int)(fraction * (isStrain ? 15 : 26)) + 1;
                                                normFrameSamples -= trimSample;
                                                otherSubChansSamples = 1 - (trimSample / 14);
                                            }
                                            // In the stop frame the padding uses the startSample
                                            // last stored; example: startSample 6 gives 6 zeros on
                                            // channel 0 and 1 + 6 / 14 = 1 on each other channel.
                                            if(stopTrig && stopTrigReceived) {
                                                normFrameSamples = startSample;
                                                otherSubChansSamples = 1 + (startSample / 14);
                                            }

                                            if(!found[i]) {
                                                sensors[i].NewFrame(0, new float[normFrameSamples], sensorFrame.frameNo);

                                                if(isStrain) {
                                                    for(int j = 1; j < (sensors[i].SubChannels - 3); j++)
                                                        sensors[i].NewFrame(j, new float[otherSubChansSamples], sensorFrame.frameNo);
                                                    for(int j = (sensors[i].SubChannels - 3); j < sensors[i].SubChannels; j++)
                                                        sensors[i].NewFrame(j, new float[zFrameCount], sensorFrame.frameNo);
                                                } else {
                                                    for(int j = 1; j < sensors[i].SubChannels; j++)
                                                        sensors[i].NewFrame(j, new float[otherSubChansSamples], sensorFrame.frameNo);
                                                }
                                            } else {
                                                found[i] = false;
                                            }
                                        }
                                    }
                                }
                            }
                            // The trigger counts as consumed after the frame it came in, so later
                            // frames pass the gate untrimmed.
                            if(startTrig && startTrigReceived) {
                                startTrig = false;
                                startTrigReceived = false;
                            }
                        }
                        // Cleared inside the lock, so each completed frame is handled once.
                        mParser.SensorFramesComplete.Clear();
                    }
                }
                // Yields rather than sleeps, so the loop polls continuously while run is set.
                Thread.Yield();
            }
        }

        /// <summary>
        /// Works as ReadThread does, except that accepted sensor data always fills subchannels 0 to
        /// 3, whatever SubChannels says.
        /// </summary>
        private void ReadThreadSdk() {
            bool[] found = new bool[16];
            while(run && IsConnected()) {
                lock(sensors) {
                    lock(mParser.SensorFramesComplete) {
                        foreach(HMFrameSensorData sensorFrame in mParser.SensorFramesComplete) {
                            foreach(HMSensorDataGroup group in sensorFrame.Groups) {
                                HMDataStartTrigger trigger = group as HMDataStartTrigger;
                                if(trigger != null) {
                                    startTrigReceived = true;
                                    accStart = true;
                                    int time = trigger.GetTimeOffset();
                                    fraction = ((double)time) / 13500;
                                    startFrame = sensorFrame.frameNo;
                                }
                                if(group as HMDataStopTrigger != null) {
                                    stopTrigReceived = true;
                                    stopFrame = sensorFrame.frameNo;
                                }
                                HMDataWsData groupWsData = group as HMDataWsData;
                                if(groupWsData != null) {
                                    int sensorNum = groupWsData.GetSensorNum();
                                    // sensor type 31 carries sensor info instead of samples
                                    if(!monitorMode && groupWsData.GetSensorType() != 31) {
                                        if(!startTrig || (startTrig && startTrigReceived)) {
                                            if(sensorMask[sensorNum] && (groupWsData.GetSensorDIO() == sensors[sensorNum].digitalIO)) {
                                                found[sensorNum] = true;
                                                int upper = (sensors[sensorNum].SensorType == 11) ? 15 : 26;
                                                startSample = (byte)(fraction * upper);
                                                startSample++;
                                                float[][] data = groupWsData.GetData(sensors, false);
                                                if(startTrig && startTrigReceived) {
                                                    float[] newData = new float[upper - startSample];
                                                    Array.Copy(data[0], startSample, newData, 0, newData.Length);
                                                    data[0] = newData;
                                                    for(int k = 1; k < 4; k++) {
                                                        if(startSample > 13) {
                                                            newData = new float[0];
                                                            data[k] = newData;
                                                        } else {
                                                            newData = new float[1];
                                                            newData[0] = data[k][1];
                                                            data[k] = newData;
                                                        }
                                                    }
                                                }
                                                if(!firstSensor && !monitorMode) {
                                                    firstSensor = true;
                                                }
                                                // With type 7, channels 1 to 3 all receive data[3]
                                                // through GetIndexForSubchannel.
                                                for(int i = 0; i < 4; i++) {
                                                    sensors[sensorNum].NewFrame(i, data[GetIndexForSubchannel(i, sensors[sensorNum].SensorType)], sensorFrame.frameNo);
                                                }
                                            }
                                        }
                                    }
                                    if(groupWsData.GetSensorType() == 31) {
                                        byte[][] data = groupWsData.GetInfoData();
                                        int sensorId = data[0][0];
                                        sensorId <<= 8;
                                        sensorId += data[0][1];
                                        sensorId <<= 8;
                                        sensorId += data[0][2];

                                        ushort sensorFw = data[1][0];
                                        sensorFw <<= 8;
                                        sensorFw += data[1][1];

                                        sensors[sensorNum].sensorID = sensorId;
                                        sensors[sensorNum].sensorFw = sensorFw;

                                        if(!UsingDataloggerData) {
                                            sensors[sensorNum].SensorType = data[2][0];
                                        }
                                        sensors[sensorNum].sensorTypeSet = true;
                                    }

                                    sensors[sensorNum].batteryVoltage = Math.Max(3.5f, (0.9f * sensors[sensorNum].batteryVoltage)
                                                                                            + (0.5000001f * groupWsData.GetSensorBattery() / 255.0f)
                                                                                      );

                                    sensors[sensorNum].signal.AppendValue(groupWsData.GetSensorSignal());
                                } // HMDataWsData group

                                HMDataWsDataExists groupWsDataExists = group as HMDataWsDataExists;
                                if(groupWsDataExists != null) {
                                    byte[] data = groupWsDataExists.GetData();
                                    ushort sensors_found = data[2];
                                    sensors_found <<= 8;
                                    sensors_found += data[3];

                                    for(int i = 0; i < 16; i++) {
                                        if((sensors_found & 0x1) == 0) {
                                            sensors[i].signal.Clear();
                                            sensors[i].batteryVoltage = 3.5f;
                                        }

                                        sensors_found >>= 1;
                                    }
                                }

                                // Update TPM GUI
                                HMDataHipModule tpmStatusGroup = group as HMDataHipModule;
                                if(tpmStatusGroup != null) {
                                    // Get TPM Status
                                    tpmStatusGroup.GetTPMData(out internalBatteryCapacity, out externalBatteryCapacity, out batteryChargingStatus, out powerSource);
                                }

                                HMDataGPS gpsGroup = group as HMDataGPS;
                                if(gpsGroup != null && !InMonitorMode() && GPSEnabled) {
                                    if(!startTrig || (startTrig && startTrigReceived)) {
                                        byte[] dat = gpsGroup.GetData();
                                        float lat = (float)BitConverter.ToDouble(Flip(dat, 3, 8), 0);
                                        float lon = (float)BitConverter.ToDouble(Flip(dat, 11, 8), 0);
                                        float msl = BitConverter.ToSingle(Flip(dat, 19, 4), 0);
                                        float horiz = BitConverter.ToSingle(Flip(dat, 23, 4), 0);
                                        float track = BitConverter.ToSingle(Flip(dat, 27, 4), 0);
                                        float speed = BitConverter.ToSingle(Flip(dat, 31, 4), 0);
                                        float[] d = { lat, lon, msl, horiz, track, speed };
                                        Frame gf = new Frame(sensorFrame.frameNo, d);
                                        GPSFrames.Enqueue(gf);
                                    }
                                }

                                HMDataTPMAcc accGroup = group as HMDataTPMAcc;
                                if(accGroup != null && !InMonitorMode() && ACCEnabled) {
                                    if(!accWait || accStart) {
                                        HMDataTPMAcc lastAcc = lastTPMAccGroup;
                                        lastTPMAccGroup = accGroup;
                                        if(lastAcc != null) {
                                            float[][] data = new float[3][];
                                            byte[] dat = lastAcc.GetData();
                                            int x = 0;
                                            int y = 0;
                                            int z = 0;
                                            byte ACCMode = dat[1];
                                            int accGroups = dat[2];
                                            int acc = 3;
                                            for(int i = 0; i < accGroups; i++) {
                                                UInt16 accFrameNo = (UInt16)(dat[acc] * 0x100);
                                                accFrameNo += dat[acc + 1];

                                                byte freqSet = dat[acc + 2];
                                                int numSamples = dat[acc + 3];
                                                int ptr;
                                                acc += 4;
                                                int increment = numSamples + 1;
                                                for(int k = 0; k < 3; k++) {
                                                    data[k] = new float[numSamples / 2];
                                                }
                                                for(int k = 0; k < numSamples / 2; k++) {
                                                    ptr = acc + (k * 2);
                                                    x = (dat[ptr] * 0x100) + dat[ptr + 1];
                                                    y = (dat[ptr + increment] * 0x100) + dat[ptr + increment + 1];
                                                    z = (dat[ptr + (2 * increment)] * 0x100) + dat[ptr + (2 * increment) + 1];
                                                    data[0][k] = (x * 64) - 0x8000;
                                                    data[1][k] = (y * 64) - 0x8000;
                                                    data[2][k] = (z * 64) - 0x8000;

                                                    if(this.ACCCals.Count == 4) {
                                                        data[0][k] -= (float)this.ACCCals[this.AccMode - 1].XOffset;
                                                        data[0][k] /= (float)this.ACCCals[this.AccMode - 1].XGain;
                                                        data[1][k] -= (float)this.ACCCals[this.AccMode - 1].YOffset;
                                                        data[1][k] /= (float)this.ACCCals[this.AccMode - 1].YGain;
                                                        data[2][k] -= (float)this.ACCCals[this.AccMode - 1].ZOffset;
                                                        data[2][k] /= (float)this.ACCCals[this.AccMode - 1].ZGain;
                                                    }
                                                }

                                                if(accWait && accStart) {
                                                    if(accFrameNo == startFrame) {
                                                        float[][] accData = new float[3][];
                                                        for(int k = 0; k < 3; k++) {
                                                            accData[k] = new float[1];
                                                            accData[k][0] = data[k][1];
                                                        }
                                                        if(!firstTPM && !monitorMode) {
                                                            firstTPM = true;
                                                        }
                                                        AccFrame af = new AccFrame(accFrameNo, accData);
                                                        ACCFrames.Enqueue(af);
                                                    }
                                                    if(accFrameNo >= startFrame) {
                                                        accWait = false;
                                                        accStart = false;
                                                    }
                                                } else {
                                                    if(!firstTPM && !monitorMode) {
                                                        firstTPM = true;
                                                    }
                                                    AccFrame af = new AccFrame(accFrameNo, data);
                                                    ACCFrames.Enqueue(af);
                                                }
                                                acc += 3 * increment - 1; // this effectively jumps to the time stamp for the next frame number
                                            }
                                        } else {
                                            float[][] data = new float[3][];
                                            for(int i = 0; i < 3; i++) {
                                                data[i] = new float[2];
                                            }
                                            AccFrame af = new AccFrame(0, data);
                                            ACCFrames.Enqueue(af);
                                        }
                                    }
                                }
                            }

                            if(!monitorMode) {
                                if(!startTrig || (startTrig && startTrigReceived)) {
                                    for(int i = 0; i < 16; i++) {
                                        if(sensorMask[i]) {
                                            int normFrameSamples = 26;
                                            int otherSubChansSamples = 2;
                                            int zFrameCount = 1;

                                            bool isStrain = (sensors[i].SensorType == 11);

                                            if((sensors[i].sensorFw < 12288) && (sensors[i].sensorFw != 0) && !isStrain) {
                                                normFrameSamples = 27;
                                            } else {
                                                normFrameSamples = isStrain ? 15 : 26;
                                            }

                                            if(startTrig && startTrigReceived) {
                                                int trimSample = (int)(fraction * (isStrain ? 15 : 26)) + 1;
                                                normFrameSamples -= trimSample;
                                                otherSubChansSamples = 1 - (trimSample / 14);
                                            }
                                            if(stopTrig && stopTrigReceived) {
                                                normFrameSamples = startSample;
                                                otherSubChansSamples = 1 + (startSample / 14);
                                            }

                                            if(!found[i]) {
                                                sensors[i].NewFrame(0, new float[normFrameSamples], sensorFrame.frameNo);

                                                if(isStrain) {
                                                    for(int j = 1; j < (sensors[i].SubChannels - 3); j++)
                                                        sensors[i].NewFrame(j, new float[otherSubChansSamples], sensorFrame.frameNo);
                                                    for(int j = (sensors[i].SubChannels - 3); j < sensors[i].SubChannels; j++)
                                                        sensors[i].NewFrame(j, new float[zFrameCount], sensorFrame.frameNo);
                                                } else {
                                                    for(int j = 1; j < sensors[i].SubChannels; j++)
                                                        sensors[i].NewFrame(j, new float[otherSubChansSamples], sensorFrame.frameNo);
                                                }
                                            } else {
                                                found[i] = false;
                                            }
                                        }
                                    }
                                }
                            }
                            if(startTrig && startTrigReceived) {
                                startTrig = false;
                                startTrigReceived = false;
                            }
                        }
                        mParser.SensorFramesComplete.Clear();
                    }
                }
                Thread.Yield();
            }
        }

        /// <summary>
        /// Resamples a frame of delta input samples onto a 27-sample grid by linear interpolation,
        /// then runs the given filter. Output length is floor(27 * n / delta), with delta 26 for
        /// activeChanType 1 and 15 otherwise. Example: 26 inputs give 27 outputs; output 26 sits at
        /// 26 * 26 / 27 = 25.04, whose ceiling is past the end, so it takes inData[25]. An empty
        /// input comes back as it is, unfiltered.
        /// </summary>
        public static float[] UpsampleEMG(float[] inData, NationalInstruments.Analysis.Dsp.Filters.IirFilterBase filter, int activeChanType) {
            if(inData.Length == 0) return inData;
            double delta = (activeChanType == 1) ? 26.0 : 15.0;
            double[] temp1 = new double[(int)((27 * inData.Length) / delta)];

            for(int k = 0; k < temp1.Length; k++) {
                double idx = ((double)k * delta) / 27;
                int idxF = (int)Math.Floor(idx);
                int idxC = (int)Math.Ceiling(idx);

                if(idxC < inData.Length) {
                    temp1[k] = inData[idxF] + ((double)(idx - idxF) * (inData[idxC] - inData[idxF]));
                } else {
                    temp1[k] = inData[idxF]; // ceiling is out of bounds to the right...use last inData value
                }
            }

            temp1 = filter.FilterData(temp1);

            float[] temp2 = new float[temp1.Length];
            for(int k = 0; k < temp2.Length; k++) {
                temp2[k] = (float)temp1[k];
            }
            return temp2;
        }

        /// <summary>
        /// One accelerometer calibration as read from a flash segment: a range, then a float gain
        /// and a 16-bit offset per axis.
        /// </summary>
        struct ACCCal {
            public float Range;
            public float XGain;
            public Int16 XOffset;
            public float YGain;
            public Int16 YOffset;
            public float ZGain;
            public Int16 ZOffset;
        };

        /// <summary>
        /// Filled by ReadFlashACCCalibrations in segment order, skipping segments without the
        /// marker byte; the read threads calibrate only when it holds exactly four entries.
        /// </summary>
        private List<ACCCal> ACCCals = new List<ACCCal>();

        /// <summary>
        /// Filled by the read threads and GetDataloggerData, emptied by GetGPSData, GetACCData and
        /// GetDataloggerData.
        /// </summary>
        private Queue<Frame> GPSFrames = new Queue<Frame>();
        private Queue<AccFrame> ACCFrames = new Queue<AccFrame>();

        private bool connected;

        /// <summary>
        /// startTrig and stopTrig say a trigger is armed; the Received flags say it has arrived in
        /// the stream.
        /// </summary>
        private bool startTrig, stopTrig, startTrigReceived, stopTrigReceived;
        private ushort startFrame;
        /// <summary>
        /// Trigger time offset over 13500, used to find the first sample to keep in the trigger
        /// frame.
        /// </summary>
        private double fraction;
        /// <summary>
        /// Index of the first channel-0 sample kept in the trigger frame: one past fraction times
        /// the frame size.
        /// </summary>
        private byte startSample;
        private ushort stopFrame;

        /// <summary>
        /// From Config, accWait holds accelerometer frames back until accStart says the start
        /// trigger has arrived.
        /// </summary>
        private bool accWait, accStart;
        private HMDataTPMAcc lastTPMAccGroup;

        private bool firstSensor, firstTPM;

        public SensorInfo[] sensorInfo;
        /// <summary>
        /// Segment 0 of flash, meaningful only while flashValid is set.
        /// </summary>
        private byte[] flash = new byte[32];
        private bool flashValid;

        private byte internalBatteryCapacity;
        private byte externalBatteryCapacity;
        public bool Sdk;
        public bool IsConfigPage;
        bool GPSEnabled;
        bool ACCEnabled;
        int AccMode;
        public bool GPSPresent;
        byte lastGPSStatus;

        private byte batteryChargingStatus;
        private byte powerSource;

        /// <summary>
        /// Segment 0 holds the revision at byte 0, the sensor count at byte 1, an Int64 of DateTime
        /// ticks at bytes 2 to 9 and a NUL-terminated ASCII serial from byte 10. Without valid
        /// flash it returns false with 16 sensors, the current time and an empty serial.
        /// </summary>
        public bool GetFlash(out int revisionNumber, out int sensorCount, out DateTime time, out string serialNumber) {
            if(flashValid == false) {
                revisionNumber = 0;
                sensorCount = 16;
                time = DateTime.Now;
                serialNumber = "";
                return false;
            }

            ASCIIEncoding enc = new ASCIIEncoding();
            int sLen = 0;

            revisionNumber = flash[0];
            sensorCount = flash[1];
            Int64 temp = BitConverter.ToInt64(flash, 2);
            time = new DateTime(temp);
            for(int i = 10; flash[i] != 0; i++) {
                sLen++;
            }
            if(sLen > 0) {
                serialNumber = enc.GetString(flash, 10, sLen);
            } else {
                serialNumber = "";
            }

            return true;
        }

        /// <summary>
        /// Returns only the sensor count, which is 16 when flash is not valid.
        /// </summary>
        public int GetFlash() {
            int revision;
            int sensors;
            DateTime dt;
            string ser;
            GetFlash(out revision, out sensors, out dt, out ser);

            return sensors;
        }

        /// <summary>
        /// Sensor segment i + 1 holds the type at byte 0, a three-byte serial and a two-byte
        /// firmware most significant first, then four 6-byte records of a float gain at 6 + 6j and
        /// an Int16 offset at 10 + 6j in BitConverter order. Factory is set when any gain is not 1
        /// or any offset is not 0. A segment read back as all zeros leaves si unchanged.
        /// </summary>
        private void ReadFlashSensorData(int i) {

            byte[] data = new byte[32];
            SensorInfo si = sensorInfo[i];
            if(ReadFlash(i + 1, out data)) {
                si.Type = data[0];
                si.Serial = data[1];
                si.Serial <<= 8;
                si.Serial += data[2];
                si.Serial <<= 8;
                si.Serial += data[3];
                si.Firmware = data[4];
                si.Firmware <<= 8;
                si.Firmware += data[5];

                for(int j = 0; j < 4; j++) {
                    si.Gain[j] = (float)BitConverter.ToSingle(data, 6 + (j * 6));
                    si.Offset[j] = BitConverter.ToInt16(data, 10 + (j * 6));
                    if(si.Gain[j] != 1.0f) {
                        si.Factory = true;
                    }
                    if(si.Offset[j] != 0) {
                        si.Factory = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the layout ReadFlashSensorData reads, plus the Factory flag in byte 30, to
        /// segment j + 1. sensorInfo must already be loaded, which FinalizeInit does with
        /// writeCache. Example: for record 3 the gain lands at byte 24 and the offset at byte 28.
        /// </summary>
        public bool WriteFlashSensorData(int j) {

            byte[] data = new byte[32];
            SensorInfo si = sensorInfo[j];
            data[0] = sensorInfo[j].Type;
            data[3] = (byte)(si.Serial & 0xFF);
            data[2] = (byte)((si.Serial >> 8) & 0xFF);
            data[1] = (byte)((si.Serial >> 16) & 0xFF);
            data[5] = (byte)(si.Firmware & 0xFF);
            data[4] = (byte)((si.Firmware >> 8) & 0xFF);

            for(int i = 0; i < 4; i++) {
                BitConverter.GetBytes(((float)(si.Gain[i]))).CopyTo(data, 6 + (i * 6));
                BitConverter.GetBytes(((Int16)(si.Offset[i]))).CopyTo(data, 10 + (i * 6));
            }

            if(si.Factory)
                data[30] = 0x1;
            else
                data[30] = 0x0;

            WriteFlash(j + 1, data);

            return true;
        }

        public SensorInfo GetSensorInfo(int n) {
            if(sensorInfo == null) {
                return null;
            }
            if(n >= sensorInfo.Length) {
                return null;
            }

            return sensorInfo[n];
        }

        /// <summary>
        /// Segments 17 to 20 hold the accelerometer calibrations, and a segment counts only when
        /// byte 0 is 0xA0. The RF board serial comes from the first such segment: up to nine ASCII
        /// bytes from byte 5, ending early at a NUL, so the scan never looks past byte 14. Gains
        /// and offsets follow at bytes 14 to 31.
        /// </summary>
        private void ReadFlashACCCalibrations() {
            byte[] head;

            for(int segment = 17; segment <= 20; segment++) {
                if(ReadFlash(segment, out head)) {
                    if(head[0] == 0xA0) {
                        ACCCal cal = new ACCCal();
                        cal.Range = BitConverter.ToSingle(head, 1);
                        if(RFBoardSerial == null) {
                            ASCIIEncoding enc = new ASCIIEncoding();
                            int iAcquire = 0;
                            while((head[5 + iAcquire] != 0) && (iAcquire < 9)) { iAcquire++; }
                            RFBoardSerial = enc.GetString(head, 5, iAcquire);
                        }
                        cal.XGain = BitConverter.ToSingle(head, 14);
                        cal.XOffset = BitConverter.ToInt16(head, 18);
                        cal.YGain = BitConverter.ToSingle(head, 20);
                        cal.YOffset = BitConverter.ToInt16(head, 24);
                        cal.ZGain = BitConverter.ToSingle(head, 26);
                        cal.ZOffset = BitConverter.ToInt16(head, 30);

                        this.ACCCals.Add(cal);
                    }
                }
            }
        }

        /// <summary>
        /// A 32-byte segment is read in two halves at sub-addresses segment * 2 and segment * 2 +
        /// 1: 29 bytes from the first reply's Data at offset 4 and 3 from the second. Example:
        /// segment 17 reads 34 and 35. An all-zero segment returns false. In monitor mode it shows
        /// a message box, blocking the calling thread until dismissed, and returns zeros.
        /// </summary>
        public bool ReadFlash(int segment, out byte[] flash) {
            if(InMonitorMode()) {
                MessageBox.Show("Can't read flash in monitor mode");
                flash = new byte[32];
                return false;
            }

            byte[] cmdStr = { 0x01, 0xE8, 0x00, (byte)(segment * 2) };
            byte[] resp1 = SendCommandWithReply(cmdStr).Data;

            cmdStr = new byte[] { 0x01, 0xE8, 0x00, (byte)((segment * 2) + 1) };
            byte[] resp2 = SendCommandWithReply(cmdStr).Data;

            flash = new byte[32];
            Array.Copy(resp1, 4, flash, 0, 29);
            Array.Copy(resp2, 4, flash, 29, 3);

            bool rtn = false;
            for(int i = 0; i < 32; i++) {
                if(flash[i] != 0) {
                    rtn = true;
                }
            }
            return rtn;
        }

        /// <summary>
        /// Mirrors ReadFlash: two 33-byte commands carry bytes 0 to 28 and 29 to 31 of the segment
        /// after a 4-byte header, and the rest of the second command is zeros.
        /// </summary>
        public bool WriteFlash(int segment, byte[] flash) {
            byte[] flash1 = new byte[33];
            byte[] flash2 = new byte[33];
            flash1[0] = 0x01;
            flash1[1] = 0xE9;
            flash1[2] = 0x00;
            flash1[3] = (byte)(segment * 2);
            Array.Copy(flash, 0, flash1, 4, 29);
            SendCommand(flash1);

            flash2[0] = 0x01;
            flash2[1] = 0xE9;
            flash2[2] = 0x00;
            flash2[3] = (byte)((segment * 2) + 1);
            Array.Copy(flash, 29, flash2, 4, 3);
            SendCommand(flash2);
            return true;
        }

        /// <summary>
        /// Prefers the type the sensor reported; otherwise falls back to the flash type unless it
        /// is 31, and returns -1 when neither is available.
        /// </summary>
        public int GetSensorType(int n) {
            if((n < 16) && sensors[n].sensorTypeSet == true) {
                return sensors[n].SensorType;
            }
                if((n < 16) && sensorInfo != null && sensorInfo[n].Type != 31) {
                return sensorInfo[n].Type;
            }
            return -1;
        }
        /// <summary>
        /// Copies the four gain and offset pairs into the live sensor used for decoding.
        /// </summary>
        public void UpdateGainAndOffset(int sensor, SensorInfo si) {
            for(int i = 0; i < 4; i++) {
                sensors[sensor].gain[i] = si.Gain[i];
                sensors[sensor].offset[i] = si.Offset[i];
            }
        }
    }
}

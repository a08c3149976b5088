/*
 * Serves a text command protocol and four binary data streams over TCP for the sensor bases
 * wrapped by a WS instance. The constructor starts one listener thread per port: the command
 * listener gives each connection its own ServerConnection thread, which splits each request into
 * CRLF lines, answers each through ProcessCommandMessage and writes the reply. The four data
 * listeners only collect clients into lists guarded by clients_syncroot. A START from the master
 * connection launches ServerDataProvider, which maps every active channel to fixed slots, reads
 * raw frames and parses and low-pass upsamples them, optionally running orientation filters. It
 * then packs 4-byte floats in the requested byte order and writes one buffer per stream to every
 * client of that stream. STOP and QUIT change the master config's RunStatus, which ends that loop,
 * and join the thread before replying, while mode, range, bandwidth and orientation commands edit
 * the shared WSSettings objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DF;
using DF.Trigno;
using MathNet.SignalProcessing.Filter;
using NationalInstruments.Analysis.Dsp.Filters;
using OrientationFilter;
using SensorBaseControl;

namespace SensorBaseControl
{
    /// <summary>
    /// One instance serves every base of the WS passed to the constructor; all per-sensor arrays
    /// are sized from m_ws.BaseCount with 16 sensor slots per base.
    /// </summary>
    public class TrignoSdkServer
    {
        /// <summary>
        /// Nothing in this class assigns it; the value the owner sets goes into the greeting, the
        /// VERSION? reply and the ORIENTATION FILTER VERSION? reply.
        /// </summary>
        public string version;
        /// <summary>
        /// One entry per open command connection, added when ServerConnection starts and removed
        /// with Kill when it ends; the master entry decides byte order, triggers and who may start
        /// and stop streaming.
        /// </summary>
        public List<SdkConfigParams> configs = new List<SdkConfigParams>();
        /// <summary>
        /// Clients of the four data ports; each list gets its own packed buffer every streaming
        /// round, and all four are added to and pruned under clients_syncroot.
        /// </summary>
        private List<TcpClient> clients_emg = new List<TcpClient>();
        private List<TcpClient> clients_acc = new List<TcpClient>();
        private List<TcpClient> clients_ImuEmg = new List<TcpClient>();
        private List<TcpClient> clients_ImuAux = new List<TcpClient>();
        /// <summary>
        /// Command sockets, added by the Server thread, flushed or pruned by Stop and closed by
        /// Disconnect.
        /// </summary>
        private List<TcpClient> clients_command = new List<TcpClient>();
        /// <summary>
        /// Threads running ServerConnection; the list is only filled by Server and cleared by
        /// Disconnect.
        /// </summary>
        private List<Thread> serverConnections = new List<Thread>();
        /// <summary>
        /// Lock for the client lists, so the accept threads, Stop, Disconnect and the data thread
        /// never change a list while another one walks it.
        /// </summary>
        private object clients_syncroot = new object();

        /// <summary>
        /// Separates several commands sent in one request.
        /// </summary>
        private const string LINE_TERMINATOR = "\r\n";
        /// <summary>
        /// Ends a request and is appended to every reply, including the greeting and the STOPPED
        /// notice.
        /// </summary>
        private const string COMMAND_TERMINATOR = "\r\n\r\n";
        /// <summary>
        /// Reply for a command that was applied.
        /// </summary>
        private const string COMMAND_ACK = "OK";
        /// <summary>
        /// Reply for a command that is unknown or has the wrong number or spelling of tokens.
        /// </summary>
        private const string COMMAND_NAK = "INVALID COMMAND";
        /// <summary>
        /// Reply for a known command that cannot run in the current state or lacks arguments.
        /// </summary>
        private const string COMMAND_ERR = "CANNOT COMPLETE";
        /// <summary>
        /// Returned by START, STOP, QUIT and UPSAMPLE when the asking connection is not the master.
        /// </summary>
        private const string PRIVILEGE_ERR = "CONNECTION NOT MASTER";
        /// <summary>
        /// Changed by UPSAMPLE; together with backwardsCompatibility it picks the fixed rates
        /// reported by RATE and used by ServerDataProvider.
        /// </summary>
        private bool upsampling = true;
        /// <summary>
        /// Classic layout: 4 slots per sensor (one EMG, three aux) times 16 sensors, so 64 per
        /// base.
        /// </summary>
        private const int CHANNEL_COUNT = 64;
        /// <summary>
        /// Extended layout: 10 slots per sensor (one EMG, nine aux) times 16 sensors, so 160 per
        /// base.
        /// </summary>
        private const int CHANNEL_COUNT_IMU = 160;
        /// <summary>
        /// Orientation output: 5 values per sensor times 16 sensors, so 80 per base.
        /// </summary>
        private const int CHANNEL_COUNT_FILT = 80;
        /// <summary>
        /// Sensor types below this value have no settable range or bandwidth and go through the old
        /// 1-4 mode mapping in SETMODE and MODE?.
        /// </summary>
        private const int FIRST_SETTABLE_SENSOR_TYPE = 14;
        /// <summary>
        /// TYPE? reports types at or above this value as a number and lower types as a letter.
        /// </summary>
        private const int FIRST_NUMERIC_SENSOR_TYPE = 18;
        /// <summary>
        /// Changed by BACKWARDS COMPATIBILITY together with settings[0]; ServerDataProvider reloads
        /// it from settings[0] at each start, and RATE reads this copy to report the fixed rates.
        /// </summary>
        private bool backwardsCompatibility = true;

        /// <summary>
        /// Folder for the per-command log file TrignoLog.txt written by ServerConnection.
        /// </summary>
        private string userTmpPath;

        /// <summary>
        /// Set by Disconnect and cleared by Reconnect; while set, Server accepts no command clients
        /// and every ServerConnection loop ends.
        /// </summary>
        private bool globalDisconnect;

        /// <summary>
        /// Low-pass filters used by UpsampleEMG, one per classic slot and one per extended slot;
        /// ServerDataProvider builds new arrays with the rates of each run before using them.
        /// </summary>
        private IirFilterBase[] filterUpsample;
        private IirFilterBase[] filterUpsampleImu;

        /// <summary>
        /// One orientation filter per sensor slot; the array is fixed but its elements are rebuilt
        /// at each run start while orientation is enabled, so they are null before the first such
        /// run.
        /// </summary>
        private readonly ImFilterBase[] mOrientationFilters;
        private OnlineFilter[] lowpassImX;
        private OnlineFilter[] lowpassImY;
        private OnlineFilter[] lowpassImZ;
        private OnlineFilter[] lowpassImQ;

        /// <summary>
        /// Per-sensor conversion of the smoothed quaternion into the sent quaternion or Euler
        /// angles; ORIENTATION FILTER ZERO and RESET act on these.
        /// </summary>
        private readonly CoordinateConversion[] mCoordinateSys;

        private AutoResetEvent baseStartSync = new AutoResetEvent(false);

        public List<double>[] AxCal;
        public List<double>[] AyCal;
        public List<double>[] AzCal;
        public List<double>[] GxCal;
        public List<double>[] GyCal;
        public List<double>[] GzCal;
        /// <summary>
        /// MxCal, MyCal and MzCal are refilled from the calibration file at each
        /// orientation-enabled start and handed to MagCalibration.
        /// </summary>
        public List<double>[] MxCal;
        public List<double>[] MyCal;
        public List<double>[] MzCal;

        private StreamWriter logFile;

        private bool m_bSSESupport;

        /// <summary>
        /// Base interface: sensors is a flat array over all bases (slot 17 is base 1, slot 1),
        /// while sensorInfo is indexed [base][slot].
        /// </summary>
        private WS m_ws;
        /// <summary>
        /// Two entries indexed by base, holding the same WSSettings objects as the settings
        /// manager, so changes here are seen by code that reads the manager.
        /// </summary>
        private WSSettings[] settings;

        /// <summary>
        /// Rolling averages of window 5 per sensor: mOutputX smooths quaternion W, mOutputY X,
        /// mOutputZ Y and mOutputQ Z.
        /// </summary>
        private RollingAverage[] mOutputX;
        private RollingAverage[] mOutputY;
        private RollingAverage[] mOutputZ;
        private RollingAverage[] mOutputQ;

        /// <summary>
        /// While false, the next SaveRawCsv call writes a header row first and then sets it.
        /// </summary>
        public bool selected = false;

        /// <summary>
        /// Builds the per-sensor arrays, copies the base settings and starts the five listener
        /// threads, so the ports are open as soon as the object exists.
        /// </summary>
        public TrignoSdkServer(DF.Trigno.WS ws)
        {
            userTmpPath = Path.GetTempPath();
            m_ws = ws;
            // 64 × BaseCount / 4 gives one entry per sensor slot, e.g. 32 for two bases.
            mOrientationFilters = new ImFilterBase[CHANNEL_COUNT * m_ws.BaseCount / 4];
            mCoordinateSys = new CoordinateConversion[mOrientationFilters.Length];
            mOutputX = new RollingAverage[mOrientationFilters.Length];
            mOutputY = new RollingAverage[mOrientationFilters.Length];
            mOutputZ = new RollingAverage[mOrientationFilters.Length];
            mOutputQ = new RollingAverage[mOrientationFilters.Length];
            // Fixed at two entries; the loop copies references, not values, from the settings
            // manager.
            settings = new WSSettings[2];
            for(int i = 0; i < DF.Trigno.WSSettingsManager.Get().Settings.Count; i++)
            {
                settings[i] = DF.Trigno.WSSettingsManager.Get().Settings[i];
            }

            // Placeholder filters per sensor at 2000 Hz with a 950 Hz cutoff; ServerDataProvider
            // replaces both arrays before any data is filtered.
            filterUpsample = new ButterworthLowpassFilter[((CHANNEL_COUNT * m_ws.BaseCount)/4)];
            for(int i = 0; i < ((CHANNEL_COUNT * m_ws.BaseCount) / 4); i++)
            {
                filterUpsample[i] = new ButterworthLowpassFilter(4, 2000, 950);
            }
            filterUpsampleImu = new ButterworthLowpassFilter[CHANNEL_COUNT * m_ws.BaseCount / 4];
            for(int i = 0; i < CHANNEL_COUNT * m_ws.BaseCount / 4; i++)
            {
                filterUpsampleImu[i] = new ButterworthLowpassFilter(4, 2000, 950);
            }

            // Pushes the default of true into base 0 settings, so BACKWARDS COMPATIBILITY? answers
            // YES until a client changes it.
            settings[0].BackwardsCompatibility = backwardsCompatibility;
            // Background threads do not keep the process alive, so the listeners end with the
            // application without a shutdown call.
            new Thread(Server) { IsBackground = true }.Start();
            new Thread(DataServerEmg) { IsBackground = true }.Start();
            new Thread(DataServerAcc) { IsBackground = true }.Start();
            new Thread(DataServerImuEmg) { IsBackground = true }.Start();
            new Thread(DataServerImuAux) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Flushes every client stream after STOP has joined the data thread, so no data writes
        /// race with it.
        /// </summary>
        public void Stop()
        {
            lock (clients_syncroot)
            {
                foreach (var client in clients_emg)
                {
                    var stream = client.GetStream();
                    stream.Flush();
                }

                foreach (var client in clients_acc)
                {
                    var stream = client.GetStream();
                    stream.Flush();
                }

                foreach (var client in clients_ImuEmg)
                {
                    var stream = client.GetStream();
                    stream.Flush();
                }

                foreach (var client in clients_ImuAux)
                {
                    var stream = client.GetStream();
                    stream.Flush();
                }

                // Index loop so a command client whose flush fails and that is no longer connected
                // can be removed; i-- keeps the next client from being skipped.
                for(int i = 0; i < clients_command.Count; i++)
                {
                    try
                    {
                        clients_command[i].GetStream().Flush();
                    }
                    catch(Exception ex)
                    {
                        if(!clients_command[i].Connected)
                        {
                            clients_command.RemoveAt(i);
                            i--;
                        }
                        Trace.WriteLine("Error getting stream, closing dangling connection " + ex.Message);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Drops every connection and forgets every config; listeners keep running and Reconnect is
        /// all that is needed to accept again.
        /// </summary>
        public void Disconnect()
        {
            // Set before closing sockets so ServerConnection loops see it when their pending read
            // fails or returns zero.
            globalDisconnect = true;
            lock (clients_syncroot)
            {
                foreach (var client in clients_emg)
                {
                    client.Close();
                }

                foreach (var client in clients_acc)
                {
                    client.Close();
                }

                foreach (var client in clients_ImuEmg)
                {
                    client.Close();
                }

                foreach (var client in clients_ImuAux)
                {
                    client.Close();
                }

                foreach (var client in clients_command)
                {
                    client.Close();
                }
            }

            // Closing and clearing are two separate locked steps; between them another thread can
            // briefly see closed clients still in the lists.
            lock (clients_syncroot)
            {
                clients_emg.Clear();
                clients_acc.Clear();
                clients_ImuEmg.Clear();
                clients_ImuAux.Clear();
                clients_command.Clear();
            }
            // Configs are cleared here; each ServerConnection still calls Kill on its own config
            // when its loop ends.
            serverConnections.Clear();
            configs.Clear();

        }

        /// <summary>
        /// Only clears the flag; the listener threads were never stopped, so new connections are
        /// accepted again at once.
        /// </summary>
        public void Reconnect()
        {
            globalDisconnect = false;
        }

        /// <summary>
        /// Polls Pending every 10 ms instead of blocking in AcceptTcpClient, so globalDisconnect is
        /// checked before a client is taken.
        /// </summary>
        private void Server()
        {
            try
            {
                // All ports come from base 0 settings and bind to every local address.
                TcpListener server = new TcpListener(IPAddress.Any, DF.Trigno.WSSettingsManager.Get().Settings[0].CommandPort);
                server.Start();
                while (true)
                {
                    if (!server.Pending())
                    {
                        Thread.Sleep(10);
                    }
                    else
                    {
                        // While disconnected a pending client stays in the listener queue and is
                        // accepted after Reconnect.
                        if (!globalDisconnect)
                        {
                            TcpClient client = server.AcceptTcpClient();
                            Thread t = new Thread(ServerConnection);
                            t.IsBackground = true;
                            t.Start(client);
                            serverConnections.Add(t);
                            clients_command.Add(client);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as the port already being in use, ends this thread and it is
                // not restarted.
                Trace.WriteLine("Caught Exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Data clients only receive; nothing is ever read from them, so they are kept until a
        /// write to them fails while disconnected or Disconnect closes them.
        /// </summary>
        private void DataServerEmg()
        {
            try
            {
                TcpListener server = new TcpListener(IPAddress.Any, DF.Trigno.WSSettingsManager.Get().Settings[0].HFDataPort);
                server.Start();
                while (true)
                {
                    var client = server.AcceptTcpClient();
                    // A one-second send timeout on the socket, applied to every client of this
                    // port.
                    client.SendTimeout = 1000;
                    lock (clients_syncroot)
                    {
                        clients_emg.Add(client);
                    }
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("Caught Exception: {0}. Leaving DataServerEMG Thread", e.ToString());
            }
        }

        /// <summary>
        /// Clients here receive the classic aux stream (three aux floats per sensor).
        /// </summary>
        private void DataServerAcc()
        {
            try
            {
                TcpListener server = new TcpListener(IPAddress.Any, DF.Trigno.WSSettingsManager.Get().Settings[0].LFDataPort);
                server.Start();
                while (true)
                {
                    var client = server.AcceptTcpClient();
                    // This port uses a shorter 100 ms send timeout than the other three data
                    // ports.
                    client.SendTimeout = 100;
                    lock (clients_syncroot)
                    {
                        clients_acc.Add(client);
                    }
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("Caught Exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Clients here receive the extended EMG stream, one float per sensor slot per sample.
        /// </summary>
        private void DataServerImuEmg()
        {
            try
            {
                TcpListener server = new TcpListener(IPAddress.Any, DF.Trigno.WSSettingsManager.Get().Settings[0].ImuEmgDataPort);
                server.Start();
                while (true)
                {
                    var client = server.AcceptTcpClient();
                    client.SendTimeout = 1000;
                    lock (clients_syncroot)
                    {
                        clients_ImuEmg.Add(client);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Caught Exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Clients here receive nine aux floats per sensor, or five orientation values per sensor
        /// while orientation is enabled.
        /// </summary>
        private void DataServerImuAux()
        {
            try
            {
                TcpListener server = new TcpListener(IPAddress.Any, DF.Trigno.WSSettingsManager.Get().Settings[0].ImuAuxDataPort);
                server.Start();
                while (true)
                {
                    var client = server.AcceptTcpClient();
                    client.SendTimeout = 1000;
                    lock (clients_syncroot)
                    {
                        clients_ImuAux.Add(client);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Caught Exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Turns a stored sample mode into the 1-based old mode number that MODE? reports for
        /// sensor types below FIRST_SETTABLE_SENSOR_TYPE.
        /// </summary>
        public void ConvertModeToOld(int sampleMode, int sensType, out int mode)
        {
            // Kept when the type or the stored mode matches no case, so MODE? then answers 1.
            mode = 1;//case else advanced
            // These types have no selectable mode and report 0.
            if (sensType == (int)DF.Trigno.TrignoSensorTypes.ADAPT_MON ||
                sensType == (int)DF.Trigno.TrignoSensorTypes.ADAPT_PLUS_IM ||
                sensType == (int)DF.Trigno.TrignoSensorTypes.ADAPT_TRAIN)
                mode = 0;
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.LEGACY_ANALOG ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.FAV ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.FAV_IM ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.EMG ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.ANALOG)
            {
                // Any stored mode other than HiFi, such as Advanced or Combined, reports as mode
                // 2.
                if (sampleMode == (int)DF.Trigno.EmgMode.HiFi)
                    mode = 1;
                else
                    mode = 2;
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.FAV_EMG_IM ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.IM_PLUS_EMG)
            {
                // Stored modes outside these three cases keep the default 1.
                switch (sampleMode)
                {
                    case (int)DF.Trigno.FavEmgImuMode.Advanced:
                        mode = 1;
                        break;
                    case (int)DF.Trigno.FavEmgImuMode.HiFi:
                        mode = 2;
                        break;
                    case (int)DF.Trigno.FavEmgImuMode.BW370:
                        mode = 3;
                        break;
                }
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.IM ||
                    sensType == (int)DF.Trigno.TrignoSensorTypes.FLEX)
            {
                // Mode5 is reported as old mode 4, which is the value SETMODE 4 stores back
                // through ConvertModeToNew.
                switch (sampleMode)
                {
                    case (int)DF.Trigno.ImuMode.Mode1:
                        mode = 1;
                        break;
                    case (int)DF.Trigno.ImuMode.Mode2:
                        mode = 2;
                        break;
                    case (int)DF.Trigno.ImuMode.Mode3:
                        mode = 3;
                        break;
                    case (int)DF.Trigno.ImuMode.Mode5: // (Mode5 = 3) so we assume they wanted EMG mode5, large wave sync, so old mode 4!
                        mode = 4;
                        break;
                }
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.ZZZ_IM)
            {
                // Same mapping as the IM types, using this type's own mode enum.
                switch (sampleMode)
                {
                    case (int)DF.Trigno.RodMode.Mode1:
                        mode = 1;
                        break;
                    case (int)DF.Trigno.RodMode.Mode2:
                        mode = 2;
                        break;
                    case (int)DF.Trigno.RodMode.Mode3:
                        mode = 3;
                        break;
                    case (int)DF.Trigno.RodMode.Mode5: // so we assume they wanted EMG mode5, large wave sync, so old mode 4!
                        mode = 4;
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a zero-based old mode (SETMODE n passes n - 1) to the stored sample mode and builds
        /// the reply; d0, d1 and d2 are always false, so SETMODE clears those three outputs for old
        /// types.
        /// </summary>
        public void ConvertModeToNew(int mode, int sensType, int sensorNumber, out bool d0, out bool d1, out bool d2, out int samplingMode, out string message)
        {
            samplingMode = 0;
            // Every output has a value before any early return, as the out parameters require.
            d0 = d1 = d2 = false;
            message = "";
            // Accepts 0 to 3, i.e. modes 1-4 as typed; SETMODE checks the same range first.
            if (mode > 3 || mode < 0)
            {
                message = "INVALID MODE (MUST BE MODE 1-4)";
                return;
            }
            // Returns without the "Sensor n set to" prefix, so the reply is only this text.
            if (sensType == (int)DF.Trigno.TrignoSensorTypes.ADAPT_MON ||
                sensType == (int)DF.Trigno.TrignoSensorTypes.ADAPT_PLUS_IM ||
                sensType == (int)DF.Trigno.TrignoSensorTypes.ADAPT_TRAIN)
            {
                samplingMode = 0;
                message = "Sensor does not have configurable mode";
                return;
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.LEGACY_ANALOG)
            {
                // For modes 3 and 4 samplingMode stays 0 and only the note is appended to the
                // reply.
                if (mode > 1)
                    message = " (Sensor only supports 2 modes)";
                else if (mode == 1)
                    samplingMode = (int)DF.Trigno.EmgMode.Combined; //this sensor type didnt have hifi/advanced so it is treated as combined
                else
                    samplingMode = (int)DF.Trigno.EmgMode.HiFi;
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.FAV ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.FAV_IM ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.EMG ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.ANALOG)
            {
                // Example: SETMODE 2 on an EMG sensor gives mode 1 and stores EmgMode.Advanced.
                if (mode > 1)
                    message = " (Sensor only supports 2 modes)";
                else if (mode == 1)
                    samplingMode = (int)DF.Trigno.EmgMode.Advanced;
                else
                    samplingMode = (int)DF.Trigno.EmgMode.HiFi;
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.FAV_EMG_IM ||
                     sensType == (int)DF.Trigno.TrignoSensorTypes.IM_PLUS_EMG)
            {
                // Mode 4 also maps to BW370, but the reply carries a note that only two modes
                // exist.
                switch (mode)
                {
                    case 0://mode 1
                        samplingMode = (int)DF.Trigno.FavEmgImuMode.Advanced;
                        break;
                    case 1://mode 2
                        samplingMode = (int)DF.Trigno.FavEmgImuMode.HiFi;
                        break;
                    case 2://mode 3
                    case 3: //not selectable
                        samplingMode = (int)DF.Trigno.FavEmgImuMode.BW370;//special "mode"
                        if (mode == 3)
                            message = "Sensor only supports 2 modes";
                        break;
                }
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.IM ||
                        sensType == (int)DF.Trigno.TrignoSensorTypes.FLEX)
            {
                // Example: SETMODE 4 on an IM sensor gives mode 3 and stores ImuMode.Mode5.
                switch (mode)
                {
                    case 0:
                        samplingMode = (int)DF.Trigno.ImuMode.Mode1;
                        break;
                    case 1:
                        samplingMode = (int)DF.Trigno.ImuMode.Mode2;
                        break;
                    case 2:
                        samplingMode = (int)DF.Trigno.ImuMode.Mode3;
                        break;
                    case 3:
                        samplingMode = (int)DF.Trigno.ImuMode.Mode5;//So we assume they wanted EMG mode5, large wave sync, so new mode 5!
                        break;
                }
            }
            else if (sensType == (int)DF.Trigno.TrignoSensorTypes.ZZZ_IM)
            {
                switch (mode)
                {
                    case 0:
                        samplingMode = (int)DF.Trigno.RodMode.Mode1;
                        break;
                    case 1:
                        samplingMode = (int)DF.Trigno.RodMode.Mode2;
                        break;
                    case 2:
                        samplingMode = (int)DF.Trigno.RodMode.Mode3;
                        break;
                    case 3:
                        samplingMode = (int)DF.Trigno.RodMode.Mode5;//So we assume they wanted EMG mode5, large wave sync, so new mode 5!
                        break;
                }
            }
            // sensorNumber is the zero-based flat index; e.g. sensor index 2 with mode 1 gives
            // "Sensor 3 set to MODE 2" plus any note.
            message = "Sensor " + (sensorNumber + 1) + " set to MODE " + (mode + 1) + message;
        }

        /// <summary>
        /// Provides the ability to set sensor configuration through TCP commands
        /// </summary>
        /// <param name="param">The Tcp client that commands and requests are being sent over</param>
        private void ServerConnection(object param)
        {
            // Turning off Nagle batching sends each short reply right away instead of waiting to
            // combine it with more data.
            TcpClient commClient = (TcpClient)param;
            commClient.NoDelay = true;
            // Each connection starts as a non-running config in the shared list; whether it is
            // master is decided by configs.
            SdkConfigParams config = new SdkConfigParams();
            config.RunStatus = SdkConfigParams.Status.CONNECTED;
            config.commClient = commClient;
            configs.AddConfig(config);

            NetworkStream io = commClient.GetStream();

            // The greeting ends with the blank-line terminator like every reply.
            byte[] msg = System.Text.Encoding.ASCII.GetBytes("Evrelix Trigno System Digital Protocol Version " + version + " \r\n\r\n");
            io.Write(msg, 0, msg.Length);

            // Bytes accumulate in buffer until the text ends with the request terminator;
            // startIndex is how much is filled.
            byte[] buffer = new byte[2048];
            int startIndex = 0;

            bool terminate = false;
            while(!terminate && !globalDisconnect)
            {
                //we need to check for disconnects while waiting for data
                int nRead = 0;
                try
                {
                    // Reads what is already waiting, but never more than the free space in the
                    // buffer.
                    if(commClient.Available>0)
                    {
                        nRead = io.Read(buffer, startIndex, Math.Min(buffer.Length - startIndex,commClient.Available));
                    }
                    else
                    {
                        // With nothing waiting, a one-byte blocking read detects a closed peer;
                        // its exception is swallowed, leaving nRead at 0.
                        try { nRead = io.Read(buffer, startIndex, 1); }//a blocking read of 1 byte to allow us to check for dead connections
                        catch 
                        {

                        }; 
                    }
                    
                }
                catch
                {
                    terminate = true;
                }
                // Zero bytes means the peer closed, a read failed or the buffer is full without a
                // terminator; each ends the connection.
                if (nRead == 0)
                    terminate = true;
                startIndex += nRead;

                // The whole buffer is decoded each time, so a request split over several reads is
                // handled once its last part arrives.
                string currentMsg = Encoding.ASCII.GetString(buffer, 0, startIndex);
                if (currentMsg.EndsWith(COMMAND_TERMINATOR))
                {
                    // PROCESS COMMAND
                    buffer = new byte[2048];
                    startIndex = 0;
                    // Example: "SENSOR 1 TYPE?\r\nSENSOR 2 TYPE?\r\n\r\n" yields two commands and
                    // two replies; empty pieces from the terminator are dropped.
                    string[] SDKMessages = currentMsg.Split(new string[] { LINE_TERMINATOR }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string SDKmessage in SDKMessages)
                    {
                        string SDKReply = ProcessCommandMessage(io, config, SDKmessage.Trim(), out terminate);
                        Trace.WriteLine("Request: " + SDKmessage.Trim() + " give Reply: " + SDKReply);
                        // The log file is opened, appended and closed for every command, so it can
                        // be read while the server runs.
                        using (StreamWriter log = new StreamWriter(userTmpPath + "TrignoLog.txt", true))
                        {
                            var time = DateTime.Now;
                            log.WriteLine(time + " SDK Command Request Received: " + SDKmessage.Trim());
                            log.WriteLine(time + " SDK Command Reply Sent: " + SDKReply);
                        }
                        // Each reply is its own terminated block, in the order of the commands.
                        byte[] reply = System.Text.Encoding.ASCII.GetBytes(SDKReply + COMMAND_TERMINATOR);
                        try { io.Write(reply, 0, reply.Length); }
                        catch{
                            terminate = true;
                        }
                        
                    }
                }
            }

            // Runs for QUIT, peer close, read or write failure and globalDisconnect alike.
            commClient.Close();
            configs.Kill(config);
            return;
        }

        /// <summary>
        /// Parses a SDK command and provides a response
        /// </summary>
        /// <param name="io">Network stream used to send TCP commands</param>
        /// <param name="config">Specific TCP connection message is coming from</param>
        /// <param name="message">SDK TCP message being evaluated</param>
        /// <param name="quit">False if connection remains open, True if connection is to be closed</param>
        /// <returns>String containing SDK response to the command</returns>
        private string ProcessCommandMessage(NetworkStream io, SdkConfigParams config, string message, out bool quit)
        {
            bool upDown;
            quit = false;
            // Checks run top to bottom with StartsWith, so a longer command must be tested before
            // any shorter one that prefixes it, as with ORIENTATION FILTER? and ORIENTATION
            // FILTER.
            if (message.StartsWith("BACKWARDS "))
            {
                string[] tokens = message.Split(' ');
                if (tokens[1].Equals("COMPATIBILITY?"))
                {
                    // Reports settings[0], the value ServerDataProvider loads at the next start.
                    return (settings[0].BackwardsCompatibility ? "YES" : "NO");
                }
                else if (tokens[1].Equals("COMPATIBILITY"))
                {
                    // "BACKWARDS COMPATIBILITY" with no third token is a known command missing its
                    // argument.
                    if (tokens.Length < 3)
                        return COMMAND_ERR;
                    if (tokens[2].Equals("ON"))
                    {
                        // Both copies change: the field for RATE replies and settings[0] for the
                        // next streaming start.
                        backwardsCompatibility = true;
                        settings[0].BackwardsCompatibility = true;
                        return COMMAND_ACK;
                    }
                    if (tokens[2].Equals("OFF"))
                    {
                        backwardsCompatibility = false;
                        settings[0].BackwardsCompatibility = false;
                        return COMMAND_ACK;
                    }
                    return COMMAND_ERR;
                }
            }
            // Reads only sensors 0-15, i.e. the first base, and only powered sensors with active
            // channels.
            if (message.StartsWith("MAX SAMPLES"))
            {
                if (message.Contains("EMG"))
                {
                    int maxEmgChannelSamples = 0;
                    // Example: active EMG channels with 26 and 27 samples per frame give "27";
                    // with none the reply is "0".
                    for (int i = 0; i < 16; i++)
                    {
                        if (m_ws.sensors[i].batteryVoltage > 3.3)
                        {
                            for (int j = 0; j < m_ws.sensors[i].Chans.Count(); j++)
                            {
                                if (m_ws.sensors[i].Chans[j] is channelTrignoEMG ||
                                    m_ws.sensors[i].Chans[j] is ChannelTrignoLegacyAnalog)
                                {
                                    if (m_ws.sensors[i].Chans[j].Active)
                                        maxEmgChannelSamples = Math.Max(maxEmgChannelSamples, m_ws.sensors[i].Chans[j].SamplesPerFrame);
                                }
                            }
                        }
                    }
                    // The EMG branch is checked first, so a message naming both EMG and AUX gets
                    // the EMG answer.
                    return maxEmgChannelSamples.ToString();
                }
                // Aux here means every active channel that is neither EMG nor legacy analog.
                if (message.Contains("AUX"))
                {
                    int maxAuxChannelSamples = 0;
                    for (int i = 0; i < 16; i++)
                    {
                        if (m_ws.sensors[i].batteryVoltage > 3.3)
                        {

                            for (int j = 0; j < m_ws.sensors[i].Chans.Count(); j++)
                            {
                                if (!(m_ws.sensors[i].Chans[j] is channelTrignoEMG) &&
                                        !(m_ws.sensors[i].Chans[j] is ChannelTrignoLegacyAnalog))
                                    if (m_ws.sensors[i].Chans[j].Active)
                                        maxAuxChannelSamples = Math.Max(maxAuxChannelSamples, m_ws.sensors[i].Chans[j].SamplesPerFrame);
                            }
                        }
                    }
                    return maxAuxChannelSamples.ToString();
                }

                // MAX SAMPLES with neither EMG nor AUX in it.
                return COMMAND_ERR;
            }
            // Fixed frame length in seconds; samples per frame divided by it gives a rate
            // elsewhere, e.g. 27 / 0.0135 = 2000 Hz.
            if (message.Equals("FRAME INTERVAL?"))
            {
                return "0.0135";
            }
            // The answer comes from the master config, not the asking connection, but is refused
            // while the asker itself is running.
            if (message.StartsWith("ENDIANNESS?"))
            {
                if (config.RunStatus == SdkConfigParams.Status.RUNNING)
                    return COMMAND_ERR;
                // Requires a master config to exist in configs.
                return (configs.GetMasterConfig().isLittleEndian) ? "LITTLE" : "BIG";
            }
            // Only the master may set byte order and only while not running; the data thread reads
            // it for every value it packs.
            if (message.StartsWith("ENDIAN "))
            {
                if (config.RunStatus == SdkConfigParams.Status.RUNNING)
                    return COMMAND_ERR;
                if (!config.Master)
                    return COMMAND_ERR;
                string[] tokens = message.Split(' ');
                // Exactly "ENDIAN BIG" or "ENDIAN LITTLE".
                if (tokens.Length != 2)
                    return COMMAND_NAK;
                if (tokens[1].Equals("BIG"))
                {
                    config.isLittleEndian = false;
                }
                else if (tokens[1].Equals("LITTLE"))
                {
                    config.isLittleEndian = true;
                }
                else
                    return COMMAND_NAK;
                return COMMAND_ACK;
            }
            // Returns the version field as the owner set it.
            if (message.StartsWith("VERSION?"))
            {
                return (version);
            }
            // Reports the master's trigger settings, which ServerDataProvider passes to the base
            // at start.
            if (message.StartsWith("TRIGGER?"))
            {
                if (config.RunStatus == SdkConfigParams.Status.RUNNING)
                    return COMMAND_ERR;
                SdkConfigParams masterConfig = configs.GetMasterConfig();
                return ("START " + (masterConfig.triggerStartIn ? "ON" : "OFF") + " STOP " + (masterConfig.triggerStopIn ? "ON" : "OFF"));
            }
            // Sensor numbers in SENSOR commands run from 1 to 16 × this value.
            if (message.StartsWith("BASES?"))
            {
                return (m_ws.BaseCount + "");
            }
            // Form: SENSOR n COMMAND [args], with n 1-based across all bases; tokens[1] must parse
            // as an integer.
            if (message.StartsWith("SENSOR")) //secondary base support added
            {
                string[] tokens = message.Split(' ');
                if (tokens.Length < 3)
                    return COMMAND_ERR;
                // Zero-based flat index into m_ws.sensors.
                int sensorNum = Int32.Parse(tokens[1]) - 1;
                // Example: SENSOR 18 gives sensorNum 17, baseIndex 1 and sensorIndex 1.
                int baseIndex = (int)(Math.Floor(sensorNum / 16.0));//0 for sensors 1-16, 1 for sensors 17-32
                int sensorChannels = 0;
                int auxChannels = 0;
                int sensorIndex;
                if (sensorNum > 15)//base 1
                {
                    sensorIndex = sensorNum - 16;
                }
                else//base 0 (sensors 0-15)
                {
                    sensorIndex = sensorNum;
                }
                // SENSOR 0 gives sensorNum -1, baseIndex -1 and sensorIndex -1 and is rejected
                // here; sensor numbers beyond the installed bases fail the baseIndex check.
                if (sensorIndex < 0 || sensorIndex > 15 || baseIndex >= m_ws.BaseCount || sensorIndex >= m_ws.sensorInfo[baseIndex].Length)
                    return ("INVALID SENSOR NUMBER.");
                int sensType = m_ws.sensorInfo[baseIndex][sensorIndex].Type;
                // A slot with both sensorID and sensorFw at zero counts as unpaired; only PAIR and
                // PAIRED? work on such a slot.
                if (m_ws.sensors[sensorNum].sensorID == 0 && m_ws.sensors[sensorNum].sensorFw == 0 && tokens[2] != "PAIR" && tokens[2] != "PAIRED?") // This tests if a sensor is not paired and removes the sensor info if the sensor is not paired
                    return ("INVALID SENSOR NUMBER. INFORMATION ONLY AVAILABLE FOR SENSORS THAT ARE CURRENTLY PAIRED");

                switch (tokens[2])
                {
                    case "FIRMWARE?":
                        ushort m_sFw = m_ws.sensorInfo[baseIndex][sensorIndex].Firmware;
                        // The high byte then the low byte as two hex digits each, e.g. 0x0312
                        // gives "03-12".
                        return (String.Format("{0:x2}-{1:x2}", m_sFw >> 8, m_sFw & 0x00FF));
                    case "PAIRED?":
                        // Same pairing test as above, answered rather than refused.
                        return ((m_ws.sensors[sensorNum].sensorID == 0 && m_ws.sensors[sensorNum].sensorFw == 0) ? "NO" : "YES");
                    case "ACTIVE?":
                        // Active means the reported battery voltage is above 3.3, the same test
                        // used for streaming.
                        return ((m_ws.sensors[sensorNum].batteryVoltage <= 3.3 ? "NO" : "YES"));
                    case "PAIR":
                        // The interim notice is written straight to the stream so the client sees
                        // it before PairSensor blocks this thread; ASCII gives one byte per
                        // character, so the string length is the byte count.
                        String temp1 = "PAIR INITIATED, PRESS AND HOLD SENSOR BUTTON TO COMPLETE PAIR" + COMMAND_TERMINATOR;
                        Byte[] m_Reply = System.Text.Encoding.ASCII.GetBytes(temp1); io.Write(m_Reply, 0, temp1.Length);
                        // Blocks until the pairing dialog closes; the base is stopped and
                        // restarted inside.
                        PairSensor(sensorNum);
                        return ("SENSOR " + (sensorNum + 1) + " PAIR COMPLETE");
                    case "EMGCHANNELCOUNT?":
                        // Both counts are zero unless the sensor is powered and paired.
                        getChannelCounts(sensorNum, out sensorChannels, out auxChannels);
                        return (sensorChannels + "");
                    case "AUXCHANNELCOUNT?":
                        getChannelCounts(sensorNum, out sensorChannels, out auxChannels);
                        return (auxChannels + "");
                    case "STARTINDEX?":
                        // The 1-based position of the sensor's first channel in the extended
                        // layout, computed the same way ServerDataProvider numbers slots.
                        return getEMGChannelIndex(sensorNum);
                    case "CHANNELCOUNT?":
                        // These types report a fixed count regardless of how many channels are
                        // active.
                        if (m_ws.sensors[sensorNum].sensorType == (int)DF.Trigno.TrignoSensorTypes.IM_PLUS_EMG ||
                            m_ws.sensors[sensorNum].sensorType == (int)DF.Trigno.TrignoSensorTypes.FLEX ||
                            m_ws.sensors[sensorNum].sensorType == (int)DF.Trigno.TrignoSensorTypes.ADAPT_TRAIN)
                            return "1";
                        if (m_ws.sensors[sensorNum].sensorType == (int)DF.Trigno.TrignoSensorTypes.FAV_EMG_IM)
                            return "2";
                        // Otherwise the number of active channels, whatever their kind.
                        int count = m_ws.sensors[sensorNum].Chans.Where(x => x.Active).Count();
                        return count.ToString();
                    case "TYPE?":
                        // Types at or above 18 answer as numbers, e.g. "21".
                        if (m_ws.sensorInfo[baseIndex][sensorIndex].Type >= FIRST_NUMERIC_SENSOR_TYPE)  return m_ws.sensorInfo[baseIndex][sensorIndex].Type.ToString();
                        
                        // Lower types answer as a letter: 0 gives "A", 3 gives "D".
                        return (((char)(m_ws.sensorInfo[baseIndex][sensorIndex].Type + 65)).ToString());
                    case "SERIAL?":

                        // Four-digit zero-padded serial, e.g. 42 gives "SID-0042".
                        return (String.Format("SID-{0:0000}", m_ws.sensorInfo[baseIndex][sensorIndex].Serial));
                    case "SETRANGE":
                        // Flex sensors take range and bandwidth through SETMODE instead.
                        if (sensType == (int)DF.Trigno.TrignoSensorTypes.FLEX)
                            return "PLEASE USE MODE TO SET FLEX SENSOR RANGE";
                        // Types below 14 have no range setting.
                        if (sensType < FIRST_SETTABLE_SENSOR_TYPE)
                            return ("SENSOR TYPE " + sensType + " DOES NOT SUPPORT SETTING RANGE");
                        if (tokens.Length < 4)
                            return COMMAND_ERR;
                        upDown = false;
                        // Matched with Contains, so HIGH maps to false and LOW to true in
                        // DigitalOutput2; anything else is rejected.
                        if (tokens[3].Contains("HIGH"))
                        {
                            upDown = false;
                        }
                        else if (tokens[3].Contains("LOW"))
                        {
                            upDown = true;
                        }
                        else
                        {
                            return "INVALID RANGE SETTING";
                        }
                        // Written into the base's shared settings, saved for that base, then the
                        // base recomputes the slot's gains.
                        settings[baseIndex].DigitalOutput2[sensorIndex] = upDown;
                        DF.Trigno.WSSettingsManager.Get().SaveSettings(true, baseIndex);
                        m_ws.UpdateDigitalGains(baseIndex, sensorIndex);

                        // Read back from settings, so the reply reflects what was stored.
                        return "SENSOR " + (sensorNum + 1) + " RANGE SET TO " + (settings[baseIndex].DigitalOutput2[sensorIndex] ? "LOW" : "HIGH");

                    case "RANGE?":
                        if (sensType == (int)DF.Trigno.TrignoSensorTypes.FLEX)
                            return ("PLEASE USE MODE TO QUERY RANGE OF FLEX SENSOR");
                        if (sensType < FIRST_SETTABLE_SENSOR_TYPE)
                            return ("SETTABLE RANGE NOT SUPPORTED FOR SENSOR TYPE" + sensType);
                        return ("SENSOR " + (sensorNum + 1) + " SET TO " + (settings[baseIndex].DigitalOutput2[sensorIndex] ? "LOW" : "HIGH") + " RANGE");
                    // Same checks and storage as SETRANGE, using DigitalOutput1.
                    case "SETBANDWIDTH":
                        if (sensType == (int)DF.Trigno.TrignoSensorTypes.FLEX)
                            return "PLEASE USE MODE TO SET FLEX SENSOR BANDWIDTH";
                        if (sensType < FIRST_SETTABLE_SENSOR_TYPE)
                            return ("SENSOR TYPE " + sensType + " DOES NOT SUPPORT SETTING BANDWIDTH");
                        if (tokens.Length < 4)
                            return COMMAND_ERR;
                        upDown = false;
                        // NARROW maps to false and WIDE to true.
                        if (tokens[3].Contains("NARROW"))
                        {
                            upDown = false;
                        }
                        else if (tokens[3].Contains("WIDE"))
                        {
                            upDown = true;
                        }
                        else
                        {
                            return "INVALID BANDWIDTH SETTING";
                        }
                        // Saved for this base before the gains are recomputed, as with SETRANGE.
                        settings[baseIndex].DigitalOutput1[sensorIndex] = upDown;
                        DF.Trigno.WSSettingsManager.Get().SaveSettings(true, baseIndex);
                        m_ws.UpdateDigitalGains(baseIndex, sensorIndex);
                        return "SENSOR " + (sensorNum + 1) + " BANDWIDTH SET TO " + (settings[baseIndex].DigitalOutput1[sensorIndex] ? "WIDE" : "NARROW");

                    // Answers from DigitalOutput1 of this base's settings.
                    case "BANDWIDTH?":
                        if (sensType == (int)DF.Trigno.TrignoSensorTypes.FLEX)
                            return ("PLEASE USE MODE TO QUERY BANDWIDTH OF FLEX SENSOR");
                        if (sensType < FIRST_SETTABLE_SENSOR_TYPE)
                            return ("SETTABLE BANDWIDTH NOT SUPPORTED FOR SENSOR TYPE" + sensType);
                        return ("SENSOR " + (sensorNum + 1) + " SET TO " + (settings[baseIndex].DigitalOutput1[sensorIndex] ? "WIDE" : "NARROW") + " BANDWIDTH");
                    case "SETMODE":

                        // Form: SENSOR n SETMODE m with m 1-based.
                        if (tokens.Length < 4)
                            return COMMAND_ERR;
                        // Zero-based here; the new-type branch adds 1 back before storing.
                        int sampleMode = (Int32.Parse(tokens[3])) - 1;
                        string m_message = "";
                        // Old types go through the 1-4 mapping; newer types store the number as
                        // typed.
                        if (sensType < FIRST_SETTABLE_SENSOR_TYPE)
                        {
                            if (sampleMode < 0 || sampleMode > 3)
                                return ("INVALID MODE (MUST BE MODE 1-4)");
                            bool d0, d1, d2;
                            int m_samplingMode;
                            // ConvertModeToNew returns all three outputs false, so the old outputs
                            // are cleared on every SETMODE.
                            ConvertModeToNew(sampleMode, sensType, sensorNum, out d0, out d1, out d2, out m_samplingMode, out m_message);
                            // The settings index is the slot within its own base, not the flat
                            // number.
                            settings[baseIndex].DigitalOutput1[sensorIndex] = d0;
                            settings[baseIndex].DigitalOutput2[sensorIndex] = d1;
                            settings[baseIndex].DigitalOutput3[sensorIndex] = d2;
                            settings[baseIndex].SensorSampleMode[sensorIndex] = m_samplingMode;

                        }
                        else
                        {
                            // No range check here: the number as typed is stored, sent to the
                            // sensor and applied with ConfigSensor.
                            settings[baseIndex].SensorSampleMode[sensorIndex] = sampleMode + 1;
                            m_ws.sensors[sensorNum].SensorSamplingMode = sampleMode + 1;
                            m_ws.sensors[sensorNum].ConfigSensor();
                            m_message = "SENSOR " + (sensorNum + 1) + " SET TO MODE " + ((sampleMode + 1));
                        }
                        // The sensor settings file is saved and gains recomputed for both
                        // branches.
                        DF.Trigno.WSSettingsManager.Get().SaveSensorSettingsFile(true, baseIndex);
                        m_ws.UpdateDigitalGains(baseIndex, sensorIndex);
                        return m_message;
                    // Old types answer the converted 0-4 number; newer types answer the stored
                    // mode as is.
                    case "MODE?":
                        int mode = 0;
                        if (sensType < FIRST_SETTABLE_SENSOR_TYPE)
                        {
                            // ConvertModeToOld reads the mode stored for this base and slot.
                            ConvertModeToOld(settings[baseIndex].SensorSampleMode[sensorIndex], sensType, out mode);
                            return mode + "";
                        }

                        // For newer types the stored value is the number given to SETMODE.
                        return (settings[baseIndex].SensorSampleMode[sensorIndex] + "");
                    // Form: SENSOR n CHANNEL c QUERY with c 1-based among active channels only.
                    case "CHANNEL":
                        if (tokens.Length < 4)
                            return COMMAND_ERR;
                        // Counted among active channels; e.g. with channels [inactive, active,
                        // active], CHANNEL 1 means the second physical channel.
                        int channel = (Int32.Parse(tokens[3])) - 1;
                        // Rebuilt per command, so it follows the current active flags.
                        var tmpChans = new List<Channel>(m_ws.sensors[sensorNum].Chans.Where(i => i.Active));
                        if (channel < 0 || channel > tmpChans.Count - 1)
                        {
                            return "INVALID CHANNEL NUMBER";
                        }
                        if (tokens.Length < 5)
                        {
                            return COMMAND_ERR;
                        }

                        // GAIN? gives the scale factor, UNITS? the unit text, SAMPLES? samples per
                        // frame and RATE? the channel's sample rate.
                        switch (tokens[4])
                        {
                            case "GAIN?":
                                return tmpChans[channel].scaleFactor.ToString();
                            case "UNITS?":
                                return tmpChans[channel].Unit;
                            case "SAMPLES?":
                                int sampleCount = tmpChans[channel].SamplesPerFrame;
                                return (sampleCount + "");
                            case "RATE?":
                                return tmpChans[channel].Fs.ToString();
                            default:
                                return COMMAND_ERR;
                        }
                    default:
                        return COMMAND_ERR;
                }
            }
            // Always base 0; ten version bytes are printed as five hex pairs, so FirmwareVersion
            // must hold at least ten entries or String.Format throws.
            if (message.StartsWith("BASE FIRMWARE?"))
            {
                WSSettings baseSettings = DF.Trigno.WSSettingsManager.Get().Settings[0];
                StringWriter m_Response = new StringWriter();
                // WriteLine adds a line break, so this reply has an extra break before the
                // terminator.
                m_Response.WriteLine("Firmware: MA{0:x2}{1:x2}-BE{2:x2}{3:x2}-DS{4:x2}{5:x2}-US{6:x2}{7:x2}-DA{8:x2}{9:x2}",
                                        baseSettings.FirmwareVersion.Cast<object>().ToArray());
                return (m_Response.ToString());
            }

            // Always base 0; the three address bytes are joined high to low into one 24-bit
            // number.
            if (message.StartsWith("BASE SERIAL?"))
            {
                WSSettings baseSettings = DF.Trigno.WSSettingsManager.Get().Settings[0];
                // Example: bytes 0x01, 0x02, 0x03 join to 0x010203 before the constant is
                // subtracted.
                uint m_uBid = ((uint)baseSettings.SerialAddress[0] << 16) + ((uint)baseSettings.SerialAddress[1] << 8) +
                                ((uint)baseSettings.SerialAddress[2]);
                m_uBid -= 0xF0f0f0;
                StringWriter m_Response = new StringWriter();
                // Printed as a decimal with at least four digits and a trailing line break.
                m_Response.WriteLine("BID: {0:0000}", m_uBid);
                return (m_Response.ToString());
            }
            // Only the master, and only while not running, may change triggers, which take effect
            // at the next START.
            if (message.StartsWith("TRIGGER "))
            {
                if (config.RunStatus == SdkConfigParams.Status.RUNNING)
                    return COMMAND_ERR;
                if (!config.Master)
                    return COMMAND_ERR;

                string[] m_message = message.Split(' ');
                // Exactly TRIGGER START|STOP ON|OFF.
                if (m_message.Length != 3)
                    return COMMAND_NAK;
                if (m_message[1].Equals("START"))
                {
                    if (m_message[2].Equals("ON"))
                    {
                        config.triggerStartIn = true;
                    }
                    else if (m_message[2].Equals("OFF"))
                    {
                        config.triggerStartIn = false;
                    }
                    else
                        return COMMAND_NAK;
                }
                else if (m_message[1].Equals("STOP"))
                {
                    if (m_message[2].Equals("ON"))
                    {
                        config.triggerStopIn = true;
                    }
                    else if (m_message[2].Equals("OFF"))
                    {
                        config.triggerStopIn = false;
                    }
                    else
                        return COMMAND_NAK;
                }
                else
                    return COMMAND_NAK;
                return COMMAND_ACK;
            }

            // Reports the field; it is not saved to settings.
            if (message.StartsWith("UPSAMPLING?"))
            {
                if (upsampling)
                    return ("UPSAMPLING ON");
                else
                    return ("UPSAMPLING OFF");
            }

            // Only the master may change it while not running.
            if (message.StartsWith("UPSAMPLE "))
            {
                if (config.RunStatus == SdkConfigParams.Status.RUNNING)
                    return COMMAND_ERR;
                if (!config.Master)
                    return PRIVILEGE_ERR;
                String[] tokens = message.Split(' ');

                // Checked with Contains; "OFF" does not contain "ON", so the order of the tests is
                // harmless.
                if (tokens[1].Contains("ON"))
                {
                    upsampling = true;
                }
                else if (tokens[1].Contains("OFF"))
                {
                    upsampling = false;
                }
                else
                    return COMMAND_ERR;
                return COMMAND_ACK;
            }

            // RATE EMG? or RATE AUX? in samples per second; fixed values are returned while
            // backwardsCompatibility is on.
            if (message.StartsWith("RATE"))
            {
                if (message.Contains("EMG"))
                {
                    // The data thread then upsamples EMG to 27 samples per frame, 27 / 0.0135 =
                    // 2000 Hz.
                    if (backwardsCompatibility && upsampling) //this means 2000 samples at 2000 Hz thus it requires an upsample
                        return ("2000");
                    // 1111.1111 is 15 samples per frame / 0.0135, the rate ServerDataProvider uses
                    // for extended EMG in this mode.
                    if (backwardsCompatibility && !upsampling && message.Contains("IM")) //this can happen with a mix of fav/fav_im and im sensors
                        return (1111.1111f.ToString());
                    else if (backwardsCompatibility && !upsampling)
                        return (1925.9259f.ToString());

                    // Not backwards compatible: the rate follows the fastest active EMG channel
                    // among sensors 0-15.
                    int maxEmgChannelSamples = 0;
                    for (int i = 0; i < 16; i++)
                    {
                        if (m_ws.sensors[i].batteryVoltage > 3.3)
                        {
                            for (int j = 0; j < m_ws.sensors[i].Chans.Count(); j++)
                            {
                                if (m_ws.sensors[i].Chans[j] is channelTrignoEMG ||
                                    m_ws.sensors[i].Chans[j] is ChannelTrignoLegacyAnalog)
                                {
                                    if (m_ws.sensors[i].Chans[j].Active)
                                        maxEmgChannelSamples = Math.Max(maxEmgChannelSamples, m_ws.sensors[i].Chans[j].SamplesPerFrame);
                                }
                            }
                        }
                    }

                    // Example: 26 samples per frame gives about 1925.93; no active EMG channel
                    // gives 0.
                    return ((maxEmgChannelSamples / .0135).ToString());
                }
                else if (message.Contains("AUX"))
                {
                    // 148.14815 is 2 samples per frame / 0.0135.
                    if (backwardsCompatibility)
                        return (148.14815f.ToString());
                    // Same scan as MAX SAMPLES AUX, converted to a rate.
                    int maxAuxChannelSamples = 0;
                    for (int i = 0; i < 16; i++)
                    {
                        if (m_ws.sensors[i].batteryVoltage > 3.3)
                        {
                            for (int j = 0; j < m_ws.sensors[i].Chans.Count(); j++)
                            {
                                if (!(m_ws.sensors[i].Chans[j] is channelTrignoEMG) &&
                                        !(m_ws.sensors[i].Chans[j] is ChannelTrignoLegacyAnalog))
                                    if (m_ws.sensors[i].Chans[j].Active)
                                        maxAuxChannelSamples = Math.Max(maxAuxChannelSamples, m_ws.sensors[i].Chans[j].SamplesPerFrame);
                            }
                        }
                    }

                    return ((maxAuxChannelSamples / .0135).ToString());
                }

                return COMMAND_ERR;
            }

            // Master only and only from a stopped state; the data thread is started before the
            // reply.
            if (message.StartsWith("START"))
            {

                if (config.RunStatus == SdkConfigParams.Status.RUNNING)
                    return COMMAND_ERR;
                if (!config.Master)
                    return PRIVILEGE_ERR;
                // A config that is neither running nor connected (disconnected) gets no thread but
                // still reaches RUNNING below.
                if (config.RunStatus == SdkConfigParams.Status.CONNECTED)
                {
                    config.sendDataThread = new Thread(ServerDataProvider) { IsBackground = true };
                    config.sendDataThread.Start();
                }
                // The data loop runs only while this stays RUNNING and the config stays master.
                config.RunStatus = SdkConfigParams.Status.RUNNING;
                m_ws.baseArmed.WaitOne();//wait until the base is armed so that any data written is valid
                return COMMAND_ACK;
            }
            // A connected but stopped config, or a non-master, is refused.
            if (message.StartsWith("STOP"))
            {
                if (config.RunStatus == SdkConfigParams.Status.CONNECTED)
                    return COMMAND_ERR;
                if (!config.Master)
                    return PRIVILEGE_ERR;

                // The loop ends at its next check; Join waits for it to stop the base and return
                // to monitor mode before Stop flushes and the ACK goes out.
                if (config.RunStatus == SdkConfigParams.Status.RUNNING)
                {
                    config.RunStatus = SdkConfigParams.Status.CONNECTED;
                    config.sendDataThread.Join();
                    Stop();

                    return COMMAND_ACK;
                }
                else
                    return COMMAND_ERR;
            }
            // Only the master may quit; a non-master stays connected after the refusal.
            if (message.StartsWith("QUIT"))
            {
                // A config already disconnected cannot quit again.
                if ((SdkConfigParams.Status.DISCONNECTED) == config.RunStatus)
                    return COMMAND_ERR;
                // Ends any running stream; sendDataThread is null if START was never sent, hence
                // the ?. before Join.
                if (config.Master)
                {
                    config.RunStatus = SdkConfigParams.Status.DISCONNECTED;
                    config.sendDataThread?.Join();
                }
                else
                    return PRIVILEGE_ERR;
                // Makes ServerConnection close the socket after BYE has been written.
                quit = true;
                return ("BYE");
            }
            // Any message containing "?" is a query; any other MASTER makes this connection master
            // with no further check.
            if (message.StartsWith("MASTER"))
            {
                if (message.Contains("?"))
                {
                    return (config.Master ? "YES" : "NO");
                }
                else
                {
                    // From then on GetMasterConfig returns this config, so a running stream of the
                    // previous master leaves its loop at the next check.
                    configs.SetMasterConfig(config);
                    return ("NEW MASTER");
                }
            }
            if (message.StartsWith("SLAVE?"))
            {
                return (config.Master ? "NO" : "YES");
            }
            // Reported from base 0; tested before the setting form, which shares the prefix.
            if (message.StartsWith("ORIENTATION FILTER?"))
            {
                return (WSSettingsManager.Get().Settings[0].OrientationEnabled ? "YES" : "NO");
            }
            // Takes 3 or 4 tokens; only tokens[2] is used.
            if (message.StartsWith("ORIENTATION FILTER"))
            {
                String[] tokens = message.Split(' ');
                // Example: "ORIENTATION FILTER ON" has three tokens and selects ON.
                if (tokens.Length > 4 || tokens.Length < 3)
                    return COMMAND_NAK;
                switch (tokens[2])
                {
                    // Set for every base but not saved here; it takes effect at the next START.
                    case "ON":
                        for (int i = 0; i < WSSettingsManager.Get().Settings.Count; i++)
                        {
                            WSSettingsManager.Get().Settings[i].OrientationEnabled = true;
                        }
                        return ("ON");
                    case "OFF":
                        for (int i = 0; i < WSSettingsManager.Get().Settings.Count; i++)
                        {
                            WSSettingsManager.Get().Settings[i].OrientationEnabled = false;
                        }
                        return ("OFF");
                    // Entries are null until an orientation-enabled run has started, so those are
                    // skipped.
                    case "ZERO":
                        for (int i = 0; i < mCoordinateSys.Length; i++)
                        {
                            mCoordinateSys[i]?.Zero();
                        }
                        return ("ZERO");
                    // Resets both the coordinate conversions and the orientation filters.
                    case "RESET":
                        for (int i = 0; i < mCoordinateSys.Length; i++)
                        {
                            mCoordinateSys[i]?.Reset();
                        }
                        var orientationFilters = mOrientationFilters;
                        for (var i = 0; i < orientationFilters.Length; i++)
                        {
                            var t = orientationFilters[i];
                            t?.Reset();
                        }

                        return ("RESET");
                    case "VERSION?":
                        return (version);
                    default:
                        return COMMAND_ERR;
                }
            }
            // Exactly three tokens: ORIENTATION DATA FORMAT?|QUAT|PRY.
            if (message.StartsWith("ORIENTATION DATA"))
            {
                string[] tokens = message.Split(' ');
                // [ORIENTATION][DATA][FORMAT?]
                if (tokens.Length != 3)
                    return COMMAND_NAK;
                // 0 means quaternions and any other value Euler angles, both when answering and
                // when packing data.
                switch (tokens[2])
                {
                    case "FORMAT?":
                        return (WSSettingsManager.Get().Settings[0].OrientationOutputType == 0 ? "QUAT" : "PRY");
                    // Set and saved for every base; the data thread reads it per base each round.
                    case "QUAT":
                        for (int i = 0; i < DF.Trigno.WSSettingsManager.Get().Settings.Count; i++)
                        {
                            DF.Trigno.WSSettingsManager.Get().Settings[i].OrientationOutputType = 0;
                            DF.Trigno.WSSettingsManager.Get().SaveSettings(true, i);
                        }
                        return (COMMAND_ACK);
                    case "PRY":
                        for (int i = 0; i < DF.Trigno.WSSettingsManager.Get().Settings.Count; i++)
                        {
                            DF.Trigno.WSSettingsManager.Get().Settings[i].OrientationOutputType = 1;
                            DF.Trigno.WSSettingsManager.Get().SaveSettings(true, i);
                        }
                        return (COMMAND_ACK);
                    default:
                        return COMMAND_ERR;
                }
            }
            // Form: ORIENTATION PATH 'name'; the path is taken from the first single quote, so it
            // may contain spaces.
            if (message.StartsWith("ORIENTATION PATH"))
            {
                string[] tokens = message.Split(' ');
                if (tokens.Length < 3)
                    return COMMAND_NAK;
                if (tokens[2] != null)
                {
                    // Captures everything after the first quote up to the next quote or the end,
                    // e.g. 'cal.csv' gives cal.csv; no quote gives COMMAND_ERR.
                    Match match = Regex.Match(message, @"'([^']*)");
                    if (match.Success)
                    {
                        for(int i = 0; i < DF.Trigno.WSSettingsManager.Get().Settings.Count; i++)
                        {
                            DF.Trigno.WSSettingsManager.Get().Settings[i].CalibrationFileName = match.Groups[1].Value;
                        }
                        return (COMMAND_ACK);
                    }
                }

                return COMMAND_ERR;
            }
            // Any message that matches no prefix above.
            return COMMAND_NAK;
        }

        /// <summary>
        /// Counts the active channels of one sensor split into EMG and aux; both stay 0 unless that
        /// sensor is powered and paired.
        /// </summary>
        private void getChannelCounts(int sensorNumber, out int emgChannelCount, out int auxChannelCount)
        {
            emgChannelCount = 0;
            auxChannelCount = 0;
            configs.GetMasterConfig();

            DF.SensorBase status = null;
            // Walks every slot but only counts when s matches the requested flat index.
            for (int s = 0; s < m_ws.sensors.Length; s++)
            {
                var sensor = m_ws.sensors[s];
                int parentSensorNumber = m_ws.GetParentSlot(s, sensor.SlotCount);

                m_ws.GetStatus(parentSensorNumber, out status);

                // Example: one active EMG channel and three active accelerometer channels give 1
                // and 3.
                if (sensor.batteryVoltage > 3.3 &&
                            sensor.sensorFw != 0 && sensor.sensorID != 0 && s == sensorNumber)
                {
                    int cnum = 0;
                    foreach (var ch in sensor.Chans)
                    {
                        //channel 1 of an analog sensor is always reported as emg
                        if ((ch is channelTrignoEMG || ch is ChannelTrignoLegacyAnalog ||
                            (ch is channelTrignoAnalog && cnum == 0)) && ch.Active)
                        {
                            emgChannelCount++;
                        }
                        else if (ch.Active)
                        {
                            auxChannelCount++;
                        }
                        cnum++;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the slot numbering ServerDataProvider uses and returns the 1-based
        /// extended-layout position of the sensor's lowest slot.
        /// </summary>
        private string getEMGChannelIndex(int sensorNumber)
        {
            configs.GetMasterConfig();
            List<TrignoSDKChannel> channels = new List<TrignoSDKChannel>();

            int emgChannelIndex = 0;

            DF.SensorBase status = null;
            // EMG channels take consecutive indices at 10 slots apiece; aux channels of a sensor
            // sit at 1, 2, 3 after that sensor's first slot.
            for (int s = 0; s < m_ws.sensors.Length; s++)
            {
                int auxindex = 1;
                int sensorIndex = 0;
                int classicSDKStartIndex = emgChannelIndex; //set the start SDK index (used for counting)
                var sensor = m_ws.sensors[s];
                int parentSensorNumber = m_ws.GetParentSlot(s, sensor.SlotCount);
                var psensor = m_ws.sensors[parentSensorNumber];

                m_ws.GetStatus(parentSensorNumber, out status);

                // Same active test as streaming: powered, with nonzero firmware and ID.
                if (sensor.batteryVoltage > 3.3 &&
                            sensor.sensorFw != 0 && sensor.sensorID != 0)
                {
                    foreach (var ch in sensor.Chans)
                    {
                        if (ch.Active)
                        {
                            sensorIndex++;
                        }
                    }

                    int cnum = 0;
                    foreach (var ch in sensor.Chans)
                    {
                        if ((ch is channelTrignoEMG || ch is ChannelTrignoLegacyAnalog || (ch is channelTrignoAnalog && cnum == 0)) && ch.Active)
                        {
                            if (sensorIndex < 5)
                                channels.Add(new TrignoSDKChannel(ch.SamplesPerFrame, emgChannelIndex * 10, emgChannelIndex * 4, true, true, s, cnum));
                            else
                                channels.Add(new TrignoSDKChannel(ch.SamplesPerFrame, emgChannelIndex * 10, -1, true, true, s, cnum));
                            emgChannelIndex++;
                        }
                        else if (ch.Active)//AUX CHANNELS
                        {
                            // Sensors with five or more active channels get no classic slot (-1),
                            // but their extended slots are numbered the same.
                            if (sensorIndex < 5)
                                channels.Add(new TrignoSDKChannel(m_ws.sensors[s].Chans[cnum].SamplesPerFrame, classicSDKStartIndex * 10 + auxindex, classicSDKStartIndex * 4 + auxindex, false, true, s, cnum));
                            else
                                channels.Add(new TrignoSDKChannel(m_ws.sensors[s].Chans[cnum].SamplesPerFrame, classicSDKStartIndex * 10 + auxindex, -1, false, true, s, cnum));

                            auxindex++;
                        }
                        cnum++;
                    }
                }
                else if (s == parentSensorNumber || psensor.SlotCount <= 1 || !(psensor.batteryVoltage > 3.3))
                {
                    // Empty or unpaired slots still consume one index, or one per active analog
                    // channel when powered, so later sensors keep their positions; child slots of
                    // a powered multi-slot parent consume none.
                    if (m_ws.sensors[s].Chans.Where(x => x.Active).Where(x => x.Type == ChannelTypes.ANALOG).Count() == 0 && m_ws.sensors[s].batteryVoltage > 3.3)
                        emgChannelIndex++;
                    else
                    {
                        if (m_ws.sensors[s].batteryVoltage > 3.3)
                            emgChannelIndex = emgChannelIndex + m_ws.sensors[s].Chans.Where(x => x.Active).Where(x => x.Type == ChannelTypes.ANALOG).Count();
                        else//battery fail / removal of sensor send EMG Channel
                            emgChannelIndex++;
                    }
                }
            }

            // Stays int.MaxValue when the sensor contributed no channel, which makes the reply
            // 214748365.
            int maxChannel = int.MaxValue;

            foreach (var channel in channels)
            {
                if (channel.sensorNumber == sensorNumber)
                {
                    maxChannel = Math.Min(maxChannel, channel.SDKSlot);
                }
            }            
            // Example: sensor 0 with EMG plus three aux, slot 1 empty, slot 2 with EMG: slot 2
            // gets SDKSlot 20, so sensor 2 answers "3".
            return ((maxChannel / 10 + 1).ToString());
        }

        private void SendCommandWithReply(byte command, int n, byte[] data, out int nread)
        {
            int NumBytesWritten = 0;
            byte[] m_buffer = new byte[36];
            m_buffer[0] = command;
            m_buffer[1] = (byte)n;
            int i;
            for (i = 0; i < n; i++)
                m_buffer[2 + i] = data[i];
            SLUSBXpressDLL.Status = SLUSBXpressDLL.SI_Write(SLUSBXpressDLL.hUSBDevice, ref m_buffer[0], n + 2, ref NumBytesWritten, 0);
            int b = 0;
            int total = 0;
            int goal = 2;
            while (total < goal)
            {
                SLUSBXpressDLL.Status = SLUSBXpressDLL.SI_Read(SLUSBXpressDLL.hUSBDevice, ref m_buffer[total], m_buffer.Length - total, ref b, 0);
                total += b;
                if (total == 2)
                    total = m_buffer[2];
            }
            Array.Copy(m_buffer, 2, data, 0, Math.Min(total - 2, data.Length));
            nread = (total - 2);
        }

        /// <summary>
        /// Returns the sample rate for all possible channel numbers for all sensor types, returns 0 if the channel is not valid for the specific sensor type
        /// </summary>
        /// <param name="sensorType">The sensor type type identifier</param>
        /// <param name="channelNumber">The channel number for which the sample rate is required</param>
        /// <returns>The samples per second for the sensor type and channel</returns>
        private double GetChannelSampleRate(int sensorType, int channelNumber)
        {
            if (sensorType == (int)DF.Trigno.TrignoSensorTypes.ZZZ_IM)
            {
                switch (channelNumber)
                {
                    case 0:
                        return (2000d / 1.8);
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                        return (2000d / 13.5);
                    case 7:
                    case 8:
                    case 9:
                        return (1000d / 13.5);
                    default:
                        return 0;
                }
            }
            else
            {
                switch (channelNumber)
                {
                    case 0:
                        return (26000d / 13.5);
                    case 1:
                    case 2:
                    case 3:
                        return (2000d / 13.5);
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Return the index of a bit of an ushort
        /// </summary>
        /// <param name="bits">The bits to retrieve the value from</param>
        /// <param name="offset">The location of the bit (0-15)</param>
        /// <returns>Boolean of the queried bit</returns>
        private bool GetBit(ushort bits, int offset)
        {
            byte[] array = new byte[2];
            array[0] = (byte)bits;
            array[1] = (byte)(bits >> 8);
            BitArray ba = new BitArray(new byte[] { array[0], array[1] });
            return ba[offset];
        }

        /// <summary>
        /// Set the bit of an ushort value
        /// </summary>
        /// <param name="bits">Value to set bit of</param>
        /// <param name="offset">Location of bit (0-15)</param>
        /// <param name="bit">Value to set bit to</param>
        /// <returns>Ushort with the specific bit bit changed to the new value</returns>
        private ushort SetBit(ushort bits, int offset, bool bit)
        {
            byte[] m_buff = new byte[2];
            m_buff[0] = (byte)bits;
            m_buff[1] = (byte)(bits >> 8);
            BitArray ba = new BitArray(new byte[] { m_buff[0], m_buff[1] });
            ba.Set(offset, bit);
            byte[] array = new byte[2];
            ba.CopyTo(array, 0);
            return (ushort)(array[0] + (array[1] << 8));
        }

        /// <summary>
        /// Initialise the pairing process for a specific sensor
        /// </summary>
        /// <param name="sensorNumber">The index of the sensor to pair, 0-15 on the first base and 16-31 on the second</param>
        private void PairSensor(int sensorNumber)
        {
            // Streaming stops while pairing; m_ws.Start at the end runs whether or not a sensor
            // was paired.
            m_ws.StopBase();
            int sensorNum = sensorNumber + 1;
            DF.Trigno.PairingWait m_PairWait = new PairingWait();
            m_PairWait.sensorNumber = sensorNumber;
            // Blocks this thread until the dialog closes; the dialog fills in type, serial and
            // firmware.
            m_PairWait.ShowDialog();
            // A VOID type means nothing was paired, so only the restart follows.
            if (m_PairWait.sensorType != (int)TrignoSensorTypes.VOID)
            {
                SensorInfo m_Info = null;
                SensorInfo pairedInfo;
                // A sensor already known under another slot has its info moved: the old slot is
                // reset and the saved info goes to the new one.
                for (int b = 0; b < m_ws.BaseCount; b++)
                {
                    for (int s = 0; s < m_ws.sensorInfo[b].Length; s++)
                    {
                        if (m_ws.sensorInfo[b][s].Serial == m_PairWait.id)
                        {                                                                   // This for loop resets the sensor parameters for the stored info
                            m_Info = m_ws.sensorInfo[b][s];                                 // If a sensor is paired to a different location
                            m_ws.sensorInfo[b][s] = new SensorInfo();
                        }
                    }
                }

                int baseIndex;
                // Flat numbers 1-16 belong to base 0 and 17 upward to base 1.
                if (sensorNum < 17)
                {
                    if (m_Info != null)
                        m_ws.sensorInfo[0][sensorNum - 1] = m_Info;
                    pairedInfo = m_ws.GetSensorInfo(0, sensorNum - 1);
                }
                else
                {
                    if (m_Info != null)
                        m_ws.sensorInfo[1][sensorNum - 17] = m_Info;
                    pairedInfo = m_ws.GetSensorInfo(1, sensorNum - 17);
                }

                // A sensor not seen before takes type and serial from the dialog.
                if (m_Info == null)
                {
                    pairedInfo.Type = m_PairWait.sensorType;
                    pairedInfo.Serial = m_PairWait.id;
                }
                // Firmware and type are refreshed even when the info was moved from another slot.
                pairedInfo.Firmware = m_PairWait.fw;
                pairedInfo.Type = m_PairWait.sensorType;


                if (sensorNum < 17)
                {
                    m_ws.sensorInfo[0][sensorNum - 1] = pairedInfo;
                    baseIndex = 0;
                }
                else
                {
                    m_ws.sensorInfo[1][sensorNum - 17] = pairedInfo;
                    baseIndex = 1;
                }

                // The base gets the flat zero-based index, while the settings arrays below use the
                // slot within the base.
                m_ws.UpdateGainAndOffset(sensorNum - 1, pairedInfo);
                m_ws.FlashModified = true;
                WSSettings m_settings = WSSettingsManager.Get().Settings[baseIndex];
                int slot = sensorNum - 1 - 16 * baseIndex; // the settings hold the slots of their own base
                // Example: sensorNumber 20 gives sensorNum 21, base 1 and slot 4; the high-rate
                // channel and three low-rate channels get fresh gains and offsets.
                m_settings.HFChannelGain[slot] = WSSettings.GetSensorGain(slot, (int)pairedInfo.Type, 0, baseIndex);
                m_settings.LFChannel1Gain[slot] = WSSettings.GetSensorGain(slot, (int)pairedInfo.Type, 1, baseIndex);
                m_settings.LFChannel2Gain[slot] = WSSettings.GetSensorGain(slot, (int)pairedInfo.Type, 2, baseIndex);
                m_settings.LFChannel3Gain[slot] = WSSettings.GetSensorGain(slot, (int)pairedInfo.Type, 3, baseIndex);

                m_settings.HFChannelOffsets[slot] = WSSettings.GetSensorOffset(slot, (int)pairedInfo.Type, 0, baseIndex);
                m_settings.LFChannel1Offsets[slot] = WSSettings.GetSensorOffset(slot, (int)pairedInfo.Type, 1, baseIndex);
                m_settings.LFChannel2Offsets[slot] = WSSettings.GetSensorOffset(slot, (int)pairedInfo.Type, 2, baseIndex);
                m_settings.LFChannel3Offsets[slot] = WSSettings.GetSensorOffset(slot, (int)pairedInfo.Type, 3, baseIndex);
                WSSettingsManager.Get().SaveSettings(true, 0);
            }
            // Restarts the base whether or not pairing succeeded.
            m_ws.Start();
        }

        /// <summary>
        /// Data thread for one run: builds the channel map and filters, starts the base, then each
        /// round reads, aligns, parses, upsamples, optionally computes orientation, packs and sends
        /// until RunStatus leaves RUNNING or the config stops being master.
        /// </summary>
        private void ServerDataProvider()
        {
            // Picks up any BACKWARDS COMPATIBILITY change made since the last run.
            backwardsCompatibility = WSSettingsManager.Get().Settings[0].BackwardsCompatibility;
            // The master config supplies byte order and triggers; the loop below also ends if
            // another connection takes master.
            SdkConfigParams config = configs.GetMasterConfig();

            // All true, passed to ConfigNoSensorCheck for every sensor slot.
            bool[] dataReceived = new bool[CHANNEL_COUNT * m_ws.BaseCount];
            double upsampleStartFreq = 3; //set to 3 so that only the parent values end up larger
            double upsampleEndFreq = 3;
            double auxSampleFreq = 3;
            // Samples per frame: eRBP for classic EMG slots, iRBP for extended EMG slots and iRBP2
            // for aux slots; they size the zero buffers each round.
            int eRBP = 0;
            int iRBP = 0;
            int iRBP2 = 0;

            for (int i = 0; i < dataReceived.Length; i++)
            {
                dataReceived[i] = true;
            }

            // Base 0 triggers start the run cleared.
            m_ws.trigger[0].startTrigReceived = false;
            m_ws.trigger[0].stopTrigReceived = false;
            m_ws.trigger[0].startFlag = false;

            // One entry per active channel with its extended slot, its classic slot or -1, its
            // sensor and its channel number.
            List<TrignoSDKChannel> channels = new List<TrignoSDKChannel>();
            int emgChannelIndex = 0;

            // Marks slots that deliver data this run; inactive slots stream zeros.
            bool[] sensorActive = new bool[m_ws.sensors.Length];
            double[] inputSamplingFreqAnalog = new double[CHANNEL_COUNT * m_ws.BaseCount];
            double[] inputSamplingFreqImu = new double[CHANNEL_COUNT_IMU * m_ws.BaseCount];

            DF.SensorBase status = null;
            // Same numbering as getEMGChannelIndex. Example: sensor 0 with one EMG and three aux
            // channels takes slots 0-3 in both layouts; a sensor 1 with one EMG channel takes
            // extended slot 10 and classic slot 4.
            for (int sensorNumber = 0; sensorNumber < m_ws.sensors.Length; sensorNumber++)
            {
                int auxindex = 1; //this sets the SDK index for 2nd and 3rd channel of each sensor
                int sensorIndex = 0;
                int classicSDKStartIndex = emgChannelIndex;//this sets the start SDK index (used for counting)
                var sensor = m_ws.sensors[sensorNumber];
                int parentSensorNumber = m_ws.GetParentSlot(sensorNumber, sensor.SlotCount);
                var psensor = m_ws.sensors[parentSensorNumber];

                m_ws.GetStatus(parentSensorNumber, out status);

                // Powered, with nonzero firmware and ID; other slots only advance the index below.
                if (sensor.batteryVoltage > 3.3 &&
                            sensor.sensorFw != 0 && sensor.sensorID != 0)
                {
                    
                    sensorActive[sensorNumber] = true;
                    foreach (var ch in sensor.Chans)
                    {
                        if (ch.Active)
                        {
                            sensorIndex++;
                        }
                    }

                    int cnum = 0;
                    foreach (var ch in sensor.Chans)
                    {
                        if ((ch is channelTrignoEMG || ch is ChannelTrignoLegacyAnalog || (ch is channelTrignoAnalog && cnum == 0)) && ch.Active)
                        {
                            // The fastest EMG rate becomes the target of upsampling, e.g. 27
                            // samples per frame gives 2000 Hz.
                            upsampleStartFreq = upsampleEndFreq = Math.Max(upsampleEndFreq, m_ws.sensors[sensorNumber].Chans[cnum].SamplesPerFrame / 0.0135);
                            eRBP = iRBP = Math.Max(eRBP, m_ws.sensors[sensorNumber].Chans[cnum].SamplesPerFrame);

                            if (sensorIndex < 5)//sets the index for base support for RX channels
                                channels.Add(new TrignoSDKChannel(ch.SamplesPerFrame, emgChannelIndex * 10, emgChannelIndex * 4, true, true, sensorNumber, cnum));
                            else//sets the index for base support for IM channels
                                channels.Add(new TrignoSDKChannel(ch.SamplesPerFrame, emgChannelIndex * 10, -1, true, true, sensorNumber, cnum));

                            emgChannelIndex++;
                        }
                        else if (ch.Active)//AUX channels
                        {
                            // Aux filters run at the fastest aux rate, e.g. 2 samples per frame
                            // gives about 148.15 Hz.
                            auxSampleFreq = Math.Max(auxSampleFreq, m_ws.sensors[sensorNumber].Chans[cnum].SamplesPerFrame / 0.0135);
                            iRBP2 = Math.Max(iRBP2, m_ws.sensors[sensorNumber].Chans[cnum].SamplesPerFrame);

                            // Aux slots follow the sensor's first EMG slot: +1, +2 and so on in
                            // both layouts.
                            if (sensorIndex < 5)
                                channels.Add(new TrignoSDKChannel(m_ws.sensors[sensorNumber].Chans[cnum].SamplesPerFrame, classicSDKStartIndex * 10 + auxindex, classicSDKStartIndex * 4 + auxindex, false, true, sensorNumber, cnum));
                            else//sets the index for base support for IM channels
                                channels.Add(new TrignoSDKChannel(m_ws.sensors[sensorNumber].Chans[cnum].SamplesPerFrame, classicSDKStartIndex * 10 + auxindex, -1, false, true, sensorNumber, cnum));

                            auxindex++;
                        }
                        cnum++;
                    }
                }
                else if (sensorNumber == parentSensorNumber || psensor.SlotCount <= 1 || !(psensor.batteryVoltage > 3.3))
                {
                    // Empty slots keep their place in the numbering exactly as getEMGChannelIndex
                    // does.
                    if (m_ws.sensors[sensorNumber].Chans.Where(x => x.Active).Where(x => x.Type == ChannelTypes.ANALOG).Count() == 0 && m_ws.sensors[sensorNumber].batteryVoltage > 3.3)
                        emgChannelIndex++;
                    else
                        if (m_ws.sensors[sensorNumber].batteryVoltage > 3.3)
                        emgChannelIndex = emgChannelIndex + m_ws.sensors[sensorNumber].Chans.Where(x => x.Active).Where(x => x.Type == ChannelTypes.ANALOG).Count();
                    else
                        emgChannelIndex++;
                }
            }

            // Default cutoffs for slots without a channel: EMG slots half the EMG rate minus 1,
            // capped at 950 Hz (classic) or 555 Hz (extended); aux slots 74 Hz.
            for (int i = 0; i < inputSamplingFreqImu.Count(); i++)
            {
                if (i < inputSamplingFreqAnalog.Length)
                {
                    if (i % 4 == 0)
                    {
                        // Example: upsampleStartFreq 1111.11 gives a cutoff of 554.56; at 1925.93
                        // the cap of 950 applies.
                        if (upsampleStartFreq < 1900)
                        {
                            inputSamplingFreqAnalog[i] = upsampleStartFreq / 2 - 1;
                        }
                        else
                        {
                            inputSamplingFreqAnalog[i] = (950);
                        }
                    }
                    else
                    {
                        inputSamplingFreqAnalog[i] = 74;
                    }
                }

                if (i % 10 == 0)
                {
                    if (upsampleStartFreq < 1100)
                    {
                        inputSamplingFreqImu[i] = upsampleStartFreq / 2 - 1;
                    }
                    else
                    {
                        inputSamplingFreqImu[i] = (555);
                    }
                }
                else
                {
                    inputSamplingFreqImu[i] = 74;
                }
            }

            // Each real channel's cutoff is half its own rate minus 1, e.g. 2 samples per frame
            // gives 148.15 / 2 - 1 = 73.07 Hz.
            for (int i = 0; i < channels.Count; i++)
            {
                if (channels[i].classicSDKSlot != -1 )
                    inputSamplingFreqAnalog[channels[i].classicSDKSlot] = channels[i].SamplesPerFrame / .0135 / 2 - 1;

                inputSamplingFreqImu[channels[i].SDKSlot] = channels[i].SamplesPerFrame / .0135 / 2 - 1;
            }

            // Fixed output: EMG at 2000 Hz (27 per frame in both layouts) and aux at 2 per frame,
            // matching the RATE replies.
            if (backwardsCompatibility && upsampling) //this means 2000 samples at 2000 Hz thus it requires an upsample
            {
                upsampleStartFreq = 2000;
                upsampleEndFreq = 2000;
                auxSampleFreq = 148.14814814814815;
                iRBP2 = 2;
                eRBP = 54 / 2;
                iRBP = 54 / 2;
            }
            // Without upsampling: classic EMG at 26 per frame (1925.93 Hz), extended EMG at 15 per
            // frame (1111.11 Hz), aux at 2 per frame.
            if (backwardsCompatibility && !upsampling)
            {
                upsampleStartFreq = 1925.9259259259259;
                upsampleEndFreq = 1111.1111111111111;
                auxSampleFreq = 148.14814814814815;
                iRBP2 = 2;
                eRBP = 26;
                iRBP = 15;
            }
            else if (!backwardsCompatibility)
            {
                // With no EMG channel at all, 27 per frame is used for the zero buffers.
                if (iRBP == 0)
                    iRBP = eRBP = 27;
            }

            // Filters run at the target rate with a cutoff of the smaller of the slot's cutoff and
            // half the target minus 1; e.g. a 1111 Hz channel upsampled to 2000 Hz gets
            // min(554.56, 999) = 554.56.
            filterUpsample = new ButterworthLowpassFilter[(CHANNEL_COUNT * m_ws.BaseCount)];
            for (int i = 0; i < (CHANNEL_COUNT * m_ws.BaseCount); i++)
            {
                if(i%4 == 0)
                    filterUpsample[i] = new ButterworthLowpassFilter(4, upsampleStartFreq, Math.Min(inputSamplingFreqAnalog[i], (upsampleStartFreq / 2) - 1));
                else
                    filterUpsample[i] = new ButterworthLowpassFilter(4, auxSampleFreq, Math.Min(inputSamplingFreqAnalog[i], (auxSampleFreq / 2) - 1));
            }

            // Extended EMG slots use upsampleEndFreq, which differs from upsampleStartFreq only
            // when backwards compatible without upsampling.
            filterUpsampleImu = new ButterworthLowpassFilter[(CHANNEL_COUNT_IMU * m_ws.BaseCount)];
            for (int i = 0; i < (CHANNEL_COUNT_IMU * m_ws.BaseCount); i++)
            {
                if (i % 10 == 0)
                    filterUpsampleImu[i] = new ButterworthLowpassFilter(4, upsampleEndFreq, Math.Min(inputSamplingFreqImu[i], (upsampleEndFreq / 2) - 1));
                else
                    filterUpsampleImu[i] = new ButterworthLowpassFilter(4, auxSampleFreq, Math.Min(inputSamplingFreqImu[i], (auxSampleFreq / 2) - 1));
            }

            // The run keeps the orientation setting it starts with, for which its filters are made.
            bool orientationEnabled = WSSettingsManager.Get().Settings[0].OrientationEnabled;
            // Filters, conversions and averages are rebuilt so each run starts from a fresh state.
            if (orientationEnabled)
            {
                WSSettings odFilterSettings = WSSettingsManager.Get().Settings[0];
                for (var i = 0; i < mOrientationFilters.Length; i++)
                {
                    
                    // New filter, conversion and four averages of window 5 for every slot, used or
                    // not, so the loops below never meet null.
                    mOrientationFilters[i] = new ImFilter(0.006756757f, 0.0001f, true);
                    mCoordinateSys[i] = new CoordinateConversion();
                    mOutputX[i] = new RollingAverage(5);
                    mOutputY[i] = new RollingAverage(5);
                    mOutputZ[i] = new RollingAverage(5);
                    mOutputQ[i] = new RollingAverage(5);

                }
                // Fresh lists per sensor that LoadCalCsv fills together with one accelerometer
                // triple per sensor.
                MxCal = Enumerable.Range(0, mOrientationFilters.Length).Select(i => new List<double>()).ToArray();
                MyCal = Enumerable.Range(0, mOrientationFilters.Length).Select(i => new List<double>()).ToArray();
                MzCal = Enumerable.Range(0, mOrientationFilters.Length).Select(i => new List<double>()).ToArray();

                double[] ax = new double[mOrientationFilters.Length], ay = new double[mOrientationFilters.Length], az = new double[mOrientationFilters.Length];
                // On failure a message box blocks this thread until dismissed and the config is
                // set to CONNECTED.
                if (!CsvLoaders.LoadCalCsv(odFilterSettings.CalibrationFileName, ref MxCal, ref MyCal, ref MzCal, ref ax, ref ay, ref az))
                {
                    MessageBox.Show("Error in Calibration File");
                    config.RunStatus = SdkConfigParams.Status.CONNECTED;

                }
                // Only paired slots whose stored type is ZZZ_IM get calibration; sensorInfo is
                // reached as [i / 16][i % 16], e.g. slot 20 is base 1, slot 4.
                for (int i = 0; i < mOrientationFilters.Length; i++)
                {
                    if (m_ws.sensors[i].sensorID != 0 || m_ws.sensors[i].sensorFw != 0)
                    {
                        if (m_ws.sensorInfo[i / 16][i % 16].Type == (int)DF.Trigno.TrignoSensorTypes.ZZZ_IM)
                        {
                            mOrientationFilters[i].Enabled = true;

                            mOrientationFilters[i].AddCalibrationRoutine(new AccCalibration(ax[i], ay[i], az[i]));
                            mOrientationFilters[i].AddCalibrationRoutine(new GyroCalibration());
                            mOrientationFilters[i].AddCalibrationRoutine(new MagCalibration(MxCal[i].ToArray(), MyCal[i].ToArray(), MzCal[i].ToArray()));
                            mOrientationFilters[i].InitCalibration();
                        }
                    }
                }
            }
            // Per-round buffers: classic floats, extended floats, five orientation values per
            // sensor, raw frames per sensor slot and frames held over between rounds.
            List<float>[] mChannelFrame = Enumerable.Range(0, (CHANNEL_COUNT * m_ws.BaseCount)).Select(i => new List<float>()).ToArray();
            List<float>[] mChannelFrameImu = Enumerable.Range(0, CHANNEL_COUNT_IMU * m_ws.BaseCount).Select(i => new List<float>()).ToArray();
            List<double>[] mOrientationResult = Enumerable.Range(0, CHANNEL_COUNT_FILT * m_ws.BaseCount).Select(i => new List<double>()).ToArray();
            List<Frame>[] m_rawFrames = Enumerable.Range(0, (CHANNEL_COUNT * m_ws.BaseCount) / 4).Select(i => new List<Frame>()).ToArray();
            List<Frame>[] heldFrames = Enumerable.Range(0, m_rawFrames.Length).Select(i => new List<Frame>()).ToArray();

            // The base is configured for every slot and started under the same lock that guards
            // stopping it at the end.
            lock (m_ws)
            {
                m_ws.ConfigNoSensorCheck((CHANNEL_COUNT * m_ws.BaseCount)/4, dataReceived, config.triggerStartIn, config.triggerStopIn);

                m_ws.Start();
                // Cleared once the first data arrives.
                if (config.triggerStartIn)
                    config.waitingForTrigger = true;
            }

            // Checked once per round, so STOP, QUIT or a master change ends the run after the
            // current round.
            while (config.RunStatus == SdkConfigParams.Status.RUNNING && config.Master)
            {
                // Read each round, so the setting can change during a run.
                if (WSSettingsManager.Get().Settings[0].DecreaseCpuLoad)
                {
                    Thread.Sleep(50);
                }

                // Each slot's list starts as the frames held back last round, so they come before
                // this round's frames.
                for (int i = 0; i < m_rawFrames.Length; i++)
                {
                    m_rawFrames[i] = heldFrames[i];
                }

                // Orientation output only covers this round.
                for (int i = 0; i < mOrientationResult.Length; i++)
                {
                    mOrientationResult[i] = new List<double>();
                }

                // False ends the run after this round is sent, with STOPPED sent to the master.
                bool gotData = m_ws.GetRawData(m_rawFrames);
                // Each base's frames come as far as that base has read: what one base has beyond
                // the others waits for the next round, so that every slot gives as many samples.
                int commonFrames = Enumerable.Range(0, m_rawFrames.Length).Where(i => sensorActive[i]).Select(i => m_rawFrames[i].Count).DefaultIfEmpty(0).Min();
                for (int i = 0; i < m_rawFrames.Length; i++)
                {
                    // Example: slot 0 has 5 frames and slot 17 has 3, so commonFrames is 3 and
                    // slot 0 keeps 2 for the next round; inactive slots are not counted and hold
                    // nothing.
                    heldFrames[i] = sensorActive[i] ? m_rawFrames[i].GetRange(commonFrames, m_rawFrames[i].Count - commonFrames) : new List<Frame>();
                    m_rawFrames[i].RemoveRange(m_rawFrames[i].Count - heldFrames[i].Count, heldFrames[i].Count);
                }

                // Every slot first gets zeros sized from slot 0's frame count, so sensors without
                // data still send zeros at the stream rate; e.g. 3 frames at eRBP 27 give 81
                // zeros.
                for (int i = 0; i < CHANNEL_COUNT * m_ws.BaseCount / 4; i++)
                {
                    mChannelFrameImu[i * 10] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 1] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 2] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 3] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 4] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 5] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 6] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 7] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 8] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());
                    mChannelFrameImu[i * 10 + 9] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList());

                    // Classic slot 4i is the EMG channel and 4i+1 to 4i+3 the aux channels of
                    // sensor i.
                    mChannelFrame[i * 4] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * eRBP).Select((e) => (float)e).ToList());//rx emg
                    mChannelFrame[i * 4 + 1] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList()); //rx imu aux1
                    mChannelFrame[i * 4 + 2] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList()); //rx imu aux2
                    mChannelFrame[i * 4 + 3] = (Enumerable.Repeat(0.0f, m_rawFrames[0].Count * iRBP2).Select((e) => (float)e).ToList()); //rx imu aux3
                }

                // Largest classic EMG sample count over all sensors; 0 means nothing is sent this
                // round.
                int max = 0;
                for (int i = 0; i < ((CHANNEL_COUNT * m_ws.BaseCount / 4)); i++)
                {
                    // Base and slot within the base, e.g. 20 gives base 1 and slot 4, used for
                    // trigger, mode and gains.
                    int bindex = (int)(Math.Floor(i / 16.0));
                    int cindex;
                    if (i > 15){cindex = i - 16;}
                    else{cindex = i;}
                    List<List<float>> data = new List<List<float>>();
                    // One output list per channel of the sensor, filled by ParseFrameSDK.
                    for (int j = 0; j < m_ws.sensors[i].Chans.Count; j++)
                    {
                        data.Add(new List<float>());
                    }
                    DF.SensorBase psensor = m_ws.sensors[i];
                    if (sensorActive[i])
                    {
                        // Parsed with this base's trigger and the sample mode stored for the slot.
                        WS.ParseFrameSDK(m_rawFrames[i], data, m_ws.sensors[i], m_ws.trigger[bindex], WSSettingsManager.Get().Settings[bindex].SensorSampleMode[(cindex)]);

                        //data is the filtered data channel level this computes orientation data
                        if (psensor.PryEnabled)
                        {
                            // The first orientation-type channel, or 0 if there is none; its
                            // quaternion channels are converted in place.
                            int orientationChannel = 0;
                            for (int j = 0; j < psensor.Chans.Count; j++)
                            {
                                if (psensor.Chans[j] is ChannelTrignoImOf)
                                {
                                    orientationChannel = j;
                                    break;
                                }
                            }
                            // calculatePRY replaces the four channels from that index and zeroes
                            // the fifth.
                            calculatePRY(data, orientationChannel);//this converts the quaternion to euler angles
                        }
                        // Copies each parsed channel to its extended slot and, if it has one, its
                        // classic slot, replacing the zero buffer.
                        for (int chanNum = 0; chanNum < data.Count; chanNum++)
                        {
                            for (int chanSDKIndex = 0; chanSDKIndex < channels.Count(); chanSDKIndex++)
                            {
                                {
                                    if (channels[chanSDKIndex].sensorNumber == i && channels[chanSDKIndex].channelNumber == chanNum)
                                    {
                                        mChannelFrameImu[channels[chanSDKIndex].SDKSlot] = new List<float>(data[chanNum]);
                                        // Resampled through that slot's filter only when the
                                        // filter rate differs from the native rate, e.g. 15 per
                                        // frame (1111.11 Hz) into a 2000 Hz filter.
                                        if (channels[chanSDKIndex].Upsampling && filterUpsampleImu[channels[chanSDKIndex].SDKSlot].SamplingFrequency != channels[chanSDKIndex].SamplesPerFrame/0.0135)
                                            mChannelFrameImu[channels[chanSDKIndex].SDKSlot] = WS.UpsampleEMG(channels[chanSDKIndex].SamplesPerFrame, mChannelFrameImu[channels[chanSDKIndex].SDKSlot], filterUpsampleImu[channels[chanSDKIndex].SDKSlot]);
                                        // Sensors with five or more active channels have no
                                        // classic slot and skip the classic streams.
                                        if (channels[chanSDKIndex].classicSDKSlot != -1)
                                        {
                                            mChannelFrame[channels[chanSDKIndex].classicSDKSlot] = new List<float>(data[chanNum]);
                                            if (channels[chanSDKIndex].Upsampling && filterUpsample[channels[chanSDKIndex].classicSDKSlot].SamplingFrequency != channels[chanSDKIndex].SamplesPerFrame/0.0135)
                                                mChannelFrame[channels[chanSDKIndex].classicSDKSlot] = WS.UpsampleEMG(channels[chanSDKIndex].SamplesPerFrame, mChannelFrame[channels[chanSDKIndex].classicSDKSlot], filterUpsample[channels[chanSDKIndex].classicSDKSlot]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Measured after routing, so upsampled channels count at their new length.
                    max = Math.Max(max, mChannelFrame[4 * i].Count);
                }

                if (max != 0)
                {
                    // Only rounds that produced samples acknowledge the trigger.
                    m_ws.TriggerHandled();

                    if (orientationEnabled)
                    {

                        // Runs for every sensor slot; unpaired ones see zero buffers.
                        for (int j = 0; j < CHANNEL_COUNT * m_ws.BaseCount / 4; j++)
                        {
                            int bindex = (int)(Math.Floor(j / 16.0));
                            int cindex;
                            if (j > 15) { cindex = j - 16; }
                            else { cindex = j; }
                            // One filter update per sample of the first aux slot of the sensor.
                            for (int k = 0; k < mChannelFrameImu[10 * j + 1].Count; k++)
                            {
                                // Slots 4-6, then 1-3, then 7-9 of this sensor, each divided by
                                // its per-slot gain; slots 7-9 are read at half the index because
                                // they carry half as many samples, e.g. k = 5 reads entry 2.
                                mOrientationFilters[j].UpdateImFilter(
                                    mChannelFrameImu[10 * j + 4][k] / WSSettingsManager.Get().Settings[bindex].ImChannel4Gain[cindex],
                                    mChannelFrameImu[10 * j + 5][k] / WSSettingsManager.Get().Settings[bindex].ImChannel5Gain[cindex],
                                    mChannelFrameImu[10 * j + 6][k] / WSSettingsManager.Get().Settings[bindex].ImChannel6Gain[cindex],
                                    mChannelFrameImu[10 * j + 1][k] / WSSettingsManager.Get().Settings[bindex].ImChannel1Gain[cindex],
                                    mChannelFrameImu[10 * j + 2][k] / WSSettingsManager.Get().Settings[bindex].ImChannel2Gain[cindex],
                                    mChannelFrameImu[10 * j + 3][k] / WSSettingsManager.Get().Settings[bindex].ImChannel3Gain[cindex],
                                    mChannelFrameImu[10 * j + 7][k / 2] / WSSettingsManager.Get().Settings[bindex].ImChannel7Gain[cindex],
                                    mChannelFrameImu[10 * j + 8][k / 2] / WSSettingsManager.Get().Settings[bindex].ImChannel8Gain[cindex],
                                    mChannelFrameImu[10 * j + 9][k / 2] / WSSettingsManager.Get().Settings[bindex].ImChannel9Gain[cindex]);

                                double q, x, y, z;
                                // && stops at the first false, so later averages are only fed when
                                // all earlier ones return true; unless all four do, the raw
                                // quaternion is used.
                                if (mOutputX[j].ApproxRollingAverage(mOrientationFilters[j].Quaternion.W)
                                    && mOutputY[j].ApproxRollingAverage(mOrientationFilters[j].Quaternion.X)
                                    && mOutputZ[j].ApproxRollingAverage(mOrientationFilters[j].Quaternion.Y)
                                    && mOutputQ[j].ApproxRollingAverage(mOrientationFilters[j].Quaternion.Z))
                                {
                                    q = mOutputX[j].Average;
                                    x = mOutputY[j].Average;
                                    y = mOutputZ[j].Average;
                                    z = mOutputQ[j].Average;
                                }
                                else
                                {
                                    q = mOrientationFilters[j].Quaternion.W;
                                    x = mOrientationFilters[j].Quaternion.X;
                                    y = mOrientationFilters[j].Quaternion.Y;
                                    z = mOrientationFilters[j].Quaternion.Z;
                                }
                                // Output type is read per base, so each base can send its own
                                // format.
                                if (WSSettingsManager.Get().Settings[bindex].OrientationOutputType == 0)
                                {
                                    //quaternion output
                                    double[] dbl = mCoordinateSys[j].GetQuaternions(new[] { q, x, y, z });
                                    mOrientationResult[5 * j].Add(dbl[0]);
                                    mOrientationResult[5 * j + 1].Add(dbl[1]);
                                    mOrientationResult[5 * j + 2].Add(dbl[2]);
                                    mOrientationResult[5 * j + 3].Add(dbl[3]);
                                    // The fifth value is the filter's convergence flag as 1 or 0.
                                    mOrientationResult[5 * j + 4].Add(Convert.ToDouble((mOrientationFilters[j] as ImFilter).OfConverged));
                                }
                                else
                                {
                                    //euler angle output
                                    double[] dbl = mCoordinateSys[j].GetEulerAngles(new[] { q, x, y, z });
                                    // Euler output fills three values and pads the last two with
                                    // zeros, keeping five per sensor.
                                    mOrientationResult[5 * j].Add(dbl[0]);
                                    mOrientationResult[5 * j + 1].Add(dbl[1]);
                                    mOrientationResult[5 * j + 2].Add(dbl[2]);
                                    mOrientationResult[5 * j + 3].Add(0);
                                    mOrientationResult[5 * j + 4].Add(0);
                                }
                            }
                        }
                    }

                    // Once data has flowed the run is no longer waiting for its start trigger.
                    config.waitingForTrigger = false;
                    int numBytesEMG = 0;
                    int numBytesImuEmg = 0;
                    int numBytesIMU = 0;
                    int numBytesAux = 0;
                    int totalComputedChannels = 0;

                    List<float>[] tempMChannelFrame = Enumerable.Range(0, CHANNEL_COUNT * m_ws.BaseCount).Select(i => new List<float>()).ToArray();
                    List<float>[] tempMChannelFrameImu = Enumerable.Range(0, CHANNEL_COUNT_IMU * m_ws.BaseCount).Select(i => new List<float>()).ToArray();

                    // minCountIMU holds the shortest classic EMG slot, minCountEMG the shortest
                    // classic aux slot, minCountAux the shortest extended EMG slot and
                    // minCountSAux the shortest extended aux slot.
                    int minCountEMG = int.MaxValue;
                    int minCountIMU = int.MaxValue;

                    int minCountAux = int.MaxValue;
                    int minCountSAux = int.MaxValue;
                    // Every slot of a kind is cut to that kind's shortest length so every row
                    // carries one value per slot; what lies beyond is not sent because the buffers
                    // are rebuilt next round.
                    for (int i = 0; i < mChannelFrame.Length; i++)
                    {
                        if (i % 4 == 0)
                        {
                            minCountIMU = Math.Min(minCountIMU, mChannelFrame[i].Count);
                        }
                        else
                        {
                            minCountEMG = Math.Min(minCountEMG, mChannelFrame[i].Count);
                        }
                    }
                    for (int i = 0; i < mChannelFrameImu.Length; i++)
                    {
                        if (i % 10 == 0)
                        {
                            minCountAux = Math.Min(minCountAux, mChannelFrameImu[i].Count);
                        }
                        else
                        {
                            minCountSAux = Math.Min(minCountSAux, mChannelFrameImu[i].Count);
                        }
                    }
                    // Example: classic EMG slots with 81, 81 and 82 samples send 81 each.
                    for (int i = 0; i < CHANNEL_COUNT * m_ws.BaseCount; i++)
                    {
                        if (i % 4 == 0)
                        {
                            tempMChannelFrame[i] = mChannelFrame[i].GetRange(0, minCountIMU);
                            mChannelFrame[i].RemoveRange(0, minCountIMU);
                        }
                        else
                        {
                            tempMChannelFrame[i] = mChannelFrame[i].GetRange(0, minCountEMG);
                            mChannelFrame[i].RemoveRange(0, minCountEMG);
                        }
                    }
                    for (int i = 0; i < CHANNEL_COUNT_IMU * m_ws.BaseCount; i++)
                    {
                        if (i % 10 == 0)
                        {
                            tempMChannelFrameImu[i] = mChannelFrameImu[i].GetRange(0, minCountAux);
                            mChannelFrameImu[i].RemoveRange(0, minCountAux);
                        }
                        else
                        {
                            tempMChannelFrameImu[i] = mChannelFrameImu[i].GetRange(0, minCountSAux);
                            mChannelFrameImu[i].RemoveRange(0, minCountSAux);
                        }

                    }

                    // These are sample counts; each becomes four bytes below.
                    for (int i = 0; i < (CHANNEL_COUNT * m_ws.BaseCount / 4); i++)
                    {
                        numBytesEMG += tempMChannelFrame[4 * i].Count;
                        numBytesImuEmg += tempMChannelFrameImu[10 * i].Count;
                        totalComputedChannels += mOrientationResult[5 * i].Count;
                        totalComputedChannels += mOrientationResult[5 * i + 1].Count;
                        totalComputedChannels += mOrientationResult[5 * i + 2].Count;
                        totalComputedChannels += mOrientationResult[5 * i + 3].Count;
                        totalComputedChannels += mOrientationResult[5 * i + 4].Count;
                        numBytesAux += tempMChannelFrame[4 * i + 1].Count;
                        numBytesAux += tempMChannelFrame[4 * i + 2].Count;
                        numBytesAux += tempMChannelFrame[4 * i + 3].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 1].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 2].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 3].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 4].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 5].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 6].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 7].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 8].Count;
                        numBytesIMU += tempMChannelFrameImu[10 * i + 9].Count;
                    }

                    // Rows by sample: for each sample, one float per sensor slot, e.g. two bases
                    // give 32 floats (128 bytes) per row.
                    byte[] dataEMG = new byte[numBytesEMG * 4];

                    int start1 = 0;
                    // Uses minCountIMU, the classic EMG length, so the row count matches the
                    // buffer size.
                    for (int i = 0; i < minCountIMU; i++)
                    {
                        for (int j = 0; j < CHANNEL_COUNT * m_ws.BaseCount / 4; j++)
                        {
                            byte[] numArray1 = BitConverter.GetBytes(tempMChannelFrame[4 * j][i]);
                            // Bytes are reversed only when the master's requested order differs
                            // from this machine's order.
                            if ((config.isLittleEndian && !BitConverter.IsLittleEndian) || (!(config.isLittleEndian) && BitConverter.IsLittleEndian))
                            {
                                Array.Reverse(numArray1);
                            }
                            Array.Copy(numArray1, 0, dataEMG, start1, 4);
                            start1 += 4;
                        }
                    }

                    // Extended EMG stream with the same row layout, taken from every tenth
                    // extended slot.
                    byte[] dataEMGAUX = new byte[numBytesImuEmg * 4];
                    start1 = 0;
                    for (int i = 0; i < minCountAux; i++)
                    {
                        for (int j = 0; j < CHANNEL_COUNT * m_ws.BaseCount / 4; j++)
                        {
                            byte[] numArray1 = BitConverter.GetBytes(tempMChannelFrameImu[10 * j][i]);
                            if ((config.isLittleEndian && !BitConverter.IsLittleEndian) || (!(config.isLittleEndian) && BitConverter.IsLittleEndian))
                            {
                                Array.Reverse(numArray1);
                            }
                            Array.Copy(numArray1, 0, dataEMGAUX, start1, 4);
                            start1 += 4;
                        }
                    }

                    // Per sample row, the three aux floats of every sensor in slot order, i.e. 48
                    // floats per base.
                    byte[] dataAUX = new byte[numBytesAux * 4];
                    start1 = 0;
                    for (int i = 0; i < minCountEMG; i++)
                    {
                        // Slots with j % 4 == 0 are EMG and go to the other stream.
                        for (int j = 0; j < (CHANNEL_COUNT * m_ws.BaseCount); j++)
                        {
                            if (j % 4 != 0)//skip the EMG channel of each sensor
                            {
                                byte[] numArray1 = BitConverter.GetBytes(tempMChannelFrame[j][i]);//the value does not account for gain or offset

                                if ((config.isLittleEndian && !BitConverter.IsLittleEndian) || (!(config.isLittleEndian) && BitConverter.IsLittleEndian))
                                {
                                    Array.Reverse(numArray1);
                                }

                                Array.Copy(numArray1, 0, dataAUX, start1, 4);
                                start1 += 4;
                            }
                        }
                    }

                    // With orientation on, the stream carries five orientation values per sensor
                    // (80 per base per row); otherwise nine aux floats per sensor (144 per base
                    // per row).
                    byte[] dataIMU = new byte[(orientationEnabled ? totalComputedChannels : numBytesIMU) * 4];


                    start1 = 0;

                    if (orientationEnabled)
                    {
                        // Rows follow the orientation results of sensor 0.
                        for (int i = 0; i < mOrientationResult[0].Count; i++)
                        {
                            for (int j = 0; j < CHANNEL_COUNT_FILT * m_ws.BaseCount; j++)
                            {
                                byte[] numArray1 = BitConverter.GetBytes((float)(mOrientationResult[j][i]));
                                if ((config.isLittleEndian && !BitConverter.IsLittleEndian) || (!(config.isLittleEndian) && BitConverter.IsLittleEndian))
                                {
                                    Array.Reverse(numArray1);
                                }

                                Array.Copy(numArray1, 0, dataIMU, start1, 4);
                                start1 += 4;
                            }
                        }
                    }
                    else
                    {
                        // Every tenth extended slot is EMG and is left out here.
                        for (int i = 0; i < minCountSAux; i++)
                        {
                            for (int j = 0; j < CHANNEL_COUNT_IMU * m_ws.BaseCount; j++)
                            {
                                if (j % 10 != 0)
                                {
                                    byte[] numArray1 = BitConverter.GetBytes(tempMChannelFrameImu[j][i]);
                                    if ((config.isLittleEndian && !BitConverter.IsLittleEndian) || (!(config.isLittleEndian) && BitConverter.IsLittleEndian))
                                    {
                                        Array.Reverse(numArray1);
                                    }

                                    Array.Copy(numArray1, 0, dataIMU, start1, 4);
                                    start1 += 4;
                                }

                            }
                        }
                    }

                    // Writes are started asynchronously under the list lock, so clients cannot be
                    // added or removed during sending.
                    try
                    {
                        lock (clients_syncroot)
                        {
                            // Index loops let a failed client be removed without skipping the next
                            // one; a client that fails but still reports connected is kept and
                            // tried again next round.
                            for (int i = 0; i < clients_emg.Count; i++)
                            {
                                try
                                {
                                    clients_emg[i].GetStream().BeginWrite(dataEMG, 0, dataEMG.Length, null, null);
                                }
                                catch (Exception ex)
                                {
                                    // Only clients no longer connected are dropped; the exception
                                    // is traced either way.
                                    if (!clients_emg[i].Connected)
                                    {
                                        clients_emg.RemoveAt(i);
                                        i--;
                                    }

                                    Trace.WriteLine("Error writing to socket (EMG data): " + ex.Message);
                                }
                            }
                            for (int i = 0; i < clients_acc.Count; i++)
                            {
                                try
                                {
                                    clients_acc[i].GetStream().BeginWrite(dataAUX, 0, dataAUX.Length, null, null);
                                }
                                catch (Exception ex)
                                {
                                    if (!clients_acc[i].Connected)
                                    {
                                        clients_acc.RemoveAt(i);
                                        i--;
                                    }
                                    Trace.WriteLine("Error writing to socket (ACC data): " + ex.Message);
                                }
                            }
                            for (int i = 0; i < clients_ImuEmg.Count; i++)
                            {
                                try
                                {
                                    clients_ImuEmg[i].GetStream().BeginWrite(dataEMGAUX, 0, dataEMGAUX.Length, null, null);
                                }
                                catch (Exception ex)
                                {
                                    if (!clients_ImuEmg[i].Connected)
                                    {
                                        clients_ImuEmg.RemoveAt(i);
                                        i--;
                                    }

                                    Trace.WriteLine("Error writing to socket (IMU emg data): " + ex.Message);
                                }
                            }
                            for (int i = 0; i < clients_ImuAux.Count; i++)
                            {
                                try
                                {
                                    clients_ImuAux[i].GetStream().BeginWrite(dataIMU, 0, dataIMU.Length, null, null);
                                }
                                catch (Exception ex)
                                {
                                    if (!clients_ImuAux[i].Connected)
                                    {
                                        clients_ImuAux.RemoveAt(i);
                                        i--;
                                    }

                                    Trace.WriteLine("Error writing to socket (Imu aux data): " + ex.Message);
                                }
                            }

                            // With no client left on any data port the run ends at the next loop
                            // check, without a STOPPED notice.
                            if (clients_emg.Count == 0 && clients_acc.Count == 0 && clients_ImuEmg.Count == 0 && clients_ImuAux.Count == 0)
                            {
                                config.RunStatus = SdkConfigParams.Status.CONNECTED;
                            }
                        }
                    }
                    catch (SocketException)
                    {
                        // A socket error anywhere in the send block also ends the run.
                        config.RunStatus = SdkConfigParams.Status.CONNECTED;
                    }
                    
                    // The base reported no more data: the run ends and the master's command client
                    // is told STOPPED.
                    if (gotData == false)
                    {
                        config.RunStatus = SdkConfigParams.Status.CONNECTED;
                        Byte[] m_stopMessage = System.Text.Encoding.ASCII.GetBytes("STOPPED" + COMMAND_TERMINATOR);
                        // Written from this thread on the master's command socket, as a terminated
                        // block like other replies.
                        config.commClient.GetStream().Write(m_stopMessage, 0, m_stopMessage.Length);
                    }
                }


            }
            // Reached when RunStatus leaves RUNNING or the config stops being master.
            Trace.WriteLine("Leaving data collection thread...");
            // The base is stopped and returned to monitor mode under the lock used when it was
            // started.
            lock (m_ws)
            {
                m_ws.StopBase();
                m_ws.StartMonitorMode();
            }
        }

        /// <summary>
        /// Appends base 0 raw IMU values, divided by their gains, and four orientation values per
        /// sensor to Test.csv next to the executable; RawData uses the 10-slot layout and Orient
        /// the 5-slot layout.
        /// </summary>
        public void SaveRawCsv(List<float>[] RawData, List<double>[] Orient)
        {
            // Values and separators follow the current culture, so the file matches the user's
            // list separator.
            var culture = new CultureInfo(CultureInfo.CurrentCulture.Name);
            string listSep = culture.TextInfo.ListSeparator;
            var sb = new StringBuilder();
            try
            {
                // The header with 13 columns per sensor is written once per instance.
                if (!selected)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        sb.Append("ACCX"+i.ToString() + listSep);
                        sb.Append("ACCY" + i.ToString() + listSep);
                        sb.Append("ACCZ" + i.ToString() + listSep);
                        sb.Append("GYROX" + i.ToString() + listSep);
                        sb.Append("GYROY" + i.ToString() + listSep);
                        sb.Append("GYROZ" + i.ToString() + listSep);
                        sb.Append("MAGX" + i.ToString() + listSep);
                        sb.Append("MAGY" + i.ToString() + listSep);
                        sb.Append("MAGZ" + i.ToString() + listSep);
                        sb.Append("Orientation1" + i.ToString() + listSep);
                        sb.Append("Orientation2" + i.ToString() + listSep);
                        sb.Append("Orientation3" + i.ToString() + listSep);
                        sb.Append("Orientation4" + i.ToString() + listSep);
                    }
                    sb.Append(Environment.NewLine);
                    selected = true;
                }


                // Rows follow the length of RawData[1], the first aux slot of sensor 0.
                for (int i = 0; i < RawData[1].Count; i++)
                {
                    for (int j = 0; j < 16; j++)
                    {
                        // Each value is divided by its per-slot gain from base 0 settings, as in
                        // the orientation update.
                        sb.Append((RawData[10 * j + 1][i] / WSSettingsManager.Get().Settings[0].ImChannel1Gain[j]) + listSep);
                        sb.Append((RawData[10 * j + 2][i] / WSSettingsManager.Get().Settings[0].ImChannel2Gain[j]) + listSep);
                        sb.Append((RawData[10 * j + 3][i] / WSSettingsManager.Get().Settings[0].ImChannel3Gain[j]) + listSep);
                        sb.Append((RawData[10 * j + 4][i] / WSSettingsManager.Get().Settings[0].ImChannel4Gain[j]) + listSep);
                        sb.Append((RawData[10 * j + 5][i] / WSSettingsManager.Get().Settings[0].ImChannel5Gain[j]) + listSep);
                        sb.Append((RawData[10 * j + 6][i] / WSSettingsManager.Get().Settings[0].ImChannel6Gain[j]) + listSep);
                        // Slots 7-9 carry half as many samples, so they are read at i / 2.
                        sb.Append((RawData[10 * j + 7][i / 2] / WSSettingsManager.Get().Settings[0].ImChannel7Gain[j]) + listSep);
                        sb.Append((RawData[10 * j + 8][i / 2] / WSSettingsManager.Get().Settings[0].ImChannel8Gain[j]) + listSep);
                        sb.Append((RawData[10 * j + 9][i / 2] / WSSettingsManager.Get().Settings[0].ImChannel9Gain[j]) + listSep);
                        // Only the first four of each sensor's five orientation values are
                        // written.
                        sb.Append(Orient[5 * j][i] + listSep);
                        sb.Append(Orient[5 * j + 1][i] + listSep);
                        sb.Append(Orient[5 * j + 2][i] + listSep);
                        sb.Append(Orient[5 * j + 3][i] + listSep);
                    }
                    sb.Append(Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                // A failure while building is shown in a message box, and the part built so far is
                // still appended below.
                MessageBox.Show(ex.Message);
            }

            // Appends, so repeated calls extend the same file.
            File.AppendAllText(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\Test.csv", sb.ToString());
        }

        /// <summary>
        /// Replaces the four quaternion channels from startIndex with roll, pitch and yaw in
        /// degrees and zeros the next two, keeping every list length; data must have at least
        /// startIndex + 5 channels.
        /// </summary>
        private void calculatePRY(List<List<float>> orientationData, int startIndex)
        {
            List<float> roll = new List<float>();
            List<float> pitch = new List<float>();
            List<float> yaw = new List<float>();

            for (var i = 0; i < orientationData[startIndex].Count; i++)
            {
                // The vector part is negated, so the angles come from the conjugate quaternion.
                float q0 = orientationData[startIndex][i];
                var q1 = -orientationData[startIndex + 1][i];
                var q2 = -orientationData[startIndex + 2][i];
                float q3 = -orientationData[startIndex + 3][i];
                // Tait-Bryan angles as Z, then Y, then X
                double t1 = 2 * q0 * q0 - 1 + 2 * q1 * q1;
                // Example: the identity quaternion (1, 0, 0, 0) gives t1 = 1, t5 = 1 and t2 = t3 =
                // t4 = 0, so all three angles are 0.
                double t2 = 2 * (q1 * q2 - q0 * q3);
                double t3 = 2 * (q1 * q3 + q0 * q2);
                double t4 = 2 * (q2 * q3 - q0 * q1);
                double t5 = 2 * q0 * q0 - 1 + 2 * q3 * q3;

                // Roll and yaw use Atan2, giving -180 to 180 degrees.
                double rollVal = (Math.Atan2(t4, t5) * (180 / Math.PI));
                // Atan(t3 / sqrt(1 - t3²)) equals asin(t3), negated, within -90 to 90 degrees; if
                // rounding pushes |t3| above 1 the square root is of a negative number and the
                // pitch becomes NaN.
                double pitchVal = -Math.Atan(t3 / Math.Sqrt(1 - t3 * t3)) * (180 / Math.PI);
                double yawVal = (Math.Atan2(t2, t1) * (180 / Math.PI));
                roll.Add((float)rollVal);
                pitch.Add((float)pitchVal);
                yaw.Add((float)yawVal);
            }

            // The lists are replaced in the caller's data, so the routing step after this call
            // sends angles instead of quaternion parts.
            orientationData[startIndex] = new List<float>(roll);
            orientationData[startIndex + 1] = new List<float>(pitch);
            orientationData[startIndex + 2] = new List<float>(yaw);
            // The fourth and fifth channels become zeros of their old length.
            orientationData[startIndex + 3] = new List<float>((new float[orientationData[startIndex + 3].Count]).ToList());
            orientationData[startIndex + 4] = new List<float>((new float[orientationData[startIndex + 4].Count]).ToList());
        }

        private void writeCallback(IAsyncResult ar)
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZenveRen.Events;
using OrientationFilter;
using WPFChart;

namespace ZenveRen
{
	/// Class which represents the data collected from a connection to the Evrelix
	/// API Data Connection Server (DCS). This connection allows the user to send
    /// commands to control reading in data from a Evrelix analog input device
    /// or EMG system

    public class SdkDataCollection
    {
        /// <summary>
        /// Filled in Connect with one entry per slot, 16 in all, in slot order; index 0 is slot 1.
        /// </summary>
        public List<SensorTypes> Sensors;
        public enum SensorTypes
        {
            SENSOR_TRIGNO_IMU,
            STANDARD_TRIGNO,
            OTHER_TRIGNO,
            NO_SENSOR
        };
        public enum ConnectionStatus
        {
            DISCONNECTED,
            CONNECTED,
            RUNNING,
            CONNECTED_AND_WAITING
        };
        /// <summary>
        /// Maps the reply to a TYPE? query to a sensor kind; a reply not in it is a sensor that
        /// calibration does not use.
        /// </summary>
        private readonly Dictionary<string, SensorTypes> mSensorList = new Dictionary<string, SensorTypes>();
        private TcpClient mCommandSocket;
        private TcpClient mEmgSocket;
        private TcpClient mAccSocket;
        private TcpClient mImuEmgSocket;
        private TcpClient mImuAuxSocket;

        private NetworkStream mCommandStream;
        private NetworkStream mEmgStream;
        private NetworkStream mAccStream;
        private NetworkStream mImuEmgStream;
        private NetworkStream mImuAuxStream;

        private StreamReader mCommandReader;
        private StreamWriter mCommandWriter;

        private Thread mEmgThread;
        private Thread mAccThread;
        private Thread mImuEmgThread;
        private Thread mImuAuxThread;

        //Arrays are indexed by sensor number
        public MeasurementSet<float>[] ImuAccData;
        public MeasurementSet<float>[] ImuGyroData;
        public MeasurementSet<float>[] ImuMagData;
        public List<ImOfMeasurement>[] ImuQuatData;
        
        /// <summary>
        /// Number of frames gathered per sensor before a batch event is raised.
        /// </summary>
        private const int ImBufferSize = 5;
        /// <summary>
        /// Each lock guards the matching history array against the aux worker thread while readers
        /// copy it.
        /// </summary>
        public object ImAccDataSync = new object();
        public object ImGyrogDataSync = new object();
        public object ImMagDataSync = new object();
        
        public event SendMeasurementDataEvent SendAccData = null;
        public event SendMeasurementDataEvent SendGyroData = null;
        public event SendMeasurementDataEvent SendMagData = null;
        public event SendImOfMeasurementDataEvent SendImOfData = null;

        private bool mConnected;
        private bool mRunning;

        public bool Connected
        {
            get { return mConnected; }
            set { mConnected = value; }
        }

        public string ServerUrl;

        //Constructor
        public SdkDataCollection()
        {
            // Only "L" counts as a motion unit, so only those slots are picked up by calibration
            // sessions.
            mSensorList.Add("AF", SensorTypes.NO_SENSOR);  
            mSensorList.Add("A", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("B", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("C", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("D", SensorTypes.STANDARD_TRIGNO);
            mSensorList.Add("E", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("F", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("G", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("H", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("I", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("J", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("K", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("L", SensorTypes.SENSOR_TRIGNO_IMU);
        }

        /// <summary>
        /// Connect the client application to the DCS 
        /// </summary>
        /// <returns>ConnectionStatus - Whether the client was able to connect to the server</returns>
        /// <example>
        /// SdkDataCollection sdk = new SdkDataCollection();
        /// sdk.ServerUrl = "localhost";
        /// if(sdk.Connect() == SdkDataCollection.ConnectionStatus.CONNECTED)
        /// {
        ///     Console.WriteLine("You have successfully connected");
        /// }
        /// </example>
        public ConnectionStatus Connect()
        {
            try
            {
                mCommandSocket = new TcpClient(ServerUrl, DataComms.CommandPort);
                mCommandStream = mCommandSocket.GetStream();
                mCommandReader = new StreamReader(mCommandStream, Encoding.ASCII);
                mCommandWriter = new StreamWriter(mCommandStream, Encoding.ASCII);
                // The server ends a command at "\r\n\r\n", whatever the platform's own line end.
                mCommandWriter.NewLine = "\r\n";
                
                //Handshake with the server
                Trace.WriteLine(mCommandReader.ReadLine());
                // The greeting is two lines; the second must be consumed or the first command
                // reply would be misread.
                mCommandReader.ReadLine();
                

                mConnected = true;
                Sensors = new List<SensorTypes>();
            }
            catch (Exception)
            {
                return ConnectionStatus.DISCONNECTED;
            }

            //Check sensor types connected
            try
            {
                // Queries slots 1 to 16; any failure here disconnects so a half-filled Sensors
                // list is never used.
                for (int i = 1; i <= 16; i++)
                {
                    String cmd = "SENSOR " + i + " TYPE?";
                    String res = DataComms.SendCommand(mConnected, cmd, mCommandWriter, mCommandReader);
                    SensorTypes type;
                    Sensors.Add(res.Contains("INVALID") ? SensorTypes.NO_SENSOR : mSensorList.TryGetValue(res, out type) ? type : SensorTypes.OTHER_TRIGNO);
                }
            }
            catch (Exception)
            {
                Disconnect();
                return ConnectionStatus.DISCONNECTED;
            }

            // The arrays exist only after a successful Connect; Start and the Get methods throw on
            // null otherwise.
            ImuAccData = new MeasurementSet<float>[16];
            ImuGyroData = new MeasurementSet<float>[16];
            ImuMagData = new MeasurementSet<float>[16];
            // Quaternion lists are left null here and created only by StartOF.
            ImuQuatData = new List<ImOfMeasurement>[16];
            for (var i = 0; i < ImuAccData.Length; i++)
            {
                ImuAccData[i] = new MeasurementSet<float>();
                ImuGyroData[i] = new MeasurementSet<float>();
                ImuMagData[i] = new MeasurementSet<float>();
            }

            DataComms.SendCommand(mConnected, SDK_CMDS.OF_OFF, mCommandWriter, mCommandReader);

            return ConnectionStatus.CONNECTED;
        }

        /// <summary>
        /// Disconnect the client from the DCS 
        /// </summary>
        /// <returns>bool - Whether or not the client was sucessful in closing its connection/streams</returns>
        public bool Disconnect()
        {
            // Refuses while streaming; Stop must clear mRunning first.
            if (mRunning) return false;

            DataComms.SendCommand(mConnected, SDK_CMDS.COMMAND_QUIT, mCommandWriter, mCommandReader);
            mConnected = false;

            // Only the command and aux streams are closed here; the other data readers close their
            // streams when their loops end.
            if (mCommandReader != null) //Command Socket
                mCommandReader.Close();
            if (mCommandWriter != null)
                mCommandWriter.Close();
            if (mCommandStream != null)
                mCommandStream.Close();
            if (mCommandSocket != null)
                mCommandSocket.Close();

            if (mImuAuxStream != null) //Used to filter out extra data currently not saved
                mImuAuxStream.Close();
            if (mImuAuxSocket != null)
                mImuAuxSocket.Close();

            return true;
        }

        /// <summary>
        /// Send a command to start data collection over the command socket
        /// </summary>
        /// <returns>bool - Whether the start was successful</returns>
        public bool Start()
        {
            // Clears history so each run starts empty, then opens all four data ports before
            // sending START, so the workers are already reading when data flows.
            if (!mConnected) return false;

            for (var i = 0; i < ImuAccData.Length; i++)
            {
                ImuAccData[i] = new MeasurementSet<float>();
                ImuGyroData[i] = new MeasurementSet<float>();
                ImuMagData[i] = new MeasurementSet<float>();
            }

            mEmgSocket = new TcpClient(ServerUrl, DataComms.EmgPort);
            mAccSocket = new TcpClient(ServerUrl, DataComms.AccPort);
            mImuEmgSocket = new TcpClient(ServerUrl, DataComms.ImuEmgDataPort);
            mImuAuxSocket = new TcpClient(ServerUrl, DataComms.ImuAuxDataPort);

            mEmgStream = mEmgSocket.GetStream();
            mAccStream = mAccSocket.GetStream();
            mImuEmgStream = mImuEmgSocket.GetStream();
            mImuAuxStream = mImuAuxSocket.GetStream();

            mEmgThread = new Thread(EmgWorker) {IsBackground = true};
            mAccThread = new Thread(AccWorker) {IsBackground = true};
            mImuEmgThread = new Thread(ImuEmgWorker) {IsBackground = true};
            mImuAuxThread = new Thread(ImuAuxWorker) {IsBackground = true};

            // Set before the threads start, since each worker loop exits as soon as it sees it
            // false.
            mRunning = true;
            mEmgThread.Start();
            mAccThread.Start();
            mImuEmgThread.Start();
            mImuAuxThread.Start();

            DataComms.SendCommand(mConnected, SDK_CMDS.RATE, mCommandWriter, mCommandReader);
            // On a failed START the flag is cleared, which ends the workers after their next read
            // or timeout.
            if (DataComms.SendCommand(mConnected, SDK_CMDS.COMMAND_START, mCommandWriter, mCommandReader).StartsWith("OK"))
                return true;
            mRunning = false;
            return false;
        }

        /// <summary>
        /// Same as Start but the aux port is read as orientation data, and the quaternion lists are
        /// reset instead of the sensor histories.
        /// </summary>
        public bool StartOF()
        {
            if (!mConnected) return false;

            for (var i = 0; i < ImuQuatData.Length; i++)
            {
                ImuQuatData[i] = new List<ImOfMeasurement>();
            }

            mEmgSocket = new TcpClient(ServerUrl, DataComms.EmgPort);
            mAccSocket = new TcpClient(ServerUrl, DataComms.AccPort);
            mImuEmgSocket = new TcpClient(ServerUrl, DataComms.ImuEmgDataPort);
            mImuAuxSocket = new TcpClient(ServerUrl, DataComms.ImuAuxDataPort);

            mEmgStream = mEmgSocket.GetStream();
            mAccStream = mAccSocket.GetStream();
            mImuEmgStream = mImuEmgSocket.GetStream();
            mImuAuxStream = mImuAuxSocket.GetStream();

            mEmgThread = new Thread(EmgWorker) { IsBackground = true };
            mAccThread = new Thread(AccWorker) { IsBackground = true };
            mImuEmgThread = new Thread(ImuEmgWorker) { IsBackground = true };
            mImuAuxThread = new Thread(ImuOfWorker) { IsBackground = true };

            mRunning = true;
            mEmgThread.Start();
            mAccThread.Start();
            mImuEmgThread.Start();
            mImuAuxThread.Start();

            DataComms.SendCommand(mConnected, SDK_CMDS.RATE, mCommandWriter, mCommandReader);
            if (DataComms.SendCommand(mConnected, SDK_CMDS.COMMAND_START, mCommandWriter, mCommandReader).StartsWith("OK"))
                return true;
            mRunning = false;
            return false;
        }

        /// <summary>
        /// Send a command to stop data collection over the command socket
        /// </summary>
        /// <returns>bool - Whether the stop was successful</returns>
        public bool Stop()
        {
            // Clearing the flag first lets the workers leave their loops; their one-second read
            // timeouts bound how long that takes.
            mRunning = false;
            //I found the following to be true: Threads don't get killed after
            //killing the streams, which at the time were the only demarcation for killing threads.
            //May be completely irrelevant, and just a matter of trigno software
            //Sending the stop command to the trigno software kills all the data threads first,
            //Then you can go ahead and "murder" the stream threads.
            //This means that any exception should be ignored
            return (DataComms.SendCommand(mConnected, SDK_CMDS.COMMAND_STOP, mCommandWriter, mCommandReader)).StartsWith("OK");
        }

        public void GetAccData()
        {
        }

        public void GetGyroData()
        {
        }

        /// <summary>
        /// Always replaces the caller's set with a fresh copy. Taken under ImMagDataSync, so it
        /// does not race the aux worker.
        /// </summary>
        public void GetMagData(ref MeasurementSet<float> measurements, int sensorNum)
        {
            measurements = new MeasurementSet<float>();
            lock (ImMagDataSync)
            {
                for (int i = 0; i < ImuMagData[sensorNum].Count(); i++)
                    measurements.Add(ImuMagData[sensorNum][i]);
            }
        }

        /// <summary>
        /// Unlike GetMagData, appends to an existing set, so repeated calls duplicate samples.
        /// </summary>
        public void GetAccData(ref MeasurementSet<float> measurements, int sensorNum)
        {
            if (measurements == null) measurements = new MeasurementSet<float>();
            
            lock (ImAccDataSync)
            {
                for (int i = 0; i < ImuAccData[sensorNum].Count(); i++)
                    measurements.Add(ImuAccData[sensorNum][i]);
            }
        }

        /// <summary>
        /// Send a generic command to the command socket. This does not check to 
        /// see if a command information command is being sent, which is OK.
        /// </summary>
        /// <param name="command">String - command to be sent to the DCS over the command socket</param>
        /// <returns>String - direct reply to the command</returns>
        public String SendCommand(String command)
        {
            return DataComms.SendCommand(mConnected, command, mCommandWriter, mCommandReader);
        }

        /// <summary>
        /// Thread to process the Data in the EMG socket
        /// </summary>
        private void EmgWorker()
        {
            // The timeout makes a blocked read throw IOException so the loop can recheck mRunning;
            // the exception is swallowed for that reason.
            mEmgStream.ReadTimeout = 1000;
            BinaryReader reader = new BinaryReader(mEmgStream);
            while (mRunning)
            {
                try
                {
                    //All the EMG DATA
                    for (int i = 0; i < 16; i++)
                        //We don't actually use the data from the emg socket, but we do need to read it out of the stream so it doesn't queue up
                        reader.ReadSingle();
                }
                catch (IOException) { }
            }
            reader.Close();
        }

        /// <summary>
        /// Thread to process the Data in the ACC socket
        /// </summary>
        private void AccWorker()
        {
            mAccStream.ReadTimeout = 1000;
            // Each frame carries three floats per slot for 16 slots.
            BinaryReader reader = new BinaryReader(mAccStream);
            while (mRunning)
            {
                try
                {
                    //All the ACC DATA
                    for (int i = 0; i < 16; i++)
                    {
                        //We don't actually use the data from the acc socket, but we do need to read it out of the stream so it doesn't queue up
                        reader.ReadSingle();
                        reader.ReadSingle();
                        reader.ReadSingle();
                    }
                }
                catch (IOException) { }
            }
            reader.Close();
        }

        /// <summary>
        /// Thread to process the Data in the ImuEmg socket
        /// </summary>
        private void ImuEmgWorker()
        {
            mImuEmgStream.ReadTimeout = 1000;
            BinaryReader reader = new BinaryReader(mImuEmgStream);
            while (mRunning)
            {
                try
                {
                    //All the IMU EMG DATA
                    for (int i = 0; i < 16; i++)
                    {
                        //We don't actually use the data from the imuEmg socket, but we do need to read it out of the stream so it doesn't queue up
                        reader.ReadSingle();
                    }
                }
                catch (IOException) { }
            }
            reader.Close();
        }

        /// <summary>
        /// Thread to process the Data in the ImuAux socket
        /// </summary>
        private void ImuAuxWorker()
        {
            // The aux port receives accelerometer, gyroscope, and magnetometer data
            // This data is in the form of single-precision floats sent over the
            // port using native machine byte order(x,y,z representation)
            mImuAuxStream.ReadTimeout = 1000;
            // Each frame is 16 slots of acc, gyro and mag triples, 36 bytes per slot in that
            // order; the read order must match or every later value shifts.
            BinaryReader reader = new BinaryReader(mImuAuxStream);

            // Per-slot batches handed to listeners, kept apart from the full history.
            var tempAcc = Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
            var tempGyro = Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
            var tempMag = Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
            while (mRunning)
            {
                try
                {
                    for (var i = 0; i < 16; i++)
                    {
                        lock (ImAccDataSync)
                        {
                            // C# evaluates the arguments left to right, so the reads fill x, y, z
                            // in stream order.
                            ImuAccData[i].Add(new Measurement<float>(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                            tempAcc[i].Add(ImuAccData[i].LastMeasurement());
                        }
                        lock (ImGyrogDataSync)
                        {
                            ImuGyroData[i].Add(new Measurement<float>(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                            tempGyro[i].Add(ImuGyroData[i].LastMeasurement());
                        }
                        lock (ImMagDataSync)
                        {
                            ImuMagData[i].Add(new Measurement<float>(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                            tempMag[i].Add(ImuMagData[i].LastMeasurement());
                        }
                    }
                    // All slots get one sample per frame, so slot 0's count stands for all. A
                    // timeout mid-frame leaves counts uneven and can skip the equality, so it is
                    // checked with == only.
                    if (tempAcc[0].Count == ImBufferSize)
                    {
                        if(SendAccData != null) SendAccData.Invoke(this, new SendMeasurementData(tempAcc));
                        tempAcc = Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
                    }
                    // The gyro batch is cleared without raising SendGyroData.
                    if (tempGyro[0].Count == ImBufferSize)
                    {
                        tempGyro = Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
                    }
                    if (tempMag[0].Count == ImBufferSize)
                    {
                        if(SendMagData != null) SendMagData.Invoke(this, new SendMeasurementData(tempMag));
                        tempMag = Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
                    }
                }
                catch (IOException)
                {
                    Trace.WriteLine("Error in acc found");
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Thread to process the Data in the ImuAux socket for Orientation Filter data
        /// </summary>
        private void ImuOfWorker()
        {
            // The aux port receives accelerometer, gyroscope, magnetometer, and orientation filter data
            // This data is in the form of single-precision floats sent over the
            // port using native machine byte order(x,y,z representation)
            mImuAuxStream.ReadTimeout = 1000;
            // Each orientation frame is five floats per slot: four for the quaternion, then the
            // extra value.
            var reader = new BinaryReader(mImuAuxStream);

            var tempImOf = Enumerable.Range(0, 16).Select(i => new List<ImOfMeasurement>()).ToArray();

            while (mRunning)
            {
                try
                {
                    for (var i = 0; i < 16; i++)
                    {
                        var imOf = new ImOfMeasurement(new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()), reader.ReadSingle());
                        // ImuQuatData must have been created by StartOF; with Start it stays null.
                        ImuQuatData[i].Add(imOf);
                        tempImOf[i].Add(imOf);
                    }
                    if (tempImOf[0].Count == ImBufferSize)
                    {
                        if (SendImOfData != null) SendImOfData.Invoke(this, new SendImOfMeasurementData(tempImOf));
                        tempImOf = Enumerable.Range(0, 16).Select(i => new List<ImOfMeasurement>()).ToArray();
                    }
                }
                catch (IOException)
                {
                    Trace.WriteLine("Error in acc found");
                }
            }
            reader.Close();
        }
    }
}

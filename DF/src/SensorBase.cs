/*
 * Holds one sensor's configuration, calibration and incoming data stream, and is the base class
 * for the sensor classes it dispatches to through type checks. Raw chunks enter through
 * NewRawDataFrame, which uses AddData and InitData to route each chunk into a FrameBuilder keyed
 * by frame number. Completed frames are queued for GetRawFrame. Setting SensorSamplingMode drives
 * SetConfig and then ConfigSensor, which drop the builders, clear Chans and set the channel
 * counts. Calibration points in KnownPositions come from the database record named by
 * CalibrationRecordKey. VoltageToSensor, SensorToVoltage and GetCalibrationFactor interpolate
 * linearly between those points, or fall back to mDefaultScale and mDefaultOffset when there are
 * fewer than two.
 */
using System;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;

using Utilities;
using Base;
using DF.Trigno;


namespace DF
{
    /// <summary>
    /// Binary serialization does not run constructors, so CommonInit is skipped on load.
    /// NonSerialized fields come back null, and SetValuesAfterDeserialize adjusts the Y-range lists
    /// afterwards.
    /// </summary>
    [Serializable]
    public class SensorBase
    {
        /// <summary>
        /// Kind of data the sensor produces; mSensorDataType starts at EMG.
        /// </summary>
        public enum ESensorDataType
        {
            EMG = 0,
            FORCE = 1,
            OTHER = 2
        }

        /// <summary>
        /// Shared instance built with the name-only constructor, so myConfig is not set on it.
        /// MakeDefaultSensor builds a separate, described default instead.
        /// </summary>
        public static SensorBase DefaultSensor = new SensorBase("Default");


        #region Sensor and Frame data
        #region members used for Sensor specific data
        /// <summary>
        /// Set by the SensorSamplingMode setter on its first run. While it is false, that setter
        /// reconfigures even when the value is unchanged.
        /// </summary>
        public bool Init;
        private ESensorDataType mSensorDataType = ESensorDataType.EMG;
        int mSensorConfigType = 3; //default to basic
        bool mIsMultiSlot = false;
        int mSlotCount = 1;
        bool mIsAvanti = false;
        bool mOrientationEnabled = false;
        bool mPryEnabled = false;
        bool mEmgOnly = false;
        int mSensorSamplingMode = 0;

        private bool mDIO_1 = false;
        private bool mDIO_2 = false;
        private bool mDIO_3 = false;

        Dictionary<int, Frame> framesList = new Dictionary<int, Frame>();
        Queue<Frame> framesRaw = new Queue<Frame>();	// Raw data frame queue
        /// <summary>
        /// Last frame taken from a builder by NewRawDataFrame; the same object is also queued in
        /// framesRaw.
        /// </summary>
        Frame currentFrame;
        int currentFrameChunkWrites;
        public int lastFrame = -1;
        public int powerOnCount = 0;
        public int powerOnTimeSeconds = 0;
        public byte sensorType;
        public bool sensorTypeSet = false;
        public int sensorID;
        public UInt16 sensorFw;
        public Byte digitalIO = 0;
        public int sensorNumber = 0;
        public int batteryVoltageDrop = 0;
        public int activateCount = 0;
        public int cumChargeTime = 0;
        public int droppedFrames = 0;
        /// <summary>
        /// Running sum of the last queueSize dropped-frame counts, kept by UpdateDroppedFrames. It
        /// is not divided by the window size.
        /// </summary>
        int droppedFramesAvg = 0;
        /// <summary>
        /// Window length for dfqueue, set to 3 in CommonInit.
        /// </summary>
        int queueSize;
        /// <summary>
        /// Holds exactly queueSize counts once CommonInit has filled it with zeros.
        /// UpdateDroppedFrames dequeues one and enqueues one, so its size stays the same.
        /// </summary>
        Queue<int> dfqueue;
        /// <summary>
        /// Number of UpdateDroppedFrames calls still to be discarded; ResetUpdateIgnoreCount sets
        /// it to 1.
        /// </summary>
        int updateIgnoreCount;

        public string modeName;
        public AvantiConfig myConfig;
        public bool configured = false;
        /// <summary>
        /// One builder per frame number being assembled. InitData creates them, and SetConfig
        /// empties the map when the sample mode is set.
        /// </summary>
        public Dictionary<int, FrameBuilder> frameBuilder;
        /// <summary>
        /// Sample mode last passed to SetConfig, reused by InitData to reload the mode attributes
        /// on demand.
        /// </summary>
        int sampleModeForConfig;

        public float batteryVoltage = 3.3f;
        public bool selfTestPassed = true;
        /// <summary>
        /// Per-index offsets and gains; CommonInit resets all four entries to 0 and 1.
        /// </summary>
        public short[] offset = new short[4];
        public float[] gain = new float[4];

        /// <summary>
        /// Per-channel entries read by GetGain(int), and by UpdateChannelNames through each
        /// descriptor's position in OwnedCDPDs; SetConfig clears it.
        /// </summary>
        public List<Channel> Chans = new List<Channel>();
        public List<ByteBoundary> mBoundary = new List<ByteBoundary>();
        public List<List<float>> mData = new List<List<float>>();

        public bool NeedsInit = true;
        #endregion


        #region Sensor info
        public string mName;
        private string mUserAssignedName = "";
        private double mNumber = 0.0;
        private bool mCanUserCreate = true;
        private bool mPostImuUpdate = false;
        private string mDescription = "";
        private EDFChannelDataType mSensorChannelType = EDFChannelDataType.eTimeSeries;
        private string mSSName = "";
        private byte[] mSubsystemParameters = null;
        private long mFileMappingKey = -1;
        public string mUnits = "Volts";
        public string mUnitsShort = "V";

        private int mCurrentMode = 0;
        private bool mDoingCalibration = false;
        private bool mUserSetUnits = false;

        /// <summary>
        /// Not serialized, so after loading it is null until the KnownPositions getter reloads it
        /// from mCalibrationRecordKey.
        /// </summary>
        [NonSerialized]
        private List<KnownPositionList> mKnownPositions = null;
        /// <summary>
        /// -1 means no calibration; any other value is a database key that is checked on every read
        /// of CalibrationRecordKey.
        /// </summary>
        private long mCalibrationRecordKey = -1;
        private int mCalibrationRepDuration = 10;
        private float mCalibrationSampleRate = 8000;

        private int mNumChannels = 0;
        private int mMaxNumChannels = 1;
        private bool mVariableChannelCount = false;
        private bool mPlotAll = true;
        private string mFilterForAllName = "";
        private Color mColorFamily = Color.FromKnownColor(KnownColor.Wheat);
        private CDPDescriptionList mOwnedCDPDs;
        private bool mAllowSubsystemParamsChange = true;

        /// <summary>
        /// Smallest voltage step allowed between two known positions. VerifyCalibratedPositions
        /// rejects closer points, and SensorToVoltage replaces the slope of such a segment.
        /// </summary>
        private const double kMinVoltageDifference = 1.0E-06;
        private ParameterizedBlockInstanceInfo mFilterPBII;
        private double? mDefaultYMin;
        private double? mDefaultYMax;
        private DoubleList mDefaultYMinList;
        private DoubleList mDefaultYMaxList;
        /// <summary>
        /// Fallback linear conversion used when no usable calibration exists. With the initial
        /// scale 1 and offset 0, volts pass through unchanged.
        /// </summary>
        protected float mDefaultOffset;
        protected float mDefaultScale = 1.0f;

        /// <summary>
        /// Older serialized streams that lack this field still load; the field is then left null,
        /// because initializers do not run on deserialization.
        /// </summary>
        [OptionalField]
        public int[] SlotModeDefaults = new int[4];

        int mTemplateIndex = -1;

        // NativeEW4Support.dll's feature test and scaling, in managed code: no SIMD path is
        // reported, and every sample becomes sample * scale + offset.
        public static void TestMMXFeatures(out bool pbMMX, out bool pbSSE) { pbMMX = false; pbSSE = false; }

        /// <summary>
        /// Scales the first length elements in place, so pfData must hold at least that many. With
        /// scale 2 and offset 0.5, a sample of 1.0 becomes 2.5.
        /// </summary>
        public static void FastScaleOffset(
          float[] pfData, 
          int length, 
                       bool bUseSSE, 
                       float scale, 
                       float offset)
        {
            for (int i = 0; i < length; i++)
                pfData[i] = pfData[i] * scale + offset;
        }

        /// <summary>
        /// Result of TestMMXFeatures in CommonInit. Since that reports neither feature, this is
        /// always false.
        /// </summary>
        private bool m_bSSESupport;





        #endregion

        #region Sensor initialization

        /// <summary>
        /// Only this constructor creates myConfig, as an AvantiConfig for mode 0; the name-only
        /// constructor leaves it for a subclass to set.
        /// </summary>
        public SensorBase()
        {
            mName = "Default";
            myConfig = new AvantiConfig(0);
            CommonInit();
        }

        public SensorBase(string inName)
        {
            mName = inName;
            CommonInit();
        }

        /// <summary>
        /// Shared setup for both constructors: an empty descriptor list and known-position list,
        /// unity gains, a dropped-frame window of three zeros and an empty builder map.
        /// </summary>
        protected void CommonInit()
        {
            bool isMMX;
            bool isSSE;
            TestMMXFeatures(out isMMX, out isSSE);
            m_bSSESupport = isMMX && isSSE;

            mOwnedCDPDs = new CDPDescriptionList();
            mKnownPositions = new List<KnownPositionList>();

            queueSize = 3;
            for (int i = 0; i < 4; ++i)
            {
                gain[i] = 1f;
                offset[i] = 0;
            }
            // Pre-filling with zeros lets UpdateDroppedFrames dequeue on its first counted call
            // without checking for an empty queue.
            dfqueue = new Queue<int>(queueSize);
            for (int i = 0; i < queueSize; ++i)
                dfqueue.Enqueue(0);
            // Because the count is set to 1 here, the first UpdateDroppedFrames after construction
            // discards its period.
            ResetUpdateIgnoreCount();
            frameBuilder = new Dictionary<int, FrameBuilder>();
        }

        /// <summary>
        /// After loading, turns a scalar default Y range into one-entry lists. This happens only
        /// when both bounds exist and the sensor owns exactly one descriptor, and it replaces any
        /// lists that were loaded.
        /// </summary>
        [OnDeserialized()]
        void SetValuesAfterDeserialize(StreamingContext conetxt)
        {
            if (DefaultYMin != null)
            {
                if (DefaultYMax != null && (OwnedCDPDs.Count == 1))
                {
                    DefaultYMinList = new DoubleList();
                    DefaultYMaxList = new DoubleList();

                    DefaultYMinList.Add(DefaultYMin.Value);
                    DefaultYMaxList.Add(DefaultYMax.Value);
                }
            }
        }


        #endregion

        #region datafile properties

        public ESensorDataType SensorDataType
        {
            get
            {
                return mSensorDataType;
            }
            set
            {
                mSensorDataType = value;
            }
        }

        public int SensorConfigType
        {
            get
            {
                return mSensorConfigType;
            }
            set
            {
                mSensorConfigType = value;
            }
        }

        public bool IsMultiSlot
        {
            get
            {
                return mIsMultiSlot;
            }
            set
            {
                mIsMultiSlot = value;
            }
        }

        public int SlotCount
        {
            get
            {
                return mSlotCount;
            }
            set
            {
                mSlotCount = value;
            }
        }

        public bool IsAvanti
        {
            get
            {
                return mIsAvanti;
            }
            set
            {
                mIsAvanti = value;
            }
        }

        public bool OrientationEnabled
        {
            get
            {
                return mOrientationEnabled;
            }
            set
            {
                mOrientationEnabled = value;
            }
        }

        public bool PryEnabled
        {
            get
            {
                return mPryEnabled;
            }
            set
            {
                mPryEnabled = value;
            }
        }

        public bool EmgOnly
        {
            get
            {
                return mEmgOnly;
            }
            set
            {
                mEmgOnly = value;
            }
        }

        /// <summary>
        /// Hook called by the CurrentMode setter; it does nothing here.
        /// </summary>
        public virtual void UpdateSensorSampleMode(int mode)
        { }

        public bool dio_1
        {
            get
            {
                return mDIO_1;
            }
            set
            {
                mDIO_1 = value;
            }
        }

        public bool dio_2
        {
            get
            {
                return mDIO_2;
            }
            set
            {
                mDIO_2 = value;
            }
        }

        public bool dio_3
        {
            get
            {
                return mDIO_3;
            }
            set
            {
                mDIO_3 = value;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace how a mode change is applied.
        /// </summary>
        public virtual int SensorSamplingMode
        {
            get
            {
                return mSensorSamplingMode;
            }
            set
            {
                // Reconfigures on a real change, or on the very first assignment even if that
                // repeats 0. SetConfig must run first: it stores the mode, clears the builders and
                // Chans, and returns packets per frame for SlotCount. ConfigSensor then returns
                // the channel count, which becomes both NumChannels and MaxNumChannels.
                if ((value != mSensorSamplingMode) || !Init)
                {
                    Init = true;
                    mSensorSamplingMode = value;
                    SlotCount = SetConfig(mSensorSamplingMode); // returns num packets/frame
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }
        #endregion

        #region Sensor-specific functions

        public bool IsTrignoSensorType()
        {
            // True for SensorTrigno and for any class derived from it.
            if (this is SensorTrigno)
                return true;

            return false;
        }
        
        public void ResetUpdateIgnoreCount()
        {
            updateIgnoreCount = 1;
        }

        public int SetConfig(int sampleMode)
        {
            // Switches myConfig to the new mode and marks the sensor unconfigured, so the next
            // AddData goes through InitData. The return value is the mode's Packets_per_Frame
            // attribute. Requires myConfig to be set.
            sampleModeForConfig = sampleMode;
            myConfig.SetSampleMode(sampleMode);
            configured = false;
            // Builders sized for the previous mode are dropped so new ones are made for this mode.
            if (frameBuilder != null)
                frameBuilder.Clear();
            Chans.Clear();
            return myConfig.Attributes["Packets_per_Frame"];
        }

        // Configure the sensor based on calibration or default values.
        // Returns the number of channels needed for this sensorMode
        public int ConfigSensor()
        {
            // Casts this to the class matching the code from GetTrignoSensorType(SensorBase) and
            // calls that class's ConfigSensor. Codes 0 and 3 both go to SensorTrignoDefault, and
            // any code without a case yields 0 channels.
            switch (GetTrignoSensorType(this))
            {
                case 0:
                    return ((SensorTrignoDefault)this).ConfigSensor();
                case 3:
                    return ((SensorTrignoDefault)this).ConfigSensor();
                case 1:
                    return ((SensorTrignoSpringContact)this).ConfigSensor();
                case 2:
                    return ((SensorTrignoSnapLead)this).ConfigSensor();
                case 4:
                    return ((SensorTrignoFSR)this).ConfigSensor();
                case 5:
                    return ((SensorTrignoEKG)this).ConfigSensor();
                case 6:
                    return ((SensorTrignoLoadCellAdapter)this).ConfigSensor();
                case 7:
                    return ((SensorTrignoGoniometerAdapter)this).ConfigSensor();
                case 9:
                    return ((SensorTrignoMiniHead)this).ConfigSensor();
                case 10:
                    return ((SensorTrignoAnalogAdapter)this).ConfigSensor();
                case 11:
                    return ((SensorTrignoIMU)this).ConfigSensor();
                case 12:
                    return ((SensorTrignoDR)this).ConfigSensor();
                case 13:
                    return ((SensorTrignoTriggerAdapter)this).ConfigSensor();
                case 14:
                    return ((SensorTrignoAvanti)this).ConfigSensor();
                case 16:
                    return ((SensorTrignoQuattro)this).ConfigSensor();
                case 17:
                    return ((SensorTrignoGalileo)this).ConfigSensor();
                case 18:
                    return ((SensorTrignoBtSnapLead)this).ConfigSensor();
                case 19:
                    return ((SensorTrignoBtSpringContact)this).ConfigSensor();
                case 20:
                    return ((SensorTrignoBtFSR)this).ConfigSensor();
                case 21:
                    return ((SensorTrignoBtEKG)this).ConfigSensor();
                case 22:
                    return ((SensorTrignoBtLoadCellAdapter)this).ConfigSensor();
                case 23:
                    return ((SensorTrignoBtGoniometerAdapter)this).ConfigSensor();
                case 24:
                    return ((SensorTrignoBtMiniHead)this).ConfigSensor();
                case 25:
                    return ((SensorTrignoBtAnalogAdapter)this).ConfigSensor();
                case 26:
                    return ((SensorTrignoBtTriggerAdapter)this).ConfigSensor();
                case 27:
                    return ((SensorTrignoBtDoubleMini)this).ConfigSensor();
                case 28:
                    return ((SensorTrignoBtDoubleSnap)this).ConfigSensor();
                case 29:
                    return ((SensorTrignoMaize)this).ConfigSensor();
            }

            return 0;
        }
        
        // Initialization for Trigno sensors when data is available
        public void InitData(int frameNumber, bool droppedFrame)
        {
            // A dropped frame always gets a fresh builder: any builder already held for this frame
            // number is discarded. The mode attributes are reloaded if the sensor is unconfigured
            // or the attributes are empty.
            if (droppedFrame)
            {
                if (frameBuilder.ContainsKey(frameNumber))
                    frameBuilder.Remove(frameNumber);

                if (!configured || myConfig.Attributes.Count == 0)
                    myConfig.LoadSampleModeInfo(sampleModeForConfig);

                frameBuilder.Add(frameNumber,
                    new FrameBuilder(myConfig.Attributes["Packets_per_Frame"],
                                     myConfig.Attributes["Data_Size"]));
            }
            else
            {
                // For a normal frame the builder is only added. If one already exists for the
                // number, Dictionary.Add throws, and the catch traces the error and keeps the
                // existing builder.
                if (!configured)
                    myConfig.LoadSampleModeInfo(sampleModeForConfig);

                try
                {
                    frameBuilder.Add(frameNumber, new FrameBuilder(myConfig.Attributes["Packets_per_Frame"],
                                                                   myConfig.Attributes["Data_Size"]));
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error creating frame entry: " + (e.InnerException ?? e).ToString());
                }
            }
            // Set in both paths, so AddData skips InitData for later chunks of frames that already
            // have builders.
            configured = true;
        }
        
        // Add data, and then initialize (if necessary) a new frame if an important datatype has been indexed
        public bool AddData(Byte type, Byte length, Byte[] data, UInt16 frameNumber, bool droppedFrame, int chunkNum)
        {
            // InitData runs when the sensor was reconfigured since the last chunk or when this
            // frame number has no builder yet. A builder that still needs it is initialised with
            // the frame number before data is added.
            if (!configured || !frameBuilder.ContainsKey(frameNumber))
                InitData(frameNumber, droppedFrame);

            if (frameBuilder[frameNumber].NeedsInit)
                frameBuilder[frameNumber].Init(frameNumber);

            // The builder's result is passed back unchanged; NewRawDataFrame treats true as a
            // finished frame.
            return frameBuilder[frameNumber].AddFrameData(data, chunkNum, droppedFrame);
        }

        // Apply each type of data as it is received
        public void NewRawDataFrame(Byte type, Byte length, Byte[] data, UInt16 frameNumber, bool droppedFrame, int chunkNum)
        {
            // Chunks arrive one at a time. Only when AddData reports completion is the assembled
            // frame taken from the builder and queued; the builder stays in frameBuilder
            // afterwards.
            bool ret = AddData(type, length, data, frameNumber, droppedFrame, chunkNum);

            if (ret)
            {
                currentFrame = frameBuilder[frameNumber].GetTrignoFrame();
                framesRaw.Enqueue(currentFrame);
            }
        }

        public void Flush()
        {
            // Resets every builder in place rather than removing it, so frame numbers keep their
            // entries. Frames already queued in framesRaw are left for FlushQueues.
            if (frameBuilder != null)
                foreach (KeyValuePair<int, FrameBuilder> entry in frameBuilder)
                {
                    if (entry.Value != null)
                        entry.Value.Init();
                }
        }

        public int GetRawFrameCount()
        {
            // Check this before GetRawFrame or GetRawFrameNumber; Queue.Dequeue and Queue.Peek
            // both throw InvalidOperationException on an empty queue.
            return framesRaw.Count;
        }
        
        // Remove a raw frame from the raw queue
        public Frame GetRawFrame()
        {
            // Frames come out in the order they completed, which need not be frame-number order.
            return framesRaw.Dequeue();
        }

        // Return the ID of the next frame to be dequeued
        public UInt16 GetRawFrameNumber()
        {
            // Peeks without removing, so the next GetRawFrame returns the frame whose number this
            // reports.
            return framesRaw.Peek().frameNumber;
        }

        public void FlushQueues()
        {
            // Drops all finished frames but keeps the builders and their partial data.
            framesRaw.Clear();
        }
        #endregion

        /// <summary>
        /// Closes one counting period by folding droppedFrames into a moving sum over the last
        /// three periods, then zeroes it. Example from a fresh window of [0,0,0]: the first call
        /// after a reset is discarded. Counts 2, 0, 1 and 4 then give sums 2, 2, 3 and 5, the last
        /// computed as 3 - 2 + 4 when the 2 leaves the window.
        /// </summary>
        public void UpdateDroppedFrames()
        {
            // A discarded period still zeroes droppedFrames, so its losses never reach the sum.
            if (updateIgnoreCount > 0)
            {
                updateIgnoreCount--;
                droppedFrames = 0;
                return;
            }

            droppedFramesAvg -= dfqueue.Dequeue();
            droppedFramesAvg += droppedFrames;

            dfqueue.Enqueue(droppedFrames);
            droppedFrames = 0;
        }
        public int GetDroppedFramesAvg()
        {
            // Returns the windowed sum, for example 5 after counts 0, 1 and 4.
            return droppedFramesAvg;
        }

        // For Trigno 1 sensors only
        public static Type GetTrignoSensorType(int channel, int type, UInt16 firmware)
        {
            // -1 means there is no sensor type and gives null.
            if (type == -1)
                return null;

            // Maps a type code to the class to build. Codes 0 and 3 share SensorTrignoDefault, 29
            // and 30 share SensorTrignoMaize, and codes without a case, such as 8 and 15, give
            // null.
            switch (type)
            {
                case 0://DefaultSensor:
                    return typeof(SensorTrignoDefault);
                case 1://SpringContact:
                    return typeof(SensorTrignoSpringContact);
                case 2://SnapLead:
                    return typeof(SensorTrignoSnapLead);
                case 3://DefaultSensorDR:
                    return typeof(SensorTrignoDefault);
                case 4://FSR:
                    return typeof(SensorTrignoFSR);
                case 5://EKG:
                    return typeof(SensorTrignoEKG);
                case 6:
                    // This adapter is built only on channels whose number is a multiple of 25,
                    // such as 25 or 50; any other channel gets null, so no sensor is made there.
                    if ((channel % 25) == 0)
                        return typeof(SensorTrignoLoadCellAdapter);
                    else
                        return null;
                case 7:
                    // Here a remainder of 0 or 3 modulo 25 qualifies: channels 50 and 53 give the
                    // adapter class, while 51 gives null.
                    if ((channel % 25 == 0) || (channel % 25 == 3))
                        return typeof(SensorTrignoGoniometerAdapter);
                    else
                        return null;
                case 9://MiniHead:
                    return typeof(SensorTrignoMiniHead);
                case 10://AnalogAdapter:
                    return typeof(SensorTrignoAnalogAdapter);
                case 11://IMU:
                    return typeof(SensorTrignoIMU);
                case 12://DRAcc:
                    return typeof(SensorTrignoDR);
                case 13://Trigger:
                    return typeof(SensorTrignoTriggerAdapter);
                case 14://Avanti:
                    return typeof(SensorTrignoAvanti);
                case 16://Quattro:
                    return typeof(SensorTrignoQuattro);
                case 17://Galileo:
                    return typeof(SensorTrignoGalileo);
                case 18://SnapLeadBT:
                    return typeof(SensorTrignoBtSnapLead);
                case 19://SpringContactBT:
                    return typeof(SensorTrignoBtSpringContact);
                case 20://FSRBT:
                    return typeof(SensorTrignoBtFSR);
                case 21://EKGBT:
                    return typeof(SensorTrignoBtEKG);
                case 22://LoadCellAdapterBT:
                    return typeof(SensorTrignoBtLoadCellAdapter);
                case 23://GoniometerAdapterBT:
                    return typeof(SensorTrignoBtGoniometerAdapter);
                case 24://MiniHeadBT:
                    return typeof(SensorTrignoBtMiniHead);
                case 25://AnalogAdapterBT:
                    return typeof(SensorTrignoBtAnalogAdapter);
                case 26://TriggerAdapterBT:
                    return typeof(SensorTrignoBtTriggerAdapter);
                case 27://DoubleMiniBT:
                    return typeof(SensorTrignoBtDoubleMini);
                case 28://DoubleSnapBT:
                    return typeof(SensorTrignoBtDoubleSnap);
                case 29://Maize,MaizeBT:
                case 30:
                    return typeof(SensorTrignoMaize);
            } //switch
            return null;
        }

        // For Trigno 2 sensors, relies on Trigno code as default
        public static int GetTrignoSensorType(SensorBase sensor)
        {
            // The checks run in order and the first match wins; a derived class matches its base
            // class's check. SensorTrignoDefault reports its own SensorType field rather than a
            // fixed code, which is how codes 0 and 3 both reach it in ConfigSensor.
            if (sensor is SensorTrignoDefault)
                return ((SensorTrignoDefault)sensor).SensorType;
            // The EMG-only choice of the default sensor (its type 0, whose EMG gain is 300).
            else if (sensor is SensorTrignoEmg)
                return (int)SensorTypes.EmgAdapterNormal;
            else if (sensor is SensorTrignoSpringContact)
                return (int)SensorTrignoUtilities.SensorTrignoType.SpringContact;
            else if (sensor is SensorTrignoSnapLead)
                return (int)SensorTrignoUtilities.SensorTrignoType.SnapLead;
            else if (sensor is SensorTrignoFSR)
                return (int)SensorTrignoUtilities.SensorTrignoType.FSR;
            else if (sensor is SensorTrignoEKG)
                return (int)SensorTrignoUtilities.SensorTrignoType.EKG;
            else if (sensor is SensorTrignoLoadCellAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.LoadCellAdapter;
            else if (sensor is SensorTrignoGoniometerAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.GoniometerAdapter;
            else if (sensor is SensorTrignoMiniHead)
                return (int)SensorTrignoUtilities.SensorTrignoType.MiniHead;
            else if (sensor is SensorTrignoAnalogAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.AnalogAdapter;
            else if (sensor is SensorTrignoIMU)
                return (int)SensorTrignoUtilities.SensorTrignoType.IMU;
            else if (sensor is SensorTrignoTriggerAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.TriggerAdapter;
            else if (sensor is SensorTrignoDR)
                return (int)SensorTrignoUtilities.SensorTrignoType.DRAcc;
            else if (sensor is SensorTrignoAvanti)
                return (int)SensorTrignoUtilities.SensorTrignoType.Avanti;
            else if (sensor is SensorTrignoQuattro)
                return (int)SensorTrignoUtilities.SensorTrignoType.Quattro;
            else if (sensor is SensorTrignoGalileo)
                return (int)SensorTrignoUtilities.SensorTrignoType.Galileo;

            // Bluetooth sensors
            else if (sensor is SensorTrignoBtSnapLead)
                return (int)SensorTrignoUtilities.SensorTrignoType.SnapLeadBT;
            else if (sensor is SensorTrignoBtSpringContact)
                return (int)SensorTrignoUtilities.SensorTrignoType.SpringContactBT;
            else if (sensor is SensorTrignoBtFSR)
                return (int)SensorTrignoUtilities.SensorTrignoType.FSRBT;
            else if(sensor is SensorTrignoBtEKG)
                return (int)SensorTrignoUtilities.SensorTrignoType.EKGBT;
            else if (sensor is SensorTrignoBtLoadCellAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.LoadCellAdapterBT;
            else if (sensor is SensorTrignoBtGoniometerAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.GoniometerAdapterBT;
            else if (sensor is SensorTrignoBtMiniHead)
                return (int)SensorTrignoUtilities.SensorTrignoType.MiniHeadBT;
            else if (sensor is SensorTrignoBtAnalogAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.AnalogAdapterBT;
            else if (sensor is SensorTrignoBtTriggerAdapter)
                return (int)SensorTrignoUtilities.SensorTrignoType.TriggerAdapterBT;
            else if (sensor is SensorTrignoBtDoubleMini)
                return (int)SensorTrignoUtilities.SensorTrignoType.DoubleMiniBT;
            else if(sensor is SensorTrignoBtDoubleSnap)
                return (int)SensorTrignoUtilities.SensorTrignoType.DoubleSnapBT;
            else if (sensor is SensorTrignoMaize)
                return (int)SensorTrignoUtilities.SensorTrignoType.MaizeBT;
            // Anything not matched, including a plain SensorBase, gets the unknown code.
            return (int)SensorTrignoUtilities.SensorTrignoType.Unknown;
        }

        // configure digital pins on Trigno sensors (unique for each type of Trigno sensor)
        public void ConfigTrignoDigitalPinsForTpm(InputBlockChannel chan, int sensorNum, ref ushort pin1, ref ushort pin2)
        {
            // Sets the channel's external gain, and for some types its offset, for CurrentMode,
            // and writes the bit at position sensorNum in both pin masks. Where a mode is encoded,
            // mode 0 clears both bits, 1 sets pin1 only, 2 sets pin2 only and 3 sets both: for
            // sensorNum 5 in mode 2, bit 5 of pin2 is set and bit 5 of pin1 cleared. The type
            // blocks are separate ifs, so an object passing several checks gets each in turn.
            int index = OwnedCDPDs.FindIndexGivenChan(chan);

            // Type 0 sets only the gain and leaves the pins as passed in; both mode branches make
            // the same call. A negative index matches neither the 0 branch nor the later-channel
            // branches.
            if (this is SensorTrignoDefault && ((SensorTrignoDefault)this).SensorType == 0)
            {
                if (index == 0)
                    chan.ExternalGain =  ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 0);
                if (CurrentMode == 0)
                {
                    if (index > 0)
                        chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 0);
                }
                else
                {
                    if (index > 0)
                        chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 0);
                }
            }

            // Type 3: index 0 takes only the gain, while every later channel also gets the two-bit
            // mode encoding.
            if (this is SensorTrignoDefault && ((SensorTrignoDefault)this).SensorType == 3)
            {
                if (index == 0)
                    chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 3);
                if (index > 0) // change acc channels
                {
                    switch (CurrentMode)
                    {
                        case 0:
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 3);
                            break;
                        case 1:
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 3);
                            break;
                        case 2:
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 3);
                            break;
                        case 3:
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(CurrentMode, index, 3);
                            break;
                    }
                }
            }

            // Only the first channel of this type is configured; other indices leave gain and pins
            // unchanged.
            if (this is SensorTrignoDR)
            {
                if (index == 0)
                    switch (CurrentMode)
                    {
                        case 0:
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR)this).GetGain(CurrentMode, index);
                            break;
                        case 1:
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR)this).GetGain(CurrentMode, index);
                            break;
                        case 2:
                            Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR)this).GetGain(CurrentMode, index);
                            break;
                        case 3:
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR)this).GetGain(CurrentMode, index);
                            break;
                    }
            }
            // Any non-zero mode sets both bits, so modes 1, 2 and 3 look the same in the pins.
            if (this is SensorTrignoAcc)
            {
                if (CurrentMode == 0)
                {
                    chan.ExternalGain = ((SensorTrignoAcc)this).GetGain(CurrentMode, index);
                    Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                    Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                }
                else
                {
                    chan.ExternalGain = ((SensorTrignoAcc)this).GetGain(CurrentMode, index);
                    Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                    Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                }
            }

            // For spring-contact, snap-lead and mini-head sensors only channels after index 0 are
            // touched: mode 0 clears both bits and any other mode sets both.
            if (this is SensorTrignoSpringContact)
            {
                if (CurrentMode == 0)
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSpringContact)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSpringContact)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                    }
                }
            }

            if (this is SensorTrignoSnapLead)
            {
                if (CurrentMode == 0)
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSnapLead)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSnapLead)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                    }
                }
            }

            if (this is SensorTrignoMiniHead)
            {
                if (CurrentMode == 0)
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoMiniHead)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(false,(byte) sensorNum,ref pin1);
                        Utilities.Utilities.SetBit(false,(byte) sensorNum,ref pin2);
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoMiniHead)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                    }
                }
            }

            // Unlike the three types above, index 0 still receives a gain here, without touching
            // the pins.
            if (this is SensorTrignoEKG)
            {
                if (index == 0)
                    chan.ExternalGain = ((SensorTrignoEKG)this).GetGain(CurrentMode, index);
                if (CurrentMode == 0)
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoEKG)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                    }
                }
                else
                {
                    if (index > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoEKG)this).GetGain(CurrentMode, index);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                    }
                }
            }

            if (this is SensorTrignoLoadCellAdapter)
            {
                // Only modes 0 to 2 are handled; in any other mode the pins and gain are left as
                // they were.
                switch (CurrentMode)
                {
                    case 0:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoLoadCellAdapter)this).GetGain(CurrentMode, index);
                        break;
                    case 1:
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoLoadCellAdapter)this).GetGain(CurrentMode, index);
                        break;
                    case 2:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoLoadCellAdapter)this).GetGain(CurrentMode, index);
                        break;
                }
            }

            if (this is SensorTrignoDummy)
            {
                switch (CurrentMode)
                {
                    case 0:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        break;
                    case 1:
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        break;
                    case 2:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        break;
                    case 3:
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        break;
                }
                // The gain is set after the switch, so it changes in every mode, including modes
                // the switch does not list.
                chan.ExternalGain = ((SensorTrignoDummy)this).GetGain(CurrentMode, index);
            }

            if (this is SensorTrignoGoniometerAdapter)
            {
                // Same three-mode encoding as the load-cell adapter; higher modes change nothing.
                switch (CurrentMode)
                {
                    case 0:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoGoniometerAdapter)this).GetGain(CurrentMode, index);
                        break;
                    case 1:
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoGoniometerAdapter)this).GetGain(CurrentMode, index);
                        break;
                    case 2:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoGoniometerAdapter)this).GetGain(CurrentMode, index);
                        break;
                }
            }

            if (this is SensorTrignoAnalogAdapter)
            {
                // Analog, FSR and trigger adapters always clear both bits and take a gain and an
                // offset for the current mode.
                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                chan.ExternalGain = ((SensorTrignoAnalogAdapter)this).GetGain(CurrentMode, index);
                chan.ExternalOffset = ((SensorTrignoAnalogAdapter)this).GetOffset(CurrentMode, index);
            }

            if (this is SensorTrignoFSR)
            {
                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                chan.ExternalGain = ((SensorTrignoFSR)this).GetGain(CurrentMode, index);
                chan.ExternalOffset = ((SensorTrignoFSR)this).GetOffset(CurrentMode, index);
            }

            if (this is SensorTrignoTriggerAdapter)
            {
                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                chan.ExternalGain = ((SensorTrignoTriggerAdapter)this).GetGain(CurrentMode, index);
                chan.ExternalOffset = ((SensorTrignoTriggerAdapter)this).GetOffset(CurrentMode, index);
            }

            if (this is SensorTrignoIMU)
            {
                // All four modes are encoded, as for the type-3 default sensor.
                switch (CurrentMode)
                {
                    case 0:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoIMU)this).GetGain(CurrentMode, index);
                        break;
                    case 1:
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoIMU)this).GetGain(CurrentMode, index);
                        break;
                    case 2:
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoIMU)this).GetGain(CurrentMode, index);
                        break;
                    case 3:
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoIMU)this).GetGain(CurrentMode, index);
                        break;
                }
            }
        }

        #region Sensor Properties

        public string Name          // Name of the sensor
        {
            get
            {
                // Set only by the constructors; the property has no setter.
                return mName;
            }
        }

        public double Number
        {
            get
            {
                return mNumber;
            }

            set
            {
                mNumber = value;
            }
        }

        // For adding channels to composite sensors
        public virtual void AddChannel(CDPDescription inNewCDPD)
        {
            // The check uses MaxNumChannels, which SensorSamplingMode sets equal to NumChannels,
            // so after such a configuration any further AddChannel throws. NumChannels is raised
            // before the descriptor is added.
            if (NumChannels >= MaxNumChannels)
            {
                throw new Exception("Too many channels in sensor");
            }

            NumChannels++;
            AddChannelDescriptor(inNewCDPD);
        }

        public string UserAssignedName   // Name assigned by user, should not change over the life of a nexus session
        {
            get
            {
                // An empty name falls back to Name, so ToString and SameUserAssignedNameAs see the
                // constructor name until one is assigned.
                if (mUserAssignedName == "")
                {
                    return Name;
                }
                else
                {
                    return mUserAssignedName;
                }
            }


            set
            {
                mUserAssignedName = value;
                // Update the SensorName in the ChannelDescriptor to match
                // +++ This should not be necessary.  CDPDs should access 
                // +++ SensorName from the sensor.  This is only required because
                // +++ the datafile load code doesn't really know how to 
                // +++ initialize SensorBase.  When a SensorBase is loaded from 
                // +++ a file it also needs to add channels to itself and 
                // +++ create a CDPD for each.  It can do so using the SensorName
                // +++ from inside SensorBase and then this line won't be needed.
                foreach (CDPDescription lCDPD in OwnedCDPDs)
                {
                    lCDPD.SensorName = mUserAssignedName;
                }
            }
        }

        public bool PostImuUpdate
        {
            get
            {
                return mPostImuUpdate;
            }
            set
            {
                mPostImuUpdate = value;
            }
        }

        public bool CanUserCreate
        {
            get
            {
                return mCanUserCreate;
            }
            set
            {
                mCanUserCreate = value;
            }
        }

        public string Description
        {
            get
            {
                return mDescription;
            }
            set
            {
                mDescription = value;
            }
        }

        // currently time series or data set as a mode with display with editor, maybe other mods
        public EDFChannelDataType SensorChannelType
        {
            get
            {
                return mSensorChannelType;
            }
            set
            {
                mSensorChannelType = value;
            }
        }

        public string SSName
        {
            get
            {
                return mSSName;
            }

            set
            {
                mSSName = value;
            }
        }

        public byte[] SubsystemParameters
        {
            get
            {
                return mSubsystemParameters;
            }

            set
            {
                mSubsystemParameters = value;
            }
        }
        public virtual string[] GetSensorModes()
        {
            // The base sensor has no named modes.
            return new string[0];
        }
        public int CurrentMode
        {
            get
            {
                return mCurrentMode;
            }
            set
            {
                // The stored mode is read by ConfigTrignoDigitalPinsForTpm and the gain lookups;
                // the virtual hook lets a subclass follow the change.
                mCurrentMode = value;
                UpdateSensorSampleMode(value);
            }
        }

        public long FileMappingKey
        {
            get
            {
                return mFileMappingKey;
            }
            set
            {
                mFileMappingKey = value;
            }
        }
        public bool IsDatasetSensor
        {
            get
            {
                // True whenever SSName is empty, which is its initial value.
                return SSName == "";
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DoingCalibration
        {
            get
            {
                return mDoingCalibration;
            }
            set
            {
                mDoingCalibration = value;
            }
        }

        public virtual string GetBareUnits(
            int chanIdx)
        {
            // Ignores the channel index and returns the stored units even while calibrating,
            // unlike Units.
            return mUnits;
        }

        public virtual string Units(
            ChannelBase chan)
        {
            // Units chosen by the user win; otherwise "Volts" is reported while calibrating or
            // when no calibration data is loaded.
            if (UserSetUnits)
                return mUnits;

            if ((DoingCalibration) || KnownPositions == null)
                return "Volts";
            else
                return mUnits;
        }

        public virtual void SetUnits(
            string inUnits)
        {
            // The new text is kept only when UserSetUnits is already true, so set that flag first;
            // otherwise the call does nothing.
            if (UserSetUnits)
                mUnits = inUnits;
        }

        public bool UserSetUnits
        {
            get
            {
                return mUserSetUnits;
            }
            set
            {
                mUserSetUnits = value;
            }
        }

        public virtual string UnitsShort(
            ChannelBase chan)
        {
            // Same rules as Units, with "V" as the raw short form.
            if (UserSetUnits)
                return mUnitsShort;

            if ((DoingCalibration) || KnownPositions == null)
                return "V";
            else
                return mUnitsShort;
        }

        public virtual void SetUnitsShort(
            string inUnits)
        {
            // Like SetUnits, this has effect only once UserSetUnits is true.
            if (UserSetUnits)
                mUnitsShort = inUnits;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<KnownPositionList> KnownPositions
        {
            get
            {
                // Reloads lazily through the CalibrationRecordKey setter when the list is null, as
                // after deserialization, and a key is still recorded. If the record is gone, the
                // key becomes -1 and later reads return null without retrying.
                if ((mKnownPositions == null) && mCalibrationRecordKey != -1)
                {
                    CalibrationRecordKey = mCalibrationRecordKey;
                }

                return mKnownPositions;
            }

            set
            {
                mKnownPositions = value;
            }
        }

        public long GetCalibrationRecordKeyRaw()
        {
            // Returns the stored key without the database check that the CalibrationRecordKey
            // getter performs, so it may name a record that no longer exists.
            return mCalibrationRecordKey;
        }

        public long CalibrationRecordKey
        {
            get
            {
                // Each read queries the database; a key whose record is missing is reset to -1 and
                // the cached positions dropped, so reading this property can change state.
                if (DB.Get().CalibrationCollection.FindItemByKey(mCalibrationRecordKey) == null)
                {
                    mCalibrationRecordKey = -1;
                    KnownPositions = null;
                }
                return mCalibrationRecordKey;
            }
            set
            {
                mCalibrationRecordKey = value;
                // A key failing either existence check is stored as -1, and -1 clears
                // KnownPositions. A valid key replaces them with the record's calibration data.
                if (!DBCalibrationItem.KeyExists(mCalibrationRecordKey) ||
                    DB.Get().CalibrationCollection.FindItemByKey(mCalibrationRecordKey) == null)
                {
                    mCalibrationRecordKey = -1;
                }

                if (mCalibrationRecordKey != -1)
                {
                    DBCalibrationItem lItem = new DBCalibrationItem(mCalibrationRecordKey);
                    KnownPositions = (List<KnownPositionList>)lItem.CalibrationData;
                }
                else
                {
                    KnownPositions = null;
                }
            }
        }

        /// <summary>
        /// Whether the sensor takes part in the standard configuration; set by the sensor classes.
        /// </summary>
        public bool StandardConfig { get; set; }

        public int CalibrationRepDuration
        {
            get
            {
                return mCalibrationRepDuration;
            }
            set
            {
                mCalibrationRepDuration = value;
            }
        }

        public float CalibrationSampleRate
        {
            get
            {
                return mCalibrationSampleRate;
            }
            set
            {
                mCalibrationSampleRate = value;
            }
        }

        public int NumChannels
        {
            get
            {
                return mNumChannels;
            }
            set
            {
                mNumChannels = value;
            }
        }

        public bool VariableChannelCount
        {
            get
            {
                return mVariableChannelCount;
            }
            set
            {
                mVariableChannelCount = value;
            }
        }

        public int MaxNumChannels
        {
            get
            {
                return mMaxNumChannels;
            }
            set
            {
                mMaxNumChannels = value;
            }
        }

        public CDPDescriptionList OwnedCDPDs
        {
            get
            {
                return mOwnedCDPDs;
            }
            set
            {
                mOwnedCDPDs = value;
            }
        }

        public bool PlotAll
        {
            get
            {
                return mPlotAll;
            }
            set
            {
                mPlotAll = value;
            }
        }

        public ParameterizedBlockInstanceInfo FilterForAllSensorChansPBII
        {
            get
            {
                return mFilterPBII;
            }
            set
            {
                mFilterPBII = value;
            }
        }

        public string FilterForAllName
        {
            get
            {
                // Derived from the filter block, not from mFilterForAllName: "None" when no block
                // is set, otherwise the block's name.
                if (FilterForAllSensorChansPBII == null)
                {
                    return "None";
                }

                return FilterForAllSensorChansPBII.ParameterizedBlockName;
            }

            set
            {
                mFilterForAllName = value;
            }
        }

        public Color ColorFamily
        {
            get
            {
                return mColorFamily;
            }
            set
            {
                mColorFamily = value;
            }
        }

        public Color ColorForChannel(
            CDPDescription cdpd)
        {
            // Both object overloads turn the channel into its index among the owned descriptors
            // and defer to the virtual int overload.
            return ColorForChannel(OwnedCDPDs.IndexOf(cdpd));
        }

        public Color ColorForChannel(
            ChannelBase chan)
        {
            return ColorForChannel(OwnedCDPDs.FindIndexGivenChan(chan));
        }

        public virtual Color ColorForChannel(
            int chanIdx)
        {
            // The base ignores the index and gives every channel the family colour.
            return mColorFamily;
        }

        public string ColorFamilyAsString
        {
            get
            {
                // Strips the text of Color.ToString, so Wheat's "Color [Wheat]" becomes "Wheat",
                // which the setter turns back into a colour through Color.FromName.
                return ColorFamily.ToString().Replace("Color", "").Replace("[", "").Replace("]", "").Replace(" ", "");
            }

            set
            {
                ColorFamily = Color.FromName(value);
            }
        }

        public bool AllowSubsystemParamsChange
        {
            get
            {
                return mAllowSubsystemParamsChange;
            }
            set
            {
                mAllowSubsystemParamsChange = value;
            }
        }

        #endregion

        #endregion

        #region to string
        public override string ToString()
        {
            // Shows UserAssignedName, which falls back to Name when none is assigned.
            return UserAssignedName;
        }
        #endregion

        #region Predefined sensors


        internal static SensorBase MakeDefaultSensor()
        {
            // Returns a SimpleProbe. Assigning -1 as the calibration key clears KnownPositions, so
            // the probe reports Volts and converts with its default scale and offset.
            SensorBase lDefaultSensor = new SimpleProbe();
            KnownPositionList lCalList = new KnownPositionList();
            lDefaultSensor.UserAssignedName = "Default";
            lDefaultSensor.Description = "Default unity gain sensor";
            lDefaultSensor.CalibrationRecordKey = -1;
            return lDefaultSensor;
        }

        public void AddChannelDescriptor(
            CDPDescription inNewCDPD)
        {
            // Only adds the descriptor; unlike AddChannel, it neither checks nor changes
            // NumChannels.
            OwnedCDPDs.Add(inNewCDPD);
        }

        public void RemoveChannelDescriptor(
            CDPDescription inVictimCDPD)
        {
            OwnedCDPDs.Remove(inVictimCDPD);
        }

        public virtual StringList GetMatchingFilterList()
        {
            StringList lList = new StringList();
            // The base offers only the "None" filter choice.
            lList.Add("None");
            return lList;
        }

        public virtual StringList GetMatchingSubsystemList()
        {
            return new StringList();
        }

        public virtual PipelineOutputBase GetDefaultPO()
        {
            // Looks up the plot-curve output by name through the plug-in manager.
            return PlugInManager.Get().FindPipelineOutput("POPlotCurve");
        }

        public virtual void UpdateInputChanExternalGain(
            InputBlockChannel chan)
        { }

        public virtual string GetChannelName(int chan)
        {
            return "";
        }

        public virtual float GetOffset(int mode, int chan)
        {
            return 0;
        }

        public float GetGain(int chan)
        {
            // Returns -1 for an index outside Chans, including any index when Chans is empty;
            // otherwise returns that channel's scale factor.
            if (chan < 0 || Chans.Count <= 0 || chan > (Chans.Count - 1))
                return -1f;
            return Chans[chan].scaleFactor;
        }
        public virtual float GetGain(int mode, int chan, bool d0, bool d1, bool d2)
        {
            // The digital-line overload defaults to unity gain, while the mode and channel
            // overloads below default to 0.
            return 1f;
        }

        public virtual int GetDigitalOutputBySensor(int currentMode)
        {
            return 0;
        }

        public virtual float GetGain(int mode, int chan)
        {
            return 0;
        }

        public virtual float GetGain(int mode, int chan, int type)
        {
            return 0;
        }

        public virtual void UpdateInputChanSampleRate(InputBlockChannel iChan)
        {
            return;
        }

        public virtual bool CheckChannelAllocation(
            DFChannelList chans,
            InputBlockChannel chan)
        {
            // The base accepts any channel allocation.
            return true;
        }



        public IEnumerable<DBCalibrationItem> AllowedCalibrations()
        {
            // Lazy: the database collection is walked each time the result is enumerated. A
            // calibration matches only when its SensorClass equals this object's runtime full type
            // name, so a subclass does not see its base class's calibrations.
            foreach (DBCalibrationItem lItem in DB.Get().CalibrationCollection)
            {
                if (lItem.SensorClass.Equals(GetType().FullName))
                {
                    yield return lItem;
                }
            }
        }


        protected double? DefaultYMin
        {
            get
            {
                return mDefaultYMin;
            }
            set
            {
                mDefaultYMin = value;
            }
        }

        protected double? DefaultYMax
        {
            get
            {
                return mDefaultYMax;
            }
            set
            {
                mDefaultYMax = value;
            }
        }

        public DoubleList DefaultYMinList
        {
            get
            {
                return mDefaultYMinList;
            }
            set
            {
                mDefaultYMinList = value;
            }
        }

        public DoubleList DefaultYMaxList
        {
            get
            {
                return mDefaultYMaxList;
            }
            set
            {
                mDefaultYMaxList = value;
            }
        }

        public void SetDefaultYRange(
            double min,
            double max,
            ChannelBase chan)
        {
            // On first use, the min and max lists are built with one entry per owned descriptor,
            // taken from GetDefaultYRange when it succeeds and from -5 or 5 otherwise. Only the
            // entry at this channel's index is then overwritten.
            int chanIndex = OwnedCDPDs.FindIndexGivenChan(chan);
            double lMin, lMax;
            if (DefaultYMinList == null)
            {
                DoubleList lMinList = new DoubleList();

                foreach (CDPDescription lCDPD in OwnedCDPDs)
                {
                    if (GetDefaultYRange(out lMin, out lMax, chanIndex, true))
                    {
                        lMinList.Add(lMin);
                    }
                    else
                    {
                        lMinList.Add(-5.0);
                    }
                }
                DefaultYMinList = lMinList;
            }

            if (DefaultYMaxList == null)
            {
                DoubleList lMaxList = new DoubleList();
                foreach (CDPDescription lCDPD in OwnedCDPDs)
                {
                    if (GetDefaultYRange(out lMin, out lMax, chanIndex, true))
                    {
                        lMaxList.Add(lMax);
                    }
                    else
                    {
                        lMaxList.Add(5.0);
                    }
                }
                DefaultYMaxList = lMaxList;
            }

            DefaultYMinList[chanIndex] = min;
            DefaultYMaxList[chanIndex] = max;
        }
        public virtual bool GetDefaultYRange(
            out double min,
            out double max,
            int index,
            bool reset)
        {
            // The base has no default range: both outputs are -1, and false tells callers to use
            // their own defaults.
            min = -1.0;
            max = -1.0;

            return false;
        }


        public virtual bool GetChannelNameByIndex(
            out string name,
            out string units,
            int index,
            int sensNum)
        {
            name = "";
            units = "";


            // Index 0 is the EMG channel in volts, and indices 1 to 3 are accelerometer X, Y and Z
            // in g. Any other index leaves both strings empty, yet true is still returned.
            switch (index)
            {
                case 0:
                    name = SensorTrignoUtilities.FormatStringForChannelName
                     ("EMG",
                     "",
                      sensNum,
                      false);
                    units = "Volts";
                    break;
                case 1:
                    name = SensorTrignoUtilities.FormatStringForChannelName
                      ("Acc",
                       "X",
                       sensNum,
                       false);
                    units = "g";
                    break;
                case 2:
                    name = SensorTrignoUtilities.FormatStringForChannelName
                      ("Acc",
                       "Y",
                       sensNum,
                       false);
                    units = "g";
                    break;
                case 3:
                    name = SensorTrignoUtilities.FormatStringForChannelName
                      ("Acc",
                       "Z",
                       sensNum,
                       false);
                    units = "g";
                    break;
            }

            return true;
        }

        public virtual bool UpdateChannelNames()
        {

            // User-defined sensors keep their names, and the method returns false at once.
            if (this is SensorUserDefined)
                return false;


            bool labelAdded = false;
            List<CDPDescription> list = new List<CDPDescription>();
            string name;

            // The first pass labels every descriptor with the hardware channel modulo 25, then its
            // block: hardware channel 27 becomes "CHAN 2.1" and 25 becomes "CHAN 0.0". Chans is
            // indexed by each descriptor's position, so it must hold at least as many entries as
            // OwnedCDPDs.
            foreach (CDPDescription lCDPD in OwnedCDPDs)
            {
                InputBlockChannel lIChan = lCDPD.IChan;
                lCDPD.Name = name = lCDPD.ChanName = "CHAN "
                       + (lCDPD.IChan.HardwareChannel % 25) + "." + ((lCDPD.IChan.HardwareChannel - 1) / 25);
                lIChan.Name = name;

                if (Chans[OwnedCDPDs.IndexOf(lCDPD)].Active)
                {
                    list.Add(lCDPD);
                }
            }

            // Inactive descriptors are dropped here: the list is rebuilt from the active ones
            // only, in their old order.
            OwnedCDPDs.Clear();

            int chanIdx = 0;

            // For sensors with this name, and the accelerometer-only Trigno sensor, naming starts
            // at index 1, which skips the EMG name and starts at Acc X.
            if (this.Name.Contains("Personal Monitor ACC") || this is SensorTrignoAcc) // weird case, first index is odd
            {
                chanIdx = 1;
            }

            // Each kept descriptor takes the name and units for the next index in turn, with
            // Number as the sensor number. Two active channels starting at index 1 become Acc X
            // and Acc Y.
            foreach (CDPDescription lCDPD in list)
            {
                string units = "";
                string chanName = "";
                GetChannelNameByIndex(out chanName, out units, chanIdx++, (int)this.Number);
                InputBlockChannel lIChan = lCDPD.IChan;
                lCDPD.Name = name = lCDPD.ChanName = chanName;
                lIChan.Name = name;
                lCDPD.IChan.Unit = units;
                OwnedCDPDs.Add(lCDPD);
            }

            // Returns false in every case.
            return labelAdded;
        }

        public virtual void VoltageToSensor(
            float[] inVoltageArr,
            ChannelBase inChan)
        {
            double lScaleFactor, lOffset;

            // A channel not found among the owned descriptors is treated as index 0.
            int chanIndex = OwnedCDPDs.FindIndexGivenChan(inChan);
            if (chanIndex < 0)
            {
                chanIndex = 0;
            }

            // Without a usable calibration (calibrating, none loaded, no list for this index, or
            // fewer than two points), the whole array is scaled in one pass. Example: default
            // scale 1 and offset 0, on a channel whose origin has gain 1000 and offset 0.002,
            // gives scale 0.001 and offset 0.000002, so 1.5 becomes 0.001502.
            if ((DoingCalibration) || (KnownPositions == null) ||
                (chanIndex >= KnownPositions.Count) || KnownPositions[chanIndex].Count < 2)
            {
                lScaleFactor = mDefaultScale;
                lOffset = mDefaultOffset;

                if (inChan != null && inChan.OriginChannel != null)
                {
                    lScaleFactor /= inChan.OriginChannel.ExternalGain;
                    lOffset += inChan.OriginChannel.ExternalOffset * lScaleFactor;
                }

                FastScaleOffset(inVoltageArr, inVoltageArr.Length, m_bSSESupport, (float)lScaleFactor, (float)lOffset);

                return;
            }

            // With calibration, each sample goes through the scalar overload so that it can fall
            // on its own segment.
            for (int i = 0; i < inVoltageArr.Length; ++i)
            {
                inVoltageArr[i] = (float)VoltageToSensor(inVoltageArr[i], inChan);
            }
        }

        // This is a quick and dirty way of determining the conversion factor from 
        // a Y value (in sensor units) to a Y value (in volts).
        public void GetCalibrationFactor(
            double inValue,
            int chanIndex,
            out double scale,
            out double offset)
        {
            // Gives the slope and intercept of the calibration line at inValue, a voltage; a
            // negative index is treated as channel 0.
            if (chanIndex < 0)
            {
                chanIndex = 0;
            }

            // +++ EW-2996 calibration voodoo for sensors passed around by non-const 
            if (this is SensorTrignoGoniometerAdapter || this is SensorTrignoBtGoniometerAdapter)
            {
                // For goniometer adapters, index 3 reads the calibration of index 1.
                if (chanIndex == 3)
                {
                    chanIndex = 1;
                }
            }

            if ((DoingCalibration) || (KnownPositions == null) ||
                (chanIndex >= KnownPositions.Count) || KnownPositions[chanIndex].Count < 2)
            {
                scale = mDefaultScale;
                offset = mDefaultOffset;
                return;
            }

            {
                // Segments are searched from the first pair of points, and j advances while
                // inValue lies past the segment's upper voltage and a further segment exists.
                // Values below the first point therefore use the first segment, and values above
                // the last use the last. With points (0 V, 0), (1 V, 10) and (2 V, 30), an inValue
                // of 1.5 selects the second segment.
                int count = KnownPositions[chanIndex].Count;
                int j = 0;

                PointF p0, p1;
                do
                {
                    p0 = new PointF(KnownPositions[chanIndex][j].Voltage, KnownPositions[chanIndex][j].SensorValue);
                    p1 = new PointF(KnownPositions[chanIndex][j + 1].Voltage, KnownPositions[chanIndex][j + 1].SensorValue);
                    ++j;
                } while ((inValue > p1.X) && (j < count - 1));

                // The intercept is taken through the segment's upper point: for the example, scale
                // 20 and offset 30 - 20 × 2 = -10, so 1.5 V maps to 20.
                scale = (p1.Y - p0.Y) / (p1.X - p0.X);
                offset = p1.Y - scale * p1.X;
            }
        }

        // Take a given number of volts, determine what this tells us about sensed position
        public virtual double VoltageToSensor(
            double inVoltage,
            ChannelBase inChan)
        {
            // Converts one voltage using the default line or the calibration segment containing
            // it, then adds the origin channel's external offset times the slope.
            double lScaleFactor, lOffset;

            int chanIndex = OwnedCDPDs.FindIndexGivenChan(inChan);
            if (chanIndex < 0)
            {
                chanIndex = 0;
            }

            if ((DoingCalibration) || (KnownPositions == null) ||
                (chanIndex >= KnownPositions.Count) || KnownPositions[chanIndex].Count < 2)
            {
                lScaleFactor = mDefaultScale;
                lOffset = mDefaultOffset;
            }
            else
            {
                int count = KnownPositions[chanIndex].Count;
                double voltage = inVoltage;

                // The shifted voltage is used only to choose the segment.
                if (inChan != null && inChan.OriginChannel != null)
                {
                    voltage = voltage / 1.0 + inChan.OriginChannel.ExternalOffset;
                }

                int j = 0;

                PointF p0, p1;
                do
                {
                    p0 = new PointF(KnownPositions[chanIndex][j].Voltage, KnownPositions[chanIndex][j].SensorValue);
                    p1 = new PointF(KnownPositions[chanIndex][j + 1].Voltage, KnownPositions[chanIndex][j + 1].SensorValue);
                    ++j;
                } while ((voltage > p1.X) && (j < count - 1));

                lScaleFactor = (p1.Y - p0.Y) / (p1.X - p0.X);
                // The intercept is taken through the lower point, which gives the same line: for
                // the example points and 1.23456 V, slope 20 and offset 10 - 20 = -10.
                lOffset = p0.Y - lScaleFactor * p0.X;
            }

            if (inChan != null && inChan.OriginChannel != null)
            {
                lScaleFactor /= 1.0;
                lOffset += inChan.OriginChannel.ExternalOffset * lScaleFactor;
            }

            // The input is first rounded to four decimals: 1.23456 becomes 1.2346, giving 1.2346 ×
            // 20 - 10 = 14.692 with the example segment and no origin channel.
            return (Math.Round(inVoltage, 4)) * lScaleFactor + lOffset;
        }

        public virtual double SensorToVoltage(
            double inSensorValue,
            ChannelBase inChan)
        {
            // Inverse of VoltageToSensor: finds the segment by sensor value and solves its line
            // for the voltage.
            double lScaleFactor, lOffset;
            int j = 0;
            PointF p0, p1;

            int chanIndex = OwnedCDPDs.FindIndexGivenChan(inChan);
            if (chanIndex < 0)
            {
                chanIndex = 0;
            }

            if ((DoingCalibration) || (KnownPositions == null) ||
                (chanIndex >= KnownPositions.Count) || KnownPositions[chanIndex].Count < 2)
            {
                lScaleFactor = mDefaultScale;
                lOffset = mDefaultOffset;
            }
            else
            {
                int count = KnownPositions[chanIndex].Count;
                do
                {
                    p0 = new PointF(KnownPositions[chanIndex][j].Voltage, KnownPositions[chanIndex][j].SensorValue);
                    p1 = new PointF(KnownPositions[chanIndex][j + 1].Voltage, KnownPositions[chanIndex][j + 1].SensorValue);
                    // The search compares against each segment's upper sensor value, so sensor
                    // values must rise along with voltage. With the example points, 20 passes (1
                    // V, 10), stops at (2 V, 30), and gives (20 + 10) / 20 = 1.5 V.
                    ++j;
                } while ((inSensorValue > p1.Y) && (j < count - 1));

                lScaleFactor = (p1.Y - p0.Y) / (p1.X - p0.X);
                lOffset = p1.Y - lScaleFactor * p1.X;

                // A segment with almost no voltage span gets a fixed slope of one million, so the
                // division at the end stays finite.
                if (Math.Abs(p1.X - p0.X) <= kMinVoltageDifference)
                {
                    lScaleFactor = 1000000;
                    lOffset = p1.Y - lScaleFactor * p1.X;
                }
            }

            if (inChan != null && inChan.OriginChannel != null)
            {
                lScaleFactor /= 1.0;
                // The external offset is multiplied by the scale, as in the forward conversion.
                lOffset += inChan.OriginChannel.ExternalOffset * lScaleFactor;
            }

            return ((inSensorValue - lOffset) / lScaleFactor);
        }

        public static string VerifyCalibratedPositions(
            List<KnownPositionList> inToVerify)
        {
            // Checks each channel's points pairwise in order and returns the message for the first
            // problem found, or null when every list passes; a list with fewer than two points
            // passes. Spacing is tested before ordering, so voltages 1.0 then 0.9999995 give the
            // spacing message, while 1.0 then 0.5 give the ordering one.
            for (int chanIdx = 0; chanIdx < inToVerify.Count; ++chanIdx)
            {
                for (int i = 0; i < inToVerify[chanIdx].Count - 1; i++)
                {
                    PointF p0 = new PointF(inToVerify[chanIdx][i].Voltage, inToVerify[chanIdx][i].SensorValue);
                    PointF p1 = new PointF(inToVerify[chanIdx][i + 1].Voltage, inToVerify[chanIdx][i + 1].SensorValue);

                    if (Math.Abs(p1.X - p0.X) < kMinVoltageDifference)
                    {
                        return "The difference between known position voltages is too small; re-calibrate";
                    }
                    else if (p1.X < p0.X)
                    {
                        return "Known positions are out of order.";
                    }
                }
            }
            return null;
        }

        public bool SameUserAssignedNameAs(
            SensorBase other)
        {
            // String.Equals here is ordinal and case-sensitive, and other must not be null.
            return UserAssignedName.Equals(other.UserAssignedName);
        }

        public virtual int TemplateID
        {
            get
            {
                // Starts at -1 from mTemplateIndex.
                return mTemplateIndex;
            }
            set
            {
                mTemplateIndex = value;
            }
        }
        #endregion
    } // class Sensor
}

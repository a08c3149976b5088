/*
 * Tracks which of an owner block's input channels belong to one acquisition subsystem, hands them
 * out to sensors, and buffers acquired samples so cache reads can be served later.
 * InputSubsystemBase finds its channels by scanning the owner block's InternalChannelList for
 * channels whose OwnerSubsystem is itself, so allocation state lives on the channels, not in the
 * subsystem. AnalogInputSubsystemBase adds per-channel buffering: StartSS builds the buffers and
 * the configured channel list, HandleInputBufferDone appends each arriving batch and announces its
 * time range, and ReadData copies overlapping spans into a CacheEntry. InputChannelDataSource runs
 * those reads on the thread pool when the cache asks for data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using SQ;

using Utilities;

using DF;
using DF.Properties;
using DF.SignalCache;

namespace DF
{
    /// <summary>
    /// A plain list of subsystems with a separate lock object, so callers that share the list can
    /// lock on SyncRoot rather than on the list itself.
    /// </summary>
    public class InputSubsystemList : List<InputSubsystemBase>
    {
        public object SyncRoot;

        public InputSubsystemList()
        {
            SyncRoot = new object();
        }

        public delegate bool Predicate(InputSubsystemBase inputValue);

        /// <summary>
        /// Lazy filter: the predicate runs on each element only as the caller enumerates, so
        /// changing the list while the result is still being consumed affects what is yielded.
        /// </summary>
        public IEnumerable<InputSubsystemBase> Filter(Predicate condition)
        {
            foreach (var i in this)
            {
                if (condition(i))
                {
                    yield return i;
                }
            }
        }

    }

    public class InputSubsystemBase : IParameterizedBlock
    {
        /// <summary>
        /// Sixteen flags, one per row of SlotPairs; this class only declares them and never reads
        /// them.
        /// </summary>
        public bool[] ChannelConfigType = {
                                              true, true, true, true, true, true, true, true, true, true, true, true,
                                              true, true, true,
                                              true
                                          };

        /// <summary>
        /// Sixteen rows by four columns, read only through GetParentSlot: the row is a zero-based
        /// sensor number and the column is the slot count minus one. Entries of -1 appear only in
        /// the third column of the last four rows.
        /// </summary>
        public int[,] SlotPairs = {
                                      {0, 0, 0, 0},
                                      {1, 1, 1, 1},
                                      {2, 2, 2, 2},
                                      {3, 3, 3, 3},
                                      {4, 0, 0, 0},
                                      {5, 1, 1, 1},
                                      {6, 2, 2, 2},
                                      {7, 3, 3, 3},
                                      {8, 8, 0, 0},
                                      {9, 9, 1, 1},
                                      {10, 10, 2, 2},
                                      {11, 11, 3, 3},
                                      {12, 8, -1, 0},
                                      {13, 9, -1, 1},
                                      {14, 10, -1, 2},
                                      {15, 11, -1, 3},
                                  };

        private string mName;
        protected string mDeviceName;
        private string mDescription;
        private Bitmap mIcon;
        private Bitmap mSmallIcon;
        private EDFChannelDataType mChannelType;
        private EInputSubsystemType mSubsystemType;
        protected DFBlockBase mOwnerBlock;
        protected int mNumAvailableChannels;
        protected int mNumStandardChannels;
        protected int mNumVirtualChannels;
        /// <summary>
        /// Start, current and stop times default to sample 0, 0 and 5000 until a caller sets them.
        /// </summary>
        protected SampleTime mStartTime = new SampleTime(0);
        protected SampleTime mCurrentTime = new SampleTime(0);
        protected SampleTime mStopTime = new SampleTime(5000);
        protected double mPerChannelSampleRate;
        private bool mHasChannelsAllocated;
        private IStartTriggerProvider mStartTriggerProvider;
        private IStopTriggerProvider mStopTriggerProvider;

        /// <summary>
        /// Starts at -1, so a subsystem reports no template until TemplateID is assigned.
        /// </summary>
        private int mTemplateIndex = -1;
        private bool m_bInRefresh;

        protected object mDeserializedParameters;

        /// <summary>
        /// The owner block must be stored before the loop, because MyChannels reads
        /// OwnerBlock.InternalChannelList; swapping the two would dereference a null owner. Every
        /// channel already owned by this subsystem starts unallocated, and the icon defaults to a
        /// blank 64 by 64 bitmap.
        /// </summary>
        public InputSubsystemBase(EDFChannelDataType inChannelType, DFBlockBase inOwnerBlock)
        {
            this.ChannelType = inChannelType;
            this.mOwnerBlock = inOwnerBlock;
            mIcon = new Bitmap(64, 64);

            foreach (InputBlockChannel ibc in this.MyChannels())
            {
                ibc.Allocated = false;
            }
        }

        #region Public Properties

        public string Name { get { return mName; } set { mName = value; } }
        public string DeviceName { get { return mDeviceName; } set { mDeviceName = value; } }
        public string Description { get { return mDescription; } set { mDescription = value; } }

        public Bitmap Icon { get { return mIcon; } set { mIcon = value; } }

        /// <summary>
        /// When no small icon was set, each read scales Icon down to 32 by 32 into a new Bitmap, so
        /// repeated reads do not return the same object.
        /// </summary>
        public Bitmap SmallIcon {
            get
            {
                if (mSmallIcon != null)
                {
                    return mSmallIcon;
                }
                else
                {
                    return new Bitmap(Icon, new Size(32, 32));
                }
            }
            set { mSmallIcon = value; }
        }

        public EDFChannelDataType ChannelType { get { return mChannelType; } set { mChannelType = value; } }
        public EInputSubsystemType SubsystemType { get { return mSubsystemType; } set { mSubsystemType = value; } }

        public DFBlockBase OwnerBlock { get { return mOwnerBlock; } set { mOwnerBlock = value; } }

        public int NumAvailableChannels { get { return mNumAvailableChannels; } set { mNumAvailableChannels = value; } }
        public int NumStandardChannels { get { return mNumStandardChannels; } set { mNumStandardChannels = value; } }
        public int NumVirtualChannels { get { return mNumVirtualChannels; } set { mNumVirtualChannels = value; } }

        public SampleTime StartTime { get { return mStartTime; } set { mStartTime = value; } }
        public SampleTime CurrentTime { get { return mCurrentTime; } set { mCurrentTime = value; } }
        public SampleTime StopTime { get { return mStopTime; } set { mStopTime = value; } }

        public double PerChannelSampleRate { get { return mPerChannelSampleRate; } set { mPerChannelSampleRate = value; } }

        public bool HasChannelsAllocated { get { return mHasChannelsAllocated; } set { mHasChannelsAllocated = value; } }

        public IStartTriggerProvider StartTriggerProvider
        {
            get { return mStartTriggerProvider; }
            set { mStartTriggerProvider = value; }
        }

        public IStopTriggerProvider StopTriggerProvider
        {
            get { return mStopTriggerProvider; }
            set { mStopTriggerProvider = value; }
        }

        #endregion
        #region Public read only properties

        /// <summary>
        /// Base defaults: -1 for the rate, no smart-sensor support, and null for the connected
        /// sensor types; subclasses override these.
        /// </summary>
        public virtual double MaximumSamplingRate
        {
            get { return -1; }
        }

        public virtual bool SupportsSmartSensors
        {
            get { return false; }
        }

        public virtual Tuple<Type, Object>[] ConnectedSensorType
        {
            get { return null; }
        }
        #endregion

        public bool InRefresh { get { return m_bInRefresh; } set { m_bInRefresh = value; } }

        #region Channel Management

        /// <summary>
        /// Walks the whole owner block channel list on every call and yields the channels this
        /// subsystem owns, in list order. IsSubsystem casts each entry to InputBlockChannel, so the
        /// block list must hold only input channels.
        /// </summary>
        public IEnumerable<InputBlockChannel> MyChannels()
        {
            DFChannelList chanlist = OwnerBlock.InternalChannelList;

            foreach (ChannelBase chan in chanlist)
            {
                if (IsSubsystem(chan))
                {
                    yield return (InputBlockChannel)chan;
                }
            }
            yield break;
        }

        /// <summary>
        /// Counts by enumerating MyChannels each time, so the cost grows with the size of the owner
        /// block's channel list.
        /// </summary>
        public int MyChannelsCount
        {
            get
            {
                int result = 0;

                foreach (InputBlockChannel ibc in MyChannels())
                {
                    result++;
                }
                return result;
            }
        }

        private bool IsSubsystem(ChannelBase channel)
        {
            return ((InputBlockChannel)channel).OwnerSubsystem == this;
        }

        /// <summary>
        /// Same scan as MyChannels, but keeps only channels whose Configured flag is also set.
        /// </summary>
        public IEnumerable<InputBlockChannel> MyConfiguredChannels()
        {
            DFChannelList chanlist = OwnerBlock.InternalChannelList;

            foreach (ChannelBase chan in chanlist)
            {
                if (IsSubsystemAndConfigured(chan))
                {
                    yield return (InputBlockChannel)chan;
                }
            }
            yield break;
        }

        private bool IsSubsystemAndConfigured(ChannelBase channel)
        {
            InputBlockChannel chan = (InputBlockChannel)channel;
            return chan.OwnerSubsystem == this && chan.Configured;
        }

        /// <summary>
        /// Counts configured channels by a fresh scan on each read. The analog subclass sizes its
        /// buffers by this value and loops over it, so it must not change between StartSS and the
        /// end of acquisition.
        /// </summary>
        public int NumberOfChannels
        {
            get
            {
                var result = 0;

                foreach (InputBlockChannel ibc in MyConfiguredChannels())
                {
                    result++;
                }

                return result;
            }
        }

        /// <summary>
        /// Looks up the table by zero-based sensor number and one-based slot count:
        /// GetParentSlot(12, 2) reads SlotPairs[12, 1] and returns 8, while GetParentSlot(12, 3)
        /// returns -1. A sensor number above 15 or a slot count outside 1 to 4 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetParentSlot(int sensorNumber, int slotCount)
        {
            return SlotPairs[sensorNumber, slotCount - 1];
        }

        /// <summary>
        /// For a sensor with Number n, picks every other zero-based slot i whose parent slot is n -
        /// 1 and marks the first channel of that slot's 25-channel block allocated. Example: a
        /// sensor numbered 9 with SlotCount 2 looks for parent slot 8, which rows 12 and also 8
        /// give; row 8 is skipped as the sensor's own slot, so the result is [12] and cols[300] is
        /// marked. The fixed stride needs at least 16 times 25 channels owned by this subsystem.
        /// </summary>
        public virtual List<int> AllocChannelsForMultiSlot(SensorBase forSensor)
        {
            var result = new List<int>();

            var cols = MyChannels().ToList();

            for (int i = 0; i < 16; i++)
            {
                if (i != forSensor.Number - 1 &&
                    GetParentSlot(i, forSensor.SlotCount) == forSensor.Number - 1)
                {
                    result.Add(i);

                    if (!cols[i * 25].Allocated)
                    {
                        cols[i * 25].Allocated = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the same companion slots as AllocChannelsForMultiSlot but clears all 25 channels
        /// of each slot's block, not just the first. The returned list is created and returned
        /// without entries being added.
        /// </summary>
        public virtual List<int> DeallocChannelsForMultiSlot(SensorBase forSensor)
        {
            var result = new List<int>();

            var cols = MyChannels().ToList();

            for (int i = 0; i < 16; i++)
            {
                if (i != forSensor.Number - 1 &&
                    GetParentSlot(i, forSensor.SlotCount) == forSensor.Number - 1)
                {
                    for (int j = i * 25; j < ((i + 1) * 25); j++)
                    {
                        cols[j].Allocated = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tries to give inCount channels to the sensor, taking only unallocated channels at or
        /// above inStartingChannel that the sensor accepts through CheckChannelAllocation, which
        /// also sees the channels picked so far. Each accepted channel gets the sensor's external
        /// gain and sample rate before being marked allocated. The result can hold fewer than
        /// inCount channels, and HasChannelsAllocated is set true even when none are found.
        /// </summary>
        public virtual DFChannelList AllocChannels(int inCount, int inStartingChannel, SensorBase forSensor)
        {
            var result = new DFChannelList();
            int resultCount = inCount;

            HasChannelsAllocated = true;

            bool TrignoSensors = false;
            // The wireless base; the PM base has 4 channels per pod.
            if (this.DeviceName != null && DeviceName.Contains("Trigno") && !(this is TpmAInSS))
            {
                TrignoSensors = true;
            }

            if (!TrignoSensors)
            {
                // Flat scan: the first acceptable channels in owner-list order are taken until
                // resultCount reaches zero.
                foreach (var chan in MyChannels())
                {
                    if (resultCount > 0 && !chan.Allocated && chan.HardwareChannel >= inStartingChannel)
                    {
                        if (forSensor.CheckChannelAllocation(result, chan))
                        {
                            forSensor.UpdateInputChanExternalGain(chan);
                            forSensor.UpdateInputChanSampleRate(chan);

                            chan.Allocated = true;
                            result.Add(chan);
                            resultCount--;
                        }
                    }
                }
            }
            else
            {
                // Channels are treated as consecutive 25-wide groups in owner-list order; any
                // leftover channels past the last whole group are never considered.
                InputBlockChannel[] cols = MyChannels().ToArray();                

                var sensorGroups = cols.Count()/25;//Each TrignoPoD has 25 channels. DeviceGroup0: TrignoPod1, DeviceGroup1: TrignoPod2, etc.  

                for (var i = 0; i < sensorGroups; i++)
                {
                    var isAvailable = false;
                    // A group whose first channel is already allocated is treated as taken and
                    // skipped whole, even if its later channels are free. Within a free group the
                    // same per-channel checks as the flat scan apply, and the scan can continue
                    // into later groups while resultCount stays above zero.
                    if (!cols[i*25].Allocated)
                    {
                        isAvailable = true;
                    }
                    if (isAvailable)
                    {
                        for (int j = i * 25; j < (i * 25) + 25; j++)
                        {
                            if (resultCount > 0 && !cols[j].Allocated && cols[j].HardwareChannel >= inStartingChannel)
                            {
                                if (forSensor.CheckChannelAllocation(result, cols[j]))
                                {
                                    forSensor.UpdateInputChanExternalGain(cols[j]);
                                    forSensor.UpdateInputChanSampleRate(cols[j]);

                                    cols[j].Allocated = true;
                                    result.Add(cols[j]);
                                    resultCount--;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clears one channel, then recomputes HasChannelsAllocated from a full count so the flag
        /// stays true while any other owned channel is still allocated.
        /// </summary>
        public void DeallocChannel(InputBlockChannel inChan)
        {
            inChan.Allocated = false;

            int nChan = CountMyAllocatedChannels();

            if (nChan > 0)
            {
                this.HasChannelsAllocated = true;
            }
            else
            {
                this.HasChannelsAllocated = false;
            }
        }

        /// <summary>
        /// Mirror of DeallocChannel; after marking the channel the recount always finds at least
        /// one allocated channel if the channel is owned by this subsystem.
        /// </summary>
        public void SetChannelAllocated(InputBlockChannel inChan)
        {
            inChan.Allocated = true;

            int nChan = CountMyAllocatedChannels();

            if (nChan > 0)
            {
                this.HasChannelsAllocated = true;
            }
            else
            {
                this.HasChannelsAllocated = false;
            }
        }

        public int CountMyAllocatedChannels()
        {
            int nChan = 0;

            foreach (InputBlockChannel ibc in MyChannels())
            {
                if (ibc.Allocated)
                {
                    nChan++;
                }
            }

            return nChan;
        }

        /// <summary>
        /// Clears every owned channel and the summary flag directly, without a recount.
        /// </summary>
        public void DeallocateAllChannels()
        {
            foreach (InputBlockChannel ibc in this.MyChannels())
            {
                ibc.Allocated = false;
            }

            this.HasChannelsAllocated = false;//should be, but make sure
        }

        /// <summary>
        /// Returns the position of the channel in the whole owner block list, counting channels of
        /// other subsystems too, or -1 when the exact reference is absent. Example: a channel third
        /// in the list returns 2.
        /// </summary>
        public int GetChannelIndex(ChannelBase channel)
        {
            int result = 0;
            bool found = false;

            foreach (ChannelBase chan in OwnerBlock.InternalChannelList)
            {
                if (channel == chan)
                {
                    found = true;
                    break;
                }
                result++;
            }

            if (!found)
            {
                result = -1;
            }

            return result;
        }

        #endregion


        #region Virtual methods

        /// <summary>
        /// Base one-time initialisation just performs a reset; subclasses that override it decide
        /// whether ResetSS still runs.
        /// </summary>
        public virtual void OneTimeInitSS()
        {
            ResetSS();
        }

        public virtual void AllocResources()
        {
        }

        public virtual void ReleaseResources()
        {
        }

        public virtual void ConfigChannelsAndCDS()
        {
        }

        public virtual void MakeChannelDataSources()
        {
        }

        /// <summary>
        /// Detaches every owned channel's local data source from its listeners and drops it from
        /// the block's data source list. The cast applies to every channel in the block, not only
        /// owned ones.
        /// </summary>
        public virtual void UnhookFromCDSs()
        {
            foreach (InputBlockChannel chan in this.OwnerBlock.InternalChannelList)
            {
                if (chan.OwnerSubsystem == this)
                {
                    ChannelDataSource cds = chan.LocalChannelDataSource;
                    cds.ClearAllListeners();
                    OwnerBlock.InternalCDSList.Remove(cds);
                }
            }
        }

        /// <summary>
        /// Collects matching channels first and removes them afterwards, so the list being
        /// enumerated is not modified during the enumeration.
        /// </summary>
        public virtual void ClearSSChannels()
        {
            var chanList = new DFChannelList();
            foreach (ChannelBase chan in OwnerBlock.InternalChannelList)
            {
                if (((InputBlockChannel)chan).OwnerSubsystem == this)
                {
                    chanList.Add(chan);
                }
            }

            foreach (ChannelBase i in chanList)
            {
                OwnerBlock.InternalChannelList.Remove(i);
            }
        }

        public virtual void PreStartSS()
        {
        }

        /// <summary>
        /// Runs the optional start trigger setup, then the optional stop trigger setup, each
        /// reporting an alert by name when the provider cannot handle this subsystem or fails. Only
        /// a successful start setup sets the controller's WaitingForTrigger flag, and each
        /// successful setup records the provider name on every configured channel. Afterwards every
        /// configured channel gets its requested sample count whether or not triggers worked.
        /// </summary>
        public virtual void PopulateRunInfo()
        {
            if (StartTriggerProvider != null)
            {
                if (StartTriggerProvider.CanProvideStartTriggerFor(this))
                {
                    if (!StartTriggerProvider.SetupStartTrigger(this))
                    {
                        Sysout.Get()
                              .DisplayUserMessage(EMessageSeverity.Alert,
                                                  StartTriggerProvider.StartTriggerProviderName() +
                                                  " failed to setup start trigger on " + Name);
                    }
                    else
                    {
                        DFController.Get().WaitingForTrigger = true;
                        foreach (InputBlockChannel ibc in this.MyConfiguredChannels())
                        {
                            ibc.StartTriggerSource = StartTriggerProvider.StartTriggerProviderName();
                        }
                    }
                }
                else
                {
                    Sysout.Get()
                          .DisplayUserMessage(EMessageSeverity.Alert,
                                              StartTriggerProvider.StartTriggerProviderName() +
                                              " cannot setup start trigger on " + Name);
                }
            }

            if (StopTriggerProvider != null)
            {
                if (StopTriggerProvider.CanProvideStopTriggerFor(this))
                {
                    if (!StopTriggerProvider.SetupStopTrigger(this))
                    {
                        Sysout.Get()
                              .DisplayUserMessage(EMessageSeverity.Alert,
                                                  StopTriggerProvider.StopTriggerProviderName() +
                                                  " failed to setup stop trigger on " + Name);
                    }
                    else
                    {
                        foreach (InputBlockChannel ibc in this.MyConfiguredChannels())
                        {
                            ibc.StopTriggerSource = StopTriggerProvider.StopTriggerProviderName();
                        }
                    }
                }
                else
                {
                    Sysout.Get()
                          .DisplayUserMessage(EMessageSeverity.Alert,
                                              StopTriggerProvider.StopTriggerProviderName() +
                                              " cannot setup stop trigger on " + Name);
                }
            }
            // The count is rate times play duration, truncated by the cast: a rate of 2000 with a
            // duration of 2.5 requests 5000 samples.
            foreach (InputBlockChannel ibc in this.MyConfiguredChannels())
            {
                ibc.RequestedNumberOfSamples = (long)(ibc.RequestedPerChannelSampleRate *
                                                      DFController.Get().RequestPlayDuration);
            }
        }

        public virtual void StartSS()
        {
        }

        public virtual void StopSS()
        {
        }

        public virtual void CancelSS()
        {
        }

        public virtual void ResetSS()
        {
        }

        #endregion

        /// <summary>
        /// Serializes whatever GetParameters returns; the base returns an empty ObjectList, so
        /// subclasses supply their own content by overriding GetParameters and SetParameters as a
        /// pair.
        /// </summary>
        public virtual byte[] SerializeParameters()
        {
            return Utilities.Utilities.SerializeOneObject(GetParameters());
        }

        /// <summary>
        /// Keeps the deserialized object in mDeserializedParameters so subclasses can read it after
        /// SetParameters has run.
        /// </summary>
        public virtual void DeserializeParameters(byte[] inFromThisStream)
        {
            mDeserializedParameters = Utilities.Utilities.DeserializeStream(inFromThisStream);
            SetParameters(mDeserializedParameters);
        }

        public virtual ObjectList GetParameters()
        {
            return new ObjectList();
        }

        public virtual void SetParameters(object inTopObj)
        {
        }

        /// <summary>
        /// Compares by deserializing both streams, so byte-level differences that decode to equal
        /// objects count as equal.
        /// </summary>
        public virtual bool ParameterStreamsEqual(byte[] inA, byte[] inB)
        {
            return Utilities.Utilities.CompareStreamsAsObjects(inA, inB);
        }

        public virtual void UpdateUIFromParameters()
        {
        }

        public virtual bool CanDisplayParameters()
        {
            return false;
        }

        public virtual void DisplayParametersUI(IParameterizedBlockUIHost inHost)
        {
        }

        public virtual void DoneDisplayParameters()
        {
        }

        public virtual int TemplateID { get { return mTemplateIndex; } set { mTemplateIndex = value; } }

        /// <summary>
        /// Formats as name, description and subsystem type, for example "Dev1 : Analog in;
        /// SomeType".
        /// </summary>
        public override String ToString()
        {
            return Name + " : " + Description + "; " + SubsystemType;
        }
    }


    /// <summary>
    /// One batch of samples for one channel; Data covers sample times from InTime up to but not
    /// including OutTime, so OutTime minus InTime equals Data.Length.
    /// </summary>
    public class SubsystemDataBuffer
    {
        public float[] Data;
        public int InTime;
        public int OutTime;
    }

    public class AnalogInputSubsystemBase : InputSubsystemBase
    {
        protected EDFInputChannelType mInputChannelType;

        internal Utilities.Logger logger = new Utilities.Logger("SubsystemBase");

        public AnalogInputSubsystemBase(EDFChannelDataType inChannelType, DFBlockBase inOwnerBlock)
            : base(inChannelType, inOwnerBlock)
        {
            this.Icon = Resources.SSAinIcon;
        }

        public virtual EDFInputChannelType InputChannelType { get { return mInputChannelType; } set { mInputChannelType = value; } }
        public virtual bool SupportsSingleEnded { get { return false; } }
        public virtual bool SupportsDifferential { get { return false; } }
        public virtual bool LineState { get { return false; } }
        public virtual bool ClippingState { get { return false; } }

        public virtual bool MotionArtifactState { get { return false; } }
        public virtual double[] SupportedGains { get { return new double[] { 1 }; } }

        /// <summary>
        /// Three arrays indexed by configured-channel position: a lock per channel, the buffered
        /// batches per channel, and the running sample count that becomes the next batch's InTime.
        /// All three are created together by PrepareBufferingForAcquire.
        /// </summary>
        private object[] mIntermediateDataSync;
        private List<SubsystemDataBuffer>[] mIntermediateData;
        private int[] mIntermediateSampleCount;

        /// <summary>
        /// Must run before any data arrives: it sizes the buffers, then fixes ConfiguredChannels,
        /// whose order defines the channel index used by HandleInputBufferDone, ReadData and
        /// FlushStaleBuffers. It then registers each EMG channel of a Trigno-type sensor with the
        /// signal quality dialog and flushes that dialog's processor.
        /// </summary>
        public override void StartSS()
        {
            PrepareBufferingForAcquire();

            DialogSignalQuality dialogSq = LowerAppReadout.Get().DialogSq;
            List<String> sensorNames= new List<string>();
            this.ConfiguredChannels = GetConfiguredChannelList();
            for (int i = 0; i < this.NumberOfChannels; i++)
            {
                string chanDesc = "";
                ChannelBase baseChan = ConfiguredChannels[i];
                // Only the first CDP's sensor is consulted, so a channel is judged by that sensor
                // alone.
                SensorBase chanSensor = baseChan.OwnerCDPs[0].Sensor;
                if (!chanSensor.IsTrignoSensorType())
                {
                    continue;
                }

                // The channel's position within the sensor's owned descriptors selects the
                // matching entry of Chans, whose Type decides whether the channel is EMG.
                int chanIndex = chanSensor.OwnedCDPDs.FindIndexGivenChan(baseChan);

                if (chanSensor.Chans[chanIndex].Type != DF.Trigno.ChannelTypes.EMG)
                {
                    continue;
                }

                InputBlockChannel chan = baseChan.OriginChannel as InputBlockChannel;

                chanDesc = chan.ToString() + " (" + chanSensor.UserAssignedName + ")";

                sensorNames.Add(chanDesc);

                SQ_AnalogInputBlockChannel sqAnalogInputBlockChannel = new SQ_AnalogInputBlockChannel();
                sqAnalogInputBlockChannel.PerChannelSampleRate = chan.PerChannelSampleRate;
                sqAnalogInputBlockChannel.RangeMin = chan.RangeMin;
                sqAnalogInputBlockChannel.RangeMax = chan.RangeMax;
                sqAnalogInputBlockChannel.aibc_chan = chan;
                sqAnalogInputBlockChannel.chan_desc = chan.ToString() + " (" + chanSensor.UserAssignedName + ")";

                dialogSq.AddChan(chanDesc, sqAnalogInputBlockChannel);
            }

            dialogSq.SetupChannelList();
            dialogSq.SqProcessor.Flush();
        }

        /// <summary>
        /// Allocates T2 - T1 floats, e.g. 500 for T1 = 1000 and T2 = 1500, and fills whatever parts
        /// the buffers still hold. The loop finds the buffer index of the requested channel:
        /// chanNum counts configured channels owned by this subsystem, which is every entry of
        /// ConfiguredChannels, so at the break it equals the position of the channel matched either
        /// by source hardware channel or by identity.
        /// </summary>
        public virtual void ReadData(DF.SignalCache.CacheEntry cacheEntry)
        {
            long t1 = cacheEntry.T1;
            long t2 = cacheEntry.T2;

            cacheEntry.Data = new float[t2 - t1];
            cacheEntry.NumSamples = (int)(t2 - t1);

            int chanNum = -1;
            for (int i = 0; i < NumberOfChannels; ++i)
            {
                InputBlockChannel blkChan = this.ConfiguredChannels[i];
                if (blkChan.Configured && blkChan.OwnerSubsystem == this)
                    ++chanNum;
                if ((cacheEntry.Channel.SourceChannel != null && blkChan.HardwareChannel == cacheEntry.Channel.SourceChannel.HardwareChannel && blkChan.OwnerSubsystem == this) ||
                    blkChan == cacheEntry.Channel)
                    break;
            }

            lock (mIntermediateDataSync[chanNum])
            {
                // Buffers are scanned newest first, so recent data is found quickly and the scan
                // stops as soon as the whole span is loaded.
                for (int buffer = mIntermediateData[chanNum].Count - 1; buffer >= 0; --buffer)
                {
                    SubsystemDataBuffer sb = mIntermediateData[chanNum][buffer];
                    int index;
                    int outIndex;
                    int length;

                    // The overlap gives a source index into the buffer, a destination offset into
                    // the entry and a length. Example: a buffer with InTime 1200 and OutTime 1400
                    // against T1 = 1000 and T2 = 1500 copies 200 samples from index 0 to offset
                    // 200 and marks samples 1200 to 1400 loaded.
                    Utilities.Utilities.FindTimeOverlap(sb.InTime, sb.OutTime, cacheEntry.T1, cacheEntry.T2,
                                                        out index, out outIndex, out length);
                    if (length > 0)
                    {
                        Array.Copy(sb.Data, index, cacheEntry.Data, outIndex, length);
                        SampleTime sa = new SampleTime(cacheEntry.T1 + outIndex);
                        SampleTime sz = new SampleTime(sa + length);
                        cacheEntry.DataLoaded.AddLoadedSpan(sa, sz);
                        if (cacheEntry.DataLoaded.IsSpanLoaded(cacheEntry.T1, cacheEntry.T2))
                        {
                            // We're loaded up for this cacheEntry, break out
                            break;
                        }
                    }
                }
            }

            // Only a fully loaded entry clears IoPending and notifies data users synchronously; a
            // partly loaded entry, such as one whose data was already flushed, stays pending with
            // no notification.
            if (cacheEntry.DataLoaded.IsSpanLoaded(cacheEntry.T1, cacheEntry.T2))
            {
                cacheEntry.IoPending = false;
                foreach (var dataUser in cacheEntry.Channel.ChannelDataSource.DataUsers)
                {
                    dataUser.RaiseDataReadySync(cacheEntry);
                }
            }
        }

        protected List<InputBlockChannel> ConfiguredChannels { get; set; }

        /// <summary>
        /// Builds the channel order used for buffer indexes: configured channels of this subsystem,
        /// sorted ascending by HardwareChannel except for DaqMxAInSS, which keeps owner-list order.
        /// The Trigno PM branch changes HardwareChannel on the channel objects themselves before
        /// sorting, so those values persist after this call.
        /// </summary>
        protected List<InputBlockChannel> GetConfiguredChannelList()
        {
            List<InputBlockChannel> chanList = OwnerBlock.InternalChannelList
                .Cast<InputBlockChannel>()
                .Where(iChan => iChan.Configured && iChan.OwnerSubsystem == this)
                .ToList();

            //Setting these here instead of in our templates on Add Device. Will always have the same straight layout.
            if (DeviceName == "Trigno PM")
            {
                foreach (var chan in chanList)
                {
                    if (chan.Name.Contains("TPM Internal ACC X")) { chan.HardwareChannel = 65; }
                    if (chan.Name.Contains("TPM Internal ACC Y")) { chan.HardwareChannel = 66; }
                    if (chan.Name.Contains("TPM Internal ACC Z")) { chan.HardwareChannel = 67; }
                }
            }

            if (!(this is DaqMxAInSS))
            {
                chanList.Sort((InputBlockChannel x, InputBlockChannel y) =>
                {
                    if (x.HardwareChannel < y.HardwareChannel) return -1; if (x.HardwareChannel > y.HardwareChannel) return 1; return 0;
                });
            }
            return chanList;
        }

        /// <summary>
        /// Expects one array per configured channel in ConfiguredChannels order; null or empty
        /// entries are skipped without advancing that channel's sample count. Each batch is stamped
        /// with the channel's running count, so two batches of 100 samples get spans 0 to 100 and
        /// 100 to 200.
        /// </summary>
        protected void HandleInputBufferDone(Single[][] newChannelData)
        {
            for (int i = 0; i < NumberOfChannels; ++i)
            {
                if (newChannelData[i] == null || newChannelData[i].Length == 0)
                    continue;

                ChannelBase chanBase = ConfiguredChannels[i];
                SensorBase sensor = chanBase.OwnerCDPs[0].Sensor;
                if (sensor is SensorEMG || sensor is SensorDecomp || sensor is SensorForce ||
                    sensor is SensorTetheredGoni || sensor is SensorSynthesizedWaveform)
                {
                    // Translate back to volts
                    sensor.VoltageToSensor(newChannelData[i], chanBase);
                }

                SubsystemDataBuffer buffer = new SubsystemDataBuffer();
                buffer.InTime = mIntermediateSampleCount[i];
                buffer.OutTime = buffer.InTime + newChannelData[i].Length;
                buffer.Data = newChannelData[i];

                // The buffer is added under the channel lock because ReadData may be reading the
                // same list from a thread-pool thread.
                lock (mIntermediateDataSync[i])
                {
                    mIntermediateData[i].Add(buffer);
                    mIntermediateSampleCount[i] += buffer.Data.Length;
                }

                DialogSignalQuality dialogSignalQuality = LowerAppReadout.Get().DialogSq;
                // Synthesized waveform sensors are skipped; other EMG channels have their samples
                // fed to the signal quality processor and their motion artifact, line and clipping
                // flags refreshed from it.
                if (!sensor.Name.Contains("Synthesized waveform") && sensor.Chans[sensor.OwnedCDPDs.FindIndexGivenChan(chanBase)].Type == DF.Trigno.ChannelTypes.EMG)
                {
                     SQ_AnalogInputBlockChannel sqAnalogInputBlockChannel = new SQ_AnalogInputBlockChannel();
                    InputBlockChannel analogInputBlockChannel = chanBase.OriginChannel as InputBlockChannel;

                    sqAnalogInputBlockChannel.PerChannelSampleRate = analogInputBlockChannel.PerChannelSampleRate;
                    // The range is divided by the external gain, so a range max of 10 with gain
                    // 1000 becomes 0.01.
                    sqAnalogInputBlockChannel.RangeMax = analogInputBlockChannel.RangeMax / analogInputBlockChannel.ExternalGain;
                    sqAnalogInputBlockChannel.RangeMin = analogInputBlockChannel.RangeMin / analogInputBlockChannel.ExternalGain;
                    sqAnalogInputBlockChannel.aibc_chan = (AnalogInputBlockChannel)chanBase.OriginChannel;
                    sqAnalogInputBlockChannel.chan_desc = analogInputBlockChannel +
                        " (" + sensor.UserAssignedName + ")";

                    dialogSignalQuality.SqProcessor.AppendSamples
                        (sqAnalogInputBlockChannel, newChannelData[i], new SQUtilities.SampleTime(buffer.InTime), new SQUtilities.SampleTime(buffer.OutTime));

                    analogInputBlockChannel.MotionArtifact = dialogSignalQuality.SqProcessor.HasMotionArtifact((AnalogInputBlockChannel)chanBase.OriginChannel);
                    analogInputBlockChannel.LineError = dialogSignalQuality.SqProcessor.HasLineScore((AnalogInputBlockChannel)chanBase.OriginChannel);
                    analogInputBlockChannel.ClippingError = dialogSignalQuality.SqProcessor.HasClipping((AnalogInputBlockChannel)chanBase.OriginChannel);
                }

                // The new time span is announced only after the buffer is stored, so a reader
                // reacting to it can find the data.
                chanBase.LocalChannelDataSource.RaiseTimeAvailable(chanBase, new SampleTime(buffer.InTime), new SampleTime(buffer.OutTime));

            }

            // Stale buffers are pruned once per batch of channels, not once per channel.
            FlushStaleBuffers();
        }

        /// <summary>
        /// Each channel is pruned in parallel under its own lock; iterations touch only their own
        /// index, so they do not contend with each other. A buffer is dropped when the samples
        /// received since its end, divided by the channel's PerChannelSampleRate, exceed 10.0: with
        /// a rate of 2000, a count of 30000 and an OutTime of 8000, 22000 / 2000 = 11 removes it.
        /// </summary>
        protected virtual void FlushStaleBuffers()
        {
            Parallel.For(0, NumberOfChannels, i =>
            {
                InputBlockChannel chan = ConfiguredChannels[i];
                lock (mIntermediateDataSync[i])
                {
                    for (int buffer = 0; buffer < mIntermediateData[i].Count; ++buffer)
                    {
                        if ((mIntermediateSampleCount[i] - mIntermediateData[i][buffer].OutTime) / chan.PerChannelSampleRate > 10.0)
                        {
                            mIntermediateData[i].RemoveAt(buffer);
                            // Stepping back after RemoveAt keeps the loop from skipping the
                            // element that slid into the removed slot.
                            --buffer;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// With no configured channels the arrays are left as they were, so any later buffer access
        /// must also see zero channels. Otherwise every channel starts with an empty buffer list, a
        /// fresh lock and a count of zero, discarding data from an earlier acquisition.
        /// </summary>
        private void PrepareBufferingForAcquire()
        {
            if (NumberOfChannels == 0)
                return;

            mIntermediateData = new List<SubsystemDataBuffer>[NumberOfChannels];
            mIntermediateDataSync = new object[NumberOfChannels];
            mIntermediateSampleCount = new int[NumberOfChannels];
            for (int i = 0; i < NumberOfChannels; ++i)
            {
                mIntermediateData[i] = new List<SubsystemDataBuffer>();
                mIntermediateDataSync[i] = new object();
                mIntermediateSampleCount[i] = 0;
            }
        }

    }

    public class InputChannelDataSource : ChannelDataSource
    {
        private AnalogInputSubsystemBase mOwnerSS;
        private AnalogInputBlockChannel mChannel;

        protected static Utilities.Logger logger;

        public InputChannelDataSource(DFBlockBase ownerBlock)
            : base(ownerBlock)
        {
        }

        public AnalogInputSubsystemBase OwnerSS { get { return mOwnerSS; } set { mOwnerSS = value; } }
        public AnalogInputBlockChannel Channel { get { return mChannel; } set { mChannel = value; } }

        /// <summary>
        /// Marks this source busy, then does nothing more if the entry is no longer pending.
        /// Otherwise it locks the entry, clears its loaded spans and refills them from the
        /// subsystem's buffers, which also notifies users when the span completes.
        /// </summary>
        public void CopyData(CacheEntry ce)
        {
            this.mIoPending = true;
            if (!ce.IoPending)
            {
                return;
            }

            lock (ce)
            {
                ce.DataLoaded.Clear();
                mOwnerSS.ReadData(ce);
            }

            this.mIoPending = false;
        }

        /// <summary>
        /// The read runs on a thread-pool thread, so the caller returns before the entry is filled
        /// and learns of completion through the data users' events.
        /// </summary>
        override protected void InitiateGetData(CacheEntry ce)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                CopyData(ce);
            }
                                         );
        }

        /// <summary>
        /// Lets LoadData2 sort the range into entries to fetch and entries already touched, and
        /// raises DataReady on touched entries for users that have listeners. Any entry still to
        /// fetch means the load is incomplete and false is returned.
        /// </summary>
        public override bool LoadData(ChannelBase inChannel, SampleTime inT1, SampleTime inT2, int inZoom)
        {
            List<CacheEntry> cacheEntries;
            List<CacheEntry> cacheEntriesTouched;

            bool loadComplete = true;

            LoadData2(inChannel, inT1, inT2, inZoom, out cacheEntries, out cacheEntriesTouched, true);
            foreach (var ifc in cacheEntriesTouched)
            {
                foreach (var du in DataUsers)
                {
                    if (du.HasListeners())
                        du.RaiseDataReady(ifc);
                }
            }

            if (cacheEntries.Count > 0)
            {
                // we had a miss - we aren't complete
                loadComplete = false;
            }

            return loadComplete;
        }

        /// <summary>
        /// Finds the entry covering inT1, or returns false with a null entry. A hit bumps the hit
        /// count and takes the next value of the cache manager's shared counter as its LRU number.
        /// The return is true only when the entry ends before inT2, meaning the request runs past
        /// this entry.
        /// </summary>
        public override bool GetData(SampleTime inT1, SampleTime inT2, int inZoomLevel, out CacheEntry cacheEntry)
        {
            CacheEntry ce = FindCacheEntryAtTime(inT1);
            if (ce == null)
            {
                cacheEntry = null;
                return false;
            }

            ce.mHitCount += 1;
            ce.mLRUNumber = OwnerSS.OwnerBlock.CacheManager.mCacheEntryIndex++;

            cacheEntry = ce;

            if (ce.T2 < inT2)
                return true;
            else
                return false;
        }
    }
}

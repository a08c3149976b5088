using DF.SignalCache;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Utilities;

namespace DF.HPFInterface
{
    /// <summary>
    /// Writes one run's acquisition data to the file named by DSN and reads it back, for
    /// acquisition and for opening saved files. One instance holds the state of a single run, and
    /// the Prepare methods reset that state.
    /// </summary>
    public class HPFFileManager : DFFileManager
    {

#region Nested Classes
    /// <summary>
    /// Carries the path (DSN) of the file that WriteIndexAndCloseFile has just closed.
    /// </summary>
    public class HpfFileClosedEventArgs
    {
        public string mFile;
    }

    public delegate void HpfFileClosedEventDelegate(object sender, HpfFileClosedEventArgs e);
    /// <summary>
    /// Raised by WriteIndexAndCloseFile after the index is written and the writer closed, on the
    /// thread that did the closing.
    /// </summary>
    public event HpfFileClosedEventDelegate FileClosedEvent;
#endregion

#region Constructor

    public HPFFileManager(DFStorageManager inStm, EMMFileType inFileType) : base(inStm, inFileType)
    {
    }
#endregion

#region Private Data

    /// <summary>
    /// Reads and writes share one file. Writes go through hpfWriter on mUnbufferedFileIntf, and
    /// reads go through hpfReader on the separate mUnbufferedFileIntfR handle. fileAccessSync keeps
    /// their seeks and writes from interleaving.
    /// </summary>
    Reader hpfReader = new Reader();
    Writer hpfWriter = new Writer();

    /// <summary>
    /// Running sum of the byte counts the writer returns for each chunk. WriteData and WriteEvents
    /// compare it with mDriveSpaceThreshold to decide when to stop acquisition.
    /// </summary>
    long mTotalBytesWritten = 0;
    /// <summary>
    /// Holds one descriptor per chunk written, in file order, guarded by its
    /// IndexDescriptors.SyncRoot. ReadDataFromFile finds chunks by time through it, and
    /// WriteIndexAndCloseFile appends it to the file.
    /// </summary>
    IndexChunk hpfIndexChunk;
    FileHeader hpfFileHeader;

    ChannelInformationList hpfChannelInfo;

    /// <summary>
    /// Byte budget for a run. OpenFileForWrite sets it to a tenth of the drive's
    /// dfReserveFreeBytesAvail when a file is opened for writing.
    /// </summary>
    long mDriveSpaceThreshold = 0;
    /// <summary>
    /// Set once the index is written. It makes WriteDataChunks and later WriteIndexAndCloseFile
    /// calls return at once, and the Prepare methods clear it again.
    /// </summary>
    public bool IndexWrittenAndFileClosed = false;

    /// <summary>
    /// 61440 samples, summed over all channels, bound the size of one intermediate chunk.
    /// </summary>
    private const int SixtyK = 1024 * 60;

    /// <summary>
    /// One array per channel holding the samples of mWdcInProcess. Each full chunk keeps its arrays
    /// when queued, and fresh ones are allocated for the next chunk.
    /// </summary>
    float[][] mIntermediateDataBuffers = null;

    /// <summary>
    /// The chunk being filled. Its SyncRoot is the lock that ReadData and the buffer handlers share
    /// while reading or extending it.
    /// </summary>
    WriteDataChunk mWdcInProcess;

    /// <summary>
    /// Chunks waiting to be written, oldest first. The Prepare methods create it, so it is null
    /// until one of them has run with at least one channel.
    /// </summary>
    LogDataQueue mWriteDataQueue = null;

    /// <summary>
    /// Serialises the thread-pool workers that drain the queue, so chunks reach the file in queue
    /// order.
    /// </summary>
    public object WriteDataSync = new object();


    bool mHaveChannelsSelectedForLogging = false;

    //The segments that will be periodically saved to the file
    DataSegList mDataSegs;
    /// <summary>
    /// Segments already complete that start after currentDRTime. They wait here until the segments
    /// before them have been handed on.
    /// </summary>
    DataSegList mDataSegPendingTime;
    /// <summary>
    /// Guards mDataSegs, mDataSegPendingTime, currentDRTime and minDataSegPendingTime, which always
    /// change together.
    /// </summary>
    ReaderWriterLock DataReadyRWLock = new ReaderWriterLock();
    /// <summary>
    /// End time of the last segment handed to HandleBufferDone. A finished segment is handed on
    /// only if it starts at or before this time.
    /// </summary>
    SampleTime currentDRTime = SampleTime.Zero;

    /// <summary>
    /// Chunks recently queued. They are kept so ReadData can still find their samples after the
    /// chunks leave the queue and until they are in the file index. WriteDataChunks trims the list.
    /// </summary>
    LogDataList mLastFiveIn=new LogDataList();

    static Logger logger = new Logger("HPFManager");

    /// <summary>
    /// Serialises the bodies of HandleBufferDone and HandleDataLoggerDataDone, which share the
    /// intermediate buffers and the sample counters.
    /// </summary>
    protected object BufferDoneHandlerSync = new object();

    /// <summary>
    /// Smallest start time in mDataSegPendingTime, or Int64.MaxValue when nothing is pending.
    /// </summary>
    private SampleTime minDataSegPendingTime;

    internal object ReadDataSync = new object();

    /// <summary>
    /// Held for every write to the file and every read from it, because the writer position and the
    /// reader's seek state are shared.
    /// </summary>
    public object fileAccessSync = new object();


    /// <summary>
    /// Samples per channel already in the current intermediate buffers. It is reset to 0 each time
    /// a chunk is queued.
    /// </summary>
    protected int mIntermediateSamplesWritten;
    protected long mIntermediateStart;

    long mNumberOfPerChannelSamplesToCollect = -1;
    long mNumberOfPerChannelSamplesCollected=0;

    /// <summary>
    /// Per-channel sample capacity of one intermediate chunk, computed by the Prepare methods.
    /// </summary>
    private int mTotalSamplesPerIntermediate;

    /// <summary>
    /// Time, in samples, at which the buffer handlers place the next sample. Blocks that start
    /// before it are dropped.
    /// </summary>
    private long mCurrentSampleNumber=0;

    DFFileManager.OpenState mOpenState = OpenState.NotOpen;

    /// <summary>
    /// Write handle. The R instance below is a read handle opened separately on the same path.
    /// </summary>
    OpenFileNoBuff mUnbufferedFileIntf = new OpenFileNoBuff();
    OpenFileNoBuff mUnbufferedFileIntfR = new OpenFileNoBuff();

    /// <summary>
    /// Maps a file manager index to its origin channel. PrepareBufferingForAcquire fills it, and
    /// ProcessDataSegIfFinished uses it to find each channel's sample rate without scanning the
    /// owner block.
    /// </summary>
    Dictionary<int,InputBlockChannel> mFileMangerIndexMapping=new Dictionary<int, InputBlockChannel>();

    private static Logger fileIoLogger = new Logger("FileIo");

    /// <summary>
    /// Number of distinct file manager indices counted by the last Prepare call. Every per-channel
    /// array in this class has this length.
    /// </summary>
    private int mNumberOfChannels;
#endregion

#region Public Properties

    public IndexChunk IndexChunk
    {
        get { return hpfIndexChunk; }
    }

    public FileHeader FileHeader
    {
        get { return hpfFileHeader; }
    }

    public ChannelInformationList ChannelInfo
    {
        get { return hpfChannelInfo; }
    }

    /// <summary>
    /// Drops the channel list. ReadData, HandleBufferDone and the open paths index into it, so it
    /// must be rebuilt by a Prepare method or a file open before those are used again.
    /// </summary>
    public void ClearChannelInfo()
    {
        hpfChannelInfo = null;
    }

    public long DriveSpaceThreshold
    {
        get { return mDriveSpaceThreshold; }
        set { mDriveSpaceThreshold = value; }
    }


    /// <summary>
    /// Drains the write queue into the file. QueueOneWdc and FlushWdc may start several pool
    /// workers: the first to take WriteDataSync writes every chunk present, and the others find the
    /// queue empty once they get the lock.
    /// </summary>
    public void WriteDataChunks()
    {
        if (IndexWrittenAndFileClosed)
        {
            return;
        }
        lock (WriteDataSync)
        {
            // Count is read outside the queue lock. Chunks that QueueOneWdc adds while this loop
            // runs are written by the same loop.
            while (mWriteDataQueue.Count > 0)
            {
                try
                {
                    WriteDataChunk wdc;
                    lock (mWriteDataQueue.SyncRoot)
                    {
                        // The chunk is only dequeued after it has been written. Until then it
                        // stays visible in the queue. If the write throws, the catch below drops
                        // it, so the chunks behind it are still written.
                        wdc = mWriteDataQueue.Peek();
                        WriteData(wdc);
                        WriteEvents(wdc);
                        mWriteDataQueue.Dequeue();

                    }

                    // Once more than five chunks are held, each written chunk drops the oldest
                    // one, so the list shrinks back to five as the writer catches up with the
                    // queue.
                    lock (mLastFiveIn.SyncRoot)
                    {
                        if (mLastFiveIn.Count > 5)
                        {
                            mLastFiveIn.RemoveAt(0);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // WriteData handles HPFException from the data write itself, so exceptions
                    // reaching here come mostly from WriteEvents. In that case the chunk's data
                    // entry is already written and indexed, and only its events are dropped along
                    // with it.
                    Trace.WriteLine("Error writing chunk: " + ex);
                    lock (mWriteDataQueue.SyncRoot)
                    {
                        mWriteDataQueue.Dequeue();
                    }
                }
            }
        }
    }

    public LogDataQueue WriteDataQueue
    {
        get { return mWriteDataQueue; }
    }

    public bool HaveChannelsSelectedForLogging
    {
        get { return mHaveChannelsSelectedForLogging; }
        set { mHaveChannelsSelectedForLogging = value; }
    }

    public DataSegList DataSegs
    {
        get { return mDataSegs; }
        set { mDataSegs = value; }
    }

    public DataSegList DataSegPendingTime
    {
        get { return mDataSegPendingTime; }
    }

    public int TotalSamplesPerIntermediate
    {
        get { return mTotalSamplesPerIntermediate; }
        set { mTotalSamplesPerIntermediate = value; }
    }

    public long NumberOfPerChannelSamplesCollected
    {
        get { return mNumberOfPerChannelSamplesCollected; }
        set { mNumberOfPerChannelSamplesCollected = value; }
    }

    public long NumberOfPerChannelSamplesToCollect
    {
        get { return mNumberOfPerChannelSamplesToCollect; }
        set { mNumberOfPerChannelSamplesToCollect = value; }
    }

    public long CurrentSampleNumber
    {
        get { return mCurrentSampleNumber; }
        set { mCurrentSampleNumber = value; }
    }

    public OpenState CurrentOpenState
    {
        get { return mOpenState; }
    }

    public int NumberOfChannels
    {
        get { return mNumberOfChannels; }
    }

#endregion

#region Public Methods
    /// <summary>
    /// Resets all run state for an acquisition, built from the owner block's internal channels, and
    /// leaves no file open. Any file must be opened after this call, because it closes the reader
    /// and writer.
    /// </summary>
    public void PrepareBufferingForAcquire()
    {
        mNumberOfChannels = 0;
        currentDRTime = SampleTime.Zero;


        mHaveChannelsSelectedForLogging = true;

        hpfChannelInfo = new ChannelInformationList();
        mFileMangerIndexMapping = new Dictionary<int, InputBlockChannel>();
        //Build the data streams...
        foreach (StorageManagerChannel smc in OwnerBlock.InternalChannels(this))
        {
            AnalogInputBlockChannel abc = (AnalogInputBlockChannel) smc.OriginChannel;
            StorageManagerCDS scds = (StorageManagerCDS) smc.LocalChannelDataSource;

            // Only the first owner data path's sensor is consulted. A channel without a sensor is
            // labelled with the default sensor.
            SensorBase sb = smc.OwnerCDPs[0].Sensor;
            if (sb == null)
            {
                sb = SensorBase.DefaultSensor;
            }
            // Several internal channels can share one file manager index. Only the first of them
            // gets a channel entry and a mapping, so NumberOfChannels counts indices, not
            // channels.
            if (!mFileMangerIndexMapping.ContainsKey(scds.FileManagerIndex))
            {
                String displayName = smc.FullDisplayName;
                // The name is cut at its last "->", so "Rack->Card->Ch1" becomes "Rack->Card". A
                // name without "->" makes LastIndexOf return -1, and Substring then throws.
                displayName = displayName.Substring(0, displayName.LastIndexOf("->"));

                displayName = sb.UserAssignedName + ": " + displayName;


                    // Entries are appended in loop order, while each entry stores
                    // scds.FileManagerIndex. ReadData looks an entry up by its position in
                    // hpfChannelInfo, so position i matches index i only when the owner block
                    // yields the channels in index order.
                    hpfChannelInfo.Add(new ChannelInformation(displayName, 
                        smc.Name,
                        abc.Unit,
                        sb.ColorForChannel(abc),
                        abc.HpfChannelType,
                        abc.StoredDataType,
                        scds.FileManagerIndex,
                        abc.RangeMin,
                        abc.RangeMax,
                        abc.InternalGain,
                        abc.InternalOffset,
                        abc.ExternalGain,
                        abc.ExternalOffset,
                        abc.PerChannelSampleRate,
                        abc.RequestedPerChannelSampleRate,
                        abc.PerChannelSampleRate/DFController.Get().SampleRate,
                        smc.HardwareChannel, smc.HardwareChannel +  1, true,
                        abc.StartTriggerSource, abc.StopTriggerSource, abc.RequestedNumberOfSamples));
                mFileMangerIndexMapping.Add(scds.FileManagerIndex, abc);
                mNumberOfChannels++;
            }
        }

        // With no channels, nothing below runs, so the queue, segments and index of a previous run
        // stay as they were. Returning here also avoids the division by NumberOfChannels.
        if (NumberOfChannels == 0)
        {
            return;
        }

        mIntermediateDataBuffers = new float[NumberOfChannels][];
        mIntermediateSamplesWritten = 0;
        mIntermediateStart = 0;
        mCurrentSampleNumber = 0;
       
        // Splits the 61440-sample budget evenly across channels. For 7 channels, 61440 % 7 is 1,
        // so each channel gets 61439 / 7 = 8777 samples; for 3 channels the split is exact at
        // 20480.
        mTotalSamplesPerIntermediate = (SixtyK - SixtyK%NumberOfChannels)/NumberOfChannels;

        // The per-channel count is rounded down to a multiple of four, so 8777 becomes 8776, while
        // 20480 is kept as it is.
        mTotalSamplesPerIntermediate -= (mTotalSamplesPerIntermediate%4);


        for (int i = 0; i < mIntermediateDataBuffers.Length; i++)
        {
            mIntermediateDataBuffers[i] = new float[mTotalSamplesPerIntermediate];
        }

        // A fresh queue and fresh segment lists drop anything left from an earlier run.
        // minDataSegPendingTime starts at MaxValue, meaning nothing is pending.
        mWriteDataQueue = new LogDataQueue();
        mDataSegs = new DataSegList();
        mDataSegPendingTime = new DataSegList();
        minDataSegPendingTime = new SampleTime(Int64.MaxValue);

        // New index with no descriptors. 24576 is the chunk id this code gives an index, and
        // RebuildIndexChunk uses the same id. OpenFileForWrite later adds the header and channel
        // entries first, so data entries follow them.
        hpfIndexChunk = new IndexChunk();
        hpfIndexChunk.GenericHeader.ChunkId = 24576;
        hpfIndexChunk.IndexCount = 0;
        hpfIndexChunk.IndexDescriptors = new IndexDescriptorList();

        try
        {

            // Must come after the channel count, because the new chunk gets one data slot and one
            // event slot per channel.
            BuildNewInProcessWdc(0, 0);
            mLastFiveIn.Clear();
        
            // Closes any reader or writer left open, so the run starts with no file. The state is
            // then forced to NotOpen even if nothing was open.
            CloseFile();
            mOpenState = OpenState.NotOpen;
        
            // gWriteQueueHits is static, so resetting it here resets the count for every instance.
            gWriteQueueHits = 0;
                IndexWrittenAndFileClosed = false;

            }
        catch (HPFException)
        {
            throw;
        }
    }

    /// <summary>
    /// Same reset as PrepareBufferingForAcquire, but for an explicit list of channels. Each entry
    /// uses the channel's position in the list as its index, takes the channel's own colour and its
    /// plain display name, and repeats are not merged. mFileMangerIndexMapping is not rebuilt, so
    /// ProcessDataSegIfFinished may find entries from an earlier acquisition or fall back to the
    /// owner block.
    /// </summary>
    public void PrepareBufferingForSave(List<ChannelBase> inChanList)
    {

        mNumberOfChannels = 0;
        currentDRTime = SampleTime.Zero;


        mHaveChannelsSelectedForLogging = true;

        hpfChannelInfo = new ChannelInformationList();
        //Build the data streams...
        foreach (StorageManagerChannel smc in inChanList)
        {

            // Every element must be a StorageManagerChannel whose origin is an
            // AnalogInputBlockChannel; otherwise the foreach or this cast throws
            // InvalidCastException.
            AnalogInputBlockChannel abc = (AnalogInputBlockChannel) smc.OriginChannel;

            String displayName = smc.FullDisplayName;

            displayName = displayName.Substring(0, displayName.LastIndexOf("->"));

            // IndexOf returns the first position of the channel. For a list without repeats, the
            // indices therefore run 0, 1, 2 in list order, and hpfChannelInfo[i] is the entry for
            // index i.
            hpfChannelInfo.Add(new ChannelInformation(displayName,
                smc.Name,
                abc.Unit,
                abc.Color,
                abc.HpfChannelType,
                abc.StoredDataType,
                inChanList.IndexOf(smc),
                abc.RangeMin,
                abc.RangeMax,
                abc.InternalGain,
                abc.InternalOffset,
                abc.ExternalGain,
                abc.ExternalOffset,
                abc.PerChannelSampleRate,
                abc.RequestedPerChannelSampleRate, 
                abc.PerChannelSampleRate / DFController.Get().SampleRate,
                smc.HardwareChannel, smc.HardwareChannel + 1,
                true,
                abc.StartTriggerSource,
                abc.StopTriggerSource,
                    abc.RequestedNumberOfSamples));
            mNumberOfChannels++;
        }

        if (NumberOfChannels == 0)
        {
            return;
        }

        mIntermediateDataBuffers = new float[NumberOfChannels][];
        mIntermediateSamplesWritten = 0;
        mIntermediateStart = 0;
        mCurrentSampleNumber = 0;

        mTotalSamplesPerIntermediate = (SixtyK - SixtyK % NumberOfChannels) / NumberOfChannels;
        mTotalSamplesPerIntermediate -= (mTotalSamplesPerIntermediate % 4);

        for (int i = 0; i < mIntermediateDataBuffers.Length; i++)
        {
            mIntermediateDataBuffers[i] = new float[mTotalSamplesPerIntermediate];
        }

        mWriteDataQueue = new LogDataQueue();
        mDataSegs = new DataSegList();
        mDataSegPendingTime = new DataSegList();
        minDataSegPendingTime = new SampleTime(Int64.MaxValue);

        hpfIndexChunk = new IndexChunk();
        hpfIndexChunk.GenericHeader.ChunkId = 24576;
        hpfIndexChunk.IndexCount = 0;
        hpfIndexChunk.IndexDescriptors = new IndexDescriptorList();

        try
        {

            BuildNewInProcessWdc(0, 0);
            mLastFiveIn.Clear();

            CloseFile();
            mOpenState = OpenState.NotOpen;

            gWriteQueueHits = 0;
                IndexWrittenAndFileClosed = false;
            }
        catch (HPFException)
        {
            throw;
        }
    }

    /// <summary>
    /// Identical to PrepareBufferingForSave, except that each entry's divider comes from the
    /// channel's PerChannelBaseFrequencyDivider instead of being computed from the two sample
    /// rates.
    /// </summary>
    public void PrepareBufferingForSaveMerge(List<ChannelBase> inChanList)
    {

        mNumberOfChannels = 0;
        currentDRTime = SampleTime.Zero;


        mHaveChannelsSelectedForLogging = true;

        hpfChannelInfo = new ChannelInformationList();
        //Build the data streams...
        foreach (StorageManagerChannel smc in inChanList)
        {
            AnalogInputBlockChannel abc = (AnalogInputBlockChannel)smc.OriginChannel;

            String displayName = smc.FullDisplayName;

            displayName = displayName.Substring(0, displayName.LastIndexOf("->"));

            hpfChannelInfo.Add(new ChannelInformation(displayName,
                smc.Name,
                abc.Unit,
                abc.Color,
                abc.HpfChannelType,
                abc.StoredDataType,
                inChanList.IndexOf(smc),
                abc.RangeMin,
                abc.RangeMax,
                abc.InternalGain,
                abc.InternalOffset,
                abc.ExternalGain,
                abc.ExternalOffset,
                abc.PerChannelSampleRate,
                abc.RequestedPerChannelSampleRate,
                abc.PerChannelBaseFrequencyDivider,
                smc.HardwareChannel, smc.HardwareChannel + 1,
                true,
                abc.StartTriggerSource,
                abc.StopTriggerSource,
                abc.RequestedNumberOfSamples));
            mNumberOfChannels++;
        }

        if (NumberOfChannels == 0)
        {
            return;
        }

        mIntermediateDataBuffers = new float[NumberOfChannels][];
        mIntermediateSamplesWritten = 0;
        mIntermediateStart = 0;
        mCurrentSampleNumber = 0;

        mTotalSamplesPerIntermediate = (SixtyK - SixtyK % NumberOfChannels) / NumberOfChannels;
        mTotalSamplesPerIntermediate -= (mTotalSamplesPerIntermediate % 4);

        for (int i = 0; i < mIntermediateDataBuffers.Length; i++)
        {
            mIntermediateDataBuffers[i] = new float[mTotalSamplesPerIntermediate];
        }

        mWriteDataQueue = new LogDataQueue();
        mDataSegs = new DataSegList();
        mDataSegPendingTime = new DataSegList();
        minDataSegPendingTime = new SampleTime(Int64.MaxValue);

        hpfIndexChunk = new IndexChunk();
        hpfIndexChunk.GenericHeader.ChunkId = 24576;
        hpfIndexChunk.IndexCount = 0;
        hpfIndexChunk.IndexDescriptors = new IndexDescriptorList();

        try
        {

            BuildNewInProcessWdc(0, 0);
            mLastFiveIn.Clear();

            CloseFile();
            mOpenState = OpenState.NotOpen;

            gWriteQueueHits = 0;
                IndexWrittenAndFileClosed = false;
            }
        catch (HPFException)
        {
            throw;
        }
    }

    /// <summary>
    /// Reads one channel's samples from time1 to time2 through ReadData. It builds a throwaway
    /// cache entry around the given file manager index and returns a copy of what was loaded.
    /// </summary>
    public float[] ReadDataMerge(int chan, int time1, int time2)
    {
        float[] retVal;
        CacheEntry ce = new CacheEntry();
        ce.T1 = new SampleTime(time1);
        ce.T2 = new SampleTime(time2);
        ce.Channel = new StorageManagerChannel();
        ce.Channel.SourceChannel = null;
        // A new storage manager CDS is created only to carry the index chan into ReadData.
        StorageManagerCDS cds = new StorageManagerCDS(new DFStorageManager(), this);
        cds.FileManagerIndex = chan;
        ce.Channel.LocalChannelDataSource = cds;
        ce.IoPending = true;
        ce.DataLoaded = new TimeSpanLoaded();
        bool fnO;
        // fnO is ignored. When no file is open, ReadData has already allocated the array, so the
        // caller gets time2 - time1 zeros, for example 100 zeros for 1000 to 1100.
        ReadData(ce, out fnO);
        retVal = new float[ce.Data.Length];
        Array.Copy(ce.Data, retVal, ce.Data.Length);
        return retVal;
    }

    /// <summary>
    /// Replaces mWdcInProcess with an empty chunk spanning inTime to outTime, with one data slot
    /// and one event slot per channel. The previous chunk's SyncRoot is held during the swap, so
    /// code holding that lock does not see the fields half replaced. When SyncRoot is still null,
    /// no lock is taken.
    /// </summary>
    private void BuildNewInProcessWdc(long inTime, long outTime)
    {
        Object tLock = mWdcInProcess.SyncRoot;
        if (tLock != null)
        {
            Monitor.Enter(tLock);
        }
        mWdcInProcess = new WriteDataChunk();
        mWdcInProcess.InTime = inTime;
        mWdcInProcess.OutTime = outTime;
        mWdcInProcess.DataType = ChannelDataType.Float;
        // Data slots start without a descriptor. The buffer handlers build one on the first block
        // and detect that case by testing Descriptor == null.
        mWdcInProcess.DataChunks = new DataChunk[NumberOfChannels];
        mWdcInProcess.EventChunks = new EventDataChunk[NumberOfChannels];
        for (int i = 0; i < NumberOfChannels; i++)
        {
            mWdcInProcess.EventChunks[i] = new EventDataChunk();
        }

        mWdcInProcess.LogTheseChunks = true;
        // Each chunk gets its own lock object, so a queued chunk and the chunk that follows it are
        // locked independently.
        mWdcInProcess.SyncRoot = new Object();
        if (tLock != null)
        {
            Monitor.Exit(tLock);
        }
    }

    /// <summary>
    /// Describes one channel's slice from inT to outT at zoom 1 with 4-byte floats, and leaves
    /// Descriptor.Data for the caller to set. NumSamples is the span: a chunk at 4096 that receives
    /// a first block of 300 samples gets 4096 to 4396, which is 300.
    /// </summary>
    private DataChunk BuildDataChunk(long inT, long outT, int channelIndex)
    {
        DataChunk data = new DataChunk();
        DataDescriptor dd = new DataDescriptor();
        dd.T1 = new SampleTime(inT);
        dd.T2 = new SampleTime(outT);
        dd.Zoom = 1;
        dd.Channel = null;
        dd.NumSamples = (int) (outT - inT);

        data.Descriptor = dd;
        data.ChannelIndex = channelIndex;
        data.SampleSizeInBytes = 4;
        data.LogThisChunk = true;
        return data;
    }


    /// <summary>
    /// Copies the samples that a channel source reports ready between e.mT1 and e.mT2 into the
    /// segments covering that span, creating segments where needed, then checks each segment for
    /// completion. The sender must be the data source of one of the owner block's internal
    /// channels; otherwise cds stays null and the first segment access throws.
    /// </summary>
    public void HandleDataReady(ChannelDataSource sender, DataUser.DataReadyEventArgs e)
    {
        StorageManagerCDS cds = null;
        foreach (StorageManagerChannel smc in OwnerBlock.InternalChannels(this))
        {
            if (smc.DataUser.ChannelDataSource == sender)
            {
               
                cds = (StorageManagerCDS) smc.LocalChannelDataSource;
                
                break;
            }
        }

        bool foundAll;
        // The read-locked lookup is tried first. FindOrCreateDataSegs takes the writer lock and
        // searches again, because another channel may have created the missing segment in between.
        var dataSegs = FindDataSegs(out foundAll, e.mT1, e.mT2);
        if (!foundAll)
        {
            dataSegs = FindOrCreateDataSegs(e.mT1, e.mT2);
        }


        

        foreach (var dataSeg in dataSegs)
        {
            // Two reads of one channel can reach a new segment at once; only one makes its map.
            lock (dataSeg)
            if (dataSeg.DataMap[cds.FileManagerIndex] == null)
            {
                // The shared counter makes each map name unique within the process.
                var instance = Interlocked.Increment(ref DataSeg.InstanceNumber);
                // Each channel gets a map of four bytes per sample for the segment's span, so 500
                // samples need 2000 bytes. DataMapLengths records the sample count that
                // HandleBufferDone later reads back.
                dataSeg.DataMap[cds.FileManagerIndex] = MemoryMappedFile.CreateNew("EW4DataSeg_#" + instance,
                    ((long)(dataSeg.outT - dataSeg.inT) * 4));
                dataSeg.DataMapLengths[cds.FileManagerIndex] = (int)(dataSeg.outT - dataSeg.inT);

            }
            SampleTime min = dataSeg.inT;
            SampleTime max = dataSeg.outT;

            
            int dataInOffset;
            int dataOutOffset;
            int dataNumSamples;

            CacheEntry localCe;
            bool localHadMore;

            // GetData may return less than was asked, so this loops. Each pass writes one cache
            // entry and moves min to that entry's end.
            do
            {
                // An entry carried by the event is used on its own, in a single pass.
                if (e.mCe != null)
                {
                    localCe = e.mCe;
                    localHadMore = false;
                }
                else
                {
                    localHadMore = sender.GetData(min, max, -1, out localCe);
                }

                // An entry without data is removed from the source's cache so it is not returned
                // again, and a load is requested for the segment's span. The segment stays
                // incomplete until that load reports back through this handler.
                if (localCe == null || localCe.Data==null)
                {
                    Trace.WriteLine("Found a null ce from " + min + " to " + max + " on " + sender.ToString());
                    if (localCe != null && localCe.Data == null)
                    {
                        sender.CacheEntryArray.ReadWriteLock.AcquireWriterLock(Int32.MaxValue);
                        sender.CacheEntryArray.Remove(localCe);
                        sender.CacheEntryArray.ReadWriteLock.ReleaseWriterLock();
                    }
                    sender.LoadData(e.mChannel,min,max,e.mZoomLevel);
                    break;
                }

                // Gives the offset into the entry, the offset into the segment and the number of
                // overlapping samples. An entry from 900 to 1100 and a segment from 1000 to 1500
                // give 100, 0 and 100.
                Utilities.Utilities.FindTimeOverlap(localCe.T1, localCe.T2, dataSeg.inT, dataSeg.outT, out dataInOffset,
                    out dataOutOffset, out dataNumSamples);

                // Offsets and sizes count floats, so both are multiplied by four to get bytes in
                // the map.
                var accessor = dataSeg.DataMap[cds.FileManagerIndex].CreateViewAccessor(dataOutOffset*4,dataNumSamples*4);
                accessor.WriteArray(0, localCe.Data, dataInOffset, dataNumSamples);
                
                // Records which samples of this channel are now in the map.
                // ProcessDataSegIfFinished and ReadData rely on these spans, not on the map
                // contents, to know what is valid.
                dataSeg.TimeSpans[cds.FileManagerIndex].AddLoadedSpan(dataSeg.inT + dataOutOffset,
                    new SampleTime(dataSeg.inT+dataOutOffset+dataNumSamples));
                localCe.EventRWLock.AcquireReaderLock(Int32.MaxValue);
                if (localCe.EventList!=null)
                {
                    // An entry can span several segments: each event goes to the one that holds
                    // its time, the entry's first and last segments taking any before or after it.
                    foreach (EventOccurrence eo in localCe.EventList)
                    {
                        if ((eo.Time < dataSeg.inT && localCe.T1 < dataSeg.inT) ||
                            (eo.Time >= dataSeg.outT && localCe.T2 > dataSeg.outT))
                        {
                            continue;
                        }
                        dataSeg.Events[cds.FileManagerIndex].Add(eo);
                    }
                }
                localCe.EventRWLock.ReleaseReaderLock();
                // The next pass asks from where this entry ended. The loop ends when the source
                // reports no more data or e.mT2 is reached.
                min = localCe.T2;
            } while (localHadMore && min < e.mT2);

            
            // Passes the controller's last available time. ProcessDataSegIfFinished scales it for
            // channels that run at other rates.
            ProcessDataSegIfFinished(dataSeg, DFController.Get().LastAvailableTime, false);

        }
    }

    /// <summary>
    /// Decides whether segment ds is complete and, if so, hands it to HandleBufferDone in time
    /// order. Returns true when ds was written or parked, either of which removes it from DataSegs;
    /// FlushWdc uses that result to adjust its index.
    /// </summary>
    private bool ProcessDataSegIfFinished(DataSeg ds, SampleTime lastTime, bool flushAlways)
    {
        bool retVal = false;
        bool dataSegFinished = true;
        bool[] channelFinishedWithDataSeg=new bool[NumberOfChannels];
        for (int i = 0; i<NumberOfChannels; i++)
        {

            // The channel for index i comes from the mapping, or is searched for in the owner
            // block when the mapping lacks it. If neither finds it, ibc stays null and the rate
            // test throws.
            InputBlockChannel ibc = null;
            if (mFileMangerIndexMapping.ContainsKey(i))
            {
                ibc = mFileMangerIndexMapping[i];
            }
            else
            {
                foreach (StorageManagerChannel smc in OwnerBlock.InternalChannels(this))
                {
                    if (((StorageManagerCDS) smc.LocalChannelDataSource).FileManagerIndex == i)
                    {
                        ibc = smc.OriginChannel as InputBlockChannel;
                        break;
                    }
                }
            }
           
            // A channel at another rate only has to have loaded up to lastTime scaled by its rate
            // ratio. With a ratio of 0.5 and lastTime 1000, the limit is 500: a segment from 400
            // to 600 is checked from 400 to 500, and a segment starting at 600 is not checked for
            // this channel at all.
            if (ibc.PerChannelSampleRate!=DFController.Get().SampleRate)
            {
                double rateRatio = ibc.PerChannelSampleRate/DFController.Get().SampleRate;
                // chanStart equals ds.inT whenever the scaled time has reached the segment, and
                // only that case passes the test below.
                SampleTime chanStart = SampleTime.Min(ds.inT, lastTime*rateRatio);
                SampleTime chanStop = SampleTime.Min(ds.outT, lastTime*rateRatio);
                if (chanStart >= ds.inT)
                {
                                    channelFinishedWithDataSeg[i] = ds.TimeSpans[i].IsSpanLoaded(chanStart,chanStop);
                dataSegFinished &= channelFinishedWithDataSeg[i];
                }

            }
            else
            {
                // A channel at the controller rate must have loaded the whole segment.
                channelFinishedWithDataSeg[i] = ds.TimeSpans[i].IsSpanLoaded(ds.inT, ds.outT);
                dataSegFinished &= channelFinishedWithDataSeg[i];
            }

            // The first unfinished channel settles the result, and the remaining channels are not
            // checked.
            if (!dataSegFinished)
            {
                break;
            }

        }

        // flushAlways treats the segment as complete even when spans are missing. It is logged as
        // far as its channels have loaded it: unloaded samples within stay at their initial
        // memory-mapped contents, and an unloaded rest (a stop's last segment) is left out.
        SampleTime loadedEnd = ds.outT;
        if (flushAlways && !dataSegFinished)
        {
            loadedEnd = ds.inT;
            foreach (TimeSpanLoaded span in ds.TimeSpans)
                loadedEnd = SampleTime.Max(loadedEnd, SampleTime.Min(ds.outT, span.LoadedEnd));
        }
        if (flushAlways)
        {
            dataSegFinished = true;
        }


        if (dataSegFinished)
        {
            // The writer lock keeps the segment lists and currentDRTime consistent with concurrent
            // HandleDataReady calls on other channels.
            DataReadyRWLock.AcquireWriterLock(Int32.MaxValue);
            // Segments are written strictly in order. A segment starting after currentDRTime is
            // parked: with currentDRTime at 1000, a finished segment from 1500 to 2000 waits while
            // 1000 to 1500 is still open.
            if (ds.inT > currentDRTime)
            {
                // A segment that is already parked stays parked and the result is false, so
                // FlushWdc moves on to the next element.
                if (!mDataSegPendingTime.Contains(ds))
                {
                    DataSegPendingTime.Add(ds);
                    DataSegs.Remove(ds);
                    minDataSegPendingTime = SampleTime.Min(minDataSegPendingTime, ds.inT);
                    retVal = true;
                }
            }
            else
            {

                // In a forced flush, loadedEnd limits the count to the samples some channel
                // delivered, and HandleBufferDone clips it further at the run's end.
                HandleBufferDone(ds.DataMap,ds.DataMapLengths, ds.Events, (long) (ds.inT), (int) (loadedEnd - ds.inT));
                currentDRTime = SampleTime.Max(ds.outT, currentDRTime);
                DataSegs.Remove(ds);
                retVal = true;

                // Hands on parked segments that now follow without a gap. After 1000 to 1500 is
                // written, currentDRTime is 1500, so a parked 1500 to 2000 goes next, then any
                // segment starting at 2000, and so on. minDataSegPendingTime is rebuilt from the
                // remaining segments at each step.
                while (minDataSegPendingTime == currentDRTime)
                {
                    DataSeg minDs = null;
                    minDataSegPendingTime = new SampleTime(Int64.MaxValue);
                    foreach (DataSeg dataSeg in DataSegPendingTime)
                    {
                        if (dataSeg.inT == currentDRTime)
                        {
                            minDs = dataSeg;

                        }
                        else
                        {
                            minDataSegPendingTime = SampleTime.Min(dataSeg.inT, minDataSegPendingTime);
                        }
                    }
                    // Parked segments are passed with their whole span, outT - inT.
                    HandleBufferDone(minDs.DataMap, minDs.DataMapLengths, minDs.Events, (long)(minDs.inT),
                        (int)(minDs.outT - minDs.inT));
                    currentDRTime = SampleTime.Max(minDs.outT, currentDRTime);
                    DataSegPendingTime.Remove(minDs);
                }
            }
            DataReadyRWLock.ReleaseWriterLock();
        }
        return retVal;
    }

    /// <summary>
    /// Returns every segment that overlaps inT to outT. foundAll is false when part of the span
    /// lies in no segment. This method only takes the reader lock.
    /// </summary>
    private DataSegList FindDataSegs(out bool foundAll, SampleTime inT, SampleTime outT)
    {
        DataSegList retVal = new DataSegList();
        int tDataTargetInByteOffset = 0;
        int tDataSourceInByteOffset = 0;
        int tNumSamplesToTransfer = 0;

       
       DataReadyRWLock.AcquireReaderLock(Int32.MaxValue);
        foreach (DataSeg dataSeg in DataSegs)
        {
            Utilities.Utilities.FindTimeOverlap(inT, outT, dataSeg.inT, dataSeg.outT, out tDataSourceInByteOffset, out tDataTargetInByteOffset, out tNumSamplesToTransfer);
            if (tNumSamplesToTransfer > 0)
            {
                retVal.Add(dataSeg);

            }
        }

        foundAll = true;
        SampleTime curLoc = inT;
        // Walks the span by jumping to the end of whichever segment holds the current point. For 0
        // to 1200 with segments 0 to 500 and 500 to 1000, curLoc moves 0, 500, 1000; no segment
        // holds 1000, so foundAll is false.
        while (curLoc<outT)
        {
            bool hitAny = false;
            foreach (DataSeg dataSeg in retVal)
            {
                if (dataSeg.inT <= curLoc && dataSeg.outT > curLoc)
                {
                    curLoc = dataSeg.outT;
                    hitAny = true;
                }
            }

            if (!hitAny)
            {
                foundAll = false;
                break;
            }
        }
        DataReadyRWLock.ReleaseReaderLock();       

        return retVal;
    }

    /// <summary>
    /// Like FindDataSegs, but it fills each gap with a new empty segment while holding the writer
    /// lock, and returns the existing and new segments together.
    /// </summary>
    private DataSegList FindOrCreateDataSegs(SampleTime inT, SampleTime outT)
    {
        DataSegList retVal = new DataSegList();
        int tDataTargetInByteOffset = 0;
        int tDataSourceInByteOffset = 0;
        int tNumSamplesToTransfer = 0;


        DataReadyRWLock.AcquireWriterLock(Int32.MaxValue);
        foreach (DataSeg dataSeg in DataSegs)
        {
            Utilities.Utilities.FindTimeOverlap(inT, outT, dataSeg.inT, dataSeg.outT, out tDataSourceInByteOffset, out tDataTargetInByteOffset, out tNumSamplesToTransfer);
            if (tNumSamplesToTransfer > 0)
            {
                retVal.Add(dataSeg);
            }
        }

        SampleTime curLoc = inT;
        while (curLoc < outT)
        {
            bool hitAny = false;
            foreach (DataSeg dataSeg in retVal)
            {
                if (dataSeg.inT <= curLoc && dataSeg.outT > curLoc)
                {
                    curLoc = dataSeg.outT;
                    hitAny = true;
                }
            }

            if (!hitAny)
            {
                // A gap with no existing segment is covered by a new segment about half a second
                // long, at the controller sample rate, and at least one sample (the PM base's GPS
                // alone runs at 1 Hz). It is cut short at the next existing segment that starts
                // later, so segments never overlap.
                SampleTime newOut = curLoc + Math.Max(1, (int)(DFController.Get().SampleRate / 2));
                // With a 1000 Hz controller, a new segment is 500 samples long. Starting at 1200
                // with an existing segment at 1500, it is cut to 1200 to 1500.
                foreach (var dataSeg in DataSegs)
                {
                    if (dataSeg.inT > curLoc)
                    {
                        newOut = SampleTime.Min(dataSeg.inT, newOut);
                    }
                }

                var newDataSeg = new DataSeg();
                newDataSeg.inT = curLoc;
                newDataSeg.outT = newOut;
                // Maps are created per channel by HandleDataReady when first needed. Events and
                // loaded spans are created now, so every channel slot can be read at once.
                newDataSeg.DataMap = new MemoryMappedFile[NumberOfChannels];
                newDataSeg.DataMapLengths = new int[NumberOfChannels];
                newDataSeg.Events = new EventOccuranceList[NumberOfChannels];
                newDataSeg.TimeSpans = new TimeSpanLoaded[NumberOfChannels];
                for (int i = 0; i < NumberOfChannels; i++)
                {
                    
                    newDataSeg.Events[i] = new EventOccuranceList();
                    newDataSeg.TimeSpans[i]= new TimeSpanLoaded();
                }
                

                // The new segment is also added to retVal, so the next pass of the walk jumps over
                // it.
                DataSegs.Add(newDataSeg);
                retVal.Add(newDataSeg);
            }
        }


        DataReadyRWLock.ReleaseWriterLock();
        return retVal;
    }


    /// <summary>
    /// Counts the copies ReadDataFromWdc makes from in-memory chunks. The count is shared by all
    /// instances and reset by the Prepare methods.
    /// </summary>
    public static int gWriteQueueHits = 0;
    /// <summary>
    /// Reads a segment's per-channel maps into arrays and passes them to the array overload, after
    /// clipping the sample count at the run's end.
    /// </summary>
    public void HandleBufferDone(MemoryMappedFile[] newChannelData, int[] newChannelDataLengths, EventOccuranceList[] newChannelEvents, long startOfData, int inValidPerChannelSamples)
    {
        // A segment is logged as far as the run's end, taken to the file's times, which count its
        // fastest channel's samples. Past it lie the samples of a source's last read beyond the
        // run (the base's, a read every 150 ms or so) and the unfilled rest of the last segment,
        // which the stop's flush would log as zeros.
        SampleTime end = DFController.Get().LastAvailableTime * (ChannelInfo.Max(ci => ci.PerChannelSampleRate) / DFController.Get().SampleRate);
        // With LastAvailableTime 10000 and a fastest channel at 2000 Hz on a 1000 Hz controller,
        // end is 20000. A segment at 19500 with 1000 samples keeps 500, and one at 20500 keeps 0;
        // a count of 0 still runs the handler once but adds nothing.
        inValidPerChannelSamples = (int)Math.Max(0, Math.Min(inValidPerChannelSamples, end - startOfData));
        float[][] data = new float[newChannelData.Length][];
        // Channels are read in parallel, each into its own slot of data. A channel without a map,
        // meaning it never delivered into this segment, stays null; the handler then skips its
        // copy, so that range of its buffer keeps the zeros it was allocated with.
        Parallel.For(0, newChannelData.Length, i =>
        {
            if (newChannelData[i] != null)
            {
                data[i] = new float[newChannelDataLengths[i]];
                var accessor = newChannelData[i].CreateViewAccessor();
                accessor.ReadArray(0L,data[i],0,newChannelDataLengths[i]);
            }
        });

        HandleBufferDone(data, newChannelEvents, startOfData, inValidPerChannelSamples);
    }

    /// <summary>
    /// Appends a block of per-channel samples to the intermediate buffers and queues a
    /// WriteDataChunk each time they fill. The block is placed at mCurrentSampleNumber; startOfData
    /// only decides whether the block is already past. newChannelEvents needs a list for every
    /// channel, even where newChannelData is null.
    /// </summary>
    public void HandleBufferDone(float[][] newChannelData, EventOccuranceList[] newChannelEvents, long startOfData, int inValidPerChannelSamples)
    {
        lock (BufferDoneHandlerSync)
        {
            // A block that starts before the next expected sample is dropped whole. With
            // mCurrentSampleNumber at 2000, a block at 1500 is ignored, while a block at 2000 or
            // later is appended at 2000.
            if (mCurrentSampleNumber > startOfData)
            {
                //Ignore already processed data...
                return;
            }

            long startingSampleNumber = mCurrentSampleNumber;
            long oneAfterLastSampleNumber = mCurrentSampleNumber + inValidPerChannelSamples;
            //Update the statistics.
            mNumberOfPerChannelSamplesCollected += inValidPerChannelSamples;


            int consumed = 0;
            // Each pass either fills the chunk or stores the remainder. With 1000 samples per
            // chunk, 800 already written and a block of 500, the first pass copies 200 and queues
            // the chunk, the second stores 300 in a fresh chunk, and the loop ends at the old
            // mCurrentSampleNumber + 500.
            do
            {
                int inputSpaceLeft = mTotalSamplesPerIntermediate - mIntermediateSamplesWritten;

                // Equal counts take this branch, so a block that exactly fills the chunk queues it
                // at once.
                if (inputSpaceLeft <= inValidPerChannelSamples)
                {
                    //Do the work if there is enough data...
                    object tLock = mWdcInProcess.SyncRoot;
                    lock (tLock)
                    {

                        mWdcInProcess.OutTime += inputSpaceLeft;
                        for (int chanIndex = 0; chanIndex < NumberOfChannels; chanIndex++)
                        {
                            // A null channel array skips the copy, so that channel's part of this
                            // chunk keeps its zeros.
                            if (newChannelData[chanIndex] != null)
                            {
                                Array.Copy(
                                    newChannelData[chanIndex], consumed,
                                    mIntermediateDataBuffers[chanIndex],
                                    mIntermediateSamplesWritten, inputSpaceLeft);
                            }


                            // The first block of a chunk creates a descriptor pointing at the
                            // intermediate buffer. Later blocks only extend T2 and NumSamples,
                            // because their copies into the shared buffer already show through
                            // Data.
                            if (mWdcInProcess.DataChunks[chanIndex].Descriptor == null)
                            {
                            
                                mWdcInProcess.DataChunks[chanIndex] = BuildDataChunk(
                                    mWdcInProcess.InTime,
                                    mWdcInProcess.OutTime, chanIndex);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.Data = mIntermediateDataBuffers[chanIndex];
                            }
                            else
                            {
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.T2
                                    += (inputSpaceLeft);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.NumSamples
                                    += (inputSpaceLeft);
                            }

                            EventDataChunk tEventChunkContainer = mWdcInProcess.EventChunks[chanIndex];
                            lock (tEventChunkContainer)
                            {
                                for (int eventIndex = 0; eventIndex < newChannelEvents[chanIndex].Count;
                                    eventIndex++)
                                {
                                    // A block can fill several chunks: each event goes to the one
                                    // that holds its time, the first and last taking any before or
                                    // after the block.
                                    if ((consumed > 0 && newChannelEvents[chanIndex][eventIndex].Time < mCurrentSampleNumber) ||
                                        (inputSpaceLeft < inValidPerChannelSamples && newChannelEvents[chanIndex][eventIndex].Time >= mCurrentSampleNumber + inputSpaceLeft))
                                    {
                                        continue;
                                    }
                                    EventOccurrenceData eod;
                                    eod = new EventOccurrenceData();
                                    eod.CreateFromEO(newChannelEvents[chanIndex][eventIndex]);
                                    eod.channelIndex = chanIndex;
                                    mWdcInProcess.EventChunks[chanIndex].Events.Add(eod);
                                    mWdcInProcess.EventChunks[chanIndex].NumberOfEvents++;
                                }
                            }
                        }



                        mCurrentSampleNumber += inputSpaceLeft;
                        consumed += inputSpaceLeft;
                        inValidPerChannelSamples -= inputSpaceLeft;
                        mIntermediateSamplesWritten += inputSpaceLeft; //should wrap to 0...

                        //Put this buffer into the write data queue...


                        QueueOneWdc(mWdcInProcess);

                        mIntermediateSamplesWritten = 0;
                        mIntermediateStart = mCurrentSampleNumber;
                        // The next chunk starts where this one ended; for example, after a chunk
                        // from 0 to 1000 it spans 1000 to 1000.
                        BuildNewInProcessWdc(mCurrentSampleNumber, mCurrentSampleNumber);

                        //Create the new chunks...
                        for (int i = 0; i < mIntermediateDataBuffers.Length; i++)
                        {
                            // New arrays are needed because the queued chunk's descriptors still
                            // reference the old ones until that chunk is written.
                            mIntermediateDataBuffers[i] =  new float[mTotalSamplesPerIntermediate];
                        }
                    }

                }
                else
                {//Not enough data, accumulate some and be done...
                    object tLock = mWdcInProcess.SyncRoot;
                    lock (tLock)
                    {
                        // The whole remainder fits, so the chunk grows and stays in process until
                        // a later block fills it.
                        mWdcInProcess.OutTime += (inValidPerChannelSamples);

                        for (int chanIndex = 0; chanIndex < NumberOfChannels; chanIndex++)
                        {

                            if (newChannelData[chanIndex] != null)
                            {
                                Array.Copy(
                                    newChannelData[chanIndex], consumed,
                                    mIntermediateDataBuffers[chanIndex],
                                    mIntermediateSamplesWritten, inValidPerChannelSamples);

                            }

                            if (mWdcInProcess.DataChunks[chanIndex].Descriptor == null)
                            {
                                mWdcInProcess.DataChunks[chanIndex] = BuildDataChunk(
                                    mWdcInProcess.InTime,
                                    mWdcInProcess.OutTime, chanIndex);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.Data = mIntermediateDataBuffers[chanIndex];

                            }
                            else
                            {
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.T2
                                    += (inValidPerChannelSamples);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.NumSamples
                                    += inValidPerChannelSamples;
                            }
                            EventDataChunk tEventChunkContainer = mWdcInProcess.EventChunks[chanIndex];
                            lock (tEventChunkContainer)
                            {
                                for (int eventIndex = 0; eventIndex < newChannelEvents[chanIndex].Count;
                                    eventIndex++)
                                {
                                    // Events an earlier chunk of this block took are not added again.
                                    if (consumed > 0 && newChannelEvents[chanIndex][eventIndex].Time < mCurrentSampleNumber)
                                    {
                                        continue;
                                    }
                                    EventOccurrenceData eod = new EventOccurrenceData();
                                    eod.CreateFromEO(newChannelEvents[chanIndex][eventIndex]);
                                    eod.channelIndex = chanIndex;
                                    mWdcInProcess.EventChunks[chanIndex].Events.Add(eod);
                                    mWdcInProcess.EventChunks[chanIndex].NumberOfEvents++;
                                }
                            }
                        }
                        mIntermediateSamplesWritten += inValidPerChannelSamples; //should wrap to 0...
                        mCurrentSampleNumber += inValidPerChannelSamples;
                        consumed += inValidPerChannelSamples;
                    }
                }
            } while (mCurrentSampleNumber < oneAfterLastSampleNumber);
        }
    }

    /// <summary>
    /// Same chunking as the array HandleBufferDone, but each copy is limited to what the channel's
    /// array holds beyond consumed. Arrays shorter than the block are therefore accepted, and the
    /// samples they lack keep the buffer's zeros.
    /// </summary>
    public void HandleDataLoggerDataDone(float[][] newChannelData, EventOccuranceList[] newChannelEvents,
        long startOfData, int inValidPerChannelSamples)
    {
        lock (BufferDoneHandlerSync)
        {
            // Blocks already passed are dropped, as in HandleBufferDone, and a later block is
            // appended at mCurrentSampleNumber.
            if (mCurrentSampleNumber > startOfData)
            {
                //Ignore already processed data...
                return;
            }

            long startingSampleNumber = mCurrentSampleNumber;
            long oneAfterLastSampleNumber = mCurrentSampleNumber + inValidPerChannelSamples;
            //Update the statistics.
            mNumberOfPerChannelSamplesCollected += inValidPerChannelSamples;


            
            int consumed = 0;
            do
            {
                int inputSpaceLeft = mTotalSamplesPerIntermediate - mIntermediateSamplesWritten;

                if (inputSpaceLeft <= inValidPerChannelSamples)
                {
                    //Do the work if there is enough data...
                    object tLock = mWdcInProcess.SyncRoot;
                    lock (tLock)
                    {
                        mWdcInProcess.OutTime += inputSpaceLeft;
                        for (int chanIndex = 0; chanIndex < NumberOfChannels; chanIndex++)
                        {

                            // Length - consumed may be 0 here, which copies nothing; a negative
                            // value skips the copy.
                            if (newChannelData[chanIndex] != null && ((newChannelData[chanIndex].Length - consumed) >= 0))
                            {
                                Array.Copy(
                                    newChannelData[chanIndex], consumed,
                                    mIntermediateDataBuffers[chanIndex],
                                    mIntermediateSamplesWritten, Math.Min(newChannelData[chanIndex].Length - consumed, inputSpaceLeft));

                            }

                            if (mWdcInProcess.DataChunks[chanIndex].Descriptor == null)
                            {
                                mWdcInProcess.DataChunks[chanIndex] = BuildDataChunk(
                                    mWdcInProcess.InTime,
                                    mWdcInProcess.OutTime, chanIndex);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.Data = mIntermediateDataBuffers[chanIndex];

                            }
                            else
                            {
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.T2
                                    += (inputSpaceLeft);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.NumSamples
                                    += (inputSpaceLeft);
                            }

                            EventDataChunk tEventChunkContainer = mWdcInProcess.EventChunks[chanIndex];
                            lock (tEventChunkContainer)
                            {
                                for (int eventIndex = 0; eventIndex < newChannelEvents[chanIndex].Count;
                                    eventIndex++)
                                {
                                    // A block can fill several chunks: each event goes to the one
                                    // that holds its time, the first and last taking any before or
                                    // after the block.
                                    if ((consumed > 0 && newChannelEvents[chanIndex][eventIndex].Time < mCurrentSampleNumber) ||
                                        (inputSpaceLeft < inValidPerChannelSamples && newChannelEvents[chanIndex][eventIndex].Time >= mCurrentSampleNumber + inputSpaceLeft))
                                    {
                                        continue;
                                    }
                                    EventOccurrenceData eod;
                                    eod = new EventOccurrenceData();
                                    eod.CreateFromEO(newChannelEvents[chanIndex][eventIndex]);
                                    eod.channelIndex = chanIndex;
                                    mWdcInProcess.EventChunks[chanIndex].Events.Add(eod);
                                    mWdcInProcess.EventChunks[chanIndex].NumberOfEvents++;
                                }
                            }
                        }



                        mCurrentSampleNumber += inputSpaceLeft;
                        consumed += inputSpaceLeft;
                        inValidPerChannelSamples -= inputSpaceLeft;
                        mIntermediateSamplesWritten += inputSpaceLeft; //should wrap to 0...

                        //Put this buffer into the write data queue...


                        QueueOneWdc(mWdcInProcess);

                        mIntermediateSamplesWritten = 0;
                        mIntermediateStart = mCurrentSampleNumber;
                        BuildNewInProcessWdc(mCurrentSampleNumber, mCurrentSampleNumber);

                        //Create the new chunks...
                        for (int i = 0; i < mIntermediateDataBuffers.Length; i++)
                        {
                            mIntermediateDataBuffers[i] = new float[mTotalSamplesPerIntermediate];
                        }
                    }

                }
                else
                {
                    //Not enough data, accumulate some and be done...
                    object tLock = mWdcInProcess.SyncRoot;
                    lock (tLock)
                    {
                        // The remainder fits in the current chunk, so the chunk only grows.
                        mWdcInProcess.OutTime += (inValidPerChannelSamples);

                        for (int chanIndex = 0; chanIndex < NumberOfChannels; chanIndex++)
                        {

                            if (newChannelData[chanIndex] != null && ((newChannelData[chanIndex].Length - consumed) >= 0))
                            {
                                Array.Copy(
                                    newChannelData[chanIndex], consumed,
                                    mIntermediateDataBuffers[chanIndex],
                                    mIntermediateSamplesWritten, Math.Min(newChannelData[chanIndex].Length - consumed, inputSpaceLeft));

                            }

                            if (mWdcInProcess.DataChunks[chanIndex].Descriptor == null)
                            {
                                mWdcInProcess.DataChunks[chanIndex] = BuildDataChunk(
                                    mWdcInProcess.InTime,
                                    mWdcInProcess.OutTime, chanIndex);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.Data = mIntermediateDataBuffers[chanIndex];

                            }
                            else
                            {
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.T2
                                    += (inValidPerChannelSamples);
                                mWdcInProcess.DataChunks[chanIndex].Descriptor.NumSamples
                                    += inValidPerChannelSamples;
                            }
                            EventDataChunk tEventChunkContainer = mWdcInProcess.EventChunks[chanIndex];
                            lock (tEventChunkContainer)
                            {
                                for (int eventIndex = 0; eventIndex < newChannelEvents[chanIndex].Count;
                                    eventIndex++)
                                {
                                    // Events an earlier chunk of this block took are not added again.
                                    if (consumed > 0 && newChannelEvents[chanIndex][eventIndex].Time < mCurrentSampleNumber)
                                    {
                                        continue;
                                    }
                                    EventOccurrenceData eod = new EventOccurrenceData();
                                    eod.CreateFromEO(newChannelEvents[chanIndex][eventIndex]);
                                    eod.channelIndex = chanIndex;
                                    mWdcInProcess.EventChunks[chanIndex].Events.Add(eod);
                                    mWdcInProcess.EventChunks[chanIndex].NumberOfEvents++;
                                }
                            }
                        }
                        mIntermediateSamplesWritten += inValidPerChannelSamples; //should wrap to 0...
                        mCurrentSampleNumber += inValidPerChannelSamples;
                        consumed += inValidPerChannelSamples;
                    }
                }
            } while (mCurrentSampleNumber < oneAfterLastSampleNumber);
        }
    }

    /// <summary>
    /// Adds a full chunk to the write queue and the recent list together, taking the queue lock
    /// before the list lock, and starts a pool worker to write it.
    /// </summary>
    private void QueueOneWdc(WriteDataChunk wdc)
    {
        lock (WriteDataQueue.SyncRoot)
        {
            lock (mLastFiveIn.SyncRoot)
            {
                WriteDataQueue.Enqueue(wdc);
                mLastFiveIn.Add(wdc);
                ThreadPool.QueueUserWorkItem(
                    delegate
                    {
                        WriteDataChunks();
                    }
                );
            }
        }
    }

    /// <summary>
    /// Re-checks every open and parked segment against the controller's current time, forcing
    /// incomplete ones through when forceFlush is set, then starts a worker to write whatever was
    /// queued.
    /// </summary>
    public void FlushWdc(bool forceFlush)
    {
        for (int i = 0; i < DataSegs.Count; i++)
        {
            // A true result means the segment was removed from the list being walked, written or
            // moved to DataSegPendingTime. The index is stepped back so the next element, which has
            // shifted into this slot, is not skipped.
            if (ProcessDataSegIfFinished(DataSegs[i], DFController.Get().CurrentDFTime, forceFlush))
            {
                i--;
            }
        }
        // The parked list is walked after the open list has had the chance to move currentDRTime
        // forward.
        for (int i = 0; i < DataSegPendingTime.Count; i++)
        {
            if (ProcessDataSegIfFinished(DataSegPendingTime[i], DFController.Get().CurrentDFTime, forceFlush))
            {
                i--;
            }
        }

        ThreadPool.QueueUserWorkItem(
            delegate
            {
                WriteDataChunks();
            }
        );
    }

    /// <summary>
    /// Fills cacheEntry with its channel's samples from T1 to T2. Sources are tried in order:
    /// segments still in memory, the chunk being filled, recently queued chunks, and finally the
    /// file. Later sources are consulted only while the span is not fully loaded, and samples that
    /// no source holds stay zero.
    /// </summary>
    public override void ReadData(CacheEntry cacheEntry, out bool fileNotOpen)
    {
        lock (ReadDataSync)
        {
            long inTimeInFile = cacheEntry.T1;
            long outTimeInFile = cacheEntry.T2;
            fileNotOpen = false;

            StorageManagerCDS cds = (StorageManagerCDS)cacheEntry.Channel.ChannelDataSource;
            int channelFileIndex = cds.FileManagerIndex;

            // A fresh zeroed array of T2 - T1 floats, for example 2048 for 1000 to 3048.
            // DataLoaded is cleared so every span is looked up again.
            cacheEntry.Data = new float[(long)(cacheEntry.T2 - cacheEntry.T1)];
            cacheEntry.DataLoaded.Clear();

            // The file is read only when one is open and this channel is logged. hpfChannelInfo is
            // indexed here by the file manager index.
            bool lookInFile = ((CurrentOpenState != DFFileManager.OpenState.NotOpen) && hpfChannelInfo[channelFileIndex].LogThisChannel);
            
            if (cacheEntry.DataLoaded.IsSpanLoaded(cacheEntry.T1, cacheEntry.T2))
            {
            }
            else
            {
                // The segment lists are copied under the reader lock, so the maps are read without
                // holding it.
                DataSegList usDataSegList = new DataSegList();
                DataReadyRWLock.AcquireReaderLock(Int32.MaxValue);
                usDataSegList.Capacity = (DataSegs == null ? 0 : DataSegs.Count) +
                                         (DataSegPendingTime == null ? 0 : DataSegPendingTime.Count);
                if (DataSegs != null)
                    usDataSegList.AddRange(DataSegs);
                if (DataSegPendingTime != null)
                    usDataSegList.AddRange(DataSegPendingTime);
                DataReadyRWLock.ReleaseReaderLock();
                foreach (DataSeg ds in usDataSegList)
                {
                    MemoryMappedFile data = ds.DataMap[cds.FileManagerIndex];

                    if (data != null)
                    {
                        long dsInTime = ds.inT;
                        long dsOutTime = ds.outT;
                        int insertIndex;
                        int insertLengthAfterIndex;

                        int numSamplesToMove;
                        // Offsets are returned into the segment first, then into the entry. A
                        // segment from 1000 to 1500 and an entry from 1200 to 2000 give 200, 0 and
                        // 300.
                        Utilities.Utilities.FindTimeOverlap(dsInTime, dsOutTime, inTimeInFile, outTimeInFile,
                            out insertIndex, out insertLengthAfterIndex, out numSamplesToMove);

                        // Only samples already written into the segment are taken; the rest of
                        // its map is still zero.
                        if (numSamplesToMove>0 && ds.TimeSpans[cds.FileManagerIndex].IsSpanLoaded(dsInTime + insertIndex, dsInTime + insertIndex + numSamplesToMove))
                        {
                            var accessor = data.CreateViewAccessor(insertIndex * 4, numSamplesToMove * 4);
                            accessor.ReadArray(0, cacheEntry.Data, insertLengthAfterIndex, numSamplesToMove);
                            var min = new SampleTime(cacheEntry.T1 + insertLengthAfterIndex);
                            var max = new SampleTime(min + numSamplesToMove);
                            cacheEntry.DataLoaded.AddLoadedSpan(min, max);
                        }


                    }
                }
            }

            if (cacheEntry.DataLoaded.IsSpanLoaded(cacheEntry.T1, cacheEntry.T2))
            {
                
            }
            else
            {
                // With no file open and no write queue there is nothing to read from; the caller
                // is told the file is not open.
                if ((CurrentOpenState == DFFileManager.OpenState.NotOpen) && (mWriteDataQueue == null))
                {
                    fileNotOpen = true;
                    return;
                }

                // The chunk being filled is read under its own lock because a buffer handler may
                // be extending it. It is skipped when its whole span is already loaded.
                if (mWdcInProcess.SyncRoot != null)
                {
                    Object tLock = mWdcInProcess.SyncRoot;
                    lock (tLock)
                    {
                        if (!cacheEntry.DataLoaded.IsSpanLoaded(mWdcInProcess.InTime,mWdcInProcess.OutTime))
                        {
                            ReadDataFromWdc(cacheEntry, mWdcInProcess, channelFileIndex);
                        }
                    }
                }

                // Recently queued chunks cover the time between leaving mWdcInProcess and
                // appearing in the file index.
                object tLock2 = mLastFiveIn.SyncRoot;
                lock (tLock2)
                {
                    for (int i = 0; i < mLastFiveIn.Count; i++)
                    {
                        lock (mLastFiveIn[i].SyncRoot)
                        {
                            if (!cacheEntry.DataLoaded.IsSpanLoaded(mLastFiveIn[i].InTime,mLastFiveIn[i].OutTime))
                            {
                                ReadDataFromWdc(cacheEntry, mLastFiveIn[i], channelFileIndex);
                            }
                        }
                    }
                }
            }

            //if we still don't have all the data try the file
            if (lookInFile && !cacheEntry.DataLoaded.IsSpanLoaded(cacheEntry.T1, cacheEntry.T2))
            {
                ReadDataFromFile(cacheEntry, channelFileIndex);
            }

            // NumSamples is always the full span, whatever was found.
            cacheEntry.NumSamples = (int)(cacheEntry.T2-cacheEntry.T1);

        }
    }

    /// <summary>
    /// Copies the overlap of one in-memory chunk into the entry for one channel, and adds that
    /// channel's events from the chunk to the entry's data source. Each event slot holds only one
    /// channel's events, so its first event's channelIndex identifies the channel.
    /// </summary>
    private void ReadDataFromWdc(CacheEntry cacheEntry, WriteDataChunk wdc, int channelFileIndex)
    {
        long dataChunkInTimeInFile = wdc.InTime;
        long dataChunkOutTimeInFile = wdc.OutTime;

        int sourceIndex;
        int targetIndex;
        int numSamplesToCopy;
        // A chunk from 4096 to 8192 and an entry from 8000 to 9000 give a source offset of 3904, a
        // target offset of 0 and 192 samples.
        Utilities.Utilities.FindTimeOverlap(dataChunkInTimeInFile, dataChunkOutTimeInFile, cacheEntry.T1, cacheEntry.T2, out sourceIndex, out targetIndex,
            out numSamplesToCopy);
        
        if (numSamplesToCopy > 0)
        {
            foreach (DataChunk dc in wdc.DataChunks)
            {
                if (dc.ChannelIndex == channelFileIndex)
                {
                    Array.Copy(dc.Descriptor.Data, sourceIndex, cacheEntry.Data, targetIndex, numSamplesToCopy);

                    var min = new SampleTime(cacheEntry.T1 + targetIndex);
                    var max = new SampleTime(min + numSamplesToCopy);
                    cacheEntry.DataLoaded.AddLoadedSpan(min,max);
                    gWriteQueueHits++;

                }
            }

            // All of the chunk's events for the channel are added, including events outside the
            // entry's span.
            foreach (EventDataChunk edc in wdc.EventChunks)
            {
                if (edc.Events.Count == 0)
                {
                    continue;
                }

                if (edc.Events[0].channelIndex == channelFileIndex)
                {
                    lock (edc)
                    {
                        foreach (EventOccurrenceData eod in edc.Events)
                        {
                            EventOccurrence eo = eod.CreateEO();
                            cacheEntry.Channel.ChannelDataSource.AddEvent(eo);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the channel's samples and events for the entry from the chunks the index lists, by
    /// seeking the shared reader. fileAccessSync keeps a write from moving the file in between.
    /// </summary>
    private void ReadDataFromFile(CacheEntry cacheEntry, int channelFileIndex)
    {
        //during acquire there is a possiblility that we can lose a race condition
        //and some data in a queue will be accessed from the file rather than
        //being found in the write data queue.  This will correct itself
        //once the transfer is completed by the logging task and a buffer done
        //event is triggered, but until that time, any "data" that is returned
        //will be zeroed.

        //Note that this is not an issue if the file is already written (repaint old data).
        //Additionally, since data is not overwritten during acquire, it will be read
        //eventually once acquire is complete.

        lock (fileAccessSync)
        {
            lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
            {
                // IndexCount is raised together with each Add, so it matches the number of
                // descriptors.
                for (int chunkIndex = 0; chunkIndex < hpfIndexChunk.IndexCount; chunkIndex++)
                {
                    long chunkIn = hpfIndexChunk.IndexDescriptors[chunkIndex].DataStartIndex;
                    long chunkOut = hpfIndexChunk.IndexDescriptors[chunkIndex].DataStartIndex +
                                    hpfIndexChunk.IndexDescriptors[chunkIndex].PerChannelDataLengthInSamples;

                    // 20480 is the id WriteEvents gives event chunks. A chunk is taken when it
                    // holds T1 or starts inside T1 to T2.
                    if (hpfIndexChunk.IndexDescriptors[chunkIndex].ChunkId == 20480)
                    {
                        if ((((chunkIn <= cacheEntry.T1) && (chunkOut > cacheEntry.T1)) ||
                             (((chunkIn >= cacheEntry.T1) && (chunkIn < cacheEntry.T2)))))
                        {
                            //Read it...
                            hpfReader.Seek(hpfIndexChunk.IndexDescriptors[chunkIndex].FileOffset, SeekOrigin.Begin);

                            EventDataChunk[] chunk = FluffEventChunk(hpfReader.ReadEventDataChunk());

                            foreach (EventDataChunk edc in chunk)
                            {
                                if (edc.Events.Count == 0)
                                {
                                    continue;
                                }

                                if (edc.Events[0].channelIndex == channelFileIndex)
                                {
                                    foreach (EventOccurrenceData eod in edc.Events)
                                    {
                                        EventOccurrence eo = eod.CreateEO();
                                        cacheEntry.Channel.ChannelDataSource.AddEvent(eo);
                                    }

                                }
                            }
                        }
                    }
                    else if (hpfIndexChunk.IndexDescriptors[chunkIndex].ChunkId == 12288)
                    {
                        int sourceIndex;
                        int targetIndex;
                        int numSamplesToCopy;
                        Utilities.Utilities.FindTimeOverlap(chunkIn, chunkOut, cacheEntry.T1,
                            cacheEntry.T2, out sourceIndex, out targetIndex, out numSamplesToCopy);
                        if (numSamplesToCopy>0)
                        {
                            hpfReader.Seek(hpfIndexChunk.IndexDescriptors[chunkIndex].FileOffset, SeekOrigin.Begin);
                            DataChunkHeader header = hpfReader.ReadDataChunkHeader();
                            // The channel's byte length in the chunk header, at four bytes per
                            // float, must match the index's per-channel length. On a mismatch a
                            // warning is shown and the chunk is skipped, so that part stays
                            // unloaded.
                            if ((header.ChannelDescriptors[channelFileIndex].length/4) !=
                                hpfIndexChunk.IndexDescriptors[chunkIndex].PerChannelDataLengthInSamples)
                            {
                                Sysout.Get().DisplayUserMessage(EMessageSeverity.Warning,
                                    "Index and chunk header lengths do not match.\ncd len = " +
                                    (header.ChannelDescriptors[channelFileIndex].length/4) + "ix len = " +
                                    hpfIndexChunk.IndexDescriptors[chunkIndex].PerChannelDataLengthInSamples);
                            }
                            else
                            {
                                hpfReader.ReadDataChunkSingle(header, channelFileIndex, sourceIndex, targetIndex, numSamplesToCopy, cacheEntry.Data);
                                var min = new SampleTime(cacheEntry.T1 + targetIndex);
                                var max = new SampleTime(min + numSamplesToCopy);
                                cacheEntry.DataLoaded.AddLoadedSpan(min,max);

                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the file named by DSN for an acquisition and writes its header, channel and event
    /// definition chunks. When channels are selected for logging, it also opens a separate read
    /// handle so ReadData can reach chunks already written. The state ends as ReadWrite, or as
    /// Write when no channels are selected.
    /// </summary>
    public void OpenFileForReadWrite(DateTime recordingDataTime, DBTestRun testRun, DBSetRun setRun, DBRepRun repRun, String comments)
    {
        try
        {
            if (hpfWriter.binaryWriter != null)
            {
                hpfWriter.Close();
            }

            //Make sure the file path exists...
            String tPath = DSN.Substring(0, DSN.LastIndexOf(Path.DirectorySeparatorChar));
            // The directory part of DSN, everything before the last separator, is created if
            // missing. DSN must contain a separator, because Substring throws on -1.
            if (!Directory.Exists(tPath))
            {
                Directory.CreateDirectory(tPath);
            }

            // Opened before OpenFileForWrite, which hands this handle to the writer.
            mUnbufferedFileIntf = new OpenFileNoBuff(DSN, FileAccess.ReadWrite);
            OpenFileForWrite(recordingDataTime, testRun, setRun, repRun, comments);

            if (mHaveChannelsSelectedForLogging)
            {
                if (hpfReader.binaryReader != null)
                {
                    hpfReader.Close();
                }
                // The read handle is opened after the writer has created the file, so it opens an
                // existing file.
                mUnbufferedFileIntfR = new OpenFileNoBuff(DSN, FileAccess.Read);
                hpfReader.Open(mUnbufferedFileIntfR);

                mOpenState = OpenState.ReadWrite;        
            }
        }
        catch (HPFException)
        {
            throw;
        }
    }


    /// <summary>
    /// Same sequence as OpenFileForReadWrite, differing only in the writer's open call.
    /// </summary>
    public void OpenFileForReadWrite_FileUtil_ONLY(DateTime recordingDataTime, DBTestRun testRun, DBSetRun setRun, DBRepRun repRun, String comments)
    {
        try
        {
            if (hpfWriter.binaryWriter != null)
            {
                hpfWriter.Close();
            }

            //Make sure the file path exists...
            String tPath = DSN.Substring(0, DSN.LastIndexOf(Path.DirectorySeparatorChar));
            if (!Directory.Exists(tPath))
            {
                Directory.CreateDirectory(tPath);
            }

            mUnbufferedFileIntf = new OpenFileNoBuff(DSN, FileAccess.ReadWrite);
            OpenFileForWrite_FileUtil_ONLY(recordingDataTime, testRun, setRun, repRun, comments);

            if (mHaveChannelsSelectedForLogging)
            {
                if (hpfReader.binaryReader != null)
                {
                    hpfReader.Close();
                }
                mUnbufferedFileIntfR = new OpenFileNoBuff(DSN, FileAccess.Read);
                hpfReader.Open(mUnbufferedFileIntfR);

                mOpenState = OpenState.ReadWrite;
            }
        }
        catch (HPFException)
        {
            throw;
        }
    }

    /// <summary>
    /// Opens the writer on the write handle, records index entries for the header and the channel
    /// information chunk, then writes the controller's event definitions if there are any. It needs
    /// the hpfIndexChunk created by a Prepare method.
    /// </summary>
    private void OpenFileForWrite(DateTime recordingDate, DBTestRun testRun, DBSetRun setRun, DBRepRun repRun, String comments)
    {
        FileInfo tFileInfo = new FileInfo(DSN);
        ulong dfReserveFreeBytesAvail;
        ulong dfTotalBytes;
        ulong dfFreeBytesAvail;

        Utility.GetDiskFreeSpace(tFileInfo.Directory.Root.ToString(), out dfReserveFreeBytesAvail,
            out dfTotalBytes, out dfFreeBytesAvail);

        // The threshold is a tenth of dfReserveFreeBytesAvail: 200000000000 bytes give
        // 20000000000, and writes stop once the run has written more than that.
        mDriveSpaceThreshold = (long) (dfReserveFreeBytesAvail - ((double) dfReserveFreeBytesAvail*0.9));

        mTotalBytesWritten += hpfWriter.Open(mUnbufferedFileIntf, recordingDate, testRun, setRun, repRun, comments);


        IndexDescriptor indDesc;

        indDesc = new IndexDescriptor();
        // 4096 marks the header chunk that Open wrote at offset 0.
        indDesc.ChunkId = 4096;
        indDesc.DataStartIndex = -1;
        indDesc.GroupId = 0;
        indDesc.FileOffset = 0;
        indDesc.PerChannelDataLengthInSamples = -1;
        lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
        {
            hpfIndexChunk.IndexDescriptors.Add(indDesc);
            hpfIndexChunk.IndexCount++;
        }

        //ChannelInfo
        indDesc = new IndexDescriptor();
        indDesc.ChunkId = 8192;
        indDesc.DataStartIndex = -1;
        indDesc.GroupId = 0;
        // The offset is taken before the chunk is written, so it points at the chunk's start.
        indDesc.FileOffset = hpfWriter.binaryWriter.BaseStream.Position;
        indDesc.PerChannelDataLengthInSamples = -1;
        mTotalBytesWritten += hpfWriter.AddChannelInformationChunk(hpfChannelInfo, 0);
        lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
        {
            hpfIndexChunk.IndexDescriptors.Add(indDesc);
            hpfIndexChunk.IndexCount++;
        }

        EventDefinitionList edl = DFController.Get().EDList;
        if (edl.Count > 0)
        {
            EventDefinitionChunk edc = new EventDefinitionChunk();
            edc.NumberOfDefinitions = edl.Count;
            edc.EventDefinitions = new EventDefinitionData[edc.NumberOfDefinitions];
            for (int i = 0; i < edl.Count; i++)
            {
                edc.EventDefinitions[i] = new EventDefinitionData();
                edc.EventDefinitions[i].CreateFromED(edl[i]);
                // ClassID is the definition's position in the controller's list.
                edc.EventDefinitions[i].ClassID = i;
            }
            WriteEventDefinitionChunk(edc);
        }

        // Write for now; OpenFileForReadWrite may change it to ReadWrite.
        mOpenState = OpenState.Write;
    }

    /// <summary>
    /// Same as OpenFileForWrite, but opens the writer with Open_FileUtil_ONLY.
    /// </summary>
    private void OpenFileForWrite_FileUtil_ONLY(DateTime recordingDate, DBTestRun testRun, DBSetRun setRun, DBRepRun repRun, String comments)
    {
        FileInfo tFileInfo = new FileInfo(DSN);
        ulong dfReserveFreeBytesAvail;
        ulong dfTotalBytes;
        ulong dfFreeBytesAvail;

        Utility.GetDiskFreeSpace(tFileInfo.Directory.Root.ToString(), out dfReserveFreeBytesAvail,
            out dfTotalBytes, out dfFreeBytesAvail);

        mDriveSpaceThreshold = (long)(dfReserveFreeBytesAvail - ((double)dfReserveFreeBytesAvail * 0.9));

        mTotalBytesWritten += hpfWriter.Open_FileUtil_ONLY(mUnbufferedFileIntf, recordingDate, testRun, setRun, repRun, comments);


        IndexDescriptor indDesc;

        indDesc = new IndexDescriptor();
        indDesc.ChunkId = 4096;
        indDesc.DataStartIndex = -1;
        indDesc.GroupId = 0;
        indDesc.FileOffset = 0;
        indDesc.PerChannelDataLengthInSamples = -1;
        lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
        {
            hpfIndexChunk.IndexDescriptors.Add(indDesc);
            hpfIndexChunk.IndexCount++;
        }

        //ChannelInfo
        indDesc = new IndexDescriptor();
        indDesc.ChunkId = 8192;
        indDesc.DataStartIndex = -1;
        indDesc.GroupId = 0;
        indDesc.FileOffset = hpfWriter.binaryWriter.BaseStream.Position;
        indDesc.PerChannelDataLengthInSamples = -1;
        mTotalBytesWritten += hpfWriter.AddChannelInformationChunk(hpfChannelInfo, 0);
        lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
        {
            hpfIndexChunk.IndexDescriptors.Add(indDesc);
            hpfIndexChunk.IndexCount++;
        }

        EventDefinitionList edl = DFController.Get().EDList;
        if (edl.Count > 0)
        {
            EventDefinitionChunk edc = new EventDefinitionChunk();
            edc.NumberOfDefinitions = edl.Count;
            edc.EventDefinitions = new EventDefinitionData[edc.NumberOfDefinitions];
            for (int i = 0; i < edl.Count; i++)
            {
                edc.EventDefinitions[i] = new EventDefinitionData();
                edc.EventDefinitions[i].CreateFromED(edl[i]);
                edc.EventDefinitions[i].ClassID = i;
            }
            WriteEventDefinitionChunk(edc);
        }

        mOpenState = OpenState.Write;
    }

    /// <summary>
    /// Writes an event definition chunk at the writer's position and indexes it under 16384. If the
    /// write throws, no index entry is added.
    /// </summary>
    public void WriteEventDefinitionChunk(EventDefinitionChunk edc)
    {
        IndexDescriptor indDesc;
        indDesc = new IndexDescriptor();
        indDesc.ChunkId = 16384;
        indDesc.DataStartIndex = -1;
        indDesc.GroupId = 0;
        indDesc.FileOffset = hpfWriter.binaryWriter.BaseStream.Position;
        indDesc.PerChannelDataLengthInSamples = -1;
        try
        {
            mTotalBytesWritten += hpfWriter.AddEventDefinitionChunk(edc);
        }
        catch (HPFException)
        {
            throw;
        }
        lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
        {
            hpfIndexChunk.IndexDescriptors.Add(indDesc);
            hpfIndexChunk.IndexCount++;
        }
    }

    /// <summary>
    /// Reads only the header and channel list of the file named by DSN, then closes it again,
    /// leaving the state NotOpen while both fields stay set. Refused while this instance is
    /// writing.
    /// </summary>
    public void ReadChannelInfoAndClose()
    {
        if ((mOpenState == OpenState.ReadWrite) || (mOpenState == OpenState.Write))
        {
            throw new HPFException("Cannot open file, EW4 is currently writing to disk.");
        }
        try
        {
            if (hpfReader.binaryReader != null)
            {
                hpfReader.Close();
            }

            mUnbufferedFileIntfR = new OpenFileNoBuff(DSN, FileAccess.Read);
            hpfReader.Open(mUnbufferedFileIntfR);

            hpfFileHeader = hpfReader.ReadFileHeaderChunk();
            hpfChannelInfo = hpfReader.ReadChannelInformationChunk();
            CloseFile();
        }
        catch (HPFException)
        {
            hpfReader.Close();
            throw;
        }
    }

    /// <summary>
    /// Opens DSN for reading. It loads the header, channel list and index, rebuilding the index
    /// when the header has none, sets the time range, and rejects files with any channel type other
    /// than randomDataChannel. Any HPFException closes the reader before propagating.
    /// </summary>
    public void OpenFileForRead()
    {
        if ((mOpenState == OpenState.ReadWrite) || (mOpenState == OpenState.Write))
        {
            throw new HPFException("Cannot open file, EW4 is currently writing to disk.");
        }
        try
        {
            if (hpfReader.binaryReader != null)
            {
                hpfReader.Close();
            }

            mUnbufferedFileIntfR = new OpenFileNoBuff(DSN, FileAccess.Read);
            hpfReader.Open(mUnbufferedFileIntfR);

            hpfFileHeader = hpfReader.ReadFileHeaderChunk();
            hpfChannelInfo = hpfReader.ReadChannelInformationChunk();

            long indexOffset = hpfFileHeader.IndexChunkOffset;

            // An index offset of zero means no index was written, so the index is rebuilt from the
            // chunks themselves. The header is then read again and its offset taken afresh; if it
            // is still zero, no index is loaded and the time range is left as it was.
            if ((indexOffset == 0) && (mOpenState!=OpenState.Write))
            {
                if (!RebuildIndexChunk())
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.Critical,
                        "Unable to rebuild index for corrupt file, " + DSN + " cannot be opened.");
                    hpfReader.Close();
                    throw new HPFException("Invalid File Format.");
                }
                else
                {
                    hpfFileHeader = hpfReader.ReadFileHeaderChunk();
                    indexOffset = hpfFileHeader.IndexChunkOffset;
                }
            }
            if (indexOffset != 0)
            {
                hpfIndexChunk = hpfReader.PeekIndexChunk(indexOffset);
                InitStartEndTime();
            }

            for (int i = 0; i < hpfChannelInfo.Count; i++)
            {
                // Every channel must be randomDataChannel; a single other type refuses the whole
                // file.
                if (hpfChannelInfo[i].ChannelType == HpfChannelType.randomDataChannel)
                {
                    //ok
                }
                else
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.Critical,
                        "Unsupported HPF Channel Type in file : " + hpfChannelInfo[i].ChannelType.ToString() +
                        " File will not be opened.");
                    hpfReader.Close();
                    throw new HPFException("Unsupported HPF Channel Type.");
                }
            }

            mOpenState = OpenState.Read;

        }
        catch (HPFException)
        {
            hpfReader.Close();
            throw;
        }
    }

    /// <summary>
    /// Builds a new index by walking the file's chunks from the start by their generic headers,
    /// writes it where the last chunk ends, and reopens the reader. Returns false, with the file
    /// unchanged, when no channel information chunk exists.
    /// </summary>
    private bool RebuildIndexChunk()
    {
        try
        {
            // Showing the warning is best effort; a failure there does not stop the rebuild.
            Sysout.Get().DisplayUserMessage(EMessageSeverity.Warning, "Rebuilding missing file index");
        }
        catch
        {
            //do nothing...
        }

        hpfIndexChunk = new IndexChunk();
        hpfIndexChunk.GenericHeader.ChunkId = 24576;
        hpfIndexChunk.IndexCount = 0;
        hpfIndexChunk.IndexDescriptors = new IndexDescriptorList();

        IndexDescriptor indDesc;
        long position;
        GenericHeader gh;
        long continiuingPoint;
        DataChunkHeader dataChunkHead;

        // The channel information entry goes first and is not added again in the walk, which has
        // no case for 8192.
        if (!FindAndBuildChannelInfoChunk(out indDesc))
        {
            return false;
        }
        else
        {
            lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
            {
                hpfIndexChunk.IndexDescriptors.Add(indDesc);
                hpfIndexChunk.IndexCount++;
            }
        }

        hpfReader.Seek(0, SeekOrigin.Begin);
        continiuingPoint = 0;
        bool done = false;
        do
        {
            position = hpfReader.Position;
            gh = hpfReader.PeekGenericHeader();
            switch (gh.ChunkId)
            {
                case 12288:
                    dataChunkHead = hpfReader.PeekDataChunkHeader();
                    indDesc.ChunkId = 12288;
                    indDesc.DataStartIndex = dataChunkHead.DataStartIndex;
                    indDesc.GroupId = 0;
                    indDesc.FileOffset = position;
                    // WriteData records one per-channel length for all channels, so channel 0's
                    // byte length divided by its sample size gives the count. For example, 32768
                    // bytes at 4 bytes per sample are 8192 samples.
                    int numSamples = dataChunkHead.ChannelDescriptors[0].length/
                                     hpfChannelInfo[0].GetSampleSizeInBytes();
                    indDesc.PerChannelDataLengthInSamples = numSamples;
                    lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
                    {
                        hpfIndexChunk.IndexDescriptors.Add(indDesc);
                        hpfIndexChunk.IndexCount++;
                    }
                    break;
                case 16384:
                    indDesc.ChunkId = 16384;
                    indDesc.DataStartIndex = -1;
                    indDesc.GroupId = 0;
                    indDesc.FileOffset = position;
                    indDesc.PerChannelDataLengthInSamples = -1;
                    lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
                    {
                        hpfIndexChunk.IndexDescriptors.Add(indDesc);
                        hpfIndexChunk.IndexCount++;
                    }
                    break;
                case 20480:
                    // The chunk is read only to learn its first event's time. The reader is then
                    // put back at the header so the walk continues from there.
                    EventDataChunk eventDataChunk = hpfReader.ReadEventDataChunk();
                    hpfReader.Seek(position, SeekOrigin.Begin);
                    indDesc.ChunkId = 20480;
                    // Rebuilt event entries carry the first event's time and a length of -1, so
                    // ReadDataFromFile matches them only when that time lies inside the requested
                    // span.
                    indDesc.DataStartIndex = eventDataChunk.Events[0].EventTime;
                    indDesc.GroupId = 0;
                    indDesc.FileOffset = position;
                    indDesc.PerChannelDataLengthInSamples = -1;
                    lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
                    {
                        hpfIndexChunk.IndexDescriptors.Add(indDesc);
                        hpfIndexChunk.IndexCount++;
                    }
                    break;
                case 4096:
                    indDesc.ChunkId = 4096;
                    indDesc.DataStartIndex = -1;
                    indDesc.GroupId = 0;
                    indDesc.FileOffset = position;
                    indDesc.PerChannelDataLengthInSamples = -1;
                    lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
                    {
                        hpfIndexChunk.IndexDescriptors.Add(indDesc);
                        hpfIndexChunk.IndexCount++;
                    }
                    break;
            }


            // The walk ends at the last chunk, or at a zero-sized header, which could not be
            // stepped over.
            if (((position + gh.ChunkSize) >= hpfReader.fileStream.Length) || (gh.ChunkSize == 0))
            {
                done = true;
            }
            else
            {
                hpfReader.Seek(gh.ChunkSize, SeekOrigin.Current);
            }
            // The end of the last chunk seen, which is where the index is written.
            continiuingPoint = position + gh.ChunkSize;
        } while (!done);
        hpfReader.Close();

        // The reader is closed first, and the writer opens the file on its own only to append the
        // index.
        hpfWriter.MinimalOpen(DSN);
        hpfWriter.binaryWriter.BaseStream.Position = continiuingPoint;
        hpfWriter.AddIndexChunk(hpfIndexChunk.IndexDescriptors);
        hpfWriter.Flush();
        hpfWriter.Close();

        mUnbufferedFileIntfR = new OpenFileNoBuff(DSN, FileAccess.Read);
        hpfReader.Open(mUnbufferedFileIntfR);

        return true;
    }

    /// <summary>
    /// Scans chunk headers from offset 0 for the first chunk with id 8192 and returns its index
    /// entry. Returns false when the file ends first, leaving idx as an empty descriptor.
    /// </summary>
    private bool FindAndBuildChannelInfoChunk(out IndexDescriptor idx)
    {
        hpfReader.Seek(0, SeekOrigin.Begin);
        bool done = false;
        bool retVal = false;

        long position = 0;
        idx = new IndexDescriptor();
        do
        {
            position = hpfReader.Position;

            GenericHeader gh = hpfReader.PeekGenericHeader();
            if (gh.ChunkId == 8192)
            {
                idx.ChunkId = 8192;
                idx.DataStartIndex = -1;
                idx.GroupId = 0;
                idx.FileOffset = position;
                idx.PerChannelDataLengthInSamples = -1;
                retVal = true;
                done = true;
            }

            if (done)
            {
                break;
            }

            if ((position + gh.ChunkSize) >= hpfReader.fileStream.Length)
            {
                done = true;
            }
            else
            {
                hpfReader.Seek(gh.ChunkSize, SeekOrigin.Current);
            }
        } while (!done);

        return retVal;
    }

    /// <summary>
    /// Sets the file's time range from the first and last data entries of the index, loads the
    /// file's event definitions into the controller, and announces the range. With no data entries,
    /// the range is 0 to 1.
    /// </summary>
    private void InitStartEndTime()
    {
        //first data chunk
        mFirstAvailableTime = new SampleTime(0);

        for (int i = 0; i < hpfIndexChunk.IndexCount; i++)
        {
            if (hpfIndexChunk.IndexDescriptors[i].ChunkId == 12288)
            {
                mFirstAvailableTime = new SampleTime(hpfIndexChunk.IndexDescriptors[i].DataStartIndex);
                break;
            }
        }
        //last data chunk
        mLastAvailableTime = new SampleTime(1);

        for (int i = (int) (hpfIndexChunk.IndexCount - 1); i >= 0; i--)
        {
            if (hpfIndexChunk.IndexDescriptors[i].ChunkId == 12288)
            {
                // The end is the last data chunk's start plus its length, for example 40960 + 8192
                // = 49152.
                mLastAvailableTime = new SampleTime(hpfIndexChunk.IndexDescriptors[i].DataStartIndex +
                                                  hpfIndexChunk.IndexDescriptors[i].PerChannelDataLengthInSamples);
                break;
            }
        }

        //find and read the event def chunk...
        for (int i = 0; i < hpfIndexChunk.IndexCount; i++)
        {
            if (hpfIndexChunk.IndexDescriptors[i].ChunkId == 16384)
            {
                hpfReader.Seek(hpfIndexChunk.IndexDescriptors[i].FileOffset, SeekOrigin.Begin);

                EventDefinitionChunk edc = hpfReader.ReadEventDefinitionChunk();
                // The controller's event definitions are replaced with the file's, taken from the
                // first definition chunk only.
                DFController.Get().EDList = new EventDefinitionList();
                for (int j = 0; j < edc.NumberOfDefinitions; j++)
                {
                    EventDefinition ced = edc.EventDefinitions[j].CreateED();
                    DFController.Get().EDList.Add(ced);
                }
                break;
            }
        }

        // The controller's last time is only ever raised here, never lowered. The file's range is
        // then sent to every internal channel.
        DFController.Get().LastAvailableTime=SampleTime.Max(DFController.Get().LastAvailableTime, LastAvailableTime);
        PropagateTimeAvailable();
    }

    /// <summary>
    /// Tells each internal channel's data source that FirstAvailableTime to LastAvailableTime is
    /// available.
    /// </summary>
    public void PropagateTimeAvailable()
    {
        foreach (StorageManagerChannel smc in OwnerBlock.InternalChannels(this))
        {
            smc.LocalChannelDataSource.RaiseTimeAvailable(smc, FirstAvailableTime, LastAvailableTime);
        }
    }

    /// <summary>
    /// Closes every handle, the reader and the writer, whatever fails. Each close has its own try,
    /// so one failure does not leave the others open. The state is set to NotOpen first.
    /// </summary>
    public void ForceCloseFile()
    {
        mOpenState = OpenState.NotOpen;
        try
        {
            mUnbufferedFileIntf.closeReadStream();
        }
        catch (Exception)
        {
            //do nothing...
        }
        try
        {
            mUnbufferedFileIntf.closeWriteStream();
        }
        catch (Exception)
        {
            //do nothing...
        }

        try
        {
            mUnbufferedFileIntfR.closeReadStream();
        }
        catch (Exception)
        {
            //do nothing...
        }
        try
        {
            mUnbufferedFileIntfR.closeWriteStream();
        }
        catch (Exception)
        {
            //do nothing...
        }

        try
        {
            hpfReader.Close();
        }
        catch (Exception)
        {
            //do nothing...
        }

        try
        {
            hpfWriter.Close();
        }
        catch (Exception)
        {
            //do nothing...
        }
    }

    /// <summary>
    /// Closes whichever of the reader and writer is open. The state becomes NotOpen only when at
    /// least one of them was open.
    /// </summary>
    public void CloseFile()
    {
        try
        {
            if (hpfReader.binaryReader != null)
            {
                mOpenState = OpenState.NotOpen;
                hpfReader.Close();
            }

            if (hpfWriter.binaryWriter != null)
            {
                mOpenState = OpenState.NotOpen;
                hpfWriter.Close();
            }
        }
        catch (HPFException)
        {
            throw;
        }
    }

    /// <summary>
    /// Appends a full data chunk at the writer's position and indexes it under 12288 with its start
    /// and per-channel length; a chunk from 4096 to 8192 gives DataStartIndex 4096 and length 4096.
    /// Nothing happens unless the chunk is marked for logging and the file is open for writing.
    /// </summary>
    public void WriteData(WriteDataChunk dataChunk)
    {
        lock (fileAccessSync)
        {
            // Locks are taken as fileAccessSync, then the index lock, the same order
            // ReadDataFromFile uses.
            lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
            {
                if (dataChunk.LogTheseChunks)
                {
                    if ( (mOpenState == OpenState.Write) || (mOpenState == OpenState.ReadWrite))
                    {
                        //write out a chunk...
                        IndexDescriptor indDesc;
                        indDesc = new IndexDescriptor();
                        indDesc.ChunkId = 12288;
                        indDesc.DataStartIndex = dataChunk.InTime;
                        indDesc.GroupId = 0;
                        if ((mOpenState == OpenState.Write) || (mOpenState == OpenState.ReadWrite))
                        {
                            indDesc.FileOffset = hpfWriter.binaryWriter.BaseStream.Position;
                        }
                        else
                        {
                            indDesc.FileOffset = -1;
                        }
                        indDesc.PerChannelDataLengthInSamples = dataChunk.OutTime - dataChunk.InTime;
                        try
                        {
                            mTotalBytesWritten += hpfWriter.AddDataChunk(dataChunk);
                        }
                        catch (HPFException ex)
                        {
                            Trace.WriteLine("Error adding data chunk: " + ex);
                        }
                        lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
                            {
                            hpfIndexChunk.IndexDescriptors.Add(indDesc);
                            hpfIndexChunk.IndexCount++;
                            }

                            // Once the bytes written pass the threshold, every further write asks
                            // the controller to stop.
                            if (mTotalBytesWritten > mDriveSpaceThreshold)
                            {
                            //Signal Stop...
                                DFController.Get().StopDF();
                            }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the events of all channels of one chunk as a single event chunk, indexed under 20480
    /// with the data chunk's time span so ReadDataFromFile finds it by time. A chunk without events
    /// writes nothing.
    /// </summary>
    public void WriteEvents(WriteDataChunk dataChunk)
    {
        
        long totalEvents=0;

        foreach (EventDataChunk edc in dataChunk.EventChunks)
        {
            totalEvents += edc.NumberOfEvents;
        }

        if (totalEvents==0)
        {
            return;
        }
        lock (fileAccessSync)
        {
            lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
            {
                if (dataChunk.LogTheseChunks)
                {
                    if ((mOpenState == OpenState.Write) || (mOpenState == OpenState.ReadWrite))
                    {
                        //write out a chunk...
                        IndexDescriptor indDesc;
                        indDesc = new IndexDescriptor();
                        indDesc.ChunkId = 20480;
                        indDesc.DataStartIndex = dataChunk.InTime;
                        indDesc.GroupId = 0;
                        indDesc.FileOffset = hpfWriter.binaryWriter.BaseStream.Position;
                        indDesc.PerChannelDataLengthInSamples =
                            dataChunk.OutTime - dataChunk.InTime;
                        try
                        {
                            // Each event keeps its channelIndex through the merge, so
                            // FluffEventChunk can split the events by channel again when reading.
                            mTotalBytesWritten += hpfWriter.AddEventChunk(FlattenEventChunks(dataChunk.EventChunks));
                        }
                        catch (HPFException)
                        {
                            throw;
                        }
                        lock (hpfIndexChunk.IndexDescriptors.SyncRoot)
                        {
                            hpfIndexChunk.IndexDescriptors.Add(indDesc);
                            hpfIndexChunk.IndexCount++;
                        }

                        if (mTotalBytesWritten > mDriveSpaceThreshold)
                        {
                            //Signal Stop...
                            DFController.Get().StopDF();
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Concatenates the per-channel event lists in channel order into one chunk whose
    /// NumberOfEvents is the total.
    /// </summary>
    protected static EventDataChunk FlattenEventChunks(EventDataChunk[] chanSeperatedEventChunks)
    {
        EventDataChunk retVal = new EventDataChunk();
        foreach (EventDataChunk edc in chanSeperatedEventChunks)
        {
            retVal.Events.AddRange(edc.Events);
        }
        retVal.NumberOfEvents = retVal.Events.Count;
        return retVal;
    }

    /// <summary>
    /// Splits a merged event chunk back into one chunk per channel, sized by the highest
    /// channelIndex found: events on channels 0 and 2 give three chunks, with the middle one empty.
    /// An empty input gives an empty array.
    /// </summary>
    protected static EventDataChunk[] FluffEventChunk(EventDataChunk unSeperatedEventChunks)
    {
        if (unSeperatedEventChunks.NumberOfEvents == 0)
        {
            return new EventDataChunk[0];
        }

        int channels = 0;
        foreach (EventOccurrenceData eod in unSeperatedEventChunks.Events)
        {
            channels = Math.Max(channels, eod.channelIndex + 1);
        }
        EventDataChunk[] retVal = new EventDataChunk[channels];
        for (int i = 0; i < retVal.Length; i++)
        {
            retVal[i] = new EventDataChunk();
            // Each list is sized for the total count, then trimmed once it is filled.
            retVal[i].Events.Capacity = (int) unSeperatedEventChunks.NumberOfEvents;
        }

        foreach (EventOccurrenceData eod in unSeperatedEventChunks.Events)
        {
            retVal[eod.channelIndex].Events.Add(eod);
        }

        foreach (EventDataChunk c in retVal)
        {
            c.NumberOfEvents = c.Events.Count;
            c.Events.TrimExcess();
        }
        return retVal;
    }

    /// <summary>
    /// Finishes a file being written: it writes the partly filled chunk, appends the index, closes
    /// the writer, sets the state to Read and raises FileClosedEvent. It runs once per file; the
    /// flag is set first so later calls and queue workers return at once.
    /// </summary>
    public void WriteIndexAndCloseFile()
    {
        if ((mOpenState != OpenState.Write) && (mOpenState != OpenState.ReadWrite))
        {
            return;
        }
        if (IndexWrittenAndFileClosed)
        {
            return;
        }
        IndexWrittenAndFileClosed = true;
        try
        {
            // The in-process chunk is written only if every channel has a descriptor with data,
            // which means at least one block arrived since the last full chunk.
            bool allValid = true;
            for (int i = 0; i < mWdcInProcess.DataChunks.Length; i++)
            {
                if (mWdcInProcess.DataChunks[i].Descriptor == null || mWdcInProcess.DataChunks[i].Descriptor.Data == null)
                {
                    allValid = false;
                    break;
                }
            }

            if (allValid)
            {
                WriteData(mWdcInProcess);
                WriteEvents(mWdcInProcess);

            }
            
            lock (fileAccessSync)
            {
                // Pending bytes are flushed before the index is appended at the writer's position.
                hpfWriter.Flush();


            
                long position = hpfWriter.binaryWriter.BaseStream.Position;
                mTotalBytesWritten += hpfWriter.AddIndexChunk(IndexChunk.IndexDescriptors);

                hpfWriter.Flush();
                hpfWriter.Close();

                // Read marks the file as complete. ReadData still counts it as open and keeps
                // looking in it.
                mOpenState = OpenState.Read;


                if (FileClosedEvent!=null)
                {
                    HpfFileClosedEventArgs args=new HpfFileClosedEventArgs();
                    args.mFile = DSN;
                    FileClosedEvent(this, args);


                }
            }
        }
        catch (HPFException)
        {
            throw;
        }
    }

    /// <summary>
    /// Direct lookup by file manager index; an index outside the list throws.
    /// </summary>
    public ChannelInformation GetChannelInformation(int index)
    {
        return hpfChannelInfo[index];
    }

    /// <summary>
    /// Returns the first entry with exactly this name, or null if there is none.
    /// </summary>
    public ChannelInformation GetChannelInformation(String channelName)
    {
        ChannelInformation retVal = null;
        foreach (ChannelInformation ci in hpfChannelInfo)
        {
            if (ci.Name == channelName)
            {
                retVal = ci;
                break;
            }
        }
        return retVal;
    }
#endregion
    }




}

/*
 * Storage block of the data flow: it records live time series into one hpf file and audio or video
 * into one capture file per source, and replays stored hpf files as channel data sources.
 * MakeCDPConnections first builds the file managers from the channel data paths, then makes a
 * StorageManagerChannel and a ChannelPair per upstream channel, or per file channel for stored
 * files. MakeOneCDS then gives each channel a StorageManagerCDS. Setting CurrentDataset names the
 * output files, StartDF opens them and registers them in the database, and HookInputCDSs routes
 * upstream data through ProcessTimeAvailable and ProcessDataReady into the file managers. StopDF
 * flushes and closes the hpf and marks the file mappings.
 */
using System;
using System.Collections.Generic;
using Base;
using System.IO;
using NationalInstruments.DAQmx;
using System.Windows.Input;
using Utilities;
using DF.HPFInterface;
using DF.SignalCache;

namespace DF
{
    public class DFStorageManager : DFBlockBase
    {
        static Logger logger = new Logger("StorageManager");

        /// <summary>
        /// Shared by all instances and not reset here, so file numbers keep counting up across
        /// runs; the CurrentDataset setter both searches it forward and advances it.
        /// </summary>
        static int mRunNumber = 0;

        #region fields...
        private HPFFileManager mInputSignalFileManager;
        private HPFFileManager mOutputSignalFileManager;
        private FileManagerList mAVFileManagers;
        private FileManagerList mOutputSignalFileManagers;
        private ChannelPairList mChannelMapping;
        private Base.DBFileMapping mInputFileMapping;
        private FileMappingsList mAVFileMappings;
        /// <summary>
        /// Paths of files written in preview runs, deleted at the next StartDF or when this object
        /// is finalized; a path stays listed while its deletion fails.
        /// </summary>
        private List<string> mPreviewFiles = new List<string>();
        private DBDataset mCurrentDataset = new DBDataset("Default");
        private DateTime mImportedDataRecordingTimestamp;
        private bool mUseImportedDataTimestamp;
        #endregion fields...

        #region construction...
        public DFStorageManager()
            : base()
        {
            mChannelMapping = new ChannelPairList();
        }
        ~DFStorageManager()
        {
            DeletePreviewFiles();
        }
        #endregion construction...

        #region properties...
        public HPFFileManager InputSignalFileManager
        {
            get
            {
                return mInputSignalFileManager;
            }
            set
            {
                mInputSignalFileManager = value;
            }
        }
        public HPFFileManager OutputSignalFileManager
        {
            get
            {
                return mOutputSignalFileManager;
            }
            set
            {
                mOutputSignalFileManager = value;
            }
        }
        public FileManagerList AVFileManagers
        {
            get
            {
                return mAVFileManagers;
            }
            set
            {
                mAVFileManagers = value;
            }
        }
        public FileManagerList OutputSignalFileManagers
        {
            get
            {
                return mOutputSignalFileManagers;
            }
            set
            {
                mOutputSignalFileManagers = value;
            }
        }
        public ChannelPairList ChannelMapping
        {
            get
            {
                return mChannelMapping;
            }
            set
            {
                mChannelMapping = value;
            }
        }
        public DBFileMapping InputFileMapping
        {
            get
            {
                return mInputFileMapping;
            }
        }
        public FileMappingsList AVFileMappings
        {
            get
            {
                return mAVFileMappings;
            }
        }
        public DBDataset CurrentDataset
        {
            // Setting the dataset names this run's output files. The hpf name is
            // DatasetRootName.N.hpf in the run's sample data folder, with N raised until no such
            // file exists. AV files use the same N with their type's extension, so dataset Run
            // with N at 4 gives Run.4.hpf and Run.4.avi. N is advanced once more at the end, so
            // the next setting starts past this run.
            set
            {
                mCurrentDataset = value;
                if (mInputSignalFileManager != null)
                {
                    // The increment sits after && so it runs only when the file already exists;
                    // its > 0 test then keeps the loop going while the counter stays positive.
                    do
                    {
                        // The name is rebuilt from scratch on each pass because the next line
                        // prefixes the folder to DSN.
                        mInputSignalFileManager.DSN = mCurrentDataset.DatasetRootName + "." + mRunNumber.ToString() + ".hpf";
                        mInputSignalFileManager.DSN = DFController.Get().ThisRunSampleDataPath + System.IO.Path.DirectorySeparatorChar + mInputSignalFileManager.DSN;
                    } while (System.IO.File.Exists(mInputSignalFileManager.DSN) && ++mRunNumber > 0);
                }

                foreach (AVFileManager avFM in mAVFileManagers)
                {
                    avFM.DSN = mCurrentDataset.DatasetRootName + "." + mRunNumber.ToString();
                    // File types other than wav, mpg and avi get no extension.
                    switch (avFM.FileType)
                    {
                        case EMMFileType.eWav:
                            avFM.DSN += ".wav";
                            break;
                        case EMMFileType.eMpg:
                            avFM.DSN += ".mpg";
                            break;
                        case EMMFileType.eAvi:
                            avFM.DSN += ".avi";
                            break;
                    }
                    avFM.DSN = DFController.Get().ThisRunAVDataPath + System.IO.Path.DirectorySeparatorChar + avFM.DSN;
                    avFM.AVCapture.TargetFileName = avFM.DSN;
                    avFM.AVPlayer.Selected = false;
                    double reqPlayDur = DFController.Get().RequestPlayDuration;
                    reqPlayDur *= 3.7;  // safety factor for com files
                    // A requested play duration of 10 reserves 37 after the factor, truncated to
                    // an int.
                    avFM.AVCapture.AllocTargetFile((int)(reqPlayDur));
                }

                ++mRunNumber;
            }
            get { return mCurrentDataset; }
        }
        #endregion properties...

        #region methods...
        #region meths driver called...
        
        #region general...
        public override void FirstInit(DFController inParentController)
        {
            base.FirstInit(inParentController);
        }
        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
            // StartDF reads the dataset, so it has to be set again after this before the next run
            // starts.
            mCurrentDataset = null;
        }
        public override void PrepForRun()
        {
            base.PrepForRun();

            // Listeners are hooked after the base preparation, from the channel pairs
            // MakeCDPConnections built.
            HookInputCDSs();
        }
        #endregion general...

        #region construction of internal structure calls...
        public override void MakeChannelDataSources()
        {
            base.MakeChannelDataSources();
            foreach (ChannelBase internalChannel in ConfiguredInternalChannels())
            {
                if (internalChannel.OwnerBlockNeedsDriver == true)
                {
                }
            }
        }
        public override void MakeOneCDS(ChannelBase inChannel)
        {
            // The cast throws InvalidCastException for any channel that is not a
            // StorageManagerChannel; only channels the driver needs and that are configured get a
            // source.
            StorageManagerChannel chan = (StorageManagerChannel)inChannel;
            if (inChannel.OwnerBlockNeedsDriver == true && inChannel.Configured)
            {
                StorageManagerCDS sdcs = new StorageManagerCDS((DFBlockBase)this, chan.FileManager);
                sdcs.Name = inChannel.Name + " (data source)";
                // Post-increment: each source made for the same file manager takes the next file
                // channel index, starting where ConnectInputFile placed the cursor.
                sdcs.FileManagerIndex = chan.FileManager.CurrentFileManagerIndex++;
                // Dataset time series take their Y range from the file header entry at that index;
                // other channels copy the range and min/max mode from the channel's existing data
                // source.
                if (inChannel.Creator == EChannelCreator.eDataset && inChannel.Type == EDFChannelDataType.eTimeSeries)
                {
                    HPFFileManager fm = (HPFFileManager)chan.FileManager;
                    sdcs.MaxY = (float)fm.ChannelInfo[sdcs.FileManagerIndex].RangeMax;
                    sdcs.MinY = (float)fm.ChannelInfo[sdcs.FileManagerIndex].RangeMin;
                    sdcs.MinMaxCalculationType = EMinMaxCalculation.eFileHeader;
                }
                else
                {
                    sdcs.MaxY = inChannel.ChannelDataSource.MaxY;
                    sdcs.MinY = inChannel.ChannelDataSource.MinY;
                    sdcs.MinMaxCalculationType = inChannel.ChannelDataSource.MinMaxCalculationType;
                }
                InternalCDSList.Add((ChannelDataSource)sdcs);
                inChannel.LocalChannelDataSource = sdcs;
                // The channel now reads from its own storage source, with no upstream source
                // channel.
                inChannel.SourceChannel = null;
            }
        }
        /// <summary>
        /// Works in two passes over the same paths: the first makes file managers, the second makes
        /// channels and pairs and binds them to those managers.
        /// </summary>
        public override void MakeCDPConnections(ChannelDataPathList channelDataPathBaseList)
        {
            // Managers from an earlier configuration are dropped and the AV controller's channel
            // maps emptied, so each call rebuilds from these paths alone.
            mInputSignalFileManager = null;
            mOutputSignalFileManagers = new FileManagerList();
            mAVFileManagers = new FileManagerList();
            AVController.Get().ClearCaptureChannelMap();
            AVController.Get().ClearPlayerChannelMap();

            foreach (ChannelDataPath item in channelDataPathBaseList)
            {
                if (item.Sensor.IsDatasetSensor == false)
                {
                    if (item.ChannelType == EDFChannelDataType.eTimeSeries)
                    {
                        // Only one input hpf exists: each further time-series path closes the
                        // previous manager and replaces it, so the last such path's manager is the
                        // one every time-series channel gets below.
                        if (mInputSignalFileManager != null)
                        {
                            mInputSignalFileManager.CloseFile();
                        }
                        mInputSignalFileManager = new HPFFileManager(this, EMMFileType.eHpf);
                        AnalogInputSubsystemBase ss = (AnalogInputSubsystemBase)item.InputBlock.SS;
                        mInputSignalFileManager.FileClosedEvent += new HPFFileManager.HpfFileClosedEventDelegate(mInputSignalFileManager_FileClosedEvent);
                    }
                    else if (item.ChannelType == EDFChannelDataType.eAudioVideo
                        || item.ChannelType == EDFChannelDataType.eVideo)
                    {
                        // Audio-video and video paths capture to avi and audio-only paths to wav;
                        // each gets its own manager, added in path order.
                        AVFileManager fm = new AVFileManager(this, EMMFileType.eAvi);
                        AVInputSS ss = (AVInputSS)item.InputBlock.SS;
                        fm.AVCapture = ss.Capture;
                        mAVFileManagers.Add(fm);
                    }
                    else if (item.ChannelType == EDFChannelDataType.eAudio)
                    {
                        AVFileManager fm = new AVFileManager(this, EMMFileType.eWav);
                        AVInputSS ss = (AVInputSS)item.InputBlock.SS;
                        fm.AVCapture = ss.Capture;
                        mAVFileManagers.Add(fm);
                    }
                }
            }
            base.MakeCDPConnections(channelDataPathBaseList);
            // now attach the buffers to the RecordFileDefs
            ClearAllChannelStuff();
            DFChannelList allTargetChannels = InStream.InputBlock.InternalChannelList;
            // Index of the AV manager for the next path that binds an AV channel. It moves on once
            // per such path, however many AV channels that path has, which relies on paths meeting
            // managers in the order the first pass made them.
            int AVFMIndex = 0;
            bool newAVFM = false;
            foreach (ChannelDataPath cdp in channelDataPathBaseList)
            {
                // A path with a subsystem carries live data to record; one without reads the
                // stored files listed on its storage block.
                if (cdp.InputBlock.SS != null)
                {
                    foreach (ChannelBase channel in allTargetChannels)
                    {
                        if (channel.OwnerCDPs.Contains(cdp))
                        {
                            ConnectInputChannel(channel, cdp);
                            // The pair just added by ConnectInputChannel leads to the new storage
                            // channel.
                            ChannelPair cp = ChannelMapping.FindGivenLeft(channel);
                            StorageManagerChannel channel2 = (StorageManagerChannel)InternalChannelList[cp.mOutChanName];
                            if (channel2.Type == EDFChannelDataType.eTimeSeries)
                            {
                                channel2.FileManager = InputSignalFileManager;
                            }
                            else if(channel2.Type == EDFChannelDataType.eAudio
                                || channel2.Type == EDFChannelDataType.eVideo
                                || channel2.Type == EDFChannelDataType.eAudioVideo)
                            {
                                channel2.FileManager = mAVFileManagers[AVFMIndex];
                                newAVFM = true;
                                AVFileManager afm = (AVFileManager)channel2.FileManager;
                                AVController.Get().AddPlayerChannelEntry(channel2.OriginChannel, afm.AVPlayer);
                                AVController.Get().AddCaptureChannelEntry(channel2.OriginChannel, afm.AVCapture);
                                
                            }
                        }
                    }
                }
                else
                {
                    foreach (FileAccessRequest far in cdp.StorageManagerBlock.FileAccessList)
                    {
                        ConnectInputFile(far, cdp);
                    }
                       
                }
                if (newAVFM == true)
                {
                    ++AVFMIndex;
                    newAVFM = false;
                }
            }

        }
        
        /// <summary>
        /// Runs once the input hpf closes, and only then is its mapping marked OK. A commit failure
        /// is shown as a fatal error and not rethrown.
        /// </summary>
        private void mInputSignalFileManager_FileClosedEvent(object sender, HPFFileManager.HpfFileClosedEventArgs e)
        {
            mInputFileMapping.FileOK = true;
            try
            {
                Base.DB.Get().FileMappingCollection.CommitModifications(mInputFileMapping);
            }
            catch (Exception e2)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eFatalError, "Error commiting FileOK : " + e2.Message);
            }
        }
        /// <summary>
        /// Makes the storage channel for one upstream channel and records the pair in
        /// ChannelMapping. Pass-through and filter-source channels stay pass-through; all others
        /// become dataset channels. The DataUser attached to the upstream channel in the input
        /// block is what HookInputCDSs later listens on for data ready.
        /// </summary>
        public override void ConnectInputChannel(ChannelBase inFromChan, ChannelDataPath inCDP)
        {
            base.ConnectInputChannel(inFromChan, inCDP);
            StorageManagerChannel channel = new StorageManagerChannel(inFromChan);
            channel.Name = inFromChan.Name + "->storage";
            channel.OwnerBlockNeedsDriver = true;
            if (inFromChan.Creator == EChannelCreator.ePassThrough || inFromChan.Creator == EChannelCreator.eFilterSource)
            {
                channel.Creator = EChannelCreator.ePassThrough;
            }
            else
            {
                channel.Creator = EChannelCreator.eDataset;
            }
            channel.Configured = true;
            // Clearing first leaves this path as the channel's only owner.
            channel.OwnerCDPs.Clear();
            channel.OwnerCDPs.Add(inCDP);

            InternalChannelList.Add(channel);
            ChannelMapping.Add(new ChannelPair(inFromChan, channel, null));
            DataUser dataUser = new DataUser();
            dataUser.Attach(inFromChan, InStream.InputBlock);
            channel.DataUser = dataUser;
            
        }
        /// <summary>
        /// Only time series files are opened; other file types are ignored. Channels are bound by
        /// position from the file channel the first requested name matches, so the nth requested
        /// name uses the channel n-1 places after it. Open errors are shown and rethrown.
        /// </summary>
        public void ConnectInputFile(FileAccessRequest inFile, ChannelDataPath inCDP)
        {
            if (inCDP.ChannelType == EDFChannelDataType.eTimeSeries)
            {
                try
                {
                    // The manager is opened for read before it is listed, so a file that fails to
                    // open is never added to OutputSignalFileManagers.
                    HPFFileManager fm = new HPFFileManager(this, EMMFileType.eHpf);
                    fm.DSN = inFile.FileMapping.FullFilePath;
                    fm.OpenFileForRead();
                    OutputSignalFileManagers.Add(fm);
                    // MakeOneCDS hands out the file indices from the first requested channel on,
                    // which a one-channel request (CDPDescription.MakeCDP) names.
                    int j = Math.Max(0, fm.ChannelInfo.FindIndex(ci => ci.Name.Contains(inFile.ChannelNames[0])));
                    // FindIndex gives -1 when no file channel name contains the first requested
                    // name, and Max turns that into 0. With file channels A, B, C and requested
                    // names B, C, binding starts at 1 and uses B then C.
                    fm.CurrentFileManagerIndex = j;
                    foreach (string channelName in inFile.ChannelNames)
                    {
                        ChannelInformation ci = fm.GetChannelInformation(j);
                        // The new channel is bound to this file's manager right after it is made.
                        ConnectInputChannel(ci, inCDP, fm.DSN).FileManager = fm;
                        j++;
                    }
                }
                catch (Exception x)
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.eFatalError, "Unable to open file " + inFile.FileMapping.FullFilePath + " : " + x.Message);
                    throw;
                }
            }

        }
        /// <summary>
        /// Makes a stand-alone dataset channel for one channel of a stored file; it has an empty
        /// left side in the mapping, so HookInputCDSs skips it.
        /// </summary>
        public StorageManagerChannel ConnectInputChannel(ChannelInformation inCi, ChannelDataPath inCDP, string inFileName)
        {
            StorageManagerChannel channel = new StorageManagerChannel();
            // A path named Temp reading a file gives a name of the form Temp_ followed by the
            // file's full path and ->.
            channel.Name = inCDP.Name + "_" + inFileName + "->";
            channel.OwnerBlockNeedsDriver = true;
            channel.Creator = EChannelCreator.eDataset;
            channel.Configured = true;
            channel.OwnerCDPs.Clear();
            channel.OwnerCDPs.Add(inCDP);
            channel.Enabled = true;
            channel.SourceChannel = null;
            channel.HardwareChannel = inCi.PhysicalChannelNumber;
            channel.Unit = inCi.Unit;
            channel.Type = EDFChannelDataType.eTimeSeries;
            // The outputs take a channel's name, sample rate and range from its origin, an input
            // channel, and its place in its sensor from the origin's number (as the allocation
            // numbers a live one), so a file channel's origin is one with those the file gives.
            AnalogInputBlockChannel origin = new AnalogInputBlockChannel(null);
            origin.Name = inCDP.Name;
            // FindIndex gives -1 when the sensor has no description with this name.
            origin.Number = inCDP.Sensor.OwnedCDPDs.FindIndex(cd => cd.ChanName == inCDP.Name);
            origin.PerChannelSampleRate = inCi.PerChannelSampleRate;
            origin.RangeMin = inCi.RangeMin;
            origin.RangeMax = inCi.RangeMax;
            origin.OriginChannel = origin;
            channel.OriginChannel = origin;
            InternalChannelList.Add(channel);
            ChannelMapping.Add(new ChannelPair(null, channel, null));
         
            return channel;
        } 
        public override void RemoveAllCDSListeners()
        {
            // Every data-ready handler is removed, also from channels whose pair has no upstream
            // side. A new delegate instance removes the old subscription because delegates compare
            // by target and method.
            foreach (ChannelBase chan in InternalChannelList)
            {
                if (chan.DataUser != null)
                {
                    chan.DataUser.CDSDataReady -= new DataUser.DUDataReadyEventDelegate(ChannelDataSource_CDSDataReady);
                }
            }

            foreach (ChannelPair pair in ChannelMapping)
            {
                // The forcing source is cleared on every pair; the upstream time handler is
                // removed only when the named channel is found in the input block.
                ChannelBase inChan = InStream.InputBlock.InternalChannelList[pair.mInChanName];
                pair.mForcingCDS = null;
                if(inChan != null)
                {
                    inChan.ChannelDataSource.CDSNewTimeAvailable -= new ChannelDataSource.CDSTimeAvailableEventDelegate(ChannelDataSource_CDSNewTimeAvailable);
                }
            }

            base.RemoveAllCDSListeners();
        }
        /// <summary>
        /// Returns the first internal channel that lists the path as an owner, or null when none
        /// does or that channel is not a StorageManagerChannel.
        /// </summary>
        public StorageManagerChannel GetSTMChanForCDP(ChannelDataPath inCDP)
        {
            foreach (ChannelBase channel in InternalChannelList)
            {
                if (channel.OwnerCDPs.Contains(inCDP) == true)
                {
                    return channel as StorageManagerChannel;
                }
            }
            return null;
        }
        public override void ClearAllChannelStuff()
        {
            base.ClearAllChannelStuff();
            ChannelMapping.Clear();
        }
        #endregion construction of internal structure calls...

        #region construction of internal structure definition calls...
        #region active...
        public void OpenDatasets()
        {
        }
        public void Play()
        {
        }
        public void PausePlay()
        {
        }
        public void CloseDatasets()
        {
        }
        /// <summary>
        /// Files whose delete failed stay in the list for the next call. Removals happen in a
        /// second loop because a list cannot change while it is being enumerated.
        /// </summary>
        private void DeletePreviewFiles()
        {
            List<string> cleanRemoves = new List<string>();
            foreach (string previewFile in mPreviewFiles)
            {
                try
                {
                    if (File.Exists(previewFile) == true)
                    {
                        File.Delete(previewFile);
                    }
                    // A path is dropped whether it was deleted now or was already gone.
                    cleanRemoves.Add(previewFile);
                }
                catch (Exception)
                {
                    // we're just going to eat this error - there's nothin to be done
                    
                }
            }
            foreach (string previewFile in cleanRemoves)
            {
                mPreviewFiles.Remove(previewFile);
            }
        }
        public DateTime ImportedDataRecordingTimestamp
        {
            get
            {
                return mImportedDataRecordingTimestamp;
            }
            set
            {
                mImportedDataRecordingTimestamp = value;
            }
        }
        public bool UseImportedDataTimestamp
        {
            get
            {
                return mUseImportedDataTimestamp;
            }
            set
            {
                mUseImportedDataTimestamp = value;
            }
        }
        /// <summary>
        /// Recording is set up only when a live time-series path made an input manager; file
        /// playback has none.
        /// </summary>
        public override void StartDF()
        {

            if (mInputSignalFileManager != null)
            {
                mInputSignalFileManager.PrepareBufferingForAcquire();
                // The run records come from the current dataset's rep run up through set run to
                // test run. They are passed to the file open along with the start time, which is
                // the imported timestamp when UseImportedDataTimestamp is set and the current time
                // otherwise.
                DBRepRun rr = new DBRepRun(mCurrentDataset.ForRepRun);
                DBSetRun sr = new DBSetRun(rr.ForSetRunLink);
                DBTestRun tr = new DBTestRun(sr.ForRunLink);
                mInputSignalFileManager.OpenFileForReadWrite(mUseImportedDataTimestamp ? mImportedDataRecordingTimestamp : DateTime.Now, tr, sr, rr, "");
                // Preview files of earlier runs are deleted here, before this run's own preview
                // file is listed below.
                DeletePreviewFiles();
                try
                {
                    mInputFileMapping = new DBFileMapping();
                    mInputFileMapping.Description = mCurrentDataset.DatasetRootName + " time series data";
                    // The mapping starts not OK; the file-closed handler sets it once the file is
                    // closed.
                    mInputFileMapping.FileOK = false;
                    mInputFileMapping.FileIsPreview = DFController.Get().ThisIsPreviewRun;
                    mInputFileMapping.FileType = mInputSignalFileManager.FileType;
                    mInputFileMapping.ForDataset = mCurrentDataset.Key;
                    mInputFileMapping.FullFilePath = mInputSignalFileManager.DSN;
                    mInputFileMapping.Name = "hpf data file";
                    mInputFileMapping.CommitModifications();
                    Base.DB.Get().FileMappingCollection.Add(mInputFileMapping);

                    if (DFController.Get().ThisIsPreviewRun == true)
                    {
                        mPreviewFiles.Add(mInputSignalFileManager.DSN);
                    }
                }
                catch (DBException x)
                {
                    // A database failure is shown but not rethrown, so the run still starts.
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.eFatalError, "Error adding file info to DB. : " + x.Message);
                }
            }
            // The AV mapping list is made only when there are AV managers; StopDF tests the same
            // count before reading it.
            if (AVFileManagers.Count > 0)
            {
                mAVFileMappings = new FileMappingsList();
            }
            foreach (AVFileManager fm in AVFileManagers)
            {
                try
                {

                    DBFileMapping fileMapping = new DBFileMapping();
                    fileMapping.Description = mCurrentDataset.DatasetRootName + " multimedia data";
                    fileMapping.FileOK = false;
                    fileMapping.FileIsPreview = DFController.Get().ThisIsPreviewRun;
                    fileMapping.FileType = fm.FileType;
                    fileMapping.ForDataset = mCurrentDataset.Key;
                    fileMapping.FullFilePath = fm.DSN;
                    fileMapping.Name = "multimedia file";
                    fileMapping.CommitModifications();
                    Base.DB.Get().FileMappingCollection.Add(fileMapping);
                    mAVFileMappings.Add(fileMapping);

                    if (DFController.Get().ThisIsPreviewRun == true)
                    {
                        mPreviewFiles.Add(fm.DSN);
                    }
                }
                catch (DBException x)
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.eFatalError, "Error adding file info to DB. : " + x.Message);
                }
                catch (Exception x2)
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.eFatalError, "Error adding file info to DB. : " + x2.Message);
                }
            }
            // Each replayed file's manager is asked to announce its available time. The as cast
            // expects every listed manager to be an HPFFileManager, and ConnectInputFile adds only
            // those.
            foreach (DFFileManager mgr in OutputSignalFileManagers)
            {
                (mgr as HPFFileManager).PropagateTimeAvailable();
            }
            // A playback (files read, none written) is timed by the controller's ticks, and ends
            // at its files' last time as a recording ends at its duration.
            if (mInputSignalFileManager == null && OutputSignalFileManagers.Count > 0)
                DFController.Get().TimeTick += PlaybackTimeTick;
            base.StartDF();
        }

        /// <summary>
        /// Handles controller ticks during playback; tick kinds other than eTTTick are ignored.
        /// </summary>
        private void PlaybackTimeTick(object sender, DFController.TimeTickEventArgs e)
        {
            if (e.mTickType != DFController.ETimeTickFunction.eTTTick)
                return;
            SampleTime last = SampleTime.Zero;
            // A file's times count its fastest channel's samples, which can outrun the pipeline's
            // (a 1000 Hz synthesized source beside the PM base's 148 Hz).
            foreach (HPFFileManager mgr in OutputSignalFileManagers)
            {
                // Rescaled to the controller's rate: a last time of 10000 in a file whose fastest
                // channel runs at 1000 Hz, with the controller at 148 Hz, becomes 1480. Across
                // files the largest such time is kept.
                double fastest = 0;
                foreach (ChannelInformation ci in mgr.ChannelInfo)
                    fastest = Math.Max(fastest, ci.PerChannelSampleRate);
                last = SampleTime.Max(last, mgr.LastAvailableTime * (DFController.Get().SampleRate / fastest));
            }
            // The reported time is held at the end of the data, and the first tick past that end
            // stops the run.
            DFController.Get().RaiseTimeAdvancedRunning(null, SampleTime.Min(e.mNewCurrentTickTime, last));
            if (e.mNewCurrentTickTime > last)
                DFController.Get().StopDF();
        }
        
        public override void StopDF()
        {
            // The base stop runs first, and only then is the hpf drained and closed.
            base.StopDF();
            if (mInputSignalFileManager != null)
            {
                // Skipped when there is no write queue or the file is already closed, so a second
                // stop writes nothing again.
                if (mInputSignalFileManager.WriteDataQueue != null && mInputSignalFileManager.IndexWrittenAndFileClosed == false)
                {
                    // Partial flushes repeat every 10 ms until the write queue is empty; then a
                    // final flush, the remaining chunks and the index are written before the file
                    // is closed.
                    do
                    {
                        mInputSignalFileManager.FlushWdc(false);
                        System.Threading.Thread.Sleep(10);
                    } while (mInputSignalFileManager.WriteDataQueue.Count > 0);
                    mInputSignalFileManager.FlushWdc(true);
                    mInputSignalFileManager.WriteDataChunks();
                    mInputSignalFileManager.WriteIndexAndCloseFile();
                }
            }
            // The captures have stopped with the input block, which stops first: a file each
            // wrote is marked OK as the hpf's is once closed.
            if (AVFileManagers.Count > 0)
                foreach (DBFileMapping fileMapping in mAVFileMappings)
                {
                    fileMapping.FileOK = File.Exists(fileMapping.FullFilePath);
                    Base.DB.Get().FileMappingCollection.CommitModifications(fileMapping);
                }
        }
        public override void CancelDF()
        {
            base.CancelDF();
        }
        protected override void FinalChannelListConfig()
        {
            base.FinalChannelListConfig();
        }
        public override void PropagateChannelConfig()
        {
            base.PropagateChannelConfig();
        }
        public override void HookInputCDSs()
        {
           // Both delegates are built once so IsRegistered can check for an existing subscription,
           // which keeps repeated PrepForRun calls from adding a second handler.
           ChannelDataSource.CDSTimeAvailableEventDelegate del = new ChannelDataSource.CDSTimeAvailableEventDelegate(ChannelDataSource_CDSNewTimeAvailable);
           DataUser.DUDataReadyEventDelegate duDel = new DataUser.DUDataReadyEventDelegate(ChannelDataSource_CDSDataReady);
           foreach (ChannelPair pair in ChannelMapping)
           {
               // File channels have no upstream side and are skipped; for the others the input
               // channel is looked up by name in the input block and the storage channel in the
               // output block.
               if (pair.mInChanName != "")
               {
                   ChannelBase inChan = InStream.InputBlock.InternalChannelList[pair.mInChanName];
                   ChannelDataSource cds = inChan.ChannelDataSource;
                   ChannelBase outChan = InStream.OutputBlock.InternalChannelList[pair.mOutChanName];
                   if (inChan.ChannelDataSource.IsRegistered(del) == false)
                   {
                       cds.CDSNewTimeAvailable += del;
                   }
                   if (outChan.DataUser.IsRegistered(duDel) == false)
                   {
                       outChan.DataUser.CDSDataReady += duDel;
                   }
                   // The upstream source is kept on the pair; RemoveAllCDSListeners clears it.
                   pair.mForcingCDS = cds;
               }
           }
        }
        void ChannelDataSource_CDSNewTimeAvailable(object sender, ChannelDataSource.TimeAvailableEventArgs e)
        {
            ChannelDataSource sdcs = (ChannelDataSource)sender;
            ProcessTimeAvailable(sdcs, e);
        }
        protected virtual void ProcessTimeAvailable(ChannelDataSource sender, ChannelDataSource.TimeAvailableEventArgs e)
        {
            // Each new span reported upstream is requested from that source at zoom level 1 for
            // the reporting channel.
            sender.LoadData(e.mChannel, e.mT1, e.mT2, 1); 
        }
        void ChannelDataSource_CDSDataReady(object sender, DataUser.DataReadyEventArgs e)
        {
            DataUser du = (DataUser)sender;
            ProcessDataReady(du.ChannelDataSource, e);
        }
        protected virtual void ProcessDataReady(ChannelDataSource sender, DataUser.DataReadyEventArgs e)
        {
            // The pair is found from the source behind the DataUser that raised the event.
            ChannelPair cp = ChannelMapping.FindGivenCDS(sender);
            StorageManagerChannel stmChan = (StorageManagerChannel)InternalChannelList[cp.mOutChanName];
            // Time series data goes to the hpf manager; then reads waiting on this channel are
            // retried on a pool thread, and the new time is announced on the storage source.
            if (stmChan.Type == EDFChannelDataType.eTimeSeries)
            {
                ((HPFFileManager)stmChan.FileManager).HandleDataReady(sender, e);
                // Reads of this channel that waited for data are retried, apart from this chain.
                StorageManagerCDS stmCDS = (StorageManagerCDS)stmChan.LocalChannelDataSource;
                System.Threading.ThreadPool.QueueUserWorkItem(o => stmCDS.RetryQueuedReads());
                stmChan.LocalChannelDataSource.RaiseTimeAvailable(stmChan, e.mT1, e.mT2);
            }
            else if (stmChan.Type == EDFChannelDataType.eAudio
                || stmChan.Type == EDFChannelDataType.eVideo
                || stmChan.Type == EDFChannelDataType.eAudioVideo)
            {
                // For audio or video data every internal channel announces the new span, not only
                // the one paired with the sender.
                foreach (StorageManagerChannel stmChanElem in InternalChannelList)
                {
                    stmChanElem.LocalChannelDataSource.RaiseTimeAvailable(stmChanElem, e.mT1, e.mT2);
                }
            }
            
        }
        #endregion active...
        #endregion construction of internal structure definition calls...
        #endregion meths driver called...
        #endregion methods...
    }
}

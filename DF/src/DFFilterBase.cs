/*
 * Runs one filter stage of the data-flow graph. Each input channel whose path includes this filter
 * in its stack gets a filtered output channel backed by a FilterCDS, and every other input channel
 * gets a pass-through channel that points at its source. When a FilterCDS is asked for data, it
 * widens the request by the filter's history and forwards it to the input source. Data-ready
 * events from the input then fill each pending output cache entry's raw buffer until the entry and
 * its history are covered. Complete entries are queued for a background thread, which computes
 * Data and notifies data users; only Clone starts that thread.
 */
using Base;
using DF.SignalCache;
using Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;

namespace DF
{
    /// <summary>
    /// A filter block with a worker thread and parameter hooks. Subclasses supply FilterData,
    /// GetDesiredHistoryTimeInt and the parameter methods, whose base versions do nothing or return
    /// null or zero.
    /// </summary>
    public class DFFilterBase : DFBlockBase, IParameterizedBlock
    {
        #region Attributes ...
        /// <summary>
        /// Channel type every connected input must have; ConnectInputChannel throws on any other
        /// type.
        /// </summary>
        private EDFChannelDataType mReqChannelType = EDFChannelDataType.eTimeSeries;
        /// <summary>
        /// Shared by all filters to number worker thread names; ThreadInit reads it and then
        /// increments it.
        /// </summary>
        private static int ThreadInstance = 1;
        /// <summary>
        /// Set by the finalizer so that Run leaves its loop on the next wake-up.
        /// </summary>
        protected bool mExiting;
        private string mInstanceName;

        /// <summary>
        /// Filter cache entries whose raw input and history are fully loaded, waiting for the
        /// worker; producers and the worker lock SyncRoot around Enqueue and Dequeue.
        /// </summary>
        protected CacheEntryQueue mDataToProcessQueue;
        /// <summary>
        /// Pairs each input channel with the output channel made for it in this block; pairs are
        /// looked up by forcing CDS, by left channel or by right channel.
        /// </summary>
        ChannelPairList mChannelMapping;
        DFFilterStack mOwnerStack;

        protected Thread mThread;
        /// <summary>
        /// True while the worker drains the queue, false while it waits for a signal.
        /// </summary>
        protected bool mIoPending;
        /// <summary>
        /// Created only in ThreadInit. It is auto-reset, so each Set wakes the worker once; it is
        /// signalled when an entry is queued and on exit.
        /// </summary>
        protected AutoResetEvent filterDataStart;
        /// <summary>
        /// Last object read by DeserializeParameters, kept after it is handed to SetParameters.
        /// </summary>
        private object mDeserializedParameters;

        private static Logger logger = new Logger("DFFilterBase");
        /// <summary>
        /// Stays -1 until TemplateID is set.
        /// </summary>
        private int mTemplateIndex = -1;

        #endregion

        #region Ctor & Dtor
        public DFFilterBase()
            : base()
        {
            CommonInit();
        }

        /// <summary>
        /// Wakes the worker with mExiting set so that Run breaks out, and waits up to one second
        /// for the thread only when entries are still queued. filterDataStart exists whenever
        /// mThread does, since ThreadInit creates both.
        /// </summary>
        ~DFFilterBase()
        {
            if (mThread != null)
            {
                mExiting = true;

                filterDataStart.Set();
                if (mDataToProcessQueue.Count > 0)
                    mThread.Join(1000);
            }
        }


        /// <summary>
        /// Gives the block its own empty mapping and queue; after Clone calls it, the clone shares
        /// neither with the block it was copied from.
        /// </summary>
        protected void CommonInit()
        {
            mChannelMapping = new ChannelPairList();
            mDataToProcessQueue = new CacheEntryQueue();
        }
        /// <summary>
        /// The event is created before the thread starts because Run waits on it at once; a
        /// background thread does not keep the process alive.
        /// </summary>
        private void ThreadInit()
        {
            filterDataStart = new AutoResetEvent(false);
            mThread = new Thread(this.Run);
            mThread.IsBackground = true;
            mThread.Name = "FilterThread" + ThreadInstance.ToString();
            ThreadInstance++;
            mThread.Start();
        }



        /// <summary>
        /// Order of steps: fresh collections first, then the worker thread, then parameters copied
        /// through GetParameters and SetParameters. With the base parameter methods, the copied
        /// value is null and is ignored.
        /// </summary>
        public override Object Clone()
        {
            //make complete deep clone of in block, e.g. data sources, etc. 
            DFFilterBase theClone = (DFFilterBase)base.Clone();
            theClone.CommonInit();
            theClone.ThreadInit();
            theClone.SetParameters(GetParameters());
            return theClone;
        }

        #endregion

        #region Properties ...


        public string InstanceName
        {
            get { return mInstanceName; }
            set { mInstanceName = value; }
        }
        public int InstanceNumber
        {
            get { return BlockIDNumber; }
        }

        public EDFChannelDataType ReqChannelType { get { return mReqChannelType; } protected set { mReqChannelType = value; } }
        public ChannelPairList ChannelMapping { get { return mChannelMapping; } set { mChannelMapping = value; } }

        public DFFilterStack OwnerStack { get { return mOwnerStack; } set { mOwnerStack = value; } }


        #region Plugin reflection section ...

        public string DisplayName
        {
            // Uses an as-cast to IEMGSnapIn, so the block must implement that interface; otherwise
            // the cast yields null and reading Description throws.
            get { return (this as IEMGSnapIn).Description.DisplayName; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Name
        {
            get { return (this as IEMGSnapIn).Description.SnapinName; }
        }
        #endregion

        /// <summary>
        /// Reads or writes a public property by its exact, case-sensitive name through reflection,
        /// using the first property with that name. Getting an unknown name returns null, while
        /// setting one throws.
        /// </summary>
        public object this[string inPropName]
        {
            get
            {
                Type myType = this.GetType();
                int myPropIndex = -1;
                PropertyInfo[] myProps = myType.GetProperties();
                for (int i = 0; i < myProps.Length; i++)
                {
                    if (myProps[i].Name == inPropName)
                    {
                        myPropIndex = i;
                        break;
                    }
                }

                if (myPropIndex != -1)
                {
                    return myProps[myPropIndex].GetValue(this, null);
                }
                return null;
            }
            set
            {
                Type myType = this.GetType();
                int myPropIndex = -1;
                PropertyInfo[] myProps = myType.GetProperties();
                for (int i = 0; i < myProps.Length; i++)
                {
                    if (myProps[i].Name == inPropName)
                    {
                        myPropIndex = i;
                        break;
                    }
                }

                if (myPropIndex != -1)
                {
                    myProps[myPropIndex].SetValue(this, value, null);
                }
                else
                {
                    throw new Exception("Property " + inPropName + " not found");
                }
            }
        }
        public override string ToString()
        {
            return this.Name + ":" + this.InstanceName;
        }



        #endregion

        #region Parameter section  ...

        /// <summary>
        /// Subclasses are supposed to override
        /// </summary>
        /// <returns></returns>
        virtual public byte[] SerializeParameters()
        {
            // Serializes whatever GetParameters returns, so a subclass that overrides only
            // GetParameters and SetParameters still round-trips through DeserializeParameters.
            return (Utilities.Utilities.SerializeOneObject(this.GetParameters()));
        }

        /// <summary>
        /// Subclasses are supposed to override
        /// </summary>
        virtual public void DeserializeParameters(byte[] inFromThisStream)
        {
            // The deserialized object is stored and then passed to SetParameters, which does
            // nothing in this class.
            mDeserializedParameters = Utilities.Utilities.DeserializeStream(inFromThisStream);
            this.SetParameters(mDeserializedParameters);
        }

        /// <summary>
        /// Subclasses are supposed to override
        /// </summary>
        /// <returns></returns>
        virtual public ObjectList GetParameters()
        {
            return null;
        }

        /// <summary>
        /// Subclasses are supposed to override
        /// </summary>
        virtual public void SetParameters(Object inTopObj)
        {
        }

        virtual public bool ParameterStreamsEqual(byte[] inA, byte[] inB)
        {
            // Compares the two streams by the objects they deserialize to rather than byte for
            // byte.
            return (Utilities.Utilities.CompareStreamsAsObjects(inA, inB));
        }

        virtual public void UpdateUIFromParameters()
        {
        }

        #region IParameterizedBlock impl
        /// <summary>
        /// Subclasses are supposed to override
        /// </summary>
        virtual public bool CanDisplayParameters()
        {
            return true;
        }

        /// <summary>
        /// Subclasses are supposed to override
        /// </summary>

        virtual public void DisplayParametersUI(IParameterizedBlockUIHost inHost)
        {
            // Replaces whatever the host panel showed with a single full-size label.
            inHost.HostPanel.Controls.Clear();
            System.Windows.Forms.Label mLabel = new Label();
            mLabel.Text = "No filter controls available";
            mLabel.Dock = DockStyle.Fill;
            inHost.HostPanel.Controls.Add(mLabel);
            
        }
        /// <summary>
        /// Subclasses are supposed to override
        /// </summary>
        virtual public void DoneDisplayParameters()
        {
        }

        #endregion

        virtual public int TemplateID
        {
            get { return mTemplateIndex; }
            set { mTemplateIndex = value; }
        }


        #endregion

        #region Common stuffs

        public override void FirstInit(DFController inParentController)
        {
            base.FirstInit(inParentController);
        }

        /// <summary>
        /// Only records the owning stack; MakeCDPConnections compares it with the controller's
        /// input filter stack to choose a stack block.
        /// </summary>
        virtual public void InitInstance(DFFilterStack inOwnerStack)
        {
            this.OwnerStack = inOwnerStack;
        }

        /// <summary>
        /// Drops this block's channels and its channel mapping.
        /// </summary>
        virtual public void UnhookFromStack()
        {
            ClearAllChannelStuff();
        }

        #endregion

        #region CDS and CDP stuff ...
        // These handle instantiating ChannelBase objects, connecting them, and linking the new
        // CDSs to the old ChannelBases


        #region Clear CDS listeners

        public override void RemoveAllCDSListeners()
        {
            // Removes the data-ready handler from the DataUser of every channel this block owns.
            foreach (ChannelBase curThisChannelBase in this.InternalChannelList)
            {
                curThisChannelBase.DataUser.CDSDataReady -= ChannelDataSource_CSDSDataReady;
            }

            // For each pair, the input channel is found by name in the upstream block, the pair's
            // forcing CDS is cleared and the time-available handler is removed. Nothing in this
            // step runs when there is no input block.
            foreach (ChannelPair curChannelPair in this.ChannelMapping)
            {
                if (this.InStream.InputBlock != null)
                {
                    ChannelBase inChannel = this.InStream.InputBlock.InternalChannelList[curChannelPair.mInChanName];
                    curChannelPair.mForcingCDS = null;
                    if (inChannel != null) inChannel.ChannelDataSource.CDSNewTimeAvailable -= ChannelDataSource_CSDSNewTimeAvailable;
                }
            }
            base.RemoveAllCDSListeners();
        }
        #endregion

        #region CDP stuff ...

        /// <summary>
        /// Rebuilds the block's channels from scratch: the base step runs first, then
        /// ClearAllChannelStuff empties both the channels and the mapping before new ones are
        /// added.
        /// </summary>
        public override void MakeCDPConnections(ChannelDataPathList inChannelDataPathBaseList)
        {
            base.MakeCDPConnections(inChannelDataPathBaseList);
 
            ClearAllChannelStuff();

            foreach (ChannelDataPath thisCDP in inChannelDataPathBaseList)
            {
                // Each CDP carries an input and an output filter stack block; the one that matches
                // this filter's owner stack decides whether this filter acts on that path.
                CDPFilterStackBlock thisStackBlock =
                    (this.OwnerStack == DFController.Get().DFInputFilterStackBlock) ?
                                thisCDP.InputFilterStackBlock : thisCDP.OutputFilterStackBlock;

                DFChannelList inputBlockChannels = this.InStream.InputBlock.InternalChannelList;
                foreach (ChannelBase curInChan in inputBlockChannels)
                {
                    // Only input channels that belong to this CDP are handled. If this filter
                    // instance is active in the path's stack block, the channel is filtered;
                    // otherwise it is passed through unchanged.
                    if (curInChan.OwnerCDPs.Contains(thisCDP))
                    {
                        if (thisStackBlock.FilterInstances.Contains(this))
                        {
                            ConnectInputChannel(curInChan, thisCDP);
                        }
                        else
                        {
                            MakeShortCircuit(inputBlockChannels, curInChan, thisCDP);
                        }
                    }
                }
                // Runs once per CDP, after all of that path's channels are connected.
                if (thisStackBlock.ConfigureCallback != null)
                {
                    thisStackBlock.ConfigureCallback(thisCDP, thisStackBlock);
                }
            }
        }

        /// <summary>
        /// Order matters: upstream channels are checked, connections are rebuilt (only when the
        /// controller has CDPs), bounds are updated from the new channels, and then each downstream
        /// block repeats the same steps.
        /// </summary>
        public override void PropagateChannelConfig()
        {
            VerifyUpstreamChannels();

            if (mParentController.CDPList.Count > 0)
                this.MakeCDPConnections(mParentController.CDPList);

            FilterUpdateCDSBounds();

            foreach (DFStream thisStream in OutStreamList)
                if (thisStream.OutputBlock != null)
                    thisStream.OutputBlock.PropagateChannelConfig();
        }

        /// <summary>
        /// Called after connections are rebuilt; the base version does nothing.
        /// </summary>
        public virtual void FilterUpdateCDSBounds()
        {
            //subclasses may override as necessary
        }

        public override void ConnectInputChannel(ChannelBase inFromChan, ChannelDataPath inCDP)
        {
            base.ConnectInputChannel(inFromChan, inCDP);
            // The type check runs after base.ConnectInputChannel, so the base step has already
            // taken effect when this throws.
            if (inFromChan.Type != this.ReqChannelType)
                throw new Exception("Filter mismatch in filter " + Name + " between " + inFromChan.Type.ToString() + " and " + this.ReqChannelType.ToString());

            // The input is attached first, so a channel read from a file has its data source
            // before the filtered channel copies it (MakeOneCDS takes its range).
            DataUser myDataUser = new DataUser();
            myDataUser.Attach(inFromChan, InStream.InputBlock);

            // The output channel copies the input channel, then gets a distinct name and is marked
            // as needing its own driver, so MakeOneCDS gives it a FilterCDS; it also belongs only
            // to this CDP.
            ChannelBase myChan = new ChannelBase(inFromChan);
            myChan.Name = inFromChan.Name + "->filter (" + InstanceName + ")";
            myChan.OwnerBlockNeedsDriver = true;
            myChan.Creator = EChannelCreator.eFilterSource;
            myChan.OwnerCDPs.Clear();
            myChan.OwnerCDPs.Add(inCDP);
            this.InternalChannelList.Add(myChan);

            // The pair's forcing CDS stays null until HookInputCDSs sets it.
            this.ChannelMapping.Add(new ChannelPair(inFromChan, myChan, null));
            myChan.DataUser = myDataUser;


        }

        /// <summary>
        /// Builds a pass-through channel with the input's name, no local data source and
        /// SourceChannel pointing at the input. No driver is needed, so MakeOneCDS skips it, and
        /// HookInputCDSs wires no filter events for it.
        /// </summary>
        private void MakeShortCircuit(DFChannelList inSourceChans, ChannelBase inFromChan, ChannelDataPath inCDP)
        {
            base.ConnectInputChannel(inFromChan, inCDP);

            ChannelBase myChan = new ChannelBase(inFromChan);
            myChan.Name = inFromChan.Name;
            myChan.OwnerBlockNeedsDriver = false;
            myChan.LocalChannelDataSource = null;
            myChan.SourceChannel = inFromChan;
            myChan.SourceChanList = inSourceChans;
            myChan.Creator = EChannelCreator.ePassThrough;
            myChan.OwnerCDPs.Clear();
            myChan.OwnerCDPs.Add(inCDP);
            this.InternalChannelList.Add(myChan);

            this.ChannelMapping.Add(new ChannelPair(inFromChan, myChan, null));

            DataUser myDataUser = new DataUser();
            myDataUser.Attach(inFromChan, InStream.InputBlock);
            myChan.DataUser = myDataUser;

        }

        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();

            UnhookFromCDSs();
        }


        public override void ClearAllChannelStuff()
        {
            base.ClearAllChannelStuff();
            ChannelMapping.Clear();
        }

        /// <summary>
        /// Subscribes the input handlers once the base preparation has run.
        /// </summary>
        public override void PrepForRun()
        {
            base.PrepForRun();
            HookInputCDSs();
        }

        #endregion

        public override void MakeChannelDataSources()
        {
            base.MakeChannelDataSources();

            foreach (ChannelBase thisChan in this.ConfiguredInternalChannels())
            {
                if (!thisChan.OwnerBlockNeedsDriver) continue;
            }
        }

        /// <summary>
        /// Only configured channels that need a driver, which are the filtered ones from
        /// ConnectInputChannel, get a FilterCDS.
        /// </summary>
        public override void MakeOneCDS(ChannelBase inChannel)
        {
            // Filters need data sources, even if in-channel doesn't

            if (inChannel.OwnerBlockNeedsDriver && inChannel.Configured)
            {
                // Put it where CDSs normally live
                ChannelDataSource thisCDS = new FilterCDS(this);
                thisCDS.Name = inChannel.Name + " (data source)";
                // The Y limits come from the data source the channel had before this CDS replaces
                // it.
                thisCDS.MaxY = inChannel.ChannelDataSource.MaxY;
                thisCDS.MinY = inChannel.ChannelDataSource.MinY;
                thisCDS.MinMaxCalculationType = EMinMaxCalculation.eSetByFilter;

                InternalCDSList.Add(thisCDS);

                // create local data source for ChannelBase
                inChannel.LocalChannelDataSource = thisCDS;
                // SourceChannel is cleared here, the opposite of MakeShortCircuit, which leaves
                // the local source null and sets SourceChannel.
                inChannel.SourceChannel = null;

            }

        }
        /// <summary>
        /// Only call this after the old CDSs are deleted.  Normally happens
        /// when setting up the CDPs
        /// </summary>
        public override void UnhookFromCDSs()
        {
            base.UnhookFromCDSs();
        }


        /// <summary>
        /// Wires each filtered pair: the input CDS's time-available event and the output channel
        /// DataUser's data-ready event go to this block's handlers. IsRegistered checks keep
        /// repeated calls from subscribing a handler twice.
        /// </summary>
        public override void HookInputCDSs()
        {
            ChannelDataSource.CDSTimeAvailableEventDelegate timeAvailable = ChannelDataSource_CSDSNewTimeAvailable;
            DataUser.DUDataReadyEventDelegate dataReady = ChannelDataSource_CSDSDataReady;

            foreach (ChannelPair curChannelPair in ChannelMapping)
            {
                // The output channel is looked up by the pair's output name, and pass-through
                // channels are skipped.
                ChannelBase outChannel = InStream.OutputBlock.InternalChannelList[curChannelPair.mOutChanName];
                if (outChannel.Creator != EChannelCreator.ePassThrough)
                {
                    // The input channel is chosen by index 0 together with the output channel's
                    // first CDP.
                    ChannelBase inChannel = InStream.InputBlock.InternalChannelList[0, outChannel.OwnerCDPs[0]];
                    ChannelDataSource inCDS = inChannel.ChannelDataSource;
                    if (!inCDS.IsRegistered(timeAvailable))
                        inCDS.CDSNewTimeAvailable += timeAvailable;

                    if (!outChannel.DataUser.IsRegistered(dataReady))
                        outChannel.DataUser.CDSDataReady += dataReady;

                    // Recording the input CDS lets ProcessTimeAvailable and ProcessDataReady find
                    // this pair from the event's sender.
                    curChannelPair.mForcingCDS = inCDS;
                }
            }
        }
        #endregion

        public override void StartDF()
        {
            base.StartDF();
        }

        public override void StopDF()
        {
            base.StopDF();
        }

        public override void CancelDF()
        {
            base.CancelDF();
        }

        /// <summary>
        /// Casts the sender and hands off to the virtual method so that subclasses can change the
        /// processing.
        /// </summary>
        protected void ChannelDataSource_CSDSNewTimeAvailable(object sender, ChannelDataSource.TimeAvailableEventArgs e)
        {
            ChannelDataSource cds = (ChannelDataSource)sender;
            ProcessTimeAvailable(cds, e);
        }
        protected virtual void ProcessTimeAvailable(ChannelDataSource sender, ChannelDataSource.TimeAvailableEventArgs e)
        {
            // Take input buffer, apply filter and create output buffer.
            // We report time available now because there is no filtered data to be had at the
            // moment.  This is asynchronous for filters because it can take a while to do the
            // filtering
            ChannelPair myChannelPair = this.ChannelMapping.FindGivenCDS(sender);
            // The output channel's FilterCDS reports the same T1..T2 range onward; a channel
            // without a FilterCDS raises nothing.
            ChannelBase outChannel = this.InternalChannelList[myChannelPair.mOutChanName];
            FilterCDS outCDS = (FilterCDS)outChannel.LocalChannelDataSource;
            if (outCDS != null) outCDS.RaiseTimeAvailable(outChannel, e.mT1, e.mT2);
        }

        protected void ChannelDataSource_CSDSDataReady(object sender, DataUser.DataReadyEventArgs e)
        {
            DataUser du = (DataUser)sender;
            ProcessDataReady(du.ChannelDataSource, e);
        }
        /// <summary>
        /// Handles new input samples for one channel. The pair is found by the sending CDS or,
        /// failing that, by the event's channel; the FilterCDS of the mapped output channel holds
        /// the entries to fill.
        /// </summary>
        protected virtual void ProcessDataReady(ChannelDataSource sender, DataUser.DataReadyEventArgs e)
        {
            ChannelPair myChannelPair = this.ChannelMapping.FindGivenCDS(sender);
            if (myChannelPair == null) myChannelPair = this.ChannelMapping.FindGivenLeft(e.mChannel);
            ChannelBase inChannel = this.InternalChannelList[myChannelPair.mOutChanName];
            FilterCDS filtCDS = (FilterCDS)inChannel.LocalChannelDataSource;

            // Three cache entries can need this block: the one at T1 plus the history offset, the
            // one at T1, and the one at T2, which takes it as history when entries are longer than
            // the history. All get the new samples. The offset is the history of an entry starting
            // after the block (near the signal's start, up to the block's end, not its start).
            SampleTime leftOffset = GetDesiredHistoryTimeInt(e.mChannel, e.mT2, e.mZoomLevel);

            // With a zero offset, the first two lookups find the same entry. The second
            // FillCacheEntry call then finds the span already loaded, and the queue check stops a
            // second enqueue.
            CacheEntry myEntryEnd = filtCDS.FindCacheEntryAtTime(e.mT1 + leftOffset, e.mZoomLevel);
            CacheEntry myEntryBeg = filtCDS.FindCacheEntryAtTime(e.mT1, e.mZoomLevel);

            FillCacheEntry(sender, e, myEntryEnd, leftOffset);
            FillCacheEntry(sender, e, myEntryBeg, leftOffset);
            FillCacheEntry(sender, e, filtCDS.FindCacheEntryAtTime(e.mT2, e.mZoomLevel), leftOffset);
        }

        /// <summary>
        /// Fills one pending filter entry's raw buffer, which covers T1 minus the history up to T2.
        /// Input comes first from the event's entry and then from whatever the input CDS already
        /// holds; the entry is queued once the whole span is loaded. The work is done under the
        /// entry's lock, so the worker cannot take or clear RawData meanwhile.
        /// </summary>
        private void FillCacheEntry(ChannelDataSource sender, DataUser.DataReadyEventArgs e, CacheEntry filterCe, SampleTime leftOffset )
        {
            if (filterCe == null) return;
            lock (filterCe)
            {
                if (!filterCe.IoPending) // If it was cleaned up while we were waiting for the lock
                {
                    return;
                }

                // Marks the filter pipeline busy; Run clears the flag after draining the queue.
                DFController.Get().DFFilterBusy = true;
                // The history the entry's raw buffer holds is the one its own start time needs,
                // whichever data event fills it.
                leftOffset = GetDesiredHistoryTimeInt(e.mChannel, filterCe.T1, e.mZoomLevel);
                SampleTime inT1 = filterCe.T1 - leftOffset;
                SampleTime inT2 = filterCe.T2;
                // Gives the entry a fresh LRU number from the shared counter because it is in use.
                filterCe.mLRUNumber = CacheManager.mCacheEntryIndex++;

                if (filterCe.RawData == null)
                {
                    // Example: T1=1000, T2=2000 and a history of 100 give 1100 samples, with index
                    // 0 at time 900. DataLoaded is reset together with the buffer, so no earlier
                    // span counts as loaded.
                    filterCe.RawData = new float[(long)(filterCe.T2 - filterCe.T1 + leftOffset)];
                    filterCe.DataLoaded.Clear();
                }
                bool goodData = false;
                CacheEntry ce;

                int sourceStart = 0;
                int destStart = 0;
                int count;

                // Copy data to right place in Filter CE
                if (e.mCe != null && !filterCe.DataLoaded.IsSpanLoaded(e.mCe.T1, e.mCe.T2))
                {
                    // Offsets are relative to T1 minus the history. Only the overlap is copied,
                    // yet the whole event span is recorded as loaded, and events are copied too
                    // when the source passes them through.
                    Utilities.Utilities.FindTimeOverlap(e.mCe.T1, e.mCe.T2, 
                                    filterCe.T1 - leftOffset, filterCe.T2,
                                    out sourceStart, out destStart, out count);
                    if (count > 0)
                    {
                        System.Array.Copy(e.mCe.Data, sourceStart, filterCe.RawData, destStart, count);
                    }
                    filterCe.DataLoaded.AddLoadedSpan(e.mCe.T1, e.mCe.T2);
                    if (sender.PassEventsThrough) EventOccurrence.CopyEvents(filterCe, e.mCe);


                }

                // Pulls further input the source already holds, starting at the raw span's start
                // and moving to the end of each entry found. The loop stops when the span is
                // loaded, when no entry with data is ready, or when GetData reports that the entry
                // reaches inT2.
                do
                {
                    if (filterCe.DataLoaded.IsSpanLoaded(inT1, inT2)) break;
                    goodData = sender.GetData(inT1, inT2, filterCe.Zoom, out ce);
                    if (ce == null || ce.Data == null || ce.IoPending) break;
                    if (!filterCe.DataLoaded.IsSpanLoaded(ce.T1, ce.T2))
                    {
                        Utilities.Utilities.FindTimeOverlap(ce.T1, ce.T2,
                            filterCe.T1 - leftOffset, filterCe.T2,
                            out sourceStart, out destStart, out count);
                        if (count > 0)
                        {
                            System.Array.Copy(ce.Data, sourceStart, filterCe.RawData, destStart, count);
                        }
                        filterCe.DataLoaded.AddLoadedSpan(ce.T1, ce.T2);
                        if (sender.PassEventsThrough) EventOccurrence.CopyEvents(filterCe, ce);
                    }
                    // The next request starts where this input entry ended.
                    inT1 = ce.T2;
                    inT2 = filterCe.T2;
                } while (goodData && inT2 > inT1);

                //------------Check if all data is loaded to launch filter thread-------------
                // The history counts too: a file played back can deliver it after the span.
                bool isLoaded = filterCe.DataLoaded.IsSpanLoaded(filterCe.T1 - leftOffset, filterCe.T2);
                // The Contains check keeps an entry that several events complete from entering the
                // queue more than once.
                if (!mDataToProcessQueue.Contains(filterCe) && isLoaded)
                {
                    lock (mDataToProcessQueue.SyncRoot)
                        mDataToProcessQueue.Enqueue(filterCe);
                    filterDataStart.Set();
                }
            }

        }
        #region Threading stuffs

        /// <summary>
        /// Sleeps until signalled, then drains the queue. Each entry still pending gets Data of
        /// T2-T1 samples, either copied from an entry cached at the same start without zoom or
        /// computed by FilterData from RawData. RawData is then freed and data users are notified
        /// outside the lock.
        /// </summary>
        virtual public void Run()
        {
            while (true)
            {
                mIoPending = false;
                filterDataStart.WaitOne();

                mIoPending = true;
                // Exit is checked only after a wake-up, which is why the finalizer sets mExiting
                // before signalling.
                if (mExiting) break;

                while (mDataToProcessQueue.Count > 0)
                {
                    CacheEntry ce;
                    lock (mDataToProcessQueue.SyncRoot)
                        ce = mDataToProcessQueue.Dequeue();

                    // An entry that was cleaned up after being queued has IoPending false and is
                    // skipped.
                    if (ce.IoPending)
                    {

                        lock (ce)
                        {
                            //check if there is old data from a zoom
                            CacheEntry zoomedCe = ce.Channel.ChannelDataSource.FindCacheEntryAtTime(ce.T1, false);
                            int sourceStart = 0;
                            int destStart = 0;
                            int count = 0;
                            if (zoomedCe != null)
                            {
                                Utilities.Utilities.FindTimeOverlap(zoomedCe.T1, zoomedCe.T2,
                                                            ce.T1, ce.T2, out sourceStart, out destStart, out count);
                            }
                            if (zoomedCe != null && count > 0)
                            {
                                ce.NumSamples = (int)(ce.T2 - ce.T1);
                                ce.Data = new float[ce.NumSamples];
                                System.Array.Copy(zoomedCe.Data, sourceStart, ce.Data, destStart, count);
                                EventOccurrence.CopyEvents(ce, zoomedCe);
                            }
                            else // filter
                            {
                                // FilterData receives RawData, whose first samples are the history
                                // before T1, while Data holds only T1..T2.
                                ce.NumSamples = (int)(ce.T2 - ce.T1);
                                ce.Data = new float[ce.NumSamples];
                                FilterData(ce.RawData, ce);
                            }
                            // Clearing IoPending under the lock makes any later FillCacheEntry
                            // call for this entry return at once.
                            ce.RawData = null;
                            ce.IoPending = false;

                        }

                        // Data users are notified after the entry's lock is released.
                        foreach (DataUser du in ((FilterCDS)(ce.Channel.ChannelDataSource)).DataUsers)
                        {
                            du.RaiseDataReady(ce);
                        }
                    }

                }

                // Cleared once the queue is empty; FillCacheEntry is what sets it.
                DFController.Get().DFFilterBusy = false;
            }
        }


        /// <summary>
        /// The base version does nothing, which leaves Data all zeros; subclasses write
        /// ceDest.NumSamples values into ceDest.Data from srcData.
        /// </summary>
        public virtual void FilterData(float[] srcData, CacheEntry ceDest)
        {

        }


        /// <summary>
        /// Amount of earlier input a filter needs before inT1. It is zero here, so raw buffers
        /// match the entry's span exactly and LoadData does not widen requests.
        /// </summary>
        public virtual SampleTime GetDesiredHistoryTimeInt(ChannelBase inChannel, SampleTime inT1, int inZoomLevel)
        {
            return SampleTime.Zero;
        }

        /// <summary>
        /// Lets a filter change the unit its output is shown in; the base version keeps the input's
        /// unit.
        /// </summary>
        public virtual string AdjustUnit(string inOriginalUnit)
        {
            return inOriginalUnit;
        }

        public virtual string AdjustUnitShort(string inOriginalUnitShort)
        {
            return inOriginalUnitShort;
        }

        #endregion



    }

    public class DFFilterBaseList : List<DFFilterBase>
    {
    }

    /// <summary>
    /// Data source of a filtered output channel. It reads no samples itself: LoadData turns a
    /// request into input requests widened by the filter's history, and the owner filter's
    /// data-ready handling and thread fill the entries.
    /// </summary>
    public class FilterCDS : ChannelDataSource
    {
        private static Logger logger = new Logger("FilterCDS");
        DFFilterBase mOwnerFilter;

        public FilterCDS(DFFilterBase inFilter)
            : base (inFilter)
        {
            this.OwnerFilter = inFilter;
        }

        public DFFilterBase OwnerFilter { get { return mOwnerFilter; } protected set { mOwnerFilter = value; } }



        /// <summary>
        /// Returns true when every entry in the range was already available, and false when input
        /// had to be requested.
        /// </summary>
        public override bool LoadData(ChannelBase inChannel, SampleTime inT1, SampleTime inT2, int inZoomLevel)
        {
            SampleTime myInT1 = new SampleTime(inT1);
            SampleTime myInT2 = new SampleTime(inT2);
            
            ChannelPair myChannelPair=null;
            ChannelBase outChan;
            SampleTime offsetT1;
            Boolean retVal = true;
            List<CacheEntry> leftOverCes, loadedCes;
            ChannelDataSource inCDS;

            //should get only one pair
            foreach (ChannelBase outChanCheck in this.OwnerFilter.InStream.OutputBlock.InternalChannelList)
            {
                if (outChanCheck.LocalChannelDataSource == this)
                {
                    myChannelPair = this.OwnerFilter.ChannelMapping.FindGivenRight(outChanCheck);
                }
            }

            //get input channel
            outChan = this.OwnerFilter.InStream.InputBlock.InternalChannelList[myChannelPair.mInChanName];

            //get offset T1
            offsetT1 = OwnerFilter.GetDesiredHistoryTimeInt(inChannel, myInT1, inZoomLevel);
            //create tmp cache entries 
            LoadData2(inChannel, myInT1 - offsetT1, myInT2, inZoomLevel, out leftOverCes, out loadedCes,true);

            // Ready entries go straight to data users that have listeners, except entries ending
            // at or before the requested T1, which lie wholly in the history.
            foreach (CacheEntry ce in loadedCes)
            {
                foreach (DataUser du in this.DataUsers)
                {
                    if (du.HasListeners() && ce.T2 > myInT1) du.RaiseDataReady(ce);
                }
            }
            //invoke get data on input channel using tmp ces
            inCDS= outChan.ChannelDataSource;
            foreach (CacheEntry ce in leftOverCes)
            {
                ce.DataLoaded.Clear();//passing the filtered DataLoaded corrupt data

                // Only the entry that starts at the widened T1 is moved forward by the offset, so
                // entry bounds match what the caller asked for. It is moved before its input is
                // asked for: stored input can arrive before LoadData returns.
                SampleTime inputT1 = ce.T1;
                // Example: a request for 1000..2000 with a history of 100 creates an entry from
                // 900. It becomes 1000..2000, while input is still requested from 900.
                if (ce.T1 == myInT1 - offsetT1) ce.T1 += offsetT1;
                inCDS.LoadData(outChan, inputT1, ce.T2, inZoomLevel);
            }
            if (leftOverCes.Count>0) retVal = false;

            return retVal;
        }

        /// <summary>
        /// Marks the entry pending and returns false the first time it is seen without data; a
        /// second call before data arrives returns true, so a load starts only once.
        /// </summary>
        internal override bool MaybeLoadData(CacheEntry ce)
        {
            bool retVal = true;

            if (!ce.IoPending && ce.Data == null)
            {
                ce.IoPending = true;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Looks up the entry at inT1, ignoring zoom when inZoomLevel is -1. True means keep
        /// reading and is returned only when the found entry ends before inT2, which is how
        /// FillCacheEntry's loop uses it. When no entry exists, the result is false with a null
        /// entry.
        /// </summary>
        public override bool GetData(SampleTime inT1, SampleTime inT2, int inZoomLevel, out CacheEntry cacheEntry)
        {
            bool retVal;
            CacheEntry ce;
            if (inZoomLevel == -1)
            {
                ce = FindCacheEntryAtTime(inT1);
            }
            else
            {
                ce = FindCacheEntryAtTime(inT1, inZoomLevel);
            }
            if (ce == null)
            {
                cacheEntry = null;
                retVal = false;

            }
            else
            {
                // A hit also refreshes the entry's LRU number.
                ce.mHitCount++;
                ce.mLRUNumber = OwnerFilter.CacheManager.mCacheEntryIndex++;
                cacheEntry = ce;
                retVal = (ce.T2 < inT2) ? true : false;
            }
            return retVal;
        }
    }
}

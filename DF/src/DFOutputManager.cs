using System;
using System.Threading;

using Base;
using Utilities;
using DF.SignalCache;
using System.Diagnostics;
using System.Media;


namespace DF
{
    /// <summary>
    /// Output Manager: container for pipeline outputs
    /// </summary>
    public class DFOutputManager : DFBlockBase
    {
        // POC and PO instantiation lists.  The instance lists contain the columns and plots to be instantiated during PrepForRun.  The 
        // templates for these objects are in mPOCList and mPOList.
        PipelineOutputContainerBaseList mPOCInstanceList;   // container templates to be instantiated
        /// <summary>
        /// Templates only; CreateAndAddPOCInstance and CloneAndAddPipelineOutput clone from these,
        /// so the entries here are never run directly.
        /// </summary>
        PipelineOutputContainerBaseList mPOCList;           // all containers  (templates)
        PipelineOutputBaseList mPOInstanceList;             // plots to be instantiated
        // OMStrip
        OMStripList mStripList;
        PipelineOutputContainerBase mDefaultPOC;            // default column container type
        Base.DrawingParameters mDefaultCurveDrawingParams;          // default channel drawing parameters

        // channel pairs for mapping input channels to output channels
        ChannelPairList mChannelMapping;

        /// <summary>
        /// The list fields other than mChannelMapping stay null until FirstInit runs, so any list
        /// accessor used before FirstInit throws on access.
        /// </summary>
        public DFOutputManager()
        {
            mChannelMapping = new ChannelPairList();
        }

        /// <summary>
        ///  list of active PO columns to be instantiated during PrepForRun
        /// </summary>
        public PipelineOutputContainerBaseList POCInstanceList
        {
            get
            {
                return this.mPOCInstanceList;
            }
            set
            {
                this.mPOCInstanceList = value;
            }
        }

        /// <summary>
        /// complete list of registered Pipeline Output containers
        /// </summary>
        public PipelineOutputContainerBaseList POCList
        {
            get
            {
                return this.mPOCList;
            }
            set
            {
                this.mPOCList = value;
            }
        }

        /// <summary>
        /// list of pipeline outputs to be instantiated during PrepForRun
        /// </summary>
        public PipelineOutputBaseList POInstanceList
        {
            get
            {
                return this.mPOInstanceList;
            }
            set
            {
                this.mPOInstanceList = value;
            }
        }

        /// <summary>
        /// Strip list: mappings of incoming channels to pipeline output ports
        /// </summary>
        public OMStripList StripList
        {
            get
            {
                return this.mStripList;
            }
            set
            {
                this.mStripList = value;
            }
        }

        /// <summary>
        /// Default Pipeline Output Container class
        /// </summary>
        public PipelineOutputContainerBase DefaultPOC
        {
            get
            {
                return this.mDefaultPOC;
            }
            set
            {
                this.mDefaultPOC = value;
            }
        }

        /// <summary>
        ///  default drawing parameters to be applied to incoming channels
        /// </summary>
        public Base.DrawingParameters DefaultCurveDrawingParams
        {
            get
            {
                return this.mDefaultCurveDrawingParams;
            }
            set
            {
                this.mDefaultCurveDrawingParams = value;
            }
        }

        /// <summary>
        /// Map of incoming input channels from the input stream block to the output channels for the output manager block
        /// </summary>
        public ChannelPairList ChannelMapping
        {
            get
            {
                return this.mChannelMapping;
            }
            set
            {
                this.mChannelMapping = value;
            }
        }


        /// <summary>
        /// Internal method to register a POC with the Output Manager.  A POC cannot be used until it has been registered.  
        /// Best registered in the static member constructor.  Registered POCs provide the list of POCs that are avaialble
        /// for use in the OM block.
        /// </summary>
        /// <param name="inName">name of the POC</param>
        /// <param name="inPipelineOutputContainerBase">Pipeline Output Container</param>
        internal void RegisterPOC(string inName, PipelineOutputContainerBase inPipelineOutputContainerBase)
        {
            // The name is not stored, and duplicates are not checked, so registering the same
            // template twice lists it twice.
            this.POCList.Add(inPipelineOutputContainerBase);
        }

        /// <summary>
        /// Internal method to allow adding a POC instance above the default POC. This must be called prior to defining
        /// any output manager strip map configurations due to POs having to know which POC they are in.
        /// </summary>
        /// <param name="inNewPOC">POC instance to be added</param>
        /// <returns></returns>
        public PipelineOutputContainerBase CreateAndAddPOCInstance(PipelineOutputContainerBase inNewPOC)
        {
            // The caller's template is never added; only the clone goes into the instance list,
            // and that clone is what the caller must use afterwards.
            PipelineOutputContainerBase myClone = (PipelineOutputContainerBase)inNewPOC.Clone();
            myClone.InstanceName = myClone.ToString();
            // Contains uses the list's equality, so a fresh clone is normally added unless the POC
            // type defines equality otherwise.
            AddUniquePOCInstance(myClone);
            return myClone;
        }


        /// <summary>
        /// Add a new POC instance to the POC instantiation list if it doesn't already exist
        /// </summary>
        /// <param name="inNewPOCInstance"></param>
        public void AddUniquePOCInstance(PipelineOutputContainerBase inNewPOCInstance)
        {
            if (this.POCInstanceList.Contains(inNewPOCInstance))
                return;
            this.POCInstanceList.Add(inNewPOCInstance);
        }

        // add a new PO to the PO instantiation list
        public PipelineOutputBase CloneAndAddPipelineOutput(string inBandName, PipelineOutputBase inNewPOTemplate,
                                PipelineOutputContainerBase inNewPOCInstance)
        {
            // Order matters: FirstInit gives the clone its controller before InitInstance runs,
            // and InstanceName is set between them so InitInstance sees the band name.
            PipelineOutputBase myClone = (PipelineOutputBase)inNewPOTemplate.Clone();
            myClone.FirstInit(this.mParentController);
            myClone.InstanceName = inBandName;
            myClone.InitInstance();
            this.POInstanceList.Add(myClone);
            // The PO is linked both ways, into the POC and back through ParentPOC, so later
            // cleanup of the POC reaches it.
            inNewPOCInstance.AddPO(myClone);
            myClone.ParentPOC = inNewPOCInstance;
            return myClone;
        }

        /// <summary>
        /// Add an already instantiated output to the output manager.  Use the file producer to add XYPlots, etc without going through the instantiate process. 
        /// </summary>
        /// <param name="inPOToUse"></param>
        /// <param name="inPOCInstance"></param>
        /// <returns></returns>
        public PipelineOutputBase AddExistingPipelineOutputInstance(PipelineOutputBase inPOToUse,
                                PipelineOutputContainerBase inPOCInstance)
        {
            // No clone, FirstInit or InitInstance happens here; the caller must pass a PO that is
            // already initialised.
            this.POInstanceList.Add(inPOToUse);
            inPOCInstance.AddPO(inPOToUse);
            inPOToUse.ParentPOC = inPOCInstance;
            return inPOToUse;
        }

        /// <summary>
        /// Find the Pipeline Output object with the given ID
        /// </summary>
        /// <param name="inId"></param>
        /// <returns></returns>
        public PipelineOutputBase FindPOGivenTemplateID(int inId)
        {
            foreach (PipelineOutputBase po in this.POInstanceList)
            {
                // Returns the first match only; if several instances share a template ID, later
                // ones are never found.
                if (po.TemplateID == inId)
                {
                    return po;
                }
            }
            return null;
        }

        // hook up an input channel to a pipeline output
        public void ConnectPOInput(ChannelBase inChan, PipelineOutputBase inPO, POPort inPOPort, Base.DrawingParameters inDrawingParameters, OMStrip inSourceStrip)
        {
            OMStrip myStrip;

            // create a strip that connects an incoming channel to a pipeline output
            myStrip = new OMStrip(inChan, this, inPO, inPOPort, inDrawingParameters);
            // Only plotter mode is carried over from the source strip; the other settings come
            // from the arguments.
            if (inSourceStrip != null)
            {
                myStrip.UsePlotterMode = inSourceStrip.UsePlotterMode;
            }
            // add the strip to the strip list
            this.StripList.Add(myStrip);
            // add a reference to the strip to the port
            inPOPort.Strips.Add(myStrip);
        }

        public void ClearOutputManager()
        {
            // Same teardown as after a run: strips, mappings, POC instances and PO instances are
            // all cleared.
            this.CleanupAfterPrepForRun();
        }

        // override first init to add new containers
        public override void FirstInit(DFController inParentController)
        {
            base.FirstInit(inParentController);

            this.mPOCInstanceList = new PipelineOutputContainerBaseList();
            this.mPOInstanceList = new PipelineOutputBaseList();
            this.mStripList = new OMStripList();
            this.mPOCList = new PipelineOutputContainerBaseList();
            this.mDefaultCurveDrawingParams = new Base.DrawingParameters();
            // Every list is recreated here, so calling FirstInit again drops all registered
            // templates and instances.
            this.mDefaultPOC = new ScrollingPOC();
        }

        public override void MakeCDPConnections(ChannelDataPathList inChannelDataPathBaseList)
        {
            // Any strips configured before this call are lost, because ClearAllChannelStuff
            // empties StripList before the strips are rebuilt.
            base.MakeCDPConnections(inChannelDataPathBaseList);

            // clear any existing channel connections
            ClearAllChannelStuff();

            Debug.WriteLine("OM: stripping binding");

            // create mapping in-channel to op-mgr channel
            DFChannelList myInChannels = this.InStream.InputBlock.InternalChannelList;

            // First pass creates one output channel per input channel owned by each CDP; the
            // second pass needs these to exist before strips can bind by index.
            foreach (ChannelDataPath cdp in inChannelDataPathBaseList)
            {
                // find the channels on this CDP
                foreach (ChannelBase thisIChan in myInChannels)
                {
                    // A channel owned by several CDPs is connected once per CDP, so it gets one
                    // output channel and one mapping per CDP.
                    if (thisIChan.OwnerCDPs.Contains(cdp))
                    {
                        // map the input channel to an output channel
                        ConnectInputChannel(thisIChan, cdp);
                    }
                }
            }

            // Strips are read from each CDP's own output manager block, which may be a different
            // instance from this one.
            Debug.WriteLine("OM: MakeCDPs");

            // now bind the strips with created output channels.
            // cycle through all the cdps
            foreach (ChannelDataPath channelDataPath in inChannelDataPathBaseList)
            {
                // in each cdp, cycle through all the strips
                foreach (OMStrip strip in channelDataPath.OutputManagerBlock.StripList)
                {
                    // get the corresponding channel for the strip
                    ChannelBase myChan = InternalChannelList[strip.ChanIndex, channelDataPath];

                    // create the pipeline output input
                    ConnectPOInput(myChan, strip.PO, strip.Port, strip.DrawingParameters, strip);
                }
            }
        }

        // hook up an input channel and an CDP to the output manager using internal structures.  This makes the CDS
        // and the channel, but doesn't do the connectins
        public override void ConnectInputChannel(ChannelBase inFromChan, ChannelDataPath inCDP)
        {
            base.ConnectInputChannel(inFromChan, inCDP);

            // create a new DU and attach it to the input channel
            DataUser myDataUser = new DataUser();
            // This data user listens on the input channel; the strip made later gets its own
            // separate data user on the output channel.
            myDataUser.Attach(inFromChan, this.InStream.InputBlock);

            // output channel
            OutputManagerChannel myChan = new OutputManagerChannel(inFromChan);   // store a link to the originating channel
            myChan.Name = inFromChan.Name + "->output";
            int myCopy = 1;
            while (this.InternalChannelList[myChan.Name] != null)
            {
                myCopy++;
                myChan.Name = inFromChan.Name + "->output" + myCopy.ToString();
            }
            // Together with Configured, OwnerBlockNeedsDriver makes MakeOneCDS give this channel
            // an OutputManagerCDS.
            myChan.OwnerBlockNeedsDriver = true;
            myChan.Creator = EChannelCreator.eOutput;
            myChan.Configured = true;
            myChan.OwnerCDPs.Add(inCDP);
            this.InternalChannelList.Add(myChan);

            // store in a channel pair map
            ChannelMapping.Add(new ChannelPair(inFromChan, myChan, null));

            // attach data user
            myChan.DataUser = myDataUser;
        }

        public override void RemoveAllCDSListeners()
        {
            // first, remove listeners on output channels
            foreach (ChannelBase thisChan in this.InternalChannelList)
            {
                // Every internal channel is assumed to have a DataUser; only ConnectInputChannel
                // attaches one.
                thisChan.DataUser.CDSDataReady -= new DataUser.DUDataReadyEventDelegate(ChannelDataSource_CDSDataReady);
            }

            // Next, remove listeners on input channels
            foreach (ChannelPair thisCP in this.ChannelMapping)
            {
                // A lookup by name can return null once the input block's channels are gone, so
                // the null check skips those mappings.
                ChannelBase myChan = this.InStream.InputBlock.InternalChannelList[thisCP.mInChanName];
                if (myChan != null)
                {
                    myChan.ChannelDataSource.CDSNewTimeAvailable -= new ChannelDataSource.CDSTimeAvailableEventDelegate(ChannelDataSource_CDSNewTimeAvailable);
                }
            }
            base.RemoveAllCDSListeners();
        }

        public override void ClearAllChannelStuff()
        {
            // POCs are cleaned but kept, unlike CleanupAfterPrepForRun, which also empties the POC
            // and PO instance lists.
            base.ClearAllChannelStuff();
            // clear out the POC's
            foreach (PipelineOutputContainerBase thisPOC in this.POCInstanceList)
            {
                thisPOC.CleanupAfterPrepForRun();
            }
            this.StripList.Clear();
            this.ChannelMapping.Clear();
        }

        // find the OM channel associated with a strip
        public OutputManagerChannel GetChanForStrip(OMStrip inStrip)
        {
            OutputManagerChannel myChan = (OutputManagerChannel)this.InternalChannelList[inStrip.ChanName];
            return myChan;
        }

        // find the OM channel associated with a cdp
        public OutputManagerChannel GetOChanForCDP(ChannelDataPath inCDP)
        {
            foreach (ChannelBase thisChan in InternalChannelList)
            {
                if (thisChan.OwnerCDPs.Contains(inCDP))
                {
                    // Returns the first channel owned by this CDP, or null if that channel is not
                    // an OutputManagerChannel.
                    return thisChan as OutputManagerChannel;
                }
            }
            return null;
        }

        // find the specific strip given a CDS
        // we need the CDS and the DataUser to be safe in the case of a parent CDS hanging around 
        // after a child was made the source after switching display modes
        public OMStrip GetStripForCDS(ChannelDataSource cds, DataUser du)
        {
            foreach (OMStrip strip in this.StripList)
            {
                // Both checks are needed: a data user can still exist after its data source was
                // swapped to a child CDS, and a strip matches only if its data user now points at
                // this CDS.
                if (strip.DataUser == du && strip.DataUser.ChannelDataSource == cds)
                {
                    return strip;
                }
            }
            return null;
        }

        // log out the output manager configuration
        public void DumpConfig(Utilities.Logger inLogger, string inHeader)
        {
            StripList.DumpList(inLogger);

            foreach (PipelineOutputBase thisPO in POInstanceList)
            {
                if (thisPO.Parent != null)
                {
                    // The string result is discarded, so this loop has no output; only the strip
                    // dump reaches the logger.
                    thisPO.Parent.ToString();
                }
            }
        }

        public override void PrepForRun()
        {
            base.PrepForRun();

            // Listeners must be hooked before the columns prepare, so data raised during a
            // column's PrepForRun already reaches this block.
            this.HookInputCDSs();

            // ask each instantiated column to perform PrepForRun
            foreach (PipelineOutputContainerBase column in this.POCInstanceList)
            {
                column.PrepForRun();
            }

            // ask the first POC to be focused
            if (POCInstanceList.Count > 0)
            {
                // Only the first column gets focus and selection; nothing happens when there are
                // no columns.
                POCInstanceList[0].Focus();
                POCInstanceList[0].Select();
            }
        }

        public override void MakeChannelDataSources()
        {
            base.MakeChannelDataSources();
        }

        public override void MakeOneCDS(ChannelBase inChannel)
        {
            if (inChannel.OwnerBlockNeedsDriver && inChannel.Configured)
            {
                OutputManagerCDS myCDS = new OutputManagerCDS(this);
                myCDS.Name = inChannel.Name + " (data source)";
                // The new data source starts from the range of the channel's current source, read
                // before LocalChannelDataSource replaces it.
                myCDS.MaxY = inChannel.ChannelDataSource.MaxY;
                myCDS.MinY = inChannel.ChannelDataSource.MinY;
                myCDS.MinMaxCalculationType = EMinMaxCalculation.eBySubsampler;
                this.InternalCDSList.Add(myCDS);
                inChannel.LocalChannelDataSource = myCDS;
                // Clearing SourceChannel makes this block drive the channel itself and not forward
                // an upstream source.
                inChannel.SourceChannel = null;
            }
        }

        public override void StartDF()
        {
            base.StartDF();

            foreach (PipelineOutputContainerBase myPOC in this.POCInstanceList)
            {
                // Columns start before the ranges are reset, so a column start must not depend on
                // the MinY and MaxY values.
                myPOC.StartDF();
            }

            // reset the data ranges on the output CDSes
            ResetMinMaxes();
        }

        // reset the autoscale ranges on all the output CDSs - done at the start of a DF containing an output manager
        void ResetMinMaxes()
        {
            // set all the min/max's to the extrema
            foreach (OMStrip myStrip in this.StripList)
            {
                if (myStrip.DataUser.ChannelDataSource.MinMaxCalculationType == EMinMaxCalculation.eBySubsampler)
                {
                    // Setting min to the largest float and max to the smallest is an inverted
                    // range, so the first sample sets both bounds.
                    myStrip.DataUser.ChannelDataSource.MinY = float.MaxValue;
                    myStrip.DataUser.ChannelDataSource.MaxY = float.MinValue;
                }
            }
        }


        public override void StopDF()
        {
            // Columns stop before the base block stops, the reverse of StartDF.
            foreach (PipelineOutputContainerBase myPOC in this.POCInstanceList)
            {
                myPOC.StopDF();
            }
            base.StopDF();
        }

        public override void CancelDF()
        {
            base.CancelDF();
        }

        /// <summary>
        ///  recycle all the POCs etc to prep them for the next run
        /// </summary>
        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
            // clear out the POC's
            foreach (PipelineOutputContainerBase thisPOC in this.POCInstanceList)
            {
                thisPOC.CleanupAfterPrepForRun();
            }
            this.StripList.Clear();
            this.ChannelMapping.Clear();
            // The instance lists are emptied last, after each POC has had its own cleanup.
            this.POCInstanceList.Clear();
            this.POInstanceList.Clear();
        }

        /// <summary>
        /// Create input channel structure for output port
        /// </summary>
        protected override void FinalChannelListConfig()
        {
            base.FinalChannelListConfig();
        }

        public override void PropagateChannelConfig()
        {
            base.PropagateChannelConfig();
            // done
        }

        /// <summary>
        ///  reset event handlers from any previous usage
        /// </summary>
        public override void HookInputCDSs()
        {
            // create delegate
            DataUser.DUDataReadyEventDelegate cDSDataReady = new DataUser.DUDataReadyEventDelegate(ChannelDataSource_CDSDataReady);
            // Delegates built from the same target and method compare equal, so IsRegistered stops
            // a second PrepForRun from adding duplicate handlers.
            ChannelDataSource.CDSTimeAvailableEventDelegate cDSNewTimeAvailable = new ChannelDataSource.CDSTimeAvailableEventDelegate(
                ChannelDataSource_CDSNewTimeAvailable);

            // add a listener to each input CDS: time available
            // and a data ready listener to each output channel's data user
            foreach (ChannelPair thisCP in ChannelMapping)
            {
                // The input channel comes from InputBlock and the output channel from OutputBlock
                // of the same stream; a missing name here throws.
                ChannelDataSource myCDS = this.InStream.InputBlock.InternalChannelList[thisCP.mInChanName].ChannelDataSource;
                ChannelBase myChan = this.InStream.OutputBlock.InternalChannelList[thisCP.mOutChanName];

                if (!myCDS.IsRegistered(cDSNewTimeAvailable))
                    myCDS.CDSNewTimeAvailable += cDSNewTimeAvailable;
                if (!myChan.DataUser.IsRegistered(cDSDataReady))
                    myChan.DataUser.CDSDataReady += cDSDataReady;
                // The data source that raises events is stored on the pair, so FindGivenCDS can
                // match the sender later.
                thisCP.mForcingCDS = myCDS;
            }
        }

        // new time span is available - notify caches as appropriate
        void ChannelDataSource_CDSNewTimeAvailable(object sender, ChannelDataSource.TimeAvailableEventArgs e)
        {
            // A disabled block drops time notifications, and they are not replayed when it is
            // enabled again.
            if (!this.BlockEnabled)
            {
                return;
            }
            ChannelDataSource cds = (ChannelDataSource)sender;

            // Exceptions are traced and swallowed so one failing channel does not break the event
            // chain of the source that raised it.
            try
            {
                ProcessTimeAvailable(cds, e);
            }
            catch (Exception Bummer)
            {
                Trace.WriteLine("Caught exception in OM CDSNewTimeAvailable: " + Bummer.ToString());
            }
        }

        protected virtual void ProcessTimeAvailable(ChannelDataSource sender, ChannelDataSource.TimeAvailableEventArgs e)
        {
            ChannelPair mappedOutputChan;
            // look up the channel mapping
            mappedOutputChan = ChannelMapping.FindGivenCDS(sender);

            if (mappedOutputChan == null)
                return;
            // The event is raised again from the output channel's data source, so cache users see
            // this block as the sender.
            ChannelBase myOutputChan = InternalChannelList[mappedOutputChan.mOutChanName];

            OutputManagerCDS myOCDS = myOutputChan.LocalChannelDataSource as OutputManagerCDS;
            if (myOCDS != null)
            {
                // notify cache users of new time available with MYSELF as the sender
                myOCDS.RaiseTimeAvailable(myOutputChan, e.mT1, e.mT2);
            }
        }

        // read data from cache as required
        private void ChannelDataSource_CDSDataReady(object sender, DataUser.DataReadyEventArgs e)
        {
            DataUser myDU = (DataUser)sender;
            ProcessDataReady(myDU.ChannelDataSource, e);
        }

        // routine to generate downsample result for specified cache entry
        public void InitiateResample(CacheEntry plottingCe)
        {
            ((OutputManagerCDS)plottingCe.Channel.ChannelDataSource).DoResample(plottingCe);
        }

        protected virtual void ProcessDataReady(ChannelDataSource sender, DataUser.DataReadyEventArgs e)
        {
            // If no pair matches the data source, the pair is looked up by the event's channel on
            // the input side.
            ChannelPair mappedOutputChan = ChannelMapping.FindGivenCDS(sender);

            if (mappedOutputChan == null)
            {
                if (e.mChannel != null)
                    mappedOutputChan = ChannelMapping.FindGivenLeft(e.mChannel);
            }
            if (mappedOutputChan == null)
                return;

            OutputManagerChannel outChan =
                (OutputManagerChannel)this.InternalChannelList[mappedOutputChan.mOutChanName];
            OutputManagerCDS omCDS = outChan.ChannelDataSource as OutputManagerCDS;
            if (omCDS == null)
                return;

            // find the first requested cache entry
            // only care about the first CE here - must create the data object before releasing the THisCeToWriteLock

            CacheEntry plottingCe = omCDS.FindCacheEntryAtTime(e.mT1, e.mZoomLevel);
            if (plottingCe == null)
            {
                plottingCe = omCDS.FindCacheEntryAfter(e.mT1, e.mZoomLevel);
            }

            if (plottingCe == null)
                return;

            // An entry that is no longer waiting on I/O was filled by another thread while this
            // one waited, so it is skipped.
            if (!plottingCe.IoPending)
                return; // caught while we were waiting for an acquireWriter

            // notify the dataFlowController that we're busy
            DFController.Get().DFResampleBusy = true;

            SampleTime requestedT1 = e.mT1;
            SampleTime requestedT2 = e.mT2;

            lock (plottingCe)
            {
                // The counter is static and shared, so a higher mLRUNumber means more recently
                // used across all caches.
                plottingCe.mLRUNumber = CacheManager.mCacheEntryIndex++;

                if (plottingCe.Data == null)
                {
                    // The buffer holds one float per sample in the entry's span, for example T1
                    // 1000 and T2 1500 give 500 floats.
                    plottingCe.Data = new float[plottingCe.T2 - plottingCe.T1];
                    // Buffer and loaded spans are reset together, so no span is marked loaded for
                    // data the new buffer lacks.
                    plottingCe.DataLoaded.Clear();
                    plottingCe.NumSamples = plottingCe.Data.Length;
                }

                bool foundSome = false;

                CacheEntry givenCE;
                int sourceOffset = 0;
                int destOffset = 0;
                int overlap;

                // given CE raise
                // copy data from raise CE (invoked during LoadSamples to read data that's immediately available) if we haven't already done this
                if (e.mCe != null
                    && !plottingCe.DataLoaded.IsSpanLoaded(e.mCe.T1, e.mCe.T2))
                {
                    // compute overlap and offsets of the given CE and the plotting CE
                    Utilities.Utilities.FindTimeOverlap(e.mCe.T1, e.mCe.T2, plottingCe.T1, plottingCe.T2, out sourceOffset, out destOffset, out overlap);
                    // only need to copy if there should be something overlapping - skips copy in the case of just a force event to update in the channel that generated it
                    if (overlap > 0 && e.mCe.Data != null)
                    {
                        // copy what we found
                        Array.Copy(e.mCe.Data,
                            sourceOffset,
                            plottingCe.Data,
                            destOffset, overlap);

                        // The whole source span is marked loaded even when only the overlap was
                        // copied.
                        plottingCe.DataLoaded.AddLoadedSpan(e.mCe.T1, e.mCe.T2);

                        // if the given channel data source passes events though, copy them.  mainly for DV data.
                        if (sender.PassEventsThrough)
                            EventOccurrence.CopyEvents(plottingCe, e.mCe);
                    }
                }

                do
                {
                    // The loop ends when the span is covered, when no entry comes back, or when
                    // the source reports no further data.
                    if (plottingCe.DataLoaded.IsSpanLoaded(requestedT1, requestedT2))
                        break;

                    // get data from next block
                    CacheEntry thisCe;
                    // GetData may return an entry that starts before requestedT1, and
                    // FindTimeOverlap places it.
                    foundSome = sender.GetData(requestedT1, requestedT2, e.mZoomLevel, out thisCe);

                    if (thisCe == null)
                        break;
                    if (thisCe.Data == null)
                        break;

                    // copy data that hasn't been copied yet
                    if (!plottingCe.DataLoaded.IsSpanLoaded(thisCe.T1, thisCe.T2))
                    {
                        // compute overlap and offsets of the retrieved CE and the plotting CE
                        Utilities.Utilities.FindTimeOverlap(thisCe.T1, thisCe.T2, plottingCe.T1, plottingCe.T2, out sourceOffset, out destOffset, out overlap);
                        // only need to copy if there should be soemthing overlapping
                        if (overlap > 0 && thisCe.Data != null)
                        {
                            // copy what we found
                            Array.Copy(thisCe.Data,
                                sourceOffset,
                                plottingCe.Data,
                                destOffset, overlap);
                            plottingCe.DataLoaded.AddLoadedSpan(thisCe.T1, thisCe.T2);


                            // if the given channel data source passes events though, copy them.  mainly for DV data.
                            if (sender.PassEventsThrough)
                                EventOccurrence.CopyEvents(plottingCe, thisCe);
                        }
                    }

                    // advance requestedT1 to the end of the acquired data
                    requestedT1 = thisCe.T2;
                    // then reset requestedT2
                    requestedT2 = e.mT2;
                } while (foundSome && requestedT2 > requestedT1);
            }
            // now that all the data is here, start the resampler

            // note: the lock has been released before this.
            if (plottingCe.DataLoaded.IsSpanLoaded(plottingCe.T1, plottingCe.T2))    // dont resample if we don't have all the data
            {
                // queue the resample job to run on a thread pool thread
                // note: this runs asynchronously - the response should fire when the process is finished
                ThreadPool.QueueUserWorkItem(delegate(object o) { ResampleData(plottingCe); });
            }
        }

        public void ResampleData(CacheEntry ce)
        {
            if (ce == null)
                return;
            // The check is repeated here because another job may already have resampled this entry
            // and cleared IoPending.
            if (!ce.IoPending)
                return;

            InitiateResample(ce);

            // notify the dataFlowController that we're done
            DFController.Get().DFResampleBusy = false;
        }

        static Utilities.Logger logger = new Logger("OutputManager");


    }
}

/*
 * Chains a sequence of filter blocks between this block's own input stream and its first output
 * stream, so that data from the upstream block passes through each filter in turn. Each added
 * filter is a clone wired in behind the current last one. The run lifecycle calls (prepare, start,
 * stop, cancel, cleanup and channel setup) go to this block first and then to each filter in list
 * order. When the chain is empty, channels are instead passed straight through as echoes of the
 * upstream block's channels. FirstInit must run before any filter is added, since it creates the
 * list.
 */
using System;
using System.Linq;
using Base;

namespace DF
{
    public class DFFilterStack : DFBlockBase
    {
        #region protected
        DFFilterBaseList mFilterList;
        #endregion

        #region public

        public DFFilterStack()
        {
        }

        public DFFilterBaseList FilterList
        {
            get { return mFilterList; }
            set { mFilterList = value; }
        }

        /// <summary>
        /// Detaches every filter, last first, from the streams on either side of it. Channel state
        /// is cleared while the filters are still listed, so their channels are cleared too.
        /// Finally the stack's input and output streams are pointed back at the stack itself,
        /// leaving it as an empty chain.
        /// </summary>
        public void ClearStack()
        {
            for (int i = FilterList.Count - 1; i>=0; --i )
            {
                DFFilterBase filter = FilterList[i];
                filter.InStream.OutputBlock = null;
                filter.OutStreamList[0].InputBlock = null;
                filter.UnhookFromStack();
            }
            ClearAllChannelStuff();
            FilterList.Clear();
            InStream.OutputBlock = this;
            OutStreamList[0].InputBlock = this;
        }

        public DFFilterBase AddFilter(DFFilterBase inNewOne)
        {
            // The caller's filter is only a template: a clone is wired in and returned, and its
            // instance name comes from the template's block name and instance number.
            DFFilterBase addedFilter = (DFFilterBase)inNewOne.Clone();
            addedFilter.FirstInit(mParentController);
            addedFilter.InstanceName = inNewOne.BlockName + inNewOne.InstanceNumber.ToString();
            // Hook up filter behind.
            if (FilterList.Count == 0)
            {
                addedFilter.InStream = InStream;
                InStream.OutputBlock = addedFilter;
            }
            else
            {
                // With filters already present, a new stream takes the last filter's output slot,
                // which held the stack's output stream; for example, after adding A then B the
                // chain is InStream, A, new stream, B, OutStreamList[0].
                DFStream str = new DFStream();
                DFFilterBase prevFilter = FilterList[FilterList.Count - 1];
                addedFilter.InStream = str;
                prevFilter.OutStreamList[0] = str;
                str.InputBlock = prevFilter;
                str.OutputBlock = addedFilter;
            }
            // Hook up filter in front.
            addedFilter.OutStreamList.Add(OutStreamList[0]);
            // The filter added last feeds the stack's output stream, so that stream's InputBlock
            // moves to the newcomer on each add.
            OutStreamList[0].InputBlock = addedFilter;
            FilterList.Add(addedFilter);
            // InitInstance runs only after the filter is listed and fully wired.
            addedFilter.InitInstance(this);
            return addedFilter;

            
        }

        public void RemoveFilter(DFFilterBase inOldFilter)
        {
        }

        #endregion

        #region overrides
        public override void FirstInit(DFController inParentController)
        {
            base.FirstInit(inParentController);
            mFilterList = new DFFilterBaseList();
        }

        public override void PrepForRun()
        {
            base.PrepForRun();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.PrepForRun();
            }
        }

        public override void StartDF()
        {
            base.StartDF();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.StartDF();
            }
        }

        public override void StopDF()
        {
            base.StopDF();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.StopDF();
            }
        }

        public override void CleanupAfterPrepForRun()
        {
            base.CleanupAfterPrepForRun();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.CleanupAfterPrepForRun();
            }
        }

        public override void CancelDF()
        {
            base.CancelDF();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.CancelDF();
            }
        }

        
        public override void ClearAllChannelStuff()
        {
            base.ClearAllChannelStuff();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.ClearAllChannelStuff();
            }
        }

        public override void MakeCDPConnections(ChannelDataPathList inChannelDataPathBaseList)
        {
            // First make arrangements for creating CDPs.
            base.MakeCDPConnections(inChannelDataPathBaseList);
            // Only an empty stack builds channels here: for each CDP it finds the upstream block's
            // channels that belong to that CDP and echoes each one as a pass-through channel.
            if (FilterList.Count == 0)
            {
                // Channel list needs to be 'inited'.  We make 'short circuit' connections to new channels
                ClearAllChannelStuff();
                foreach (ChannelDataPath cdp in inChannelDataPathBaseList)
                {
                    DFChannelList sourceChans = InStream.InputBlock.InternalChannelList;
                    foreach (ChannelBase chan in sourceChans)
                    {
                        if (chan.OwnerCDPs.Contains(cdp))
                        {
                            MakeShortCircuit(sourceChans, chan, cdp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a pass-through channel copied from the upstream channel, owned only by the given
        /// CDP, and reading its data from that source through a DataUser attached to the upstream
        /// block; the base connect is called directly, so nothing is forwarded to filters.
        /// </summary>
        private void MakeShortCircuit(DFChannelList inSourceChans, ChannelBase inFromChan, ChannelDataPath inCDP)
        {
            // Echo information from inFromChan to the output.
            base.ConnectInputChannel(inFromChan, inCDP);
            ChannelBase newChan = new ChannelBase(inFromChan);
            newChan.Name = inFromChan.Name;
            // Echo properties / description back up through output
            newChan.OwnerBlockNeedsDriver = false;
            newChan.LocalChannelDataSource = null;
            newChan.SourceChannel = inFromChan;
            newChan.SourceChanList = inSourceChans;
            newChan.Creator = EChannelCreator.ePassThrough;
            newChan.OwnerCDPs.Clear();
            newChan.OwnerCDPs.Add(inCDP);
            InternalChannelList.Add(newChan);
            SignalCache.DataUser du = new SignalCache.DataUser();
            du.Attach(inFromChan, InStream.InputBlock);
            newChan.DataUser = du;
        }

        public override void UnhookFromCDSs()
        {
            base.UnhookFromCDSs();
        }

        public override void ConnectInputChannel(ChannelBase inFromChan, ChannelDataPath inCDP)
        {
            base.ConnectInputChannel(inFromChan, inCDP);
            // Only the first filter in the chain is connected to the incoming channel.
            if (FilterList.Count > 0)
            {
                FilterList[0].ConnectInputChannel(inFromChan, inCDP);
            }
        }

        public override void MakeChannelDataSources()
        {
            base.MakeChannelDataSources();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.MakeChannelDataSources();
            }

        }

        public override void VerifyUpstreamChannels()
        {
            base.VerifyUpstreamChannels();
            foreach (DFFilterBase filt in FilterList)
            {
                filt.VerifyUpstreamChannels();
            }

        }

        internal void DumpChannelLists(Utilities.Logger logger)
        {
            // Dumps only the filters' channel lists, not the stack's own.
            foreach (DFFilterBase filt in FilterList)
            {
                filt.InternalChannelList.DumpChannelList(logger, "** Filter Block " + filt.InstanceName + " **");
            }
        }
       
        #endregion
    
    }
}

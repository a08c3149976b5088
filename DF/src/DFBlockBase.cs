using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.Reflection;

using DF.SignalCache;

namespace DF
{
    public class DFBlockBase : UserControl, ICloneable
    {
        private string mName;
        private DF.SignalCache.CacheManager mCacheManager;
        private DFStream mInStream;
        private DFStreamList mOutStreamList;

        private DFChannelList mInternalChannelList;
        private ChannelDataSourceList mInternalCDSList;
        private bool mPropChannelConfig = false;
        private bool mEnabled = true;
        private int mBlockIDNumber;//Just a number from 0-n for all blocks so we can order them.
        protected DFController mParentController;
        static int smIDCounter = 0;

        public DFBlockBase() : base()
        {
            InitializeComponent();
            CommonInit();
        }

        protected void CommonInit()
        {
            mInternalChannelList = new DFChannelList();
            mInternalCDSList = new ChannelDataSourceList();
            mOutStreamList = new DFStreamList();
            // Reads the controller singleton, so DFController.Get() must already return a
            // controller with its cache manager before any block is constructed, including clones.
            mCacheManager = DFController.Get().DFCacheManager;

            // Post-increment, so the first block gets 0, the next 1, and so on. The counter is
            // static and never reset, so clones and recreated blocks keep taking new numbers
            // rather than reusing old ones.
            BlockIDNumber = smIDCounter++;
        }

        /// <summary>
        /// Creates a new instance of the same block type and copies
        /// Name, BlockName and PropChannelConfig to it.
        /// </summary>
        public virtual Object Clone()
        {
          Type thisType = this.GetType();

          // Activator-style creation through reflection: the block type needs a parameterless
          // constructor (public or not), or this call throws. The new instance runs CommonInit, so
          // it gets a fresh BlockIDNumber and empty channel, CDS and stream lists; only the three
          // properties below carry over.
          Object result = thisType.InvokeMember(string.Empty,
                       BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                       null, null, null);

          DFBlockBase blockBase = (DFBlockBase)result;

          blockBase.Name = this.Name;
          blockBase.BlockName = this.BlockName;
          blockBase.PropChannelConfig = this.PropChannelConfig;
          return result;
        }

        #region Getting internal channels

        /// <summary>
        /// The filters are evaluated lazily, so the list is read while the result is enumerated;
        /// changing InternalChannelList during enumeration may fail.
        /// </summary>
        public IEnumerable<ChannelBase> InternalChannels(EDFChannelDataType channelType)
        {
          foreach (ChannelBase channel in 
            InternalChannelList.Filter(delegate(ChannelBase chan) { return chan.Type == channelType; }))
            yield return channel;
        }

        public IEnumerable<ChannelBase> InternalChannels(EChannelCreator channelCreator)
        {
          foreach (ChannelBase channel in
            InternalChannelList.Filter(delegate(ChannelBase chan) { return chan.Creator == channelCreator; }))
            yield return channel;
        }

        public IEnumerable<ChannelBase> ConfiguredInternalChannels()
        {
          foreach (ChannelBase channel in
            InternalChannelList.Filter(delegate(ChannelBase chan) { return chan.Configured; }))
            yield return channel;
        }

        // Return only the internal channels whose FileManager is 'fileManager'.
        public IEnumerable<ChannelBase> InternalChannels(DFFileManager fileManager)
        {
          foreach (ChannelBase channel in
            InternalChannelList.Filter(delegate(ChannelBase chan) { return IsChannelFileManager(chan, fileManager); }))
            yield return channel;
        }

        private bool IsChannelFileManager(ChannelBase channel, DFFileManager fileManager)
        {
          // Only StorageManagerChannel instances have a file manager; any other channel never
          // matches.
          StorageManagerChannel sChan = channel as StorageManagerChannel;
          if (sChan == null)
            return false;
          return (sChan.FileManager == fileManager);
        }
        #endregion Getting internal channels
        
        #region Accessors and Mutators

        public string BlockName { get { return mName; } set { mName = value; } }

        /// <summary>
        /// Set once from the controller in CommonInit; replacing it affects only this block.
        /// </summary>
        public DF.SignalCache.CacheManager CacheManager { get { return mCacheManager;; } set { mCacheManager = value; } }
        
        public DFStream InStream { get { return mInStream;; } set { mInStream= value; } }

        public DFStreamList OutStreamList { get { return mOutStreamList; } }

        public DFChannelList InternalChannelList { get { return mInternalChannelList; } protected set { mInternalChannelList = value; } }

        public ChannelDataSourceList InternalCDSList { get { return mInternalCDSList; } protected set { mInternalCDSList= value; } }

        public bool PropChannelConfig { get { return mPropChannelConfig; } set { mPropChannelConfig = value; } }

        public bool BlockEnabled { get { return mEnabled; } set { mEnabled = value; } }

        public int BlockIDNumber { get { return mBlockIDNumber; } set { mBlockIDNumber = value; } }

        #endregion Accessors and Mutators
        /// <summary>
        /// First called right after create.  Only for default settings.
        /// Data flow isn't set up yet so it makes no sense to propagate things.
        /// That'll happen later.
        /// </summary>
        /// <param name="inParentController"></param>
        public virtual void FirstInit(DFController inParentController)
        {
          mParentController = inParentController;
        }

        /// <summary>
        /// Called when in DesignMode so we can freeze out of box settings
        /// </summary>
        public virtual void FinishDFConfig()
        {
        }

        /// <summary>
        /// Add a connection to the end of this blocks ouput streams.
        /// </summary>
        /// <param name="inStream"></param>
        public void AddOutputStream(DFStream inStream)
        {
          // Streams are appended in call order, which is the order PropagateChannelConfig walks
          // them.
          OutStreamList.Add(inStream);
        }

        /// <summary>
        /// Remove a connection from this block's output streams
        /// </summary>
        /// <param name="inOldStream"></param>
        public void RemoveOutputStream(DFStream inOldStream)
        {
          OutStreamList.Remove(inOldStream);
        }

        public virtual void ConnectInputChannel(ChannelBase inFromChan, ChannelDataPath inCDP)
        {
        }
        //MakeChannelDataSource for all out going channels we have.  
        //First call Unhook so any cache entries get cleared.
        public virtual void MakeChannelDataSources()
        {
          // Only unhooks and empties the CDS list; derived blocks are expected to build the new
          // CDSs after this base call.
          UnhookFromCDSs();  //Don't need to clear CDS list in this call we just want the CDSs.
        }

        // Make CDS for one channel
        public virtual void MakeOneCDS(ChannelBase inChannel)
        {
        }

        public virtual void PropagateChannelConfig()
        {
            // Upstream channels are verified first so that paths and downstream blocks do not
            // build on channels that no longer exist.
            VerifyUpstreamChannels();

            // Only the "last" Block can have Paths

            if (mParentController.CDPList.Count > 0)
                MakeCDPConnections(mParentController.CDPList);

            // Chain to next Block

            foreach (DFStream aStream in OutStreamList)
                if (aStream.OutputBlock != null)
                    aStream.OutputBlock.PropagateChannelConfig();
        }

        /// <summary>
        /// For each of my input channels, Connect anything that's listening to my channel.
        /// </summary>
        public virtual void MakeCDPConnections(ChannelDataPathList channelDataPathBaseList)
        {

        }

        /// <summary>
        /// Check each of our upstream channels to make sure we still have a channel of that
        /// name and type.  If not then remove the DSs we attached to those 
        /// channels and remove our self as a listener to that deleted channel.
        /// </summary>
        public virtual void VerifyUpstreamChannels()
        {
        }

        /// <summary>
        /// Calls MakeChannelDataSource for each out going channel.  
        /// </summary>
        public virtual void HookInputCDSs()
        {
        }

        public virtual void ClearAllChannelStuff()
        {
          // This will remove CacheListeners from all channels created by this block
          UnhookFromCDSs();

          // clear internal ChannelList, this includes those loaded
          InternalChannelList.Clear();
        }

        public virtual void UnhookFromCDSs()
        {
          //Remove the cache listeners so we don't deadlock fighting
          //for access to the the CacheManager mutex when removing them.
          RemoveAllCDSListeners();
          //After all CacheListeners removed we can clear the CDSs without
          //deadlock issues.
          InternalCDSList.Clear();
        }

        public virtual void RemoveAllCDSListeners() { }

        public virtual void ClearAllCacheEntries()
        {
            foreach (ChannelBase aChannel in InternalChannelList)
                if (aChannel.OriginChannel.Creator != EChannelCreator.eDataset)
                    aChannel.ChannelDataSource.ClearAllCacheEntries();
        }

        public virtual void MakePassThroughChannels()
        {
            // Requires InStream and its InputBlock to be set; on a block with no upstream link
            // this throws. Only configured upstream channels are copied.
            DFChannelList inputChannelList = InStream.InputBlock.InternalChannelList;

            foreach (ChannelBase aChannel in inputChannelList)
                if (aChannel.Configured)
                {
                    // Each copy points back at its upstream channel and list, is marked
                    // ePassThrough, drops the owner paths and local data source copied from the
                    // source, and gets ".PTH" appended, e.g. "Volts" becomes "Volts.PTH". Calling
                    // this twice without clearing adds duplicates.
                    ChannelBase newChannel = new ChannelBase(aChannel);
                    newChannel.SourceChannel = aChannel;
                    newChannel.SourceChanList = inputChannelList;
                    newChannel.Creator = EChannelCreator.ePassThrough;
                    newChannel.OwnerCDPs.Clear();
                    newChannel.LocalChannelDataSource = null;
                    newChannel.Name = aChannel.Name + ".PTH";
                    InternalChannelList.Add(newChannel);
                }
        }

        /// <summary>
        /// Called when channel config is completed and we want to copy the internal channels
        /// for save.
        /// </summary>
        protected virtual void FinalChannelListConfig()
        {

        }

        public override string ToString()
        {
          // Appends the block name to the type name, e.g. "DF.DFBlockBase:Filter1"; an unset name
          // gives a trailing colon.
          return base.ToString() + ":" + BlockName;
        }

        #region Run
        /// <summary>
        /// This gets called before the data flow graph gets closed, at which
        /// point a new graph will be created from all the Blocks.  Pretty much
        /// everything will restart its state so after making the channelDataSource
        /// all connection points should be talking :)
        /// </summary>
        public virtual void PrepForRun()
        {
            //HOOK UP THE CDSs and Channels based on the current Graph.
            MakeChannelDataSources();
        }

        /// <summary>
        /// Any final things we have to do after we have disposed channels and cds but
        /// before we have finished building the next graph.
        /// </summary>
        public virtual void CleanupAfterPrepForRun()
        {
        }

        /// <summary>
        /// The play button has been hit.  
        /// </summary>
        public virtual void StartDF()
        {
            // Caches are cleared before the cleaner is triggered, so the end-of-run cleanup sees
            // only this run's state.
            ClearAllCacheEntries();
            CacheManager.TriggerCacheCleanerEndOfRun();
        }

        /// <summary>
        /// The stop button has been hit.  We won't see another block until at least
        /// after CreateUIChannelList.  There may be a few initial blocks that get 
        /// Stop called before there CreateUIChannelList call.
        /// </summary>
        public virtual void StopDF()
        {
        }

        public virtual void CancelDF() { }

        #endregion Run

        #region Component Designer generated code
        
        private void InitializeComponent()
        {
         // 
          // DFBlockBase
          // 
          this.SuspendLayout();
          this.AutoScaleDimensions = new System.Drawing.SizeF(8, 16);
          this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
          this.BlockName = "DFBlockBase";
          this.Size = new System.Drawing.Size(519, 397);
          this.ResumeLayout(false);

        }
        #endregion
    }
}

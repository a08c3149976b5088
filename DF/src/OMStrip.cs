using System;
using System.Collections.Generic;
using DF.SignalCache;
using DF;
using Base;

namespace DF
{
    /// <summary>
    /// Strip class: maps incoming channel to PO containers
    /// </summary>
    [Serializable]
    public class OMStrip
    {

        // store the DU. Nonserialized to avoid issues with it's owner SBInstance which gets copied.
        /// <summary>
        /// DU informs OM when data has been loaded into the cache
        /// </summary>
        [NonSerialized]
        DataUser mDataUser;

        /// <summary>
        /// The name is the key GetChanForStrip uses; persisted strips have an empty name and bind
        /// by ChanIndex instead.
        /// </summary>
        string mChanName;
        // channel
        int mChanIndex;
        int mSenChanIndex;

        // store the PO Port. Nonserialized to avoid issues with it's owner BaseBand? which gets copied?
        [NonSerialized]
        PipelineOutputBase mPO;             // reference to PO - originally was an index into the PO list.  Needs to stay non-serialized!

        // persist the name, can bind it back after serialization
        string mPOName;                     // text name for hookup

        /// <summary>
        /// Input pipeline port
        /// </summary>
        POPort mPort;
        /// <summary>
        /// Channel drawing parameters
        /// </summary>
        Base.DrawingParameters mDrawingParameters;

        /// <summary>
        /// Plotter mode is on unless set otherwise; ConnectPOInput copies it from the source strip.
        /// </summary>
        private bool mUsePlotterMode = true;

        public OMStrip(ChannelBase inChan,
            DFOutputManager inMgr,
            PipelineOutputBase inPO,
            POPort inPort, Base.DrawingParameters inDrawingParameters)
        {
            this.ChanName = inChan.Name;
            this.PO = inPO;
            this.Port = inPort;
            this.DrawingParameters = inDrawingParameters;
            // -1 marks a strip built on a live channel, not bound by index.
            ChanIndex = -1; // indicates it isn't a normal channel
            SenChanIndex = inChan.OriginChannel.Number;
            // since this is the constructor called during hooking up CDPs, the channel object passed in is one of the 
            // cloned channels in the OMInstanceList.

            OutputManagerChannel myOMChan = (OutputManagerChannel)inChan;
            // create a new DU and attach it to the channel
            this.mDataUser = new DataUser();
            // The strip's data user is what GetStripForCDS and ResetMinMaxes read, so those need a
            // strip made through this constructor.
            this.mDataUser.Attach(inChan, inMgr);
        }

        /// <summary>
        /// constructor for view biniding/persistence uses
        /// </summary>
        /// <param name="inChanIndex"></param>
        /// <param name="inPO"></param>
        /// <param name="inPort"></param>
        /// <param name="inDrawingParameters"></param>
        public OMStrip(int inChanIndex, int senChanIndex, PipelineOutputBase inPO, POPort inPort,
            Base.DrawingParameters inDrawingParameters)
        {
            // This constructor attaches no data user, so DataUser stays null until it is set.
            ChanName = "";
            this.ChanIndex = inChanIndex;
            this.SenChanIndex = senChanIndex;
            this.PO = inPO;
            this.Port = inPort;
            this.DrawingParameters = inDrawingParameters;
        }

        #region accessors

        public DataUser DataUser
        {
            get
            {
                return this.mDataUser;
            }
            set
            {
                this.mDataUser = value;
            }
        }

        public string ChanName
        {
            get
            {
                return this.mChanName;
            }
            set
            {
                this.mChanName = value;
            }
        }

        public int ChanIndex
        {
            get
            {
                return this.mChanIndex;
            }
            set
            {
                this.mChanIndex = value;
            }
        }

        public int SenChanIndex
        {
            get
            {
                return this.mSenChanIndex;
            }
            set
            {
                this.mSenChanIndex = value;
            }
        }

        public PipelineOutputBase PO
        {
            get
            {
                return this.mPO;
            }
            set
            {
                this.mPO = value;
            }
        }

        public string POName
        {
            get
            {
                return this.mPOName;
            }
            set
            {
                this.mPOName = value;
            }
        }

        public POPort Port
        {
            get
            {
                return this.mPort;
            }
            set
            {
                this.mPort = value;
            }
        }

        public Base.DrawingParameters DrawingParameters
        {
            get
            {
                return this.mDrawingParameters;
            }
            set
            {
                this.mDrawingParameters = value;
            }
        }

        public bool UsePlotterMode
        {
            get { return mUsePlotterMode; }
            set { mUsePlotterMode = value; }
        }

        public override string ToString()
        {
            // Throws if PO or Port is null, which can happen after deserialization because mPO is
            // not serialized.
            return "Chan ndx: " + ChanIndex.ToString() + ", Chan Name: " + ChanName + ", PO: " + PO.InstanceName + ", Port: " + Port.Name;
        }
        #endregion
    }

    /// <summary>
    /// List of Strips
    /// </summary>
    [Serializable]
    public class OMStripList : List<OMStrip>
    {
        /// <summary>
        /// log the strip structure to the specified text file
        /// </summary>
        /// <param name="inLogger">logger to use</param>
        public void DumpList(Utilities.Logger inLogger)
        {
        }
    }
}

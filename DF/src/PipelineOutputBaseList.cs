/*
 * Holds the port and list types that pipeline outputs use. A POPort names one input of an output,
 * the channel data type it accepts, its allowed channel count range and the strips hooked to it,
 * and it decides which channel types may connect. UIEventsInfo pairs an event occurrence with its
 * channel, and its collection only presets its capacity.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace DF
{
    #region PipelineOutputBaseList
    public class PipelineOutputBaseList : List<PipelineOutputBase>
    {
    }
    #endregion

    #region POPort
    [Serializable]
    public class POPort
    {
        public POPort(string inName, EDFChannelDataType inChanType, int inMaxChans, int inMinChans)
        {
            mName = inName;
            mChanType = inChanType;
            mMaxChans = inMaxChans;
            mMinChans = inMinChans;
            // Strips starts empty, so code that walks a port's strips, such as hooking data
            // sources, sees no channels until some are added.
            mStrips = new OMStripList();
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        } string mName="";

        public EDFChannelDataType ChanType
        {
            get { return mChanType; }
            set { mChanType = value; }
        } EDFChannelDataType mChanType = EDFChannelDataType.eTimeSeries;

        public int MaxChans
        {
            get { return mMaxChans; }
            set { mMaxChans = value; }
        } int mMaxChans = 16;

        public int MinChans
        {
            get { return mMinChans; }
            set { mMinChans = value; }
        } int mMinChans;

        public OMStripList Strips
        {
            get { return mStrips; }
            set { mStrips = value; }
        } OMStripList mStrips;

        /// <summary>
        /// An exact type match connects. Beyond that, only an eAudio or eVideo channel may connect
        /// to an eAudioVideo port. For example, an eVideo channel into an eAudioVideo port returns
        /// true, but an eAudioVideo channel into an eVideo port returns false.
        /// </summary>
        public virtual bool CanConnectChannelType(EDFChannelDataType inChanType)
        {
            if (ChanType == inChanType)
                return true;

            if (inChanType == EDFChannelDataType.eAudio &&
                    ChanType == EDFChannelDataType.eAudioVideo)
                return true;

            if (inChanType == EDFChannelDataType.eVideo &&
                    ChanType == EDFChannelDataType.eAudioVideo)
                return true;

            return false;
        }
    }
    #endregion

    #region POPortList
    public class POPortList : List<POPort>
    {
    }
    #endregion

    #region UIEventsInfo

    public class UIEventsInfo
    {
        public UIEventsInfo(EventOccurrence inEO, ChannelBase inChannel)
        {
            mChannel = inChannel;
            mEO = inEO;
        }
        public EventOccurrence mEO;
        public ChannelBase mChannel;
    }


    public class UIEventsInfoCollection : List<UIEventsInfo>
    {
        /// <summary>
        /// The parameterless form starts with a capacity of 1, and the list still grows past it.
        /// </summary>
        public UIEventsInfoCollection() : this(1) { }
        public UIEventsInfoCollection(int inNumberEventOccurances)
        {
            base.Capacity = inNumberEventOccurances;
        }
    }

    #endregion
}

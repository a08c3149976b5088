/*
 * Defines a video-only sensor plug-in tagged with the video channel type. Its filter and subsystem
 * lookups accept both video and combined A/V types, so a multiplexed source can serve it. Both
 * lists start from the base class's entries and add names in registry order. By default it uses
 * the same display output as the A/V sensor.
 */
using System;
using Utilities;
using Base;

namespace DF
{
    [Serializable, CompanyInfo(Name="Evrelix, Inc.", Url="www.Evrelix.com")]
    public class SensorVideo : SensorBase, IEMGSnapIn
    {
       

        SnapInDescription mDescription = new SnapInDescription("Video only", "Any source of video input");
        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        #region ctors, etc
        public SensorVideo()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.SensorVideoIcon;
            // Unlike the other sensors, the name is a literal string instead of the description's
            // display name.
            mName = "Video";
            Description = "Unknown video in device";
            SensorChannelType = EDFChannelDataType.eVideo;
        }

        #endregion


        #region Filter handling
        public override StringList GetMatchingFilterList()
        {
            StringList oList = base.GetMatchingFilterList();

            foreach (SnapInInfo currFilter in PlugInManager.Get().SnapInFilterList)
            {
                // Every registered filter instance is cast to DFFilterBase; a filter of any other
                // type throws InvalidCastException.
                DFFilterBase currFilt = (DFFilterBase)currFilter.Instance;

                if (currFilt.ReqChannelType == EDFChannelDataType.eVideo || currFilt.ReqChannelType == EDFChannelDataType.eAudioVideo)
                    oList.Add(currFilt.Name);
            }

            return oList;
        }

        public override StringList GetMatchingSubsystemList()
        {
            StringList oList = base.GetMatchingSubsystemList();

            foreach (InputSubsystemBase currSS in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                // Unlike the audio-only sensor, combined A/V subsystems also count here, not only
                // exact matches.
                if (currSS.ChannelType == EDFChannelDataType.eVideo || currSS.ChannelType == EDFChannelDataType.eAudioVideo)
                    oList.Add(currSS.Name);
            }

            return oList;

        }

        /// <summary>
        /// Looks the output up by name in the plug-in manager, the same name the A/V sensor uses.
        /// </summary>
        public override PipelineOutputBase GetDefaultPO()
        {
            return PlugInManager.Get().FindPipelineOutput("POAVDisplay");
        }

        #endregion
    }
}

/*
 * Defines a sensor plug-in for audio and video carried on one multiplexed source, tagged with the
 * combined A/V channel type. It offers filters of any of the three media channel types, but only
 * subsystems that are themselves combined A/V. By default it uses the same display output as the
 * video-only sensor.
 */
using System;
using Utilities;
using Base;

namespace DF
{
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorAudioVideo : SensorBase, IEMGSnapIn
    {
        /// <summary>
        /// The constructor reads this object's display name into mName, so the icon and name must
        /// be set from it before use.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("A/V combined", "Any source of audio and video multiplexed together");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        #region ctors, etc

        public SensorAudioVideo()
            : base()
        {
            // must be set for user assigned name
            mDescription.Icon = DF.Properties.Resources.SensorAudioVideoIcon;
            mName = mDescription.DisplayName;

            Description = "Unknown AV device";
            SensorChannelType = EDFChannelDataType.eAudioVideo;
        }

        #endregion

        #region filter handling
        public override StringList GetMatchingFilterList()
        {
            StringList oList = base.GetMatchingFilterList();

            foreach (SnapInInfo currFilter in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase currFilt = (DFFilterBase)currFilter.Instance;


                // A combined source can feed video-only, audio-only and A/V filters, so all three
                // required channel types match.
                if (currFilt.ReqChannelType == EDFChannelDataType.eVideo || currFilt.ReqChannelType == EDFChannelDataType.eAudioVideo || currFilt.ReqChannelType == EDFChannelDataType.eAudio)
                    oList.Add(currFilt.Name);
            }

            return oList;
        }

        /// <summary>
        /// Matching is exact here: only A/V subsystems are listed, not separate audio or video
        /// ones.
        /// </summary>
        public override StringList GetMatchingSubsystemList()
        {
            StringList oList = base.GetMatchingSubsystemList();

            foreach (InputSubsystemBase currSS in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (currSS.ChannelType == EDFChannelDataType.eAudioVideo)
                    oList.Add(currSS.Name);
            }

            return oList;

        }

        /// <summary>
        /// Looks the output up by name in the plug-in manager, the same name the video-only sensor
        /// uses.
        /// </summary>
        public override PipelineOutputBase GetDefaultPO()
        {
            return PlugInManager.Get().FindPipelineOutput("POAVDisplay");
        }

        #endregion
    }
}

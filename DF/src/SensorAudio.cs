/*
 * Defines an audio-only sensor plug-in whose constructor tags it with the audio channel type. The
 * overrides use that type to choose which registered filters and hardware input subsystems can be
 * offered for it, and which pipeline output it uses by default. Both lists start from the base
 * class's entries and then add names in registry order.
 */
using System;
using Utilities;
using Base;

namespace DF
{
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorAudio : SensorBase, IEMGSnapIn
    {
        #region ctors, etc

        /// <summary>
        /// Shared with the snap-in interface below; the constructor sets its icon and copies its
        /// display name into mName.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Audio only", "Any source of audio input");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        public SensorAudio()
            : base()
        {
            // must be set for user assigned name
            mDescription.Icon = DF.Properties.Resources.SensorAudioIcon;
            mName = mDescription.DisplayName;

            Description = "Unknown audio in device";
            SensorChannelType = EDFChannelDataType.eAudio;
        }

        #endregion

        #region filter handling
        /// <summary>
        /// Every registered filter instance is cast to DFFilterBase, so a registered filter of any
        /// other type throws InvalidCastException here.
        /// </summary>
        public override StringList GetMatchingFilterList()
        {
            StringList oList = base.GetMatchingFilterList();

            foreach (SnapInInfo currFilter in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase currFilt = (DFFilterBase)currFilter.Instance;


                // Offers audio and A/V filters.
                if (currFilt.ReqChannelType == EDFChannelDataType.eAudio || currFilt.ReqChannelType == EDFChannelDataType.eAudioVideo)
                    oList.Add(currFilt.Name);
            }

            return oList;
        }

        /// <summary>
        /// Stricter than the filter list: only subsystems whose channel type is exactly audio
        /// qualify, so combined A/V subsystems are left out.
        /// </summary>
        public override StringList GetMatchingSubsystemList()
        {
            StringList oList = base.GetMatchingSubsystemList();

            foreach (InputSubsystemBase currSS in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (currSS.ChannelType == EDFChannelDataType.eAudio)
                    oList.Add(currSS.Name);
            }

            return oList;
        }

        /// <summary>
        /// Finds the output by name through the plug-in manager and returns whatever
        /// FindPipelineOutput gives for that name.
        /// </summary>
        public override PipelineOutputBase GetDefaultPO()
        {
            return PlugInManager.Get().FindPipelineOutput("POAudioOutput");
        }
        #endregion
    }
}

/*
 * Defines a single-channel probe plug-in for a plain wire read as time-series data. The channel
 * count is fixed at one and the units are left to the user. The filter and subsystem lookups add
 * any time-series filter or subsystem after the base class's entries, with no requirement for a
 * particular subsystem class.
 */
using System;
using Utilities;
using Base;

namespace DF
{
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SimpleProbe : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("Simple probe", "A simple copper wire sensor with 1.0 gain");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        #region ctors, etc
        public SimpleProbe()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.SensorProbeIcon;
            mName = mDescription.DisplayName;
            Description = "Simple probe or wire connected to Ain";
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // Maximum and current count are both one, and VariableChannelCount is false, so the
            // probe always has exactly one channel.
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            // No units are set in this constructor; the user chooses them.
            UserSetUnits = true;
        }

        #endregion

        #region filter handling
        public override StringList GetMatchingFilterList()
        {
            StringList oList = base.GetMatchingFilterList();

            foreach (SnapInInfo currFilter in PlugInManager.Get().SnapInFilterList)
            {
                // A registered filter that is not a DFFilterBase throws InvalidCastException at
                // this cast.
                DFFilterBase currFilt = (DFFilterBase)currFilter.Instance;

                if (currFilt.ReqChannelType == EDFChannelDataType.eTimeSeries)
                    oList.Add(currFilt.Name);
            }

            return oList;
        }

        public override StringList GetMatchingSubsystemList()
        {
            StringList oList = base.GetMatchingSubsystemList();

            // Matches on ChannelType alone, so every time-series subsystem in the hardware input
            // block is listed.
            foreach (InputSubsystemBase currSS in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (currSS.ChannelType == EDFChannelDataType.eTimeSeries)
                    oList.Add(currSS.Name);
            }

            return oList;

        }

        #endregion
    }
}

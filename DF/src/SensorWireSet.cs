/*
 * Defines a sensor plug-in for a group of unity-gain wires read as time-series data. Unlike the
 * fixed-count sensors, it starts with no channels, allows up to eight, and marks the count as
 * variable. Units are left to the user. The filter and subsystem lookups accept any time-series
 * filter or subsystem, added after the base class's entries.
 */
using System;
using Utilities;
using Base;

namespace DF
{
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorWireSet : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("Set of wires", "A set of unity gain probes associated with one sensor");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        #region ctors, etc
        public SensorWireSet()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.SensorWireIcon;
            mName = mDescription.DisplayName;
            Description = "Simple probe or wire connected to Ain";
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // The cap is eight, and the count starts at zero instead of equalling the cap as in
            // the fixed-count sensors.
            MaxNumChannels = 8;
            VariableChannelCount = true;
            NumChannels = 0;
            // No units are set in this constructor; the user chooses them.
            UserSetUnits = true;
        }

        #endregion

        #region filter handling
        /// <summary>
        /// Every registered filter is cast to DFFilterBase, and only filters that need time-series
        /// data are added.
        /// </summary>
        public override StringList GetMatchingFilterList()
        {
            StringList oList = base.GetMatchingFilterList();

            foreach (SnapInInfo currFilter in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase currFilt = (DFFilterBase)currFilter.Instance;

                if (currFilt.ReqChannelType == EDFChannelDataType.eTimeSeries)
                    oList.Add(currFilt.Name);
            }

            return oList;
        }

        /// <summary>
        /// Any time-series subsystem qualifies; no particular subsystem class is required.
        /// </summary>
        public override StringList GetMatchingSubsystemList()
        {
            StringList oList = base.GetMatchingSubsystemList();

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

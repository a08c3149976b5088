using System;
using Utilities;
using Base;

namespace DF
{
    /// <summary>
    /// Single-channel test sensor fed by a synthetic-data subsystem instead of hardware.
    /// </summary>
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorSynthesizedWaveform : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("Synthesized waveform sensor", "Synthesized waveform sensor");
        private SyntheticWaveformDescriptor mSWD;

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get 
            {
                // Recreates the description if it is null, because the constructor reads it back
                // through this interface.
                if (mDescription == null)
                {
                    mDescription = new SnapInDescription("Synthesized waveform sensor", "Synthesized waveform sensor");
                }
                
                return mDescription; 
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the UnitsShort.
        /// Sensors and ChannelInfo are the same in this regard.  Sensors must track Trigno
        /// descriptors, and channelInfo does not.
        /// </summary>
        /// <param name="chan">The index of the Channel affected.</param>
        public override string UnitsShort(ChannelBase chan)
        {
            // Ignores the channel argument and always returns the "%" unit set in the constructor.
            return mUnitsShort;
        }

        public SyntheticWaveformDescriptor SWD
        {
            get { return mSWD; }
            set { mSWD = value; }
        }

        #endregion

        #region ctors, etc
        public SensorSynthesizedWaveform()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.SSSynthIcon;
            // The name and description are read through the explicit interface so that the
            // null-guarded getter is used.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            UserSetUnits = true;
            mUnits = "%";
            mUnitsShort = "%";
            // Every instance gets the same UserAssignedName, and SensorList finds sensors by that
            // name, so two of these in one list collide until one is renamed.
            UserAssignedName = "Synthesized waveform sensor";
            // Subsystem parameters are locked because the synthetic source supplies its own data.
            AllowSubsystemParamsChange = false;
        }

        /// <summary>
        /// Called during the ss.Start() to specify the input channel's sample rate (does not goto the hardware as with the DAQ boards and other hardware subsystems)
        /// </summary>
        public override void UpdateInputChanSampleRate(InputBlockChannel iChan)
        {
            // The rate is fixed at 1000 samples per second on the channel object and is never sent
            // to hardware.
            iChan.RequestedPerChannelSampleRate = 1000;
        }

        #endregion

        #region filter handling
        public override StringList GetMatchingFilterList()
        {
            StringList oList = base.GetMatchingFilterList();

            foreach ( SnapInInfo currFilter in PlugInManager.Get().SnapInFilterList )
            {
                DFFilterBase currFilt = (DFFilterBase)currFilter.Instance;

                if ( currFilt.ReqChannelType == EDFChannelDataType.eTimeSeries )
                    oList.Add(currFilt.Name);
            }

            return oList;
        }

        public override StringList GetMatchingSubsystemList()
        {
            StringList oList = base.GetMatchingSubsystemList();

            foreach ( InputSubsystemBase currSS in DFController.Get().DFHardwareInputBlock.SubsystemList )
            {
                // the following condition is why this sensor requires this subsystem type (eSynthesizedData).  Changing this by property should be strongly discouraged
                // Test problems will manifest if this is not compatible with the requirements of the selected sensor
                if ( currSS.ChannelType == EDFChannelDataType.eTimeSeries && currSS.SubsystemType == EInputSubsystemType.eSynthesizedData )
                    oList.Add(currSS.Name);
            }

            return oList;

        }

        #endregion
    }
}

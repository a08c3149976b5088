/*
 * Defines a single-channel EMG sensor plug-in measured in volts. The constructor builds one EMG
 * channel with a ±0.0055 V range and fixes the count, units and data type. The filter and
 * subsystem lookups accept only time-series types. The gain and Y-range overrides give a constant
 * gain of 1000 and a ±0.002 display range unless per-channel default lists have been set.
 */
using System;
using System.Collections.Generic;
using Utilities;
using Base;
using DF.Trigno;
using System.Drawing;

namespace DF
{
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorEMG : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("EMG Sensor", "sEMG parallel-bar sensor");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        #region ctors, etc
        public SensorEMG()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.emg_icon;
            // Read through the interface property instead of the field; both refer to the same
            // object here.
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // Maximum and current count are both one and VariableChannelCount is false, so this
            // sensor has exactly one channel.
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            // Units are fixed to volts in the constructor instead of being left for the user to
            // choose.
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";
            UserAssignedName = "EMG sensor 1";
            SensorDataType = ESensorDataType.EMG;
            CalibrationRepDuration = 5;

            Chans = new List<Channel>();
            // The channel itself spans ±5.5 mV; the fallback display range in GetDefaultYRange is
            // narrower, at ±2 mV.
            channelTrignoEMG tc = new channelTrignoEMG(0, 16, 0, channelTrignoEMG.OpType.None, 0, 0, false);
            tc.Name = "EMG";
            tc.Type = ChannelTypes.EMG;
            tc.Unit = "V";
            tc.MinValue = -0.0055;
            tc.MaxValue = +0.0055;
            Chans.Add(tc);

        }

        #endregion

        #region filter handling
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

        /// <summary>
        /// Finds the channel's index among this sensor's channels, then stores the gain for that
        /// index and the current sampling mode. GetGain ignores both arguments, so every channel
        /// gets 1000.
        /// </summary>
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int index = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, index);
        }

        /// <summary>
        /// If both default lists exist, chanIdx must be a valid index into them. Otherwise a fixed
        /// ±0.002 is used. The reset flag is not read, and the method always returns true.
        /// </summary>
        public override Boolean GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Allow dynamically adjusting the Y-Range
            if (DefaultYMinList != null && DefaultYMaxList != null)
            {
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }
           
            else
            {
                min = -0.0020000000;
                max =  0.0020000000;
                return true;
            }
            
        }

        /// <summary>
        /// Constant for every mode and channel; UpdateInputChanExternalGain copies it into each
        /// channel's ExternalGain.
        /// </summary>
        public override float GetGain(int mode, int chan)
        {
            return 1000.0f;
        }
    }
}

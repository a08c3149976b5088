/*
 * Defines a single-channel force sensor plug-in that reports in newtons. It records from one
 * analog channel described in volts with a ±5 V span. Filters and subsystems are limited to
 * time-series types, and the gain is always 1. The default Y range depends on calibration: it is
 * ±5 before a calibration record exists and ±90 after, unless per-channel default lists override
 * both.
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
    public class SensorForce : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("Force Sensor", "Evrelix force sensor");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #endregion

        #region ctors, etc
        public SensorForce()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.force_icon;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            UserSetUnits = false;
            // Display units are newtons, while the channel built below is described in volts.
            mUnits = "Newtons";
            mUnitsShort = "N";
            UserAssignedName = "Force sensor 1";
            SensorDataType = ESensorDataType.FORCE;
            CalibrationRepDuration = 5;

            Chans = new List<Channel>();
            // Internal gain is 1, and GetGain also returns 1 for external gain, so neither stage
            // scales the channel.
            ChannelTrignoLegacyAnalog tc = new ChannelTrignoLegacyAnalog(0, 16, 0, ChannelTrignoLegacyAnalog.OpType.None, 0, 0);
            tc.Name = "Force";
            tc.Type = ChannelTypes.ANALOG;
            tc.Unit = "V";
            tc.InternalGain = 1.0f;
            tc.MinValue = -5.0;
            tc.MaxValue = +5.0;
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
        /// Finds the channel's position among this sensor's channels and stores the gain for it;
        /// every index gets 1.0 here.
        /// </summary>
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int index = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, index);
        }

        /// <summary>
        /// Checks run in this order: if both default lists are set they win. Otherwise channels 0
        /// and 1 get ±90 once CalibrationRecordKey is not -1, and ±5 (the channel's voltage span)
        /// before that. For example, chanIdx 0 with key -1 gives min -5 and max 5, and the method
        /// returns true. The reset flag is not read.
        /// </summary>
        public override Boolean GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Allow dynamic adjust of y-range for graphing
            if (DefaultYMinList != null && DefaultYMaxList != null)
            {
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }
            else
            {
                if (chanIdx <= 1)
                {
                    if (CalibrationRecordKey != -1)
                    {
                        min = -90.0;
                        max = 90.0;
                    }
                    else
                    {
                        min = -5.0;
                        max = 5.0;
                    }
                    return true;
                }
                else
                {
                    min = DefaultYMinList[chanIdx];
                    max = DefaultYMaxList[chanIdx];
                    return true;
                }
            }

        }

        /// <summary>
        /// Unity gain for every mode and channel.
        /// </summary>
        public override float GetGain(int mode, int chan)
        {
            return 1.0f;
        }
    }
}

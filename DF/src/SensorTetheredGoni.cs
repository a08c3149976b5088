/*
 * Defines a two-channel goniometer sensor plug-in that reports angles in degrees. The constructor
 * adds two analog channels tagged A and B, each spanning ±5 V. The subsystem lookup accepts only
 * one analog-input subsystem class, and the allocation check requires the sensor's hardware
 * channels to be consecutive and not start at 8. Gain is a constant 1, and the default Y range
 * changes from ±5 to ±90 once a calibration record key is set.
 */
using System;
using System.Collections.Generic;
using Utilities;
using Base;
using DF.Trigno;
using System.Timers;
using System.ServiceModel;
using System.Drawing;

namespace DF
{
    [Serializable, CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTetheredGoni : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("Dual-Axis Goniometer", "Dual-Axis Goniometer to measure angles");

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }
        #endregion

        #region ctors, etc
        public SensorTetheredGoni()
            : base()
        {
            mDescription.Icon = DF.Properties.Resources.goni;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // Maximum and current count are both two, and the count cannot vary, so the sensor
            // always has exactly channels A and B.
            MaxNumChannels = 2;
            NumChannels = 2;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "degrees";
            mUnitsShort = "°";
            UserAssignedName = "Dual-Axis Goniometer 1";
            SensorDataType = ESensorDataType.OTHER;
            CalibrationRepDuration = 5;

            // The tags give channel names Analog.A and Analog.B; the loop bound of 2 must match
            // the length of this array.
            String [] tagNames={"A","B"};
            for (int i = 0; i < 2; i++)
            {
                ChannelTrignoLegacyAnalog tc = new ChannelTrignoLegacyAnalog(0, 16, 0, ChannelTrignoLegacyAnalog.OpType.None, 0, 0);
                tc.Name = "Analog."+tagNames[i];
                tc.Type = ChannelTypes.ANALOG;
                tc.Unit = "V";
                tc.MinValue = -5.0;
                tc.MaxValue = +5.0;
                // No new list is assigned to Chans in this constructor, so Chans must already
                // exist after the base constructor runs.
                Chans.Add(tc);
            }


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
                // Matches on runtime type instead of ChannelType, so only subsystems of this class
                // or its subclasses are listed.
                if (currSS is DaqMxAInSS)
                    oList.Add(currSS.Name);
            }

            return oList;

        }
        #endregion

        /// <summary>
        /// Gives the channel's color should it be known.
        /// Sensors and ChannelInfo are the same in this regard.  Sensors must track Trigno
        /// descriptors, and channelInfo does not.
        /// </summary>
        /// <param name="chanIdx">Z-based index for the channel of interest.</param>
        public override Color ColorForChannel(int chanIdx)
        {
            // Passes chanIdx + 1, so channel 0 is colored as index 1 within ColorFamily.
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx + 1);
        }


        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int index = OwnedCDPDs.FindIndexGivenChan(chan);
            // Gain is 1 for either channel and any sampling mode.
            chan.ExternalGain = GetGain(SensorSamplingMode, index);
        }
        
        /// <summary>
        /// Uses the same rules as the force sensor: both default lists win if set; otherwise
        /// channels 0 and 1 get ±90 after calibration (key not -1) and ±5 before.
        /// </summary>
        public override Boolean GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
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
        /// Gathers the requested hardware channel and every channel already in chans, tracking the
        /// lowest of them. For example, a request for 3 with chans holding 2 gives a lowest of 2
        /// and the set {3, 2}, which is allowed if IsConsecutive accepts it. A set whose lowest
        /// channel is 8 is rejected even when it is consecutive.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // first two channels must be consecutively allocated 
            int requestedChannel = chan.HardwareChannel;
            List <int> allocedChannels=new List<int>();
            allocedChannels.Add(requestedChannel);
            foreach (ChannelBase cb in chans)
            {
                requestedChannel=Math.Min(requestedChannel, cb.HardwareChannel);
                allocedChannels.Add(cb.HardwareChannel);
            }

            
            return (requestedChannel != 8 ) && Utilities.Utilities.IsConsecutive(allocedChannels);
        }

        /// <summary>
        /// Unity gain, so ExternalGain becomes 1 on both channels.
        /// </summary>
        public override float GetGain(int mode, int chan)
        {
            return 1.0f;
        }
    }
}

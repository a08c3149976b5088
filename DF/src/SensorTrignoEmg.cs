/*
 * Defines an EMG-only sensor class on SensorTrigno that presents a single voltage channel with a
 * constant gain of 300. The constructor sets names, units and channel counts directly and then
 * assigns mode 0; the overridden setter then rebuilds the slot count and channel count through
 * SetConfig and ConfigSensor. Subsystem matching extends the base list with the controller's
 * TrignoAInSS subsystems. The default Y range comes from stored per-channel lists, with a fixed
 * fallback.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using Base;
using DF.Properties;
using Utilities;

namespace DF
{
    /// <summary>
    /// EMG-only option
    /// </summary>
    [Serializable]
    [CompanyInfo(Name="Evrelix, Inc.", Url="www.Evrelix.example")]
    public class SensorTrignoEmg : SensorTrigno, IEMGSnapIn
    {
        private SnapInDescription mDescription = new SnapInDescription("Trigno Sensor (EMG)",
            "Trigno Wireless sensor (EMG only)", 1);

        #region Methods
        public SensorTrignoEmg()
            : base()
        {
            mDescription.Icon = Resources.trigno_sensor;

            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;

            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;

            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";

            UserAssignedName = "Trigno (EMG) sensor 1";
            SensorDataType = SensorBase.ESensorDataType.EMG;
            this.CalibrationRepDuration = 5;
            // Set last so the setter runs after the fields above. On this first assignment Init is
            // false, so the layout is built even for mode 0, and the result of ConfigSensor
            // replaces the channel counts of 1 set above.
            SensorSamplingMode = 0;
        }
        #endregion Methods

        #region IEMGSnapIn Members

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }
        #endregion

        /// <summary>
        /// Gets a <see cref="StringList"/> containing the names of the filters which match this <see cref="SensorBase"/>.
        /// </summary>
        /// <returns>The <see cref="StringList"/> with the names of all matching filters.</returns>
        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // Assigning the current mode again after the first assignment leaves the layout
                // untouched.
                if (value != base.SensorSamplingMode || !Init)
                {
                    Init = true;
                    base.SensorSamplingMode = value;

                    SlotCount = SetConfig(base.SensorSamplingMode);
                    NumChannels = MaxNumChannels = ConfigSensor();

                }
            }
        }

        public override StringList GetMatchingSubsystemList()
        {
            // Starts from the base class list and appends the name of every subsystem in the
            // controller's hardware input block that is a TrignoAInSS. Names already in the list
            // are not checked, so a name can appear twice.
            StringList matchingSubsystemsList = base.GetMatchingSubsystemList();

            foreach (InputSubsystemBase subsystemIn in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (subsystemIn is TrignoAInSS)
                {
                    matchingSubsystemsList.Add(subsystemIn.Name);
                }
            }

            return matchingSubsystemsList;
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            int sensorIdx = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, sensorIdx);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Stored defaults are used only when both lists exist and chanIdx is valid for both.
            // For example, with two entries in each list, index 1 uses them and index 2 falls back
            // to ±0.0055. The reset flag is ignored, and true is always returned.
            if (DefaultYMinList != null && DefaultYMaxList != null && chanIdx >= 0
                && chanIdx < DefaultYMinList.Count && chanIdx < DefaultYMaxList.Count)
            {
                min = DefaultYMinList[chanIdx];
                max = DefaultYMaxList[chanIdx];
                return true;
            }
            else
            {
                min = -.0055;
                max = .0055;
                return true;
            }
        }

        /// <summary>
        /// Make sure channel placement is allowable
        /// </summary>
        /// <returns></returns>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override float GetGain(int mode, int chan)
        {
            // The gain is the same for every mode and channel, so UpdateInputChanExternalGain
            // always sets 300.
            return 300;
        }
    }
}

/*
 * Defines a three-axis accelerometer sensor fixed at three channels, each reported in g with a ±10
 * display range. The constructor builds one ChannelTrignoLegacyAnalog per axis into Chans, and
 * units, colours and ranges stay the same for every channel. Placement is limited in two ways:
 * GetMatchingSubsystemList adds TpmAInSS subsystems from the controller's hardware input block to
 * the base list, and CheckChannelAllocation accepts only groups whose lowest hardware channel is
 * 65. GetGain maps the four entries of GetSensorModes to fixed gains by position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Base;
using Utilities;

namespace DF
{
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTpmAcc : SensorBase, IEMGSnapIn
    {
        SnapInDescription mDescription = new SnapInDescription("Trigno Personal Monitor ACC", "Trigno Personal Monitor (internal accelerometer)", 1);

        #region Object Management and Initialization    

        public SensorTpmAcc()
        {
            mDescription.Icon = Properties.Resources.tpm_internal_acc;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;

            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 3;
            NumChannels = 3;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "g";
            mUnitsShort = "g";
            UserAssignedName = "Trigno Personal Monitor ACC";
            SensorDataType = ESensorDataType.OTHER;
            CalibrationRepDuration = 5;

            // The three axes, passed on as the PM base gives them.
            foreach (string axis in new[] { "X", "Y", "Z" })
            {
                // Every axis channel is built with the same constructor arguments, type, unit and
                // range; only the Name differs between X, Y and Z.
                Trigno.ChannelTrignoLegacyAnalog tc = new Trigno.ChannelTrignoLegacyAnalog(0, 16, 0, Trigno.ChannelTrignoLegacyAnalog.OpType.None, 0, 0);
                tc.Name = "ACC " + axis;
                tc.Type = Trigno.ChannelTypes.ACC;
                tc.Unit = "g";
                tc.MinValue = -10.0;
                tc.MaxValue = +10.0;
                Chans.Add(tc);
            }
        }

        #endregion

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        public override StringList GetMatchingSubsystemList()
        {
            // Adds every TpmAInSS subsystem to the base list so this sensor can be placed on
            // those inputs.
            var sslist = base.GetMatchingSubsystemList();
            // Subsystems are tested by runtime type, so any subsystem that is a TpmAInSS,
            // including derived types, has its name added.
            foreach (var ss in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (ss is TpmAInSS)
                    sslist.Add(ss.Name);
            }

            return sslist;
        }

        public override Color ColorForChannel(Int32 chanIdx)
        {
            // chanIdx is shifted by one before a colour is chosen, so axis 0 uses colour slot 1.
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx + 1);
        }

        public override string GetBareUnits(Int32 chanIdx)
        {
            return "g";
        }

        public override string Units(ChannelBase chan)
        {
            return "g";
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return "g";
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The range is a constant ±10 whatever the channel index or reset flag, matching the
            // MinValue and MaxValue given to each axis in the constructor.
            min = -10.0;
            max = 10.0;

            return true;
        }
       
        /// <summary>
        /// Allocation is valid only when the lowest requested hardware channel, counting the new
        /// one, is exactly 65, the PM base's internal ACC X; hwChans is collected but not used.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            var startingChannel = chan.HardwareChannel;
            var hwChans = new List<Int32> {startingChannel};
            foreach (var item in chans)
            {
                // Example: existing channels 66 and 67 plus a new 65 give a minimum of 65 and
                // pass; a lone new 66 gives 66 and fails.
                startingChannel = Math.Min(startingChannel, item.HardwareChannel);
                hwChans.Add(item.HardwareChannel);
            }

            // Is the startingChannel 65?
            return (startingChannel == 65);
        }

        public override string[] GetSensorModes()
        {
            return new[]
                       {
                           "+/- 1.5 g",
                           "+/- 4 g",
                           "+/- 6 g",
                           "+/- 9 g"
                       };
        }

        public override float GetGain(Int32 mode, Int32 chan)
        {
            // Mode positions match GetSensorModes: 0 (±1.5 g) gives 0.8, 1 (±4 g) gives 0.363, 2
            // (±6 g) gives 0.2 and 3 (±9 g) gives 0.0985; any other mode gives 1.
            switch (mode)
            {
                case 0: return 0.8f;
                case 1: return 0.363f;
                case 2: return 0.2f;
                case 3: return 0.0985f;
                default: return 1.0f;
            }
        }
    }
}

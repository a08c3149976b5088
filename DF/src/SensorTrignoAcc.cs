/*
 * Defines an acceleration-only sensor snap-in derived from SensorTrigno, with three channels in g.
 * Setting SensorSamplingMode drives reconfiguration: SetConfig gives the slot count, and
 * ConfigSensor lets the base class build its channels and byte boundaries, then strips the first
 * channel so only the three axes remain. The other overrides return fixed answers for this sensor:
 * units, colors, y-range, sensor modes and gains. The channel-allocation check works on hardware
 * channel numbers against the owning subsystem.
 */
#region System using statements

using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#endregion

#region Application using statements

using Base;
using DF.Trigno;


#endregion

namespace DF
{
    [CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    [Serializable()]
    public class SensorTrignoAcc : SensorTrigno, IEMGSnapIn
    {
        #region Data

        /// <summary>
        /// Shared by the explicit Description property and the constructor, which sets its icon and
        /// copies its display and long names into mName and Description.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Trigno Sensor (ACC)", "Trigno Wireless sensor (acceleration only)");
        /// <summary>
        /// Returns a SnapInDescription object that encapsulates a number of useful properties
        /// like the Icon and Name and LongName of the snapin.
        /// </summary>

        SnapInDescription IEMGSnapIn.Description => mDescription;
        #endregion

        /// <summary>
        /// SensorSamplingMode is assigned last because its setter can call SetConfig and
        /// ConfigSensor. These then overwrite SlotCount, NumChannels and MaxNumChannels with the
        /// values the mode yields.
        /// </summary>
        public SensorTrignoAcc()
        {
            mDescription.Icon = DF.Properties.Resources.trigno_sensor;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 3;
            NumChannels = 3;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "g";
            mUnitsShort = "g";
            UserAssignedName = "Trigno (ACC) sensor 1";
            SensorDataType = ESensorDataType.OTHER;
            CalibrationRepDuration = 5;
            SensorSamplingMode = 0;
        }

        /// <summary>
        /// The setter reconfigures only when the mode changes or while Init is still false. Because
        /// Init is set before anything else, assigning the same mode again later does nothing; e.g.
        /// assigning 0 in the constructor configures once even if the base mode is already 0.
        /// </summary>
        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                if (value != base.SensorSamplingMode || !Init)
                {
                    Init = true;
                    base.SensorSamplingMode = value;
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    // ConfigSensor's count becomes both the current and the maximum channel count,
                    // replacing the 3 set earlier in the constructor.
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }

        /// <summary>
        /// The mode's frame holds the EMG words first and then one word of each accelerometer
        /// axis, as the default sensor's does; this sensor keeps only the three axes, read from
        /// those same words.
        /// </summary>
        public override int ConfigSensor()
        {
            // The base call must come first: it fills Chans and mBoundary, and the word count is
            // read from Chans[0] before that channel is removed.
            base.ConfigSensor();
            int emgWords = Chans[0].SamplesPerFrame;
            Chans.RemoveAt(0);
            // Skips the first emgWords boundary entries and shifts each remaining ChannelIndex
            // down by one to match the removed Chans[0]. E.g. with 2 such words, entry 3 keeps its
            // byte positions but its channel 1 becomes 0.
            mBoundary = mBoundary.Skip(emgWords).Select(b => new ByteBoundary(b.BeginIndex, b.BeginOffset, b.EndIndex, b.EndOffset,
                b.SampleSize, (NativeSize)b.NativeSize, (NativeOffset)b.NativeOffset, b.ChannelIndex - 1)).ToList();
            return Chans.Count;
        }
        public override Utilities.StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }
        public override Utilities.StringList GetMatchingSubsystemList()
        {
            // Starts from the base list and appends the name of each subsystem of type
            // TrignoAInSS.
            Utilities.StringList list = base.GetMatchingSubsystemList();
            foreach (InputSubsystemBase subsystem in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (subsystem is TrignoAInSS)
                    list.Add(subsystem.Name);
            }
            return list;
        }

        public override Color ColorForChannel(int chanIdx)
        {
            // Channel indexes here are zero-based, while MakeACCColor receives chanIdx + 1.
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx + 1);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // Every channel gets ±6; reset and any stored per-channel ranges are ignored.
            min = -6.0;
            max = +6.0;
            return true;
        }

        /// <summary>
        /// The lowest channel must start a slot's 25 channels on the wireless base, so 1, 26 and 51
        /// pass. The run must also be consecutive and must not start above the available count
        /// minus 2.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // Collects the candidate channel together with those already in chans, tracking the
            // lowest hardware channel among them.
            int testHardwareChannel = chan.HardwareChannel;
            List<int> chanList = new List<int>();
            chanList.Add(testHardwareChannel);
            foreach (ChannelBase c in chans)
            {
                testHardwareChannel = Math.Min(testHardwareChannel, c.HardwareChannel);
                chanList.Add(c.HardwareChannel);
            }

            bool f = (testHardwareChannel - 1) % TrignoAInSS.MAX_CHANS_PER_SEN == 0;
            bool c2 = Utilities.Utilities.IsConsecutive(chanList);
            // Example: with 50 available channels, a lowest channel of 48 or below passes this
            // test and 49 fails.
            bool c3 = testHardwareChannel > (chan.OwnerSubsystem.NumAvailableChannels - 2) ;

            return f && c2 && !c3;
        }

        public override string GetBareUnits(int chanIdx)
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

        public override string[] GetSensorModes()
        {
            // The array position is the mode number GetGain receives: 0 for the first entry, 1 for
            // the second.
            string[] list = { "+/- 1.5 g", "+/- 6 g" };
            return list;
        }

        public override float GetGain(int mode, int chan)
        {
            // Mode 0 gets 0.8; every other mode gets 0.206, whatever the channel.
            if (mode == 0)
                return 0.8f;
            else
                return 0.206f;
        }
    }
}

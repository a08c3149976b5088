/*
 * Defines a goniometer adapter sensor limited to two angle channels in degrees, named as A and B
 * with the sensor number. Every mode change through SensorSamplingMode restores the two-channel
 * limit and deactivates entries 1 and 2 of Chans. UpdateChannelNames rebuilds OwnedCDPDs in place,
 * renaming each entry through GetChannelNameByIndex. UpdateInputChanExternalGain maps a channel's
 * OwnedCDPDs position and the current mode to a gain from GetGain. Y ranges prefer stored lists
 * and otherwise depend on whether a calibration record exists, and CheckChannelAllocation limits
 * where the adapter's channels may sit in a subsystem.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoGoni : SensorBase, IEMGSnapIn
    {
        
        #region Object Management and Initialization

        SnapInDescription mDescription = new SnapInDescription("Trigno Goniometer Adapter", "Trigno Wireless Goniometer Adapter", 1);

        public SensorTrignoGoni()
        {
            mDescription.Icon = Properties.Resources.SensorTypeH;
            UserAssignedName = "Trigno Goniometer Adapter 1";
            SensorDataType = ESensorDataType.OTHER;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 2;
            NumChannels = 2;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "degrees";
            mUnitsShort = "°";
            CalibrationRepDuration = 5;
            // Mode 1 is the second entry of GetSensorModes ("Gain x2200"), which GetGain turns
            // into 2221.
            SensorSamplingMode = 1;
        }

        #endregion

        #region Custom Methods

        public override Int32 SensorSamplingMode
        {
            get { return base.SensorSamplingMode; }
            set
            {
                base.SensorSamplingMode = value;
                // Channel counts are forced back to two on every assignment, whatever the mode
                // value, and entries 1 and 2 of Chans are switched off.
                MaxNumChannels = 2;
                NumChannels = 2;
                Chans[1].Active = Chans[2].Active = false;
            }
        }

        /// <summary>
        /// add sensor number to the name of the sensor channel
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, Int32 index, Int32 sensNum)
        {
            name = "";
            units = "°";
            // Index 0 yields the A name and index 1 the B name; any other index gives an empty
            // name but still returns true with units "°".
            switch (index)
            {
                case 0: name = SensorTrignoUtilities.FormatStringForChannelName("Goni", "A", sensNum, false); break;
                case 1: name = SensorTrignoUtilities.FormatStringForChannelName("Goni", "B", sensNum, false); break;
                default: name = ""; break;
            }

            return true;
        }

        public override bool UpdateChannelNames()
        {
            Boolean retVal = false;
            var tempList = new List<CDPDescription>();

            // The entries are copied out so OwnedCDPDs can be cleared and refilled in the same
            // order while each one is renamed.
            foreach (var cDpD in this.OwnedCDPDs)
            {
                tempList.Add(cDpD);
            }

            OwnedCDPDs.Clear();

            Int32 i = 0;

            // When the name matches, counting starts at 1, so the first entry gets the B name and
            // the second an empty name.
            if (Name.Contains("Personal Monitor ACC"))              // Legacy code, Name isn't necessarily "Personal Monitor ACC"
                i = 1;

            foreach (var cDpD in tempList)
            {
                var units = "";
                var chanName = "";
                this.GetChannelNameByIndex(out chanName, out units, i++, (Int32)this.Number);
                // The same name goes to the description, its ChanName and the underlying input
                // channel, and the unit goes to the input channel.
                cDpD.Name = cDpD.ChanName = cDpD.IChan.Name = chanName;
                cDpD.IChan.Unit = units;
                OwnedCDPDs.Add(cDpD);
            }


            // retVal is never changed, so this method always returns false.
            return retVal;
        }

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
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        public override Color ColorForChannel(Int32 chanIdx)
        {
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx + 1);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // GetGain receives the channel's position in OwnedCDPDs, not its hardware channel.
            Int32 i = OwnedCDPDs.FindIndexGivenChan(chan);  
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            Int32 i = chanIdx;
            // Stored ranges are used unless a reset is requested.
            if (!reset && DefaultYMinList != null && DefaultYMaxList != null)
            {
                min = DefaultYMinList[i];
                max = DefaultYMaxList[i];
                return true;
            }

            // With a reset or without both stored lists, channels 0 and 1 get ±90 when
            // CalibrationRecordKey is not -1 and ±5 when it is -1.
            if (i <= 1)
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

            min = DefaultYMinList[i];
            max = DefaultYMaxList[i];
            return true;
        }
        
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            var hwChan = chan.HardwareChannel;
            var highestHwChan = chan.HardwareChannel;
            foreach (var item in chans)
            {
                // Example: a new channel 14 with existing 11, 12 and 13 gives lowest 11 and
                // highest 14; (11-1)%10 is 0 and 14 equals 11+3, so it passes when the subsystem
                // offers at least 14 channels. With chans empty, only the start and edge tests
                // apply.
                hwChan = Math.Min(hwChan, item.HardwareChannel);
                highestHwChan = Math.Max(highestHwChan, item.HardwareChannel);
            }

            // Is the startingChannel a multiple of 10, not too close to the edge, 
            // AND would the selected group of channels contiguous? 
            return (((hwChan-1) % 10) == 0) &&
                    hwChan <= chan.OwnerSubsystem.NumAvailableChannels - 3 &&
                    (chans.Count == 0 || highestHwChan == hwChan + 3);  // case 1324 - force all TAG input elements to be contiguous
        }

        public override string[] GetSensorModes()
        {
            return new string[]
                       {
                           "Gain x1800",
                           "Gain x2200",
                           "Gain x1400"
                       };
        }

        public override float GetGain(Int32 mode, Int32 chan)
        {
            // The cases are listed out of order but map by mode: 0 gives 1813, 1 gives 2221 and 2
            // gives 1413, matching the x1800, x2200 and x1400 labels; other modes give 1.
            switch (mode)
            {
                case 0: return 1813.0f;
                case 2: return 1413.0f;
                case 1: return 2221.0f;
                default: return 1.0f;
            }
        }
        #endregion
    }
}

/*
 * Describes a ten-channel Trigno inertial sensor to the DF framework: its names, units, colours,
 * gains and the hardware channels it may occupy. The constructor sets fixed defaults and then
 * assigns SensorSamplingMode, whose setter calls SetConfig and ConfigSensor to set SlotCount and
 * the channel counts. GetChannelNameByIndex, GetBareUnits, Units and UnitsShort all use the same
 * index layout: 0 is EMG, 1 to 3 accelerometer, 4 to 6 gyroscope and 7 to 9 magnetometer.
 * UpdateInputChanExternalGain finds a channel's index and asks GetGain. GetGain picks a gain by
 * CurrentMode when SSName contains "Personal", and by the sampling mode otherwise, writing that
 * mode through the setter first.
 */
using Base;
using Utilities;
using DF.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using NationalInstruments.DAQmx;

namespace DF
{
    /// <summary>
    /// Plug-in for the inertial sensor. It has ten channels: EMG, then accelerometer, gyroscope and
    /// magnetometer, each as X, Y and Z.
    /// </summary>
    [Serializable, CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorTrignoIMU : SensorTrigno, IEMGSnapIn
    {
        /// <summary>
        /// Backs the explicit IEMGSnapIn.Description. Field initialisers run before the constructor
        /// body, so the interface reads there already see this object.
        /// </summary>
        private SnapInDescription mDescription = new SnapInDescription("Trigno IM Sensor", "Trigno Inertial Measurement Wireless Sensor", 1);

        public SensorTrignoIMU()
        {
            // The icon is set on the same description object that the interface returns.
            mDescription.Icon = Resources.SensorTypeL;
            UserAssignedName = "Trigno IM sensor 1";

            // Tagged as EMG data even though nine of the ten channels carry inertial values.
            SensorDataType = ESensorDataType.EMG;

            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 10;
            NumChannels = 10;
            VariableChannelCount = false;
            UserSetUnits = false;
            // These names describe only channel 0; the Units and UnitsShort overrides give each
            // channel its own unit.
            mUnits = "Volts";
            mUnitsShort = "V";
            // The setter builds the channel list, and its count replaces the 10 set above.
            SensorSamplingMode = 23;
            CalibrationRepDuration = 5;

            CalibrationSampleRate = 1111.1111f;
            // CurrentMode 3 selects the ±16 g, ±2000 deg/s row of the Personal gain table, which
            // is also the last entry of GetSensorModes.
            CurrentMode = 3;
        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode; 
            }

            set
            {
                // Init makes the first assignment configure even when the value equals the base
                // default.
                if (value != base.SensorSamplingMode || Init == false)
                {
                    // Init is set before the base assignment, so any later assignment of the same
                    // value is skipped by the check above.
                    Init = true;
                    base.SensorSamplingMode = value; 
                    // SetConfig gets the mode just stored in the base and runs before
                    // ConfigSensor. Its result goes to SlotCount, and ConfigSensor's result sets
                    // both the current and the maximum channel count.
                    SlotCount = SetConfig(SensorSamplingMode);
                    NumChannels = MaxNumChannels = ConfigSensor();
                }
            }
        }

        /// <summary>
        /// An index outside 0 to 9 gives an empty name and empty units but still returns true, so
        /// the result never signals a bad index.
        /// </summary>
        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            // Units is preset so the default branch still assigns every out parameter. The name is
            // set in each branch.
            units = "";

            switch (index)
            {
                case 0:
                    // sensNum is passed through to the shared formatter, and the last argument is
                    // true for every channel.
                    name = SensorTrignoUtilities.FormatStringForChannelName("EMG", "", sensNum, true);
                    units = "Volts";
                    break;
                case 1:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Acc", "X", sensNum, true);
                    units = "g";
                    break;
                case 2:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Acc", "Y", sensNum, true);
                    units = "g";
                    break;
                case 3:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Acc", "Z", sensNum, true);
                    units = "g";
                    break;
                case 4:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Gyro", "X", sensNum, true);
                    units = "deg/sec";
                    break;
                case 5:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Gyro", "Y", sensNum, true);
                    units = "deg/sec";
                    break;
                case 6:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Gyro", "Z", sensNum, true);
                    units = "deg/sec";
                    break;
                case 7:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Mag", "X", sensNum, true);
                    units = "uT";
                    break;
                case 8:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Mag", "Y", sensNum, true);
                    units = "uT";
                    break;
                case 9:
                    name = SensorTrignoUtilities.FormatStringForChannelName("Mag", "Z", sensNum, true);
                    units = "uT";
                    break;
                default:
                    name = "";
                    break;
            }

            return true;
        }



        /// <summary>
        /// An explicit interface implementation, so it is reached only through a cast to
        /// IEMGSnapIn, as the constructor does.
        /// </summary>
        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        #region Virtual methods

        public override StringList GetMatchingFilterList()
        {
            return SensorTrignoUtilities.GetMatchingFilterList();
        }

        /// <summary>
        /// Unlike the EMG-only sensor, which adds to the base list, this returns the shared utility
        /// list directly.
        /// </summary>
        public override StringList GetMatchingSubsystemList()
        {
            return SensorTrignoUtilities.GetMatchingSubsystemList();
        }

        /// <summary>
        /// Keyed directly by channel index, whereas Units and UnitsShort first find the channel's
        /// position through OwnedCDPDs. Any index outside 0 to 9 gives "??".
        /// </summary>
        public override string GetBareUnits(int chanIdx)
        {
            switch (chanIdx)
            {
                case 0:
                    return "Volts";
                case 1:
                case 2:
                case 3:
                    return "g";
                case 4:
                case 5:
                case 6:
                    return "deg/sec";
                case 7:
                case 8:
                case 9:
                    return "uT";
                default:
                    return "??";
            }
        }

        /// <summary>
        /// Channel positions match GetBareUnits, except that the magnetometer reads "uTesla" here
        /// but "uT" in GetBareUnits.
        /// </summary>
        public override string Units(ChannelBase chan)
        {
            // The position comes from this sensor's owned entries, so a channel whose position
            // falls outside 0 to 9 gets "??".
            switch (OwnedCDPDs.FindIndexGivenChan(chan))
            {
                case 0:
                    return "Volts";
                case 1:
                case 2:
                case 3:
                    return "g";
                case 4:
                case 5:
                case 6:
                    return "deg/sec";
                case 7:
                case 8:
                case 9:
                    return "uTesla";
                default:
                    return "??";
            }
        }

        /// <summary>
        /// Short forms of the same layout; the gyroscope uses a degree sign here instead of
        /// "deg/sec".
        /// </summary>
        public override string UnitsShort(ChannelBase chan)
        {
            switch (OwnedCDPDs.FindIndexGivenChan(chan))
            {
                case 0:
                    return "V";
                case 1:
                case 2:
                case 3:
                    return "g";
                case 4:
                case 5:
                case 6:
                    return "°/s";
                case 7:
                case 8:
                case 9:
                    return "uT";
                default:
                    return "??";
            }
        }

        public override Color ColorForChannel(int chanIdx)
        {
            // The colour comes from the sensor's ColorFamily combined with the channel index, so
            // each of the ten channels can be told apart.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // GetGain is called with the current mode. On the non-Personal path it assigns that
            // same mode back, and because Init is already true, the setter does nothing.
            int i = OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, i);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            return SensorTrignoUtilities.GetDefaultYRange_IMU(this, out min, out max, chanIdx, reset);
        }

        /// <summary>
        /// Channels above 400 are counted from 400 rather than 1. The lowest channel must fall on a
        /// 25-channel boundary, such as 1, 26, 51 or 400, and the group must be consecutive.
        /// </summary>
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            // mdiv is used only as a flag that chooses an offset of 1 or 400, and only the
            // incoming channel decides it.
            int mdiv = 1;
            if (chan.HardwareChannel > 400)
            {
                mdiv = 2;
            }

            // StartCh begins at the incoming channel and falls to the lowest existing channel in
            // the loop.
            int StartCh = chan.HardwareChannel;

            List<int> ChanList = new List<int>();
            // The incoming channel is listed first, so the consecutive check covers the whole
            // group including it.
            ChanList.Add(StartCh);
            foreach (ChannelBase c in chans)
            {
                StartCh = Math.Min(StartCh, c.HardwareChannel);
                ChanList.Add(c.HardwareChannel);
            }
            // Example: an incoming 26 with existing 27 to 35 gives StartCh 26. (26 - 1) % 25 is 0,
            // so the result then depends only on IsConsecutive.
            return (((StartCh - ((mdiv == 1) ? 1 : 400)) % 25 == 0) && (Utilities.Utilities.IsConsecutive(ChanList)));
        }

        #endregion

        public override string[] GetSensorModes()
        {
            // The position of each string matches the CurrentMode case with the same ranges in
            // GetGain's Personal path.
            return new string[] { "+/-2.0g ACC, +/-250 deg/s GYRO, +/-1000uT MAG",
                "+/-4.0g ACC, +/-500 deg/s GYRO, +/-1000uT MAG",
                "+/-8.0g ACC, +/-1000 deg/s GYRO, +/-1000uT MAG",
                "+/-16.0g ACC, +/-2000 deg/s GYRO, +/-1000uT MAG"};
        }

        /// <summary>
        /// The "Personal" path keys on CurrentMode 0 to 3. The other path keys on the mode
        /// argument: modes 8 to 23 each pick one accelerometer range (mode % 4) and one gyro range
        /// from groups of four.
        /// </summary>
        public override float GetGain(int mode, int chan)
        {
            // On this path the mode argument is ignored and SensorSamplingMode is left unchanged.
            // The match is case-sensitive.
            if (SSName.Contains("Personal") == true)
            {
                switch (CurrentMode)
                {
                    case 0: // emg, acc +/-2g, gyro +/-250 deg/s, mag
                        switch (chan)
                        {
                            case 0: // EMG
                                return 300.0f;
                            case 1: // ACC
                            case 2:
                            case 3:
                                return 16384.0f;
                            case 4: // GYRO
                            case 5:
                            case 6:
                                return 131;
                            case 7: // MAG
                            case 8:
                            case 9:
                                return 10.0f;
                        }
                        // A channel outside 0 to 9 breaks out of the inner switch and reaches the
                        // fallback of 1 below.
                        break;
                    case 1: // emg, acc +/-4g, gyro +/-500 deg/s, mag
                        switch (chan)
                        {
                            case 0: // EMG
                                return 300.0f;
                            case 1: // ACC
                            case 2:
                            case 3:
                                return 8192.0f;
                            case 4: // GYRO
                            case 5:
                            case 6:
                                return 65.5f;
                            case 7: // MAG
                            case 8:
                            case 9:
                                return 10.0f;
                        }
                        break;
                    case 2: // emg, acc +/-8g, gyro +/-1000 deg/s, mag
                        switch (chan)
                        {
                            case 0: // EMG
                                return 300.0f;
                            case 1: // ACC
                            case 2:
                            case 3:
                                return 4096.0f;
                            case 4: // GYRO
                            case 5:
                            case 6:
                                return 32.8f;
                            case 7: // MAG
                            case 8:
                            case 9:
                                return 10.0f;
                        }
                        break;
                    case 3: // emg, acc +/-16g, gyro +2000 deg/s, mag
                        switch (chan)
                        {
                            case 0: // EMG
                                return 300.0f;
                            case 1: // ACC
                            case 2:
                            case 3:
                                return 2048.0f;
                            case 4: // GYRO
                            case 5:
                            case 6:
                                return 16.4f;
                            case 7: // MAG
                            case 8:
                            case 9:
                                return 10.0f;
                        }
                        break;
                    default:
                        // A CurrentMode outside 0 to 3 gets a neutral gain of 1.
                        return 1.0f;
                }
                return 1.0f;
            }

            // This writes the mode back through the setter, so a mode different from the current
            // one reconfigures the channels as a side effect of a gain lookup.
            SensorSamplingMode = mode;

            // EMG gets 300 for every mode on both paths, the same fixed gain the EMG-only sensor
            // uses.
            if (chan == 0)
            {
                return 300.0f;
            }
            else if (chan >= 1 && chan <= 3)
            {
                // Example: mode 14 gives an accelerometer gain of 4096, which is ±8 g, and a gyro
                // gain of 65.5, which is ±500 deg/s.
                switch (SensorSamplingMode)
                {
                    // The accelerometer gain halves with each step of mode % 4: 16384, 8192, 4096,
                    // then 2048. A mode outside 8 to 23 falls through to the final return of 1.
                    case 8:
                    case 12:
                    case 16:
                    case 20:
                        return 16384.0f;
                    case 9:
                    case 13:
                    case 17:
                    case 21:
                        return 8192.0f;
                    case 10:
                    case 14:
                    case 18:
                    case 22:
                        return 4096.0f;
                    case 11:
                    case 15:
                    case 19:
                    case 23:
                        return 2048.0f;
                }
            }
            else if (chan >= 4 && chan <= 6)
            {
                // The gyro group is (mode - 8) / 4. Mode 23, the constructor's default, gives
                // group 3 and a gain of 16.4, matching CurrentMode 3 on the Personal path.
                switch (SensorSamplingMode)
                {
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                        return 131;
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                        return 65.5f;
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                        return 32.8f;
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                        return 16.4f;
                }
            }
            else if (chan >= 7 && chan <= 9)
            {
                // The magnetometer gain is 10 for every mode.
                return 10.0f;
            }
            // Reached for channel indexes outside 0 to 9, negative ones included, and for inertial
            // channels whose mode lies outside 8 to 23.
            return 1.0f;
        }
    }
}

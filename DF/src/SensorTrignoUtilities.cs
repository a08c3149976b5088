/*
 * Static helpers shared by the sensor snap-in classes: channel naming, default setup for a
 * four-channel volts sensor, lists of matching filters and subsystems, a channel-allocation check,
 * unit lookup and per-type default y-axis ranges. Most range helpers follow one pattern: unless
 * reset is set, ranges stored in DefaultYMinList and DefaultYMaxList win. Otherwise the range
 * comes from the channel index and the sampling mode, where fixed groups of mode numbers pick the
 * scale for each channel group. The class is abstract and keeps no state, so it is used only
 * through its static members and the nested SensorTrignoType enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace DF
{
    public abstract class SensorTrignoUtilities
    {
        /// <summary>
        /// An empty chanInd gives "Analog 3", a letter gives "Analog 3.A", and ImuBlock appends "
        /// (IM)" to either form.
        /// </summary>
        public static string FormatStringForChannelName( string chanDesc, string chanInd, int senNum, bool ImuBlock)
        {
            return chanInd == "" ? $"{chanDesc} {senNum}{(ImuBlock ? " (IM)" : "")}" : $"{chanDesc} {senNum}.{chanInd}{(ImuBlock ? " (IM)" : "")}";
        }
        /// <summary>
        /// The sensor must also implement IEMGSnapIn, or the casts throw InvalidCastException. Its
        /// Description supplies the display and long names.
        /// </summary>
        public static void InitializeSensor(SensorBase sensor)
        {
            sensor.mName = ((IEMGSnapIn)sensor).Description.DisplayName;
            sensor.Description = ((IEMGSnapIn)sensor).Description.LongName;
            sensor.SensorChannelType = EDFChannelDataType.eTimeSeries;
            sensor.MaxNumChannels = 4;
            sensor.NumChannels = 4;
            sensor.VariableChannelCount = false;
            sensor.UserSetUnits = false;
            sensor.mUnits = "Volts";
            sensor.mUnitsShort = "V";
            sensor.CalibrationRepDuration = 5;
            sensor.CalibrationSampleRate = 1925.9259f;
        }

        /// <summary>
        /// "None" always comes first, followed by each registered filter whose ReqChannelType is
        /// eTimeSeries. Every snap-in in SnapInFilterList is cast to DFFilterBase.
        /// </summary>
        public static Utilities.StringList GetMatchingFilterList()
        {
            Utilities.StringList list = new Utilities.StringList();
            list.Add("None");
            foreach (SnapInInfo snapin in PlugInManager.Get().SnapInFilterList)
            {
                DFFilterBase filter = (DFFilterBase)snapin.Instance;
                if (filter.ReqChannelType == EDFChannelDataType.eTimeSeries)
                    list.Add(filter.Name);
            }
            return list;
        }

        /// <summary>
        /// Starts from an empty list and names only subsystems of type TrignoAInSS.
        /// </summary>
        public static Utilities.StringList GetMatchingSubsystemList()
        {
            Utilities.StringList list = new Utilities.StringList();
            foreach (InputSubsystemBase subsystem in DFController.Get().DFHardwareInputBlock.SubsystemList)
            {
                if (subsystem is TrignoAInSS)
                    list.Add(subsystem.Name);
            }
            return list;
        }

        /// <summary>
        /// The lowest hardware channel among the candidate and the already assigned chans must
        /// start a block of 25 (1, 26, 51, ...). The numbers must be consecutive, and the start
        /// must leave 24 more channels within NumAvailableChannels. Example: with 50 available, a
        /// start of 26 passes since 26 &lt;= 26, while 51 fails.
        /// </summary>
        public static bool CheckChannelAllocation( DFChannelList chans, InputBlockChannel chan)
        {
            int testHardwareChannel = chan.HardwareChannel;
            List<int> chanList = new List<int>();
            chanList.Add(testHardwareChannel);
            foreach (ChannelBase c in chans)
            {
                testHardwareChannel = Math.Min(testHardwareChannel, c.HardwareChannel);
                chanList.Add(c.HardwareChannel);
            }

            bool f = (testHardwareChannel - 1) % 25 == 0;
            bool c2 = Utilities.Utilities.IsConsecutive(chanList);
            bool c3 = testHardwareChannel <= (chan.OwnerSubsystem.NumAvailableChannels - 24);

            return f && c2 && c3;
        }

        /// <summary>
        /// Index 0 is in volts and 1 to 3 are in g; any other index yields "??".
        /// </summary>
        public static string GetBareUnits_EMG_ACC(int chanIdx)
        {
            switch (chanIdx)
            {
                case 0: return "Volts";
                case 1: case 2: case 3: return "g";
                default: return "??";
            }
        }

        /// <summary>
        /// Same mapping as GetBareUnits_EMG_ACC, but the index is the channel's position in the
        /// sensor's OwnedCDPDs, so a channel outside positions 0 to 3 gets "??".
        /// </summary>
        public static string Units_EMG_ACC(SensorBase sensor, ChannelBase chan)
        {
            switch (sensor.OwnedCDPDs.FindIndexGivenChan(chan))
            {
                case 0: return "Volts";
                case 1: case 2: case 3: return "g";
                default: return "??";
            }
        }

        /// <summary>
        /// Short forms of the same mapping: "V" for position 0 and "g" for 1 to 3.
        /// </summary>
        public static string UnitsShort_EMG_ACC(SensorBase sensor, ChannelBase chan)
        {
            switch (sensor.OwnedCDPDs.FindIndexGivenChan(chan))
            {
                case 0: return "V";
                case 1: case 2: case 3: return "g";
                default: return "??";
            }
        }

        public static bool GetDefaultYRange_DR( SensorBase sensor, out double min, out double max, int chanIdx, bool reset)
        {
            // Stored ranges need both lists present and reset false; chanIdx is used as an index
            // into them without a bounds check.
            if (sensor.DefaultYMinList != null && sensor.DefaultYMaxList != null && !reset)
            {
                min = sensor.DefaultYMinList[chanIdx];
                max = sensor.DefaultYMaxList[chanIdx];
                return true;
            }
            // Uses CurrentMode rather than SensorSamplingMode, and gives the same range to every
            // channel: modes 0 and 1 get ±0.011 and all others get ±0.0055.
            switch (sensor.CurrentMode)
                {
                case 0: min = -0.011; max = 0.011; break;  // 11 mV
                case 1: min = -0.011; max = 0.011; break;
                case 2: min = -0.0055; max = 0.0055; break;
                case 3: min = -0.0055; max = 0.0055; break;
                default: min = -0.0055; max = 0.0055; break;
            }
            return true;
        }

        public static bool GetDefaultYRange_EMG_ACC( SensorBase sensor, out double min, out double max, int chanIdx, bool quadRange, bool reset)
        {
            if (sensor.DefaultYMinList != null && sensor.DefaultYMaxList != null && !reset)
            {
                min = sensor.DefaultYMinList[chanIdx];
                max = sensor.DefaultYMaxList[chanIdx];
                return true;
            }
            // Channel 0 gets ±0.0055 in any mode; the remaining channels start at ±9.
            if (chanIdx == 0)
            {
                min = -0.0055; max = 0.0055;
                return true;
            }

            min = -9;
            max = 9;
            // With quadRange, the four mode groups give ±2, ±4, ±6 and ±9. Without it, only the
            // first and third groups change the range, to ±2 and ±8, so e.g. mode 1 stays at ±9.
            if (quadRange)
            {
                switch (sensor.SensorSamplingMode)
                {
                    case 0: case 8: case 12: case 16: case 20: min = -2; max = 2; break;
                    case 1:  case 9: case 13: case 17: case 21: min = -4; max = 4; break;
                    case 2:  case 10: case 14: case 18: case 22: min = -6; max = 6; break;
                    case 3:  case 11: case 15: case 19: case 23: min = -9; max = 9; break;
                }
            }
            else
            {
                switch (sensor.SensorSamplingMode)
                {
                    case 0: case 8: case 12: case 16: case 20: min = -2; max = 2; break;
                    case 2: case 10: case 14: case 18: case 22: min = -8; max = 8; break;
                }
            }
            return true;
        }

        /// <summary>
        /// Channel 0 is fixed at ±0.0055. Channels 1 to 3 get ±2 to ±16 by mode group, channels 4
        /// to 6 get ±250 to ±2000 by a different grouping, channels 7 to 9 get ±1000, and any
        /// unmatched mode or index keeps ±9. Example: mode 13 gives ±4 on channels 1 to 3 and ±500
        /// on channels 4 to 6, while modes 4 to 7 leave channels 1 to 3 at ±9.
        /// </summary>
        public static bool GetDefaultYRange_IMU(SensorBase sensor, out double min, out double max, int chanIdx, bool reset)
        {
            if (sensor.DefaultYMinList != null && sensor.DefaultYMaxList != null && !reset)
            {
                min = sensor.DefaultYMinList[chanIdx];
                max = sensor.DefaultYMaxList[chanIdx];
                return true;
            }
            min = -9;
            max = 9;
            switch (chanIdx)
            {
                case 0:
                    min = -0.0055;
                    max = 0.0055;
                    return true;
                case 1:
                case 2:
                case 3:
                    switch (sensor.SensorSamplingMode)
                    {
                        case 0: case 8: case 12: case 16: case 20: min = -2; max = 2; break;
                        case 1: case 9: case 13: case 17: case 21: min = -4; max = 4; break;
                        case 2: case 10: case 14: case 18: case 22: min = -8; max = 8; break;
                        case 3: case 11: case 15: case 19: case 23: min = -16; max = 16; break;
                    }
                    break;
                case 4:
                case 5:
                case 6:
                    switch (sensor.SensorSamplingMode)
                    {
                        case 4: case 8: case 9: case 10: case 11: min = -250; max = 250; break;
                        case 5: case 12: case 13: case 14: case 15: min = -500; max = 500; break;
                        case 6: case 16: case 17: case 18: case 19: min = -1000; max = 1000; break;
                        case 7: case 20: case 21: case 22: case 23: min = -2000; max = 2000; break;
                    }
                    break;
                case 7:
                case 8:
                case 9:
                    min = -1000;
                    max = 1000;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Ignores reset and the stored lists; the range is always ±0.0055.
        /// </summary>
        public static bool GetDefaultYRange_Decomp( out double min, out double max, bool reset)
        {
            min = -0.0055;
            max = 0.0055;
            return true;
        }

        public static bool GetDefaultYRange_Avanti(SensorBase sensor, out double min, out double max, ChannelBase chan, bool reset)
        {
            // The index is the channel's position in OwnedCDPDs, and it is used for the
            // orientation test as well as to index the stored lists.
            int chanIdx = sensor.OwnedCDPDs.FindIndexGivenChan(chan);

            // With orientation enabled, every channel after 0 gets ±180 when PryEnabled and ±1
            // otherwise, before any stored range is consulted.
            if (chanIdx > 0 && sensor.OrientationEnabled)
            {
                if (sensor.PryEnabled)
                {
                    min = -180;
                    max = 180;
                    return true;
                }
                min = -1;
                max = 1;
                return true;
            }

            if (sensor.DefaultYMinList != null && sensor.DefaultYMaxList != null && !reset)
            {
                min = sensor.DefaultYMinList[chanIdx];
                max = sensor.DefaultYMaxList[chanIdx];
                if (min != 0 || max != 0)
                    return true;  // if both zero, then we want to use new value
            }
            
            min = -9; max = 9;
            // In modes 4 to 7, channels 1 to 3 take their mode's ±250 to ±2000 scale; every other
            // case uses the general table below. Example: mode 6 on channel 2 gives ±1000, mode 6
            // on channel 5 also gives ±1000 through the else branch, and mode 2 on channel 2 gives
            // ±8.
            if (sensor.SensorSamplingMode >= 4 && sensor.SensorSamplingMode < 8 && chanIdx > 0 && chanIdx < 4)
            {
                switch (chanIdx)
                {
                    case 1:
                    case 2:
                    case 3:
                        switch (sensor.SensorSamplingMode)
                        {
                            case 4: case 8: case 9: case 10: case 11: min = -250; max = 250; break;
                            case 5: case 12: case 13: case 14: case 15: min = -500; max = 500; break;
                            case 6: case 16: case 17: case 18: case 19: min = -1000; max = 1000; break;
                            case 7: case 20: case 21: case 22: case 23: min = -2000; max = 2000; break;
                        }
                        break;
                    default: break;
                }
            }
            else
            {
                switch (chanIdx)
                {
                    // Channel 0 depends on dio_2, ±0.0055 when set and ±0.011 otherwise, and
                    // returns at once.
                    case 0:
                        if (sensor.dio_2)
                        {
                            min = -0.0055; max = 0.0055;
                        }
                        else
                        {
                            min = -0.011; max = 0.011;
                        }

                        return true;
                    case 1:
                    case 2:
                    case 3:
                        switch (sensor.SensorSamplingMode)
                        {
                            case 0: case 8: case 12: case 16: case 20: min = -2; max = 2; break;
                            case 1: case 9: case 13: case 17: case 21: min = -4; max = 4; break;
                            case 2: case 10: case 14: case 18: case 22: min = -8; max = 8; break;
                            case 3: case 11: case 15: case 19: case 23: min = -16; max = 16; break;
                        }
                        break;
                    case 4:
                    case 5:
                    case 6:
                        switch (sensor.SensorSamplingMode)
                        {
                            case 4: case 8: case 9: case 10: case 11: min = -250; max = 250; break;
                            case 5: case 12: case 13: case 14: case 15: min = -500; max = 500; break;
                            case 6: case 16: case 17: case 18: case 19: min = -1000; max = 1000; break;
                            case 7: case 20: case 21: case 22: case 23: min = -2000; max = 2000; break;
                        }
                        break;
                    case 7:
                    case 8:
                    case 9:
                        min = -1000;
                        max = 1000;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the other range helpers, this one never reads the stored lists, so reset has no
        /// effect. Orientation applies from channel 4 up, and any index outside the cases below
        /// keeps ±1.
        /// </summary>
        public static bool GetDefaultYRange_AvantiDecomp(SensorBase sensor, out double min, out double max, int chanIdx, bool reset)
        {
            bool res = true;

            if (chanIdx > 3 && sensor.OrientationEnabled)
            {
                if (sensor.PryEnabled)
                {
                    min = -180;
                    max = 180;
                    return true;
                }
                min = -1;
                max = 1;
                return true;
            }

            min = -1; max = 1;
            switch (chanIdx)
            {
                // Channels 0 to 3 get ±0.0055 when dio_2 is set and ±0.01 otherwise.
                case 0:
                case 1:
                case 2:
                case 3:
                    bool dio2 = sensor.dio_2;
                    if (dio2)
                    {
                        if (dio2 == res)
                        {
                            min = -0.0055; max = 0.0055;
                        }
                    }
                    else { min = -0.01; max = 0.01; }
                   
                    return true;
                case 4:
                case 5:
                case 6:
                    // Modes outside the listed groups, including 0 and 4 to 7, fall to the default
                    // ±2.
                    switch (sensor.SensorSamplingMode)
                    {
                        case 1: case 9: case 13: case 17: case 21: min = -4; max = 4; break;
                        case 2: case 10: case 14: case 18: case 22: min = -8; max = 8; break;
                        case 3: case 11: case 15: case 19: case 23: min = -16; max = 16; break;
                        default: min = -2; max = 2; break;
                    }
                    break;
                case 7:
                case 8:
                case 9:
                    // Modes outside the listed groups, including 0 to 4 and 8 to 11, fall to the
                    // default ±250.
                    switch (sensor.SensorSamplingMode)
                    {
                        case 5:
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                            min = -500; max = 500; break;
                        case 6:
                        case 16:
                        case 17:
                        case 18:
                        case 19:
                            min = -1000; max = 1000; break;
                        case 7:
                        case 20:
                        case 21:
                        case 22:
                        case 23:
                            min = -2000; max = 2000; break;
                        default:
                            min = -250; max = 250;
                            break;
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// The sensor type codes the base reports for each sensor class (GetTrignoSensorType);
        /// the same numbers select the class in SensorBase.ConfigSensor.
        /// </summary>
        public enum SensorTrignoType
        {
            /// <summary>
            /// Codes 3, 8 and 15 have no member, so casting an unlisted code gives a value that
            /// matches no name.
            /// </summary>
            Unknown = -1,
            SpringContact = 1,
            SnapLead = 2,
            FSR = 4,
            EKG = 5,
            LoadCellAdapter = 6,
            GoniometerAdapter = 7,
            MiniHead = 9,
            AnalogAdapter = 10,
            IMU = 11,
            DRAcc = 12,
            TriggerAdapter = 13,
            Avanti = 14,
            Quattro = 16,
            Galileo = 17,
            SnapLeadBT = 18,
            SpringContactBT = 19,
            FSRBT = 20,
            EKGBT = 21,
            LoadCellAdapterBT = 22,
            GoniometerAdapterBT = 23,
            MiniHeadBT = 24,
            AnalogAdapterBT = 25,
            TriggerAdapterBT = 26,
            DoubleMiniBT = 27,
            DoubleSnapBT = 28,
            MaizeBT = 29
        }
    }
}

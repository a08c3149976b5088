/*
 * Defines a ten-channel wireless EMG sensor: the first channel is EMG in volts, and the other nine
 * carry accelerometer, gyroscope and magnetometer data in g, deg/sec and uT. Either constructor
 * sets the sampling mode, and the overridden property uses it to set OrientationEnabled. GetGain
 * writes the mode back before computing a gain, so asking for a gain also changes orientation
 * state. UpdateInputChanExternalGain finds a channel's position in OwnedCDPDs and passes it, with
 * the current mode and digital lines, to GetGain. Names, units and Y ranges are read from Chans,
 * while filters, subsystems and allocation checks go to SensorTrignoUtilities.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Base;
using DF.Trigno;
using Utilities;

namespace DF
{
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
    public class SensorAvanti : SensorBase, IEMGSnapIn
    {


        
        #region Object Management and Initialization    

        /// <summary>
        /// Holds the display name, long name and icon returned through the explicit
        /// IEMGSnapIn.Description; the constructors read DisplayName and LongName from it to fill
        /// mName and Description.
        /// </summary>
        SnapInDescription mDescription = new SnapInDescription("Avanti Sensor", "Avanti Wireless Sensor", 1);


        /// <summary>
        /// Sets up the same fixed ten-channel layout as the parameterless constructor but takes the
        /// sampling mode from the caller; assigning it last lets the property setter derive
        /// OrientationEnabled from it.
        /// </summary>
        public SensorAvanti(int inMode)
        {
            mDescription.Icon = Properties.Resources.SensorTypeO;
            UserAssignedName = "Avanti sensor 1";

            SensorDataType = ESensorDataType.EMG;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 10;
            NumChannels = 10;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";

            IsAvanti = true;

            CalibrationRepDuration = 5;
            SensorSamplingMode = inMode;
        }

        public SensorAvanti()
        {
            mDescription.Icon = Properties.Resources.SensorTypeO;
            UserAssignedName = "Avanti sensor 1";

            SensorDataType = ESensorDataType.EMG;
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 10;
            NumChannels = 10;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";

            IsAvanti = true;

            CalibrationRepDuration = 5;

            // Default mode 65 lies outside 30–39 and is neither 66 nor 67, so a sensor built this
            // way starts with OrientationEnabled false.
            SensorSamplingMode = 65;
        }

        #endregion

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // The mode is stored on the base first, then orientation is decided: 30 through
                // 39, 66 and 67 turn it on, so 35 yields true while 40 or 65 yields false.
                base.SensorSamplingMode = value;
                if (value >= 30 &&
                   value <= 39 ||
                   value == 66 ||
                   value == 67)
                    OrientationEnabled = true;
                else
                    OrientationEnabled = false;
            }
        }

        public override bool GetChannelNameByIndex(out string name, out string units, Int32 index, Int32 sensNum)
        {
            // The index counts only active channels: if Chans holds A, B (inactive) and C, index 1
            // resolves to C.
            List<Channel> allChans = Chans.Where(x => x.Active).ToList();

            units = allChans[index].Unit.ToString();
            name = SensorTrignoUtilities.FormatStringForChannelName(allChans[index].Name, "", sensNum, false);
            return true;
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

        public override string GetBareUnits(Int32 chanIdx)
        {
            // Indexes follow the ten-channel order: 0 is EMG, 1–3 accelerometer, 4–6 gyroscope and
            // 7–9 magnetometer; any other index, including negatives, gives "??".
            switch (chanIdx)
            {
                case 0: return "Volts";
                case 1: return "g";
                case 2: return "g";
                case 3: return "g";
                case 4: return "deg/sec";
                case 5: return "deg/sec";
                case 6: return "deg/sec";
                case 7: return "uT";
                case 8: return "uT";
                case 9: return "uT";
                default: return "??";
            }
        }

        public override string Units(ChannelBase chan)
        {
            // A null channel falls back to the unit of the first entry in Chans.
            if (chan == null)
                return Chans[0].Unit.ToString();

            // The position found in OwnedCDPDs is used directly as an index into Chans, so both
            // lists must keep the same order.
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString();
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return Chans[OwnedCDPDs.FindIndexGivenChan(chan)].Unit.ToString(); 
        }

        public override Color ColorForChannel(Int32 chanIdx)
        {
            // Colours come from MakeImuColor using ColorFamily and the raw channel index, without
            // the +1 offset the goniometer and accelerometer sensors apply.
            return Utilities.Utilities.MakeImuColor(ColorFamily, chanIdx);
        }

        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            Int32 i = OwnedCDPDs.FindIndexGivenChan(chan);
            // dio_1, dio_2 and dio_3 arrive as d0, d1 and d2 of GetGain, so dio_2 decides the gain
            // of channel 0.
            chan.ExternalGain = GetGain(SensorSamplingMode, i, dio_1, dio_2, dio_3);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            // The range comes straight from the chosen channel's MinValue and MaxValue; the reset
            // flag is not consulted.
            min = Chans[chanIdx].MinValue;
            max = Chans[chanIdx].MaxValue;

            return true;
        }
        
        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override string[] GetSensorModes()
        {
            // Eight descriptions are returned, four Flex Mode EMG settings at positions 0–3 and
            // four Inertial Mode ranges at positions 4–7.
            return new string[]
            {
                "(Flex Mode) 22mV Range, 20-450Hz Bandwidth",
                "(Flex Mode) 22mV Range, 10-850Hz Bandwidth",
                "(Flex Mode) 11mV Range, 20-450Hz Bandwidth",
                "(Flex Mode) 11mV Range, 10-850Hz Bandwidth",
                "(Inertial Mode) +/-2.0g ACC, +/-250 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-4.0g ACC, +/-500 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-8.0g ACC, +/-1000 deg/s GYRO, +/-1000uT MAG",
                "(Inertial Mode) +/-16.0g ACC, +/-2000 deg/s GYRO, +/-1000uT MAG"
            };
        }

        public override float GetGain(Int32 mode, Int32 chan, bool d0, bool d1, bool d2)
        {
            // Writing the mode through the property also reruns the OrientationEnabled rule, so
            // computing a gain changes sensor state as a side effect.
            SensorSamplingMode = mode;

            // Channel 0 depends only on d1: true gives 300 and false gives 150, whatever d0 and d2
            // hold.
            if (chan == 0)
            {
                if (d1)
                    return 300.0f;
                else
                    return 150.0f;
            }

            // For every other channel the mode picks the value: 0–3 give 16384 down to 2048,
            // halving at each step, and 4–7 give 131 down to 16.4. Negative modes hit the default
            // of 1, and modes above 7 fall through to the final return of 1.
            if (SensorSamplingMode < 4)
            {
                switch (SensorSamplingMode)
                {
                    case 0:     // +/- 2.0 g standard sensitivity, 16384
                        return 16384.0f;
                    case 1:     // +/- 4.0 g standard sensitivity, 8192
                        return 8192.0f;
                    case 2:     // +/- 8.0 g standard sensitivity, 4096
                        return 4096.0f;
                    case 3:     // +/- 16.0 g standard sensitivity, 2048
                        return 2048.0f;
                    default:
                        return 1.0f;
                }
            }
            else
            {
                switch (SensorSamplingMode)
                {
                    case 4:     // +/- 250 d/s standard sensitivity, 131
                        return 131.0f;
                    case 5:     // +/- 500 d/s standard sensitivity, 65.5
                        return 65.5f;
                    case 6:     // +/- 1000 d/s standard sensitivity, 32.8
                        return 32.8f;
                    case 7:     // +/- 2000 d/s standard sensitivity, 16.4
                        return 16.4f;
                }
            }

            return 1.0f;
        }
        
    }
}

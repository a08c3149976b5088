/*
 * Defines a sensor class with a single EMG channel, built on SensorTrigno, that offers four
 * sampling modes, each pairing a voltage range with a bandwidth. Both constructors run
 * ConstructMe, which sets names, units and channel counts and then assigns SensorSamplingMode. The
 * overridden setter rebuilds the slot and channel layout and hides channels 1 to 3. The per-mode
 * scale comes from GetGain and reaches each input channel through UpdateInputChanExternalGain.
 * Units, Y range, filter and subsystem lists and allocation checks are handed to
 * SensorTrignoUtilities.
 */
using System;
using System.Drawing;
using Base;
using DF.Properties;
using Utilities;

namespace DF
{
    [Serializable]
    [CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    public class SensorTrignoDR : SensorTrigno, IEMGSnapIn
    {
        #region Boilerplate
        private SnapInDescription mDescription = new SnapInDescription("Trigno Flex Sensor",
            "Trigno Flex Wireless Sensor", 1);

        public SensorTrignoDR()
            : base()
        {
            ConstructMe();
        }

        /// <summary>
        /// When inMode is 0, the assignment after ConstructMe does nothing, because ConstructMe has
        /// already applied mode 0 and set Init. Any other mode rebuilds the layout a second time.
        /// </summary>
        public SensorTrignoDR(int inMode)
            : base()
        {
            ConstructMe();
            SensorSamplingMode = inMode;
        }
                
        public void ConstructMe()
        {
            mDescription.Icon = Resources.SensorTypeM;
            UserAssignedName = "Trigno Flex sensor 1";
            SensorDataType = SensorBase.ESensorDataType.EMG;
            // The fields assigned after this call override anything InitializeSensor may have set
            // for them.
            SensorTrignoUtilities.InitializeSensor(this);
            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;

            SensorChannelType = EDFChannelDataType.eTimeSeries;
            // These counts of 1 are replaced by the result of ConfigSensor when SensorSamplingMode
            // is assigned at the end of this method.
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;

            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "V";

            this.CalibrationRepDuration = 5;
            // Assigning the mode last goes through the overridden setter. On the first call Init
            // is false, so the layout is built even though the value may equal the current mode.
            SensorSamplingMode = 0;
        }
        #endregion


        public override float GetGain(int mode, int chan)
        {

            // Only channel 0 gets a mode-dependent gain: mode 0 or 1 gives 150, and mode 2 or 3
            // gives 300, in the same order as GetSensorModes. Any other channel index, or a mode
            // outside 0 to 3, falls through to 1; for example, mode 3 on channel 2 returns 1.
            if (chan == 0)
            {
                switch (mode)
                {
                    case 0: //22mV range, 20-450Hz bandwidth
                        return 150;
                        

                    case 1: //22mV range, 10-850Hz bandwidth
                        return 150;
                       

                    case 2: //11mV range, 20-450Hz bandwidth
                        return 300; //pure scaling is just double what it is for mode 0.

                        
                        
                    case 3: //11mV range, 10-850Hz bandwidth
                        return 300;
                        

                }


            }
            return 1;

        }

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // The layout is rebuilt only when the mode changes or on the first assignment,
                // while Init is still false. After that, assigning the current mode again does
                // nothing.
                if (value != base.SensorSamplingMode || !Init)
                {
                    Init = true;
                    base.SensorSamplingMode = value;

                    // SetConfig gives the slot count for the mode, and the result of ConfigSensor
                    // becomes both the current and the maximum channel count.
                    SlotCount = SetConfig(base.SensorSamplingMode);
                    NumChannels = MaxNumChannels = ConfigSensor();
                    // Channels 1 to 3 are switched off and hidden after every rebuild, so only
                    // channel 0 stays in use. Chans must hold at least four entries here.
                    Chans[1].Active = Chans[2].Active = Chans[3].Active = false;
                    Chans[1].HideFromUser = Chans[2].HideFromUser = Chans[3].HideFromUser = true;
                }
            }
        }


        #region IEMGSnapIn Members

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

        public override string GetBareUnits(int chanIdx)
        {
            return SensorTrignoUtilities.GetBareUnits_EMG_ACC(chanIdx);
        }

        public override string Units(ChannelBase chan)
        {
           return SensorTrignoUtilities.Units_EMG_ACC(this, chan);
        }

        public override string UnitsShort(ChannelBase chan)
        {
            return SensorTrignoUtilities.UnitsShort_EMG_ACC(this, chan);
        }

        public override Color ColorForChannel(int chanIdx)
        {
            return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx);
        }
        public override void UpdateInputChanExternalGain(InputBlockChannel chan)
        {
            // The channel's position in OwnedCDPDs serves as the channel index for GetGain, so
            // only the channel at position 0 receives the 150 or 300 scale for the current mode.
            int sensorIdx = this.OwnedCDPDs.FindIndexGivenChan(chan);
            chan.ExternalGain = GetGain(SensorSamplingMode, sensorIdx);
        }

        public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
        {
            return SensorTrignoUtilities.GetDefaultYRange_DR(this, out min, out max, chanIdx, reset);
        }

        public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
        {
            return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
        }

        public override string[] GetSensorModes()
        {
            // The entry order is the mode number: indexes 0 to 3 here are the values that the
            // setter and GetGain receive.
            string[] myList = {"22mV Range, 20-450Hz Bandwidth", "22mV Range, 10-850Hz Bandwidth", "11mV Range, 20-450Hz Bandwidth", "11mV Range, 10-850Hz Bandwidth" };

            return myList;
        }

        #endregion
    }

}

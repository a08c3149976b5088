/*
 * Presents a trigger adapter as a single visible voltage channel named Trig. Each mode assignment
 * runs the inherited ConfigSensor, forces the channel counts to one, and deactivates and hides
 * Chans[1] to Chans[3], leaving the first channel exposed. Gain, offset and Y range are constants
 * that do not depend on mode or channel.
 */
using System;
using System.Drawing;
using Base;
using DF.Properties;
using Utilities;

namespace DF
{
	[Serializable]
	[CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorTrignoTriggerAdapter : SensorTrigno, IEMGSnapIn
	{
		readonly SnapInDescription mDescription = new SnapInDescription(
			"Trigno Trigger Adapter",    //DisplayName
			"Trigno Wireless Trigger Adapter",  //SensorDescription
			1         //SensorID
			);

		public SensorTrignoTriggerAdapter() : base()
		{
			mDescription.Icon = Resources.SensorTypeN;

			UserAssignedName = "Trigno Trigger Adapter 1";

			// Marked OTHER rather than EMG, unlike the EMG sensors that share the same base.
			SensorDataType = SensorBase.ESensorDataType.OTHER;

            mName = ((IEMGSnapIn)this).Description.DisplayName;
            Description = ((IEMGSnapIn)this).Description.LongName;
            SensorChannelType = EDFChannelDataType.eTimeSeries;
            MaxNumChannels = 1;
            NumChannels = 1;
            VariableChannelCount = false;
            UserSetUnits = false;
            mUnits = "Volts";
            mUnitsShort = "v";
            CalibrationRepDuration = 5;
			// Runs the setter immediately, so the constructor ends with only one visible channel.
			SensorSamplingMode = 0;
		}

        public override int SensorSamplingMode
        {
            get
            {
                return base.SensorSamplingMode;
            }
            set
            {
                // Unlike the other sensors, this setter has no Init or change check, so every
                // assignment rebuilds the channels. It needs ConfigSensor to leave at least four
                // entries in Chans; with fewer, the indexer throws ArgumentOutOfRangeException.
                base.SensorSamplingMode = value;
                ConfigSensor();
                MaxNumChannels = 1;
                NumChannels = 1;

                Chans[1].Active = Chans[2].Active = Chans[3].Active = false;
                Chans[1].HideFromUser = Chans[2].HideFromUser = Chans[3].HideFromUser = true;
            }
        }

        public override bool GetChannelNameByIndex(out string name, out string units, int index, int sensNum)
        {
            units = "Volts";
            // Every index gets the same name and units, whatever index is passed.
            name = SensorTrignoUtilities.FormatStringForChannelName("Trig", "", sensNum, false);
            return true;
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

		public override Color ColorForChannel(int chanIdx)
		{
			// The index is shifted by one, so the single channel gets the colour the ACC palette
			// gives index 1.
			return Utilities.Utilities.MakeACCColor(ColorFamily, chanIdx + 1 );
		}

		public override void UpdateInputChanExternalGain(InputBlockChannel chan)
		{
			int chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
			// The mode and index are passed in, but GetGain returns the same constant for any of
			// them.
			chan.ExternalGain = GetGain(SensorSamplingMode, chanIdx);
		}

		public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
		{
			// The fixed range of -5 to 5 ignores chanIdx and reset.
			min = -5.0;
			max = 5.0;
			return (true);
		}

		public override string[] GetSensorModes()
		{
			return (new string[]{
				"Default Mode"
			});
		}

		public override float GetGain(int mode, int chan)
		{
			return -0.321f;  // Single channel; require negative gain to display properly
		}

		public override float GetOffset(int mode, int chan)
		{
            return -0.02329f;
		}

		public override bool CheckChannelAllocation(DFChannelList chans, InputBlockChannel chan)
		{
			return SensorTrignoUtilities.CheckChannelAllocation(chans, chan);
		}

		#endregion

	}
}

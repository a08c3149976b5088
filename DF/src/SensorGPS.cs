/*
 * Describes a six-channel GPS sensor to the host's plug-in system. The constructor sets fixed
 * properties and builds one channel per fix value, taking each channel's plotting range from
 * GetDefaultYRange. The other overrides answer the host's queries by channel position: units,
 * short units, colour, external gain and default axis ranges. They also list the time-series
 * filters and TpmAInSS subsystems the sensor can pair with. Channel order matters: positions 0 to
 * 2 are latitude, longitude and altitude, and 3 to 5 are their errors, which share ranges and
 * units with them.
 */
using Base;
using System;
using System.ComponentModel;
using System.Drawing;
using Utilities;

namespace DF
{
	[Serializable]
	[CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
	public class SensorGPS : SensorBase, IEMGSnapIn
	{
		/// <summary>
		/// The constructor attaches the icon to this description and copies its display and long
		/// names into the sensor's name and description.
		/// </summary>
		private SnapInDescription mDescription = new SnapInDescription("GPS Sensor", "Global Positioning Satellite sensor", 1);

		[Browsable(false)]
		SnapInDescription IEMGSnapIn.Description
		{
			get
			{
				return mDescription;
			}
		}

		public SensorGPS()
		{
			mDescription.Icon = Properties.Resources.gps_sensor;
			mName = ((IEMGSnapIn)this).Description.DisplayName;
			Description = ((IEMGSnapIn)this).Description.LongName;
			SensorChannelType = EDFChannelDataType.eTimeSeries;
			MaxNumChannels = 6;
			NumChannels = 6;
			VariableChannelCount = false;
			UserSetUnits = false;
			mUnits = "?";
			mUnitsShort = "?";
			UserAssignedName = "GPS sensor";
			CalibrationRepDuration = 5;
			CalibrationSampleRate = 2000f;

			// The six values of a fix, passed on as the PM base gives them.
			string[] names = { "Latitude", "Longitude", "Altitude", "Error (Lat.)", "Error (Long.)", "Error (Alt.)" };
			// The first two channels get degrees and the rest meters. Each channel's min and max
			// come from GetDefaultYRange, so stored DefaultYMinList and DefaultYMaxList values
			// apply here if both are set.
			for (int i = 0; i < names.Length; i++)
			{
				Trigno.ChannelTrignoLegacyAnalog tc = new Trigno.ChannelTrignoLegacyAnalog(0, 16, 0, Trigno.ChannelTrignoLegacyAnalog.OpType.None, 0, 0);
				tc.Name = names[i];
				tc.Type = Trigno.ChannelTypes.ANALOG;
				tc.Unit = (i < 2) ? "degrees" : "meters";
				double min, max;
				GetDefaultYRange(out min, out max, i, false);
				tc.MinValue = min;
				tc.MaxValue = max;
				Chans.Add(tc);
			}
		}

		public override StringList GetMatchingFilterList()
		{
			StringList matchingFilterList = base.GetMatchingFilterList();
			// Keeps the base list and adds each snap-in filter that requires time-series channels,
			// the type this sensor sets in its constructor.
			foreach (SnapInInfo snapInFilter in PlugInManager.Get().SnapInFilterList)
			{
				DFFilterBase dFFilterBase = (DFFilterBase)snapInFilter.Instance;
				if (dFFilterBase.ReqChannelType == EDFChannelDataType.eTimeSeries)
				{
					matchingFilterList.Add(dFFilterBase.Name);
				}
			}
			return matchingFilterList;
		}

		public override StringList GetMatchingSubsystemList()
		{
			StringList matchingSubsystemList = base.GetMatchingSubsystemList();
			foreach (InputSubsystemBase subsystem in DFController.Get().DFHardwareInputBlock.SubsystemList)
			{
				if (subsystem is TpmAInSS)
				{
					matchingSubsystemList.Add(subsystem.Name);
				}
			}
			return matchingSubsystemList;
		}

		public override string Units(ChannelBase chan)
		{
			// Position 0 or 1 gives degrees and 2 to 5 give meters. A channel whose index is not 0
			// to 5 falls to the default.
			switch (OwnedCDPDs.FindIndexGivenChan(chan))
			{
			case 0:
			case 1:
				return "degrees";
			case 2:
				return "meters";
			case 3:
			case 4:
			case 5:
				return "meters";
			default:
				return "??";
			}
		}

		public override string UnitsShort(ChannelBase chan)
		{
			switch (OwnedCDPDs.FindIndexGivenChan(chan))
			{
			case 0:
			case 1:
				return "°";
			case 2:
				return "m";
			case 3:
			case 4:
			case 5:
				return "m";
			default:
				return "??";
			}
		}

		public override Color ColorForChannel(int chanIdx)
		{
			// Picks a colour for the index from the sensor's colour family, out of NumChannels
			// channels.
			return Utilities.Utilities.MakeFamilyColor(ColorFamily, chanIdx, NumChannels);
		}

		public override void UpdateInputChanExternalGain(InputBlockChannel chan)
		{
			// Sets 1 for every channel passed in, whatever its position.
			chan.ExternalGain = 1.0;
		}

		public override bool GetDefaultYRange(out double min, out double max, int chanIdx, bool reset)
		{
			int num = chanIdx;
			// The stored lists replace the built-in ranges only when both exist, and chanIdx
			// indexes them directly.
			if (DefaultYMinList != null && DefaultYMaxList != null)
			{
				min = DefaultYMinList[num];
				max = DefaultYMaxList[num];
				return true;
			}
			// Each error channel reuses the range of its value. For example, chanIdx 4 (longitude
			// error) gets -180 to 180, the same as chanIdx 1.
			switch (num)
			{
			case 0:
			case 3:
				min = -90.0;
				max = 90.0;
				break;
			case 1:
			case 4:
				min = -180.0;
				max = 180.0;
				break;
			case 2:
			case 5:
				min = -100.0;
				max = 1000.0;
				break;
			default:
				// Any other index yields 0 to 0 and false, so callers can tell that no range is
				// known.
				min = (max = 0.0);
				return false;
			}
			return true;
		}
	}
}

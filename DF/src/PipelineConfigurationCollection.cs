/*
 * Holds one pipeline configuration and keeps it in step with the hardware input block reached
 * through DFController.Get(). The configuration is made of the sensors, their channel descriptors
 * (CDPDescriptions), and the lists of filter, output and output-container instances. Sensors enter
 * through AddSensor, which allocates input channels, creates one descriptor per channel and
 * registers both. RemoveSensor and RemoveChannelFromSensor free channels, and RefreshSensorRefs
 * then rebuilds each sensor's OwnedCDPDs from CDPDescriptions by sensor name. PopulateSmartSensors
 * rebuilds a subsystem's sensors from the types it reports as connected. FinalSerialization copies
 * live parameters into serialized text before saving, and CompleteDeserialization reattaches
 * filters, subsystems, input channels and outputs after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Base;
using Utilities;
using System.Windows.Forms;
using System.Drawing;
using DF.Trigno;

namespace DF
{
	/// <summary>
	/// Sensors are looked up by UserAssignedName through the SensorList indexer, which gives null
	/// when no sensor has the name. AddSensor and RenameSensor add a numbered suffix so that names
	/// stay unique.
	/// </summary>
	[Serializable]
	public class PipelineConfigurationCollection
	{
		string mName;
		/// <summary>
		/// Starts at -1, and only the DBKey setter changes it.
		/// </summary>
		long mDBKey = -1;
		/// <summary>
		/// ClearConfiguration resets it to 0.
		/// </summary>
		int mNextPCCID;				// used only within DataFlow to assign new IDs for things that have none

		/// <summary>
		/// SortSensors reorders this list after adds. The name indexer maps a descriptor's
		/// SensorName back to its sensor.
		/// </summary>
		SensorList mSensors;        // the members
		/// <summary>
		/// Filter instances attached to sensors through FilterForAllSensorChansPBII. Each entry's
		/// UID is copied into its filter's TemplateID.
		/// </summary>
		ParameterizedBlockInstanceInfoList mFilterPBIIs;
		/// <summary>
		/// Pipeline output instances. OutputMapping.POTemplateID refers to an entry's UID.
		/// </summary>
		ParameterizedBlockInstanceInfoList mPOPBIIs;
		/// <summary>
		/// Output containers, found by ID with FindGivenID. OutputMapping.POCInstancePBIID refers
		/// to them.
		/// </summary>
		ParameterizedBlockInstanceInfoList mPOCPBIIs;
		/// <summary>
		/// Every descriptor of every sensor. RefreshSensorRefs treats this list as the record of
		/// which sensor owns which descriptor.
		/// </summary>
		CDPDescriptionList mCDPDescriptions;


		/// <summary>
		/// Starts with the name Default and empty lists. The three block-instance lists are given
		/// this collection as their owner.
		/// </summary>
		public PipelineConfigurationCollection()
		{
			Name = "Default";
			mSensors = new SensorList();
			mFilterPBIIs = new ParameterizedBlockInstanceInfoList(this);
			mPOPBIIs = new ParameterizedBlockInstanceInfoList(this);
			mPOCPBIIs = new ParameterizedBlockInstanceInfoList(this);
			mCDPDescriptions = new CDPDescriptionList();
		}
		//------------------------------
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}
		//------------------------------
		public long DBKey
		{
			get { return mDBKey; }
			set { mDBKey = value; }
		}
		//------------------------------
		public int NextPCCID
		{
			get { return mNextPCCID; }
			set { mNextPCCID = value; }
		}
		//------------------------------
		public SensorList Sensors
		{
			get { return mSensors; }
			set { mSensors = value; }
		}
		//------------------------------
		public ParameterizedBlockInstanceInfoList FilterPBIIs
		{
			get { return mFilterPBIIs; }
			set { mFilterPBIIs = value; }
		}
		//------------------------------
		public ParameterizedBlockInstanceInfoList POPBIIs
		{
			get { return mPOPBIIs; }
			set { mPOPBIIs = value; }
		}
		//------------------------------
		public ParameterizedBlockInstanceInfoList POCPBIIs
		{
			get { return mPOCPBIIs; }
			set { mPOCPBIIs = value; }
		}
		//------------------------------
		public CDPDescriptionList CDPDescriptions
		{
			get { return mCDPDescriptions; }
			set { mCDPDescriptions = value; }
		}
		/// <summary>
		/// Acts only when the named subsystem is a TrignoAInSS. It then copies each hardware
		/// sensor's dio_1..dio_3 and SensorSamplingMode into the settings held by WSSettingsManager
		/// and saves every settings entry. SensorUserDefined sensors and sensors whose name
		/// contains Feedback are skipped.
		/// </summary>
		public void UpdateCurrentMode(string subsystemName)
		{
			InputSubsystemBase underlyingHardware = DFController.Get().DFHardwareInputBlock.SSForName(subsystemName);
			if (underlyingHardware is TrignoAInSS)
			{
				foreach (SensorBase sb in Sensors)
				{
					if (sb is SensorUserDefined || sb.UserAssignedName.Contains("Feedback"))
					{
						continue;
					}
					// Picks the settings entry: 1 when the first channel's HardwareChannel is
					// above 400, else 0. The slot is Number - 1 - index * 16, so Number 20 on
					// entry 1 gives slot 3, and Number 5 on entry 0 gives slot 4.
					int index = sb.OwnedCDPDs[0].IChan.HardwareChannel > 400 ? 1 : 0;
					WSSettingsManager.Get().Settings[index].DigitalOutput1[(int)sb.Number - 1 - index * 16] = sb.dio_1;
					WSSettingsManager.Get().Settings[index].DigitalOutput2[(int)sb.Number - 1 - index * 16] = sb.dio_2;
					WSSettingsManager.Get().Settings[index].DigitalOutput3[(int)sb.Number - 1 - index * 16] = sb.dio_3;
					WSSettingsManager.Get().Settings[index].SensorSampleMode[(int)sb.Number - 1 - index * 16] = sb.SensorSamplingMode;
				}
				// Every entry is saved, not only those written above.
				int count = WSSettingsManager.Get().Settings.Count;
				for (int i=0; i < count; i++)
				{
					// send to the system
					WSSettingsManager.Get().SaveSettings(true, i);
				}
			}
		}
		/// <summary>
		/// Writes a mode from 0 to 3 as one bit at offset in each of two words. The pin1 bit
		/// follows the low bit of the mode (set for 1 and 3), and the pin2 bit follows the high bit
		/// (set for 2 and 3); cleared bits are written too. Any other mode returns both words
		/// unchanged. Example: mode 3 at offset 2 with pin1 = 0 gives p1 = 4.
		/// </summary>
		void SetSensorMode(ushort pin1, ushort pin2, int offset, int mode, out ushort p1, out ushort p2)
		{
			switch (mode)
			{
				case 0: //emg mode real time
					p1 = SetBit(pin1, offset, false);
					p2 = SetBit(pin2, offset, false);
					break;
				case 2: //emg mode buffered
					p1 = SetBit(pin1, offset, false);
					p2 = SetBit(pin2, offset, true);
					break;
				case 1:  //Other Mode real time
					p1 = SetBit(pin1, offset, true);
					p2 = SetBit(pin2, offset, false);
					break;
				case 3: //other mode buffered
					p1 = SetBit(pin1, offset, true);
					p2 = SetBit(pin2, offset, true);
					break;
				default:
					p1 = pin1;
					p2 = pin2;
					break;
			}
		}

		/// <summary>
		/// Splits the word into low and high bytes, sets or clears one bit in a BitArray whose bit
		/// 0 is the lowest bit of the low byte, then rebuilds the word. Offset must be 0 to 15, or
		/// BitArray.Set throws ArgumentOutOfRangeException. Example: bits 0x0001, offset 9, true
		/// gives 0x0201.
		/// </summary>
		ushort SetBit(ushort bits, int offset, bool bit)
		{
			byte[] bytes = new byte[2] { (byte)bits, (byte)(bits >> 8) };
			System.Collections.BitArray bitArray = new System.Collections.BitArray(new byte[2] { bytes[0], bytes[1] });
			bitArray.Set(offset, bit);
			byte[] outBytes = new byte[2];
			bitArray.CopyTo(outBytes, 0);
			return (ushort)(outBytes[0] + (outBytes[1] << 8));
		}


		//------------------------------
		public IEnumerable<object[]> SensorsOnChannel(InputSubsystemBase inputSS)
		{
			// Yields one row per channel of the subsystem, in MyChannels order. Each row holds the
			// display name, the icon if the sensor is an IEMGSnapIn, the sensor name, the color,
			// the external gain as text and the three channel flags. A channel no sensor owns gets
			// null, an empty name and white.
			foreach (InputBlockChannel ibc in inputSS.MyChannels())
			{
				string name = ibc.FullDisplayName;
				SensorBase onSensor = null;
				// The scan does not stop at a match, so if several sensors claim the channel, the
				// last one in Sensors is shown.
				foreach (SensorBase sb in Sensors)
				{
					foreach (CDPDescription cd in sb.OwnedCDPDs)
					{
						if (ibc == cd.IChan)
						{
							onSensor = sb as SensorBase;
						}
					}
				}
				// Rows are built only as the caller iterates, so the sensor list is read at that
				// time, not when the method is called.
				yield return new object[] {
					name,
					(onSensor is IEMGSnapIn) ? ((onSensor as IEMGSnapIn).Description.Icon) : null,
					(onSensor == null) ? "" : onSensor.UserAssignedName,
					(onSensor == null) ? Color.White : onSensor.ColorForChannel(ibc),
					""+ibc.ExternalGain,
					ibc.AcCouple,
					ibc.LineNoiseReject,
					ibc.MotionArtifactSupress
				};
			}

		}


		//------------------------------
		public void DeallocateConfiguration()
		{
			// Frees channels on every subsystem of the hardware block, not only those this
			// collection uses. Sensors and descriptors stay in place.
			foreach (InputSubsystemBase inputSS in DFController.Get().DFHardwareInputBlock.SubsystemList)
			{
				inputSS.DeallocateAllChannels();
			}
		}

		//------------------------------
		public void ClearConfiguration()     // make us a virgin PCC
		{
			// Channels are freed first. Then each sensor goes through RemoveSensor, so its
			// descriptors and multi-slot allocations are released as well.
			DeallocateConfiguration();
			// ToArray takes a copy because RemoveSensor removes from Sensors while the loop runs.
			foreach (SensorBase sen in Sensors.ToArray())
			{
				RemoveSensor(sen);
			}
			// These Clear calls empty whatever RemoveSensor left, such as descriptors whose
			// SensorName matches no sensor.
			Sensors.Clear();
			FilterPBIIs.Clear();
			POPBIIs.Clear();
			POCPBIIs.Clear();
			CDPDescriptions.Clear();
			NextPCCID = 0;
		}

		//------------------------------
		public static void MakeStandardConfig(PipelineConfigurationCollection inoutPCC)
		{
			// Takes the subsystem the hardware block selects for time-series data and adds one
			// SimpleProbe with 4 channels, searching from channel 0.
			InputSubsystemBase inSS = DFController.Get().DFHardwareInputBlock.SelectSubsystem
				(EDFChannelDataType.eTimeSeries);
			inoutPCC.AddSensor(new SimpleProbe(), inSS.Name, 4);
		}

		/// <summary>
		/// Replaces all output mappings. It builds inColCount scrolling containers and spreads
		/// every descriptor over them in sensor order, about colCapacity per column, with the last
		/// column taking the remainder. Each descriptor gets a clone of its sensor's default output
		/// with both grids on, drawn in a shade of the sensor's channel color.
		/// </summary>
		public void MakeDefaultOutputMappings(int inColCount)
		{
			// These containers are held only in this local list. Each reaches a descriptor when it
			// is passed to AddMainPortOutputMapping.
			PipelineOutputContainerBaseList POCs = new PipelineOutputContainerBaseList();
			int numCols = inColCount;
			int numCdpds = 0;
			int usedSoFar = 0;
			int colCapacity = 0;

			// Runs first, so the old PO and POC lists and every descriptor's mappings are empty
			// before new mappings are added.
			ClearAllOutputMappings();
			for (int i = 0; i < numCols; i++)
			{
				ScrollingPOC poc = new ScrollingPOC();
				POCs.Add(poc);
			}
			foreach (SensorBase sb in Sensors)
			{
				numCdpds += sb.OwnedCDPDs.Count;
			}
			// inColCount must be at least 1, since it divides here. The floor of 1 keeps the later
			// division by colCapacity from being by zero. Example: 10 descriptors in 3 columns
			// gives capacity 3; descriptors 0-2 go to column 0, 3-5 to column 1, 6-8 to column 2,
			// and descriptor 9 (9 / 3 = 3) is clamped into column 2.
			colCapacity = Math.Max(1, numCdpds / numCols);
			foreach (SensorBase sb in Sensors)
			{
				DrawingParameters sensorCurveDP;        // DP is DrawingParameters, the base class of ChartParameters.
				DrawingParameters pocDP;
				// Counts descriptors within one sensor, so each channel gets a different shade of
				// the sensor's family color.
				int sensorColorLevel = 0;

				foreach (CDPDescription cd in sb.OwnedCDPDs)
				{
					sensorCurveDP = new DrawingParameters();
					pocDP = new DrawingParameters();
					int columnNum = Utilities.Utilities.Clamp(usedSoFar / colCapacity, 0, numCols - 1);
					PipelineOutputContainerBase container = POCs[columnNum];
					// Cloned, so each descriptor's curve carries its own DrawingParameters.
					PipelineOutputBase curve = sb.GetDefaultPO().Clone() as PipelineOutputBase;
					pocDP.PlotHGrid = true;
					pocDP.PlotVGrid = true;
					curve.DrawingParameters = pocDP;
					OutputMapping om = cd.AddMainPortOutputMapping(container, curve, sensorCurveDP);
					// The line and font colors copy the foreground color set here.
					om.DP.FGColor = Utilities.Utilities.GetFamilyColor(sb.ColorForChannel(cd), sensorColorLevel, sb.OwnedCDPDs.Count);
					om.DP.FGLineColor = om.DP.FGColor;
					om.DP.FGFontColor = om.DP.FGColor;
					om.DP.FGLineThickness = 1;
					usedSoFar++;
					sensorColorLevel++;
				}
			}
		}

		/// <summary>
		/// Removes forSensor through RemoveSensor if that same object is in Sensors, and stops at
		/// the first match.
		/// </summary>
		public void DeAllocAllSensors(SensorBase forSensor)
		{
			InputSubsystemBase inputSS = DFController.Get().DFHardwareInputBlock.SSForName(forSensor.SSName);
			for (int i = 0; i < Sensors.Count; i++)
			{
				if (Sensors[i].SSName == forSensor.SSName && Sensors[i] == forSensor)
				{
					RemoveSensor(Sensors[i]);
					return;
				}
			}
		}
		/// <summary>
		/// Builds a fresh sensor of the same type with GetSensorObjectByType, carrying the settings
		/// over, and adds it with the search starting at (Number - 1) * 25; sensor Number 3 starts
		/// at 50. The given sensor is not removed here. Returns null without adding anything when
		/// the subsystem lacks smart-sensor support.
		/// </summary>
		public SensorBase PopulateSmartSensorsReAlloc(string ssName, SensorBase SensorForReAlloc, bool sort)
		{
			InputSubsystemBase inputSS = DFController.Get().DFHardwareInputBlock.SSForName(ssName);
			int mask = (int)SensorForReAlloc.Number;
			if (!inputSS.SupportsSmartSensors)
			{
				return null;
			}
			Tuple<Type, object>[] sensorDescriptors = inputSS.ConnectedSensorType;
			SensorBase newSensor = GetSensorObjectByType(SensorForReAlloc);
			AddSensor(newSensor, ssName, newSensor.NumChannels, (int)(newSensor.Number - 1) * 25);
			if (sort)
			{
				SortSensors();
			}
			return newSensor;
		}
		/// <summary>
		/// Creates an empty sensor of the same concrete type by testing types in turn, copies the
		/// user settings and Number, and sets Init to false. Channels and descriptors are not
		/// carried over. The first matching test decides the type, so a new type derived from a
		/// listed one must be tested before its base.
		/// </summary>
		public SensorBase GetSensorObjectByType(SensorBase sensor)
		{
			SensorBase newSensor = null;
			if (sensor is SensorTrignoDefault)
			{
				// The only branch that passes a value from the original into the constructor.
				newSensor = new SensorTrignoDefault(((SensorTrignoDefault)sensor).SensorType);
			}
			if (sensor is SensorTrignoSpringContact)
			{
				newSensor = new SensorTrignoSpringContact();
			}
			else if (sensor is SensorTrignoSnapLead)
			{
				newSensor = new SensorTrignoSnapLead();

			}
			else if (sensor is SensorTrignoFSR)
			{
				newSensor = new SensorTrignoFSR();

			}
			else if (sensor is SensorTrignoEKG)
			{
				newSensor = new SensorTrignoEKG();

			}
			else if (sensor is SensorTrignoLoadCellAdapter)
			{
				newSensor = new SensorTrignoLoadCellAdapter();

			}
			else if (sensor is SensorTrignoGoniometerAdapter)
			{
				newSensor = new SensorTrignoGoniometerAdapter();

			}
			else if (sensor is SensorTrignoMiniHead)
			{
				newSensor = new SensorTrignoMiniHead();

			}
			else if (sensor is SensorTrignoAnalogAdapter)
			{
				newSensor = new SensorTrignoAnalogAdapter();

			}
			else if (sensor is SensorTrignoIMU)
			{
				newSensor = new SensorTrignoIMU();

			}
			else if (sensor is SensorTrignoDR)
			{
				newSensor = new SensorTrignoDR();

			}
			else if (sensor is SensorTrignoTriggerAdapter)
			{
				newSensor = new SensorTrignoTriggerAdapter();
			}
			else if (sensor is SensorTrignoAvanti)
			{
				// Always built with 65, whatever the original held.
				newSensor = new SensorTrignoAvanti(65);
			}
			else if (sensor is SensorTrignoQuattro)
			{
				newSensor = new SensorTrignoQuattro();
			}
			else if (sensor is SensorTrignoGalileo)
			{
				newSensor = new SensorTrignoGalileo();
			}
			else if (sensor is SensorTrignoBtSnapLead)
			{
				newSensor = new SensorTrignoBtSnapLead();

			}
			else if (sensor is SensorTrignoBtSpringContact)
			{
				newSensor = new SensorTrignoBtSpringContact();
			}
			else if (sensor is SensorTrignoBtFSR)
			{
				newSensor = new SensorTrignoBtFSR();

			}
			else if (sensor is SensorTrignoBtEKG)
			{
				newSensor = new SensorTrignoBtEKG();

			}
			else if (sensor is SensorTrignoBtLoadCellAdapter)
			{
				newSensor = new SensorTrignoBtLoadCellAdapter();

			}
			else if (sensor is SensorTrignoBtGoniometerAdapter)
			{
				newSensor = new SensorTrignoBtGoniometerAdapter();

			}
			else if (sensor is SensorTrignoBtMiniHead)
			{
				newSensor = new SensorTrignoBtMiniHead();

			}
			else if (sensor is SensorTrignoBtAnalogAdapter)
			{
				newSensor = new SensorTrignoBtAnalogAdapter();

			}
			else if (sensor is SensorTrignoBtTriggerAdapter)
			{
				newSensor = new SensorTrignoBtTriggerAdapter();
			}
			else if (sensor is SensorTrignoBtDoubleMini)
			{
				newSensor = new SensorTrignoBtDoubleMini();
			}
			else if (sensor is SensorTrignoBtDoubleSnap)
			{
				newSensor = new SensorTrignoBtDoubleSnap();
			}
			else if (sensor is SensorTrignoMaize)
			{
				newSensor = new SensorTrignoMaize();
			}
			else if (sensor is SensorTrignoBtDummy)
			{
				newSensor = new SensorTrignoBtDummy();
			}
			else if (sensor is SensorTrignoAcc)
			{
				newSensor = new SensorTrignoAcc();
			}
			else if (sensor is SensorTrignoDummy)
			{
				newSensor = new SensorTrignoDummy();
			}
			else if (sensor is SensorTrignoEmg)
			{
				newSensor = new SensorTrignoEmg();
			}
			// These copies make the rebuilt sensor show the same name, units, modes and
			// digital-output settings as the original.
			newSensor.OrientationEnabled = sensor.OrientationEnabled;
			newSensor.PryEnabled = sensor.PryEnabled;
			newSensor.CurrentMode = sensor.CurrentMode;
			newSensor.UserAssignedName = sensor.UserAssignedName;
			newSensor.UserSetUnits = sensor.UserSetUnits;
			newSensor.SensorSamplingMode = sensor.SensorSamplingMode;
			newSensor.dio_1 = sensor.dio_1;
			newSensor.dio_2 = sensor.dio_2;
			newSensor.dio_3 = sensor.dio_3;
			newSensor.Init = false;
			newSensor.SensorSamplingMode = newSensor.SensorSamplingMode;
			newSensor.Number = sensor.Number;
			return newSensor;
		}
		/// <summary>
		/// Re-adds the given sensor. If that same object is listed under ssName, it is removed
		/// first, which frees its channels and descriptors. AddSensor then allocates numChannels
		/// searching from channel 0, and the list is sorted. Nothing happens when the subsystem
		/// lacks smart-sensor support.
		/// </summary>
		public void RefreshSensorAllocation(string ssName, SensorBase sensor, int numChannels)
		{
			InputSubsystemBase inputSS = DFController.Get().DFHardwareInputBlock.SSForName(ssName);
			if (!inputSS.SupportsSmartSensors)
			{
				return;
			}
			Tuple<Type, object>[] sensorDescriptors = inputSS.ConnectedSensorType;

			for (int i = 0; i < Sensors.Count; i++)
			{
				if (Sensors[i].SSName == ssName && Sensors[i] == sensor)
				{
					RemoveSensor(Sensors[i]);
					break;
				}
			}
			AddSensor(sensor, ssName, numChannels);
			SortSensors();
		}

		/// <summary>
		/// Rebuilds every sensor on one smart-sensor subsystem from ConnectedSensorType, which
		/// gives a type and a constructor argument for each channel offset. Existing sensors on the
		/// subsystem are removed and its channels freed. Standard channels are then walked block by
		/// block, adding a sensor at each block start no sensor owns, and three channels after the
		/// standard and virtual ones are filled the same way.
		/// </summary>
		public void PopulateSmartSensors(string ssName)
		{
			// Each block spans 25 offsets, and numTrignoSensors * 16 (400 offsets) is the group
			// size used in the arithmetic below.
			int numTrignoSensors = 25;
			InputSubsystemBase inputSS = DFController.Get().DFHardwareInputBlock.SSForName(ssName);
            
			if (!inputSS.SupportsSmartSensors)
			{
				return;
			}
			// i-- because RemoveSensor takes the entry out of Sensors, which shifts the next
			// sensor into index i.
			for (int i = 0; i < Sensors.Count; i++)
			{
				if (Sensors[i].SSName == ssName)
				{
					RemoveSensor(Sensors[i]);
					i--;
				}
			}
			// All channels of this subsystem are freed, so the scan below starts from an empty
			// allocation; sensors on other subsystems keep theirs.
			inputSS.DeallocateAllChannels();

			Tuple<Type, object>[] sensorDescriptors = inputSS.ConnectedSensorType;
			// inc is 2 when there are more than 400 standard channels, else 1. It halves the 400
			// term in nextOffset.
			int inc = (inputSS.NumStandardChannels > (numTrignoSensors * 16)) ? 2 : 1;
			for (int offsetHardwareChannel = 0; offsetHardwareChannel < inputSS.NumStandardChannels; offsetHardwareChannel++)
			{
				try
				{
					bool trignoConnected = false;
					// An offset counts as taken when a sensor's first channel has HardwareChannel
					// - 1 equal to it.
					SensorBase existing = Sensors.Find((sb) => sb.OwnedCDPDs[0].IChan.HardwareChannel - 1 == offsetHardwareChannel);
					int maxChannel = 0;
					if (existing == null)
					{
						Type[] constructorTypes = new Type[] { typeof(object) };
						System.Reflection.ConstructorInfo constructorHasArg = null;
						SensorBase newSensor = null;
						try
						{
							// If indexing the descriptors or calling GetConstructor throws, for
							// instance on a null type, the catch block below handles the block
							// through a second range of offsets.
							constructorHasArg = sensorDescriptors[offsetHardwareChannel].Item1.GetConstructor(constructorTypes);
						}
						catch (Exception ex)
						{
							trignoConnected = true;
							int ctreInc = 0;
							if (offsetHardwareChannel > (numTrignoSensors * 16) - 1)
							{
								ctreInc = 1;
							}
							// Block-aligned start plus 400 / inc, plus another 400 once past the
							// first 400 offsets. Example: offset 50 with inc 1 gives 50 + 400 =
							// 450; offset 425 with inc 2 gives 425 + 200 + 400 = 1025.
							int nextOffset = (offsetHardwareChannel / numTrignoSensors) * numTrignoSensors + 400 / (inc) + ctreInc * numTrignoSensors * 16;
							// Walks 25 offsets from nextOffset and adds a sensor at each free one.
							// After each sensor, x jumps to that sensor's highest owned offset, so
							// the loop's ++ lands just past it.
							for (int x = nextOffset; x < nextOffset + numTrignoSensors; x++)
							{

								existing = Sensors.Find((sb) => sb.OwnedCDPDs[0].IChan.HardwareChannel - 1 == x);
								if (existing == null)
								{

									constructorTypes = new Type[] { typeof(object) };

									constructorHasArg = sensorDescriptors[x].Item1.GetConstructor(constructorTypes);

									// A type with no constructor taking one object is built
									// without arguments; otherwise Item2 is passed in.
									if (constructorHasArg == null)
									{
										newSensor = (SensorBase)Activator.CreateInstance(sensorDescriptors[x].Item1);
									}
									else
									{
										newSensor = (SensorBase)Activator.CreateInstance(sensorDescriptors[x].Item1, new object[] { sensorDescriptors[x].Item2 });
									}

									AddSensor(newSensor, ssName, newSensor.NumChannels, x);

									maxChannel = 0;
									newSensor.OwnedCDPDs.ForEach((cdpd) => maxChannel = Math.Max(maxChannel, cdpd.IChan.HardwareChannel - 1));
									x = maxChannel;

								}
								else
								{
									maxChannel = 0;
									existing.OwnedCDPDs.ForEach((cdpd) => maxChannel = Math.Max(maxChannel, cdpd.IChan.HardwareChannel - 1));
									x = maxChannel;
								}

							}
						}
						// The catch path has dealt with this block. continue also skips the += 24
						// below, so the scan moves on by one offset here.
						if (trignoConnected)
						{
							continue;
						}

						if (constructorHasArg == null)
						{
							newSensor = (SensorBase)Activator.CreateInstance(sensorDescriptors[offsetHardwareChannel].Item1);
						}
						else
						{
							newSensor = (SensorBase)Activator.CreateInstance(sensorDescriptors[offsetHardwareChannel].Item1, new object[] { sensorDescriptors[offsetHardwareChannel].Item2 });
						}
						AddSensor(newSensor, ssName, newSensor.NumChannels, offsetHardwareChannel);
					}
					// With the loop's own ++, this steps to the next block start (0, 25, 50 and so
					// on), whether or not a sensor was added.
					offsetHardwareChannel += 24;
				}
				catch (Exception ex)
				{
					// A failure in one block is caught, so the remaining blocks are still scanned.
					System.Console.WriteLine("caught exception", ex);
				}
			}
			// Covers the three offsets just after the standard and virtual channels. Example: 400
			// standard and no virtual channels gives offsets 400, 401 and 402.
			for (int virtualChannel = inputSS.NumStandardChannels + inputSS.NumVirtualChannels; virtualChannel < inputSS.NumStandardChannels + inputSS.NumVirtualChannels + 3; virtualChannel++)
			{
				try
				{
					SensorBase existing = Sensors.Find((sb) => sb.OwnedCDPDs[0].IChan.HardwareChannel - 1 == virtualChannel);
					if (existing == null)
					{
						Type[] constructorTypes = new Type[] { typeof(object) };
						System.Reflection.ConstructorInfo constructorHasArg = sensorDescriptors[virtualChannel].Item1.GetConstructor(constructorTypes);
						SensorBase newSensor = null;

						if (constructorHasArg == null)
						{
							newSensor = (SensorBase)Activator.CreateInstance(sensorDescriptors[virtualChannel].Item1);
						}
						else
						{
							newSensor = (SensorBase)Activator.CreateInstance(sensorDescriptors[virtualChannel].Item1, new object[] { sensorDescriptors[virtualChannel].Item2 });
						}
						AddSensor(newSensor, ssName, newSensor.NumChannels, virtualChannel);
					}
				}
				catch (Exception ex)
				{
					System.Console.WriteLine("caught exception", ex);
				}
			}
			// Sorted once more at the end. AddSensor also sorts after each add.
			SortSensors();
		}

		//------------------------------
		public void RefreshSensorRefs()
		{
			// Rebuilds each sensor's OwnedCDPDs from CDPDescriptions by SensorName, keeping that
			// list's order. It then sets NumChannels to the descriptor count for every sensor
			// except SensorSynthesizedWaveform. A descriptor whose name matches no sensor stays in
			// CDPDescriptions but belongs to no sensor.
			foreach (SensorBase sen in Sensors)
			{
				sen.OwnedCDPDs.Clear();
			}
			foreach (CDPDescription cd in CDPDescriptions)
			{
				SensorBase sen = Sensors[cd.SensorName];
				if (sen != null)
				{
					sen.OwnedCDPDs.Add(cd);
				}
			}
			foreach (SensorBase sensor in Sensors)
			{
				if (!(sensor is SensorSynthesizedWaveform))
				{
					sensor.NumChannels = sensor.OwnedCDPDs.Count;
					InputSubsystemBase underlyingHardware = DFController.Get().DFHardwareInputBlock.SSForName(sensor.SSName);
				}
			}
		}
		//------------------------------
		public void AddSensor(SensorBase inNewSen, string inSSName, int inNumChannels)
		{
			// The channel search starts at 0.
			AddSensor(inNewSen, inSSName, inNumChannels, 0);
		}

		//------------------------------
		public void AddSensor(SensorBase inNewSen, string inSSName, int inNumChannels, int inStartingChannel)
		{
			// With no channel list given, AddSensor allocates the channels itself.
			AddSensor(inNewSen, inSSName, inNumChannels, inStartingChannel, null);
		}

		/// <summary>
		/// Registers a sensor on a subsystem. It either allocates channels (inChans null) or marks
		/// the given ones allocated, creates one descriptor per channel, numbers and names the
		/// sensor from its first hardware channel, adds it and sorts. It refuses with a message box
		/// and adds nothing for a SensorUserDefined on a TrignoAInSS, or when any listed sensor has
		/// PostImuUpdate false. It throws when too few channels are found.
		/// </summary>
		public void AddSensor(SensorBase inNewSen, string inSSName, int inNumChannels, int inStartingChannel, DFChannelList inChans)
		{
			InputSubsystemBase inputSS = DFController.Get().DFHardwareInputBlock.SSForName(inSSName);
			if (inputSS is TrignoAInSS && inNewSen is SensorUserDefined)
			{
				MessageBox.Show("User Defined sensors are not compatible with the Trigno Wireless System");
				return;
			}
			string tempSenName = inNewSen.UserAssignedName;
			int nameCount = 1;
			int numChannelsToAdd = 0;
			// These fields are set before the PostImuUpdate check below, so a sensor refused there
			// still keeps these changes.
			inNewSen.SSName = inSSName;
			inNewSen.CalibrationRecordKey = -1;
			inNewSen.FilterForAllSensorChansPBII = null;
			inNewSen.PlotAll = true;

			// create a descriptor for each channel we're going to need.  Since
			// we may need to allocate more than one real channel, we
			// make sure that prototype descriptors actually get added.

			// We do this AFTER setting the subsystem name because the Sensor should
			// be added to the pipeline controller's configuration before we allocate
			// real channels.
			if (inNewSen.VariableChannelCount)
			{
				// A variable-count sensor takes the requested count; every other sensor takes
				// MaxNumChannels, whatever inNumChannels says.
				numChannelsToAdd = inNumChannels;
			}
			else
			{
				numChannelsToAdd = inNewSen.MaxNumChannels;
			}

			if (Sensors.Any((sensor) => !sensor.PostImuUpdate))
			{
				MessageBox.Show("To enable adding sensors, please create a new configuration, or click 'Refresh Smart Sensors' to update configuration. \n WARNING: Refreshing sensors may cause you to lose configuration data. ", "Cannot Add Sensor to old configuration", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			if (inChans == null)
			{
				// Calls AllocChannels again from a start 25 further each time, until enough
				// channels come back or the start reaches NumAvailableChannels. Example: start 0
				// returns too few and start 25 succeeds, so the channels come from the second
				// block.
				while (inStartingChannel < inputSS.NumAvailableChannels && ((inChans == null) || (inChans.Count < numChannelsToAdd)))
				{
					inChans = inputSS.AllocChannels(numChannelsToAdd, inStartingChannel, inNewSen);
					inStartingChannel += 25;
				}
			}
			else
			{
				// Channels supplied by the caller are taken as given and only flagged as
				// allocated, on the subsystem and on each channel.
				inputSS.HasChannelsAllocated = true;
				foreach (ChannelBase cb in inChans)
				{
					((InputBlockChannel)cb).Allocated = true;
				}
			}
			if (inChans.Count < numChannelsToAdd)
			{
				throw new Exception("Insufficient channels in subsystem for new sensor");
			}
			// The first channel's origin decides the color family and, below, the sensor's Number.
			InputBlockChannel firstICB = inChans[0].OriginChannel as InputBlockChannel;
			inNewSen.ColorFamily = 
				Utilities.Utilities.GetStandardColor(firstICB.HardwareChannel);

			double nameNumber = 0;
			int inputnameNumber = -1;
			string baseSenName;
			bool hasNameNumber;
			try {
				// Splits the name at its last space, so "Name 7" gives the base "Name" and the
				// number 7; temp keeps its leading space, which int.TryParse accepts. With no
				// space, LastIndexOf gives -1 and Substring throws, so the catch tries the whole
				// name as a number.
				string temp = tempSenName.Substring(tempSenName.LastIndexOf(' '));
				baseSenName = tempSenName.Substring(0, tempSenName.LastIndexOf(' '));
				hasNameNumber = int.TryParse(temp, out inputnameNumber);

			}
			catch {
				hasNameNumber = int.TryParse(tempSenName, out inputnameNumber);
				baseSenName = tempSenName;
			}
			// Only a name ending in a number is renumbered, with the trailing number replaced by
			// the sensor's position. For a TrignoAInSS that is 1 + HardwareChannel / 25, so
			// hardware channel 50 turns "EMG 1" into "EMG 3"; on other subsystems it is the
			// hardware channel itself.
			if (firstICB != null && hasNameNumber)
			{
				if (inputSS is TrignoAInSS)
				{
					nameNumber = (1 + firstICB.HardwareChannel / 25);
					tempSenName = baseSenName + " " + nameNumber;
				}
				else
				{
					nameNumber = firstICB.HardwareChannel;
					tempSenName = baseSenName + " " + nameNumber;
				}
			}
			// Number follows the same rule whether or not the name had a number.
			if (firstICB != null)
			{
				if (inputSS is TrignoAInSS)
				{
					nameNumber = (1 + firstICB.HardwareChannel / 25);

				}
				else {
					nameNumber = firstICB.HardwareChannel;
				}

			}


			inNewSen.Number = nameNumber;
			inNewSen.PostImuUpdate = true;
			inNewSen.UserAssignedName = tempSenName;
			// On a clash, " (1)", " (2)" and so on are appended to the renumbered name until it is
			// free, e.g. "EMG 3 (1)".
			while (Sensors[tempSenName] != null)
			{
				tempSenName = inNewSen.UserAssignedName + " (" + nameCount.ToString() + ")";
				nameCount++;
			}
			inNewSen.UserAssignedName = tempSenName;

			// create the new sensor and the sensor channels

			foreach (ChannelBase cb in inChans)
			{
				
				// Each channel gets its own descriptor, added to CDPDescriptions before the sensor
				// takes it: through AddChannel for variable-count sensors, AddChannelDescriptor
				// otherwise.
				CDPDescription cd = new CDPDescription(inNewSen, cb, inputSS, this);
				CDPDescriptions.Add(cd);
				if (inNewSen.VariableChannelCount)
				{
					inNewSen.AddChannel(cd);
				}
				else
				{
					inNewSen.AddChannelDescriptor(cd);
				}
			}
			// a little cleanup work.
			if (inChans != null)
			{
				// Every channel in inChans must be an InputBlockChannel for this cast.
				foreach (InputBlockChannel icb in inChans)
				{
					inNewSen.UpdateInputChanExternalGain(icb);
					inNewSen.UpdateInputChanSampleRate(icb);
					icb.Allocated = true;
				}
			}
			Sensors.Add(inNewSen);
			List<int> indexToRemove = new List<int>();
			// A sensor that spans several slots gets extra allocations from the subsystem. Sensors
			// in the slot positions this returns are dropped below.
			if (inNewSen.SlotCount > 1)
			{
				indexToRemove = inputSS.AllocChannelsForMultiSlot(inNewSen);
			}
			if (inputSS.DeviceName != null)
			{
				// Channel names are updated unless DeviceName contains "Trigno PM" or "Dev". A
				// null DeviceName also skips the update.
				if (!inputSS.DeviceName.Contains("Trigno PM") && !inputSS.DeviceName.Contains("Dev"))
				{
					inNewSen.UpdateChannelNames();
				}
			}
			SortSensors();
			foreach (int index in indexToRemove)
			{
				for (int i = 0; i < Sensors.Count; i++)
				{
					// Slot index i matches sensor Number i + 1, so index 2 drops the sensor
					// numbered 3. This is a plain list Remove, which leaves that sensor's
					// descriptors and channels as they are.
					if (Sensors[i].Number == (index + 1))
					{
						Sensors.Remove(Sensors[i]);
					}
				}
			}
		}
		/// <summary>
		/// Sorts Sensors in place. The comparison reads the hardware block's subsystem order from
		/// DFController each time it runs.
		/// </summary>
		public void SortSensors()
		{
			Sensors.Sort((x, y) =>
			{
				// The order is by subsystem position, then by hardware channel for old-style
				// sensors or by Number for PostImuUpdate ones. Mixing the two kinds throws.
				// Sensors with no descriptors compare as smaller than those with some, and equal
				// to each other.
				if (x.OwnedCDPDs.Count > 0 && y.OwnedCDPDs.Count > 0)
				{
					if (x.OwnedCDPDs[0].SSName.Equals(y.OwnedCDPDs[0].SSName))
					{
						if (!x.PostImuUpdate && !y.PostImuUpdate)
						{
							if (x.OwnedCDPDs[0].IChan.HardwareChannel < y.OwnedCDPDs[0].IChan.HardwareChannel)
							{
								return -1;
							}
							else if (x.OwnedCDPDs[0].IChan.HardwareChannel > y.OwnedCDPDs[0].IChan.HardwareChannel)
							{
								return 1;
							}
						}
						else if (x.PostImuUpdate && y.PostImuUpdate)
						{

							if (x.Number < y.Number)
							{
								return -1;
							}
							else if (x.Number > y.Number)
							{
								return 1;
							}
						}
						else { throw new Exception(); }
					}
					InputSubsystemBase inXSS = DFController.Get().DFHardwareInputBlock.SSForName(x.OwnedCDPDs[0].SSName);
					InputSubsystemBase inYSS = DFController.Get().DFHardwareInputBlock.SSForName(y.OwnedCDPDs[0].SSName);
					if (DFController.Get().DFHardwareInputBlock.SubsystemList.IndexOf(inXSS)
						< DFController.Get().DFHardwareInputBlock.SubsystemList.IndexOf(inYSS))
					{
						return -1;
					}
					else if (DFController.Get().DFHardwareInputBlock.SubsystemList.IndexOf(inXSS)
						> DFController.Get().DFHardwareInputBlock.SubsystemList.IndexOf(inYSS))
					{
						return 1;
					}
					// Sensors on the same subsystem with the same channel or Number fall through
					// to here and compare as equal.
					return 0;
				}
				return x.OwnedCDPDs.Count.CompareTo(y.OwnedCDPDs.Count);
			});
		}
		/// <summary>
		/// Adds a History Sensor/FileMapping to the config
		/// </summary>
		/// <param name="inDS"></param>
		/// <param name="inOldSensor"></param>
		public void AddDataReadingSensor(DBDataset inDS, SensorBase inOldSensor)
		{
			// filemapping for whatever sensor we chose
			List<DBFileMapping> dbFMs = inDS.GetFileMappingsOwned();
			// Searches the dataset's file mappings for a channel name containing the first old
			// descriptor's ChanName. break leaves only the inner loop, so the last mapping with
			// such a channel is chosen.
			DBFileMapping chosenDBFM = null;

			// inOldSensor must own at least one descriptor.
			CDPDescription oldSensorCDPD = inOldSensor.OwnedCDPDs[0];
			foreach (DBFileMapping dbFM in dbFMs)
			{
				FileAccessRequest far = new FileAccessRequest(dbFM, null);
				List<string> chanNames = far.GetAllChannelNames();
				foreach (string chanName in chanNames)
				{
					if (chanName.Contains(oldSensorCDPD.ChanName))
					{
						chosenDBFM = dbFM;
						break;
					}
				}
			}
			if (chosenDBFM == null)
			{
				Sysout.Get().DisplayUserMessage(EMessageSeverity.eWarning,
									"Unable to find file to display " + inOldSensor.Name + " sensor data");
				return;
			}
			SensorBase newSensor;
			// The old sensor object itself is reused, not copied, so the renaming and clearing
			// below change it wherever it is referenced.
			newSensor = inOldSensor;
			// The recorded sensor keeps its own name, under which its channels find it (MakeCDP):
			// two sensors of one type would otherwise share one name.
			newSensor.UserAssignedName = "Recorded: " + newSensor.UserAssignedName;
			// An empty SSName means no hardware subsystem. CompleteDeserialization skips subsystem
			// parameters for such sensors.
			newSensor.SSName = "";
			newSensor.FileMappingKey = chosenDBFM.Key;
			// The old descriptors are copied before OwnedCDPDs is cleared, because their ChanName
			// values are needed for the new file-reading descriptors. The old ones stay in
			// CDPDescriptions.
			CDPDescription[] oldCDPDs = inOldSensor.OwnedCDPDs.ToArray();
			newSensor.OwnedCDPDs.Clear();
			newSensor.NumChannels = 0;
			Sensors.Add(newSensor);
			// Each recorded channel gets a descriptor reading it from the file.
			foreach (CDPDescription cd in oldCDPDs)
			{
				CDPDescription newCd = new CDPDescription(newSensor, chosenDBFM, cd.ChanName, this);
				CDPDescriptions.Add(newCd);
				newSensor.AddChannel(newCd);
			}
			SortSensors();
		}

		//------------------------------
		public void RenameSensor(string inOldName, string inNewName, SensorBase inoutSensor)
		{
			// Uses inNewName, or inNewName " (1)", " (2)" and so on if another sensor already
			// holds it; a sensor may keep its own current name. Each owned descriptor's SensorName
			// is updated too, since RefreshSensorRefs and every name lookup find the sensor
			// through it.
			string tempNewName = inNewName;
			int nameCount = 1;
			while (Sensors[tempNewName] != null && Sensors[tempNewName] != inoutSensor)
			{
				tempNewName = inNewName + " (" + nameCount.ToString() + ")";
				nameCount++;
			}
			inoutSensor.UserAssignedName = tempNewName;

			foreach (CDPDescription cd in inoutSensor.OwnedCDPDs)
			{
				cd.SensorName = tempNewName;
			}
		}
		public CDPDescription AddChannelToSensor(SensorBase inToSensor)
		{
			InputSubsystemBase inputSS = DFController.Get().DFHardwareInputBlock.SSForName(inToSensor.SSName);
			// Allocates one free channel, searching from channel 0 of the sensor's subsystem, and
			// adds it as a new descriptor through AddChannel. Throws if no channel is free.
			DFChannelList allocdChannels = inputSS.AllocChannels(1, 0, inToSensor);
			if (allocdChannels.Count < 1)
			{
				throw new Exception("Insufficient channels in subsystem for new sensor");
			}
			CDPDescription cd = new CDPDescription(inToSensor, allocdChannels[0], inputSS, this);
			CDPDescriptions.Add(cd);
			inToSensor.AddChannel(cd);
			return cd;
		}
		//------------------------------
		public CDPDescription AddCDPDToSensor(SensorBase inToSensor, CDPDescription inReferenceCDPD)
		{
			// Builds a descriptor from a reference one and attaches it through
			// AddChannelDescriptor. No channel is allocated.
			CDPDescription newCDPD = new CDPDescription(inToSensor, inReferenceCDPD);
			CDPDescriptions.Add(newCDPD);
			inToSensor.AddChannelDescriptor(newCDPD);
			return newCDPD;
		}

		//------------------------------
		public void SetSensorFilter(SensorBase inToSensor, string inFilterName)
		{
			// If the named filter template is found, a clone becomes the sensor's filter, its
			// entry is added to FilterPBIIs, and the clone's TemplateID is set to that entry's
			// UID. An unknown name clears the sensor's filter and removes its entry.
			DFFilterBase theTemplateFilter = PlugInManager.Get().FindFilter(inFilterName, -1) as DFFilterBase;
			if (theTemplateFilter != null)
			{
				DFFilterBase newInstance = theTemplateFilter.Clone() as DFFilterBase;
				IParameterizedBlock ipb = newInstance as IParameterizedBlock;
				inToSensor.FilterForAllSensorChansPBII = new ParameterizedBlockInstanceInfo(ipb);
				FilterPBIIs.Add(inToSensor.FilterForAllSensorChansPBII);
				newInstance.TemplateID = inToSensor.FilterForAllSensorChansPBII.UID;
			}
			else {
				if (inToSensor.FilterForAllSensorChansPBII != null)
				{
					FilterPBIIs.Remove(inToSensor.FilterForAllSensorChansPBII);
				}
				inToSensor.FilterForAllSensorChansPBII = null;
			}
		}

		//------------------------------
		public void FinalSerialization()     // before saving the config, perform unique fixup for all
		{                                 // instances of each managed object type
			// Throws at the first sensor whose subsystem is not found. Sensors before it have
			// already had their subsystem parameters written.
			foreach (SensorBase sb in Sensors)
			{
				InputSubsystemBase underlyingHardware = DFController.Get().DFHardwareInputBlock.SSForName(sb.SSName);
				if (underlyingHardware == null)
				{
					throw new Exception("A/D system " + sb.SSName + " used in this configuration is not connected.");
				}
				if (sb.SSName != "")
				{
					sb.SubsystemParameters = underlyingHardware.SerializeParameters();
				}
			}
			// Copies each live filter's parameters into its entry. An entry without a DFFilterBase
			// instance keeps its old text.
			foreach (ParameterizedBlockInstanceInfo pbii in FilterPBIIs)      // manage one or more filter objects
			{
				DFFilterBase filter = pbii.ParameterizedBlockInstance as DFFilterBase;
				if (filter != null)
				{
					pbii.SerializedParameters = filter.SerializeParameters();
				}
			}
			// Each descriptor with an input channel stores that channel's parameters in its
			// InChanPBII, where CompleteDeserialization reads them back.
			foreach (CDPDescription cd in CDPDescriptions)
			{
				if (cd.IChan != null)
				{
					cd.InChanPBII.SerializedParameters = cd.IChan.SerializeParameters();
				}
			}
			// Same step for outputs and, below, for containers: the live instance's parameters go
			// into its entry.
			foreach (ParameterizedBlockInstanceInfo pbii in POPBIIs)             // manage PO objects
			{
				PipelineOutputBase po = pbii.ParameterizedBlockInstance as PipelineOutputBase;
				if (po != null)
				{
					pbii.SerializedParameters = po.SerializeParameters();
				}
			}
			foreach (ParameterizedBlockInstanceInfo pbii in POCPBIIs)
			{
				PipelineOutputContainerBase poc = pbii.ParameterizedBlockInstance as PipelineOutputContainerBase;
				if (poc != null)
				{
					pbii.SerializedParameters = poc.SerializeParameters();
				}
			}
		}

		// all that should remain to do after deserialization: 1) deserialize
		// subsystems, 2) find the subsystem configured into the sensors, 3) for
		// each sensor, find the internal channels, 4) for each channel
		// descriptor, find the referred to input channel

		//------------------------------
		public void CompleteFilterDeserialization()
		{
			// Recreates each filter by name from its plug-in template, restores its parameters and
			// links it back to its entry by UID. A name FindFilter does not know makes this throw.
			foreach (ParameterizedBlockInstanceInfo pbii in FilterPBIIs)
			{
				DFFilterBase filter = PlugInManager.Get().FindFilter(pbii.ParameterizedBlockName, -1).Clone() as DFFilterBase;
				filter.DeserializeParameters(pbii.SerializedParameters);
				pbii.ParameterizedBlockInstance = filter;
				filter.TemplateID = pbii.UID;
			}
		}

		//------------------------------
		public bool CompleteDeserialization(bool promptOnError)
		{
			// Steps in order: filters first, then subsystem parameters from each hardware sensor,
			// then every channel's flags are cleared, then descriptors are bound to channels, then
			// outputs are rebuilt. Containers in POCPBIIs are not rebuilt here.
			CompleteFilterDeserialization();
			foreach (SensorBase sb in Sensors)
			{
				InputSubsystemBase ss = DFController.Get().DFHardwareInputBlock.SSForName(sb.SSName);
				if (ss != null && sb.SSName != "" && sb.SubsystemParameters != null)
					ss.DeserializeParameters(sb.SubsystemParameters);
			}
			foreach (InputSubsystemBase iss in DFController.Get().DFHardwareInputBlock.SubsystemList)
			{
				foreach (InputBlockChannel ibc in iss.MyChannels())
				{
					// Channels start with these flags off, so any channel no descriptor restores
					// ends with them off.
					ibc.AcCouple = false;
					ibc.MotionArtifactSupress = false;
					ibc.LineNoiseReject = false;
				}
			}
			
			List<SensorBase> badSensors = new List<SensorBase>();
			foreach (CDPDescription cd in CDPDescriptions)
			{
				// A descriptor whose SensorName matches no sensor is skipped and keeps its old
				// IChan.
				SensorBase sen = Sensors[cd.SensorName];
				if (sen != null)
				{
					InputSubsystemBase underlyingHardware = DFController.Get().DFHardwareInputBlock.SSForName(sen.SSName);
					if (underlyingHardware == null)
					{
						// Missing hardware for any sensor stops the load with eHardwareNotFound.
						throw new PccDeserializeException(
							"Sensor hardware " + sen.SSName + " is unavailable.  " +
							"Ensure the hardware is connected to the computer.",
							PccDeserializeException.EPccDeserializeExceptionType.eHardwareNotFound);
					}
					cd.ParentPCC = this;
					if (sen.IsDatasetSensor)    // no need for ICBs for display-only sensors
					{
						cd.IChan = null;
					}
					else if (sen.IsTrignoSensorType())
					{
						// The channel index comes from the sensor's position, not the stored name.
						// Example: Number 3 with descriptor index 2 gives (3 - 1) * 25 + 2 = 52; a
						// name containing "Internal ACC" at index 1 gives 401.
						int offset = 0;
						// Stored names containing "IMU" are rewritten to "IM" before the "Internal
						// ACC" test.
						if (cd.ChanName.Contains("IMU"))
							cd.ChanName = cd.ChanName.Replace("IMU", "IM");

						if (cd.ChanName.Contains("Internal ACC"))
						{
							offset = 400 + sen.OwnedCDPDs.IndexOf(cd);  //Always Acc
						}
						else
						{
							offset = ((int)sen.Number - 1) * 25 + sen.OwnedCDPDs.IndexOf(cd);
						}
						// The second descriptor of a SensorTrignoGoniometerAdapter moves 2
						// further; Number 1, index 1 gives 1 + 2 = 3.
						if (sen is SensorTrignoGoniometerAdapter && sen.OwnedCDPDs.IndexOf(cd) == 1)
						{
							offset += 2;
						}
						cd.IChan = DFController.Get().DFHardwareInputBlock.InternalChannelList[offset] as InputBlockChannel;
						cd.IChan.DeserializeParameters(cd.InChanPBII.SerializedParameters);

						underlyingHardware.SetChannelAllocated(cd.IChan);
					}
					else
					{
						// Sensors of other kinds find their channel by the stored channel name.
						cd.IChan = DFController.Get().DFHardwareInputBlock.InternalChannelList[cd.ChanName] as InputBlockChannel;
						cd.IChan.DeserializeParameters(cd.InChanPBII.SerializedParameters);
						// The sensor gives its channel its rate, as when it was added (AddSensor).
						sen.UpdateInputChanSampleRate(cd.IChan);

						underlyingHardware.SetChannelAllocated(cd.IChan);
					}
				}
			}
			foreach (SensorBase sb in badSensors)
			{
				RemoveSensor(sb);
			}
			foreach (ParameterizedBlockInstanceInfo pbii in POPBIIs)        // manage PO objects
			{
				// Each output is recreated by name from its plug-in template and linked by UID, as
				// CompleteFilterDeserialization does for filters.
				PipelineOutputBase po = PlugInManager.Get().FindPipelineOutput(pbii.ParameterizedBlockName).Clone()
										as PipelineOutputBase;
				po.DeserializeParameters(pbii.SerializedParameters);
				po.TemplateID = pbii.UID;
				pbii.ParameterizedBlockInstance = po;
			}
			return badSensors.Count > 0;
		}

		//------------------------------
		public void RemoveSensor(SensorBase sen)
		{
			// Looks the sensor up by name, so the object removed is the one holding that name. Its
			// descriptors and channels are freed through RemoveChannelFromSensor with a null
			// channel. The sensor is then dropped, its multi-slot channels released, and
			// descriptor ownership rebuilt.
			SensorBase remSen = Sensors[sen.UserAssignedName];
			RemoveChannelFromSensor(remSen, null);
			remSen.OwnedCDPDs.Clear();
			Sensors.Remove(remSen);
			InputSubsystemBase underlyingHardware = DFController.Get().DFHardwareInputBlock.SSForName(sen.SSName);

			underlyingHardware.DeallocChannelsForMultiSlot(sen);
			RefreshSensorRefs();
		}

		//------------------------------
		public void RemoveChannelFromSensor(SensorBase sen, ChannelBase chan)
		{
			// A null chan removes every descriptor of the sensor; otherwise only those on that
			// channel go. Ownership is decided by name lookup, and ToArray lets the loop remove
			// from CDPDescriptions while it runs.
			InputSubsystemBase underlyingHardware = DFController.Get().DFHardwareInputBlock.SSForName(sen.SSName);
			foreach (CDPDescription cd in CDPDescriptions.ToArray())
			{
				if (Sensors[cd.SensorName] == sen)
				{
					if (chan == null || chan == cd.IChan)
					{
						if (underlyingHardware != null && cd.IChan != null)     // can be null, for memory sensors, e.g.
						{
							underlyingHardware.DeallocChannel(cd.IChan);
						}
						CDPDescriptions.Remove(cd);
					}
				}
			}
			RefreshSensorRefs();
		}

		//------------------------------
		public void RemoveCDPD(CDPDescription inVictimCDPD)
		{
			// Detaches the descriptor from the sensor named in its own ParentPCC, then drops it
			// from this list. The input channel stays allocated.
			inVictimCDPD.ParentPCC.Sensors[inVictimCDPD.SensorName].RemoveChannelDescriptor(inVictimCDPD);
			CDPDescriptions.Remove(inVictimCDPD);
		}


		//------------------------------
		public bool ChangePOType(int CurrentPOPBIIID, string poName)
		{
			PipelineOutputBase curPO = POPBIIs.FindGivenID(CurrentPOPBIIID).ParameterizedBlockInstance as PipelineOutputBase;
			PipelineOutputBase newPOTemplate = PlugInManager.Get().FindPipelineOutput(poName).Clone() as PipelineOutputBase;
			ParameterizedBlockInstanceInfo pbii = POPBIIs.FindGivenID(CurrentPOPBIIID);
			// The change is refused if the new output type cannot accept the current output's
			// channel type. A clone of the template is stored, so each output is its own.
			if (!newPOTemplate.MainPort.CanConnectChannelType(curPO.MainPort.ChanType))
			{
				return false;
			}
			// The entry keeps its UID, so every mapping that points at it through POTemplateID now
			// reaches the new output.
			pbii.ParameterizedBlockInstance = newPOTemplate;
			pbii.ParameterizedBlockName = poName;
			pbii.SerializedParameters = newPOTemplate.SerializeParameters();
			newPOTemplate.TemplateID = pbii.UID;
			return true;
		}

		//------------------------------
		public string CanAddPOToPOC(PipelineOutputBase inPO, PipelineOutputContainerBase inPOC)
		{
			// Returns an empty string when the pairing is allowed and a message otherwise.
			// ScrollingPOC takes anything, SubjectCurvePOC takes only a POPlotCurve, and
			// SubjectPOC takes one output that is not a curve. Every other pairing falls through
			// to the final message.
			if (inPOC is ScrollingPOC)
			{
				return "";
			}
			else if (inPOC is SubjectCurvePOC)
			{
				if (inPO is POPlotCurve)
				{
					return "";
				}
			}
			else if (inPOC is SubjectPOC)
			{
				if (inPOC.POList.Count >= 1)
				{
					return "SubjectPOC holds only one PO";
				}
				else if (inPO is POPlotCurve)
				{
					return "POPlotCurve can't go in SubjectPOC - use SubjectCurvePOC";
				}
				return "";
			}
			return "Unknown PO - POC match";
		}
		public void MovePOToPOC(PipelineOutputBase po, int inPOCID)
		{
			// Points every mapping, across all sensors, whose output TemplateID matches po at
			// container inPOCID.
			PipelineOutputContainerBase inPOC = POCPBIIs.FindGivenID(inPOCID).ParameterizedBlockInstance as PipelineOutputContainerBase;

			int poTID = po.TemplateID;
			foreach (SensorBase sb in Sensors)
			{
				foreach (CDPDescription cd in sb.OwnedCDPDs)
				{
					foreach (OutputMapping om in cd.OutputMappings.ToArray())
					{
						if (om.POTemplateID == poTID)
						{
							om.POCInstancePBIID = inPOCID;
						}
					}
				}
			}
		}

		//------------------------------
		public void ChangePOCType(int inPOCID, string newPOCName)
		{
			// Names are compared with the three type names GetPOCNames lists. Any other name
			// leaves newPOC null, and the call then throws.
			PipelineOutputContainerBase newPOC = null;
			if (newPOCName == (typeof(ScrollingPOC)).Name)
			{
				newPOC = new ScrollingPOC();
			}
			else if (newPOCName == (typeof(SubjectCurvePOC)).Name)
			{
				newPOC = new SubjectCurvePOC();
			}
			else if (newPOCName == (typeof(SubjectPOC)).Name)
			{
				newPOC = new SubjectPOC();
			}

			// The entry keeps its ID, so mappings that point at inPOCID reach the new container.
			ParameterizedBlockInstanceInfo pbii = POCPBIIs.FindGivenID(inPOCID);
			pbii.ParameterizedBlockInstance = newPOC;
			pbii.ParameterizedBlockName = newPOCName;
			pbii.SerializedParameters = newPOC.SerializeParameters();
			newPOC.TemplateID = pbii.UID;
		}

		//------------------------------
		public void RemovePO(ParameterizedBlockInstanceInfo inPOPBII)
		{
			// Removes every mapping to this output from all descriptors before removing its entry,
			// so no mapping is left pointing at it.
			foreach (SensorBase sb in Sensors)
			{
				foreach (CDPDescription cd in sb.OwnedCDPDs)
				{
					foreach (OutputMapping om in cd.OutputMappings.ToArray())   // remove usage in CDs
					{
						if (om.POTemplateID == inPOPBII.UID)
						{
							cd.OutputMappings.Remove(om);
						}
					}
				}
			}
			POPBIIs.Remove(inPOPBII);
		}

		//------------------------------
		public void RemoveChannelOutputMapping(int inPOPBIID, string inChanName)
		{
			// Removes only the first matching mapping and returns. inChanName only has to be
			// contained in the descriptor's ChanName.
			foreach (SensorBase sb in Sensors)
			{
				foreach (CDPDescription cd in sb.OwnedCDPDs)
				{
					foreach (OutputMapping om in cd.OutputMappings.ToArray())   // remove usage in CDs PxchanName is a fragment of cd channame
					{																		// need to ensure cd.ChanName contains PxChanName
						if (om.POTemplateID == inPOPBIID && cd.ChanName.Contains(inChanName))
						{
							cd.OutputMappings.Remove(om);
							return;
						}
					}
				}
			}
		}

		//------------------------------
		public void ClearAllOutputMappings()
		{
			// Mappings are cleared before the PO and POC lists are emptied, so no descriptor keeps
			// pointing at a removed entry.
			foreach (SensorBase sb in Sensors)
			{
				foreach (CDPDescription cd in sb.OwnedCDPDs)
				{
					cd.OutputMappings.Clear();
				}
			}
			POCPBIIs.Clear();
			POPBIIs.Clear();
		}

		//------------------------------
		static public StringList GetPOCNames()
		{
			// These are the only names ChangePOCType turns into a container.
			StringList sl = new StringList();
			sl.Add((typeof(ScrollingPOC)).Name);
			sl.Add((typeof(SubjectCurvePOC)).Name);
			sl.Add((typeof(SubjectPOC)).Name);
			return sl;
		}

		//------------------------------
		public ParameterizedBlockInstanceInfo GetPOCPBIIForPOC(PipelineOutputContainerBase inPOC)
		{
			// Found through the container's TemplateID, which holds its entry's UID once linked.
			return POCPBIIs.FindGivenID(inPOC.TemplateID);
		}

		//------------------------------
		public ParameterizedBlockInstanceInfo GetPOPBIIForPO(PipelineOutputBase inPO)
		{
			// Found through the output's TemplateID, which holds its entry's UID once linked.
			return POPBIIs.FindGivenID(inPO.TemplateID);
		}
	}		// end class PipelineConfigurationCollection

} // end namespace

/*
 * Sets up a sensor's channels and frame layout from its configuration, and sets per-channel gain,
 * offset and two mode bit masks. ConfigSensor reads sample rates, sizes and counts from
 * myConfig.Attributes and appends one Trigno.Channel per signal to Chans, group by group. It then
 * walks Chans in that same order and appends a ByteBoundary to mBoundary for every sample slot in
 * a frame, packing samples back to back in bits. ConfigTrignoDigitalPins works on one channel at a
 * time: it picks gain and offset by the concrete SensorTrigno subclass and SensorSamplingMode, and
 * writes the sensor's bit into the caller's pin1 and pin2 masks. Both methods branch on runtime
 * type tests rather than on overrides, so adding a sensor type to these paths means adding a
 * branch in each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;
using System.Security.Policy;
using DF.Trigno;

namespace DF
{
    /// <summary>
    /// Base for the sensor subclasses tested in both methods below; marked serializable, so its
    /// fields such as IsBtGenSensor are part of its serialized state.
    /// </summary>
    [Serializable()]
    public class SensorTrigno : SensorBase
    {
        /// <summary>
        /// When true, ConfigTrignoDigitalPins first sets the channel gain from the GetGain overload
        /// that takes the three dio flags; any type-specific block that runs later overwrites that
        /// gain.
        /// </summary>
        public bool IsBtGenSensor = false;

        /// <summary>
        /// Sets chan's ExternalOffset and ExternalGain and writes this sensor's bit in pin1 and
        /// pin2 from SensorSamplingMode. The type checks are separate ifs, not else-ifs, so an
        /// instance matching more than one type runs every matching block in order and the last
        /// gain or offset written wins. pin1 and pin2 are passed by ref, so the caller's masks
        /// change in place, and every SetBit call passes sensorNum cast to byte as the bit
        /// argument. Modes a block has no case for leave both masks as they were.
        /// </summary>
        public void ConfigTrignoDigitalPins(InputBlockChannel chan, int sensorNum, ref UInt16 pin1, ref UInt16 pin2)
        {
            // Position of chan among the channels this sensor owns; every gain lookup below is
            // keyed by it together with SensorSamplingMode, and many blocks treat index 0 apart
            // from the rest.
            var chanIdx = OwnedCDPDs.FindIndexGivenChan(chan);
            // Default offset for every sensor type; only the AnalogAdapter, FSR and TriggerAdapter
            // blocks below replace it with their own GetOffset.
            chan.ExternalOffset = GetOffset(SensorSamplingMode, chanIdx);
            // This dio-flag gain is set before the type blocks, so any block that assigns gain for
            // this channel replaces it.
            if (IsBtGenSensor)
            {
                chan.ExternalGain = GetGain(SensorSamplingMode, chanIdx, dio_1, dio_2, dio_3);
            }
            
            // SensorTrignoDefault handles only its Emg and Analog SensorType values; any other
            // SensorType leaves gain and pins as set above.
            if (this is SensorTrignoDefault)
            {
                // Every path in this block calls the same GetGain with the Emg type, for index 0,
                // for indexes above 0 and for any mode, so an EMG-typed default sensor gets its
                // gain from here and never changes pin1 or pin2.
                if (((SensorTrignoDefault)this).SensorType == SensorTrignoDefault.SensorTypeDef.Emg)
                {
                    if (chanIdx == 0)
                    {
                        chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(SensorSamplingMode, chanIdx, (int)SensorTrignoDefault.SensorTypeDef.Emg);
                    }

                    if (SensorSamplingMode == 0)
                    {
                        if (chanIdx > 0)
                        {
                            chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(SensorSamplingMode, chanIdx, (int)SensorTrignoDefault.SensorTypeDef.Emg);
                        }
                    }
                    else
                    {
                        if (chanIdx > 0)
                        {
                            chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(SensorSamplingMode, chanIdx, (int)SensorTrignoDefault.SensorTypeDef.Emg);
                        }
                    }
                }

                // Index 0 gets its gain whatever the mode and touches no pins; indexes above 0
                // also write the mode bits, but only for modes 0 to 3.
                if (((SensorTrignoDefault)this).SensorType == SensorTrignoDefault.SensorTypeDef.Analog)
                {
                    if (chanIdx == 0)
                    {
                        chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(SensorSamplingMode, chanIdx, (int)SensorTrignoDefault.SensorTypeDef.Analog);
                    }
                    // Modes 0 to 3 map onto the two masks as bit pairs: pin1 carries the low bit
                    // of the mode and pin2 the high bit. For example, mode 2 clears the sensor's
                    // bit in pin1 and sets it in pin2, and mode 3 sets it in both.
                    switch (SensorSamplingMode)
                    {
                        case 0:
                        {
                            if (chanIdx > 0)
                            {
                                // Mode 0 clears the sensor's bit in both masks.
                                Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                                Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                                chan.ExternalGain = ((SensorTrignoDefault) this).GetGain(SensorSamplingMode, chanIdx,
                                    (int) SensorTrignoDefault.SensorTypeDef.Analog);
                            }

                            break;

                        }

                        // Mode 1 sets the bit in pin1 only.
                        case 1:
                        {
                            if (chanIdx > 0)
                            {
                                Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                                chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(SensorSamplingMode, chanIdx, (int)SensorTrignoDefault.SensorTypeDef.Analog);
                            }
                            break;
                        }
                        // Mode 2 sets the bit in pin2 only.
                        case 2:
                        {
                            if (chanIdx > 0)
                            {
                                Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                                Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                                chan.ExternalGain = ((SensorTrignoDefault)this).GetGain(SensorSamplingMode, chanIdx, (int)SensorTrignoDefault.SensorTypeDef.Analog);
                            }
                            break;
                        }
                        // Mode 3 sets the bit in both masks.
                        case 3: 
                        {
                            if (chanIdx > 0)
                            {
                                Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                                Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                                chan.ExternalGain   = ((SensorTrignoDefault)this).GetGain(SensorSamplingMode, chanIdx, (int)SensorTrignoDefault.SensorTypeDef.Analog);
                            }
                            break;
                        }
                    }
                }
            }

            // DR
            if (this is SensorTrignoDR)
            {
                // Only channel index 0 is configured for this type, using the same mode bit pairs
                // as above; other indexes keep whatever gain chan already had, and modes outside 0
                // to 3 change nothing.
                if (chanIdx == 0)
                {
                    switch (SensorSamplingMode)
                    {
                        case 0:
                        {
                            Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR) this).GetGain(SensorSamplingMode, chanIdx);
                            break;
                        }
                        case 1:
                        {
                            Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR) this).GetGain(SensorSamplingMode, chanIdx);
                            break;
                        }
                        case 2: 
                        {
                            Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR) this).GetGain(SensorSamplingMode, chanIdx);
                            break;
                        }
                        case 3: 
                        {
                            Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                            Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin2);
                            chan.ExternalGain = ((SensorTrignoDR) this).GetGain(SensorSamplingMode, chanIdx);
                            break;
                        }
                    }
                }

            }



            // ACC only
            if (this is SensorTrignoAcc)
                {
                    // Every channel index gets gain, and only pin1 is written: its bit is cleared
                    // for mode 0 and set for any other mode, including values above 3. pin2 is
                    // left unchanged.
                    if (SensorSamplingMode == 0)
                    {
                        chan.ExternalGain = ((SensorTrignoAcc) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                    }
                    else
                    {
                        chan.ExternalGain = ((SensorTrignoAcc) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                    }
                
            }

            // Spring contact
            if (this is SensorTrignoSpringContact)
            {
                // Only indexes above 0 are configured, so index 0 keeps its earlier gain; pin1's
                // bit follows mode != 0 as in the ACC block and pin2 is untouched.
                if (SensorSamplingMode == 0)
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSpringContact) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                    }
                }
                else
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSpringContact) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                    }
                }

            }

            // Snap lead
            if (this is SensorTrignoSnapLead)
            {
                // Same rule as the spring contact block: indexes above 0 only, and pin1 set for
                // any non-zero mode.
                if (SensorSamplingMode == 0)
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSnapLead) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                    }
                }
                else
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoSnapLead) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                    }
                }
            }

            // Mini
            if (this is SensorTrignoMiniHead)
            {
                // Same rule again: index 0 is skipped and pin1 follows mode != 0.
                if (SensorSamplingMode == 0)
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoMiniHead) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                    }
                }
                else
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoMiniHead) this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                    }
                }
			}

            // EKG
            if (this is SensorTrignoEKG)
            {
                // Index 0 gets gain without touching the masks; indexes above 0 get gain and
                // pin1's bit set for any non-zero mode.
                if (chanIdx == 0)
                    chan.ExternalGain = ((SensorTrignoEKG)this).GetGain(SensorSamplingMode, chanIdx);

                if (SensorSamplingMode == 0)
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoEKG)this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                    }
                }
                else
                {
                    if (chanIdx > 0)
                    {
                        chan.ExternalGain = ((SensorTrignoEKG)this).GetGain(SensorSamplingMode, chanIdx);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin1);
                    }
                }

            }

            // Load cell Analog/Analog and Analog/ACC
            if (this is SensorTrignoLoadCellAdapter)
            {
                // Handles modes 0 to 2 only; with mode 3 or any other value this block changes
                // neither the masks nor the gain.
                switch (SensorSamplingMode)
                {
                    case 0:
                    {
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoLoadCellAdapter) this).GetGain(SensorSamplingMode, chanIdx);
                        break;
                    }
                    case 1:
                    {
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoLoadCellAdapter) this).GetGain(SensorSamplingMode, chanIdx);
                        break;
                    }
                    case 2:
                    {
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoLoadCellAdapter) this).GetGain(SensorSamplingMode, chanIdx);
                        break;
                    }
                    
                }
            }

            // Dummy sensor
            if (this is SensorTrignoDummy)
            {
                // Pin bits follow the same mode pairs, but gain is assigned after the switch, so
                // it is set for any mode, including ones that leave the masks unchanged.
                switch (SensorSamplingMode)
                {
                    case 0:
                    {
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        break;
                    }
                    case 1:
                    {
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        break;
                    }
                    case 2:
                    {
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin2);
                        break;
                    }
                    case 3:
                    {
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin2);
                        break;
                    }
                }
                // Runs for every mode, including values the switch has no case for.
                chan.ExternalGain = ((SensorTrignoDummy) this).GetGain(SensorSamplingMode, chanIdx);
            }

            // Bluetooth dummy sensor
            if (this is SensorTrignoBtDummy)
            {
                // Same as the dummy block above: mode bit pairs for 0 to 3, then gain for any
                // mode.
                switch (SensorSamplingMode)
                {
                    case 0:
                    {
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        break;
                    }
                    case 1:
                    {
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        break;
                    }
                    case 2:
                    {
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin2);
                        break;
                    }
                    case 3:
                    {
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin2);
                        break;
                    }
                }
                chan.ExternalGain = ((SensorTrignoBtDummy) this).GetGain(SensorSamplingMode, chanIdx);
            }

            // Evrelix Goniometer adapter
            if (this is SensorTrignoGoniometerAdapter)
            {
                // Like the load cell block, only modes 0 to 2 write the masks and the gain.
                switch (SensorSamplingMode)
                {
                    case 0:
                    {
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoGoniometerAdapter) this).GetGain(SensorSamplingMode, chanIdx);
                        break;
                    }
                    case 1:
                    {
                        Utilities.Utilities.SetBit(true, (byte) sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoGoniometerAdapter) this).GetGain(SensorSamplingMode, chanIdx);
                        break;
                    }
                    case 2:
                    {
                        Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                        Utilities.Utilities.SetBit(true, (byte)sensorNum, ref pin2);
                        chan.ExternalGain = ((SensorTrignoGoniometerAdapter)this).GetGain(SensorSamplingMode, chanIdx);
                        break;
                    }
                }
            }

            // Analog Adapter
            if (this is SensorTrignoAnalogAdapter)
            {
                {
                    // The mode is not used for the masks here: the sensor's bit is cleared in
                    // both. Gain and offset both come from this subtype, replacing the default
                    // offset set at the start.
                    Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                    Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                    chan.ExternalGain = ((SensorTrignoAnalogAdapter) this).GetGain(SensorSamplingMode, chanIdx);
                    chan.ExternalOffset = ((SensorTrignoAnalogAdapter) this).GetOffset(SensorSamplingMode, chanIdx);
                }
            }

            // Evrelix FSR adapter
            if (this is SensorTrignoFSR)
            {
                {
                    // Same handling as the analog adapter: both bits cleared whatever the mode,
                    // then gain and offset from this subtype.
                    Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin1);
                    Utilities.Utilities.SetBit(false, (byte) sensorNum, ref pin2);
                    chan.ExternalGain = ((SensorTrignoFSR) this).GetGain(SensorSamplingMode, chanIdx);
                    chan.ExternalOffset = ((SensorTrignoFSR) this).GetOffset(SensorSamplingMode, chanIdx);
                }
            }

            // Evrelix Trigger Module
            if (this is SensorTrignoTriggerAdapter)
            {
                {
                    // Same handling again: bits cleared in both masks, and this subtype's gain and
                    // offset replace the earlier values.
                    Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin1);
                    Utilities.Utilities.SetBit(false, (byte)sensorNum, ref pin2);
                    chan.ExternalGain = ((SensorTrignoTriggerAdapter)this).GetGain(SensorSamplingMode, chanIdx);
                    chan.ExternalOffset = ((SensorTrignoTriggerAdapter)this).GetOffset(SensorSamplingMode, chanIdx);
                }
            }

            // 9-Axis IMU
            if (this is SensorTrignoIMU)
            {
                {
                    // Gain only; the masks and the default offset stay as they were.
                    chan.ExternalGain = ((SensorTrignoIMU)this).GetGain(SensorSamplingMode, chanIdx);
                }
            }


        }

        /// <summary>
        /// Rebuilds Chans and mBoundary from myConfig and returns the number of channels created.
        /// Groups are appended in a fixed order (primary, the _1 to _3 groups, then the _4 to _7
        /// groups), and each group is added only when its sample rate attribute is above 0. The
        /// boundary walk in the second half relies on that order and on each channel's SampleSize
        /// and SamplesPerFrame, so changing how channels are created changes the frame layout.
        /// </summary>
        public virtual int ConfigSensor()
        {
			// New lists mean that a repeated call replaces the previous channels and layout rather
			// than adding to them.
			Chans = new List<Trigno.Channel>();
            mBoundary = new List<ByteBoundary>();

            bool bHasEmg = false;
            bool bHasSkinResistance = false;

            bool bHasRMSEnabled = false;
            // Axis letters indexed 0 to 3; the ACC, gyro and magnetometer loops use only 1 to 3,
            // and "W" appears only in orientation names.
            String[] accr = { "W", "X", "Y", "Z" };
            // Analog suffixes: A names the primary channel, and B to D name the fourth-group
            // analog channels.
            String[] analogues = {"A", "B", "C", "D" };

            // These substring tests are case-sensitive, so "EMG", "skin" and "RMS" must appear in
            // modeDescription with exactly that casing.
            if (myConfig.modeDescription.Contains("EMG"))
                bHasEmg = true;

            if (myConfig.modeDescription.Contains("skin"))
                bHasSkinResistance = true;

            if (myConfig.modeDescription.Contains("RMS"))
                bHasRMSEnabled = true;

            // Passed into every primary and secondary channel constructor below.
            sensorType = (Byte)GetTrignoSensorType(this);

            // These adapter types never get EMG names or ranges, even when modeDescription
            // contains EMG.
            if (this is SensorTrignoTriggerAdapter || this is SensorTrignoAnalogAdapter || this is SensorTrignoFSR ||
                this is SensorTrignoLoadCellAdapter)
                bHasEmg = false;




            // Running number shared by all groups, so each channel's chanIndex equals its position
            // in Chans.
            int channelIndex = 0;
            // Primary signals.
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate] > 0)
            {
                // One channel per multiplexed signal; when Num_Mux_Signals is 0, nothing is added
                // even though the rate is positive.
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals]; i++)
                {
                    // ACC (rigid ACC, ACC adapter), EKG, EMG (Apex), ANALOG (general Analog and Gonio) are all in the first slot
                    Trigno.Channel chn;
                    // The listed types get a legacy analog channel built with SensorSamplingMode;
                    // every other type, such as the Avanti, Quattro, Galileo or IMU classes, gets
                    // an EMG channel instead.
                    if (this is SensorTrignoAcc || this is SensorTrignoSpringContact || this is SensorTrignoSnapLead ||
                        this is SensorTrignoFSR || this is SensorTrignoEKG || this is SensorTrignoEmg ||
                        this is SensorTrignoLoadCellAdapter || this is SensorTrignoGoniometerAdapter ||
                        this is SensorTrignoMiniHead || this is SensorTrignoAnalogAdapter || this is SensorTrignoDR ||
                        this is SensorTrignoTriggerAdapter)
                        chn = new ChannelTrignoLegacyAnalog(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate],
                            ChannelTrignoLegacyAnalog.OpType.None, SensorSamplingMode, sensorType);
                    else
                    {
                        // In place of the sampling mode, this constructor gets 3 when dio_2 is set
                        // and 0 otherwise, plus the RMS flag from modeDescription.
                        chn = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate], 
                            channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, bHasRMSEnabled);
                    }

                    // EMG channels use limits of ±5.5e-3 V, FSR 0 to 100, and any other analog ±5
                    // V; the Galileo class uses the "dEMG" prefix in every group.
                    if (bHasEmg)
                    {
                        chn.Name = this is SensorTrignoGalileo ? "dEMG" : "EMG";
                        chn.Type = ChannelTypes.EMG;
                        chn.Unit = "V";
                        chn.MinValue = -5.5e-3;
                        chn.MaxValue = 5.5e-3;
                    }
                    else if (this is SensorTrignoFSR)
                    {
                        chn.Name = "Analog.A";
                        chn.Type = ChannelTypes.ANALOG;
                        chn.Unit = "V";
                        chn.MinValue = 0;
                        chn.MaxValue = 100;
                    }
                    else // Not EMG: analog of some sort.
                    {
                        chn.Name = "Analog.A";
                        chn.Type = ChannelTypes.ANALOG;
                        chn.Unit = "V";
                        chn.MinValue = -5;
                        chn.MaxValue = 5;
                    }

                    // Post-increment, so the first channel is 0 and each later group continues
                    // from the count so far.
                    chn.chanIndex = channelIndex++;
                    Chans.Add(chn);
                }
            }

            // Secondary signals (EMG-specific).
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_1] > 0)
            {
                // Secondary groups are built as channelTrignoEMG for every sensor type; only the
                // name, type and limits differ between EMG and analog.
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_1]; i++)
                {
                    channelTrignoEMG chn = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_1], 
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_1],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_1],
                                                                channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, bHasRMSEnabled);
                    if (bHasEmg)
                    {
                        chn.Name = this is SensorTrignoGalileo ? "dEMG.B" : "EMG.B";
                        chn.Type = ChannelTypes.EMG;
                        chn.MinValue = -5.5e-3;
                        chn.MaxValue = 5.5e-3;
                    }
                    else
                    {
                        chn.Name = "Analog.B";
                        chn.Type = ChannelTypes.ANALOG;
                        chn.MinValue = -5;
                        chn.MaxValue = 5;
                    }

                    chn.Unit = "V";
                    // With "skin" in modeDescription, B-group channels are renamed, made inactive
                    // and hidden. This runs after the EMG or analog naming, so it overrides it.
                    if (bHasSkinResistance)
                    {
                        chn.Active = false;
                        chn.Name = "Impedence";
                        chn.HideFromUser = true;
                    }

                    // For SensorTrignoAvanti in modes 30 to 39 inclusive, the channel is still
                    // created and numbered but made inactive and hidden, so later chanIndex values
                    // do not shift.
                    if (SensorSamplingMode > 29 && SensorSamplingMode < 40 && this is SensorTrignoAvanti)
                    {
                        chn.Active = false;
                        chn.HideFromUser = true;
                    }

                    chn.chanIndex = channelIndex++;
                    // Each B-group channel sets the first channel in Chans to the ".A" name, so
                    // when a B group is present the primary reads "EMG.A" or "dEMG.A" instead of
                    // "EMG" or "Analog.A".
                    Chans[0].Name = this is SensorTrignoGalileo ? "dEMG.A" : "EMG.A";
                    Chans.Add(chn);
                }
            }
            // Secondary signals (EMG-specific).
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_2] > 0)
            {
                // The C group reads the _2 attributes; it is built like the B group but without
                // the skin-resistance handling or the rename of Chans[0].
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_2]; i++)
                {
                    channelTrignoEMG chn = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_2], 
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_2],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_2],
                                                                channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, bHasRMSEnabled);
                    if (bHasEmg)
                    {
                        chn.Name = this is SensorTrignoGalileo ? "dEMG.C" : "EMG.C";
                        chn.Type = ChannelTypes.EMG;
                        chn.MinValue = -5.5e-3;
                        chn.MaxValue = 5.5e-3;
                    }
                    else
                    {
                        chn.Name = "Analog.C";
                        chn.Type = ChannelTypes.ANALOG;
                        chn.MinValue = -5;
                        chn.MaxValue = 5;
                    }

                    chn.Unit = "V";
                    // Same mode 30 to 39 hiding for Avanti as in the B group.
                    if (SensorSamplingMode > 29 && SensorSamplingMode < 40 && this is SensorTrignoAvanti)
                    {
                        chn.Active = false;
                        chn.HideFromUser = true;
                    }

                    chn.chanIndex = channelIndex++;
                    Chans.Add(chn);
                }
            }
            // Secondary signals (EMG-specific).
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_3] > 0)
            {
                // The D group reads the _3 attributes and otherwise matches the C group.
                for (int i = 0; i < myConfig.Attributes[AvantiConfig.RfDictionary.Num_Mux_Signals_3]; i++)
                {
                    channelTrignoEMG chn = new channelTrignoEMG(myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_3], 
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_3],
                                                                myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate_3],
                                                                channelTrignoEMG.OpType.None, dio_2 ? 3 : 0, sensorType, bHasRMSEnabled);
                    if (bHasEmg)
                    {
                        chn.Name = this is SensorTrignoGalileo ? "dEMG.D" : "EMG.D";
                        chn.Type = ChannelTypes.EMG;
                        chn.MinValue = -5.5e-3;
                        chn.MaxValue = 5.5e-3;
                    }
                    else
                    {
                        chn.Name = "Analog.D";
                        chn.Type = ChannelTypes.ANALOG;
                        chn.MinValue = -5;
                        chn.MaxValue = 5;
                    }

                    chn.Unit = "V";
                    if (SensorSamplingMode > 29 && SensorSamplingMode < 40 && this is SensorTrignoAvanti)
                    {
                        chn.Active = false;
                        chn.HideFromUser = true;
                    }

                    chn.chanIndex = channelIndex++;
                    Chans.Add(chn);
                }
            }


            // Fourth signal channel?
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4] > 0)
            {
                // Avanti high speed, Quattro high speed, or Galileo

                if (((this is SensorTrignoAvanti && SensorSamplingMode > 7) ||
                     (this is SensorTrignoQuattro && SensorSamplingMode > 7) ||
                     (this is SensorTrignoGalileo && SensorSamplingMode > 7))
                     || this is SensorTrignoIMU)
                {
                    // Avanti, Quattro and Galileo above mode 7, and every IMU, read the fourth
                    // group as three ImAcc axes. After that, FSR, the analog or goniometer
                    // adapters, and every other type take the branches below in turn, and each
                    // branch adds exactly three channels.
                    for (int i = 0; i < 3; i++)
                    {
                        ChannelTrignoImAcc chn = new ChannelTrignoImAcc(
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Range_4]);

                        // accr[i + 1] skips "W", so the axes are named X, Y and Z.
                        chn.Name = "ACC." + accr[i + 1];
                        chn.Type = ChannelTypes.ACC;
                        chn.Unit = "g";
                        var range = myConfig.Attributes[AvantiConfig.RfDictionary.Range_4];
                        // The display range is the configured Range_4 widened by half on each
                        // side: a range of 16 gives -24 to 24.
                        chn.MinValue = -1 * range * 1.5;
                        chn.MaxValue = range * 1.5;
                        chn.chanIndex = channelIndex++;
                        Chans.Add(chn);
                    }
                }

                // FSR
                else if (this is SensorTrignoFSR)
                {
                    // FSR adds three more analog channels with 0 to 100 limits. They take the
                    // per-axis sample size from the fourth group but Op_Update_Rate from the
                    // primary group.
                    for (int i = 0; i < 3; i++)
                    {
                        var chn = new ChannelTrignoLegacyAnalogFSR(
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate],
                            ChannelTrignoLegacyAnalogFSR.OpType.None, SensorSamplingMode, sensorType);

                        // analogues[i + 1] gives B, C and D, following the primary "Analog.A".
                        chn.Name = "Analog." + analogues[i+1];
                        chn.Type = ChannelTypes.ANALOG;
                        chn.Unit = "V";
                        chn.MinValue = 0;
                        chn.MaxValue = 100;
                        chn.chanIndex = channelIndex++;
                        Chans.Add(chn);
                    }

                }
                
                else if (this is SensorTrignoAnalogAdapter || this is SensorTrignoGoniometerAdapter)
                {
                    // Same construction as the FSR branch, but with ±5 V limits.
                    for (int i = 0; i < 3; i++)
                    {
                        var chn = new ChannelTrignoLegacyAnalogFSR(
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Op_Update_Rate],
                            ChannelTrignoLegacyAnalogFSR.OpType.None, SensorSamplingMode, sensorType);

                        chn.Name = "Analog." + analogues[i + 1];
                        chn.Type = ChannelTypes.ANALOG;
                        chn.Unit = "V";
                        chn.MinValue = -5;
                        chn.MaxValue = 5;
                        chn.chanIndex = channelIndex++;
                        Chans.Add(chn);
                    }
                }
                
                    else
                    {
                        // Everything else?
                        for (int i = 0; i < 3; i++)
                        {
                            // These are built as ChannelTrignoLegacyAcc. The boundary walk lays
                            // them out through the interleaved ACC path for SensorTrignoAvanti and
                            // through the per-channel legacy path for every other type.
                            var chn = new ChannelTrignoLegacyAcc(
                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_4],
                                myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_4],
                                myConfig.Attributes[AvantiConfig.RfDictionary.Range_4]);

                            chn.Name = "ACC." + accr[i + 1];
                            chn.Type = ChannelTypes.ACC;
                            chn.Unit = "g";
                            var range = myConfig.Attributes[AvantiConfig.RfDictionary.Range_4];
                            chn.MinValue = -1 * range * 1.5;
                            chn.MaxValue = range * 1.5;
                            chn.chanIndex = channelIndex++;
                            Chans.Add(chn);
                        }
                    }
                }



			// Fifth signal channel? Avanti normal mode or gyro, else ACC with different range
			if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5] > 0)
            {
                // Avanti at mode 7 or lower gets ChannelTrignoImGyroUnsigned; every other case,
                // including Avanti above mode 7, gets ChannelTrignoImGyro. Both widen Range_5 by
                // half, so 2000 gives -3000 to 3000.
                if (this is SensorTrignoAvanti && SensorSamplingMode <= 7)
                {
                    // Avanti normal mode.
                    for (int i = 0; i < 3; i++)
                    {
                        var chn = new ChannelTrignoImGyroUnsigned(
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Range_5]);

                        chn.Name = "GYRO." + accr[i + 1];
                        chn.Type = ChannelTypes.GYRO;
                        chn.Unit = "°/s";
                        var range = myConfig.Attributes[AvantiConfig.RfDictionary.Range_5];
                        chn.MinValue = -1 * range * 1.5;
                        chn.MaxValue = range * 1.5;
                        chn.chanIndex = channelIndex++;
                        Chans.Add(chn);
                    }
                }
                else
                {
                    // Not Avanti normal mode.
                    for (int i = 0; i < 3; i++)
                    {
                        var chn = new ChannelTrignoImGyro(
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_5],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_5],
                            myConfig.Attributes[AvantiConfig.RfDictionary.Range_5]);

                        chn.Name = "GYRO." + accr[i + 1];
                        chn.Type = ChannelTypes.GYRO;
                        chn.Unit = "°/s";
                        var range = myConfig.Attributes[AvantiConfig.RfDictionary.Range_5];
                        chn.MinValue = -1 * range * 1.5;
                        chn.MaxValue = range * 1.5;
                        chn.chanIndex = channelIndex++;
                        Chans.Add(chn);
                    }
                }
            }



			// Sixth signal channel?
			if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_6] > 0)
            {
                // Three magnetometer axes with no range argument; their display limits are a fixed
                // ±2000 uT rather than a configured range.
                for (int i = 0; i < 3; i++)
                {
                    ChannelTrignoImMagnetometer chn = new ChannelTrignoImMagnetometer(
                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_6],
                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Size_Per_Axis_6]);

                    chn.Name = "MAG." + accr[i + 1];
                    chn.Type = ChannelTypes.MAG;
                    chn.Unit = "uT";

                    chn.MinValue = -2000;
                    chn.MaxValue = 2000;


                    chn.chanIndex = channelIndex++;
                    Chans.Add(chn);
                }
            }

            // Seventh signal channel?
            if (myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7] > 0)
            {
                // Four orientation elements followed by one accuracy channel, so this group adds
                // five channels; each element's size comes from Element_Size_7.
                for (int i = 0; i < 4; i++)
                {
                    ChannelTrignoImOf chn = new ChannelTrignoImOf(
                        myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7],
                        myConfig.Attributes[AvantiConfig.RfDictionary.Element_Size_7],
                        "Q");

                    // With PryEnabled, the first three elements become Pitch, Roll and Yaw in
                    // degrees with ±180 limits. The fourth is kept so the numbering holds, but it
                    // is inactive and hidden.
                    if (PryEnabled)
                    {
                        // Force Pitch, Roll, Yaw calcs regardless of OF axis settings
                        chn.MinValue = -180;
                        chn.MaxValue = 180;
                        chn.Type = ChannelTypes.ORIENTATION;
                        chn.Unit = "°";
                        switch (i)
                        {
                            case 0:
                                chn.Name = "Pitch";
                                break;
                            case 1:
                                chn.Name = "Roll";
                                break;
                            case 2:
                                chn.Name = "Yaw";
                                break;
                            case 3:
                                // accr[3] is "Z", so the hidden fourth element is named ORIENT.Z.
                                chn.Name = "ORIENT." + accr[i];
                                chn.Active = false;
                                chn.HideFromUser = true;
                                break;
                        }
                    }
                    else
                    {
                        // Without PryEnabled, the four elements are ORIENT.W to ORIENT.Z with unit
                        // Q and ±2 limits.
                        chn.MinValue = -2.0;
                        chn.MaxValue = 2.0;
                        chn.Name = "ORIENT." + accr[i];
                        chn.Type = ChannelTypes.ORIENTATION;
                        chn.Unit = "Q";
                    }

                    chn.chanIndex = channelIndex++;
                    Chans.Add(chn);
                }

                // Orientation accuracy element (there's no W in the accuracy metric).
                ChannelTrignoImOfAccuracy chn2 = new ChannelTrignoImOfAccuracy(
                    myConfig.Attributes[AvantiConfig.RfDictionary.Sample_Rate_7],
                    myConfig.Attributes[AvantiConfig.RfDictionary.Element_Size_7]/2,
                    "Qa");

                // The accuracy channel is built with half of Element_Size_7. It comes directly
                // after the four elements, so its chanIndex is the first orientation index plus 4,
                // the same target the boundary walk gives the accuracy slot.
                chn2.Name = "ORIENTATION ACCURACY";
                chn2.Type = ChannelTypes.ACCURACY;
                chn2.Unit = "Qa";
                chn2.MinValue = -5.0;
                chn2.MaxValue = 5.0;
                // Always inactive and hidden, but still counted in Chans and in the returned
                // count.
                chn2.Active = false;
                chn2.HideFromUser = true;
                chn2.chanIndex = channelIndex++;
                Chans.Add(chn2);
            }

 
            int currentBit = 0; // EMG 8bit/16bit unit tracking
            int chanIndex = 0; // Channel index number for protocol
            int accIndex = 0; // Accelerometer channel index number for protocol
            int accIndexFirst = -1; // Location of the first accelerometer channel in protocol
            int gyroIndex = 0; // Gyro channel index number for protocol
            int gyroIndexFirst = -1; // Location of the first Gyro channel in protocol
            int orientChanelSubIndex = 0;   // Index within the sub-unit within the whole.
            int orientIndexFirst = -1; // Location of the firt Orientation channel in protocol.
            // currentBit is never reset inside the walk, so every sample starts at the bit where
            // the previous one ended, across all channels.
            int firstByte, lastByte, leftBit, rightBit;
            

            // Each channel is tested against several independent ifs, and chanIndex advances once
            // per channel at the end, so it equals the chanIndex given at creation.
            foreach (Trigno.Channel chan in Chans)
            {
                // One boundary per sample slot, aimed at this channel. Trace: at currentBit 20
                // with SampleSize 16, firstByte is 2 and leftBit 4; currentBit becomes 36, so
                // lastByte is 4 and rightBit 3. The sample spans bytes 2 to 4, from bit 4 of the
                // first byte to bit 3 of the last.
                if (chan is channelTrignoEMG || chan is ChannelTrignoLegacyAnalog)
                {
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // Boundaries
                        firstByte = currentBit / 8;
                        leftBit = currentBit % 8;
                        currentBit += chan.SampleSize;
                        lastByte = (currentBit - 1) / 8;
                        rightBit = (currentBit - 1) % 8;

                        // With "RMS" in modeDescription, the boundary uses QuadraticMean size and
                        // ArithmeticMean offset; otherwise it uses the EMG native size and offset.
                        if (bHasRMSEnabled)
                            mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean, chanIndex));
                        else
                            mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.EMG, NativeOffset.EMG, chanIndex));
                    }
                }

                // Assign ACC channels. Matches Evrelix ACC type.
                if (chan is ChannelTrignoImAcc || (this is SensorTrignoAvanti && chan is ChannelTrignoLegacyAcc))
                {
                    // Check if this is the first accelerometer channel in the protocol.
                    if (accIndexFirst == -1)
                        accIndexFirst = chanIndex;

                    // ImAcc channels, and legacy ACC channels on Avanti, share one counter.
                    // accIndex runs across all their samples and is taken modulo 3 from the first
                    // ACC chanIndex, so boundaries cycle through the three axes. With the first
                    // ACC at index 1 and two samples per frame, the six boundaries target 1, 2, 3,
                    // 1, 2, 3, not 1, 1, 2, 2, 3, 3.
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // Boundaries
                        // First channel.
                        firstByte = currentBit / 8;
                        leftBit = currentBit % 8;
                        currentBit += chan.SampleSize;
                        lastByte = (currentBit - 1) / 8;
                        rightBit = (currentBit - 1) % 8;
                        // Same bit arithmetic as the EMG slots, with an ArithmeticMean offset.
                        mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, (accIndex %3) + accIndexFirst));
                        accIndex++;

                    }
                }

			//Legacy ACC
                if (chan is ChannelTrignoLegacyAcc && !(this is SensorTrignoAvanti) || chan is ChannelTrignoLegacyAnalogFSR)
                {
                    // By operator precedence this condition reads as (legacy ACC and not Avanti)
                    // or LegacyAnalogFSR. These channels are laid out one at a time, and every
                    // sample targets the channel itself.
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // Boundaries
                        // First channel.
                        firstByte = currentBit / 8;
                        leftBit = currentBit % 8;
                        currentBit += chan.SampleSize;
                        lastByte = (currentBit - 1) / 8;
                        rightBit = (currentBit - 1) % 8;
                        mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, chanIndex));
                    }
                }
                // Similar process for Gyro.
                if (chan is ChannelTrignoImGyro || chan is ChannelTrignoImGyroUnsigned)
                {
                    // Check if this is the first gyro channel in the protocol.
                    if (gyroIndexFirst == -1)
                        gyroIndexFirst = chanIndex;

                    // Gyro samples cycle modulo 3 from the first gyro chanIndex, exactly like the
                    // ACC slots above, with their own counter.
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // Boundaries
                        // First channel.
                        firstByte = currentBit / 8;
                        leftBit = currentBit % 8;
                        currentBit += chan.SampleSize;
                        lastByte = (currentBit - 1) / 8;
                        rightBit = (currentBit - 1) % 8;
                        mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, (gyroIndex % 3) + gyroIndexFirst));
                        gyroIndex++;

                    }
                }
                if (chan is ChannelTrignoImMagnetometer)
                {
                    // Magnetometer samples are laid out per channel without interleaving, each
                    // targeting its own chanIndex.
                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // Boundaries
                        // First channel.
                        firstByte = currentBit / 8;
                        leftBit = currentBit % 8;
                        currentBit += chan.SampleSize;
                        lastByte = (currentBit - 1) / 8;
                        rightBit = (currentBit - 1) % 8;
                        mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.EMG, NativeOffset.ArithmeticMean, chanIndex));
                    }
                }

                // Similar process for Orientation; all four elements are laid out with the first Of channel.
                if (chan is ChannelTrignoImOf && orientIndexFirst == -1)
                {
                    // Only the first ChannelTrignoImOf channel gets here, because orientIndexFirst
                    // is set on entry. It lays out all four elements for every sample, so the
                    // remaining ChannelTrignoImOf channels add no boundaries here and do not move
                    // currentBit.
                    orientIndexFirst = chanIndex;

                    for (int i = 0; i < chan.SamplesPerFrame; i++)
                    {
                        // The sub-index restarts for each sample, so each sample's four elements
                        // target the first orientation index plus 0 to 3.
                        orientChanelSubIndex = 0;

                        for (int j = 0; j < 4; j++)
                        {
                            firstByte = currentBit / 8;
                            leftBit = currentBit % 8;
                            currentBit += chan.SampleSize;
                            lastByte = (currentBit - 1) / 8;
                            rightBit = (currentBit - 1) % 8;
                            mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean,
                                orientChanelSubIndex + orientIndexFirst));

                            orientChanelSubIndex++;
                        }

                        // Accuracy metric.
                        firstByte = currentBit / 8;
                        // The accuracy slot advances a fixed 16 bits whatever SampleSize is, and
                        // targets the first orientation index plus 4, the accuracy channel
                        // appended right after the four elements.
                        leftBit = currentBit % 8;
                        currentBit += 16;
                        lastByte = (currentBit - 1) / 8;
                        rightBit = (currentBit - 1) % 8;
                        mBoundary.Add(new ByteBoundary(firstByte, leftBit, lastByte, rightBit, chan.SampleSize, NativeSize.QuadraticMean, NativeOffset.ArithmeticMean,
                                orientChanelSubIndex + orientIndexFirst));
                    }
                }
              
                // Advances for every channel, including ones that matched no branch, so the
                // indexes stay aligned with Chans.
                chanIndex++;
            }      

            // Counts every channel created, including inactive and hidden ones.
            return Chans.Count;
        }
    }
}

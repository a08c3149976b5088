/*
 * Static helpers that drive a base unit through a BaseComms passed by reference: pairing one
 * sensor, reading and writing the data-gathering configuration, checking that sensors report,
 * measuring dropped-frame ratios and idling for a set time. The streaming methods share one
 * pattern: open, start without triggers, read frames in a loop until a condition or time limit,
 * then stop, flush and close. Bit helpers read and set flags in single bytes and 16-bit words, and
 * two conversions map an int to and from the first four bytes of a Guid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace DF.Trigno
{
    public class TrignoUtils
    {
        /// <summary>
        /// Bit numbers here are 1-based, so 1 tests 0x01 and 8 tests 0x80, unlike the UInt16
        /// overload below, which is 0-based.
        /// </summary>
        public static bool GetBit(byte b, int bitNumber)
        {
            return (b & (1 << (bitNumber - 1))) != 0;
        }
        /// <summary>
        /// Gets the bit value at a given offset of the 2-byte value.
        /// </summary>
        /// <param name="bits">2-byte value.</param>
        /// <param name="offset">location of the bit in the value.</param>
        /// <returns>True if it is set, false if not.</returns>
        public static bool GetBit(UInt16 bits, int offset)
        {
            byte[] temp = new byte[2];
            temp[0] = (byte)bits;
            temp[1] = (byte)(bits >> 8);
            BitArray ba = new BitArray(new byte[] { temp[0], temp[1] });
            return ba[offset];
        }

        /// <summary>
        /// Uses the same bit order as GetBit(UInt16, int) and rejoins the two bytes low byte first,
        /// e.g. SetBit(0x0001, 9, true) sets 0x0200 and returns 0x0201.
        /// </summary>
        public static UInt16 SetBit(UInt16 bits, int offset, bool bit)
        {
            byte[] temp = new byte[2];
            temp[0] = (byte)bits;
            temp[1] = (byte)(bits >> 8);
            BitArray ba = new BitArray(new byte[] { temp[0], temp[1] });
            ba.Set(offset, bit);
            byte[] result = new byte[2];
            ba.CopyTo(result, 0);
            return (UInt16)(result[0] + (result[1] << 8));
        }


        /// <summary>
        /// Opens comms, sends a pair request and expects frame type 161 first; any failure there
        /// closes comms and returns false. It then reads frames, ignoring other types and failed
        /// reads, until a 163 or 167 frame fills the outputs, closes comms and returns true.
        /// </summary>
        public static bool PairSensor(int sensor, out string fw, out int sid, out int sensorType, ref BaseComms trignoComms)
        {
            // Defaults left on failure: sid -1, an empty firmware string and type 31, the same
            // value (0x1F) a 163 frame reports.
            sid = -1;
            int sensorId = -1;
            sensorType = 31;
            fw = "";

            int cta;
            int ctb;
            byte[] data = new byte[128];
            trignoComms.Open();
            if (!trignoComms.PairRequest(sensor))
            {
                trignoComms.Close();
                return false;
            }
            if (!trignoComms.ReadFrame(out cta, out ctb, data))
            {
                trignoComms.Close();
                return false;
            }
            if (cta != 161)
            {
                trignoComms.Close();
                return false;
            }
            bool continueLoop = true;
            while (continueLoop)
            {
                if (trignoComms.ReadFrame(out cta, out ctb, data))
                {
                    if (cta == 163)
                    {
                        // The sensor ID is data[1..3] big-endian, e.g. 0x01, 0x02, 0x03 gives
                        // 0x010203; firmware is data[4] and data[5] as two-digit hex joined by a
                        // dash.
                        sensorId = data[1];
                        sensorId <<= 8;
                        sensorId += data[2];
                        sensorId <<= 8;
                        sensorId += data[3];
                        fw = String.Format("{0:x2}-{1:x2}", data[4], data[5]);
                        continueLoop = false;
                        trignoComms.Close();
                        sensorType = (int)(0x001F);
                        sid = sensorId;
                        return true;
                    }
                    else
                        if (cta == 167)
                        {
                            sensorId = data[1];
                            sensorId <<= 8;
                            sensorId += data[2];
                            sensorId <<= 8;
                            sensorId += data[3];
                            fw = String.Format("{0:x2}-{1:x2}", data[4], data[5]);
                            // Only a 167 frame carries the sensor type, taken from data[6].
                            sensorType = data[6];
                            continueLoop = false;
                            trignoComms.Close();
                            sid = sensorId;
                            return true;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// The settings fields are replaced through out arguments with newly allocated arrays and
        /// flags, while the two global flags go to locals and are dropped.
        /// </summary>
        public static bool GetDataGatheringConfigurationFromSettings(WSSettings settings, ref BaseComms trignoComms)
        {
            bool value2 = false;
            bool value3 = false;

            bool res = GetDataGatheringConfiguration(out settings.DGMDacSincCorrection,
                                                   out settings.DGMUsbDataOutputControl,
                                                   out settings.DGMSimulatedData,
                                                   out value2,
                                                   out value3,
                                                   out settings.DGMAnalogPowerOff,
                                                   out settings.DigitalOutput1,
                                                   out settings.DigitalOutput2,
                                                   out settings.SensorSampleMode,
                                                   ref trignoComms);
            return res;
        }


        /// <summary>
        /// Queries with command 210 into a 34-byte buffer and decodes two global bytes, then two
        /// bytes for each of 16 sensors. On failure the outputs keep their defaults: false, zero,
        /// and 16-element arrays.
        /// </summary>
        public static bool GetDataGatheringConfiguration(out bool baseDacSinc,
                                               out bool baseUsbDataOutput,
                                               out bool baseCollectedDataSelection,
                                               out bool globalHighPwrMode,
                                               out bool globalTransmittedDataSelect,
                                               out bool[] sensorAnalogPwr,
                                               out bool[] sensorDigitalOutput0,
                                               out bool[] sensorDigitalOutput1,
                                               out int[] sensorSamplingMode,
                                               ref BaseComms trignoComms)
        {
            int replylen;
            byte[] data = new byte[34];

            baseDacSinc = false;
            baseUsbDataOutput = false;
            baseCollectedDataSelection = false;
            globalHighPwrMode = false;
            globalTransmittedDataSelect = false;
            sensorAnalogPwr = new bool[16];
            sensorDigitalOutput0 = new bool[16];
            sensorDigitalOutput1 = new bool[16];
            sensorSamplingMode = new int[16];
            if (!trignoComms.SendCommandWithReply(210, 0, data, out replylen))
                return false;

            // GetBit(byte, n) is 1-based, so bits 3, 2, 1 here are masks 0x04, 0x02, 0x01.
            baseDacSinc = GetBit(data[0], 3);
            baseUsbDataOutput = GetBit(data[0], 2);
            baseCollectedDataSelection = GetBit(data[0], 1);
            globalHighPwrMode = GetBit(data[1], 2);
            globalTransmittedDataSelect = GetBit(data[1], 1);

            // Reads per-sensor flags and sampling mode from data[i*2+2] and data[i*2+3], where
            // the write side places sensor i.
            for (int i = 0; i < 16; i++)
            {
                int offset = (i * 2) + 2;
                // Analog power reads as on when 0x80 is clear. Example: bytes 0x83 and 0x10 give
                // power off, both digital outputs false, and sampling mode 0x310 (784), a 12-bit
                // value from the low nibble and the next byte.
                sensorAnalogPwr[i] = !GetBit(data[offset], 8);
                sensorDigitalOutput0[i] = GetBit(data[offset], 7);
                sensorDigitalOutput1[i] = GetBit(data[offset], 6);
                sensorSamplingMode[i] = ((data[offset] & 0x0F) << 8) | data[offset + 1];
            }
            return true;
        }


        /// <summary>
        /// Passes the set of configuration parameters to the base sensor.
        /// </summary>
        /// <returns>True if the configuration was sent, false if not.</returns>
   
        public static bool SetDataGatheringConfigurationFromSettings(WSSettings settings, 
                                  bool enableSensorInfo,
                                  ref BaseComms trignoComms)
        {


            // High-power mode is always sent as false, enableSensorInfo becomes the
            // transmitted-data select bit, and settings DigitalOutput1, 2 and 3 fill digital
            // outputs 0, 1 and 2.
            return SetDataGatheringConfiguration(settings.DGMDacSincCorrection,
                                                settings.DGMUsbDataOutputControl,
                                                settings.DGMSimulatedData,
                                                false,
                                                enableSensorInfo,
                                                settings.DGMAnalogPowerOff,
                                                settings.DigitalOutput1,
                                                settings.DigitalOutput2,
                                                settings.DigitalOutput3,
                                                settings.SensorSampleMode,
                                                ref trignoComms);
        }


        /// <summary>
        /// Sends command 210 and returns false without a reply, then allocates a buffer of the
        /// reply length, encodes the arguments in the layout GetDataGatheringConfiguration decodes,
        /// and sends it with command 188 and length 34.
        /// </summary>
        public static bool SetDataGatheringConfiguration(bool baseDacSinc,
                                                bool baseUsbDataOutput,
                                                bool baseCollectedDataSelection,
                                                bool globalHighPwrMode,
                                                bool globalTransmittedDataSelect,
                                                bool[] sensorAnalogPwr,
                                                bool[] sensorDigitalOutput0,
                                                bool[] sensorDigitalOutput1,
                                                bool[] sensorDigitalOutput2,
                                                int[] sensorSamplingMode,
                                                ref BaseComms trignoComms)
        {
            int replylen;
            byte[] data = new byte[34];
            if (!trignoComms.SendCommandWithReply(210, 0, data, out replylen))
            {
                return (false);
            }
            data = new byte[replylen];

            data[0] |= (baseDacSinc ? (byte)0x04 : (byte)0x00);
            data[0] |= (baseUsbDataOutput ? (byte)0x02 : (byte)0x00);
            data[0] |= (baseCollectedDataSelection ? (byte)0x01 : (byte)0x00);

            data[1] |= (globalHighPwrMode ? (byte)0x02 : (byte)0x00);
            data[1] |= (globalTransmittedDataSelect ? (byte)0x01 : (byte)0x00);

            // These three bits of byte 1 are set on every call, whatever the arguments.
            data[1] |= 0x04;
            data[1] |= 0x08;
            data[1] |= 0x10;

            for (int i = 0; i < 16; i++)
            {
                int offset = (i * 2) + 2;
                int soffset = offset + 1;

                // Arrays shorter than 16 are allowed; for sensors past their end no flag is set,
                // which the read side decodes as analog power on and outputs off.
                if (sensorAnalogPwr.Length > i && sensorAnalogPwr[i] == false)
                    data[offset] |= (byte)0x80;
                if (sensorDigitalOutput0.Length > i && sensorDigitalOutput0[i] == true)
                    data[offset] |= (byte)0x40;
                if (sensorDigitalOutput1.Length > i && sensorDigitalOutput1[i] == true)
                    data[offset] |= (byte)0x20;
                // 0x10 is set when the array covers this sensor and the element is true.
                if (sensorDigitalOutput2.Length > i && sensorDigitalOutput2[i] == true)
                    data[offset] |= (byte)0x10;

                // The mode is split into high bits OR'd into the flag byte and a low byte in the
                // next; e.g. 784 (0x310) gives 0x03 and 0x10. It must fit in 12 bits to
                // round-trip, since higher bits land on the flag bits.
                int samplingMode = 0;
                if (sensorSamplingMode.Length > i)
                    samplingMode = sensorSamplingMode[i];

                int from = samplingMode >> 8;
                int to = samplingMode & 0xFF;
                data[offset] |= (byte)from;
                data[soffset] = (byte)to;
            }

            if (!trignoComms.SendCommandWithReply(188, 34, data, out replylen))
                return (false);

            return true;
        }

        /// <summary>
        /// Streams for up to 5 seconds and returns true once sensors 0 through maxSensorNum
        /// inclusive have each sent a type-21 frame, the index being the low nibble of data[4].
        /// maxSensorNum must be below 16 to stay inside the flag array; a failed read ends the wait
        /// with false.
        /// </summary>
        public static bool CommunicateWithSensors(int maxSensorNum, ref BaseComms trignoComms)
        {
            bool res = false;
            bool[] sensorLinkFlags = new bool[16];

            for (int i = 0; i < 16; i++)
            {
                sensorLinkFlags[i] = false;
            }

            // Start up the comms
            if (trignoComms.Open())
            {
                trignoComms.StartWithNoTriggers();
            }

            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 5000) // wait up to 5 seconds to hear from all sensors
            {
                int cta, ctb;
                byte[] data = new byte[256];
                if (!trignoComms.ReadFrame(out cta, out ctb, data))
                {
                    trignoComms.Stop();
                    trignoComms.Close();
                    break;
                }
                if (cta == 21)
                {
                    int sensorIndex = data[4] & 0x0F;
                    sensorLinkFlags[sensorIndex] = true;
                }
                // Recomputed after every frame of any type; with maxSensorNum 2 it turns true once
                // indexes 0, 1 and 2 are all flagged.
                res = true;
                for (int i = 0; i <= maxSensorNum; i++)
                {
                    res &= sensorLinkFlags[i];
                }
                if (res == true)
                {
                    break;
                }
            }
            trignoComms.Stop();
            trignoComms.Flush();
            trignoComms.Close();
            return (res);
        }

        /// <summary>
        /// Streams for about 6 seconds; each type-7 frame carries a 16-bit mask from data[2] (high)
        /// and data[3] (low) whose bit i, least significant first, marks a drop for sensor i. Each
        /// ratio is counted drops over the number of type-7 frames, so with none every ratio is
        /// 0/0, NaN.
        /// </summary>
        public static void MeasureDroppedFrameCounts(ref float[] dfRatio, ref BaseComms trignoComms)
        {
            if (trignoComms.Open())
            {
                trignoComms.StartWithNoTriggers();
            }
            int counter = 0;
            int[] dfCounter = new int[dfRatio.Length];
            int[] firstCounter = new int[dfRatio.Length];
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.Elapsed.Seconds < 6)
            {
                int ctA;
                int ctB;
                byte[] data = new byte[256];
                if (!trignoComms.ReadFrame(out ctA, out ctB, data))
                {
                    trignoComms.Stop();
                    trignoComms.Close();
                    break;
                }
                if (ctA == 7)
                {
                    ushort droppedFrameBits = data[2];
                    droppedFrameBits <<= 8;
                    droppedFrameBits |= data[3];
                    counter++;
                    for (int i = 0; i < dfRatio.Length; i++)
                    {
                        if ((droppedFrameBits & 0x0001) != 0x0000)
                        {
                            // Example: a sensor flagged in 70 of 1000 frames has its first 50
                            // drops skipped, giving 20 / 1000 = 0.02.
                            if (firstCounter[i] < 50) // this was added b/c dropped frames in the first quarter of sec
                            {                         // are more common than later in the session. 
                                firstCounter[i]++;
                            }
                            else
                            {
                                dfCounter[i]++;
                            }
                        }
                        // Shifting moves the next sensor's bit into 0x0001; sensors past the
                        // sixteenth only ever see zero bits.
                        droppedFrameBits >>= 1;
                    }
                }
            }
            trignoComms.Stop();
            trignoComms.Flush();
            trignoComms.Close();
            for (int i = 0; i < dfRatio.Length; i++)
            {
                dfRatio[i] = (float)dfCounter[i] / (float)counter;
            }
        }

        // For temporarily communicating with the base unit, to make it
        // do what it needs to finish some other activity.
        public static void Wait(int ms, ref BaseComms trignoComms)
        {
            Stopwatch sw = null;
            if (trignoComms.Open())
            {
                trignoComms.StartWithNoTriggers();
            }
            sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                int cta;
                int ctb;
                byte[] data = new byte[256];
                if (!trignoComms.ReadFrame(out cta, out ctb, data))
                {
                    trignoComms.Stop();
                    trignoComms.Close();
                    break;
                }


            }
            trignoComms.Stop();
            trignoComms.Flush();
            trignoComms.Close();
        }

        // Converts an integer to guid for defining a channel global ID.
        public static Guid IntToGuid(int value)
        {
            // The int's four bytes, in BitConverter's platform byte order, fill the start of the
            // Guid and the other twelve bytes stay zero.
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            return new Guid(bytes);
        }

        /// <summary>
        /// Reads back the four bytes IntToGuid fills, so GuidToInt(IntToGuid(5)) is 5; the rest of
        /// the Guid is ignored.
        /// </summary>
        public static int GuidToInt(Guid guid)
        {
            return BitConverter.ToInt32(guid.ToByteArray(), 0);
        }

    }
}

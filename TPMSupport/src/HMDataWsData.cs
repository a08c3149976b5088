using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TPMSupport
{
    /// <summary>
    /// Packet layout as read here: byte 2 is the sensor number, bytes 3 to 6 are type, battery,
    /// signal and DIO, and from byte 7 on come length-prefixed channel blocks.
    /// </summary>
    public class HMDataWsData : HMSensorDataGroup
    {
        /// <summary>
        /// Set by GetData when the self-test pattern is found, and never cleared there; the
        /// decoders then write zeros instead of reading the payload.
        /// </summary>
        public bool dropframe;
        /**
         * Direct pass-through constructor.
         */
        public HMDataWsData(byte[] data, int startIdx)
            : base(data, startIdx)
        {
        }

        public override String GetType()
        {
            return "WS Data";
        }

        /**
         * @param sensor The player's sensor storage ( player.sensors() )
         * @param logger_mode True to force 10-bit output, even when the WSS is purporting to use 16-bit
         *        (as in logger mode with old firmware)
         */
        public float[][] GetData(Sensor[] sensors, bool logger_mode)
        {
            int sensorNum = GetSensorNum();
            bool isIMU = sensors[sensorNum].SensorType == 11;
            bool olderFW = (sensors[sensorNum].sensorFw < 12288 && sensors[sensorNum].sensorFw != 0);

            // Runs before any decoding so dropframe is already set when the decoders check it, and
            // so the sensor's selfTestPassed flag is updated on every call.
            if (!CheckForSelfTestFailure(sensorNum, 0, mData, sensors)) // Data at the end can be different so check now
            { // We want it to be able to go over the check to get what it can
                dropframe = true;
            }

            if (!olderFW || !logger_mode)
            {
                if (!isIMU)
                {
                    return Get10BitData(sensors, true);
                }
                else
                {
                    return GetImuData(sensors);
                }
            }
            else
            {
                // Here olderFW is true, so this branch is taken only for IMU sensors; older
                // non-IMU firmware in logger mode falls through to the length-prefixed parse
                // below.
                if (!olderFW | isIMU)
                {
                    if (!isIMU)
                    {
                        return Get10BitData(sensors, false);
                    }
                    else
                    {
                        return GetImuData(sensors);
                    }
                }

                Dictionary<int, int> wssLengths = new Dictionary<int, int>();
                int numWssPos = 0;
                int idx = 7; // Starting position of lengths
                while (idx < this.Length && idx < this.mData.Length) // while we haven't exceeded the number of bytes this packet hold
                {
                    // The length is clamped to the bytes left in the buffer, so a corrupt length
                    // cannot make the second pass read past mData.
                    int curLength = Math.Min((int)this.mData[idx], this.mData.Length - idx - 1);
                    if (numWssPos == 0) // First numbers are in 16 bit mode so they are half as many
                    {
                        // The first block holds 16-bit values, so its byte length is halved; for
                        // example, a length byte of 52 gives 26 values.
                        wssLengths.Add(numWssPos, curLength / 2);
                    }
                    else // non voltage are all in 8 bit mode
                    {
                        wssLengths.Add(numWssPos, curLength);
                    }
                    idx += curLength + 1; // So we skip the length
                    numWssPos++;
                }

                float[][] retData = new float[numWssPos][];

                for (int posWSS = 0; posWSS < numWssPos; posWSS++)
                {
                    retData[posWSS] = new float[wssLengths[posWSS]];
                }

                // Second pass over the same blocks; it must walk them in exactly the order used to
                // size the arrays.
                idx = 7;

                for (int curWss = 0; curWss < numWssPos; curWss++)
                {
                    int numData = wssLengths[curWss];
                    idx++; // Skip length
                    for (int curData = 0; curData < numData; curData++) // Grab all the data
                    {
                        if (curWss == 0)
                        {
                            UInt16 theData = 0;
                            theData = this.mData[idx];
                            theData <<= 8;
                            theData += this.mData[idx + 1];
                            retData[curWss][curData] = theData - 32768;
                            retData[curWss][curData] -= sensors[sensorNum].offset[0];
                            retData[curWss][curData] /= sensors[sensorNum].gain[0];
                            idx += 2;
                        }
                        else
                        {
                            byte theData = this.mData[idx];
                            // An 8-bit sample is taken as the high byte of a 16-bit value so that
                            // it shares the 32768 midpoint and the offset scaling of the first
                            // block.
                            retData[curWss][curData] = (theData << 8) - 32768;
                            retData[curWss][curData] -= sensors[sensorNum].offset[curWss] << 8;
                            retData[curWss][curData] /= sensors[sensorNum].gain[curWss];
                            idx += 1;
                        }
                    }

                }

                return retData;
            }
        }

        /// <summary>
        /// Always returns 4 channels: 26 voltages, then two samples each for channels 1 to 3. When
        /// logging is true the firmware version is ignored.
        /// </summary>
        public float[][] Get10BitData(Sensor[] sensors, bool logging)
        {
            Dictionary<int, int> temp = new Dictionary<int, int>();
            int sensorNum = GetSensorNum();
            bool olderFW = false;
            if (!logging)
            {
                olderFW = (sensors[sensorNum].sensorFw < 12288
                            && sensors[sensorNum].sensorFw != 0);
            }
            temp.Add(0, 26); // Voltage
            temp.Add(1, 2); // Temp
            temp.Add(2, 2); // Hum
            temp.Add(3, 2); // Battery
            int numCh = 4;
            float[][] retData = new float[numCh][];
            for (int posch = 0; posch < numCh; posch++)
            {
                retData[posch] = new float[temp[posch]];
            }

            int idx = 7; // Skip all of the header and length
            int numV = 26;
            int curChan = 0;
            idx++; // Skip the length

            // WSS voltages occur first, in 16-bit mode
            for (int i = 0; i < numV; i++)
            {
                if (!olderFW && !this.dropframe)
                {
                    UInt16 theData = 0;
                    theData = this.mData[idx];
                    theData <<= 8;
                    theData += this.mData[idx + 1];
                    // Unsigned readings are centred on 32768, so 0x8000 gives 0 and 0xFFFF gives
                    // 32767 before scaling.
                    retData[curChan][i] = theData - 32768;
                    retData[curChan][i] *= 5.035477e-05f;
                }
                else
                {
                    retData[curChan][i] = 0;
                }
                idx += 2;
            }

            if(!olderFW && !this.dropframe) { 
                // Then come 10-bit mode values
                // 8 bytes to store 6x 10-bit values (i.e. T0, T1, H0, H1, P0, P1)
                byte[] theData = new byte[8];

                // Wavelengths T0, T1 (10 bits each)
                theData[0] = this.mData[idx];
                idx += 1;
                theData[1] = this.mData[idx];
                // Each pair occupies 3 bytes in the packet, but only two of them are kept; the
                // second step of 2 skips the third byte.
                idx += 2;

                // Wavelengths H0, H1 (10 bits each)
                theData[2] = this.mData[idx];
                idx += 1;
                theData[3] = this.mData[idx];
                idx += 2;

                // Wavelengths P0, P1 (10 bits each)
                theData[4] = this.mData[idx];
                idx += 1;
                theData[5] = this.mData[idx];
                idx += 2;

                // Motor currents - ignoring these for now
                theData[6] = this.mData[idx];
                idx += 1;
                theData[7] = this.mData[idx];
                idx += 2;

                // Reverse the last 4 elements to make the 10-bit unpacking easier
                byte swap = theData[3];
                theData[3] = theData[4];
                theData[4] = theData[6];
                byte temp2 = theData[5];
                theData[5] = swap;
                theData[6] = temp2;

                Array.Reverse(theData);

                // Convert the data into a ulong so we can safely bitshift and evaluate our desired values.
                ulong data = BitConverter.ToUInt64(theData, 0);

                // Now evaluate 10-bit packed wss voltages into the short while bit-shifting them down.
                // Note also that the 10-bit values do not have an offset.
                ulong mask = (ulong)1 << 63 | (ulong)1 << 62 | (ulong)1 << 61 | (ulong)1 << 60 | (ulong)1 << 59 |
                        (ulong)1 << 58 | (ulong)1 << 57 | (ulong)1 << 56 | (ulong)1 << 55 | (ulong)1 << 54;
                // Bits 63 to 54 are shifted down to bits 15 to 6 of a UInt16, so a 10-bit value v
                // gives v*64 before the 32768 centre is removed.
                float wavelength = (UInt16)((data & mask) >> 48) - 32768;
                retData[1][0] = wavelength; // wavelength (1-HbO2)
                retData[1][0] *= 5.035477e-05f;

                mask >>= 20;
                wavelength = (UInt16)((data & mask) >> 28) - 32768;
                retData[2][0] = wavelength; // wavelength (2-HHb)
                retData[2][0] *= 5.035477e-05f;

                mask >>= 20;
                wavelength = (UInt16)((data & mask) >> 8) - 32768;
                retData[3][0] = wavelength; // wavelength (3-Ref)
                retData[3][0] *= 5.035477e-05f;


                mask = (ulong)1 << 53 | (ulong)1 << 52 | (ulong)1 << 51 | (ulong)1 << 50 | (ulong)1 << 49 |
                        (ulong)1 << 48 | (ulong)1 << 47 | (ulong)1 << 46 | (ulong)1 << 45 | (ulong)1 << 44;
                wavelength = (UInt16)((data & mask) >> 38) - 32768;
                retData[1][1] = wavelength; // wavelength (1-HbO2)
                retData[1][1] *= 5.035477e-05f;

                mask >>= 20;
                wavelength = (UInt16)((data & mask) >> 18) - 32768;
                retData[2][1] = wavelength; // wavelength (2-HHb)
                retData[2][1] *= 5.035477e-05f;

                mask >>= 20;
                // Bits 13 to 4 are shifted left by 2 into bits 15 to 6, which keeps the same v*64
                // scale as the other five fields.
                wavelength = (UInt16)((data & mask) << 2) - 32768;
                retData[3][1] = wavelength; // wavelength (3-Ref)
                retData[3][1] *= 5.035477e-05f;
            }
            else
            {
                for (int i = 0; i < 2; i++)
                {
                    retData[1][i] = 0;
                    retData[2][i] = 0;
                    retData[3][i] = 0;
                }
            }

            return retData;
        }
        /// <summary>
        /// Returns 10 channels: 15 voltages, two samples for channels 1 to 6, and one sample for
        /// channels 7 to 9. For a non-IMU sensor only the voltages are filled in, and all of them
        /// are zero.
        /// </summary>
        public float[][] GetImuData(Sensor[] sensors)
        {
            Dictionary<int, int> temp = new Dictionary<int, int>();
            int sensorNum = GetSensorNum();
            bool isIMU = sensors[sensorNum].SensorType == 11;
            temp.Add(0, 15); // Voltage
            temp.Add(1, 2); // Temp
            temp.Add(2, 2); // Hum
            temp.Add(3, 2); // Battery
            temp.Add(4, 2); // Battery
            temp.Add(5, 2); // Battery
            temp.Add(6, 2); // Battery
            temp.Add(7, 1); // Battery (temp)
            temp.Add(8, 1); // Battery (temp)
            temp.Add(9, 1); // Battery (temp)
            int numCh = 10;
            float[][] retData = new float[numCh][];
            for (int posch = 0; posch < numCh; posch++)
            {
                retData[posch] = new float[temp[posch]];
            }

            // Starts one byte after the first length byte at index 7.
            int idx = 8; // Skip all of the header and length
            int numV = 15;

            for (int i = 0; i < numV; i++)
            {
                if (!this.dropframe && isIMU)
                {
                    UInt16 theData = 0;
                    theData = this.mData[idx];
                    theData <<= 8;
                    theData += this.mData[idx + 1];
                    retData[0][i] = theData - 32768;
                    retData[0][i] *= 5.035477e-05f;
                }
                else
                {
                    retData[0][i] = 0;
                }
                idx += 2;
            }
            if (!isIMU)
            {
                return retData;
            }
            // accel gyro mag x 2
            for (int i = 1; i < 4; i++)
            {
                if (!this.dropframe)
                {
                    // Readings are signed here, so no 32768 centre is removed; each one is divided
                    // by the sensor's gain for that channel.
                    Int16 theData = 0;
                    theData = this.mData[idx];
                    theData <<= 8;
                    theData += this.mData[idx + 1];
                    retData[i][0] = theData;
                    retData[i][0] /= sensors[sensorNum].gain[i];
                }
                else
                {
                    retData[i][0] = 0;
                }
                idx += 2;
            }
            //Humidity was num = 4, but this IMU has no humidity so we will have 
            //the accelerometer readout skip it.
            for (int i = 4; i < 7; i++)
            {
                if (!this.dropframe)
                {
                    Int16 theData = 0;
                    theData = this.mData[idx];
                    theData <<= 8;
                    theData += this.mData[idx + 1];
                    retData[i][0] = theData;
                    retData[i][0] /= sensors[sensorNum].gain[i];
                }
                else
                {
                    retData[0][i] = 0;
                }
                idx += 2;
            }
            for (int i = 1; i < 4; i++)
            {
                if (!this.dropframe)
                {
                    Int16 theData = 0;
                    theData = this.mData[idx];
                    theData <<= 8;
                    theData += this.mData[idx + 1];
                    retData[i][1] = theData;
                    retData[i][1] /= sensors[sensorNum].gain[i];
                }
                else
                {
                    retData[0][i] = 0;
                }
                idx += 2;
            }
            //Humidity was num = 4, but this IMU has no humidity so we will have 
            //the accelerometer readout skip it.
            for (int i = 4; i < 7; i++)
            {
                if (!this.dropframe)
                {
                    Int16 theData = 0;
                    theData = this.mData[idx];
                    theData <<= 8;
                    theData += this.mData[idx + 1];
                    retData[i][1] = theData;
                    retData[i][1] /= sensors[sensorNum].gain[i];
                }
                else
                {
                    retData[0][i] = 0;
                }
                idx += 2;
            }
            // Skips one byte before the six count bytes, which are spread in pairs with a one-byte
            // gap between pairs.
            idx++; // Go past counts
            int count = idx;
            byte ch2x = this.mData[count];
            count += 1;
            byte ch2y = this.mData[count];
            count += 2;
            byte ch7x = this.mData[count];
            count += 1;
            byte ch7y = this.mData[count];
            count += 2;
            byte ch8x = this.mData[count];
            count += 1;
            byte ch8y = this.mData[count];
            // The bytes are regrouped so that each pair fed into the loop below is formed as x
            // followed by y.
            byte[] bytes = new byte[6];
            bytes[0] = ch2x;
            bytes[1] = ch7x;
            bytes[2] = ch8x;
            bytes[3] = ch2y;
            bytes[4] = ch7y;
            bytes[5] = ch8y;
            idx = 0;
            for (int i = 7; i < 10; i++)
            {
                if (!this.dropframe)
                {
                    Int16 theData = 0;
                    theData = bytes[idx];
                    theData <<= 8;
                    theData += bytes[idx + 1];
                    retData[i][0] = theData;
                    retData[i][0] /= sensors[sensorNum].gain[i];
                }
                else
                {
                    retData[0][i] = 0;
                }
                idx += 2;
            }
            return retData;
        }

        /**
         * If the checkvalues are found, we must update the state of the sensor it was sent from.
         * @param [in/out] buf on failure of the checkvalues are returned back with them zeroed
         */ 
        private bool CheckForSelfTestFailure( int sensorNumber, int baseOffset, byte[] buf, Sensor[] sensors )
        {
            //set it to the default/empty state, going in the corresponding sensor state to indicate this isn't used
            byte[] checkVals = {0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF,
                                0x00,0x00,0xFF,0xFF };

            int checkI = -1;
            int longestMatch = 0;
            int dataEnd = buf.Length;

            int i = 4;
            while (i < dataEnd && checkI < checkVals.Length)
            {   
                if (checkI == -1)
                {
                    checkI = 0;
                    //find the first match
                    for (; i < dataEnd; i++)
                    {
                        // If no byte matches, i reaches dataEnd and the outer loop ends.
                        if ( buf[i] == checkVals[checkI] )
                        {
                            break;
                        }
                    }
                }
                else if (checkI > -1)
                {
                    int curMatch = 0;
                    for (; checkI < checkVals.Length && i < dataEnd; checkI++, i++)
                    {
                        if ( buf[i] != checkVals[checkI] )
                        {
                            // On a mismatch the scan restarts at the current byte instead of the
                            // next one. The mismatching byte is searched again from pattern index
                            // 0, but the failing pattern position is not retried.
                            checkI = -1;
                            break;
                        }
                        else
                        {
                            curMatch++;
                        }
                    }
                    longestMatch = Math.Max(longestMatch, curMatch);
                }
            }

            if (longestMatch >= 40)
            {
                // baseOffset selects a group of 16 sensors; GetData always passes 0.
                sensors[sensorNumber + 16 * baseOffset].selfTestPassed = false;
                return false;
            }
            else
            {
                sensors[sensorNumber + 16 * baseOffset].selfTestPassed = true;
                return true;
            }
        }

        /**
         * @return A jagged 2-d array containing the Info data for each channel
         */
        public byte[][] GetInfoData()
        {
            Dictionary<int, int> wssLengths = new Dictionary<int, int>();
            int NumWssPos = 0;
            int idx = 7; // Starting position of lengths
            while (idx < this.Length && idx < this.mData.Length) // while we haven't exceeded the number of bytes this packet hold
            {
                int curLength = Math.Min((int)this.mData[idx], this.mData.Length - idx - 1);
                wssLengths.Add(NumWssPos, curLength);
                idx += curLength + 1; // So we skip the length
                NumWssPos++;
            }

            byte[][] retData = new byte[NumWssPos][];

            for (int posWSS = 0; posWSS < NumWssPos; posWSS++)
            {
                retData[posWSS] = new byte[wssLengths[posWSS]];
            }

            idx = 7;

            for (int curWss = 0; curWss < NumWssPos; curWss++)
            {
                int numData = wssLengths[curWss];
                idx++; // Skip length
                for (int curData = 0; curData < numData; curData++) // Grab all the data
                {
                    retData[curWss][curData] = this.mData[idx];
                    idx++;
                }

            }

            return retData;
        }

        /**
         * @return The TPM sensor number. Valid values are typically in the range [0,16)
         */
        public int GetSensorNum()
        {
            return Convert.ToInt32(this.mData[2]);
        }

        public byte GetSensorType()
        {
            return this.mData[3];
        }

        public byte GetSensorBattery()
        {
            return this.mData[4];
        }

        public byte GetSensorSignal()
        {
            return this.mData[5];
        }

        public byte GetSensorDIO()
        {
            return this.mData[6];
        }
        
        public override String GetDataDescriptor()
        {
            int snum = this.mData[2]; // TPM sensor number
            int type = this.mData[3]; // TSM sensor type
            int batt = this.mData[4]; // TSM battery level
            int rssi = this.mData[5]; // RF signal strength
            int dio = this.mData[6]; // Control panel pushbutton status
            StringBuilder rslt = new StringBuilder(String.Format("#{0}, type={1}, batt={2}, signal={3}, DIO={4}",
                                                                    snum, type, batt, rssi, dio));
            int repeats = 1;
            int idx = 7;
            // Uses the unclamped length byte, so it relies on the length bytes staying within
            // Length.
            while (idx < this.Length)
            {
                int chan_data_length = this.mData[idx];
                rslt.AppendFormat(", ch{0} length={1}", repeats, chan_data_length);
                idx += chan_data_length + 1; // So we skip the length
                repeats++;
            }
            return rslt.ToString();
        }
    }
}

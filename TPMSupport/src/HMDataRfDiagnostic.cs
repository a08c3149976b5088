using System;
using System.Linq;

namespace TPMSupport
{
    public class HMDataRfDiagnostic : HMSensorDataGroup
    {
        /**
         * Direct pass-through constructor.
         */
        public HMDataRfDiagnostic(byte [] data, int startIdx)
            :
            base(data, startIdx)
        {
        }

        public override String GetType()
        {
            return "RF Diagnostic";
        }
        // Each slot is a big-endian 16-bit word starting at byte 2.
        private UInt16 SlotWord(int wslot)
        {
            return (UInt16)((this.mData[2 + wslot * 2] << 8) + this.mData[3 + wslot * 2]);
        }

        /**
        * @return Data[0][x] .. Data[15][x] total number of bad frames/s, with higher index having higher total
        *         Data[x][0] .. Data[x][7] each a sensor
        *         Data[x][y]: total number of bad frames from x sensor, with higher index having higher total
        *                     always only one bit per byte, and all bytes suffixed
        */
        public int[] GetData()
        {
            // 16 slots with 8 sensors each; entry slot*8+sensor holds a count from 0 to 2.
            int[] fullData = new int[16 * 8];
            for (int wslot = 0; wslot < 16; wslot++) // for each wireless slot (ignorance of bands (low, mid, high))
            {
                // Sensor i uses bits 2i and 2i+1 of the slot's word.
                UInt16 theData = SlotWord(wslot);

                for (byte i = 0; i < 8; i++)
                {
                    int data = 0;
                    // A sensor's value is how many of its two bits are set, not the bits' binary
                    // value.
                    if (TPMUtilities.IsBitSet((byte)(i * 2), theData))
                    {
                        data++;
                    }
                    if (TPMUtilities.IsBitSet((byte)(i * 2 + 1), theData))
                    {
                        data++;
                    }
                    fullData[wslot * 8 + i] = data;
                }
            }
            return fullData;
        }
        /**
         * @return True if any transaction with the given sensor (#0-7) included any data in this period.
         *         Only false if there is data that completely lacks a correct CRC.
         */
        public bool GotFrame(int sensor) // number 0-7
        {
            // The sensor index selects a bit pair within each slot's word, as in GetData.
            bool read = false;
            bool write = false;

            for (int wslot = 0; wslot < 16; wslot++)
            {
                UInt16 theData = SlotWord(wslot);

                read |= TPMUtilities.IsBitSet((byte)(sensor * 2), theData);
                write |= TPMUtilities.IsBitSet((byte)(sensor * 2 + 1), theData);
            }

            // Needs the sensor's even bit set in at least one slot and its odd bit in at least one slot.
            return read && write;
        }


        
        public override String GetDataDescriptor()
        {
            String result = "";
            for (int wslot = 0; wslot < 16; wslot++) // for each wireless slot (ignorance of bands (low, mid, high))
            {
                result += "#" + (wslot + 1) + ":";
                UInt16 theData = SlotWord(wslot);

                // Goes from sensor 8 down to 1, taking the odd bit before the even bit. The counts
                // come out the same as in GetData, but in reverse sensor order.
                for (byte i = 8; i > 0; i--) // Sensors are listed in reverse order, so we will reverse it.
                {
                    int data = 0;
                    if (TPMUtilities.IsBitSet((byte)(i * 2 - 1), theData))
                    {
                        data++;
                    }
                    if (TPMUtilities.IsBitSet((byte)(i * 2 - 2), theData))
                    {
                        data++;
                    }
                    result += data;
                }

                result += ", "; // Because wslots are comma separated.
            }
            return result;
        }
    }
}

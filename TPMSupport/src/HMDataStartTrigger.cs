/*
 * Reads a start trigger data group. Bytes 2 and 3 form a big-endian 16-bit time offset, returned
 * as an int or as text in microseconds.
 */
using System;

namespace TPMSupport
{
    public class HMDataStartTrigger : HMSensorDataGroup
    {
        /**
         * Direct pass-through constructor.
         */
        public HMDataStartTrigger(byte[] data, int startIdx)
            :
            base(data, startIdx)
        {
        }

        public int GetTimeOffset()
        {
            // High byte first, so bytes 0x01, 0xF4 give 256 + 244 = 500.
            return (this.mData[2] << 8) + this.mData[3];
        }

        public override String GetType()
        {
            return "Start trigger";
        }

        public override String GetDataDescriptor()
        {
            uint n = (uint)this.mData[2];
            n <<= 8;
            n += this.mData[3];
            return n + " microseconds";
        }
    }
}

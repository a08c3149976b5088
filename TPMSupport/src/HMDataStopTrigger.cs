/*
 * Reads a stop trigger data group. Bytes 2 and 3 form a big-endian 16-bit time offset, returned as
 * an int or as microsecond text.
 */
using System;

namespace TPMSupport
{
    public class HMDataStopTrigger : HMSensorDataGroup
    {
        /**
         * Direct pass-through constructor.
         */
        public HMDataStopTrigger(byte[] data, int startIdx)
            :
            base(data, startIdx)
        {
        }

        public override String GetType()
        {
            return "Stop Trigger";
        }

        public int GetTimeOffset()
        {
            return (this.mData[2] << 8) + this.mData[3];
        }

        public override String GetDataDescriptor()
        {
            // Builds the same value as GetTimeOffset in a uint, so bytes 0x02, 0x00 give "512
            // microseconds".
            uint n = (uint)this.mData[2];
            n <<= 8;
            n += this.mData[3];
            return n + " microseconds";
        }
    }
}

/*
 * Wraps a sensor data group labelled "TPMAcc", built from a byte buffer and start index, and
 * returns its stored bytes unchanged.
 */
using System;

namespace TPMSupport
{
    public class HMDataTPMAcc : HMSensorDataGroup
    {
        public HMDataTPMAcc(byte[] data, int startIdx)
            :
            base(data, startIdx)
        {
        }

        public override String GetType()
        {
            return "TPMAcc";
        }

        public byte[] GetData()
        {
            return this.mData;
        }
    }
}

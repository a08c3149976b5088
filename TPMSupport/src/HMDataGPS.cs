/*
 * Wraps a sensor data group labelled "GPS", built from a byte buffer and start index, and returns
 * its stored bytes unchanged.
 */
using System;

namespace TPMSupport
{
    public class HMDataGPS : HMSensorDataGroup
    {
        public HMDataGPS(byte[] data, int startIdx)
            :
            base(data, startIdx)
        {
        }

        public override String GetType()
        {
            return "GPS";
        }

        public byte[] GetData()
        {
            return this.mData;
        }

    }
}

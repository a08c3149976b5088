/*
 * Reads a hip module data group. Bytes 2 to 5 hold the internal battery capacity, external battery
 * capacity, charging status and power source. Channel blocks follow from byte 7, each starting
 * with a length byte. GetTPMData returns the four status bytes raw. GetDataDescriptor turns them
 * and each channel's length into one text line.
 */
using System;
using System.Text;

namespace TPMSupport
{
    public class HMDataHipModule : HMSensorDataGroup
    {
        /**
         * Direct pass-through constructor.
         */
        public HMDataHipModule(byte [] data, int startIdx)
            :
            base(data, startIdx)
        {
        }

        public override String GetType()
        {
            return "Hip Module";
        }

        public void GetTPMData(out byte internalBatteryCapacity, out byte externalBatteryCapacity, out byte batteryChargingStatus, out byte powerSource)
        {
            internalBatteryCapacity = this.mData[2];
            externalBatteryCapacity = this.mData[3];
            batteryChargingStatus = this.mData[4];
            powerSource = this.mData[5];
        }

        public override String GetDataDescriptor()
        {
            int internalBatteryCapacity = this.mData[2];
            int externalBatteryCapacity = this.mData[3];
            int batteryChargingStatus = this.mData[4];
            int powerSource = this.mData[5];

            StringBuilder rslt = new StringBuilder(String.Format("IntBattCap={0}, ExtBattCap={1}, ChargeStatus={2}, PwrSource={3}",
                                                                    internalBatteryCapacity, externalBatteryCapacity, batteryChargingStatus, powerSource));
            int repeats = 1;
            // Each length byte is followed by that many data bytes. With lengths 3 then 2 and a
            // Length of 14, idx goes 7, 11, 14 and the loop stops, giving ch1 and ch2.
            int idx = 7;
            while (idx < this.Length)
            {
                int chan_data_length = this.mData[idx];
                rslt.AppendFormat(", ch{0} length={1}", repeats, chan_data_length);
                idx += chan_data_length + 1; // So we skip the length
                repeats++;
            }
            return rslt.ToString();
        }

        public byte[] GetData()
        {
            return this.mData;
        }
    }
}

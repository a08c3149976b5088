/*
 * Plain holder for one sensor's type, serial, firmware and four per-channel gain and offset
 * values. It starts as an invalid sensor with unit gains and zero offsets.
 */
using System;

namespace TPMSupport
{
    public class SensorInfo
    {
        public Byte Type;
        public UInt32 Serial;
        public UInt16 Firmware;
        public Boolean Factory;
        public float[] Gain = new float[4] {1.0f, 1.0f, 1.0f, 1.0f};
        public short[] Offset = new short[4] { 0, 0, 0, 0 };

        public SensorInfo()
        {
            this.Type = (Byte)Base.SensorTypeFXP.InvalidSensor;
            this.Serial = 0;
            this.Firmware = 0;

            // Sets the same values as the array initialisers above; Factory is left false.
            for (int i = 0; i < 4; ++i)
            {
                Gain[i] = 1.0f;
                Offset[i] = 0;
            }
        }
    }
}

using System;

namespace DF.Trigno
{
    /// <summary>
    /// The name indicates that it stores the sensor info when they are paired.
    /// </summary>
    public class SensorInfo
    {
        /// <summary>
        /// The default 0x1f falls outside the types PairComplete maps to a picture, so an unfilled
        /// record shows the default image.
        /// </summary>
        public byte Type;
        public uint Serial;
        ///<summary>Firmware with which the sensor was originally paired.</summary>
        public ushort Firmware;
        /// <summary>
        /// This is set only after a factory code passes both XOR checks and the serial match.
        /// </summary>
        public bool Factory;
        public int mode;

        /// <summary>
        /// The defaults, a gain of 1 and an offset of 0, are an identity calibration. A factory
        /// code overwrites all four pairs.
        /// </summary>
        public float[] Gain = new float[4];
        public short[] Offset = new short[4];

        public SensorInfo()
        {
            Type = 0x1f;
            Serial = 0;
            Firmware = 0;
            mode = 0;

            for (int i = 0; i < 4; i++)
            {
                Gain[i] = 1.0f;
                Offset[i] = 0;
            }

        }
    }
}

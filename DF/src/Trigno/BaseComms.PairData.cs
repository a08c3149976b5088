namespace DF.Trigno
{
    public partial class BaseComms
    {
        /// <summary>
        /// Byte positions in the payload of a pair reply (0xA3/0xA7): the slot, the 24-bit sensor
        /// id high byte first, the firmware high byte first, then the sensor type.
        /// </summary>
        public enum PairData
        {
            NUMBER = 0,
            ID_1 = 1,
            ID_2 = 2,
            ID_3 = 3,
            VERSION_1 = 4,
            VERSION_2 = 5,
            SENSOR_TYPE = 6
        }
    }
}

using System;
using System.Xml.Serialization;

namespace DF.Trigno
{
    /// <summary>
    /// Settings of one base, kept per base by WSSettingsManager and saved with XmlSerializer. They
    /// are fields, not properties, because TrignoUtils passes several of them as out arguments.
    /// Per-slot arrays hold the 16 slots of this base.
    /// </summary>
    [Serializable]
    public class WSSettings
    {
        // Data-gathering configuration sent to the base (commands 210/188).
        public bool DGMDacSincCorrection = false;
        public bool DGMUsbDataOutputControl = true;
        public bool DGMSimulatedData = false;
        public bool[] DGMAnalogPowerOff = new bool[16];
        public bool[] DigitalOutput1 = new bool[16];
        public bool[] DigitalOutput2 = new bool[16];
        public bool[] DigitalOutput3 = new bool[16];
        public int[] SensorSampleMode = new int[16];

        // Read from the base: ten firmware bytes (MA, BE, DS, US, DA, two each) and the 24-bit
        // serial address, high byte first.
        public byte[] FirmwareVersion = new byte[10];
        public byte[] SerialAddress = new byte[3];

        // Analog output gains and offsets per slot.
        public float[] HFChannelGain = Ones();
        public float[] LFChannel1Gain = Ones();
        public float[] LFChannel2Gain = Ones();
        public float[] LFChannel3Gain = Ones();
        public float[] HFChannelOffsets = new float[16];
        public float[] LFChannel1Offsets = new float[16];
        public float[] LFChannel2Offsets = new float[16];
        public float[] LFChannel3Offsets = new float[16];
        public float[] ImChannel1Gain = Ones();
        public float[] ImChannel2Gain = Ones();
        public float[] ImChannel3Gain = Ones();
        public float[] ImChannel4Gain = Ones();
        public float[] ImChannel5Gain = Ones();
        public float[] ImChannel6Gain = Ones();
        public float[] ImChannel7Gain = Ones();
        public float[] ImChannel8Gain = Ones();
        public float[] ImChannel9Gain = Ones();

        // Analog output enable masks, one bit per slot.
        public ushort AoHf = 0xFFFF;
        public ushort AoLf1 = 0xFFFF;
        public ushort AoLf2 = 0xFFFF;
        public ushort AoLf3 = 0xFFFF;

        // Sensor usage kept until it has been reported.
        public int[] SensorUsage_sid;
        public int[] SensorUsage_sensorNumber;
        public int[] SensorUsage_powerOnCount;
        public int[] SensorUsage_sensorUseTime;

        // SDK server: the command port and the four data ports the clients connect to.
        public bool EnableDigitalOutput = false;
        public int CommandPort = 50040;
        public int HFDataPort = 50041;
        public int LFDataPort = 50042;
        public int ImuEmgDataPort = 50043;
        public int ImuAuxDataPort = 50044;
        public bool DecreaseCpuLoad = false;
        public bool BackwardsCompatibility = true;
        public bool OrientationEnabled = false;
        public int OrientationOutputType = 0;
        public string CalibrationFileName = "";

        private static float[] Ones()
        {
            float[] a = new float[16];
            for (int i = 0; i < a.Length; i++)
                a[i] = 1f;
            return a;
        }

        /// <summary>
        /// Gain of channel ch (0 the EMG/HF channel, 1 and up the others) of slot sn on base
        /// baseIndex. An EMG channel follows the range bit (DigitalOutput2): 300 on the low range,
        /// 150 on the high one, as the EMG channels scale; every other channel has gain 1.
        /// </summary>
        public static float GetSensorGain(int sn, int type, int ch, int baseIndex)
        {
            if (ch != 0 || !HasEmg(type))
                return 1f;
            WSSettings s = WSSettingsManager.Get().Settings[baseIndex];
            return s.DigitalOutput2[sn] ? 300f : 150f;
        }

        /// <summary>
        /// Offset of channel ch of slot sn; the sensors' signals are centred, so it is 0.
        /// </summary>
        public static float GetSensorOffset(int sn, int type, int ch, int baseIndex)
        {
            return 0f;
        }

        public static int GetSensorSamplingMode(int sn, int baseIndex)
        {
            return WSSettingsManager.Get().Settings[baseIndex].SensorSampleMode[sn];
        }

        // Types whose first channel is EMG: the EMG sensors of the first generation (0-2, 9),
        // the Avanti, quad EMG and decomposition sensors (14, 16, 17), the EMG sensors of the
        // later generation (18, 19, 24, 27, 28) and the EMG-IMU types (29, 30).
        private static bool HasEmg(int type)
        {
            switch (type)
            {
                case 0: case 1: case 2: case 9:
                case 14: case 16: case 17:
                case 18: case 19: case 24: case 27: case 28:
                case 29: case 30:
                    return true;
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace TPMSupport
{
    /// <summary>
    /// Per-sensor state of one TPM slot: identity and calibration, the latest battery and signal
    /// readings, and one queue of decoded frames per subchannel until they are read.
    /// </summary>
    public class Sensor
    {
        /// <summary>
        /// Subchannels of an IMU sensor (type 11); every other type has four.
        /// </summary>
        private const int ImuSubChannels = 10;

        public Int32 sensorID;
        public UInt16 sensorFw;
        public int SensorType;
        public bool sensorTypeSet;
        public bool selfTestPassed = true;
        public float batteryVoltage = 3.5f;
        public Byte digitalIO;
        // Gain and offset per subchannel; the IMU decoder reads entries 1 to 9.
        public float[] gain = new float[ImuSubChannels];
        public short[] offset = new short[ImuSubChannels];
        public SignalQuality signal = new SignalQuality();
        private Queue<Frame>[] frames = new Queue<Frame>[ImuSubChannels];

        public Sensor()
        {
            for (int i = 0; i < ImuSubChannels; i++)
            {
                gain[i] = 1;
                offset[i] = 0;
                frames[i] = new Queue<Frame>();
            }
        }

        public int SubChannels
        {
            get { return (SensorType == 11) ? ImuSubChannels : 4; }
        }

        public void NewFrame(int subChannel, float[] data, ushort frameNumber)
        {
            frames[subChannel].Enqueue(new Frame(frameNumber, data));
        }

        public int GetFrameCount(int subChannel)
        {
            return frames[subChannel].Count;
        }

        public Frame GetFrame(int subChannel)
        {
            return frames[subChannel].Dequeue();
        }

        /// <summary>
        /// Frames decoded from datalogger data wait in the same queues as live frames.
        /// </summary>
        public Frame GetDataloggerFrame(int subChannel)
        {
            return frames[subChannel].Dequeue();
        }

        public void FlushQueues()
        {
            foreach (Queue<Frame> queue in frames)
                queue.Clear();
        }
    }

    /// <summary>
    /// Signal quality of a sensor: the mean of the last RF signal readings (0 to 100), 0 when none.
    /// </summary>
    public class SignalQuality
    {
        private const int Window = 10;
        private Queue<byte> values = new Queue<byte>();
        private int sum;

        public void AppendValue(byte value)
        {
            lock (values)
            {
                values.Enqueue(value);
                sum += value;
                if (values.Count > Window)
                    sum -= values.Dequeue();
            }
        }

        public void Clear()
        {
            lock (values)
            {
                values.Clear();
                sum = 0;
            }
        }

        public float Value
        {
            get
            {
                lock (values)
                    return (values.Count == 0) ? 0 : (float)sum / values.Count;
            }
        }

        public static explicit operator float(SignalQuality quality)
        {
            return quality.Value;
        }
    }

    /// <summary>
    /// A frame of the TPM's internal accelerometer: data[0..2] hold the X, Y and Z samples.
    /// </summary>
    public class AccFrame
    {
        public ushort frameNumber;
        public float[][] data;

        public AccFrame(ushort inFrameNumber, float[][] inData)
        {
            frameNumber = inFrameNumber;
            data = inData;
        }
    }
}

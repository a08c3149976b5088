using System.Collections.Generic;
using DF;
using DF.Trigno;
using Xunit;

namespace DF.Tests
{
    public class TrignoFrameTests
    {
        // A data packet as the base sends it: frame counter, sensor type, slot, then 30 big-endian
        // 16-bit words, here a ramp 32768 + 100 k.
        static byte[] Packet(ushort frame)
        {
            byte[] p = new byte[64];
            p[0] = (byte)(frame >> 8);
            p[1] = (byte)frame;
            for (int k = 0; k < 30; k++)
            {
                int v = 32768 + 100 * k;
                p[4 + 2 * k] = (byte)(v >> 8);
                p[5 + 2 * k] = (byte)v;
            }
            return p;
        }

        [Fact]
        public void BaseDataFrameParsesToScaledSamplesOfEachChannel()
        {
            SensorTrignoDefault sensor = new SensorTrignoDefault(0);
            sensor.NewRawDataFrame(21, 64, Packet(7), 7, false, 0);
            Assert.Equal(1, sensor.GetRawFrameCount());

            List<Frame> frames = new List<Frame> { sensor.GetRawFrame() };
            List<List<float>> data = new List<List<float>>();
            foreach (Channel c in sensor.Chans)
                data.Add(new List<float>());
            int max;
            WS.ParseFrame(frames, data, sensor, new TriggerStatus(), sensor.SensorSamplingMode, out max);

            for (int c = 0; c < sensor.Chans.Count; c++)
                Assert.Equal(sensor.Chans[c].SamplesPerFrame, data[c].Count);
            // The EMG channel holds the first words, each 3.3 V over 16 bits divided by its gain.
            for (int j = 0; j < data[0].Count; j++)
                Assert.Equal(100 * j * 3.3 / 65535 / sensor.Chans[0].scaleFactor, data[0][j], 6);
        }

        [Fact]
        public void DroppedPacketGivesZerosForTheFrame()
        {
            SensorTrignoDefault sensor = new SensorTrignoDefault(0);
            sensor.NewRawDataFrame(21, 64, Packet(8), 8, true, 0);
            List<Frame> frames = new List<Frame> { sensor.GetRawFrame() };
            List<List<float>> data = new List<List<float>>();
            foreach (Channel c in sensor.Chans)
                data.Add(new List<float>());
            int max;
            WS.ParseFrame(frames, data, sensor, new TriggerStatus(), sensor.SensorSamplingMode, out max);

            Assert.Equal(sensor.Chans[0].SamplesPerFrame, data[0].Count);
            Assert.All(data[0], v => Assert.Equal(0f, v));
        }

        // A sensor whose EMG samples are counted in each frame (ADS): a dropped frame stands for a
        // frame's worth of zeros in every channel, as it does for the other sensors.
        [Fact]
        public void DroppedPacketOfAnAdsSensorGivesZerosForEachChannel()
        {
            SensorTrignoMaize sensor = new SensorTrignoMaize();
            for (int chunk = 0; sensor.GetRawFrameCount() == 0 && chunk < 4; chunk++)
                sensor.NewRawDataFrame(21, 64, Packet(8), 8, true, chunk);
            List<Frame> frames = new List<Frame> { sensor.GetRawFrame() };
            List<List<float>> data = new List<List<float>>();
            foreach (Channel c in sensor.Chans)
                data.Add(new List<float>());
            int max;
            WS.ParseADSFrame(frames, data, sensor, new TriggerStatus(), sensor.SensorSamplingMode, out max);

            for (int c = 0; c < sensor.Chans.Count; c++)
            {
                Assert.Equal(sensor.Chans[c].SamplesPerFrame, data[c].Count);
                Assert.All(data[c], v => Assert.Equal(0f, v));
            }
        }
    }
}

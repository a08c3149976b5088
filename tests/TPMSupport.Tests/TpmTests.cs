/*
 * Tests that drive the one TPM shared by all tests through the ConnectedTpm fixture. Each test
 * configures it, streams or feeds it raw reports, pulls frames into per-channel lists and compares
 * them with the signal described in the class summary. Tests that stop monitor mode restart it in
 * a finally block, so whichever test runs next finds the TPM in the state the fixture left it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TPMComms;
using Xunit;

namespace TPMSupport.Tests
{
    /// <summary>
    /// The TPM's jobs on the stand-in. Its sensors: slots 1 and 2 (type 1) and an IMU in slot 3 (type 11).
    /// The stand-in's signal: EMG of slot s is 0.01*(s+1)*sin(2*pi*k/20) V at sample k; the three aux
    /// channels c carry 10-bit codes 512+100*c+10*j (sample j); IMU channels c carry 1000*c+j (1..6)
    /// and 100*c (7..9).
    /// </summary>
    public class TpmTests : IClassFixture<ConnectedTpm>
    {
        /// <summary>
        /// Turns a signed 16-bit count into volts. Aux codes are 10-bit, so they are scaled by 64
        /// and offset by 32768 first. For code 612: 612*64-32768 = 6400 counts, times this factor ≈
        /// 0.3223 V.
        /// </summary>
        private const float VoltsPerCount = 5.035477e-05f;
        private readonly TPM tpm;

        public TpmTests(ConnectedTpm connected)
        {
            tpm = connected.Tpm;
        }

        /// <summary>All channels of the first n slots.</summary>
        private static bool[] Mask(int n)
        {
            // 64 entries are 16 slots of 4 channels each. Mask(3) sets indices 0 to 11, which are
            // the channels of slots 1 to 3.
            bool[] mask = new bool[64];
            for (int i = 0; i < n * 4; i++)
                mask[i] = true;
            return mask;
        }

        /// <summary>One list per channel of slots 1 and 2 (4 each) and of the IMU (10).</summary>
        private static List<Frame>[] ChannelLists()
        {
            // 18 = 4 + 4 + 10. Indices 0-3 belong to slot 1, 4-7 to slot 2 and 8-17 to the IMU,
            // which is the layout CheckChannels reads.
            return Enumerable.Range(0, 18).Select(i => new List<Frame>()).ToArray();
        }

        /// <summary>
        /// Each sample must lie within an absolute 1e-4 of its expected value. Arrays of different
        /// length fail before any sample is compared.
        /// </summary>
        private static void Near(float[] expected, float[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.InRange(actual[i], expected[i] - 1e-4f, expected[i] + 1e-4f);
        }

        /// <summary>Checks the last frames of every channel against the stand-in's signal.</summary>
        private static void CheckChannels(List<Frame>[] channels, int frames)
        {
            int[] emgChannel = { 0, 4, 8 };
            for (int slot = 0; slot < 3; slot++)
            {
                // EMG frames hold 26 samples and IMU frames 15, so the sample index k is
                // frameNumber*samples+i. For slot 1, frame 2, i=0: k=52, and 0.01*sin(2π*52/20) ≈
                // 0.00588.
                int samples = (slot == 2) ? 15 : 26;
                // Only the last `frames` frames are checked. If a channel holds fewer, Skip gets a
                // negative count and every frame is checked.
                foreach (Frame f in channels[emgChannel[slot]].Skip(channels[emgChannel[slot]].Count - frames))
                    Near(Enumerable.Range(0, samples).Select(i => (float)(0.01 * (slot + 1) * Math.Sin(2 * Math.PI * (f.frameNumber * samples + i) / 20))).ToArray(), f.data);
            }
            for (int c = 1; c <= 3; c++)
            {
                // Each aux frame carries two samples, j=0 and j=1. Channels 1-3 are slot 1's aux
                // and 5-7 slot 2's.
                float[] aux = { ((512 + 100 * c) * 64 - 32768) * VoltsPerCount, ((512 + 100 * c + 10) * 64 - 32768) * VoltsPerCount };
                Near(aux, channels[c].Last().data);
                Near(aux, channels[4 + c].Last().data);
            }
            // IMU channels 9-17 map to c=1..9 and are compared exactly. Channels 1-6 carry two
            // samples, 7-9 one.
            for (int c = 1; c <= 9; c++)
                Assert.Equal(c <= 6 ? new float[] { 1000 * c, 1000 * c + 1 } : new float[] { 100 * c }, channels[8 + c].Last().data);
        }

        [Fact]
        public void StreamedFramesGiveTheSensorSamplesPowerAndGps()
        {
            Assert.True(tpm.Config(12, 16, Mask(3), false, false, true, 1, false));
            Assert.True(tpm.Start());
            // One second of streaming must yield at least the 20 frames checked below.
            Thread.Sleep(1000);
            List<Frame>[] channels = ChannelLists();
            List<Frame> gps = new List<Frame>();
            List<AccFrame> acc = new List<AccFrame>();
            tpm.GetData(channels);
            tpm.GetGPSData(gps);
            tpm.GetACCData(acc);
            tpm.Stop();

            CheckChannels(channels, 20);
            byte internalPercent, externalPercent, charging, source;
            tpm.GetTPMData(out internalPercent, out externalPercent, out charging, out source);
            // The expected bytes follow the order of the out parameters.
            Assert.Equal(new byte[] { 80, 0, 1, 1 }, new[] { internalPercent, externalPercent, charging, source });
            Assert.Equal(new float[] { 45f, 7.5f, 250f, 3.5f, 90f, 1.25f }, gps.Last().data);
            // axis[1] takes each axis' second sample. 600*64-32768 = 5632 and 424*64-32768 =
            // -5632.
            Assert.Equal(new float[] { 600 * 64 - 32768, 0, 424 * 64 - 32768 }, acc.Last().data.Select(axis => axis[1]).ToArray());
        }

        [Fact]
        public void StartTriggerLateInAFrameTrimsTheImuFrame()
        {
            Assert.True(tpm.Config(12, 16, Mask(3), true, false, false, 0, false));
            Assert.True(tpm.Start());
            // One report holding a whole frame: a start trigger 3/4 into it (10125 of 13500) and the IMU's group.
            List<byte> report = new List<byte> { 0x02, 0xF0, 0x00, 0, 0x01, 2, 0, 0, 0x06, 2, 10125 >> 8, 10125 & 0xFF, 0x04, 70, 2, 11 };
            report.AddRange(new byte[68]);
            report.AddRange(new byte[] { 0x02, 0 });
            // The length byte is the report size minus its first four bytes. It is filled in after
            // all parts are appended: 16+68+2 = 86, so 82.
            report[7] = (byte)(report.Count - 4);
            tpm.Parser.AddReport(report.ToArray());
            // Gives the parser time to turn the report into frames before they are read.
            Thread.Sleep(500);
            List<Frame>[] channels = ChannelLists();
            tpm.GetData(channels);
            tpm.Stop();

            // The IMU keeps the last 15 - 12 = 3 of its 15 samples; the sensors of slots 1 and 2 get 26 - 20 = 6.
            Assert.Equal(3, channels[8].First().data.Length);
            Assert.Equal(6, channels[0].First().data.Length);
        }

        [Fact]
        public void DataloggerFileOnTheVolumeIsDownloadedIntoItsChannels()
        {
            TpmMassStorage volume = tpm.MassStorageDevice;
            // Single fails unless the data directory holds exactly one file.
            FileInfo file = volume.DataDirectory.GetFiles().Single();
            string protocol;
            int set, rep;
            DateTime date;
            Assert.True(ProtocolFile.ParseDataloggerFilename(file.Name, out protocol, out set, out rep, out date));
            Assert.Equal("Walk", protocol);
            Assert.True(volume.ContainsDataForProtocol("Walk.prot"));

            // Download: the live stream stops and the reports after the file's header go to the parser.
            tpm.StopMonitorMode();
            tpm.UsingDataloggerData = true;
            try
            {
                Thread.Sleep(200);
                // Both lists are emptied inside one lock, so the count waited for below counts
                // only frames parsed from the file.
                lock (tpm.Parser.SensorFramesComplete)
                {
                    tpm.Parser.SensorFrames.Clear();
                    tpm.Parser.SensorFramesComplete.Clear();
                }
                byte[] bytes = File.ReadAllBytes(file.FullName);
                // Byte 1 gives the header length after the first two bytes, and the file's reports
                // follow in 64-byte chunks. If bytes[1] is 30, reports start at 32, 96 and so on.
                // A short last chunk is passed as it stands.
                for (int at = 2 + bytes[1]; at < bytes.Length; at += 64)
                    tpm.Parser.AddReport(bytes.Skip(at).Take(64).ToArray());
                ConnectedTpm.Wait(() => tpm.Parser.SensorFramesComplete.Count == 40);

                Assert.True(tpm.Config(12, 16, Mask(3), false, false, false, 1, false));
                List<Frame>[] channels = ChannelLists();
                List<AccFrame> acc = new List<AccFrame>();
                tpm.GetDataloggerData(channels, acc);

                Assert.All(channels, channel => Assert.Equal(40, channel.Count));
                CheckChannels(channels, 40);
                Assert.Equal(40, acc.Count);
                // Here the first sample of each axis is compared, not the second as in the
                // streaming test.
                Assert.Equal(new float[] { 600 * 64 - 32768, 0, 424 * 64 - 32768 }, acc[39].data.Select(axis => axis[0]).ToArray());
            }
            finally
            {
                // Restores the live stream even if an assertion above failed.
                tpm.UsingDataloggerData = false;
                tpm.StartMonitorMode();
            }
        }

        [Fact]
        public void PairingASensorGivesItsSerialFirmwareAndType()
        {
            uint id;
            ushort fw;
            byte type;
            tpm.StopMonitorMode();
            try
            {
                // Monitor mode is stopped around pairing and restored in finally, whatever
                // PairSensor returns.
                Assert.True(tpm.PairSensor(5, out id, out fw, out type));
            }
            finally
            {
                tpm.StartMonitorMode();
            }
            Assert.Equal(0xA205u, id);
            Assert.Equal(0x3008, fw);
            Assert.Equal(1, type);
        }

        [Fact]
        public void ACommandTheUnitNeverAnswersFails()
        {
            // The stand-in unit, detached from the TPM's link, takes commands but its replies go nowhere.
            HipBaseComms comms = (HipBaseComms)typeof(TPM).GetField("comms", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tpm);
            Type deviceType = typeof(HipBaseComms).Assembly.GetType("TPMComms.TpmDevice");
            object device = deviceType.GetField("Instance").GetValue(null);
            tpm.StopMonitorMode();
            deviceType.GetMethod("Detach").Invoke(device, new object[] { comms });
            // The command runs on a task so that a wait that never ends is bounded by the 10 s
            // limit below.
            Task<bool> send = Task.Run(() => tpm.SendDigitalIOPinConfigCommands());
            try
            {
                Assert.True(send.Wait(10000));
                Assert.False(send.Result);
            }
            finally
            {
                deviceType.GetMethod("Attach").Invoke(device, new object[] { comms });
                // A wait still held is let go by one reply, so the TPM's later commands get their own.
                if (!send.IsCompleted)
                    deviceType.GetMethod("Receive").Invoke(device, new object[] { new byte[] { 0x01, 0x06, 0x00, 0, 0, 0, 0 } });
                send.Wait();
                tpm.StartMonitorMode();
            }
        }

        [Fact]
        public void ConfigCheckFindsThePairedSensorsAndMissesAnAbsentOne()
        {
            // Slots 1 to 3 are all paired, so every enabled sensor is found.
            Assert.True(tpm.Config(12, Mask(3), false, false, 0, false));
            Assert.True(new ConfigCheck(tpm).AllSensorsPresent());

            bool[] mask = Mask(3);
            // Index 28 is the first channel of slot 8, where no sensor is paired, so the check
            // must report one missing.
            mask[7 * 4] = true;
            Assert.True(tpm.Config(16, mask, false, false, 0, false));
            Assert.False(new ConfigCheck(tpm).AllSensorsPresent());
        }
    }
}

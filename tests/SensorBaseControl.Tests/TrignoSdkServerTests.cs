using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using OrientationFilter;
using Xunit;

namespace SensorBaseControl.Tests
{
    /// <summary>
    /// The SDK server of the base control program, driven over TCP on 127.0.0.1 as a client program
    /// does, with the program itself running on one stand-in base: slot 1 an EMG sensor (type 0,
    /// 10 Hz sine), slot 2 an IMU sensor at rest (type 11), slot 3 an IMU sensor turning, its EMG
    /// a 2 Hz sine; both IMU sensors in the IMU sample mode. The base's stop trigger input
    /// fires 1.5 s into a run that arms it.
    /// </summary>
    public class TrignoSdkServerTests : IClassFixture<TrignoSdkServerTests.Base>
    {
        public class Base : SdkServer
        {
            public Base() : base("<SimulatedBases><Base StopTrigger=\"1.5\"><Sensor Slot=\"1\" Type=\"0\" />" +
                "<Sensor Slot=\"2\" Type=\"11\" Amplitude=\"0\" /><Sensor Slot=\"3\" Type=\"11\" Frequency=\"2\" /></Base></SimulatedBases>", 2, 3)
            {
            }
        }

        [Fact]
        public void CommandsAnswerFromTheBase()
        {
            using (SdkClient c = new SdkClient())
            using (SdkClient other = new SdkClient())
            {
                Assert.Equal("Evrelix Trigno System Digital Protocol Version 3.5.9 ", c.Banner);
                string[,] replies =
                {
                    { "VERSION?", "3.5.9" }, { "BASES?", "1" }, { "FRAME INTERVAL?", "0.0135" },
                    { "SENSOR 1 TYPE?", "A" }, { "SENSOR 2 TYPE?", "L" }, { "SENSOR 3 SERIAL?", "SID-1003" },
                    { "SENSOR 1 FIRMWARE?", "30-20" }, 
                    { "SENSOR 1 PAIRED?", "YES" }, { "SENSOR 5 PAIRED?", "NO" }, { "SENSOR 1 ACTIVE?", "YES" },
                    { "SENSOR 5 TYPE?", "INVALID SENSOR NUMBER. INFORMATION ONLY AVAILABLE FOR SENSORS THAT ARE CURRENTLY PAIRED" },
                    { "SENSOR 17 TYPE?", "INVALID SENSOR NUMBER." },
                    { "SENSOR 1 EMGCHANNELCOUNT?", "1" }, { "SENSOR 1 AUXCHANNELCOUNT?", "3" },
                    { "SENSOR 2 CHANNELCOUNT?", "10" }, { "SENSOR 2 AUXCHANNELCOUNT?", "9" }, { "SENSOR 3 STARTINDEX?", "3" },
                    { "SENSOR 1 CHANNEL 1 SAMPLES?", "26" }, { "SENSOR 2 CHANNEL 1 SAMPLES?", "15" },
                    { "SENSOR 2 CHANNEL 2 UNITS?", "g" }, { "SENSOR 2 CHANNEL 10 UNITS?", "uT" },
                    { "SENSOR 2 CHANNEL 11 UNITS?", "INVALID CHANNEL NUMBER" }, { "SENSOR 2 CHANNEL 0 UNITS?", "INVALID CHANNEL NUMBER" },
                    // The old SDK's modes 1-4 of a sensor type below 14, kept as its sampling mode.
                    { "SENSOR 1 SETMODE 1", "Sensor 1 set to MODE 1" }, { "SENSOR 1 MODE?", "1" },
                    { "SENSOR 1 SETMODE 2", "Sensor 1 set to MODE 2" }, { "SENSOR 1 MODE?", "2" },
                    { "SENSOR 1 SETRANGE LOW", "SENSOR TYPE 0 DOES NOT SUPPORT SETTING RANGE" },
                    { "BASE FIRMWARE?", "Firmware: MA2906-BE1502-DS0801-US2003-DA0900" + Environment.NewLine },
                    { "BASE SERIAL?", "BID: 1001" + Environment.NewLine },
                    { "TRIGGER START ON", "OK" }, { "TRIGGER?", "START ON STOP OFF" }, { "TRIGGER START OFF", "OK" },
                    { "ENDIAN BIG", "OK" }, { "ENDIANNESS?", "BIG" }, { "ENDIAN LITTLE", "OK" },
                    { "UPSAMPLE OFF", "OK" }, { "UPSAMPLING?", "UPSAMPLING OFF" }, { "RATE EMG", 1925.9259f.ToString() },
                    { "UPSAMPLE ON", "OK" }, { "RATE EMG", "2000" }, { "RATE AUX", 148.14815f.ToString() },
                    { "BACKWARDS COMPATIBILITY?", "YES" }, { "MASTER?", "YES" }, { "SLAVE?", "NO" },
                    { "ORIENTATION FILTER ZERO", "ZERO" }, { "ORIENTATION FILTER VERSION?", "3.5.9" },
                    { "ORIENTATION DATA FORMAT?", "QUAT" }, { "HELLO", "INVALID COMMAND" },
                    // A command without its argument is refused.
                    { "ORIENTATION PATH", "INVALID COMMAND" }, { "ORIENTATION FILTER", "INVALID COMMAND" }, { "BACKWARDS COMPATIBILITY", "CANNOT COMPLETE" },
                    { "SENSOR 1", "CANNOT COMPLETE" }, { "SENSOR 1 SETMODE", "CANNOT COMPLETE" }, { "SENSOR 1 CHANNEL", "CANNOT COMPLETE" },
                };
                for (int i = 0; i < replies.GetLength(0); i++)
                    Assert.Equal(replies[i, 0] + " -> " + replies[i, 1], replies[i, 0] + " -> " + c.Send(replies[i, 0]));

                // The second connection is a slave until it takes over; when the master leaves,
                // the first one left becomes master.
                Assert.Equal("NO", other.Send("MASTER?"));
                Assert.Equal("CONNECTION NOT MASTER", other.Send("START"));
                Assert.Equal("NEW MASTER", other.Send("MASTER"));
                Assert.Equal("YES", c.Send("SLAVE?"));
                Assert.Equal("BYE", other.Send("QUIT"));
                c.WaitFor("MASTER?", "YES");
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }

        [Fact]
        public void PairingThroughTheServerFillsTheSlot()
        {
            using (SdkClient c = new SdkClient())
            {
                Assert.Equal("PAIR INITIATED, PRESS AND HOLD SENSOR BUTTON TO COMPLETE PAIR", c.Send("SENSOR 16 PAIR"));
                Assert.Equal("SENSOR 16 PAIR COMPLETE", c.Read());
                c.WaitFor("SENSOR 16 PAIRED?", "YES");
                Assert.Equal("SID-9000", c.Send("SENSOR 16 SERIAL?"));
                Assert.Equal("A", c.Send("SENSOR 16 TYPE?"));
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }

        // A sine of the given frequency and amplitude, sampled at the given rate: its extremes,
        // once the upsampling filter has settled, and how often it swings from one half to the other.
        internal static void AssertSine(IEnumerable<float> samples, double rate, double hz, double amplitude)
        {
            float[] s = samples.Skip((int)(rate / 4)).ToArray();
            Assert.InRange(s.Max(), amplitude * 0.95, amplitude * 1.05);
            Assert.InRange(s.Min(), -amplitude * 1.05, -amplitude * 0.95);
            int swings = 0, half = 0;
            foreach (float v in s.Where(v => Math.Abs(v) > amplitude / 2))
                if (Math.Sign(v) != half)
                {
                    swings += half == 0 ? 0 : 1;
                    half = Math.Sign(v);
                }
            Assert.InRange(swings, 2 * hz * s.Length / rate - 2, 2 * hz * s.Length / rate + 2);
        }

        [Fact]
        public void StartStreamsEachPortAndStopOrTheStopTriggerEndsTheRun()
        {
            using (SdkClient c = new SdkClient())
            {
                // Each word the base sends is 32768 + 2000 sin(2 pi f t) counts: 3.3 V over 16 bits,
                // divided by the channel's gain.
                Func<string, double> volts = gain => 2000 * 3.3 / 65535 / double.Parse(c.Send(gain));
                double emg = volts("SENSOR 1 CHANNEL 1 GAIN?"), acc = volts("SENSOR 1 CHANNEL 2 GAIN?"), imEmg = volts("SENSOR 3 CHANNEL 1 GAIN?");
                float[][] emgRows, auxRows, imEmgRows, imAuxRows;
                using (SdkData d = new SdkData())
                {
                    Assert.Equal("OK", c.Send("START"));
                    Thread.Sleep(2500);
                    Assert.Equal("OK", c.Send("STOP"));
                    Thread.Sleep(500);
                    emgRows = d.Rows(0, 16);
                    auxRows = d.Rows(1, 48);
                    imEmgRows = d.Rows(2, 16);
                    imAuxRows = d.Rows(3, 144);
                }

                // EMG upsampled to 2000 Hz on both EMG ports, the other channels at 148 Hz.
                Assert.InRange(emgRows.Length / (double)auxRows.Length, 2000 / 148.15 * 0.97, 2000 / 148.15 * 1.03);
                Assert.Equal(emgRows.Length, imEmgRows.Length);
                Assert.Equal(auxRows.Length, imAuxRows.Length);
                AssertSine(emgRows.Select(r => r[0]), 2000, 10, emg);
                AssertSine(auxRows.Select(r => r[0]), 148.15, 10, acc);
                AssertSine(imEmgRows.Select(r => r[2]), 2000, 2, imEmg);
                // Unpaired slots send zeros; an IMU sensor has no place on the classic ports.
                Assert.All(emgRows, r => Assert.All(r.Skip(1).Take(14), v => Assert.Equal(0f, v)));
                // The sensor at rest feels 1 g along Z, does not turn, and reads the field
                // (20, 0, -40) uT, which its channel decodes without truncating to whole uT (the
                // magnetometer upsampled).
                float[] rest = imAuxRows.Last().Skip(9).Take(9).ToArray();
                Assert.Equal(new[] { 0f, 0f, 1f, 0f, 0f, 0f }, rest.Take(6));
                Assert.Equal(new[] { 20.0, 0, -40 }, rest.Skip(6).Select(v => Math.Round(v)));

                using (SdkData d = new SdkData())
                {
                    Assert.Equal("OK", c.Send("TRIGGER STOP ON"));
                    Assert.Equal("OK", c.Send("START"));
                    Assert.Equal("STOPPED", c.Read());
                    Assert.Equal("OK", c.Send("TRIGGER STOP OFF"));
                    Assert.Equal("CANNOT COMPLETE", c.Send("STOP"));
                }
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }

        /// <summary>
        /// A calibration file as the calibration wizard saves it (CaldaVel's FileManagement): for
        /// the given sensor (slot 2 by default) a magnetometer recording turned all round an
        /// ellipsoid, and its accelerometer offsets in the first row.
        /// </summary>
        internal static string CalibrationFile(int sensor = 2)
        {
            string sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            StringBuilder csv = new StringBuilder(string.Join(sep, new[] { "MAGX_", "MAGY_", "MAGZ_", "ACCOFFSETX_", "ACCOFFSETY_", "ACCOFFSETZ_" }.Select(h => h + (sensor - 1))) + Environment.NewLine);
            for (int i = 0; i < 200; i++)
            {
                double th = Math.Acos(1 - 2 * (i + 0.5) / 200), ph = i * 2.4;
                csv.Append((float)(40 * Math.Sin(th) * Math.Cos(ph) + 5) + sep + (float)(30 * Math.Sin(th) * Math.Sin(ph) - 3) + sep + (float)(35 * Math.Cos(th) + 2) + sep);
                csv.Append(i == 0 ? 0.01f + sep + -0.02f + sep + 0.03f : 0 + sep + 0 + sep + 0).Append(Environment.NewLine);
            }
            string file = Path.Combine(Path.GetTempPath(), "SdkCalibration." + Process.GetCurrentProcess().Id + ".csv");
            File.WriteAllText(file, csv.ToString());
            return file;
        }

        [Fact]
        public void OrientationFilterStreamsTheQuaternionOrAnglesOfTheSensorAtRest()
        {
            using (SdkClient c = new SdkClient())
            using (SdkData d = new SdkData())
            {
                try
                {
                    Assert.Equal("OK", c.Send("ORIENTATION PATH '" + CalibrationFile() + "'"));
                    Assert.Equal("OK", c.Send("ORIENTATION DATA QUAT"));
                    Assert.Equal("ON", c.Send("ORIENTATION FILTER ON"));
                    Assert.Equal("YES", c.Send("ORIENTATION FILTER?"));
                    Assert.Equal("OK", c.Send("START"));

                    // Five values per slot: the quaternion w, x, y, z and whether the filter has
                    // converged, which takes the gyroscope calibration about 13 s of rest.
                    Stopwatch sw = Stopwatch.StartNew();
                    float[] row = null;
                    while (sw.ElapsedMilliseconds < 40000 && (row == null || row[9] != 1))
                    {
                        Thread.Sleep(500);
                        row = d.Rows(3, 80).LastOrDefault();
                    }
                    float[] q = row.Skip(5).Take(4).ToArray();
                    Assert.Equal(1f, row[9]);
                    Assert.Equal(1, Math.Sqrt(q.Sum(v => v * v)), 3);
                    Assert.InRange(Math.Abs(q[0]), 0, 0.99);
                    // A sensor with no IMU keeps the identity.
                    Assert.Equal(new[] { 1f, 0, 0, 0, 0 }, row.Take(5));

                    // Switched to angles while running: roll, pitch, yaw and two zeros.
                    Assert.Equal("OK", c.Send("ORIENTATION DATA PRY"));
                    Thread.Sleep(1000);
                    float[] pry = d.Rows(3, 80).Last().Skip(5).Take(5).ToArray();
                    double[] expected = new CoordinateConversion().GetEulerAngles(q.Select(v => (double)v).ToArray());
                    for (int i = 0; i < 3; i++)
                        Assert.InRange(pry[i], expected[i] - 0.5, expected[i] + 0.5);
                    Assert.Equal(new[] { 0f, 0f }, pry.Skip(3));
                    Assert.Equal("OK", c.Send("STOP"));
                }
                finally
                {
                    c.Send("ORIENTATION FILTER OFF");
                    c.Send("ORIENTATION DATA QUAT");
                }
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }

        [Fact]
        public void OrientationFilterSwitchedOnWhileRunningWaitsForTheNextStart()
        {
            using (SdkClient c = new SdkClient())
            using (SdkData d = new SdkData())
            {
                try
                {
                    Assert.Equal("OK", c.Send("START"));
                    Assert.Equal("ON", c.Send("ORIENTATION FILTER ON"));
                    Thread.Sleep(1500);
                    Assert.Equal("OK", c.Send("STOP"));
                }
                finally
                {
                    c.Send("ORIENTATION FILTER OFF");
                }
                // The IMU port kept its nine raw channels a slot: the sensor at rest feels 1 g along Z.
                Assert.Equal(new[] { 0f, 0f, 1f, 0f, 0f, 0f }, d.Rows(3, 144).Last().Skip(9).Take(6));
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }
    }

    /// <summary>
    /// The SDK server on two stand-in bases of eight slots each, joined by the trigger cable. Base 1
    /// (sensors 1-8): an EMG sensor in slot 1 (10 Hz) and an Avanti sensor in slot 3; base 2
    /// (sensors 17-24): an EMG sensor in slot 1 (5 Hz, firmware 30-21), an IMU sensor at rest in
    /// slot 2, in the IMU sample mode, and an Avanti sensor in slot 3.
    /// </summary>
    public class TwoBaseSdkServerTests : IClassFixture<TwoBaseSdkServerTests.Bases>
    {
        public class Bases : SdkServer
        {
            public Bases() : base("<SimulatedBases><Base Slots=\"8\"><Sensor Slot=\"1\" Type=\"0\" /><Sensor Slot=\"3\" Type=\"14\" /></Base>" +
                "<Base Slots=\"8\"><Sensor Slot=\"1\" Type=\"0\" Frequency=\"5\" Firmware=\"3021\" /><Sensor Slot=\"2\" Type=\"11\" Amplitude=\"0\" />" +
                "<Sensor Slot=\"3\" Type=\"14\" /></Base></SimulatedBases>", 18)
            {
            }
        }

        [Fact]
        public void SensorCommandsAnswerForTheSensorOfTheirBase()
        {
            using (SdkClient c = new SdkClient())
            {
                string[,] replies =
                {
                    { "BASES?", "2" }, { "SENSOR 17 SERIAL?", "SID-2001" }, { "SENSOR 17 FIRMWARE?", "30-21" },
                    { "SENSOR 18 TYPE?", "L" }, { "SENSOR 18 CHANNELCOUNT?", "10" }, { "SENSOR 18 AUXCHANNELCOUNT?", "9" },
                    { "SENSOR 18 CHANNEL 10 UNITS?", "uT" }, { "SENSOR 18 STARTINDEX?", "18" },
                    { "SENSOR 9 PAIRED?", "INVALID SENSOR NUMBER." },
                    { "SENSOR 17 SETMODE 1", "Sensor 17 set to MODE 1" }, { "SENSOR 17 MODE?", "1" },
                    { "SENSOR 17 SETMODE 2", "Sensor 17 set to MODE 2" }, { "SENSOR 17 MODE?", "2" },
                    { "SENSOR 19 SETMODE 2", "SENSOR 19 SET TO MODE 2" }, { "SENSOR 19 MODE?", "2" },
                    { "SENSOR 19 SETRANGE LOW", "SENSOR 19 RANGE SET TO LOW" }, { "SENSOR 19 RANGE?", "SENSOR 19 SET TO LOW RANGE" },
                    { "SENSOR 19 SETRANGE HIGH", "SENSOR 19 RANGE SET TO HIGH" },
                    { "SENSOR 19 SETBANDWIDTH WIDE", "SENSOR 19 BANDWIDTH SET TO WIDE" },
                    { "SENSOR 19 BANDWIDTH?", "SENSOR 19 SET TO WIDE BANDWIDTH" },
                    { "SENSOR 19 SETBANDWIDTH NARROW", "SENSOR 19 BANDWIDTH SET TO NARROW" },
                    { "SENSOR 19 SETRANGE", "CANNOT COMPLETE" }, { "SENSOR 19 SETBANDWIDTH", "CANNOT COMPLETE" },
                };
                for (int i = 0; i < replies.GetLength(0); i++)
                    Assert.Equal(replies[i, 0] + " -> " + replies[i, 1], replies[i, 0] + " -> " + c.Send(replies[i, 0]));
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }

        [Fact]
        public void PairingASensorOfTheSecondBaseFillsItsSlotThere()
        {
            using (SdkClient c = new SdkClient())
            {
                // Sensor 20 is slot 4 of base 2, whose pairing sensor is SID-9100; slot 4 of base 1
                // stays empty.
                Assert.Equal("PAIR INITIATED, PRESS AND HOLD SENSOR BUTTON TO COMPLETE PAIR", c.Send("SENSOR 20 PAIR"));
                Assert.Equal("SENSOR 20 PAIR COMPLETE", c.Read());
                c.WaitFor("SENSOR 20 PAIRED?", "YES");
                Assert.Equal("SID-9100", c.Send("SENSOR 20 SERIAL?"));
                Assert.Equal("NO", c.Send("SENSOR 4 PAIRED?"));
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }

        [Fact]
        public void StartStreamsTheSensorsOfBothBasesAndFiltersTheOrientationOfEach()
        {
            using (SdkClient c = new SdkClient())
            {
                Func<int, double> volts = n => 2000 * 3.3 / 65535 / double.Parse(c.Send("SENSOR " + n + " CHANNEL 1 GAIN?"));
                double emg1 = volts(1), emg17 = volts(17);
                float[][] emgRows, imAuxRows;
                using (SdkData d = new SdkData())
                {
                    Assert.Equal("OK", c.Send("START"));
                    Thread.Sleep(2500);
                    Assert.Equal("OK", c.Send("STOP"));
                    Thread.Sleep(500);
                    emgRows = d.Rows(0, 32);
                    imAuxRows = d.Rows(3, 288);
                }

                // Sixteen columns a base: base 2's first sensor in column 17, its IMU sensor on the
                // IMU port after 17 others, all at their rates.
                TrignoSdkServerTests.AssertSine(emgRows.Select(r => r[0]), 2000, 10, emg1);
                TrignoSdkServerTests.AssertSine(emgRows.Select(r => r[16]), 2000, 5, emg17);
                Assert.Equal(new[] { 0f, 0f, 1f, 0f, 0f, 0f }, imAuxRows.Last().Skip(17 * 9).Take(6));

                using (SdkData d = new SdkData())
                {
                    try
                    {
                        Assert.Equal("OK", c.Send("ORIENTATION PATH '" + TrignoSdkServerTests.CalibrationFile(18) + "'"));
                        Assert.Equal("ON", c.Send("ORIENTATION FILTER ON"));
                        Assert.Equal("OK", c.Send("START"));
                        Thread.Sleep(3000);
                        Assert.Equal("OK", c.Send("STOP"));
                        Thread.Sleep(500);
                    }
                    finally
                    {
                        c.Send("ORIENTATION FILTER OFF");
                    }
                    // Five values a slot: the IMU sensor of base 2 turned away from the identity,
                    // the EMG sensor beside it kept there.
                    float[] row = d.Rows(3, 160).Last();
                    Assert.Equal(1, Math.Sqrt(row.Skip(17 * 5).Take(4).Sum(v => v * v)), 3);
                    Assert.InRange(Math.Abs(row[17 * 5]), 0, 0.99);
                    Assert.Equal(new[] { 1f, 0, 0, 0 }, row.Skip(16 * 5).Take(4));
                }
                Assert.Equal("BYE", c.Send("QUIT"));
            }
        }
    }
}

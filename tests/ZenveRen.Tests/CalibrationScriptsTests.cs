using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using OrientationFilter;
using SensorBaseControl.Tests;
using Xunit;
using ZenveRen.Scripting;
using ZenveRen.Sessions;
using ZenveRen.Utilities;

namespace ZenveRen.Tests
{
    /// <summary>
    /// The calibration scripts, run as the calibration wizard runs them, against the SDK server of
    /// the base control program running on one stand-in base: slot 1 an EMG sensor, slot 2 an IMU
    /// sensor (type 11) at rest, slot 3 an IMU sensor turning about two axes, slot 4 an Avanti
    /// sensor (type 14), which the server names by a letter the client does not know. The timed
    /// recordings are shortened to 3 s.
    /// </summary>
    public class CalibrationScriptsTests : IClassFixture<CalibrationScriptsTests.Base>
    {
        public class Base : SdkServer
        {
            public Base() : base("<SimulatedBases><Base><Sensor Slot=\"1\" Type=\"0\" /><Sensor Slot=\"2\" Type=\"11\" Amplitude=\"0\" />" +
                "<Sensor Slot=\"3\" Type=\"11\" /><Sensor Slot=\"4\" Type=\"14\" /></Base></SimulatedBases>", 2, 3)
            {
            }
        }

        static SdkDataCollection Connect()
        {
            SdkDataCollection sdk = new SdkDataCollection { ServerUrl = "127.0.0.1" };
            Assert.Equal(SdkDataCollection.ConnectionStatus.CONNECTED, sdk.Connect());
            return sdk;
        }

        [Fact]
        public void CalibrateAccGivesTheOffsetsOfTheSensorAtRest()
        {
            SdkDataCollection sdk = Connect();
            try
            {
                Assert.Equal(new[] { SdkDataCollection.SensorTypes.OTHER_TRIGNO, SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU,
                    SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU, SdkDataCollection.SensorTypes.OTHER_TRIGNO, SdkDataCollection.SensorTypes.NO_SENSOR }, sdk.Sensors.Take(5).ToArray());
                AccCalSession session = new AccCalSession { SessionProgress = new Progress(3, 500) };
                session.UpdateSessionSensors(sdk);
                Assert.Equal(new[] { 1, 2 }, session.SensorsInSessionIdx);

                new CalibrateAcc(sdk, session).RunCalibration(1);
                sdk.GetAccData(ref session.MeasurementGroup[1], 1);

                // Some 3.5 to 4.5 s at 148 Hz, gravity along Z.
                Assert.InRange(session.MeasurementGroup[1].Count(), 450, 750);
                Assert.Equal(new[] { 0f, 0f, 1f }, CalculateAccOffsets.Calculate(session.MeasurementGroup[1]));
            }
            finally
            {
                sdk.Disconnect();
            }
        }

        [Fact]
        public void CalibrateMagScoresTheRecordingOfTheMovingSensor()
        {
            SdkDataCollection sdk = Connect();
            try
            {
                MagCalSession session = new MagCalSession { SessionProgress = new Progress(3, 500) };
                session.UpdateSessionSensors(sdk);
                new CalibrateMag(sdk, session).RunCalibration(2);

                // The scores are those of what the server streamed for slot 3, which turned the
                // field of some 45 uT all round: a close fit, and a wide spread.
                MeasurementSet<float> recording = sdk.ImuMagData[2];
                Assert.InRange(recording.Count(), 450, 750);
                Assert.True(recording.Min(m => m.Z) < -30 && recording.Max(m => m.Z) > 30);
                MagCalibration expected = new MagCalibration(recording.Select(m => (double)m.X).ToArray(),
                    recording.Select(m => (double)m.Y).ToArray(), recording.Select(m => (double)m.Z).ToArray());
                Assert.Equal(new[] { false, true }, session.HasData);
                Assert.InRange(session.FitGoodness[1], 0, 10);
                Assert.InRange(session.DataSpread[1], 50, 100);
                Assert.Equal(expected.GetFitGoodness(), session.FitGoodness[1]);
                Assert.Equal(expected.GetDataSpread(), session.DataSpread[1]);
                Assert.Equal(expected.SpikeDetector(), session.SpikeCount[1]);
                Assert.Equal(expected.DetectOutliers(), session.OutlierDetected[1]);
            }
            finally
            {
                sdk.Disconnect();
            }
        }

        /// <summary>
        /// The calibration file the wizard saves (CaldaVel's FileManagement) for the sensor at rest:
        /// a magnetometer recording turned all round an ellipsoid, and its accelerometer offsets.
        /// </summary>
        static string CalibrationFile(SdkDataCollection sdk)
        {
            MagCalSession mag = new MagCalSession();
            AccCalSession acc = new AccCalSession();
            mag.SensorsInSessionIdx.Add(1);
            acc.SensorsInSessionIdx.Add(1);
            mag.MeasurementGroup[1] = new MeasurementSet<float>(Enumerable.Range(0, 200).Select(i =>
            {
                double th = Math.Acos(1 - 2 * (i + 0.5) / 200), ph = i * 2.4;
                return new Measurement<float>((float)(40 * Math.Sin(th) * Math.Cos(ph) + 5), (float)(30 * Math.Sin(th) * Math.Sin(ph) - 3), (float)(35 * Math.Cos(th) + 2));
            }));
            acc.MeasurementGroup[1] = new MeasurementSet<float>(Enumerable.Repeat(new Measurement<float>(0.01f, -0.02f, 1.03f), 20));
            SessionManager sessions = new SessionManager();
            sessions.TaskList["mag"] = mag;
            sessions.TaskList["acc"] = acc;

            Type writer = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CaldaVel.exe")).GetType("CaldaVel.ViewModel.FileManagement");
            object files = Activator.CreateInstance(writer, sessions, sdk);
            writer.GetMethod("BuildCsv").Invoke(files, null);
            string file = Path.Combine(Path.GetTempPath(), "ZenveRenCalibration." + Process.GetCurrentProcess().Id + ".csv");
            File.WriteAllText(file, writer.GetField("mCsv", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(files).ToString());
            return file;
        }

        [Fact]
        public void StartMasterConnectionSendsTheCalibrationFileAndReceivesQuaternions()
        {
            SdkDataCollection sdk = Connect();
            try
            {
                OfSession session = new OfSession { Path = CalibrationFile(sdk) };
                StartMasterConnection master = new StartMasterConnection(sdk, session);
                master.Start(session.Path);

                // Five floats per slot: a quaternion, then whether the filter has converged, which
                // it can only once the file's magnetometer fit is in use and the gyroscope has been
                // at rest for some 13 s.
                Stopwatch sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < 40000 && !(sdk.ImuQuatData[1].Count > 0 && sdk.ImuQuatData[1].Last().Reserved == 1))
                    System.Threading.Thread.Sleep(500);
                master.Stop();

                Assert.Equal("YES", sdk.SendCommand("ORIENTATION FILTER?"));
                Assert.Equal(1, sdk.ImuQuatData[1].Last().Reserved);
                Quaternion q = sdk.ImuQuatData[1].Last().Quat;
                Assert.Equal(1, Math.Sqrt(q.ToArray().Sum(v => v * v)), 3);
                Assert.InRange(Math.Abs(q.W), 0, 0.99);
                Assert.Equal(sdk.ImuQuatData[1].Count, sdk.ImuQuatData[0].Count);
            }
            finally
            {
                sdk.Disconnect();
            }
        }
    }
}

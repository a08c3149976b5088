/*
 * Three session kinds built on SessionBase: the accelerometer and magnetometer sessions rebuild
 * the list of IMU sensor indices from the collector's sensor list, and the magnetometer session
 * sizes its per-sensor result arrays to that count. OfSession selects no sensors and starts out
 * passed.
 */
using System.Collections.Generic;

namespace ZenveRen.Sessions
{
    public class AccCalSession : SessionBase
    {
        public AccCalSession()
        {
            // CollectionTime becomes 20000, so each TickUp adds 5 percent and twenty ticks reach
            // 100.
            SessionProgress = new Progress(20.0, 1000);
        }

        /// <summary>
        /// Rebuilds SensorsInSessionIdx on each call, so each motion unit is listed
        /// once.
        /// </summary>
        public override void UpdateSessionSensors(SdkDataCollection dc)
        {
            int tally = 0;
            SensorsInSessionIdx = new List<int>();
            for(int i = 0; i < dc.Sensors.Count; i++)
            {
                //if sensor[i] is an IMU
                if(dc.Sensors[i] == SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU)
                {
                    tally++;
                    // Stores the 0-based index into dc.Sensors, so index 0 is the sensor queried
                    // as SENSOR 1.
                    SensorsInSessionIdx.Add(i);
                }
            }
            UpdateContainers(tally);
        }

        public override void UpdateContainers(int x) { }
    }

    public class MagCalSession : SessionBase
    {
        public double[] FitGoodness { get; set; }
        public double[] DataSpread { get; set; }
        public bool[] OutlierDetected { get; set; }
        public double[] SpikeCount { get; set; }
        public bool[] HasData { get; set; }
        public bool BatchCalibrate { get; set; }

        public MagCalSession()
        {
            // CollectionTime 30000 at 500 per tick: sixty TickUp calls reach 100 percent.
            SessionProgress = new Progress(30.0, 500);
        }

        public override void UpdateSessionSensors(SdkDataCollection dc)
        {
            int tally = 0;
            SensorsInSessionIdx = new List<int>();
            for (int i = 0; i < dc.Sensors.Count; i++)
            {
                //if sensor[i] is an IMU
                if (dc.Sensors[i] == SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU)
                {
                    tally++;
                    SensorsInSessionIdx.Add(i);
                }
            }
            UpdateContainers(tally);
        }

        public override void UpdateContainers(int x)
        {
            // Each array has one slot per entry of SensorsInSessionIdx and is replaced on every
            // call, so earlier values are lost.
            FitGoodness = new double[x];
            DataSpread = new double[x];
            SpikeCount = new double[x];
            OutlierDetected = new bool[x];
            HasData = new bool[x];
        }
    }

    public class OfSession : SessionBase
    {
        public string Path;
        public OfSession()
        {
            // Starts passed, so it counts toward SessionsCompleted without running.
            Passed = true;
        }

        public override void UpdateContainers(int x) { }

        public override void UpdateSessionSensors(SdkDataCollection dc) { }
    }
}

using System.Collections.Generic;

namespace OrientationFilter
{
    /// <summary>
    /// Shared surface for orientation filters: calibration routines, sample period, and the
    /// quaternion that UpdateImFilter advances.
    /// </summary>
    public abstract class ImFilterBase
    {
        

        /// <summary>
        /// ResetCalibration replaces this instance, so references held elsewhere keep pointing at
        /// the old buffer.
        /// </summary>
        public LiveCalibration liveCal;


        public bool Enabled { get; set; }

        /// <summary>
        /// Accelerometer calibration filter
        /// </summary>
        protected AccCalibration AccCal { get; set; }
        /// <summary>
        /// Gyroscope calibration filter
        /// </summary>
        protected GyroCalibration GyroCal { get; set; }
        /// <summary>
        /// Magnetometer calibration filter
        /// </summary>
        protected MagCalibration MagCal { get; set; }

        /// <summary>
        /// In ImFilter these run in list order, and any routine returning false drops the whole
        /// sample.
        /// </summary>
        public List<ICalibrationRoutine> CalibrationRoutines { get; set; }

        /// <summary>
        /// Sensor sampling time
        /// </summary>
        public float SamplePeriod { get; set; }
        /// <summary>
        /// ImFilter holds Beta at 1.3 while this is below 444.
        /// </summary>
        public int SampleNum { get; set; }

        /// <summary>
        /// The current quaternion filter state
        /// </summary>
        public Quaternion Quaternion { get; set; }

        public abstract void AddCalibrationRoutine(ICalibrationRoutine routine);
        public abstract void InitCalibration();

        public abstract void Reset();

        public abstract void ResetCalibration();






        /// <summary>
        /// The Update function (for 9 axis).
        /// Implemented by a specific filter.
        /// </summary>
        /// <param name="gx">x- Gyroscope measurement</param>
        /// <param name="gy">y- Gyroscope measurement</param>
        /// <param name="gz">z- Gyroscope measurement</param>
        /// <param name="ax">x- Accelerometer measurement</param>
        /// <param name="ay">y- Accelerometer measurement</param>
        /// <param name="az">z- Accelerometer measurement</param>
        /// <param name="mx">x- Magnetometer measurement</param>
        /// <param name="my">y- Magnetometer measurement</param>
        /// <param name="mz">z- Magnetometer measurement</param>
        public abstract void UpdateImFilter(double gx, double gy, double gz, double ax, double ay, double az, double mx, double my, double mz);



    }
}

/*
 * Learns a constant per-axis gyroscope bias with the same settle-then-subtract scheme as
 * AccCalibration, returning false until all three axes settle. Unlike AccCalibration, z is
 * corrected by its plain average, so a sensor at rest reads near zero on every axis.
 */
using System;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace OrientationFilter
{
    public class GyroCalibration : ICalibrationRoutine
    {
        /// <summary>
        /// Public, so other code can read or replace the learned averages directly.
        /// </summary>
        public RollingAverage OffsetX;
        public RollingAverage OffsetY;
        public RollingAverage OffsetZ;
        bool mXMinimized;
        bool mYMinimized;
        bool mZMinimized;

        public GyroCalibration()
        {
            mXMinimized = false;
            mYMinimized = false;
            mZMinimized = false;

            OffsetX = new RollingAverage(148);
            OffsetY = new RollingAverage(148);
            OffsetZ = new RollingAverage(148);

        }

        
        bool ICalibrationRoutine.CalibrateVals(ref double x, ref double y, ref double z)
        {

            if (!mXMinimized || !mYMinimized || !mZMinimized)
            {

                // As in AccCalibration, the average is updated on every call before the closeness
                // test.
                if (OffsetX.ApproxRollingAverage(x) && Math.Abs(x - OffsetX.Average) < .01f)
                {
                    mXMinimized = true;
                }
                if (OffsetY.ApproxRollingAverage(y) && Math.Abs(y - OffsetY.Average) < .01f)
                {
                    mYMinimized = true;
                }
                if (OffsetZ.ApproxRollingAverage(z) && Math.Abs(z - OffsetZ.Average) < .01f)
                {
                    mZMinimized = true;
                }

                return false;
            }

            // Each average is narrowed to float before it is subtracted.
            x = x - (float)OffsetX.Average;
            y = y - (float)OffsetY.Average;
            z = z - (float)OffsetZ.Average;

            return true;

        }

        void ICalibrationRoutine.GenerateCorrectionFactors()
        {
        }
    }
}

/*
 * Learns a constant per-axis offset from three-axis samples and then subtracts it. While any axis
 * is unsettled, CalibrateVals feeds every axis into its own 148-sample RollingAverage and returns
 * false, so UpdateImFilter drops that sample. An axis counts as settled once ApproxRollingAverage
 * returns true and the sample lies within 0.01 of the average, and it stays settled. The
 * three-argument constructor installs known offsets and skips learning.
 */
using System;

namespace OrientationFilter
{
    public class AccCalibration : ICalibrationRoutine
    {
        bool mXMinimized;
        bool mYMinimized;
        bool mZMinimized;

        RollingAverage mOffsetX;
        RollingAverage mOffsetY;
        RollingAverage mOffsetZ;

        public AccCalibration()
        {
            mXMinimized = false;
            mYMinimized = false;
            mZMinimized = false;


            mOffsetX = new RollingAverage(148);
            mOffsetY = new RollingAverage(148);
            mOffsetZ = new RollingAverage(148);
        }

        /// <summary>
        /// Loads existing correction factors
        /// </summary>
        /// <param name="x">Correction factor x-component</param>
        /// <param name="y">Correction factor y-component</param>
        /// <param name="z">Correction factor z-component</param>
        public AccCalibration(double x, double y, double z)
        {
            // All flags start true, so the first CalibrateVals call already applies the supplied
            // offsets.
            mXMinimized = true;
            mYMinimized = true;
            mZMinimized = true;

            mOffsetX = new RollingAverage(148);
            mOffsetY = new RollingAverage(148);
            mOffsetZ = new RollingAverage(148);

            mOffsetX.Average = x;
            mOffsetY.Average = y;
            mOffsetZ.Average = z;

        }


        bool ICalibrationRoutine.CalibrateVals(ref double x, ref double y, ref double z)
        {

            if (!mXMinimized || !mYMinimized || !mZMinimized)
            {

                // ApproxRollingAverage runs first in each test, so every axis keeps absorbing
                // samples until all three settle, even one that has already settled.
                if (mOffsetX.ApproxRollingAverage(x) && Math.Abs(x-mOffsetX.Average)<.01f)
                {
                    mXMinimized = true;
                }
                if (mOffsetY.ApproxRollingAverage(y) && Math.Abs(y - mOffsetY.Average) < .01f)
                {
                    mYMinimized = true;
                }
                if (mOffsetZ.ApproxRollingAverage(z) && Math.Abs(z - mOffsetZ.Average) < .01f)
                {
                    mZMinimized = true;
                }

                return false;
            }

            x = x - (float)mOffsetX.Average;
            y = y - (float)mOffsetY.Average;
            // Subtracting the average minus one keeps 1 on z. With a learned z average of 0.98, a
            // reading of 0.98 becomes 0.98 - (0.98 - 1) = 1.0.
            z = z - ((float)mOffsetZ.Average - 1);


            return true;




        }

        void ICalibrationRoutine.GenerateCorrectionFactors()
        {
            

        }
    }
}

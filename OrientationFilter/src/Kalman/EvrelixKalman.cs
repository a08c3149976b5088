/*
 * Computes an orientation quaternion from accelerometer and magnetometer samples. Routines are
 * registered with AddCalibrationRoutine, and InitCalibration asks each one to generate its
 * correction factors, but only while Enabled. Each UpdateImFilter call remaps the accelerometer
 * axes and lets the routines correct values in place. It then replaces Quaternion with the
 * FactoredQuaternion.FQA result, and Reset restores a default Quaternion.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Analysis.Dsp.Filters;

namespace OrientationFilter.Kalman
{
    public class EvrelixKalman : ImFilterBase
    {
        #region Private members
        IirFilterBase mAccFilter;
        IirFilterBase mMagFilter;
        #endregion

        #region Public members
        public EvrelixKalman(float samplePeriod)
        {
            SamplePeriod = samplePeriod;
            Quaternion = new Quaternion();
            SampleNum = 0;
            CalibrationRoutines = new List<ICalibrationRoutine>();

            // The sampling rate passed is the reciprocal of samplePeriod, e.g. 0.01 s gives 100
            // Hz.
            mAccFilter = new ButterworthLowpassFilter(3, 1 / samplePeriod, 1);
            mMagFilter = new ButterworthLowpassFilter(2, 1 / samplePeriod, 9);
        }
        #endregion

        public override void AddCalibrationRoutine(ICalibrationRoutine routine)
        {
            CalibrationRoutines.Add(routine);
        }

        public override void InitCalibration()
        {
            if (!Enabled)
                return;

            foreach (var routine in CalibrationRoutines)
                routine.GenerateCorrectionFactors();
        }

        public override void Reset()
        {
            Quaternion = new Quaternion();
        }

        public override void ResetCalibration()
        {
            throw new NotImplementedException();
        }
       
        public override void UpdateImFilter(double gx, double gy, double gz, double ax, double ay, double az, double mx, double my, double mz)
        {
            // X and Y swap places and both change sign, and Z changes sign again when passed to
            // FQA; the gyro arguments are not read.
            double AccX = -ay;
            double AccY = -ax;
            double AccZ = az;
            bool calibrated = true;

            foreach (var calibrationRoutine in CalibrationRoutines)
            {
                if (calibrationRoutine is AccCalibration)
                    calibrated = calibrationRoutine.CalibrateVals(ref AccX, ref AccY, ref AccZ);
                if (calibrationRoutine is MagCalibration)
                    calibrated = calibrationRoutine.CalibrateVals(ref mx, ref my, ref mz);
                // A routine returning false ends the update and keeps the previous Quaternion. A
                // routine of neither type leaves the last result in place.
                if (!calibrated)
                    return;
            }

            Quaternion = FactoredQuaternion.FQA(AccX, AccY, -AccZ, mx, my, mz);
        }
    }
}

using System.Collections.Generic;

namespace OrientationFilter
{
    /// <summary>
    /// Magnetometer calibration refitted while the sensor runs (fed by LiveCalibration). A new fit
    /// of the ten parameters (hard-iron offset, symmetric soft-iron matrix, field strength) replaces
    /// the current one only when its fit error is below the current one, which LiveCalibration ages
    /// upwards sample by sample.
    /// </summary>
    public class DynamicMagCalibration
    {
        /// <summary>
        /// Fit error of the calibration in use, in percent (MagCalibration.GetFitGoodness); 100
        /// while there is none.
        /// </summary>
        public double FitErrorPercentage { get; set; }

        MagCalibration mCalibration;

        public DynamicMagCalibration()
        {
            FitErrorPercentage = 100;
        }

        public void TenParameterCalibration(int sensorNum, List<double> mx, List<double> my, List<double> mz, double fitErrorPct)
        {
            var calibration = new MagCalibration(mx.ToArray(), my.ToArray(), mz.ToArray());
            calibration.GenerateCorrectionFactors();
            double fitError = calibration.GetFitGoodness();
            if (fitError < fitErrorPct)
            {
                mCalibration = calibration;
                FitErrorPercentage = fitError;
            }
        }
    }
}

using System;
using System.Linq;
using Xunit;

namespace OrientationFilter.Tests
{
    public class OrientationFilterTests
    {
        // The simulated magnetometer: soft iron (symmetric) and hard iron applied to a field of
        // strength 50.
        static readonly double[,] SoftIron = { { 1.2, 0.1, -0.05 }, { 0.1, 0.9, 0.08 }, { -0.05, 0.08, 1.05 } };
        static readonly double[] HardIron = { 12, -7, 20 };
        const double Field = 50;

        static double[] Distort(double[] f)
        {
            return Enumerable.Range(0, 3).Select(r => SoftIron[r, 0] * f[0] + SoftIron[r, 1] * f[1] + SoftIron[r, 2] * f[2] + HardIron[r]).ToArray();
        }

        /// <summary>
        /// Field directions along a spiral of ten turns from +z down to maxAngle degrees from it,
        /// as the sensor is turned around.
        /// </summary>
        static double[][] Directions(int n, double maxAngle)
        {
            double minCos = Math.Cos(maxAngle * Math.PI / 180);
            return Enumerable.Range(0, n).Select(i =>
            {
                double z = 1 - (1 - minCos) * (i + 0.5) / n;
                double r = Math.Sqrt(1 - z * z), phi = 20 * Math.PI * i / n;
                return new[] { r * Math.Cos(phi), r * Math.Sin(phi), z };
            }).ToArray();
        }

        static double[][] Recording(double[][] directions)
        {
            return directions.Select(d => Distort(d.Select(v => Field * v).ToArray())).ToArray();
        }

        static MagCalibration Calibration(double[][] raw)
        {
            return new MagCalibration(raw.Select(m => m[0]).ToArray(), raw.Select(m => m[1]).ToArray(), raw.Select(m => m[2]).ToArray());
        }

        [Fact]
        public void StillLevelSensorConvergesToTheHeadingOfItsCalibratedField()
        {
            // Set up as the SDK server does: stored accelerometer offsets, gyro offsets learned,
            // magnetometer calibrated from a recording.
            var filter = new ImFilter(0.006756757f, 0.0001f, true) { Enabled = true };
            filter.AddCalibrationRoutine(new AccCalibration(0.02, -0.03, 1.01));
            filter.AddCalibrationRoutine(new GyroCalibration());
            filter.AddCalibrationRoutine(Calibration(Recording(Directions(2000, 180))));
            filter.InitCalibration();

            // Level and still, horizontal field along the sensor's x (mapped to -y in the filter):
            // a 90 degree turn about z.
            double norm = Math.Sqrt(0.3 * 0.3 + 0.5 * 0.5);
            double[] mag = Distort(new[] { Field * 0.3 / norm, 0, -Field * 0.5 / norm });
            double[] expected = { Math.Sqrt(0.5), 0, 0, Math.Sqrt(0.5) };

            Func<double> error = () => filter.Quaternion.ToArray().Zip(expected, (a, b) => Math.Abs(a - b)).Max();
            for (int i = 0; i < 4000; i++)
            {
                filter.UpdateImFilter(0.5, -0.2, 0.1, 0.02, -0.03, 1.01, mag[0], mag[1], mag[2]);
                Assert.True(!filter.OfConverged || error() < 1e-3, "converged flag set at sample " + i + " with error " + error());
            }

            Assert.True(error() < 1e-3, "error " + error());
            Assert.True(filter.OfConverged);
        }

        [Fact]
        public void WithoutTheMagnetometerTheFilterDoesNotClaimToHaveConverged()
        {
            var filter = new ImFilter(0.006756757f, 0.0001f, false) { Enabled = true };
            filter.UpdateImFilter(0.5, -0.2, 0.1, 0.3, -0.4, 0.85, 0, 0, 0);
            Assert.False(filter.OfConverged);
        }

        [Fact]
        public void MagCalibrationMapsADistortedSphereBackOntoASphere()
        {
            var directions = Directions(2000, 180);
            var raw = Recording(directions);
            var cal = Calibration(raw);

            // Each corrected reading points along its true field and all have one length.
            var radii = new double[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                double x = raw[i][0], y = raw[i][1], z = raw[i][2];
                Assert.True(cal.CalibrateVals(ref x, ref y, ref z));
                radii[i] = Math.Sqrt(x * x + y * y + z * z);
                Assert.True(Math.Abs(x / radii[i] - directions[i][0]) + Math.Abs(y / radii[i] - directions[i][1]) + Math.Abs(z / radii[i] - directions[i][2]) < 1e-6);
            }
            Assert.True(radii.Max() - radii.Min() < 1e-6 * radii.Average());
            Assert.True(cal.GetFitGoodness() < 1e-6);
            Assert.True(cal.GetDataSpread() > 95);
            Assert.Equal(0, cal.SpikeDetector());
            Assert.False(cal.DetectOutliers());
        }

        [Fact]
        public void MagCalibrationFlagsNarrowRecordingWithASpike()
        {
            // Turned only within 60 degrees of one direction, with one reading knocked off by 30 %.
            var raw = Recording(Directions(2000, 60));
            raw[1000] = raw[1000].Select((v, i) => v + (i == 0 ? 0.3 * Field : 0)).ToArray();
            var cal = Calibration(raw);

            Assert.True(cal.GetDataSpread() < 20);
            Assert.Equal(1, cal.SpikeDetector());
            Assert.True(cal.DetectOutliers());
        }

        [Fact]
        public void TooFewMagnetometerSamplesLeaveTheSensorUncalibrated()
        {
            var cal = new MagCalibration(new double[] { 1, 2, 3 }, new double[] { 1, 2, 3 }, new double[] { 1, 2, 3 });
            double x = 1, y = 2, z = 3;

            Assert.False(cal.CalibrateVals(ref x, ref y, ref z));
            Assert.Equal(100, cal.GetFitGoodness());
        }
    }
}

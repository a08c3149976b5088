using System;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;

using OrientationFilter.MathExtensionMethods;

namespace OrientationFilter
{
    /// <summary>
    /// Hard- and soft-iron magnetometer calibration from a recording of raw samples taken while
    /// the sensor is turned around. The samples are fitted with an ellipsoid (least squares,
    /// through PseudoInverse); CalibrateVals maps a reading from that ellipsoid onto a sphere
    /// centred on zero whose radius is the mean field strength. Until a fit exists CalibrateVals
    /// returns false.
    /// </summary>
    public class MagCalibration : ICalibrationRoutine
    {
        /// <summary>
        /// A sample jumping away from both neighbours by more than this fraction of the field
        /// strength counts as a spike.
        /// </summary>
        const double SpikeLimit = 0.1;
        /// <summary>
        /// A corrected sample farther off the sphere than this fraction of the field strength is an
        /// outlier.
        /// </summary>
        const double OutlierLimit = 0.1;

        readonly double[] mX;
        readonly double[] mY;
        readonly double[] mZ;

        bool mFitDone;
        Vector<double> mHardIron;
        /// <summary>
        /// Null when the samples do not describe an ellipsoid.
        /// </summary>
        Matrix<double> mSoftIron;
        double mFieldStrength;

        public MagCalibration(double[] x, double[] y, double[] z)
        {
            mX = x;
            mY = y;
            mZ = z;
        }

        /// <summary>
        /// Fits x'Ax + 2g'x = 1 to the samples (scaled about their mean), then takes the centre
        /// as the hard-iron offset and the symmetric square root of A, scaled to the mean radius,
        /// as the soft-iron correction. At least nine samples are needed.
        /// </summary>
        public void GenerateCorrectionFactors()
        {
            mFitDone = true;
            mSoftIron = null;

            int n = Math.Min(mX.Length, Math.Min(mY.Length, mZ.Length));
            if (n < 9)
                return;

            double cx = mX.Take(n).Average(), cy = mY.Take(n).Average(), cz = mZ.Take(n).Average();
            double s = Math.Sqrt(Enumerable.Range(0, n).Average(i => (mX[i] - cx) * (mX[i] - cx) + (mY[i] - cy) * (mY[i] - cy) + (mZ[i] - cz) * (mZ[i] - cz)));
            if (s == 0)
                return;

            var d = Matrix<double>.Build.Dense(n, 9);
            for (int i = 0; i < n; i++)
            {
                double ux = (mX[i] - cx) / s, uy = (mY[i] - cy) / s, uz = (mZ[i] - cz) / s;
                d[i, 0] = ux * ux;
                d[i, 1] = uy * uy;
                d[i, 2] = uz * uz;
                d[i, 3] = 2 * ux * uy;
                d[i, 4] = 2 * ux * uz;
                d[i, 5] = 2 * uy * uz;
                d[i, 6] = 2 * ux;
                d[i, 7] = 2 * uy;
                d[i, 8] = 2 * uz;
            }
            // pinv(D) = pinv(D'D) D', so the 9 x 9 normal matrix is inverted instead of the tall D.
            var p = ((Matrix)d.TransposeThisAndMultiply(d)).PseudoInverse() * d.TransposeThisAndMultiply(Vector<double>.Build.Dense(n, 1.0));

            var a = Matrix<double>.Build.DenseOfArray(new[,] { { p[0], p[3], p[4] }, { p[3], p[1], p[5] }, { p[4], p[5], p[2] } });
            var evd = a.Evd(Symmetricity.Symmetric);
            if (evd.EigenValues.Any(l => !(l.Real > 0)))
                return;

            var g = Vector<double>.Build.DenseOfArray(new[] { p[6], p[7], p[8] });
            var centre = -(a.Inverse() * g);
            double k = 1 + centre * (a * centre);

            // Semi-axes in sample units; the field strength is their geometric mean.
            double[] radii = evd.EigenValues.Select(l => s * Math.Sqrt(k / l.Real)).ToArray();
            mFieldStrength = Math.Pow(radii[0] * radii[1] * radii[2], 1.0 / 3.0);

            var q = evd.EigenVectors;
            mSoftIron = q * Matrix<double>.Build.DenseOfDiagonalArray(radii.Select(r => mFieldStrength / r).ToArray()) * q.Transpose();
            mHardIron = Vector<double>.Build.DenseOfArray(new[] { cx, cy, cz }) + s * centre;
        }

        public bool CalibrateVals(ref double x, ref double y, ref double z)
        {
            if (!Fitted())
                return false;

            var c = Correct(x, y, z);
            x = c[0];
            y = c[1];
            z = c[2];
            return true;
        }

        /// <summary>
        /// RMS distance of the corrected samples from the sphere, in percent of the field
        /// strength: 0 for samples lying exactly on an ellipsoid, 100 when there is no fit.
        /// </summary>
        public double GetFitGoodness()
        {
            if (!Fitted())
                return 100;

            double sum = 0;
            for (int i = 0; i < mX.Length; i++)
            {
                double r = Correct(mX[i], mY[i], mZ[i]).L2Norm() - mFieldStrength;
                sum += r * r;
            }
            return 100 * Math.Sqrt(sum / mX.Length) / mFieldStrength;
        }

        /// <summary>
        /// How well the corrected directions cover the sphere, in percent: three times the smallest
        /// eigenvalue of their covariance. Samples all round the sphere give about 100; a single
        /// direction or one plane of rotation gives 0.
        /// </summary>
        public double GetDataSpread()
        {
            if (!Fitted())
                return 0;

            var sum = Vector<double>.Build.Dense(3);
            var scatter = Matrix<double>.Build.Dense(3, 3);
            for (int i = 0; i < mX.Length; i++)
            {
                var e = Correct(mX[i], mY[i], mZ[i]).Normalize(2);
                sum += e;
                scatter += e.OuterProduct(e);
            }
            var mean = sum / mX.Length;
            var covariance = scatter / mX.Length - mean.OuterProduct(mean);
            double smallest = covariance.Evd(Symmetricity.Symmetric).EigenValues.Min(l => l.Real);
            return Math.Min(100, 300 * Math.Max(0, smallest));
        }

        /// <summary>
        /// Number of single samples that jump away from both neighbours by more than SpikeLimit
        /// of the field strength (magnetic interference).
        /// </summary>
        public double SpikeDetector()
        {
            if (!Fitted())
                return 0;

            int spikes = 0;
            double limit = SpikeLimit * mFieldStrength;
            for (int i = 1; i < mX.Length - 1; i++)
            {
                if (Distance(i, i - 1) > limit && Distance(i, i + 1) > limit)
                    spikes++;
            }
            return spikes;
        }

        /// <summary>
        /// True when a corrected sample lies more than OutlierLimit of the field strength off the
        /// sphere.
        /// </summary>
        public bool DetectOutliers()
        {
            if (!Fitted())
                return false;

            for (int i = 0; i < mX.Length; i++)
            {
                if (Math.Abs(Correct(mX[i], mY[i], mZ[i]).L2Norm() - mFieldStrength) > OutlierLimit * mFieldStrength)
                    return true;
            }
            return false;
        }

        bool Fitted()
        {
            if (!mFitDone)
                GenerateCorrectionFactors();
            return mSoftIron != null;
        }

        Vector<double> Correct(double x, double y, double z)
        {
            return mSoftIron * (Vector<double>.Build.DenseOfArray(new[] { x, y, z }) - mHardIron);
        }

        double Distance(int i, int j)
        {
            double dx = mX[i] - mX[j], dy = mY[i] - mY[j], dz = mZ[i] - mZ[j];
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}

/*
 * Turns quaternion samples [q0, q1, q2, q3] into an orientation relative to a reference, either as
 * a quaternion or as Euler angles in degrees. Each GetQuaternions or GetEulerAngles call first
 * feeds the four components into their own 100-sample RollingAverage. Zero then copies those
 * averages into mRefQuat, so later calls report rotation away from the averaged pose. Reset
 * discards both the averages and the reference. The remaining public methods convert between
 * quaternion arrays, 3x3 MathNet rotation matrices and Euler angles.
 */
using System;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;


namespace OrientationFilter
{
    public class CoordinateConversion
    {
        /// <summary>
        /// One average per quaternion component, indexed like the input array and read only by
        /// Zero.
        /// </summary>
        RollingAverage[] mAvgQuat;
        Quaternion mRefQuat;
        public CoordinateConversion()
        {
            mAvgQuat = new RollingAverage[4] { new RollingAverage(100),
                                               new RollingAverage(100),
                                               new RollingAverage(100),
                                               new RollingAverage(100)};

            mRefQuat = new Quaternion();

        }

        public void Reset()
        {

            mAvgQuat = new RollingAverage[4] { new RollingAverage(100),
                                               new RollingAverage(100),
                                               new RollingAverage(100),
                                               new RollingAverage(100)};

            mRefQuat = new Quaternion();
        }

        public double[] GetEulerAngles(double[] quat)
        {
            Matrix<double> CurrRot;
            Matrix<double> RefRot;

            double[] q;

            // The loop indexes the four averages by position, so an input longer than four throws.
            // The conversions below read indices 0 to 3, so exactly four components are needed.
            for (int ii = 0; ii < quat.Length; ii++)
            {
                mAvgQuat[ii].ApproxRollingAverage(quat[ii]);
            }

            CurrRot = QuaternionToRot(quat);
            // The transpose of a rotation matrix is its inverse, so CurrRot * RefRot removes the
            // reference rotation before the result is converted back to a quaternion.
            RefRot = QuaternionToRot(mRefQuat.ToArray()).Transpose();
            q = RotToQuaternion(CurrRot * RefRot);

            return QuaternionToEuler(QuatConj(q));
        }

        public double[] GetQuaternions(double[] quat)
        {
            Quaternion CurrQuat;
            Quaternion TmpQuats = new Quaternion();
            for (int ii = 0; ii < quat.Length; ii++)
            {
                mAvgQuat[ii].ApproxRollingAverage(quat[ii]);
            }

            CurrQuat = new Quaternion(quat[0], quat[1], quat[2], quat[3]);

            // Multiplies a default Quaternion by the reference's conjugate and then by the current
            // sample, in that order.
            return TmpQuats.QuatProd(mRefQuat.Conj()).QuatProd(CurrQuat).ToArray();
        }

        public double[] QuaternionToEuler(double[] quaternion)
        {
            // http://www.euclideanspace.com/maths/geometry/rotations/conversions/quaternionToEuler/
            // Converts from 3-2-1 sequence
            double q0 = quaternion[0];
            double q1 = quaternion[1];
            double q2 = quaternion[2];
            double q3 = quaternion[3];

            double t00 = 2 * q0 * q0 - 1 + 2 * q1 * q1;
            double t01 = 2 * (q1 * q2 - q0 * q3);
            double t02 = 2 * (q1 * q3 + q0 * q2);

            double t11 = 2 * (q2 * q3 - q0 * q1);
            double t22 = 2 * q0 * q0 - 1 + 2 * q3 * q3;

            double phi = Math.Atan2(t11, t22) * (180 / Math.PI);
            // For |t02| below 1 this equals -asin(t02); at exactly ±1 the division yields infinity
            // and theta becomes ∓90. With [1, 0, 0, 0], every t term except t00 and t22 is 0,
            // giving angles 0, 0, 0.
            double theta = -Math.Atan(t02 / Math.Sqrt(1 - t02 * t02)) * (180 / Math.PI);
            double psi = Math.Atan2(t01, t00) * (180 / Math.PI);

            return new double[] { phi, theta, psi };


        }
        /// <summary>
        /// Its entries are the transpose of the ones QuaternionToEuler reads (t01 here has +q0q3,
        /// there -q0q3), so RotToEuler(QuaternionToRot(q)) matches QuaternionToEuler(q) apart from
        /// float rounding. Every term is quadratic in q, so q and -q give the same matrix.
        /// </summary>
        public Matrix<double> QuaternionToRot(double[] quat)
        {
            // http://www.centropiaggio.unipi.it/sites/default/files/software/quat_rot_matrix.f90
            double q0 = quat[0];
            double q1 = quat[1];
            double q2 = quat[2];
            double q3 = quat[3];

            double t00 = 2 * q0 * q0 - 1 + 2 * q1 * q1;
            double t01 = 2 * (q1 * q2 + q0 * q3);
            double t02 = 2 * (q1 * q3 - q0 * q2);

            double t10 = 2 * (q1 * q2 - q0 * q3);
            double t11 = 2 * q0 * q0 - 1 + 2 * q2 * q2;
            double t12 = 2 * (q2 * q3 + q0 * q1);

            double t20 = 2 * (q1 * q3 + q0 * q2);
            double t21 = 2 * (q2 * q3 - q0 * q1);
            double t22 = 2 * q0 * q0 - 1 + 2 * q3 * q3;

            // The matrix starts zero-filled and all nine entries are then assigned.
            var tbody2earth = Matrix<double>.Build.Dense(3, 3);

            tbody2earth[0, 0] = t00;
            tbody2earth[0, 1] = t01;
            tbody2earth[0, 2] = t02;

            tbody2earth[1, 0] = t10;
            tbody2earth[1, 1] = t11;
            tbody2earth[1, 2] = t12;

            tbody2earth[2, 0] = t20;
            tbody2earth[2, 1] = t21;
            tbody2earth[2, 2] = t22;




            return tbody2earth;
        }

        /// <summary>
        /// Reads the same five entries that QuaternionToEuler derives, then narrows each angle to
        /// float before converting it to degrees.
        /// </summary>
        public float[] RotToEuler(Matrix<double> mat)
        {
            // http://www.centropiaggio.unipi.it/sites/default/files/software/quat_rot_matrix.f90
            float phi;
            float theta;
            float psi;


            phi = (float)Math.Atan2(mat[2, 1], mat[2, 2]) * (180.0f / (float)Math.PI);
            theta = (float)(-Math.Atan(mat[2, 0] / Math.Sqrt(1 - mat[2, 0] * mat[2, 0]))) * (180.0f / (float)Math.PI);
            psi = (float)Math.Atan2(mat[1, 0], mat[0, 0]) * (180.0f / (float)Math.PI);

            return new float[] { phi, theta, psi };

        }


        /// <summary>
        /// Builds a symmetric 4x4 matrix K from the rotation entries and returns the eigenvector in
        /// the last column of its decomposition, reordered so that row 3 becomes the scalar part.
        /// For the identity matrix, K is diag(-1/3, -1/3, -1/3, 1), and its eigenvector for
        /// eigenvalue 1 is the fourth axis, which maps to [±1, 0, 0, 0].
        /// </summary>
        public double[] RotToQuaternion(Matrix<double> mat)
        {
            // http://www.centropiaggio.unipi.it/sites/default/files/software/quat_rot_matrix.f90
            Matrix<double> K = Matrix<double>.Build.Dense(4, 4);

            K[0, 0] = 1.0 / 3.0 * (mat[0, 0] - mat[1, 1] - mat[2, 2]);
            K[0, 1] = 1.0 / 3.0 * (mat[1, 0] + mat[0, 1]);
            K[0, 2] = 1.0 / 3.0 * (mat[2, 0] + mat[0, 2]);
            K[0, 3] = 1.0 / 3.0 * (mat[1, 2] - mat[2, 1]);

            K[1, 0] = 1.0 / 3.0 * (mat[1, 0] + mat[0, 1]);
            K[1, 1] = 1.0 / 3.0 * (mat[1, 1] - mat[0, 0] - mat[2, 2]);
            K[1, 2] = 1.0 / 3.0 * (mat[2, 1] + mat[1, 2]);
            K[1, 3] = 1.0 / 3.0 * (mat[2, 0] - mat[0, 2]);

            K[2, 0] = 1.0 / 3.0 * (mat[2, 0] + mat[0, 2]);
            K[2, 1] = 1.0 / 3.0 * (mat[2, 1] + mat[1, 2]);
            K[2, 2] = 1.0 / 3.0 * (mat[2, 2] - mat[0, 0] - mat[1, 1]);
            K[2, 3] = 1.0 / 3.0 * (mat[0, 1] - mat[1, 0]);

            K[3, 0] = 1.0 / 3.0 * (mat[1, 2] - mat[2, 1]);
            K[3, 1] = 1.0 / 3.0 * (mat[2, 0] - mat[0, 2]);
            K[3, 2] = 1.0 / 3.0 * (mat[0, 1] - mat[1, 0]);
            K[3, 3] = 1.0 / 3.0 * (mat[0, 0] + mat[1, 1] + mat[2, 2]);


            var eigen = K.Evd();

            Matrix<double> eigenVec = eigen.EigenVectors;

            // The sign of the eigenvector is whatever the decomposition returns; both signs
            // describe the same rotation in QuaternionToRot.
            return new double[] { eigenVec[3, 3], eigenVec[0, 3], eigenVec[1, 3], eigenVec[2, 3] };



        }

        /// <summary>
        /// Returns a new array and leaves the input untouched: [0.7, 0.1, 0.2, 0.3] becomes [0.7,
        /// -0.1, -0.2, -0.3].
        /// </summary>
        public double[] QuatConj(double[] quat)
        {
            double q0 = quat[0];
            double q1 = -quat[1];
            double q2 = -quat[2];
            double q3 = -quat[3];
            return new double[] { q0, q1, q2, q3 };
        }
        /// <summary>
        /// The reference reflects the samples already fed through GetQuaternions or GetEulerAngles.
        /// Calling it before any such call uses the averages' starting values.
        /// </summary>
        public void Zero()
        {
            mRefQuat = new Quaternion(mAvgQuat[0].Average,
                                      mAvgQuat[1].Average,
                                      mAvgQuat[2].Average,
                                      mAvgQuat[3].Average);


        }
    }
}

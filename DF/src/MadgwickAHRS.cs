/*
 * Estimates orientation as a unit quaternion that is updated once per sample from gyroscope and
 * accelerometer readings, and optionally magnetometer readings. Each Update turns the angular
 * rates into a quaternion rate of change. It subtracts Beta times a normalised gradient step that
 * pulls the estimate toward the measured gravity direction (and the magnetic field direction). It
 * then integrates over SamplePeriod and renormalises. The Quaternion array is the only state
 * shared between calls and is overwritten in place. Calls must come at SamplePeriod spacing, with
 * rates in radians per second, for the integration to match real time.
 */
using System;

//=====================================================================================================
// MadgwickAHRS.cs
//=====================================================================================================
//
// Implementation of the IMU and AHRS orientation filter algorithms.
//
//=====================================================================================================

namespace DF
{

    public class MadgwickAHRS
    {
        //---------------------------------------------------------------------------------------------------
        // Definitions

        public float SamplePeriod { get; set; }
        /// <summary>
        /// Beta scales the corrective step against the gyroscope integration; 0 gives pure
        /// gyroscope integration. The one-argument constructor uses 1.
        /// </summary>
        public float Beta { get; set; }
        /// <summary>
        /// Element 0 is the scalar part, as the identity {1, 0, 0, 0} shows. Update reads and
        /// writes the existing array, so a replacement array must have four elements.
        /// </summary>
        public float[] Quaternion { get; set; }
        /// <summary>
        /// Counted only by the magnetometer overload, and counted before its early returns, so
        /// samples rejected for a zero vector are included.
        /// </summary>
        public int SampleNum { get; set; }

        //---------------------------------------------------------------------------------------------------
        // Constructors
        public MadgwickAHRS(float samplePeriod) : this(samplePeriod, 1f) { }

        public MadgwickAHRS(float samplePeriod, float beta)
        {
            this.SamplePeriod = samplePeriod;
            this.Beta = beta;
            this.Quaternion = new float[4] { 1.0f, 0.0f, 0.0f, 0.0f };
            this.SampleNum = 0;
        }

        //---------------------------------------------------------------------------------------------------
        // AHRS algorithm update

        public void Update(float gx, float gy, float gz, float ax, float ay, float az, float mx, float my, float mz)
        {
            // Incremented before the zero-norm checks below.
            this.SampleNum += 1;

            float q0 = this.Quaternion[0];
            float q1 = this.Quaternion[1];
            float q2 = this.Quaternion[2];
            float q3 = this.Quaternion[3];

            float recipNorm;
            float s0, s1, s2, s3;
            float qDot1, qDot2, qDot3, qDot4;
            float hx, hy;
            float _2q0mx;
            float _2q0my;
            float _2q0mz;
            float _2q1mx;
            float _2bx;
            float _2bz;
            float _4bx;
            float _4bz;
            // These products are computed once from the old quaternion and reused many times in
            // the long gradient expressions further down.
            float _2q0 = 2.0f * q0;
            float _2q1 = 2.0f * q1;
            float _2q2 = 2.0f * q2;
            float _2q3 = 2.0f * q3;
            float _2q0q2 = 2.0f * q0 * q2;
            float _2q2q3 = 2.0f * q2 * q3;
            float q0q0 = q0 * q0;
            float q0q1 = q0 * q1;
            float q0q2 = q0 * q2;
            float q0q3 = q0 * q3;
            float q1q1 = q1 * q1;
            float q1q2 = q1 * q2;
            float q1q3 = q1 * q3;
            float q2q2 = q2 * q2;
            float q2q3 = q2 * q3;
            float q3q3 = q3 * q3;

            // Rate of change of quaternion from gyroscope
            qDot1 = 0.5f * (-q1 * gx - q2 * gy - q3 * gz);
            // Gives qDot = 0.5 * q ⊗ (0, gx, gy, gz). Example, ignoring the correction: from the
            // identity with gz = 1 and SamplePeriod = 0.01, qDot4 = 0.5. After integration q3 =
            // 0.005, and after renormalising q ≈ (0.9999875, 0, 0, 0.0049999), about 0.01 rad
            // about z.
            qDot2 = 0.5f * (q0 * gx + q2 * gz - q3 * gy);
            qDot3 = 0.5f * (q0 * gy - q1 * gz + q3 * gx);
            qDot4 = 0.5f * (q0 * gz + q1 * gy - q2 * gx);

            // Normalise accelerometer measurement
            recipNorm = (float)Math.Sqrt(ax * ax + ay * ay + az * az);
            // At this point the variable holds the norm, not its reciprocal. A zero acceleration
            // vector returns before anything changes, so the gyroscope integration is skipped for
            // this sample too.
            if (recipNorm == 0)
            {
                return;
            }
            else
            {
                recipNorm = 1.0f / recipNorm;
            }
            ax *= recipNorm;
            ay *= recipNorm;
            az *= recipNorm;


            // Normalise magnetometer measurement
            recipNorm = (float)Math.Sqrt(mx * mx + my * my + mz * mz);
            // A zero magnetometer vector likewise leaves the quaternion unchanged.
            if (recipNorm == 0)
            {
                return;
            }
            else
            {
                recipNorm = 1.0f / recipNorm;
            }
            mx *= recipNorm;
            my *= recipNorm;
            mz *= recipNorm;

            // Reference direction of Earth's magnetic field
            _2q0mx = 2.0f * q0 * mx;
            _2q0my = 2.0f * q0 * my;
            _2q0mz = 2.0f * q0 * mz;
            _2q1mx = 2.0f * q1 * mx;
            // hx and hy are the measured field rotated into the earth frame by the current
            // estimate.
            hx = mx * q0q0 - _2q0my * q3 + _2q0mz * q2 + mx * q1q1 + _2q1 * my * q2 + _2q1 * mz * q3 - mx * q2q2 - mx * q3q3;
            hy = _2q0mx * q3 + my * q0q0 - _2q0mz * q1 + _2q1mx * q2 - my * q1q1 + my * q2q2 + _2q2 * mz * q3 - my * q3q3;
            // _2bx folds the horizontal field into a single x component and _2bz is the vertical
            // component. The reference field therefore has no y part, and the factor of 2 is built
            // into these names.
            _2bx = (float)Math.Sqrt(hx * hx + hy * hy);
            _2bz = -_2q0mx * q2 + _2q0my * q1 + mz * q0q0 + _2q1mx * q3 - mz * q1q1 + _2q2 * my * q3 - mz * q2q2 + mz * q3q3;
            _4bx = 2.0f * _2bx;
            _4bz = 2.0f * _2bz;

            // Gradient decent algorithm corrective step
            s0 = -_2q2 * (2.0f * q1q3 - _2q0q2 - ax) + _2q1 * (2.0f * q0q1 + _2q2q3 - ay) - _2bz * q2 * (_2bx * (0.5f - q2q2 - q3q3) + _2bz * (q1q3 - q0q2) - mx) + (-_2bx * q3 + _2bz * q1) * (_2bx * (q1q2 - q0q3) + _2bz * (q0q1 + q2q3) - my) + _2bx * q2 * (_2bx * (q0q2 + q1q3) + _2bz * (0.5f - q1q1 - q2q2) - mz);
            s1 = _2q3 * (2.0f * q1q3 - _2q0q2 - ax) + _2q0 * (2.0f * q0q1 + _2q2q3 - ay) - 4.0f * q1 * (1 - 2.0f * q1q1 - 2.0f * q2q2 - az) + _2bz * q3 * (_2bx * (0.5f - q2q2 - q3q3) + _2bz * (q1q3 - q0q2) - mx) + (_2bx * q2 + _2bz * q0) * (_2bx * (q1q2 - q0q3) + _2bz * (q0q1 + q2q3) - my) + (_2bx * q3 - _4bz * q1) * (_2bx * (q0q2 + q1q3) + _2bz * (0.5f - q1q1 - q2q2) - mz);
            s2 = -_2q0 * (2.0f * q1q3 - _2q0q2 - ax) + _2q3 * (2.0f * q0q1 + _2q2q3 - ay) - 4.0f * q2 * (1 - 2.0f * q1q1 - 2.0f * q2q2 - az) + (-_4bx * q2 - _2bz * q0) * (_2bx * (0.5f - q2q2 - q3q3) + _2bz * (q1q3 - q0q2) - mx) + (_2bx * q1 + _2bz * q3) * (_2bx * (q1q2 - q0q3) + _2bz * (q0q1 + q2q3) - my) + (_2bx * q0 - _4bz * q2) * (_2bx * (q0q2 + q1q3) + _2bz * (0.5f - q1q1 - q2q2) - mz);
            s3 = _2q1 * (2.0f * q1q3 - _2q0q2 - ax) + _2q2 * (2.0f * q0q1 + _2q2q3 - ay) + (-_4bx * q3 + _2bz * q1) * (_2bx * (0.5f - q2q2 - q3q3) + _2bz * (q1q3 - q0q2) - mx) + (-_2bx * q0 + _2bz * q2) * (_2bx * (q1q2 - q0q3) + _2bz * (q0q1 + q2q3) - my) + _2bx * q1 * (_2bx * (q0q2 + q1q3) + _2bz * (0.5f - q1q1 - q2q2) - mz);
            recipNorm = 1.0f / (float)Math.Sqrt(s0 * s0 + s1 * s1 + s2 * s2 + s3 * s3); // normalise step magnitude
            s0 *= recipNorm;
            s1 *= recipNorm;
            s2 *= recipNorm;
            s3 *= recipNorm;

            // Apply feedback step
            qDot1 -= this.Beta * s0;
            qDot2 -= this.Beta * s1;
            qDot3 -= this.Beta * s2;
            qDot4 -= this.Beta * s3;

            // Integrate rate of change of quaternion to yield quaternion
            q0 += qDot1 * this.SamplePeriod;
            q1 += qDot2 * this.SamplePeriod;
            q2 += qDot3 * this.SamplePeriod;
            q3 += qDot4 * this.SamplePeriod;

            // Normalise quaternion
            recipNorm = 1.0f / (float)Math.Sqrt(q0 * q0 + q1 * q1 + q2 * q2 + q3 * q3);
            this.Quaternion[0] = q0 * recipNorm;
            this.Quaternion[1] = q1 * recipNorm;
            this.Quaternion[2] = q2 * recipNorm;
            this.Quaternion[3] = q3 * recipNorm;
        }

        //---------------------------------------------------------------------------------------------------
        // IMU algorithm update

        public void Update(float gx, float gy, float gz, float ax, float ay, float az)
        {
            // This variant has no magnetometer, so the rotation about the vertical axis is not
            // corrected. Unlike the other overload, it does not increment SampleNum.
            float q0 = this.Quaternion[0];
            float q1 = this.Quaternion[1];
            float q2 = this.Quaternion[2];
            float q3 = this.Quaternion[3];   // short name local variable for readability

            float recipNorm;
            float s0, s1, s2, s3;

            float qDot1, qDot2, qDot3, qDot4;

            float _2q0 = 2.0f * q0;
            float _2q1 = 2.0f * q1;
            float _2q2 = 2.0f * q2;
            float _2q3 = 2.0f * q3;
            // These multiples appear repeatedly in the expanded accelerometer-only gradient.
            float _4q0 = 4.0f * q0;
            float _4q1 = 4.0f * q1;
            float _4q2 = 4.0f * q2;
            float _8q1 = 8.0f * q1;
            float _8q2 = 8.0f * q2;
            float q0q0 = q0 * q0;
            float q1q1 = q1 * q1;
            float q2q2 = q2 * q2;
            float q3q3 = q3 * q3;

            // Normalise accelerometer measurement
            recipNorm = (float)Math.Sqrt(ax * ax + ay * ay + az * az);
            // A zero acceleration vector returns with the quaternion unchanged.
            if (recipNorm == 0)
            {
                return;
            }
            else
            {
                recipNorm = 1.0f / recipNorm;
            }
            ax *= recipNorm;
            ay *= recipNorm;
            az *= recipNorm;

            // Gradient decent algorithm corrective step
            s0 = _4q0 * q2q2 + _2q2 * ax + _4q0 * q1q1 - _2q1 * ay;
            s1 = _4q1 * q3q3 - _2q3 * ax + 4.0f * q0q0 * q1 - _2q0 * ay - _4q1 + _8q1 * q1q1 + _8q1 * q2q2 + _4q1 * az;
            s2 = 4.0f * q0q0 * q2 + _2q0 * ax + _4q2 * q3q3 - _2q3 * ay - _4q2 + _8q2 * q1q1 + _8q2 * q2q2 + _4q2 * az;
            s3 = 4.0f * q1q1 * q3 - _2q1 * ax + 4.0f * q2q2 * q3 - _2q2 * ay;
            recipNorm = 1.0f / (float)Math.Sqrt(s0 * s0 + s1 * s1 + s2 * s2 + s3 * s3); // normalise step magnitude
            s0 *= recipNorm;
            s1 *= recipNorm;
            s2 *= recipNorm;
            s3 *= recipNorm;

            // Compute rate of change of quaternion
            qDot1 = 0.5f * (-q1 * gx - q2 * gy - q3 * gz) - this.Beta * s0;
            qDot2 = 0.5f * (q0 * gx + q2 * gz - q3 * gy) - this.Beta * s1;
            qDot3 = 0.5f * (q0 * gy - q1 * gz + q3 * gx) - this.Beta * s2;
            qDot4 = 0.5f * (q0 * gz + q1 * gy - q2 * gx) - this.Beta * s3;

            // Integrate to yield quaternion
            q0 += qDot1 * this.SamplePeriod;
            q1 += qDot2 * this.SamplePeriod;
            q2 += qDot3 * this.SamplePeriod;
            q3 += qDot4 * this.SamplePeriod;

            // Normalise quaternion
            recipNorm = 1.0f / (float)Math.Sqrt(q0 * q0 + q1 * q1 + q2 * q2 + q3 * q3);
            this.Quaternion[0] = q0 * recipNorm;
            this.Quaternion[1] = q1 * recipNorm;
            this.Quaternion[2] = q2 * recipNorm;
            this.Quaternion[3] = q3 * recipNorm;
        }
    }
}

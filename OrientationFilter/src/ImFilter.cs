using System;
using System.Collections.Generic;
using System.Linq;


namespace OrientationFilter
{
    /// <summary>
    /// Madgwick gradient-descent filter. Each sample is gated on calibration, Beta is chosen from
    /// sample count and motion, then the 9- or 6-axis update runs. The magnetometer enters the
    /// 9-axis update as (my, -mx, -mz), and the 6-axis path drops it.
    /// </summary>
    public class ImFilter : ImFilterBase
    {
        public double Beta { get; set; }
        public bool MagEnabled { get; set; }
        public bool MotionEnabled { get; set; }

        private readonly MotionDetection mMotionDetect;

        /// <summary>
        /// This gets set to true once the relative change of the filter step has settled.
        /// </summary>
        public bool OfConverged { get; set; }
        /// <summary>
        /// Step holds the previous raw gradient and StepDelta its percent change per component.
        /// ConvergenceTest reads StepDelta.
        /// </summary>
        private double[] Step { get; set; }
        private double[] StepDelta { get; set; }

        /// <summary>
        /// Number of samples spanning 1.5 s: a 0.00675 s period gives 222.
        /// </summary>
        private int StepLength { get; set; }

        private int counter = 0;

        double mBetaTmp;

        /// <summary>
        /// Class constructor - Initializes with a sample period, a default beta and the magnetometer enabled.
        /// </summary>
        /// <param name="samplePeriod">Sensor Sampling Period</param>
        public ImFilter(float samplePeriod) : this(samplePeriod, 1.0f, true) { }

        /// <summary>
        /// Class constructor - Initializes with a sample period, a beta parameter and the magnetometer setting.
        /// </summary>
        /// <param name="samplePeriod">Sensor sampling period</param>
        /// <param name="beta">Beta parameter</param>
        /// <param name="magEnabled">Whether the magnetometer is used</param>
        public ImFilter(float samplePeriod, float beta, bool magEnabled)
        {
            SamplePeriod = samplePeriod;
            Beta = beta;
            Quaternion = new Quaternion();

            SampleNum = 0;
            CalibrationRoutines = new List<ICalibrationRoutine>();

            MagEnabled = magEnabled;

            mBetaTmp = Beta;
            mMotionDetect = new MotionDetection();

            Step = new double[4];
            StepDelta = new double[4];
            StepLength = (int)(1.5 / samplePeriod);

            liveCal = new LiveCalibration();

            OfConverged = false;
        }


        /// <summary>
        /// This function clears the filter state if the quaternion is 
        /// messed up.
        /// </summary>
        public override void Reset()
        {

            Quaternion = new Quaternion();
            OfConverged = false;
        }

        public override void ResetCalibration()
        {
            liveCal = new LiveCalibration();
        }

        public override void AddCalibrationRoutine(ICalibrationRoutine routine)
        {
            CalibrationRoutines.Add(routine);
        }


        /// <summary>
        /// Performs filter iteration based on supplied values for accelerometer, gyro, and mag (if enabled).
        /// </summary>
        /// <param name="gx">x-axis gyroscope (deg/s)</param>
        /// <param name="gy">y-axis gyroscope (deg/s)</param>
        /// <param name="gz">z-axis gyroscope (deg/s)</param>
        /// <param name="ax">x-axis accelerometer (g)</param>
        /// <param name="ay">y-axis accelerometer (g)</param>
        /// <param name="az">z-axis accelerometer (g)</param>
        /// <param name="mx">x-axis magnetometer</param>
        /// <param name="my">y-axis magnetometer</param>
        /// <param name="mz">z-axis magnetometer</param>
        public override void UpdateImFilter(double gx, double gy, double gz, double ax, double ay, double az, double mx, double my, double mz)
        {

            // A disabled filter ignores the sample entirely, and SampleNum does not advance.
            if (!Enabled)
                return;

            double ax_c, ay_c, az_c;
            double gx_c, gy_c, gz_c;
            ax_c = ax;
            ay_c = ay;
            az_c = az;

            gx_c = gx;
            gy_c = gy;
            gz_c = gz;

            bool initFlag;

            // Routines of other types keep initFlag true. Magnetometer corrections write straight
            // into mx, my and mz. The first routine returning false ends the call with the
            // quaternion untouched.
            foreach (ICalibrationRoutine rout in CalibrationRoutines)
            {
                initFlag = true;
                if(rout is AccCalibration)
                    initFlag = rout.CalibrateVals(ref ax_c, ref ay_c, ref az_c);
                if (rout is GyroCalibration)
                    initFlag = rout.CalibrateVals(ref gx_c, ref gy_c, ref gz_c);
                if (rout is MagCalibration)
                    initFlag = rout.CalibrateVals(ref mx, ref my, ref mz);
                if (!initFlag)
                    return;
            }

            //Determines whether motion is detected
            MotionEnabled = mMotionDetect.AddSample(gx_c * (Math.PI / 180.0), gy_c * (Math.PI / 180.0), gz_c * (Math.PI / 180.0));
                        

               

            // Gyro rates reach motion detection and the update in rad/s. While SampleNum is below
            // 444, Beta is held at 1.3 for a strong pull toward the accelerometer and
            // magnetometer. After that it is 0.03 when motion is reported, else 1. Beta is
            // overwritten on every call, so the constructor value never reaches Update through
            // this path.
            if (this.SampleNum < 4 * 111)
            {

                Beta = 1.3;

            }
            else
            {
                Beta = MotionEnabled ? .03 : 1;
            }


            //Update the filter using the supplied sensor values
            if (MagEnabled)
                Update(gx_c * (Math.PI / 180.0), gy_c * (Math.PI / 180.0), gz_c * (Math.PI / 180.0), ax_c, ay_c, az_c, my, -mx, -mz);
            else
                Update(gx_c * (Math.PI / 180.0), gy_c * (Math.PI / 180.0), gz_c * (Math.PI / 180.0), ax_c, ay_c, az_c);

            // A NaN in any component sends the quaternion through Quaternion.Reset, while
            // OfConverged keeps its value.
            if (double.IsNaN(Quaternion.W) || double.IsNaN(Quaternion.X) || double.IsNaN(Quaternion.Y) || double.IsNaN(Quaternion.Z))
            {
                Quaternion.Reset();
            }


            // The 6-axis update measures no step, so only the 9-axis one can set OfConverged.
            // Once true, OfConverged stays set until Reset.
            if(!OfConverged && MagEnabled) OfConverged = ConvergenceTest();

        }



        public override void InitCalibration()
        {
            if (!Enabled)
                return;

              foreach (ICalibrationRoutine calRoutine in CalibrationRoutines)
                calRoutine.GenerateCorrectionFactors();
                
        }
         



          

        /// <summary>
        /// Quaternion update (Madgwick) for 9-axis: gyroscope, accelerometer, magnetometer
        /// </summary>
        /// <param name="gx">x-axis gyroscope in rad/s</param>
        /// <param name="gy">y-axis gyroscope in rad/s</param>
        /// <param name="gz">z-axis gyroscope in rad/s</param>
        /// <param name="ax">x-axis accelerometer in units of g</param>
        /// <param name="ay">y-axis accelerometer in units of g</param>
        /// <param name="az">z-axis accelerometer in units of g</param>
        /// <param name="mx">x-axis magnetometer in user specified units</param>
        /// <param name="my">y-axis magnetometer in user specified units</param>
        /// <param name="mz">z-axis magnetometer in user specified units</param>
        public void Update(double gx, double gy, double gz, double ax, double ay, double az, double mx, double my, double mz)
        {


            // Counted before the zero-norm checks, so dropped readings still advance SampleNum and
            // the Beta schedule.
            SampleNum++;

            double q1 = Quaternion.W, q2 = Quaternion.X, q3 = Quaternion.Y, q4 = Quaternion.Z;   // short name local variable for readability
            double norm;
            double hx, hy, _2bx, _2bz;
            double s1, s2, s3, s4;
            double qDot1, qDot2, qDot3, qDot4;

            // Auxiliary variables to avoid repeated arithmetic
            double _2q1 = 2f * q1;
            double _2q2 = 2f * q2;
            double _2q3 = 2f * q3;
            double _2q4 = 2f * q4;
            double _2q1q3 = 2f * q1 * q3;
            double _2q3q4 = 2f * q3 * q4;
            double q1q1 = q1 * q1;
            double q1q2 = q1 * q2;
            double q1q3 = q1 * q3;
            double q1q4 = q1 * q4;
            double q2q2 = q2 * q2;
            double q2q3 = q2 * q3;
            double q2q4 = q2 * q4;
            double q3q3 = q3 * q3;
            double q3q4 = q3 * q4;
            double q4q4 = q4 * q4;

            // Normalise accelerometer measurement
            norm = Math.Sqrt(ax * ax + ay * ay + az * az);
            // An all-zero reading would divide by zero, so the sample is dropped with the
            // quaternion unchanged.
            if (norm == 0.0f)
                return; // handle NaN
            norm = 1 / norm;        // use reciprocal for division
            ax *= norm;
            ay *= norm;
            az *= norm;

            // Normalise magnetometer measurement
            norm = Math.Sqrt(mx * mx + my * my + mz * mz);
            if (norm == 0.0f)
                return; // handle NaN
            norm = 1 / norm;        // use reciprocal for division
            mx *= norm;
            my *= norm;
            mz *= norm;

            // Reference direction of Earth's magnetic field
            double _2q1mx = 2f * q1 * mx;
            double _2q1my = 2f * q1 * my;
            double _2q1mz = 2f * q1 * mz;
            double _2q2mx = 2f * q2 * mx;

            // hx and hy rotate the measured field into the earth frame. The reference field keeps
            // only its horizontal magnitude and vertical part, with no y component.
            hx = mx * q1q1 - _2q1my * q4 + _2q1mz * q3 + mx * q2q2 + _2q2 * my * q3 + _2q2 * mz * q4 - mx * q3q3 - mx * q4q4;
            hy = _2q1mx * q4 + my * q1q1 - _2q1mz * q2 + _2q2mx * q3 - my * q2q2 + my * q3q3 + _2q3 * mz * q4 - my * q4q4;
            _2bx = (float)Math.Sqrt(hx * hx + hy * hy);
            _2bz = -_2q1mx * q3 + _2q1my * q2 + mz * q1q1 + _2q2mx * q4 - mz * q2q2 + _2q3 * my * q4 - mz * q3q3 + mz * q4q4;
            var _4bx = 2 * _2bx;
            var _4bz = 2 * _2bz;





            // Gradient decent algorithm corrective step
            s1 = -_2q3 * (2 * q2q4 - _2q1q3 - ax) + _2q2 * (2 * q1q2 + _2q3q4 - ay) - _2bz * q3 * (_2bx * (0.5f - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx)
                + (-_2bx * q4 + _2bz * q2) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + _2bx * q3 * (_2bx * (q1q3 + q2q4) + _2bz * (0.5f - q2q2 - q3q3) - mz);
            s2 = _2q4 * (2 * q2q4 - _2q1q3 - ax) + _2q1 * (2 * q1q2 + _2q3q4 - ay) - 4 * q2 * (1 - 2 * q2q2 - 2 * q3q3 - az) + _2bz * q4 * (_2bx * (0.5f - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx)
                + (_2bx * q3 + _2bz * q1) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + (_2bx * q4 - _4bz * q2) * (_2bx * (q1q3 + q2q4) + _2bz * (0.5f - q2q2 - q3q3) - mz);
            s3 = -_2q1 * (2 * q2q4 - _2q1q3 - ax) + _2q4 * (2 * q1q2 + _2q3q4 - ay) - 4 * q3 * (1 - 2 * q2q2 - 2 * q3q3 - az) + (-_4bx * q3 - _2bz * q1) * (_2bx * (0.5f - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx)
                + (_2bx * q2 + _2bz * q4) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + (_2bx * q1 - _4bz * q3) * (_2bx * (q1q3 + q2q4) + _2bz * (0.5f - q2q2 - q3q3) - mz);
            s4 = _2q2 * (2 * q2q4 - _2q1q3 - ax) + _2q3 * (2 * q1q2 + _2q3q4 - ay) + (-_4bx * q4 + _2bz * q2) * (_2bx * (0.5f - q3q3 - q4q4) + _2bz * (q2q4 - q1q3) - mx)
                + (-_2bx * q1 + _2bz * q3) * (_2bx * (q2q3 - q1q4) + _2bz * (q1q2 + q3q4) - my) + _2bx * q2 * (_2bx * (q1q3 + q2q4) + _2bz * (0.5f - q2q2 - q3q3) - mz);

            // s1 to s4 form the gradient of the combined gravity and field error. StepDelta is the
            // percent change from the previous raw gradient: 0.50 then 0.52 gives 4. On the first
            // sample Step is all zero, so the ratios are infinite or NaN.
            var st1 = s1 - Step[0];
            var st2 = s2 - Step[1];
            var st3 = s3 - Step[2];
            var st4 = s4 - Step[3];

            //Update StepDelta
            StepDelta[0] = (st1 / Step[0]) * 100;
            StepDelta[1] = (st2 / Step[1]) * 100;
            StepDelta[2] = (st3 / Step[2]) * 100;
            StepDelta[3] = (st4 / Step[3]) * 100;

          
            // Stored before normalising, so StepDelta compares raw magnitudes.
            Step[0] = s1;
            Step[1] = s2;
            Step[2] = s3;
            Step[3] = s4;
                


            // A zero gradient makes norm infinite and every s NaN, and the NaN check in
            // UpdateImFilter then catches the quaternion.
            norm = 1.0f / (float)Math.Sqrt(s1 * s1 + s2 * s2 + s3 * s3 + s4 * s4); // Normalize step magnitude
            s1 *= norm;
            s2 *= norm;
            s3 *= norm;
            s4 *= norm;



            // Compute rate of change of quaternion
            qDot1 = 0.5f * (-q2 * gx - q3 * gy - q4 * gz) - Beta * s1;
            qDot2 = 0.5f * (q1 * gx + q3 * gz - q4 * gy) - Beta * s2;
            qDot3 = 0.5f * (q1 * gy - q2 * gz + q4 * gx) - Beta * s3;
            qDot4 = 0.5f * (q1 * gz + q2 * gy - q3 * gx) - Beta * s4;

            // Integrate to yield quaternion
            q1 += qDot1 * SamplePeriod;
            q2 += qDot2 * SamplePeriod;
            q3 += qDot3 * SamplePeriod;
            q4 += qDot4 * SamplePeriod;

            // Euler integration drifts off unit length, so the result is renormalised.
            norm = 1.0f / Math.Sqrt(q1 * q1 + q2 * q2 + q3 * q3 + q4 * q4); // normalise quaternion
            Quaternion.W = q1 * norm;
            Quaternion.X = q2 * norm;
            Quaternion.Y = q3 * norm;
            Quaternion.Z = q4 * norm;

        }

        /// <summary>
        /// Gravity-only update that corrects pitch and roll, while heading follows the gyro alone.
        /// SampleNum, Step and StepDelta are left untouched.
        /// </summary>
        public void Update(double gx, double gy, double gz, double ax, double ay, double az)
        {
            double q1 = Quaternion.W, q2 = Quaternion.X, q3 = Quaternion.Y, q4 = Quaternion.Z;   // short name local variable for readability
            double norm;
            double s1, s2, s3, s4;
            double qDot1, qDot2, qDot3, qDot4;

            // Auxiliary variables to avoid repeated arithmetic
            double _2q1 = 2f * q1;
            double _2q2 = 2f * q2;
            double _2q3 = 2f * q3;
            double _2q4 = 2f * q4;
            double _4q1 = 4f * q1;
            double _4q2 = 4f * q2;
            double _4q3 = 4f * q3;
            double _8q2 = 8f * q2;
            double _8q3 = 8f * q3;
            double q1q1 = q1 * q1;
            double q2q2 = q2 * q2;
            double q3q3 = q3 * q3;
            double q4q4 = q4 * q4;

            // Normalise accelerometer measurement
            norm = Math.Sqrt(ax * ax + ay * ay + az * az);
            if (norm == 0.0f)
                return; // handle NaN
            norm = 1 / norm;        // use reciprocal for division
            ax *= norm;
            ay *= norm;
            az *= norm;

            // Gradient decent algorithm corrective step
            s1 = _4q1 * q3q3 + _2q3 * ax + _4q1 * q2q2 - _2q2 * ay;
            s2 = _4q2 * q4q4 - _2q4 * ax + 4 * q1q1 * q2 - _2q1 * ay - _4q2 + _8q2 * q2q2 + _8q2 * q3q3 + _4q2 * az;
            s3 = 4 * q1q1 * q3 + _2q1 * ax + _4q3 * q4q4 - _2q4 * ay - _4q3 + _8q3 * q2q2 + _8q3 * q3q3 + _4q3 * az;
            s4 = 4 * q2q2 * q4 - _2q2 * ax + 4 * q3q3 * q4 - _2q3 * ay;
            norm = 1.0f / Math.Sqrt(s1 * s1 + s2 * s2 + s3 * s3 + s4 * s4); // normalise step magnitude
            s1 *= norm;
            s2 *= norm;
            s3 *= norm;
            s4 *= norm;

            // Compute rate of change of quaternion
            qDot1 = 0.5f * (-q2 * gx - q3 * gy - q4 * gz) - Beta * s1;
            qDot2 = 0.5f * (q1 * gx + q3 * gz - q4 * gy) - Beta * s2;
            qDot3 = 0.5f * (q1 * gy - q2 * gz + q4 * gx) - Beta * s3;
            qDot4 = 0.5f * (q1 * gz + q2 * gy - q3 * gx) - Beta * s4;

            // Integrate to yield quaternion
            q1 += qDot1 * SamplePeriod;
            q2 += qDot2 * SamplePeriod;
            q3 += qDot3 * SamplePeriod;
            q4 += qDot4 * SamplePeriod;
            norm = 1.0f / Math.Sqrt(q1 * q1 + q2 * q2 + q3 * q3 + q4 * q4); // normalise quaternion
            Quaternion.W = q1 * norm;
            Quaternion.X = q2 * norm;
            Quaternion.Y = q3 * norm;
            Quaternion.Z = q4 * norm;
        }

        /// <summary>
        /// Compares the magnitude of the largest StepDelta entry with 0.08 percent.
        /// </summary>
        private bool ConvergenceTest()
        {
            return StepDelta.Max(d => Math.Abs(d)) <= .08;
        }
    }
}

/*
 * Flags motion when the smoothed deviation of a vector's magnitude from a stored resting magnitude
 * exceeds a threshold. Call CalculateNorm first, or the rest magnitude stays 0.
 */
using System;

namespace OrientationFilter
{
    public class MotionDetection
    {
        private int mSampleNum;
        private double mRestNorm;
        public double Average { get; set; }
        private readonly int mWindow;
        private readonly double mThreshold;


        /// <summary>
        /// The default threshold is 0.05 and the window is 20 samples.
        /// </summary>
        public MotionDetection() : this(0.05f, 20)
        {
        }

        public MotionDetection(float threshold, int window)
        {
            this.mWindow = window;
            mThreshold = threshold;
        }


        public void CalculateNorm(float x, float y, float z)
        {
            // Stores the resting magnitude; AddSample subtracts it from each sample.
            mRestNorm = Math.Sqrt(x * x + y * y + z * z);
        }

        public bool AddSample(double x, double y, double z)
        {
            var norm = Math.Abs(Math.Sqrt(x * x + y * y + z * z) - mRestNorm);
            // Reports false during warm-up. With window 20, the 21st sample is the first that can
            // report motion.
            return ApproxRollingAverage(norm) && Average > mThreshold;
        }

        private bool ApproxRollingAverage(double newSample)
        {
            mSampleNum++;
            // Each sample gets weight 1/window, e.g. window 20, average 0, sample 1 gives 0.05.
            Average -= Average / mWindow;
            Average += newSample / mWindow;
            return mSampleNum > mWindow;
        }
    }
}

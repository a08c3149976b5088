/*
 * Approximates a rolling mean by exponential smoothing with weight 1/window. It returns true once
 * more than window samples have been added.
 */
namespace OrientationFilter
{
    public class RollingAverage
    {
        private int mSampleNum;
        public double Average;
        private readonly int mWindow;


        public RollingAverage(int samples)
        {
            this.mWindow = samples;
            mSampleNum = 0;
        }

        public bool ApproxRollingAverage(double newSample)
        {
            mSampleNum++;
            Average -= Average / mWindow;
            Average += newSample / mWindow;
            return mSampleNum > mWindow;
        }
    }
}

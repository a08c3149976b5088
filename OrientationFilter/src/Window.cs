using System.Collections.Generic;
using System.Linq;

namespace OrientationFilter
{
    /// <summary>
    /// FIFO buffer; callers add a sample, and once it reports full they remove the oldest with
    /// GetFirst.
    /// </summary>
    public class Window
    {
        List<double> mInternalBuffer;
        private readonly int mWindow;

        public Window(int samples)
        {
            this.mWindow = samples;
            mInternalBuffer = new List<double>();
        }

        // Add sample to win and return whether window is full/not
        public bool AddSampleToWindow(double sample)
        {
            mInternalBuffer.Add(sample);
            // True once the buffer holds window plus one samples, so exactly one can be removed to
            // return to window size.
            return mInternalBuffer.Count > mWindow;
        }

        // Get first element in window and remove it
        public double GetFirst()
        {
            // First throws on an empty buffer, so call only after AddSampleToWindow returned true.
            var result = mInternalBuffer.First();
            mInternalBuffer.RemoveAt(0);
            return result;
        }
    }
}

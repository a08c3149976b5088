// Stands in for NationalInstruments.Analysis.Dsp.Filters.IirFilterBase (NI Measurement Studio):
// an IIR filter run as a cascade of second-order sections (direct form II transposed) that keeps
// its state from one FilterData call to the next, as NI's filters do, until Reset.
using System;

namespace NationalInstruments.Analysis.Dsp.Filters
{
    public abstract class IirFilterBase
    {
        // One row per section: b0, b1, b2, a1, a2 (a0 = 1); first-order sections have b2 = a2 = 0.
        double[][] mSections;
        double[][] mState;

        protected IirFilterBase(double samplingFrequency)
        {
            SamplingFrequency = samplingFrequency;
        }

        public double SamplingFrequency { get; private set; }

        protected void SetSections(double[][] sections)
        {
            mSections = sections;
            Reset();
        }

        public double[] FilterData(double[] x)
        {
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double v = x[i];
                for (int s = 0; s < mSections.Length; s++)
                {
                    double[] c = mSections[s];
                    double[] z = mState[s];
                    double o = c[0] * v + z[0];
                    z[0] = c[1] * v - c[3] * o + z[1];
                    z[1] = c[2] * v - c[4] * o;
                    v = o;
                }
                y[i] = v;
            }
            return y;
        }

        public void Reset()
        {
            mState = new double[mSections.Length][];
            for (int s = 0; s < mState.Length; s++)
                mState[s] = new double[2];
        }
    }
}

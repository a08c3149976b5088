// Stand-in for MathNet.SignalProcessing.Filter.OnlineFilter (the old Math.NET filtering library,
// later published as MathNet.Filtering, not served here). The finite impulse response filters keep
// that library's design: order 64 by default, i.e. the ideal (sinc) impulse response cut to 65 taps
// with no window. NWaves runs the filter.
using System;
using NWaves.Filters.Base;

namespace MathNet.SignalProcessing.Filter
{
    public enum ImpulseResponse { Finite, Infinite }

    public abstract class OnlineFilter
    {
        const int HalfOrder = 32;

        public abstract double ProcessSample(double sample);

        public static OnlineFilter CreateHighpass(ImpulseResponse mode, double sampleRate, double cutoffRate)
        {
            CheckFinite(mode);
            // An impulse less the lowpass below the cutoff.
            double[] c = Lowpass(2 * cutoffRate / sampleRate);
            for (int i = 0; i < c.Length; ++i)
                c[i] = (i == HalfOrder ? 1 : 0) - c[i];
            return new OnlineFirFilter(c);
        }

        public static OnlineFilter CreateBandpass(ImpulseResponse mode, double sampleRate, double cutoffLowRate, double cutoffHighRate)
        {
            CheckFinite(mode);
            // The lowpass below the high cutoff less the lowpass below the low cutoff.
            double[] c = Lowpass(2 * cutoffHighRate / sampleRate), low = Lowpass(2 * cutoffLowRate / sampleRate);
            for (int i = 0; i < c.Length; ++i)
                c[i] -= low[i];
            return new OnlineFirFilter(c);
        }

        // The ideal lowpass of normalized cutoff nu (1 = Nyquist), sin(n pi nu) / (n pi), on 2 * HalfOrder + 1 taps.
        static double[] Lowpass(double nu)
        {
            double[] c = new double[2 * HalfOrder + 1];
            c[HalfOrder] = nu;
            for (int n = 1; n <= HalfOrder; ++n)
                c[HalfOrder + n] = c[HalfOrder - n] = Math.Sin(n * Math.PI * nu) / (n * Math.PI);
            return c;
        }

        static void CheckFinite(ImpulseResponse mode)
        {
            if (mode != ImpulseResponse.Finite)
                throw new NotSupportedException("Only finite impulse response filters are provided.");
        }

        class OnlineFirFilter : OnlineFilter
        {
            readonly FirFilter mFilter;

            public OnlineFirFilter(double[] kernel) { mFilter = new FirFilter(kernel); }

            public override double ProcessSample(double sample) { return mFilter.Process((float)sample); }
        }
    }
}

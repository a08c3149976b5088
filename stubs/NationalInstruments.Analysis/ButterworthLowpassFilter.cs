// Stands in for NationalInstruments.Analysis.Dsp.Filters.ButterworthLowpassFilter (NI Measurement
// Studio): a digital Butterworth lowpass of the given order, designed by the bilinear transform with
// a prewarped cutoff, as cascaded sections (MathNet.Numerics has no IIR design; NWaves filters in
// single precision, too coarse for cutoffs far below the sampling rate).
using System;

namespace NationalInstruments.Analysis.Dsp.Filters
{
    public class ButterworthLowpassFilter : IirFilterBase
    {
        public ButterworthLowpassFilter(int order, double samplingFrequency, double cutoffFrequency)
            : base(samplingFrequency)
        {
            if (order < 1)
                throw new ArgumentOutOfRangeException("order");
            if (cutoffFrequency <= 0 || cutoffFrequency >= samplingFrequency / 2)
                throw new ArgumentOutOfRangeException("cutoffFrequency", "The cutoff frequency must lie between 0 and half the sampling frequency.");

            double k = System.Math.Tan(System.Math.PI * cutoffFrequency / samplingFrequency);
            double kk = k * k;
            double[][] sections = new double[(order + 1) / 2][];
            for (int i = 0; i < order / 2; i++)
            {
                // Pole pair i of the analog prototype: 1/Q = 2 sin((2i+1) pi / 2n).
                double invQ = 2 * System.Math.Sin((2 * i + 1) * System.Math.PI / (2 * order));
                double norm = 1 / (1 + k * invQ + kk);
                double b0 = kk * norm;
                sections[i] = new[] { b0, 2 * b0, b0, 2 * (kk - 1) * norm, (1 - k * invQ + kk) * norm };
            }
            if (order % 2 == 1)
            {
                // The real pole of an odd order.
                double norm = 1 / (1 + k);
                sections[sections.Length - 1] = new[] { k * norm, k * norm, 0, (k - 1) * norm, 0 };
            }
            SetSections(sections);
        }
    }
}

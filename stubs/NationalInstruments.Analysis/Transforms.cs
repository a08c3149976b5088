// Stands in for NationalInstruments.Analysis.Dsp.Transforms (NI Measurement Studio): the real FFT and
// its inverse, handing on to MathNet.Numerics. Forward is unscaled, inverse divides by n. With shift
// the spectrum is ordered with 0 Hz at index n/2 (negative frequencies first).
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace NationalInstruments.Analysis.Dsp
{
    public static class Transforms
    {
        public static ComplexDouble[] RealFft(double[] x, bool shift)
        {
            int n = x.Length;
            Complex[] c = new Complex[n];
            for (int i = 0; i < n; i++)
                c[i] = new Complex(x[i], 0);
            Fourier.Forward(c, FourierOptions.Matlab);

            ComplexDouble[] result = new ComplexDouble[n];
            int offset = shift ? n / 2 : 0;
            for (int i = 0; i < n; i++)
                result[(i + offset) % n] = new ComplexDouble(c[i].Real, c[i].Imaginary);
            return result;
        }

        public static double[] InverseRealFft(ComplexDouble[] x, bool shift)
        {
            int n = x.Length;
            int offset = shift ? n / 2 : 0;
            Complex[] c = new Complex[n];
            for (int i = 0; i < n; i++)
            {
                ComplexDouble v = x[(i + offset) % n];
                c[i] = new Complex(v.Re, v.Im);
            }
            Fourier.Inverse(c, FourierOptions.Matlab);

            double[] result = new double[n];
            for (int i = 0; i < n; i++)
                result[i] = c[i].Real;
            return result;
        }
    }
}

// Stands in for NationalInstruments.Analysis.Math.CurveFit and FitMethod (NI Measurement Studio): the
// least-squares line fit, handing on to MathNet.Numerics. Returns the fitted values; residue is the
// mean squared error of the fit.
using MathNet.Numerics;

namespace NationalInstruments.Analysis.Math
{
    public enum FitMethod
    {
        LeastSquare
    }

    public static class CurveFit
    {
        public static double[] LinearFit(double[] xValues, double[] yValues, FitMethod fitMethod, out double slope, out double intercept, out double residue)
        {
            var line = Fit.Line(xValues, yValues);
            intercept = line.Item1;
            slope = line.Item2;

            double[] fitted = new double[xValues.Length];
            residue = 0;
            for (int i = 0; i < xValues.Length; i++)
            {
                fitted[i] = intercept + slope * xValues[i];
                residue += (fitted[i] - yValues[i]) * (fitted[i] - yValues[i]);
            }
            residue /= xValues.Length;
            return fitted;
        }
    }
}

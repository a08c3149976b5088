// Stands in for NationalInstruments.Analysis.Dsp.ScaledWindow (NI Measurement Studio): a time-domain
// window applied in place and scaled by the inverse of its coherent gain, so that spectral peaks keep
// their amplitude. The Hanning window comes from MathNet.Numerics (periodic form, coherent gain 0.5).
using MathNet.Numerics;

namespace NationalInstruments.Analysis.Dsp
{
    public class ScaledWindow
    {
        const double HanningCoherentGain = 0.5;

        ScaledWindow() { }

        public static ScaledWindow CreateHanningWindow()
        {
            return new ScaledWindow();
        }

        public void Apply(double[] waveform)
        {
            double[] w = Window.HannPeriodic(waveform.Length);
            for (int i = 0; i < waveform.Length; i++)
                waveform[i] *= w[i] / HanningCoherentGain;
        }
    }
}

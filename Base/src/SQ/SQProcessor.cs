namespace SQ
{
    /// <summary>
    /// Signal-quality check of one channel over a longer stretch (5 s): the user rests, then
    /// contracts, and the processor gives the resting noise floor, the line noise and the
    /// signal-to-noise ratio. The caller locks it while appending.
    /// </summary>
    public class SQProcessor
    {
        private const double kBaselineSec = 1.0;
        private const double kSignalSec = 5.0;

        private readonly ChannelQuality mQuality = new ChannelQuality(kSignalSec, kBaselineSec);

        /// <summary>
        /// Adds a block of samples (V) taken at inRate with the given input range; returns true when
        /// the scores changed.
        /// </summary>
        public bool AppendValues(float[] inData, double inRate, double inMaxVoltage, double inMinVoltage,
            SQUtilities.SampleTime inT1, SQUtilities.SampleTime inT2)
        {
            return mQuality.Append(inData, inRate, inMinVoltage, inMaxVoltage, inT1.mInt, inT2.mInt);
        }

        public void Flush()
        {
            mQuality.Flush();
        }

        /// <summary>Percent of the data needed for the baseline (1 s) that has come in.</summary>
        public double PercentBaselineComplete
        {
            get { return Percent(kBaselineSec); }
        }

        /// <summary>Percent of the data needed for the whole check (5 s) that has come in.</summary>
        public double PercentSignalComplete
        {
            get { return Percent(kSignalSec); }
        }

        /// <summary>Resting noise floor, V RMS.</summary>
        public double NoiseBaseline
        {
            get { return mQuality.NoiseBaseline; }
        }

        /// <summary>Percent of the power at the mains frequency.</summary>
        public double LineScore
        {
            get { return mQuality.LineScore; }
        }

        /// <summary>Signal-to-noise ratio, dB.</summary>
        public double SNR
        {
            get { return mQuality.SNR; }
        }

        private double Percent(double inSeconds)
        {
            if (mQuality.SamplesPerSecond <= 0)
                return 0;
            double p = 100.0 * mQuality.Received / (inSeconds * mQuality.SamplesPerSecond);
            return p > 100 ? 100 : p;
        }
    }
}

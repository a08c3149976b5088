using System;
using System.Collections.Generic;

namespace SQ
{
    /// <summary>
    /// Signal-quality scores of one channel, worked out on its most recent samples (in volts):
    /// - LineScore: percent of the signal's power at the mains frequency (50 or 60 Hz);
    /// - NoiseBaseline: RMS (V) of the quietest 50 ms stretches, the noise floor when the muscle rests;
    /// - SignalRms: RMS (V) of the loudest 50 ms stretches, and SNR between the two in dB;
    /// - ClippingScore: percent of samples at the limits of the input range;
    /// - MotionScore: percent of the signal's power below about 20 Hz, where movement artifacts lie.
    /// </summary>
    internal class ChannelQuality
    {
        private static readonly double[] kMainsHz = { 50.0, 60.0 };
        private const double kSegmentSec = 0.05;
        private const double kMotionHz = 20.0;

        private readonly double mWindowSec;
        private readonly double mMinSec;
        private float[] mRing;
        private int mCount;
        private int mPos;
        private int mNew;
        private double mRate;
        private long mLastT2 = long.MinValue;

        public ChannelQuality(double inWindowSec, double inMinSec)
        {
            mWindowSec = inWindowSec;
            mMinSec = inMinSec;
        }

        public double RangeMin;
        public double RangeMax;
        public long Received;
        public double LineScore;
        public double NoiseBaseline;
        public double SignalRms;
        public double SNR;
        public double ClippingScore;
        public double MotionScore;

        /// <summary>Samples one second of data takes at the current rate.</summary>
        public double SamplesPerSecond
        {
            get { return mRate; }
        }

        /// <summary>
        /// Adds a block of samples taken at inRate. Blocks that end no later than one already
        /// taken (the same data read again) are skipped. Returns true when the scores were
        /// worked out anew, which happens once at least inMinSec of data is there and a quarter
        /// of a second has come in since the last time.
        /// </summary>
        public bool Append(float[] inData, double inRate, double inMin, double inMax, long inT1, long inT2)
        {
            if (inData == null || inData.Length == 0 || inRate <= 0)
                return false;
            if (inT2 <= mLastT2)
                return false;
            mLastT2 = inT2;

            if (mRing == null || inRate != mRate)
            {
                mRate = inRate;
                mRing = new float[Math.Max(16, (int)Math.Round(mWindowSec * inRate))];
                mCount = mPos = mNew = 0;
            }
            RangeMin = inMin;
            RangeMax = inMax;

            foreach (float v in inData)
            {
                mRing[mPos] = v;
                mPos = (mPos + 1) % mRing.Length;
                if (mCount < mRing.Length)
                    mCount++;
            }
            mNew += inData.Length;
            Received += inData.Length;

            if (mCount < Math.Min(mRing.Length, mMinSec * mRate) || mNew < mRate / 4)
                return false;
            mNew = 0;
            Compute();
            return true;
        }

        public void Flush()
        {
            mRing = null;
            mCount = mPos = mNew = 0;
            mLastT2 = long.MinValue;
            Received = 0;
            LineScore = NoiseBaseline = SignalRms = SNR = ClippingScore = MotionScore = 0;
        }

        private void Compute()
        {
            int n = mCount;
            double[] x = new double[n];
            int start = (mPos - n + mRing.Length) % mRing.Length;
            for (int i = 0; i < n; i++)
                x[i] = mRing[(start + i) % mRing.Length];

            // Clipping: samples within 1% of the span from either end of the input range.
            int clipped = 0;
            double span = RangeMax - RangeMin;
            if (span > 0)
            {
                foreach (double v in x)
                    if (v >= RangeMax - 0.01 * span || v <= RangeMin + 0.01 * span)
                        clipped++;
            }
            ClippingScore = 100.0 * clipped / n;

            double mean = 0;
            foreach (double v in x)
                mean += v;
            mean /= n;
            double power = 0;
            for (int i = 0; i < n; i++)
            {
                x[i] -= mean;
                power += x[i] * x[i];
            }
            power /= n;

            // Mains: power of the 50 and 60 Hz components (a sine of amplitude A has power A^2/2).
            double line = 0;
            foreach (double f in kMainsHz)
            {
                if (f >= mRate / 2)
                    continue;
                double re = 0, im = 0, w = 2 * Math.PI * f / mRate;
                for (int i = 0; i < n; i++)
                {
                    re += x[i] * Math.Cos(w * i);
                    im += x[i] * Math.Sin(w * i);
                }
                double amplitude = 2 * Math.Sqrt(re * re + im * im) / n;
                line = Math.Max(line, amplitude * amplitude / 2);
            }
            LineScore = power > 0 ? Math.Min(100.0, 100.0 * line / power) : 0;

            // Motion: power left after a moving average about 1/20 s long (a low-pass near 20 Hz).
            int width = Math.Max(1, (int)Math.Round(mRate / kMotionHz));
            double low = 0, sum = 0;
            int count = 0;
            for (int i = 0; i < n; i++)
            {
                sum += x[i];
                if (i >= width)
                    sum -= x[i - width];
                if (i >= width - 1)
                {
                    double a = sum / width;
                    low += a * a;
                    count++;
                }
            }
            MotionScore = (power > 0 && count > 0) ? Math.Min(100.0, 100.0 * (low / count) / power) : 0;

            // Baseline and signal: RMS of 50 ms stretches (each about its own mean), 10th and 90th
            // percentiles.
            int seg = Math.Max(8, (int)Math.Round(kSegmentSec * mRate));
            List<double> rms = new List<double>();
            for (int s = 0; s + seg <= n; s += seg)
            {
                double m = 0, p = 0;
                for (int i = s; i < s + seg; i++)
                    m += x[i];
                m /= seg;
                for (int i = s; i < s + seg; i++)
                    p += (x[i] - m) * (x[i] - m);
                rms.Add(Math.Sqrt(p / seg));
            }
            if (rms.Count == 0)
                rms.Add(Math.Sqrt(power));
            rms.Sort();
            NoiseBaseline = rms[(rms.Count - 1) / 10];
            SignalRms = rms[(rms.Count - 1) * 9 / 10];
            SNR = NoiseBaseline > 0 ? 20 * Math.Log10(SignalRms / NoiseBaseline) : 0;
        }
    }
}

/*
 * Feeds the status bar's signal-quality processor three synthetic channels: clean EMG, the same
 * EMG plus 60 Hz, and the same EMG amplified and clamped to ±11 mV. It then checks the flags for
 * each channel and that Flush resets the line score.
 */
using System;
using SQ;
using Xunit;

namespace Base.Tests
{
    public class SignalQualityTests
    {
        [Fact]
        public void ScoresTellCleanEmgFromLineNoiseAndClipping()
        {
            // The processor the status bar's signal-quality window holds, which the input subsystems feed
            // (the application puts its status bar in place with Set).
            if (LowerAppReadout.Get() == null)
                LowerAppReadout.Set(new LowerAppReadout());
            SignalQualityProcessing sq = LowerAppReadout.Get().DialogSq.SqProcessor;
            // Plain objects serve as channel identities: each score query passes back the same
            // reference given as aibc_chan.
            object clean = new object(), noisy = new object(), clipped = new object();
            // Seed 1 makes the signal the same on every run.
            Random rnd = new Random(1);
            // 2 s at 2 kHz in blocks of 0.25 s: rest (3 uV RMS) and contraction (200 uV RMS) by turns.
            for (int block = 0; block < 8; block++)
            {
                float[][] data = { new float[500], new float[500], new float[500] };
                for (int i = 0; i < 500; i++)
                {
                    // Box–Muller: sqrt(-2 ln(1-u))·cos(2πv) is standard normal. Using 1-u keeps
                    // the log argument above zero, since NextDouble is below 1.
                    double emg = Math.Sqrt(-2 * Math.Log(1 - rnd.NextDouble())) * Math.Cos(2 * Math.PI * rnd.NextDouble())
                        * (block % 2 == 0 ? 3e-6 : 200e-6);
                    data[0][i] = (float)emg;
                    // The phase uses the absolute sample index, so the 300 uV sine runs on across
                    // blocks at 15 cycles per 500-sample block.
                    data[1][i] = (float)(emg + 300e-6 * Math.Sin(2 * Math.PI * 60 * (block * 500 + i) / 2000.0));
                    // At 100 times gain, contraction blocks reach about 20 mV RMS, well past ±11
                    // mV, so many samples flatten. Rest blocks stay near 0.3 mV.
                    data[2][i] = (float)Math.Max(-0.011, Math.Min(0.011, emg * 100));
                }
                object[] chans = { clean, noisy, clipped };
                // Sample times are absolute; block 3 covers samples 1500–2000.
                for (int c = 0; c < 3; c++)
                    sq.AppendSamples(new SQ_AnalogInputBlockChannel { PerChannelSampleRate = 2000, RangeMin = -0.011, RangeMax = 0.011, aibc_chan = chans[c] },
                        data[c], new SQUtilities.SampleTime(block * 500), new SQUtilities.SampleTime(block * 500 + 500));
            }

            Assert.False(sq.HasLineScore(clean) || sq.HasClipping(clean) || sq.HasMotionArtifact(clean));
            Assert.InRange(sq.NoiseBaseline(clean), 1e-6, SignalQualityProcessing.NoiseBaselineThreshold);
            Assert.True(sq.HasLineScore(noisy) && !sq.HasClipping(noisy));
            Assert.True(sq.HasClipping(clipped) && !sq.HasLineScore(clipped));
            sq.Flush();
            Assert.Equal(0, sq.LineScore(noisy));
        }
    }
}

// Stand-in for MyoApi.WL, the Myomonitor wireless driver (wlutil.dll) that streams EMG over WLAN.
// One simulated Myomonitor of 16 channels: once started it produces frames in real time at the
// configured rate, hardware channel N carrying a sine of (N+1) Hz and 1 mV amplitude
// (10000 counts times a gain factor of 1e-7 V per count). Triggers are taken as fired at once.
using System;
using System.Diagnostics;

namespace MyoApi
{
    public class WL
    {
        const int kChannels = 16;
        const double kAmplitudeCounts = 10000.0;
        const float kGainFactor = 1e-7f;

        short[] mChannels = new short[0];
        double mRate;
        readonly Stopwatch mClock = new Stopwatch();
        long mFramesRead;

        public void Init()
        {
        }

        public void ReleaseResources()
        {
            mClock.Reset();
        }

        // channels holds the zero-based hardware channel of each of the first nChannels entries.
        public bool Config(short nChannels, short[] channels, double rate, bool startTrigger, bool stopTrigger)
        {
            if (nChannels <= 0 || channels == null || channels.Length < nChannels || rate <= 0)
                return false;
            for (int i = 0; i < nChannels; ++i)
                if (channels[i] < 0 || channels[i] >= kChannels)
                    return false;
            mChannels = new short[nChannels];
            Array.Copy(channels, mChannels, nChannels);
            mRate = rate;
            return true;
        }

        public void GetGainFactor(out float gainFactor)
        {
            gainFactor = kGainFactor;
        }

        public void Start()
        {
            mFramesRead = 0;
            mClock.Restart();
        }

        public void Stop()
        {
            mClock.Stop();
        }

        // Fills buf with interleaved frames produced since the last call (as many as fit) and gives
        // the number of samples written; false once the device is stopped.
        public bool GetData(out uint available, short[] buf)
        {
            available = 0;
            if (!mClock.IsRunning || mChannels.Length == 0 || buf == null)
                return false;
            long due = (long)(mClock.Elapsed.TotalSeconds * mRate) - mFramesRead;
            long frames = Math.Max(0, Math.Min(due, buf.Length / mChannels.Length));
            for (long f = 0; f < frames; ++f)
            {
                double t = (mFramesRead + f) / mRate;
                for (int c = 0; c < mChannels.Length; ++c)
                    buf[f * mChannels.Length + c] = (short)Math.Round(kAmplitudeCounts * Math.Sin(2 * Math.PI * (mChannels[c] + 1) * t));
            }
            mFramesRead += frames;
            available = (uint)(frames * mChannels.Length);
            return true;
        }
    }
}

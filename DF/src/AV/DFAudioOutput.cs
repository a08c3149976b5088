using System;
using System.Linq;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace DF
{
    /// <summary>
    /// Plays the samples of the channel chosen in a POAudioOutput on the sound card. Samples are
    /// queued by AddData, scaled by the volume (0..10), and with DynamicVolume also by a gain that
    /// follows the recent peak so that small signals such as EMG are heard.
    /// </summary>
    public class DFAudioOutput : IDisposable
    {
        private const int kOutputRate = 44100;
        private const int kBufferSeconds = 5;

        private POAudioOutput mOwner;
        private BufferedWaveProvider mBuffer;
        private WaveOutEvent mWaveOut;
        private float mPeak;
        private object mSync = new object();

        public DFAudioOutput(POAudioOutput inOwner)
        {
            mOwner = inOwner;
            VolumeLevel = 10;
            DynamicVolume = true;
        }

        /// <summary>
        /// 0 is silent, 10 is full volume.
        /// </summary>
        public int VolumeLevel { get; set; }

        public bool DynamicVolume { get; set; }

        /// <summary>
        /// How much queued sound is still to be played, in milliseconds.
        /// </summary>
        public int BufferSizeMs
        {
            get
            {
                BufferedWaveProvider b = mBuffer;
                return b == null ? 0 : (int)b.BufferedDuration.TotalMilliseconds;
            }
        }

        /// <summary>
        /// The rate of the channel selected in the owner, or the controller's rate.
        /// </summary>
        double SourceRate()
        {
            ComboBox selector = mOwner.Controls.Find("comboBoxChanSelector", true).FirstOrDefault() as ComboBox;
            InputBlockChannel ibc = selector != null ? selector.SelectedItem as InputBlockChannel : null;
            return ibc != null ? ibc.PerChannelSampleRate : DFController.Get().SampleRate;
        }

        public void StartAudio()
        {
            StopAudio();
            lock (mSync)
            {
                int rate = Math.Max(1, (int)Math.Round(SourceRate()));
                mBuffer = new BufferedWaveProvider(WaveFormat.CreateIeeeFloatWaveFormat(rate, 1));
                mBuffer.BufferDuration = TimeSpan.FromSeconds(kBufferSeconds);
                mBuffer.DiscardOnBufferOverflow = true;
                mPeak = 0;
                try
                {
                    mWaveOut = new WaveOutEvent();
                    mWaveOut.Init(new WdlResamplingSampleProvider(mBuffer.ToSampleProvider(), kOutputRate));
                    mWaveOut.Play();
                }
                catch (Exception ex)
                {
                    // Without a sound device the samples are still queued, so the buffer readout
                    // goes on working.
                    System.Diagnostics.Trace.TraceWarning("DFAudioOutput: no audio output device: " + ex.Message);
                    DisposeWaveOut();
                }
            }
        }

        public void StopAudio()
        {
            lock (mSync)
            {
                DisposeWaveOut();
                if (mBuffer != null)
                    mBuffer.ClearBuffer();
            }
        }

        void DisposeWaveOut()
        {
            if (mWaveOut != null)
            {
                try
                {
                    mWaveOut.Stop();
                    mWaveOut.Dispose();
                }
                catch (Exception)
                {
                }
                mWaveOut = null;
            }
        }

        public void AddData(float[] inData)
        {
            BufferedWaveProvider buffer = mBuffer;
            if (buffer == null || inData == null || inData.Length == 0)
                return;

            float gain = VolumeLevel / 10f;
            if (DynamicVolume)
            {
                float peak = 0;
                foreach (float f in inData)
                    peak = Math.Max(peak, Math.Abs(f));
                // The peak decays slowly, so the gain follows the signal level without pumping.
                mPeak = Math.Max(peak, mPeak * 0.95f);
                if (mPeak > 0)
                    gain /= mPeak;
            }

            byte[] bytes = new byte[inData.Length * 4];
            for (int i = 0; i < inData.Length; i++)
            {
                float v = Math.Max(-1f, Math.Min(1f, inData[i] * gain));
                BitConverter.GetBytes(v).CopyTo(bytes, i * 4);
            }
            buffer.AddSamples(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            StopAudio();
        }
    }
}

/*
 * Filters EMG buffers in the frequency domain. FilterData takes a lock and passes raw samples to
 * ProcessBuffer. ProcessBuffer centres the samples in a buffer twice the sample rate long, windows
 * and transforms them, and tracks narrow spectral peaks across calls. It then multiplies the
 * spectrum by a gain shape built from the three option flags and inverts it back to the centre
 * samples of the cache entry. StartDF must run first, because it sets the sample rate and clears
 * the peak history that carries over between buffers.
 */
using NationalInstruments.Analysis.Dsp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Utilities;

namespace DF
{
  /// <summary>
  /// Signal quality filter for EMG data working in the frequency domain:
  /// optional AC coupling, motion artifact suppression
  /// and rejection of detected line noise peaks.
  /// </summary>
  /// 
  [Base.CompanyInfoAttribute(Name = "Evrelix, Inc.", Url = "www.Evrelix.com")]
  public class FilterSqEmg : DFFilterBase, Base.IEMGSnapIn
  {
    static private Logger logger = new Logger("FilterSqEmg");

    private Base.SnapInDescription mDescription = new Base.SnapInDescription(
      "FilterSqEmg",
      "Signal Quality Filter for EMG data",
      Base.DisplayLocation.InterfaceDataFlowFilters
    );

    Base.SnapInDescription Base.IEMGSnapIn.Description { get { return mDescription; } }


    /// <summary>
    /// The SSE flag is true only when both feature checks report support.
    /// </summary>
    public FilterSqEmg()
    {
      mDescription.Icon = new System.Drawing.Bitmap(64, 64);
      this.BlockName = mDescription.DisplayName;

      bool mmx;
      bool sse;
      TestMMXFeatures(out mmx, out sse);

      m_bSSESupport = mmx && sse;
    }

    public bool AcCouple
    {
      get { return mAcCouple; }
      set { mAcCouple = value; }
    }
    public bool LineNoiseReject
    {
      get { return mLineNoiseReject; }
      set { mLineNoiseReject = value; }
    }
    public bool MotionArtifactSupress
    {
      get { return mMotionArtifactSupress; }
      set { mMotionArtifactSupress = value; }
    }

    /// <summary>
    /// Returns details about the filterSqEmg Base.IParameterizedBlock  into an ObjectList
    /// </summary>
    /// <returns></returns>
    public override ObjectList GetParameters()
    {
      // Holds only the three flags, in the order SetParameters reads them back.
      ObjectList oList = new ObjectList();
      oList.Add(this.AcCouple);
      oList.Add(this.LineNoiseReject);
      oList.Add(this.MotionArtifactSupress);
      return oList;
    }

    /// <summary>
    /// Sets details about the filterSqEmg Base.IParameterizedBlock from ObjectList parameter
    /// </summary>
    /// <param name="inTopObj"></param>
    public override void SetParameters(object inTopObj)
    {
      base.SetParameters(inTopObj);

      // Reads the flags by position: slot 0 is AC coupling, 1 is line noise rejection, 2 is motion
      // artifact suppression.
      ObjectList oList = inTopObj as ObjectList;
      int i = 0;
      this.AcCouple = (bool)oList[i++];
      this.LineNoiseReject = (bool)oList[i++];
      this.MotionArtifactSupress = (bool)oList[i++];
    }
    public override void DisplayParametersUI(Base.IParameterizedBlockUIHost inHost)
    {
      // Stores the host, applies the designer layout, then clears the host panel, so no controls
      // are shown.
      mInHost = inHost;
      InitializeComponent();
      mInHost.HostPanel.Controls.Clear();
    }

    public override void PrepForRun()
    {
      base.PrepForRun();
    }
    public override void StartDF()
    {
      base.StartDF();

      // Starts from the controller's global rate, then switches to the per-channel rate of the
      // first mapped output that is not a pass-through. That rate is read from the origin of the
      // first input channel on the output's first data path. If every mapping is a pass-through,
      // the global rate is kept.
      fs = DFController.Get().SampleRate;
      foreach (var channelMapEntry in ChannelMapping)
      {
        ChannelBase chOut = InStream.OutputBlock.InternalChannelList[channelMapEntry.mOutChanName];
        if (chOut.Creator != EChannelCreator.ePassThrough)
        {
          ChannelBase chIn = InStream.InputBlock.InternalChannelList[0, chOut.OwnerCDPs[0]];
          fs = ((InputBlockChannel)chIn.OriginChannel).PerChannelSampleRate;
          break;
        }
      }

      // Clearing the shape and peak list means each run starts with no remembered line noise.
      fft_shape = null;
      peaks = new List<SpectrumPeak>();
    }
    public override void StopDF()
    {
      base.StopDF();
    }

    protected override void ProcessTimeAvailable(ChannelDataSource sender, ChannelDataSource.TimeAvailableEventArgs e)
    {
      base.ProcessTimeAvailable(sender, e);

    }

    public override SampleTime GetDesiredHistoryTimeInt(ChannelBase inChannel, SampleTime inT1, int inZoomLevel)
    {
      // Requests ceil(fs / 2) of history, for example 500 at 1000 Hz, or inT1 if that is smaller.
      return SampleTime.Min(new SampleTime(Math.Ceiling(fs / 2.0)), inT1);
    }

    public override void FilterData(float[] rawData, SignalCache.CacheEntry ceDest)
    {
      // The lock serializes ProcessBuffer calls, because peaks and fft_shape are per-instance
      // state rewritten on every call.
      lock (filterSync)
      {
        ProcessBuffer(rawData, ceDest);
      }
    }

    // Native helper reporting processor MMX/SSE support
    public static void TestMMXFeatures(out bool pbMMX, out bool pbSSE) { pbMMX = false; pbSSE = false; }

    public object filterSync = new object();

    bool mAcCouple;
    bool mLineNoiseReject;
    bool mMotionArtifactSupress;


    Base.IParameterizedBlockUIHost mInHost;

    double fs;

    double[] fft_shape;
    List<SpectrumPeak> peaks;

    /// <summary>
    /// A remembered peak: each buffer multiplies Weight by 0.9, and a re-detection within 5 Hz
    /// moves Fs halfway to the new frequency and resets Weight to 1. After 44 missed buffers the
    /// weight falls to 0.9^44 ≈ 0.0097, below 0.01, and the peak is dropped.
    /// </summary>
    class SpectrumPeak
    {
      public double Fs;
      public double Weight;
      public SpectrumPeak(double inFs)
      {
        Fs = inFs;
        Weight = 1.0;
      }
      public void Decay()
      {
        Weight *= 0.9;
      }
      public void Accumulate(double newFreq)
      {
        Fs = Fs * 0.5 + newFreq * 0.5;
        Weight = 1.0;
      }

      public bool IsNegligible()
      {
        return Weight < 0.01;
      }

      public override string ToString()
      {
        return "[" + Fs.ToString("#.0") + "," + Weight.ToString("#.##") + "]";
      }
    };

    protected void ProcessBuffer(float[] rawData, SignalCache.CacheEntry filteredCe)
    {
      // Needs at least fs/2 samples of history beyond the output length, otherwise the output is
      // zeroed. At fs 1000, an output of 100 samples needs 600 or more raw samples.
      if (rawData.Length - filteredCe.Data.Length < fs / 2.0) //we don't have enough data in history...
      {
        for (int i = 0; i < filteredCe.Data.Length; ++i)
          filteredCe.Data[i] = 0.0f;

        return;
      }

      //Template and convert sample values to double (for fft transform)
      double[] data2 = new double[(int)(2.0 * fs)];
      // Raw samples are centred in a buffer of 2·fs samples: fs 1000 with 600 raw samples gives
      // padding (2000−600)/2 = 700. The raw buffer must not be longer than 2·fs.
      var padding = (data2.Length - rawData.Length) / 2;
      for (int i = 0; i < rawData.Length; ++i)
        data2[i + padding] = rawData[i];

      //Apply window
      ScaledWindow sw = ScaledWindow.CreateHanningWindow();
      sw.Apply(data2);

      // The index helpers below treat bin length/2 as 0 Hz, with negative frequencies below it and
      // positive ones above.
      var fft1 = Transforms.RealFft(data2, true);
      var fftPeaks = FindPeaks(fft1);

      // Stored peaks decay before the new detections are matched. After RemoveAt the index steps
      // back, so the peak that moved into slot i is not skipped.
      for (int i = 0; i < peaks.Count; ++i)
      {
        peaks[i].Decay();
        if (peaks[i].IsNegligible())
        {
          peaks.RemoveAt(i);
          --i;
        }
      }

      foreach (double fftPeak in fftPeaks)
      {
        // A detection joins the first stored peak within 5 Hz, so a stored 50 Hz peak and a new 52
        // Hz detection become 51 Hz with weight 1.
        var currentpeak = peaks.Find(p => Math.Abs(p.Fs - fftPeak) < 5.0);
        if (currentpeak != null) //accumulate
          currentpeak.Accumulate(fftPeak);
        else
          peaks.Add(new SpectrumPeak(fftPeak));
      }

      MakeFFTshape(fft1.Length);
      for (int i = 0; i < fft1.Length; ++i)
        fft1[i] = fft1[i].Multiply(new NationalInstruments.ComplexDouble(fft_shape[i], 0));

      double[] newData = Transforms.InverseRealFft(fft1, true);
      for (int i = 0; i < filteredCe.Data.Length; ++i)
        filteredCe.Data[i] = (float)newData[i + padding + (rawData.Length - filteredCe.Data.Length) / 2];
    }

    /// <summary>
    /// Per-bin gain starts at 1. GainFromDistance is 0 at its centre bin and approaches 1 with
    /// distance (1 − 0.95^d, about 0.40 at d = 10), so each left/right pair of factors cuts notches
    /// at ±freq.
    /// </summary>
    void MakeFFTshape(int length)
    {
      fft_shape = new double[length];
      for (int i = 0; i < fft_shape.Length; ++i)
        fft_shape[i] = 1;

      // Left and right indices for 0 Hz are both length/2, so the notch at the centre bin is
      // applied twice.
      if (AcCouple)
      {
        for (int i = 0; i < fft_shape.Length; ++i)
        {
          fft_shape[i] *= GainFromDistance(i, LeftIndexFromFrequency(0, fs, length));
          fft_shape[i] *= GainFromDistance(i, RightIndexFromFrequency(0, fs, length));
        }
      }

      if (MotionArtifactSupress)
      {
        for (int i = 0; i < fft_shape.Length; ++i)
        {
          fft_shape[i] *= GainFromDistance(i, LeftIndexFromFrequency(30, fs, length));
          fft_shape[i] *= GainFromDistance(i, RightIndexFromFrequency(30, fs, length));
          fft_shape[i] *= GainFromDistance(i, LeftIndexFromFrequency(450, fs, length));
          fft_shape[i] *= GainFromDistance(i, RightIndexFromFrequency(450, fs, length));
        }

        // Zeroes the band between −30 and +30 Hz and everything beyond ±450 Hz, leaving only
        // 30–450 Hz. At fs 1000 and length 2000, 30 Hz maps to bins 940 and 1060.
        for (int i = LeftIndexFromFrequency(30, fs, length); i < RightIndexFromFrequency(30, fs, length); ++i)
          fft_shape[i] = 0;

        for (int i = 0; i < LeftIndexFromFrequency(450, fs, length); ++i)
          fft_shape[i] = 0;

        for (int i = RightIndexFromFrequency(450, fs, length); i < fft_shape.Length; ++i)
          fft_shape[i] = 0;
      }

      if (LineNoiseReject)
      {
        foreach (SpectrumPeak peak in peaks)
        {
          for (int i = 0; i < fft_shape.Length; ++i)
          {
            // Each peak adds a notch scaled by its weight, using 1 − w(1 − g): weight 1 gives a
            // full notch, weight 0.5 leaves at least half gain at the centre. Peak frequencies are
            // truncated to whole hertz.
            fft_shape[i] *= 1 - peak.Weight * (1.0 - GainFromDistance(i, LeftIndexFromFrequency((int)peak.Fs, fs, length)));
            fft_shape[i] *= 1 - peak.Weight * (1.0 - GainFromDistance(i, RightIndexFromFrequency((int)peak.Fs, fs, length)));
          }
        }
      }


      //Normalize fft_shape so that convolution power is preserved
      double sum = fft_shape.Sum();
      // Scales so the gains sum to length, which makes the mean gain 1.
      double mult = length / sum;
      for (int i = 0; i < fft_shape.Length; ++i)
        fft_shape[i] *= mult;
    }

    double[] FindPeaks(NationalInstruments.ComplexDouble[] fft)
    {
      var list = new List<double>();

      // Adds the magnitudes of the mirrored bins at ±i and flags a peak when that sum is more than
      // ten times the sums 5 bins further out and 5 bins closer in. Starting at 5 keeps i − 5
      // non-negative. The result is reported as fs·i/length Hz: i = 200 at length 2000 and fs 1000
      // gives 100 Hz.
      for (int i = 5; i < fft.Length / 2 - 5; ++i)
      {
        double a, b, c;
        a = fft[fft.Length / 2 + i].Magnitude + fft[fft.Length / 2 - i].Magnitude;
        b = fft[fft.Length / 2 + i + 5].Magnitude + fft[fft.Length / 2 - i - 5].Magnitude;
        c = fft[fft.Length / 2 + i - 5].Magnitude + fft[fft.Length / 2 - i + 5].Magnitude;

        if (a > 10 * c && a > 10 * b)
          list.Add(fs * i / fft.Length);
      }

      return list.ToArray();
    }

    static int LeftIndexFromFrequency(int freq, double fs, int fftLength)
    {
      // Offsets from the centre bin by freq/fs·length, truncated, which is the inverse of the
      // fs·i/length mapping used by FindPeaks.
      return fftLength / 2 - (int)((double)freq / fs * fftLength);
    }
    static int RightIndexFromFrequency(int freq, double fs, int fftLength)
    {
      return fftLength / 2 + (int)((double)freq / fs * fftLength);
    }
    static double GainFromDistance(int center, int current)
    {
      return 1 - Math.Pow(0.95, Math.Abs(current - center));
    }

    #region Windows Form Designer generated code

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    bool m_bSSESupport;

    // NOTE: The following procedure is required by the Windows Form Designer
    // It can be modified using the Windows Form Designer.  
    // Do not modify it using the code editor.
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Sets autoscale dimensions only and adds no controls.
    /// </summary>
    private void InitializeComponent()
    {
      // 
      // FilterSqEmg
      // 
      this.SuspendLayout();
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.ResumeLayout(false);

    }
    #endregion
  }
}

/*
 * Designs a windowed-sinc FIR filter kernel and applies it as a data flow filter block to float
 * sample buffers. The filter type, cutoffs, tap count and window are held in properties. They are
 * saved and restored as an ordered list, and they are edited through a WinForms panel whose
 * handlers write back to the properties and mark the host dirty. StartDF must run before
 * FilterData: it picks the sample rate, builds the kernel with SetupCoefficients, and copies the
 * kernel into native memory along with a scratch block of NumTaps floats. FilterData then
 * convolves each buffer under a lock, taking the dot product of the kernel with each
 * NumTaps-sample window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Dsp.Filters;
using NationalInstruments.Analysis.Math;

using Utilities;

namespace DF
{
    /// <summary>
    /// Data flow block to perform basic N Tap filter.
    /// </summary>
    [Base.CompanyInfo(Name = "Evrelix, Inc.", Url = "www.Evrelix.example")]
    public class FilterNTap1 : DFFilterBase, Base.IEMGSnapIn
    {
        #region Public Data

        /// <summary>
        /// Window applied to the sinc kernel. The UI combo box lists these names in declaration
        /// order, and its handler casts SelectedIndex straight to this type, so the default values
        /// 0 to 3 must stay in that order.
        /// </summary>
        public enum EFilterWindowType
        {
            eBLACKMAN, eHANNING, eHAMMING, eNONE
        }

        /// <summary>
        /// Kernel shape chosen in SetupCoefficients. Like the window type, the combo box handler
        /// maps SelectedIndex to a value by declaration order. Low and high pass use CutoffFreq
        /// only, while band pass and band stop use LowCutoffFreq and HighCutoffFreq only.
        /// </summary>
        public enum ENTapFilterType
        {
            eLowPass, eHighPass, eBandPass, eBandStop
        }



        #endregion

        #region Private Data
        private static Logger logger = new Logger("FilterNTap1");

        /// <summary>
        /// Contains info about this block
        /// </summary>
        private Base.SnapInDescription mDescription = 
            new Base.SnapInDescription("FilterNTap1", "Simple N Tap Band, low, hi pass filter prototype", 1);

        private EFilterWindowType mWindowType;

        private ENTapFilterType mNTapFilterType;

        /// <summary>
        /// Cutoffs are in the same units as the sample rate, since SetupCoefficients divides them
        /// by fs. For example, 50 at fs = 1000 gives a normalized 0.05.
        /// </summary>
        private double mCutoffFreq = 50.0;

        private double mLowCutoffFreq;

        private double mHighCutoffFreq;

        /// <summary>
        /// The default is odd, matching the rule enforced by the NumTaps setter.
        /// </summary>
        private int mNumTaps = 1001;

        private bool mDumpFilterKernel;

        /// <summary>
        /// Set by DisplayParametersUI; the UI handlers call SetDirty on it, so they only work after
        /// the panel has been shown.
        /// </summary>
        private Base.IParameterizedBlockUIHost mInHost;


        /// <summary>
        /// Serializes FilterData calls, which share the native scratch block inDataSubsetPtr.
        /// </summary>
        public object filterSync = new object();

        #endregion

        #region Class Constructors
        /// <summary>
        /// Constructor to build member data
        /// </summary>
        public FilterNTap1()
		{
			// A blank 64x64 bitmap serves as the block icon.
			mDescription.Icon = new Bitmap(64, 64);
            BlockName = mDescription.DisplayName;
            bool bMMX = false;
            bool bSSE = false;
            // TestMMXFeatures reports false for both flags, so m_bSSESupport ends up false.
            TestMMXFeatures(out bMMX, out bSSE);
            m_bSSESupport = bMMX & bSSE;
        }
        #endregion

        #region Public Methods
        Base.SnapInDescription Base.IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        public EFilterWindowType WindowType
        {
            get { return mWindowType; }
            set { mWindowType = value; }
        }

        public ENTapFilterType NTapFilterType
        {
            get { return mNTapFilterType; }
            set { mNTapFilterType = value; }
        }

        public double CutoffFreq
        {
            get { return mCutoffFreq; }
            set { mCutoffFreq = value; }
        }

        public double LowCutoffFreq
        {
            get { return mLowCutoffFreq; }
            set { mLowCutoffFreq = value; }
        }

        public double HighCutoffFreq
        {
            get { return mHighCutoffFreq; }
            set { mHighCutoffFreq = value; }
        }

        public int NumTaps
        {
            get { return mNumTaps; }
            set
            {
                // Clamps to at least 3 and bumps even values up by one, so the kernel always has
                // an integer centre index (N - 1) / 2 for the sinc peak and the spectral
                // inversion. Examples: 0 becomes 3, 1000 becomes 1001, 1001 stays 1001.
                int set = Math.Max(3, value);
                if (set % 2 != 1)
                {
                    set += 1;
                }
                mNumTaps = set;
            }
        }

        public bool DumpFilterKernel
        {
            get { return mDumpFilterKernel; }
            set { mDumpFilterKernel = value; }
        }

		/// <summary>
		/// Called to ask each object to return the ordered list of parameters that they feel need to 
		/// be remembered for a save.  The given object can be any object that the object wants.  For
		/// most, it will be an ObjectList.
		/// </summary>
		/// <returns>Will be an ObjectList, but return value declared as object in case returned object is not </returns>
		public override ObjectList GetParameters()
		{
			// The order of entries here must match the read order in SetParameters.
			// DumpFilterKernel is not saved.
			ObjectList list = new ObjectList();

            list.Add(NTapFilterType);
            list.Add(CutoffFreq);
            list.Add(LowCutoffFreq);
            list.Add(HighCutoffFreq);
            list.Add(NumTaps);
            list.Add(WindowType);

			return list;
		}

		/// <summary>
		/// The counter function for GetParameters.  The object given will be the same type of
		/// object as originally returned by GetParameters, but the list itself can have been 
		/// altered by the higher levels.
		/// 
		/// No return, if the value given is the wrong type, it is a programming error and 
		/// should be identifed by the InvalidCastException.
		/// </summary>
		/// <param name="inTopObj"></param>
		public override void SetParameters(object inTopObj)
		{
            base.SetParameters(inTopObj);

			// Anything that is not an ObjectList becomes null here, and the first indexed read
			// then throws.
			ObjectList list = inTopObj as ObjectList;

            int iListIdx = 0;
            NTapFilterType = (ENTapFilterType)list[iListIdx++];
            CutoffFreq = (double)list[iListIdx++];
            LowCutoffFreq = (double)list[iListIdx++];
            HighCutoffFreq = (double)list[iListIdx++];
            // Goes through the NumTaps setter, so a stored even or too-small count is corrected on
            // load.
            NumTaps = (int)list[iListIdx++];
            WindowType = (EFilterWindowType)list[iListIdx++];
		}

		/// <summary>
		/// Displays the UI for adjusting params for this block using the given panel.
		/// </summary>
		/// <param name="inHost">The Host where the GUI can be displayed.</param>
		public override void DisplayParametersUI(Base.IParameterizedBlockUIHost inHost)
		{
            mInHost = inHost;

            // The controls are built once, on the first display, and reused on later calls.
            if (uiTopControl == null)
            {
                InitializeComponent();
            }

            mInHost.HostPanel.Controls.Clear();
            mInHost.HostPanel.Controls.Add(uiTopControl);
            uiTopControl.Dock = DockStyle.Fill;

            cuttoffFreqTextBox.Text = CutoffFreq.ToString();
            highCutoffTextBox.Text = HighCutoffFreq.ToString();
            lowCutoffTextBox.Text = LowCutoffFreq.ToString();
            numTapsTextBox.Text = NumTaps.ToString();

		    // Binding the enum names in declaration order makes each combo index equal to the enum
		    // value, which the SelectionChangeCommitted handlers rely on.
		    filterTypeComboBox.DataSource = Enum.GetNames(typeof (ENTapFilterType));
            windowTypeComboBox.DataSource = Enum.GetNames(typeof(EFilterWindowType));

            cuttoffFreqTextBox.Validated += new EventHandler(cuttoffFreqTextBox_Validated);
            highCutoffTextBox.Validated += new EventHandler(highCutoffTextBox_Validated);
            lowCutoffTextBox.Validated += new EventHandler(lowCutoffTextBox_Validated);
            numTapsTextBox.Validated += new EventHandler(numTapsTextBox_Validated);

		    filterTypeComboBox.SelectedItem = NTapFilterType.ToString();
            filterTypeComboBox.SelectionChangeCommitted += new EventHandler(filterTypeComboBox_SelectionChangeCommitted);

            windowTypeComboBox.SelectedItem = WindowType.ToString();
            windowTypeComboBox.SelectionChangeCommitted += new EventHandler(windowTypeComboBox_SelectionChangeCommitted);

		}

        private void numTapsTextBox_Validated(object sender, EventArgs e)
        {
            try
            {
                // Parses with the current culture. On failure, a dialog is shown and NumTaps keeps
                // its old value; a parsed value is then corrected by the setter.
                int numTaps = Int32.Parse(numTapsTextBox.Text);
                NumTaps = numTaps;
                mInHost.SetDirty();
            }
            catch (Exception ex)
            {
                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.Error, Base.EDUMOptions.DLG,
                                                     "Error: " + ex.Message +
                                                     "\n\nYou must correct this error before moving on",
                                                     "Data error in NumTaps parameter");
            }
        }

        private void lowCutoffTextBox_Validated(object sender, EventArgs e)
        {
            try
            {
                // Same pattern as the NumTaps handler: a parse failure leaves LowCutoffFreq
                // unchanged and the host is not marked dirty.
                double val = Double.Parse(lowCutoffTextBox.Text);
                LowCutoffFreq = val;
                mInHost.SetDirty();
            }
            catch (Exception ex)
            {
                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.Error, Base.EDUMOptions.DLG,
                                                     "Error: " + ex.Message +
                                                     "\n\nYou must correct this error before moving on",
                                                     "Data error in Low Cutoff parameter");
            }
        }

        private void highCutoffTextBox_Validated(object sender, EventArgs e)
        {
            try
            {
                double val = Double.Parse(highCutoffTextBox.Text);
                HighCutoffFreq = val;
                mInHost.SetDirty();
            }
            catch (Exception ex)
            {
                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.Error, Base.EDUMOptions.DLG,
                                                     "Error: " + ex.Message +
                                                     "\n\nYou must correct this error before moving on",
                                                     "Data error in High Cutoff parameter");
            }
        }

        private void cuttoffFreqTextBox_Validated(object sender, EventArgs e)
        {
            try
            {
                double val = Double.Parse(cuttoffFreqTextBox.Text);
                CutoffFreq = val;
                mInHost.SetDirty();
            }
            catch (Exception ex)
            {
                Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.Error, Base.EDUMOptions.DLG,
                                                     "Error: " + ex.Message +
                                                     "\n\nYou must correct this error before moving on",
                                                     "Data error in Cutoff parameter");
            }
        }


        private void windowTypeComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The cast by index is valid only because the combo's data source is the enum names in
            // declaration order.
            WindowType = (EFilterWindowType) windowTypeComboBox.SelectedIndex;
            mInHost.SetDirty();
        }

        private void filterTypeComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            NTapFilterType = (ENTapFilterType) filterTypeComboBox.SelectedIndex;
            mInHost.SetDirty();
        }

        /// <summary>
        /// Prepares the block for an observe session.  No real data flow should
        /// happen, but you can gather block information on all connections such as
        /// sample rates, the order that the channels will come down the line
        /// and such.
        /// </summary>
		public override void PrepForRun()
		{
			base.PrepForRun();
		}

        /// <summary>
        /// First call for starting run time operations.
        /// </summary>
		public override void StartDF()
		{
            base.StartDF();

            // The controller's rate is the fallback. It is used when every mapped channel is a
            // pass-through.
            double fs = DFController.Get().SampleRate;

            //Get sample rate of data to be filtered from link
            foreach (ChannelPair cp in ChannelMapping)
            {
                ChannelBase origChannel =
                    InStream.OutputBlock.InternalChannelList[cp.mOutChanName];

                // The first channel that is not a pass-through decides fs, using the per-channel
                // rate of the input channel it originates from. Later channels are not checked,
                // because of the break.
                if (origChannel.Creator != EChannelCreator.ePassThrough)
                {
                    fs =
                        (InStream.InputBlock.InternalChannelList[0, origChannel.OwnerCDPs[0]].OriginChannel as
                         InputBlockChannel).PerChannelSampleRate;
                    break;
                }
                
            }

            // The kernel is built from the property values at this moment, so edits made after
            // StartDF take effect only on the next StartDF.
            double[] cutoffFreqDouble = SetupCoefficients(NTapFilterType, NumTaps, WindowType, fs, LowCutoffFreq,
                                                          HighCutoffFreq,
                                                          CutoffFreq, DumpFilterKernel);

            // Any block from an earlier run is freed before it is reallocated, so repeated StartDF
            // calls do not keep old native memory.
            if (mCoefs != IntPtr.Zero)
            {
                AlignedFree(mCoefs);
            }

            mCoefs = AlignedMallocDouble(cutoffFreqDouble, cutoffFreqDouble.Length);

            // A zeroed array, so the scratch block starts out filled with zeros. It must hold
            // NumTaps floats, because ProcessBuffer writes that many into it.
            float[] testIn = new float[NumTaps];


            if (inDataSubsetPtr != IntPtr.Zero)
            {
                AlignedFree(inDataSubsetPtr);
            }

            inDataSubsetPtr = AlignedMallocFloat(testIn, NumTaps);

        }

        /// <summary>
        /// Last call for run time operations.
        /// </summary>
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
            // Asks for NumTaps samples of history, or only inT1 when the block starts earlier than
            // that. For example, inT1 = 200 with 1001 taps asks for 200.
            return SampleTime.Min(new SampleTime(NumTaps), inT1);
		}

        public override void FilterData(float[] rawData, SignalCache.CacheEntry ceDest)
        {
            lock (filterSync)
            {
                ProcessBuffer(rawData, ceDest);
            }
        }

        /// <summary>
        /// Needs StartDF to have allocated mCoefs and inDataSubsetPtr at the current mNumTaps.
        /// Callers go through FilterData to hold the lock.
        /// </summary>
        protected void ProcessBuffer(float[] rawData, SignalCache.CacheEntry filteredCe)
        {
            // Before NumTaps samples of the signal the full kernel cannot be applied: a block that
            // ends there is written as zeros.
            if (filteredCe.T2 <= mNumTaps)
            {
                for (int i = 0; i < filteredCe.Data.Length; i++)
                {
                    filteredCe.Data[i] = 0.0f;
                }
            }
            else
            {
                float[] inSensorData = rawData;

                float[] outData = filteredCe.Data;

                double netConvolutionValue = 0.0f;

                // rawData holds the history before the samples to be produced: NumTaps samples, or
                // all the signal has before a block that starts within its first NumTaps samples,
                // where the outputs without a full history stay zero. So output index = input
                // index - history. Example: N = 1001 and rawData.Length = 1501 with a history of
                // 1001 write outData[0..499].
                int history = inSensorData.Length - outData.Length;
                // Each output uses the N samples at indices sampleIdx - N through sampleIdx - 1.
                // Starting at N keeps the window inside rawData.
                for (int sampleIdx = mNumTaps; sampleIdx < inSensorData.Length; sampleIdx++)
                {
                    // Copies the window newest-first into the scratch block. The kernels built
                    // here are symmetric about their centre, so the order does not change the dot
                    // product.
                    AssignReverseOrder(inDataSubsetPtr, inSensorData, sampleIdx - mNumTaps, mNumTaps);

                    netConvolutionValue = FastVectorizedDotProduct(mCoefs, inDataSubsetPtr,
                                                                       mNumTaps, m_bSSESupport);

                    // The result is narrowed from the float dot product back to float storage.
                    outData[sampleIdx - history] = (float) netConvolutionValue;
				} // for
			} // else
		} // ProcessBuffer


        public static double[] SetupCoefficients(ENTapFilterType filterType, int numTaps, EFilterWindowType windowType, double fs, double lowCutoff, double hiCutoff, double cutoff, bool dumpKernel)
        {
          // The switch fills h through the wsfir helpers, which write into the array passed in.
          double[] h = new double[numTaps];
          switch (filterType) {
            case ENTapFilterType.eLowPass:
              // Frequencies are normalized to cycles per sample. For example, a cutoff of 50 at fs
              // = 1000 gives fc = 0.05.
              wsfirLP(ref h, numTaps, windowType, cutoff / fs);
              break;
            case ENTapFilterType.eHighPass:
              FilterNTap1.wsfirHP(ref h, numTaps, windowType, cutoff / fs);
              break;
            case ENTapFilterType.eBandPass:
              FilterNTap1.wsfirBP(ref h, numTaps, windowType, lowCutoff / fs, hiCutoff / fs);
              break;
            case ENTapFilterType.eBandStop:
              FilterNTap1.wsfirBS(ref h, numTaps, windowType, lowCutoff / fs, hiCutoff / fs);
              break;
          }
          // Builds a text form of the kernel, each coefficient separated by a comma, as A_<cutoff>
          // = [h0, h1, ...];.
          if (dumpKernel) {
            System.Text.StringBuilder sbKernel = new System.Text.StringBuilder("A_" + cutoff.ToString() + " = [");
            for (int ii = 0; ii < numTaps - 1; ii++) {
              sbKernel.Append(h[ii].ToString() + ", ");
            }
            sbKernel.Append(h[numTaps - 1].ToString() + "];");
          }
          return h;
        }

        /// <summary>
        /// Multiplies the sinc by the window, then divides by the sum, so the taps add to 1 and the
        /// gain at DC is 1.
        /// </summary>
        private static void wsfirLP(ref double[] h, int N, EFilterWindowType WINDOW, double fc)
        {
            double[] w = new double[N];
            double[] sinc = new double[N];

            genSinc(ref sinc, N, fc);
            switch (WINDOW)
            {
                case EFilterWindowType.eBLACKMAN:
                    wBlackman(w, N);
                    break;
                case EFilterWindowType.eHANNING:
                    wHanning(w, N);
                    break;
                case EFilterWindowType.eHAMMING:
                    wHamming(w, N);
                    break;
                case EFilterWindowType.eNONE:
                    wNone(w, N);
                    break;
            }
            double hSum = 0;
            for (int i = 0; i < N; i++)
            {
                h[i] = sinc[i] * w[i];
                hSum += h[i];
            }
            for (int i = 0; i < N; i++)
            {
                h[i] /= hSum;
            }
        }

        /// <summary>
        /// Spectral inversion: negating the low-pass taps and adding 1 at the centre tap gives
        /// delta minus low-pass, which passes what the low-pass rejected. The taps then sum to 0.
        /// </summary>
        private static void wsfirHP(ref double[] h, int N, EFilterWindowType WINDOW, double fc)
        {
            wsfirLP(ref h, N, WINDOW, fc);

            for (int i = 0; i < N; i++)
            {
                h[i] = h[i] * -1;
            }
            // (N - 1) / 2 is the exact centre only when N is odd, which the NumTaps setter
            // guarantees.
            h[(N - 1) / 2] = h[(N - 1) / 2] + 1;
        }

        /// <summary>
        /// Band stop adds a low-pass at fc1 to a high-pass at fc2. This passes frequencies below
        /// fc1 and above fc2.
        /// </summary>
        private static void wsfirBS(ref double[] h, int N, EFilterWindowType WINDOW, double fc1, double fc2)
        {
            double[] lpf = new double[N];
            double[] hpf = new double[N];

            wsfirLP(ref lpf, N, WINDOW, fc1);
            wsfirHP(ref hpf, N, WINDOW, fc2);

            for (int i = 0; i < N; i++)
            {
                h[i] = lpf[i] + hpf[i];
            }
        }

        /// <summary>
        /// Inverts the band-stop kernel in the same way as wsfirHP, leaving the band between fc1
        /// and fc2.
        /// </summary>
        private static void wsfirBP(ref double[] h, int N, EFilterWindowType WINDOW, double fc1, double fc2)
        {
            wsfirBS(ref h, N, WINDOW, fc1, fc2);
            for (int i = 0; i < N; i++)
            {
                h[i] = h[i] * -1;
            }
            h[(N - 1) / 2] = h[(N - 1) / 2] + 1;
        }

        /// <summary>
        /// Ideal low-pass impulse response sin(2*pi*fc*x)/(pi*x), centred on M / 2.
        /// </summary>
        private static void genSinc(ref double[] sinc, int N, double fc)
        {
            int i;
            double M = N - 1;
            for (i = 0; i < N; i++)
            {
                // At the centre, x is 0 and the formula would divide by zero, so its limit 2*fc is
                // used instead. With fc = 0.05 the centre tap is 0.1. An exact match needs odd N.
                if (i == (M / 2))
                {
                    sinc[i] = 2 * fc;
                }
                else
                {
                    double x = (i - M / 2);
                    double f = Math.Sin(2 * Math.PI * fc * x) / (Math.PI * x);
                    sinc[i] = f;
                }
            }
        }

        private static void wBlackman(double[] w, int N)
        {
            int i;
            double M = N - 1;
            for (i = 0; i < N; i++)
            {
                // Blackman window over 0..M: 0 at both ends and 1 in the middle.
                w[i] = 0.42 - 0.5 * Math.Cos(2 * Math.PI * i / M) + 0.08 * Math.Cos(4 * Math.PI * i / M);
            }
        }

        private static void wHanning(double[] w, int N)
        {

            int i;
            double M = N - 1;
            for (i = 0; i < N; i++)
            {
                // Hann window, from 0 at the ends to 1 at the centre.
                w[i] = 0.5 * (1 - Math.Cos(2 * Math.PI * i / M));
            }
        }

        private static void wHamming(double[] w, int N)
        {

            int i;
            double M = N - 1;
            for (i = 0; i < N; i++)
            {
                // Hamming window: 0.08 at the ends and 1 at the centre.
                w[i] = 0.54 - 0.46 * Math.Cos(2 * Math.PI * i / M);
            }
        }

        private static void wNone(double[] w, int N)
        {
            int i;
            for (i = 0; i < N; i++)
            {
                // Rectangular window, which leaves the sinc truncated but otherwise unchanged.
                w[i] = 1;
            }
        }

        #endregion

        #region Protected Data

        #endregion

        #region Protected Methods

        /// <summary>
        /// Frees up memory.
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
        {
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        #endregion

        #region Component Designer generated code
        private IContainer components;
        private GroupBox uiTopControl;
        private TextBox cuttoffFreqTextBox;
        private TextBox textBox1;
        private Label label1;
        private Label label3;
        private TextBox highCutoffTextBox;
        private Label label2;
        private TextBox lowCutoffTextBox;
        private ComboBox filterTypeComboBox;
        private Label label4;
        private Label label7;
        private ComboBox windowTypeComboBox;
        private Label label6;
        private TextBox numTapsTextBox;

        /// <summary>
		/// Initializes the component
		/// </summary>
		private void InitializeComponent() {
            this.uiTopControl = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.windowTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.numTapsTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.filterTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.highCutoffTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lowCutoffTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cuttoffFreqTextBox = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.uiTopControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // uiTopControl
            // 
            this.uiTopControl.Controls.Add(this.label7);
            this.uiTopControl.Controls.Add(this.windowTypeComboBox);
            this.uiTopControl.Controls.Add(this.label6);
            this.uiTopControl.Controls.Add(this.numTapsTextBox);
            this.uiTopControl.Controls.Add(this.label4);
            this.uiTopControl.Controls.Add(this.filterTypeComboBox);
            this.uiTopControl.Controls.Add(this.label3);
            this.uiTopControl.Controls.Add(this.highCutoffTextBox);
            this.uiTopControl.Controls.Add(this.label2);
            this.uiTopControl.Controls.Add(this.lowCutoffTextBox);
            this.uiTopControl.Controls.Add(this.label1);
            this.uiTopControl.Controls.Add(this.cuttoffFreqTextBox);
            this.uiTopControl.Controls.Add(this.textBox1);
            this.uiTopControl.Location = new System.Drawing.Point(19, 3);
            this.uiTopControl.Name = "uiTopControl";
            this.uiTopControl.Size = new System.Drawing.Size(314, 282);
            this.uiTopControl.TabIndex = 2;
            this.uiTopControl.TabStop = false;
            this.uiTopControl.Text = "Sliding RMS filter";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 213);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(88, 17);
            this.label7.TabIndex = 14;
            this.label7.Text = "Window type";
            // 
            // windowTypeComboBox
            // 
            this.windowTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.windowTypeComboBox.FormattingEnabled = true;
            this.windowTypeComboBox.Location = new System.Drawing.Point(190, 210);
            this.windowTypeComboBox.Name = "windowTypeComboBox";
            this.windowTypeComboBox.Size = new System.Drawing.Size(107, 24);
            this.windowTypeComboBox.TabIndex = 13;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 187);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(105, 17);
            this.label6.TabIndex = 12;
            this.label6.Text = "Number of taps";
            // 
            // numTapsTextBox
            // 
            this.numTapsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.numTapsTextBox.Location = new System.Drawing.Point(190, 182);
            this.numTapsTextBox.Name = "numTapsTextBox";
            this.numTapsTextBox.Size = new System.Drawing.Size(107, 22);
            this.numTapsTextBox.TabIndex = 11;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 71);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 17);
            this.label4.TabIndex = 8;
            this.label4.Text = "Filter type";
            // 
            // filterTypeComboBox
            // 
            this.filterTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.filterTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.filterTypeComboBox.FormattingEnabled = true;
            this.filterTypeComboBox.Location = new System.Drawing.Point(98, 68);
            this.filterTypeComboBox.Name = "filterTypeComboBox";
            this.filterTypeComboBox.Size = new System.Drawing.Size(199, 24);
            this.filterTypeComboBox.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 159);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(149, 17);
            this.label3.TabIndex = 6;
            this.label3.Text = "High Cutoff Frequency";
            // 
            // highCutoffTextBox
            // 
            this.highCutoffTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.highCutoffTextBox.Location = new System.Drawing.Point(190, 154);
            this.highCutoffTextBox.Name = "highCutoffTextBox";
            this.highCutoffTextBox.Size = new System.Drawing.Size(107, 22);
            this.highCutoffTextBox.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 131);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(145, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Low Cutoff Frequency";
            // 
            // lowCutoffTextBox
            // 
            this.lowCutoffTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lowCutoffTextBox.Location = new System.Drawing.Point(190, 126);
            this.lowCutoffTextBox.Name = "lowCutoffTextBox";
            this.lowCutoffTextBox.Size = new System.Drawing.Size(107, 22);
            this.lowCutoffTextBox.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 101);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(116, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "Cutoff Frequency";
            // 
            // cuttoffFreqTextBox
            // 
            this.cuttoffFreqTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cuttoffFreqTextBox.Location = new System.Drawing.Point(190, 98);
            this.cuttoffFreqTextBox.Name = "cuttoffFreqTextBox";
            this.cuttoffFreqTextBox.Size = new System.Drawing.Size(107, 22);
            this.cuttoffFreqTextBox.TabIndex = 1;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(6, 21);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(302, 41);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "Parameterized filter can be used as low pass, band pass, etc";
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // FilterNTap1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.uiTopControl);
            this.uiTopControl.ResumeLayout(false);
            this.uiTopControl.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        // NativeEW4Support.dll's kernel helpers, in managed code. The native blocks hold floats:
        // AlignedMallocDouble stores the double kernel as floats for the float dot product.
        public static void TestMMXFeatures(out bool pbMMX, out bool pbSSE) { pbMMX = false; pbSSE = false; }

        /// <summary>
        /// Plain scalar sum of a[i]*b[i] over dataLength floats. Both pointers must hold at least
        /// that many floats.
        /// </summary>
        public static unsafe float FastVectorizedDotProduct(IntPtr pfData1, IntPtr pfData2, int dataLength, bool bUseSSE)
        {
            float* a = (float*)pfData1, b = (float*)pfData2;
            float sum = 0;
            for (int i = 0; i < dataLength; i++)
                sum += a[i] * b[i];
            return sum;
        }

        public static unsafe IntPtr AlignedMallocDouble(double[] pfData, int dataLength)
        {
            // Math.Max(1, ...) keeps the allocation non-empty when the length is 0. The caller
            // owns the block and releases it with AlignedFree.
            IntPtr block = Marshal.AllocHGlobal(Math.Max(1, dataLength) * sizeof(float));
            for (int i = 0; i < dataLength; i++)
                ((float*)block)[i] = (float)pfData[i];
            return block;
        }

        public static IntPtr AlignedMallocFloat(float[] pfData, int dataLength)
        {
            IntPtr block = Marshal.AllocHGlobal(Math.Max(1, dataLength) * sizeof(float));
            // Copies dataLength floats from the array into the new block.
            Marshal.Copy(pfData, 0, block, dataLength);
            return block;
        }

        public static unsafe void AssignReverseOrder(IntPtr pfTarget, float[] pfData, int startIdx, int length)
        {
            for (int i = 0; i < length; i++)
                ((float*)pfTarget)[i] = pfData[startIdx + length - 1 - i];
        }

        public static void AlignedFree(IntPtr pfData)
        {
            Marshal.FreeHGlobal(pfData);
        }

        /// <summary>
        /// Native kernel of NumTaps floats, set in StartDF; IntPtr.Zero until the first run.
        /// </summary>
        private IntPtr mCoefs = IntPtr.Zero;
        /// <summary>
        /// Native scratch window of NumTaps floats, overwritten for each output sample in
        /// ProcessBuffer.
        /// </summary>
        private IntPtr inDataSubsetPtr = IntPtr.Zero;
        private bool m_bSSESupport;

    }
}

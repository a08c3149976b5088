using System;
using System.Runtime.CompilerServices;
using Base;
using DF.HPFInterface;
using DF.Properties;
using Utilities;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Diagnostics;

namespace DF
{
	/// <summary>
	/// A simulated analog input. At start it computes every configured channel's whole waveform
	/// into dataCache. It then hands out slices of that cache every 100 ms, or all of it at once
	/// when not streaming.
	/// </summary>
	public class SynthesizedDataSourceSS : AnalogInputSubsystemBase, ITimeProvider
	{
		private bool                            mStreamData;
		private InputSubsystemBase              mMasterTimeSubsystem;
		private float                           mVmin;
		private float                           mVmax = 1.0f;
		private SampleTime                      mT1 = SampleTime.MinusOne;
        private SampleTime                      mT2 = SampleTime.MinusOne;

        public object synthSync = new object();

		private bool							mUseDFTime	= true;
		private SyntheticWaveformDescriptor		mSWD;

		private IParameterizedBlockUIHost       mInHost;
		private SynthesizedSubsystemParamsUI    mSynthUI;

		private SampleTime                      mLastOutputTime = SampleTime.Zero;

		private System.Timers.Timer             mTimer;

        float[,]                                dataCache;

		Logger logger = new Logger("SynthesizedDataSourceSS");

		public SynthesizedDataSourceSS(DFBlockBase inOwnerBlock)
			: base(EDFChannelDataType.eTimeSeries, inOwnerBlock)
		{
			#region synthesized ss state
			SubsystemType = EInputSubsystemType.eSynthesizedData;
			NumAvailableChannels = 32;
			InputChannelType = EDFInputChannelType.SingleEnded;
			mSynthUI = new SynthesizedSubsystemParamsUI();
			this.Icon = Resources.SSSynthIcon;
			// Channels whose sensor brings no descriptor of its own use this default sine.
			SWD = new SyntheticWaveformDescriptor("Default sine");
			#region initialize default swd as sine
			WaveformSegment seg1 = SWD.MakeRemainingSegment();
			seg1.WaveformType = ESynthesizedWaveformType.eSineWave;
			seg1.V1 = 1.0F;  // amp
			seg1.V2 = 0.0F;  // DC offset
			seg1.Theta = 0;  // phase
			seg1.Omega = 1;  // 1 Hz
			#endregion
			#endregion synthesized ss state
		}

		public bool StreamData
		{
			get { return mStreamData; }
			set { mStreamData = value; }
		}

		public InputSubsystemBase MasterTimeSubsystem
		{
			get { return mMasterTimeSubsystem; }
			set { mMasterTimeSubsystem = value; }
		}

		public bool UseDFTime
		{
			get { return mUseDFTime; }
			set { mUseDFTime = value; }
		}

		public float Vmin
		{
			get { return mVmin; }
			set { mVmin = value; }
		}

		public float Vmax
		{
			get { return mVmax; }
			set { mVmax = value; }
		}

		public SampleTime T1
		{
			get { return mT1; }
			set { mT1 = value; }
		}

		public SampleTime T2
		{
			get { return mT2; }
			set { mT2 = value; }
		}

		public SyntheticWaveformDescriptor SWD
		{
            get { return mSWD; }
            set { mSWD = value; }
		}

		/// <summary>
		/// Unsupported types are ignored without error. Since only single-ended is supported,
		/// setting Differential leaves the type unchanged.
		/// </summary>
		public override EDFInputChannelType InputChannelType
		{
			get { return mInputChannelType; }
			set
			{
				if ((value == EDFInputChannelType.Differential && SupportsDifferential)
					|| (value == EDFInputChannelType.SingleEnded && SupportsSingleEnded))
					mInputChannelType = value;
			}
		}

		public override bool SupportsSingleEnded
		{
			get { return true; }
		}

		public override bool SupportsDifferential
		{
			get { return false; }
		}

		public override void OneTimeInitSS()
		{
			base.OneTimeInitSS();
			Name		= "Synthesized Samples";
			Description = "Stream synthesized, periodic waveforms such as Sine, sawtooth, etc.";
		}

		public override ObjectList GetParameters()
		{
			ObjectList returnValue = base.GetParameters();

			returnValue.Add(mSynthUI.WaveformType);			// kind of waveform
			returnValue.Add(mSynthUI.Volts);				// amplitude
			returnValue.Add(mSynthUI.Offset);				// offset
			returnValue.Add(mSynthUI.Frequency);			// frequency
			returnValue.Add(mSynthUI.StreamData);			// how it's going to get its data
			
			return returnValue;
		}

		/// <summary>
		/// The casts are unchecked: the list must hold waveform type, volts, offset, an int
		/// frequency and the stream flag, in that order.
		/// </summary>
		public override void SetParameters(object inTopObj)
		{
			ObjectList ol = inTopObj as ObjectList;
			int curIndex = 0;

			if (ol.Count == 0) // no ss data exists in the project
				return;

			mSynthUI.WaveformType	= (ESynthesizedWaveformType)ol[curIndex++];
			mSynthUI.Volts			= (float)ol[curIndex++];
			mSynthUI.Offset			= (float)ol[curIndex++];
			mSynthUI.Frequency		= (int)ol[curIndex++];
			mSynthUI.StreamData		= (bool)ol[curIndex++];
		}

		public override void UpdateUIFromParameters()
		{
			mSynthUI.LoadUI();
		}


		/// <summary>
		/// Each display adds another Click handler, so every call must be paired with
		/// DoneDisplayParameters or Apply will run more than once.
		/// </summary>
		public override void DisplayParametersUI(IParameterizedBlockUIHost inHost)
		{
			mInHost = inHost;

			mInHost.HostPanel.Controls.Clear();
			mInHost.HostPanel.Controls.Add(mSynthUI);
			mSynthUI.Dock = DockStyle.Fill;
			
			UpdateUIFromParameters();

			mSynthUI.ApplyButton.Click += new EventHandler(ApplyButton_Click);
		}

		private void ApplyButton_Click(object sender, EventArgs e)
		{
			// Invalid fields leave SWD and the dirty state untouched.
			if (!mSynthUI.ProcessDataFields())
				return;

			MakeSWDFromParams();

			mInHost.SetDirty();
		}

		/// <summary>
		/// Replaces SWD with a single segment built from the UI values, always with phase 0.
		/// </summary>
		private void MakeSWDFromParams()
		{
			SWD = new SyntheticWaveformDescriptor(mSynthUI.WaveformType.ToString());
			WaveformSegment seg1 = SWD.MakeRemainingSegment();
			seg1.WaveformType = mSynthUI.WaveformType;
			seg1.V1 = mSynthUI.Volts;  // from whatever UI gave me
			seg1.V2 = mSynthUI.Offset;  // from whatever UI gave me
			seg1.Theta = 0;  // phase
			seg1.Omega = mSynthUI.Frequency; 
		}

		public override void DoneDisplayParameters()
		{
			mSynthUI.ApplyButton.Click -= new EventHandler(ApplyButton_Click);
		}

		public override bool CanDisplayParameters()
		{
			return true;
		}

		public override void ConfigChannelsAndCDS()
		{
			base.ConfigChannelsAndCDS();

			for (int i = 0; i < NumAvailableChannels; i++)
			{
				SynthesizedCDS theCDS = new SynthesizedCDS(OwnerBlock);
				theCDS.OwnerSS = this;
				theCDS.Name = "Synth" + i.ToString() + ".CDS";
				theCDS.MaxY = Vmax;
				theCDS.MinY = Vmin;
				theCDS.MinMaxCalculationType = EMinMaxCalculation.eFromHardware;

                OwnerBlock.InternalCDSList.Add(theCDS);

                AnalogInputBlockChannel theChannel = new AnalogInputBlockChannel(this);            
                theChannel.Description = "Synthethesized" + i.ToString();
                theChannel.Creator = EChannelCreator.eSourceChan;
                theChannel.Enabled = true;
                theChannel.Configured = true;
                theChannel.ExternalGain = 1.0;
                theChannel.ExternalOffset = 0.0;
                theChannel.FlowType = EChannelFlowType.eContinuous;
                theChannel.HardwareChannel = i;
                theChannel.InternalGain = 1.0;
                theChannel.InternalOffset = 0.0;
                theChannel.LocalChannelDataSource = theCDS;
                theChannel.Name = "Synth" + i.ToString();                
                // The number is the channel's position in the owner block's list, so it depends on
                // insertion order.
                theChannel.Number = OwnerBlock.InternalChannelList.Count;
                theChannel.SourceChannel = null;
                theChannel.Type = EDFChannelDataType.eTimeSeries;
                theChannel.RangeMin = Vmin;
                theChannel.RangeMax = Vmax;                
                theChannel.PerChannelSampleRate = -1.0;                
                theChannel.RequestedPerChannelSampleRate = -1.0;
                // A source channel is its own origin.
                theChannel.OriginChannel = theChannel;
                
                OwnerBlock.InternalChannelList.Add(theChannel);
            }
		}

		public override void AllocResources()
		{
			base.AllocResources();

			// Whether to stream is a parameter kept with the UI fields, like the waveform below.
			StreamData = mSynthUI.StreamData;
			if (StreamData)
			{
				// The 100 ms interval matches the 0.1 s of samples that each tick adds to
				// CurrentTime.
				mTimer = new System.Timers.Timer(100);
				mTimer.Elapsed += new ElapsedEventHandler(mTimer_Elapsed);
			}

			// SWD is rebuilt from the UI fields on every allocation, replacing any descriptor
			// assigned directly.
			MakeSWDFromParams();

			// identify max samp rate for any channel for the SS
			PerChannelSampleRate = 0;

            // Every configured channel is forced to the highest requested rate. With requests of
            // 1000 and 2000, both run at 2000.
            foreach (InputBlockChannel inChan in MyConfiguredChannels())
			{
				PerChannelSampleRate = Math.Max(inChan.RequestedPerChannelSampleRate, PerChannelSampleRate);
			}

			foreach (InputBlockChannel inChan in MyConfiguredChannels())
			{
				inChan.PerChannelSampleRate = PerChannelSampleRate;
			}
		}

		public override DFChannelList AllocChannels(int inCount, int inStartingChannel, SensorBase forSensor)
		{
			// Only synthesized-waveform sensors can take channels here.
			if (!(forSensor is SensorSynthesizedWaveform))
				throw new Exception("Sensors cannot be manually added to the synthesized input subsystem.");

			return base.AllocChannels(inCount, inStartingChannel, forSensor);
		}

		private void MakeDataCache()
		{
			int howManyConfiguredChannels = 0;
			foreach (InputBlockChannel inChan in MyConfiguredChannels())
			{
				++howManyConfiguredChannels;
			}

            // Samples per channel = play duration × rate. For example, 10 s at 2000 gives 20000.
            // Rows follow MyConfiguredChannels order, which is the order SynthesizedBufferDone
            // emits them.
            long howManySamples = (long)(DFController.Get().RequestPlayDuration * PerChannelSampleRate);
			
			dataCache = new float[howManyConfiguredChannels, howManySamples];

            int curChanIdx = 0;
            foreach (InputBlockChannel inChan in MyConfiguredChannels())
            {
                SensorBase theSensor = inChan.OwnerCDPs[0].Sensor;

                // note default, typically sine, utlimately might not be used, since
                // the individual sensor may specify its own swd (one added in the grid has none).
                if (theSensor is SensorSynthesizedWaveform && ((SensorSynthesizedWaveform)theSensor).SWD != null)
                    MakeSingleChannelCache(curChanIdx, ((SensorSynthesizedWaveform)theSensor).SWD);
                else
                    MakeSingleChannelCache(curChanIdx, SWD);

                curChanIdx++;
            }
        }

        void MakeSingleChannelCache(int chanIdx, SyntheticWaveformDescriptor swd)
        {
            if (UseDFTime)
            {
                // Position i / upperBound runs from 0 to exactly 1. With 20000 samples the last
                // index is 19999 and gets 1.0. A Rasterize result of 0 maps to Vmin and 1 maps to
                // Vmax.
                float totalCount = dataCache.GetUpperBound(1);

                for (int i = 0; i <= dataCache.GetUpperBound(1); i++)
                {
                    dataCache[chanIdx, i] = ((Vmax - Vmin) * (swd.Rasterize(i / totalCount))) + Vmin;
                }
            }
            else
            {
                float startSample	= (long)(T1 * PerChannelSampleRate);
                float endSample	= (long)(T2 * PerChannelSampleRate);

                for(int s = (int)startSample; s <= endSample && s <= dataCache.GetUpperBound(1); s++)
                {
                    dataCache[chanIdx, s] = ((Vmax - Vmin) * (swd.Rasterize(s / endSample))) + Vmin;
                }
            }
        }

		public override void StartSS()
		{
			int howManyConfiguredChannels = 0;
            foreach (InputBlockChannel inChan in MyConfiguredChannels())
			{
				++howManyConfiguredChannels;
			}

			// With no configured channels the base subsystem is never started.
			if (howManyConfiguredChannels == 0)
				return;

			// The cache must exist before base.StartSS, since buffer output reads it.
			MakeDataCache();

            base.StartSS();	   // actual HW start is this, which sets up oneBufferDone.

			// Both times start at zero, so the first slice begins at cache index 0.
			mLastOutputTime = SampleTime.Zero;
            CurrentTime = SampleTime.Zero;			
			
			// strictly for by third-party satellite clients who don't have their own time
			// and for running standalone without a master.
            if (null == MasterTimeSubsystem)
                DFController.Get().FirstAvailableDateTime = new TimeImagerInfo(PerChannelSampleRate, DateTime.Now);			
			
			if (StreamData)
			{	// streamed: fires way out to DFController HW evt handler, which tests IsPaused, etc.
				mTimer.Start();
			}
			else
			{	// FULL DATA CACHE - NO STREAMING
				// critical to set CurrentTime since synthed data does not have a MSS.
				// (cant use minus one, which indicates an unset value)
                CurrentTime = DFController.Get().LastAvailableTime;

                DFController.Get().RaiseTimeAdvancedStarting(this, DFController.Get().LastAvailableTime);

				SynthesizedBufferDone();

				Thread.Sleep(500);
			}
		}

		public override void StopSS()
		{
			// The timer exists only when streaming.
			base.StopSS();
			if (null != mTimer)
				mTimer.Stop();
		}

		/// <summary>
		/// Runs on the timer's thread-pool thread when streaming, and on the starting thread
		/// otherwise.
		/// </summary>
		private void SynthesizedBufferDone()
		{
			// A paused tick still advanced CurrentTime but leaves mLastOutputTime alone, so the
			// next unpaused tick emits the whole backlog.
			if (DFController.Get().IsPaused)
				return;
            
            // public interface is running on different thread and will take a context switch
            // debug journal Jul 19, 2018.
            lock(synthSync)
            {
                int howManySensors = dataCache.GetUpperBound(0) + 1;
                // Times are in samples at the pipeline's rate, cache indexes at the source's: at
                // 1000 per second in a 2000 Hz pipeline, a time of 200 emits samples 0 to 99.
                int idxStart = (int)mLastOutputTime;
                int idxEnd = (int)(CurrentTime * (PerChannelSampleRate / DFController.Get().SampleRate));

                // Once the cache end is reached, no samples remain and nothing more is emitted.
                idxEnd = Math.Min(idxEnd, dataCache.GetUpperBound(1) + 1);
                int howManySamples = idxEnd - idxStart;

                Trace.WriteLine("Synth ss outputting from " + idxStart + " to " + idxEnd);

                if (howManySamples <= 0)
                {
                    // The end check below is not reached from here, so a streamed run whose
                    // cache is used up ends here once its time is up.
                    if (CurrentTime > DFController.Get().LastAvailableTime)
                        DFController.Get().StopDF();
                    return;
                }

                float[][] data = new float[howManySensors][];

                for(int s=0;s<howManySensors;s++)
                {
                    data[s] = new float[howManySamples];

                    for(int i = idxStart, cntr = 0; i<idxEnd; ++i, cntr++)
                        data[s][cntr] =  dataCache[s, i];

                }

                HandleInputBufferDone(data);

                // note there is no hardware, so there is no interrupt to drive
                // time forward, so the Timebar graphics will not have its hand
                // driven hand incremented.
                // The next slice starts where this one ended: the timer may have moved the time
                // on while this slice was handed out.
                mLastOutputTime = new SampleTime(idxEnd);

                if (null == this.MasterTimeSubsystem)
                    DFController.Get().RaiseTimeAdvancedRunning(
                        this,
                        CurrentTime);  //so that slider gets updated

            }
            
            // Checked outside the lock. Without streaming, CurrentTime equals LastAvailableTime,
            // so this does not stop acquisition.
            if (CurrentTime > DFController.Get().LastAvailableTime)
				DFController.Get().StopDF();
		}

		void mTimer_Elapsed(object sender, ElapsedEventArgs e)
		{	// NOTE: auto fires Synth DoBuffer which does polling sampling
			// Each tick adds 0.1 s at the pipeline's rate, for example 200 at 2000 per second; a
			// source timed by another subsystem takes that one's time, which also ends the run.
			CurrentTime = (MasterTimeSubsystem != null) ? MasterTimeSubsystem.CurrentTime
				: CurrentTime + new SampleTime(0.1 * DFController.Get().SampleRate);
			SynthesizedBufferDone();
		}

		protected override void FlushStaleBuffers()
		{   // do nothing - acquisition is slaved to HW or sim trigger
		}


		public void TimeProviderName()
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}

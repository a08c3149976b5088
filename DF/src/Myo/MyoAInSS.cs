using System;
using System.Linq;
using Base;
using MyoApi;

using Debug = System.Diagnostics.Debug;
using System.Threading;
using Utilities;
using MathNet.SignalProcessing.Filter;
using System.IO;

namespace DF.Myo
{
    /// <summary>
    /// Constructing this exception already shows the message to the user, whether or not it is then
    /// thrown.
    /// </summary>
    public class MyoSSException : Exception
    {
        public MyoSSException(string message)
            : base(message)
        {
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, message);
        }
    }

    /// <summary>
    /// Acquires data from a Myomonitor system
    /// </summary>
    public class MyoAInSS : AnalogInputSubsystemBase, ITimeProvider, IStartTriggerProvider, IStopTriggerProvider
    {
        static private Logger logger = new Logger("MyoInputSS");

        private Thread mReadThread;
        /// <summary>
        /// Set by StopSS and polled by the read thread. The thread is not joined, so it ends after
        /// its current sleep.
        /// </summary>
        private bool mReadThreadExiting;
        /// <summary>
        /// Created in OpenSubsystem from the constructor, so it is set before any other member
        /// runs.
        /// </summary>
        private WL m_hwControl = null;
        /// <summary>
        /// Number of configured channels. It is also the interleave stride of the device buffer and
        /// the divisor for frame counts.
        /// </summary>
        private int mChannelCount;
        /// <summary>
        /// Zero-based hardware channel numbers in configuration order, handed to the device by
        /// Config.
        /// </summary>
        private short[] channelVector;
        /// <summary>
        /// Reset in PopulateRunInfo and set by the Setup*Trigger methods. They reach the device
        /// only through Config.
        /// </summary>
        private bool mStartTrigger = false;
        private bool mStopTrigger = false;

        public MyoAInSS(DFBlockBase inOwnerBlock)
            : base(EDFChannelDataType.eTimeSeries, inOwnerBlock)
        {
            SubsystemType = EInputSubsystemType.eHardwareAin;
            mDeviceName = "Myomonitor";

            OpenSubsystem();
        }

        /// <summary>
        /// Release all reservations/resources on this subsystem.
        /// </summary>
        public override void ReleaseResources()
        {
            base.ReleaseResources();

            HWControl.ReleaseResources();
        }

        /// <summary>
        /// Handle to low-level interface
        /// </summary>
        public WL HWControl
        {
            get { return m_hwControl; }
        }

        /// <summary>
        /// Set/Get the method for grouping the channels on this subsystem
        /// </summary>
        /// <remarks>Differential input is not supported on this subsystem.  This virtual property
        /// always gets/sets <c>EDFInputChannelType.SingleEnded</c>.</remarks>
        public override EDFInputChannelType InputChannelType
        {
            get
            {
                return mInputChannelType;
            }
            // The assigned value is ignored, so the mode can never leave SingleEnded.
            set
            {
                //Not supported.  Always use SingleEnded mode.
                mInputChannelType = EDFInputChannelType.SingleEnded;
            }
        }

        /// <summary>
        /// Return whether is supports single-ended input
        /// </summary>
        public override bool SupportsSingleEnded
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Return whether is supports differential input
        /// </summary>
        public override bool SupportsDifferential
        {
            get
            {
                return false;
            }
        }

        public override double MaximumSamplingRate
        {
            get
            {
                return 4000d;
            }
        }

        /// <summary>
        /// Open the driver for this subsystem.
        /// </summary>
        /// <remarks>Sets <see cref="DF.InputSubsystemBase.mNumAvailableChannels"/> 
        /// to 16 and initializes the low-level interface.</remarks>
        private void OpenSubsystem()
        {
            //There are 16 channels max on the myomonitor
            mNumAvailableChannels = 16;
            // Goes through the setter, which forces SingleEnded whatever is assigned.
            InputChannelType = EDFInputChannelType.SingleEnded;
            m_hwControl = new WL();
            m_hwControl.Init();
        }

        /// <summary>
        /// Configure the control engine based on the configuration of all the channels on this subsystem.
        /// </summary>
        private void SetupChannelList()
        {
            //Count the number of configured channels
            mChannelCount = 0;
            int maxchanidx = 0;
            // maxchanidx ends as the highest zero-based hardware channel among the configured
            // ones.
            foreach (InputBlockChannel chan in MyConfiguredChannels())
            {
                ++mChannelCount;
                maxchanidx = Math.Max(maxchanidx, chan.HardwareChannel - 1);
            }

            //allocate the array of channel numbers
            int samples_per_read = maxchanidx + 1;
            // Sized by the highest channel index, not by the count. With channels 2 and 5
            // configured the length is 5, and entries 1 and 4 fill the front.
            channelVector = new short[samples_per_read];
            int i = 0;

            //init the array of channel numbers
            foreach (InputBlockChannel chan in MyConfiguredChannels())
            {
                channelVector[i] = (short)(chan.HardwareChannel - 1);
                ++i;
            }

            // 64000 is shared by all channels: 16 channels cap each at 4000 Hz and 4 channels at
            // 16000 Hz, while a lower controller rate wins. The controller rate is then
            // overwritten so the controller and every channel agree.
            PerChannelSampleRate = Math.Min(DFController.Get().SampleRate, 64000 / Math.Max(mChannelCount, 1));
            DFController.Get().SampleRate = PerChannelSampleRate;

            foreach (InputBlockChannel chan in MyConfiguredChannels())
            {
                chan.PerChannelSampleRate = DFController.Get().SampleRate;
                chan.RequestedPerChannelSampleRate = DFController.Get().SampleRate;
            }
        }

        /// <summary>
        /// Initializes the subsystem to a default state based on hardware enumeration, driver probe, or any other method necessary.
        /// </summary>
        public override void OneTimeInitSS()
        {
            base.OneTimeInitSS();

            Name = "Myomonitor Wireless System";
            Description = "Stream data from Evrelix Myomonitor systems";
        }

        /// <summary>
        /// Configures all channels and data sources on this block/subsystem based on the current configuration
        /// </summary>
        /// <remarks>All configurable channels and data sources are created here.
        /// Is called while <c>OwnerBlock.Configuring</c> is true.</remarks>
        public override void ConfigChannelsAndCDS()
        {
            base.ConfigChannelsAndCDS();

            // Creates one data source and one channel per hardware channel, 16 in all.
            // HardwareChannel is one-based, while InternalChannelIdentifier uses the zero-based
            // index.
            for (int i = 0; i < mNumAvailableChannels; ++i)
            {
                {
                    MyoCDS cdsDiff = new MyoCDS(OwnerBlock);
                    cdsDiff.OwnerSS = this;
                    cdsDiff.Name = "Ch " + (i + 1).ToString() + " (data source)";
                    // The ±5 span matches RangeMin/RangeMax below, which LineDetector uses as the
                    // clipping limits.
                    cdsDiff.MinY = -5;
                    cdsDiff.MaxY = 5;
                    cdsDiff.MinMaxCalculationType = EMinMaxCalculation.eFromHardware;

                    OwnerBlock.InternalCDSList.Add(cdsDiff);

                    AnalogInputBlockChannel trodeChanDiff = new AnalogInputBlockChannel(this);

                    trodeChanDiff.Description = "Channel " + (i + 1).ToString() + " on " + DeviceName;
                    trodeChanDiff.Creator = EChannelCreator.eSourceChan;
                    trodeChanDiff.Enabled = true;
                    trodeChanDiff.Configured = true;
                    trodeChanDiff.ExternalGain = 1.0;
                    trodeChanDiff.ExternalOffset = 0.0;
                    trodeChanDiff.FlowType = EChannelFlowType.eContinuous;
                    trodeChanDiff.HardwareChannel = i + 1;
                    trodeChanDiff.InternalGain = 1;
                    trodeChanDiff.InternalOffset = 0.0;
                    trodeChanDiff.LocalChannelDataSource = cdsDiff;
                    trodeChanDiff.InternalChannelIdentifier = DeviceName + " Ch" + i.ToString();
                    trodeChanDiff.Name = "Ch " + (i + 1).ToString();
                    // Read before the Add, so it equals the channel's index in
                    // InternalChannelList.
                    trodeChanDiff.Number = OwnerBlock.InternalChannelList.Count;
                    trodeChanDiff.SourceChannel = null;
                    trodeChanDiff.Type = EDFChannelDataType.eTimeSeries;
                    trodeChanDiff.RangeMin = -5;
                    trodeChanDiff.RangeMax = 5;
                    // -1 marks the rate as unset until SetupChannelList assigns the shared rate.
                    trodeChanDiff.PerChannelSampleRate = -1;
                    trodeChanDiff.RequestedPerChannelSampleRate = -1;
                    trodeChanDiff.OriginChannel = trodeChanDiff;

                    OwnerBlock.InternalChannelList.Add(trodeChanDiff);
                }
            }
        }

        /// <summary>
        /// Returns <see cref="DFBlockBase.Name"/>.
        /// </summary>
        /// <returns><see cref="DFBlockBase.Name"/></returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Allocates the resources needed.
        /// </summary>
        /// <remarks>
        /// Sets up the list of configured channels and the sample rate.
        /// </remarks>
        public override void AllocResources()
        {
            SetupChannelList();
        }

        /// <summary>
        /// Allocate virtual channels for procesing on this <see cref="InputSubsystemBase"/>
        /// </summary>
        /// <param name="inCount">Number of virtual channels requested</param>
        /// <param name="inStartingChannel">Target channel number to the hardware       input descriptor</param>
        /// <param name="forSensor">The generic sensor to associate with the allocation, or null for unassociated channel</param>
        /// <returns><c>DFChannelList</c> containing references to all the channels actually allocated</returns>
        /// <remarks><para>Trigno sensors cannot be allocated on this subsystem.</para></remarks>
        public override DFChannelList AllocChannels(int inCount, int inStartingChannel, SensorBase forSensor)
        {
            // Rejects the three Trigno sensor types before the base class allocates anything.
            if (forSensor is SensorTrigno || forSensor is SensorTrignoEmg || forSensor is SensorTrignoAcc)
            {
                throw new Exception("Trigno sensors can only be added to the Trigno subsystem.");
            }

            return base.AllocChannels(inCount, inStartingChannel, forSensor);
        }

        /// <summary>
        /// Start acquisition on this subsystem.
        /// </summary>
        /// <remarks>
        /// <p>This method will start acquisition only on the SS <i>if</i> there are configured channels on the subsystem.
        /// </p>
        /// </remarks>
        public override void StartSS()
        {
            // Counts this subsystem's configured channels. With none, neither the base start nor
            // the read thread runs.
            int configuredBlocks = 0;
            foreach (ChannelBase chan in OwnerBlock.InternalChannelList)
            {
                InputBlockChannel ibc = chan as InputBlockChannel;
                if (ibc.Configured && ibc.OwnerSubsystem == this)
                {
                    configuredBlocks++;
                }
            }
            if (configuredBlocks == 0)
            {
                return;
            }

            base.StartSS();

            // Time restarts at zero each run, and ReadPendingFrames advances it per frame.
            CurrentTime = SampleTime.Zero;
            mReadThreadExiting = false;
            mReadThread = new Thread(readThread);
            // Background, so a reader still sleeping after StopSS cannot keep the process alive.
            mReadThread.IsBackground = true;
            mReadThread.Priority = ThreadPriority.AboveNormal;
            mReadThread.Name = "TrignoDataReader";
            mReadThread.Start();
            // The start time is recorded and the reader is running before the device starts, so
            // the first data already has a consumer.
            DFController.Get().FirstAvailableDateTime = new TimeImagerInfo(mPerChannelSampleRate, DateTime.Now);
    		m_hwControl.Start();
        }

        public override void StopSS()
        {
            base.StopSS();
            // The flag is set before the device stops, so a read already in progress may still
            // finish and deliver its frames.
            mReadThreadExiting = true;
    		m_hwControl.Stop();
        }

		/// <summary>
		/// Entry point for the high-priority thread that reads data out of the device and
		/// places it in the EMGWorks buffers.
		/// </summary>
		private void readThread()
		{
            // Times each ReadPendingFrames call so the sleep shrinks by that time and reads keep a
            // steady period. For example, 40 ms of reading under Normal leaves a 110 ms sleep.
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
			while (!mReadThreadExiting)
			{
                watch.Stop();
                long remaining;
                // The polling period follows how much time is visible: 600, 300, 150 or 100 ms.
                // Unlisted values fall back to the Normal period.
                switch (DFController.Get().TimeVisible)
                {
				case DFController.EFuzzyTimeInterval.Huge:
					remaining = 600 - watch.ElapsedMilliseconds;
					break;
				case DFController.EFuzzyTimeInterval.Long:
					remaining = 300 - watch.ElapsedMilliseconds;
					break;
				default:
				case DFController.EFuzzyTimeInterval.Typical:
					remaining = 150 - watch.ElapsedMilliseconds;
					break;
				case DFController.EFuzzyTimeInterval.Tiny:
					remaining = 100 - watch.ElapsedMilliseconds;
					break;
                }
				// A read longer than the period skips the sleep entirely.
				if (remaining > 0)
				{
					Thread.Sleep((int)remaining);
				}
                watch.Reset();
                watch.Start();
                // Rechecked after the sleep so a stop requested during the sleep does not cause
                // another read.
                if (!mReadThreadExiting)
				{
					ReadPendingFrames();
				}
			}
        }

		private short[] buf = null;
    	private float gainFactor;

    	/// <summary> Reads the pending samples from the device, scales them by the gain factor
        /// and passes them on to the channel buffers.
        /// </summary>
        public void ReadPendingFrames()
        {
            UInt32 available;

            // Samples are still fetched and dropped while paused or stopping, so the device buffer
            // keeps draining.
            if (DFController.Get().IsPaused || mReadThreadExiting)
            {
                m_hwControl.GetData(out available, buf);
                return;
            }
    		// A false return means the device has stopped. Samples already returned are still
    		// delivered before the controller is stopped.
    		bool stopped = !m_hwControl.GetData(out available, buf);
            // available counts single samples across all channels, and dividing gives frames. For
            // example, 400 samples on 4 channels are 100 frames.
            available /= (uint)mChannelCount;
            if (available == 0)
            {
                if (stopped)
    			{
                    DFController.Get().StopDF();
    			}
                return;
            }

            // Arriving data means acquisition is under way, so the trigger wait ends here.
            DFController.Get().WaitingForTrigger = false;

            float[][] fdata = new float[mChannelCount][];
            for (int j = 0; j < mChannelCount; j++)
            {
                fdata[j] = new float[available];
                for (int i = 0; i < available; i++)
                {
                    // The buffer is frame-interleaved: sample i of channel j sits at i *
                    // mChannelCount + j. For example, frame 5 of channel 2 on 4 channels is index
                    // 22.
                    fdata[j][i] = buf[i * mChannelCount + j] * gainFactor;
                }
            }
            HandleInputBufferDone(fdata);

            // The rate ratio converts per-channel frames into controller samples. SetupChannelList
            // makes the two rates equal, so each frame then counts as one sample.
            CurrentTime += new SampleTime(available * (DFController.Get().SampleRate / PerChannelSampleRate));
            DFController.Get().RaiseTimeAdvancedRunning(this, CurrentTime);
            // Passing the last available time ends the run even while the device still streams.
            if (CurrentTime > DFController.Get().LastAvailableTime)
            {
                DFController.Get().StopDF();
            }
            if (stopped)
			{
				DFController.Get().StopDF();
			}
        }

        public void TimeProviderName()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Populate the <c>DF.ChannelMgr.RunInfo</c> object passed in for this <c>InputBlcokSubsystemBase</c> object.
        /// </summary>
        /// <remarks>
        /// <para>Configures the device with the channel list, sample rate and triggers,
        /// allocates the read buffer and fetches the gain factor.</para>
        /// </remarks>
        public override void PopulateRunInfo()
        {
            mStartTrigger = false;
            mStopTrigger = false;
            base.PopulateRunInfo();
                        
            // Trigger flags are cleared before base.PopulateRunInfo and read here, so only
            // triggers armed since the clear reach the device.
            if (!m_hwControl.Config((short)mChannelCount, channelVector, PerChannelSampleRate, mStartTrigger, mStopTrigger))
            {
                throw new MyoSSException("Error in Myomonitor configuration.");
            }

            // Integer arithmetic multiplies channels by rate, then halves and doubles the product,
            // rounding down to an even count. For example, 3 channels at 1111 Hz give 3332 shorts,
            // about one second of interleaved samples.
            buf = new short[mChannelCount * (int)PerChannelSampleRate / 2 * 2];
			// Fetched once per run; ReadPendingFrames multiplies every raw sample by this factor.
			m_hwControl.GetGainFactor(out gainFactor);
        }

        /// <summary>
        /// Identify this provider of ABase triggers 
        /// </summary>
        /// <returns>An identifier for this provider instance.</returns>
        public string StartTriggerProviderName()
        {
            return Name + " (start trigger)";
        }

        /// <summary>
        /// Identify whether this provider can offer triggering for a given subsystem
        /// </summary>
        /// <param name="ss">The SS for which triggering might be provided</param>
        /// <returns>false if this provider cannot offer triggering for the specified SS.</returns>
        public bool CanProvideStartTriggerFor(InputSubsystemBase ss)
        {
            // Triggering is offered only for this subsystem itself.
            return ss == this;
        }

        /// <summary>
        /// Arm trigger on the specified target subsystem. Must call <see cref="CanProvideStartTriggerFor"/> first.
        /// </summary>
        /// <param name="ssToTrigger">The input subsystem upon which trigger is set</param>
        /// <returns>True if the trigger successfully setup, otherwise false.</returns>
        public bool SetupStartTrigger(InputSubsystemBase ssToTrigger)
        {
            // Arming fails for any other subsystem and leaves the flag untouched.
            if (ssToTrigger != this)
            {
                return false;
            }
            mStartTrigger = true;
            return true;
        }

        /// <summary>
        /// Identify this provider of ABase triggers 
        /// </summary>
        /// <returns>An identifier for this provider instance.</returns>
        public string StopTriggerProviderName()
        {
            return Name + " (stop trigger)";
        }

        /// <summary>
        /// Identify whether this provider can offer triggering for a given subsystem
        /// </summary>
        /// <param name="ss">The SS for which triggering might be provided</param>
        /// <returns>false if this provider cannot offer triggering for the specified SS.</returns>
        public bool CanProvideStopTriggerFor(InputSubsystemBase ss)
        {
            return ss == this;
        }

        /// <summary>
        /// Arm trigger on the specified target subsystem. Must call <see cref="CanProvideStopTriggerFor"/> first.
        /// </summary>
        /// <param name="ssToTrigger">The input subsystem upon which trigger is set</param>
        /// <returns>True if the trigger successfully setup, otherwise false.</returns>
        public bool SetupStopTrigger(InputSubsystemBase ssToTrigger)
        {
            if (ssToTrigger != this)
            {
                return false;
            }
            mStopTrigger = true;
            return true;
        }


    }
}

using System;
using System.Diagnostics;
using System.Timers;
using Interop.LTMMLib;
using Utilities;

namespace DF
{
    /// <summary>
    /// An audio, video or audio/video capture device as an input subsystem. Its capture writes
    /// the run's media file (see DFStorageManager).
    /// </summary>
    public class AVInputSS : InputSubsystemBase, ITimeProvider
    {
        public AVInputSS(string inDeviceName, string inFriendlyName, DFInputBlock inOwnerBlock, EInputSubsystemType inType)
            : base(inType == EInputSubsystemType.eAudioIn ? EDFChannelDataType.eAudio
                 : inType == EInputSubsystemType.eVideoIn ? EDFChannelDataType.eVideo : EDFChannelDataType.eAudioVideo, inOwnerBlock)
        {
            // Kept for the capture only: a subsystem with a DeviceName has its sensors' channels
            // named as a wireless base's (PipelineConfigurationCollection.AddSensor).
            mCaptureDeviceName = inDeviceName;
            Name = inFriendlyName;
            SubsystemType = inType;
            NumAvailableChannels = 1;
        }

        readonly string mCaptureDeviceName;

        public DFAVCapture Capture { get; set; }

        public override void OneTimeInitSS()
        {
            base.OneTimeInitSS();
            Description = Name + " capture";
            // An audio device is looked up among the audio devices (passthrough), others among
            // the video devices.
            Capture = new DFAVCapture(mCaptureDeviceName, SubsystemType == EInputSubsystemType.eAudioIn
                ? ltmmCapture_Mode.paMODE_PASSTHROUGH : ltmmCapture_Mode.paMODE_SAVE);
        }

        // The device's one channel, of the subsystem's channel type. The capture, not the channel,
        // carries the pictures and sound.
        public override void ConfigChannelsAndCDS()
        {
            base.ConfigChannelsAndCDS();
            InputChannelDataSource cds = new InputChannelDataSource(OwnerBlock);
            cds.Name = Name + " (data source)";
            OwnerBlock.InternalCDSList.Add(cds);

            InputBlockChannel blockChan = new InputBlockChannel(this);
            blockChan.Description = Description;
            blockChan.Creator = EChannelCreator.eSourceChan;
            blockChan.Enabled = true;
            blockChan.Configured = true;
            blockChan.FlowType = EChannelFlowType.eContinuous;
            blockChan.HardwareChannel = 0;
            blockChan.LocalChannelDataSource = cds;
            blockChan.Name = Name;
            blockChan.Number = OwnerBlock.InternalChannelList.Count;
            blockChan.Type = ChannelType;
            blockChan.OriginChannel = blockChan;
            OwnerBlock.InternalChannelList.Add(blockChan);
        }

        // The capture is readied with every subsystem's clock, before any starts, and runs with
        // the run, saving to its file (an audio device's capture was made in passthrough mode,
        // which finds it among the audio devices).
        public override void PreStartSS()
        {
            base.PreStartSS();
            Capture.ReadyCapture(ltmmCapture_Mode.paMODE_SAVE);
        }

        // Like any acquiring subsystem, it moves the run's time on (the capture's clock, every
        // 100 ms; the synthesized source follows it when it is the first subsystem with channels)
        // and ends the run at its last available time.
        Stopwatch mCaptureClock;
        Timer mTimer;

        public override void StartSS()
        {
            base.StartSS();
            CurrentTime = SampleTime.Zero;
            // The devices' captures share one capture object: this one records to its own file.
            Capture.Capture.TargetFile = Capture.TargetFileName;
            Capture.StartCapture(ltmmCapture_Mode.paMODE_SAVE);
            mCaptureClock = Stopwatch.StartNew();
            mTimer = new Timer(100);
            mTimer.Elapsed += mTimer_Elapsed;
            mTimer.Start();
        }

        void mTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CurrentTime = new SampleTime(mCaptureClock.Elapsed.TotalSeconds * DFController.Get().SampleRate);
            DFController.Get().RaiseTimeAdvancedRunning(this, CurrentTime);
            if (CurrentTime > DFController.Get().LastAvailableTime)
                DFController.Get().StopDF();
        }

        public void TimeProviderName()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void StopSS()
        {
            base.StopSS();
            if (mTimer != null)
                mTimer.Stop();
            Capture.StopCapture();
        }
    }
}

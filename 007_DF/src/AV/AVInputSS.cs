using Interop.LTMMLib;

namespace DF
{
    /// <summary>
    /// An audio, video or audio/video capture device as an input subsystem. Its capture writes
    /// the run's media file (see DFStorageManager).
    /// </summary>
    public class AVInputSS : InputSubsystemBase
    {
        public AVInputSS(string inDeviceName, string inFriendlyName, DFInputBlock inOwnerBlock, EInputSubsystemType inType)
            : base(inType == EInputSubsystemType.eAudioIn ? EDFChannelDataType.eAudio
                 : inType == EInputSubsystemType.eVideoIn ? EDFChannelDataType.eVideo : EDFChannelDataType.eAudioVideo, inOwnerBlock)
        {
            DeviceName = inDeviceName;
            Name = inFriendlyName;
            SubsystemType = inType;
            NumAvailableChannels = 1;
        }

        public DFAVCapture Capture { get; set; }

        public override void OneTimeInitSS()
        {
            base.OneTimeInitSS();
            Description = Name + " capture";
            // An audio device is looked up among the audio devices (passthrough), others among
            // the video devices.
            Capture = new DFAVCapture(DeviceName, SubsystemType == EInputSubsystemType.eAudioIn
                ? ltmmCapture_Mode.paMODE_PASSTHROUGH : ltmmCapture_Mode.paMODE_SAVE);
        }
    }
}

using Base;

namespace DF
{
    /// <summary>
    /// The file manager of an audio/video recording: the capture writes the file (DSN) and the
    /// player plays it back.
    /// </summary>
    public class AVFileManager : DFFileManager
    {
        private DFAVPlayer mAVPlayer = new DFAVPlayer();

        public AVFileManager(DFStorageManager inStm, EMMFileType inFileType)
            : base(inStm, inFileType)
        {
        }

        public DFAVCapture AVCapture { get; set; }

        public DFAVPlayer AVPlayer
        {
            get { return mAVPlayer; }
            set { mAVPlayer = value; }
        }
    }
}

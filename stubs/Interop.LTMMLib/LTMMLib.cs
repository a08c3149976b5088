// Stand-in for Interop.LTMMLib, the COM interop of the LEADTOOLS Multimedia capture and play objects
// (ltmmCapture, ltmmPlay, ltmmMediaInfo). It offers one capture device, a camera with a microphone,
// and no compressors or processors. A capture started in save mode records to the target file set
// then (a second start, to another target, records beside it); when the capture stops, each
// recording's file gets the length of the recording, the frame rate and picture size (one line of
// text, no pictures or sound). The objects keep
// every value set on them and a player moves through its states (not ready, stopped, playing,
// paused) but decodes nothing.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Interop.LMDSKernelLib2;

namespace Interop.LTMMLib
{
    public enum ltmmCapture_Mode { paMODE_PASSTHROUGH = 0, paMODE_SAVE = 1, paMODE_OVERWRITE = 2 }

    public enum ltmmCapture_TargetFormat { paTargetAVI = 0, paTargetMemory = 3 }

    public enum ltmmCapture_Dialog { paDialogSource = 0, paDialogVid_SourceProp = 4, paDialogPropertypages = 12 }

    public enum ltmmCapture_Notify { paNotifyStart = 0, paNotifyComplete = 1, paNotifyError = 2, paNotifyProgress = 3 }

    public enum ltmmPlay_Notify { paNotifyStateChanged = 0, paNotifyError = 1, paNotifyTick = 2, paNotifyStart = 3 }

    public enum ltmmPlay_Dialog { paDialogPropertypages = 12 }

    public enum ltmmPlay_SeekingCapability
    {
        paCanseekPositionForward = 0x1, paCanseekPositionBackward = 0x2, paCanstepPositionForward = 0x100, paCanstepPositionBackward = 0x200
    }

    public class ltmmDevice
    {
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public bool Selected { get; set; }
    }

    public class ltmmDevices
    {
        internal readonly List<ltmmDevice> Items = new List<ltmmDevice>();
        public int Count { get { return Items.Count; } }
        public ltmmDevice Item(int index) { return Items[index]; }
        public int Find(string name) { return Items.FindIndex(d => d.Name == name); }
    }

    public class ltmmCompressor
    {
        public string FriendlyName { get; set; }
        public bool Selected { get; set; }
    }

    public class ltmmCompressors
    {
        internal readonly List<ltmmCompressor> Items = new List<ltmmCompressor>();
        public int Count { get { return Items.Count; } }
        public ltmmCompressor Item(int index) { return Items[index]; }
        public int Selection { get; set; }
    }

    public class ltmmProcessor
    {
        public string FriendlyName { get; set; }
    }

    public class ltmmProcessors
    {
        internal readonly List<ltmmProcessor> Items = new List<ltmmProcessor>();
        public int Count { get { return Items.Count; } }
        public ltmmProcessor Item(int index) { return Items[index]; }
        public void Add(ltmmProcessor processor, int index) { Items.Insert(index, processor); }
    }

    public class ltmmCapture
    {
        public ltmmCapture()
        {
            VideoDevices = new ltmmDevices();
            AudioDevices = new ltmmDevices();
            VideoCompressors = new ltmmCompressors();
            VideoProcessors = new ltmmProcessors();
            SelectedVideoProcessors = new ltmmProcessors();
            VideoDevices.Items.Add(new ltmmDevice { Name = kDeviceName, FriendlyName = "Stand-in camera" });
            AudioDevices.Items.Add(new ltmmDevice { Name = kDeviceName, FriendlyName = "Stand-in camera microphone" });
            VideoWidth = 640;
            VideoHeight = 480;
            FrameRate = 30;
        }

        const string kDeviceName = "StandInCamera";
        readonly Dictionary<string, Stopwatch> mRecordings = new Dictionary<string, Stopwatch>();

        public ltmmDevices VideoDevices { get; private set; }
        public ltmmDevices AudioDevices { get; private set; }
        public ltmmCompressors VideoCompressors { get; private set; }
        public ltmmProcessors VideoProcessors { get; private set; }
        public ltmmProcessors SelectedVideoProcessors { get; private set; }

        public int VideoHeight { get; set; }
        public int VideoWidth { get; set; }
        public int NumDropped { get; set; }
        public double TimeLimit { get; set; }
        public bool UseTimeLimit { get; set; }
        public double FrameRate { get; set; }
        public int TargetFormat { get; set; }
        public string TargetFile { get; set; }
        public bool Preview { get; set; }
        public int VideoWindowFrame { get; set; }
        public bool UseVideoDeviceAudio { get; set; }

        /// <summary>
        /// Registers no window: unlike LEADTOOLS, which posts the capture's start, progress,
        /// complete and error notifications to the given window, this stub never sends any.
        /// </summary>
        public void SetNotifyWindow(int hwnd, int message) { }
        /// <summary>
        /// Always false here, and ShowDialog opens nothing, where the library reports and shows the
        /// capture's property dialogs.
        /// </summary>
        public bool HasDialog(int dialog) { return false; }
        public void ShowDialog(int dialog, int parentHwnd) { }
        public void ReadyCapture(int mode) { }
        public void StartCapture(int mode)
        {
            // TargetFormat, TimeLimit and UseTimeLimit are ignored: the recording always goes to
            // TargetFile and lasts until StopCapture, whereas the library can capture to memory
            // and stops by itself at the time limit.
            if (mode != (int)ltmmCapture_Mode.paMODE_PASSTHROUGH && !string.IsNullOrEmpty(TargetFile))
                mRecordings[TargetFile] = Stopwatch.StartNew();
        }

        public void StopCapture()
        {
            foreach (KeyValuePair<string, Stopwatch> recording in mRecordings)
                File.WriteAllText(recording.Key, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
                    recording.Value.Elapsed.TotalSeconds, FrameRate, VideoWidth, VideoHeight));
            mRecordings.Clear();
        }
        public void AllocTarget(int size) { }
    }

    public class ltmmCaptureClass : ltmmCapture
    {
    }

    public class ltmmPlay
    {
        string mSourceFile;
        double mCurrentPosition;
        int mCurrentFramePosition;

        public ltmmPlay()
        {
            VideoProcessors = new ltmmProcessors();
            SelectedVideoProcessors = new ltmmProcessors();
            State = (int)PlayState.paNotReady;
        }

        public ltmmProcessors VideoProcessors { get; private set; }
        public ltmmProcessors SelectedVideoProcessors { get; private set; }
        public bool AutoStart { get; set; }
        public int VideoHeight { get; set; }
        public int VideoWidth { get; set; }
        public int VideoWindowFrame { get; set; }
        public int State { get; private set; }
        /// <summary>
        /// Fixed at zero rather than the loaded file's length, so the clamps below always keep
        /// CurrentPosition and CurrentFramePosition at 0, and SeekEnd lands on 0 too.
        /// </summary>
        public double Duration { get { return 0; } }
        public int FrameDuration { get { return 0; } }

        public string sourcefile
        {
            get { return mSourceFile; }
            set
            {
                mSourceFile = value;
                State = (int)(string.IsNullOrEmpty(value) ? PlayState.paNotReady : AutoStart ? PlayState.paPlaying : PlayState.paStopped);
            }
        }

        public double CurrentPosition
        {
            get { return mCurrentPosition; }
            set { mCurrentPosition = System.Math.Max(0, System.Math.Min(Duration, value)); }
        }

        public int CurrentFramePosition
        {
            get { return mCurrentFramePosition; }
            set { mCurrentFramePosition = System.Math.Max(0, System.Math.Min(FrameDuration, value)); }
        }

        // The capabilities asked for that a loaded source has (all of them), else 0.
        public int CheckSeekingCapabilities(int capabilities)
        {
            return State == (int)PlayState.paNotReady ? 0 : capabilities;
        }

        public void Run() { if (State != (int)PlayState.paNotReady) State = (int)PlayState.paPlaying; }
        public void Pause() { if (State != (int)PlayState.paNotReady) State = (int)PlayState.paPaused; }
        public void Stop() { if (State != (int)PlayState.paNotReady) State = (int)PlayState.paStopped; }
        public void SeekStart() { CurrentPosition = 0; CurrentFramePosition = 0; }
        public void SeekEnd() { CurrentPosition = Duration; CurrentFramePosition = FrameDuration; }
        public void ResetSource() { sourcefile = null; }
        /// <summary>
        /// Like the capture's, ignores the window, so no state-changed or tick notifications arrive
        /// as Run, Pause and Stop change State.
        /// </summary>
        public void SetNotifyWindow(int hwnd, int message) { }
        public void ShowDialog(int dialog, int parentHwnd) { }
    }

    public class ltmmPlayClass : ltmmPlay
    {
    }

    // Media details of a file; this stand-in reads no media, so all are zero.
    public class ltmmMediaInfo
    {
        public string sourcefile { get; set; }
        public double VideoFrameRate { get; set; }
        public int VideoHeight { get; set; }
        public int VideoWidth { get; set; }
    }

    public class ltmmMediaInfoClass : ltmmMediaInfo
    {
    }
}

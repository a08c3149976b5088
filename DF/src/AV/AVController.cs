using System;
using System.Collections.Generic;
using Interop.LTMMLib;

namespace DF
{
    /// <summary>
    /// Owns the one multimedia capture object that every DFAVCapture shares, lists the capture
    /// devices, and maps pipeline channels to the capture and player that serve them.
    /// </summary>
    public class AVController
    {
        private ltmmCapture mCapture;
        private Dictionary<ChannelBase, DFAVCapture> mCaptureChannelMap = new Dictionary<ChannelBase, DFAVCapture>();
        private Dictionary<ChannelBase, DFAVPlayer> mPlayerChannelMap = new Dictionary<ChannelBase, DFAVPlayer>();

        AVController()
        {
        }

        public static AVController Get()
        {
            return Nested.instance;
        }

        class Nested
        {
            static Nested() { }
            internal static readonly AVController instance = new AVController();
        }

        public ltmmCapture Capture
        {
            get
            {
                if (mCapture == null)
                    mCapture = new ltmmCaptureClass();
                return mCapture;
            }
        }

        /// <summary>
        /// Stops the shared capture and frees its devices, so a new DFAVCapture starts clean.
        /// </summary>
        public void ClearCapture()
        {
            if (mCapture == null)
                return;
            mCapture.StopCapture();
            mCapture.Preview = false;
            for (int i = 0; i < mCapture.VideoDevices.Count; i++)
                mCapture.VideoDevices.Item(i).Selected = false;
            for (int i = 0; i < mCapture.AudioDevices.Count; i++)
                mCapture.AudioDevices.Item(i).Selected = false;
        }

        static List<DeviceNamePair> DeviceNames(ltmmDevices inDevices)
        {
            List<DeviceNamePair> names = new List<DeviceNamePair>();
            for (int i = 0; i < inDevices.Count; i++)
                names.Add(new DeviceNamePair { Name = inDevices.Item(i).Name, FriendlyName = inDevices.Item(i).FriendlyName });
            return names;
        }

        public List<DeviceNamePair> GetVideoDeviceNames()
        {
            return DeviceNames(Capture.VideoDevices);
        }

        public List<DeviceNamePair> GetAudioDeviceNames()
        {
            return DeviceNames(Capture.AudioDevices);
        }

        /// <summary>
        /// A video device gives video; it gives audio and video when it is also an audio device.
        /// </summary>
        public bool IsVideoModeAvailable(string inDeviceName, EInputSubsystemType inType)
        {
            if (Capture.VideoDevices.Find(inDeviceName) < 0)
                return false;
            if (inType == EInputSubsystemType.eVideoIn)
                return true;
            return inType == EInputSubsystemType.eAudioVideoIn && Capture.AudioDevices.Find(inDeviceName) >= 0;
        }

        public bool IsAudioModeAvailable(string inDeviceName, EInputSubsystemType inType)
        {
            return inType == EInputSubsystemType.eAudioIn && Capture.AudioDevices.Find(inDeviceName) >= 0;
        }

        public void ClearCaptureChannelMap()
        {
            mCaptureChannelMap.Clear();
        }

        public void ClearPlayerChannelMap()
        {
            mPlayerChannelMap.Clear();
        }

        public void AddCaptureChannelEntry(ChannelBase inChannel, DFAVCapture inCapture)
        {
            mCaptureChannelMap[inChannel] = inCapture;
        }

        public void AddPlayerChannelEntry(ChannelBase inChannel, DFAVPlayer inPlayer)
        {
            mPlayerChannelMap[inChannel] = inPlayer;
        }

        public DFAVCapture GetCaptureForChannel(ChannelBase inChannel)
        {
            DFAVCapture capture;
            return inChannel != null && mCaptureChannelMap.TryGetValue(inChannel, out capture) ? capture : null;
        }

        public DFAVPlayer GetPlayerForChannel(ChannelBase inChannel)
        {
            DFAVPlayer player;
            return inChannel != null && mPlayerChannelMap.TryGetValue(inChannel, out player) ? player : null;
        }

        /// <summary>
        /// Shows the live picture of the channel's capture device in the given window.
        /// </summary>
        public void EnableCapturePassthru(ChannelBase inChannel, IntPtr inVideoHwnd)
        {
            DFAVCapture capture = GetCaptureForChannel(inChannel);
            if (capture != null)
                capture.StartPassthru(inVideoHwnd);
        }

        public void ToggleCapturePassthru(ChannelBase inChannel)
        {
            DFAVCapture capture = GetCaptureForChannel(inChannel);
            if (capture == null)
                return;
            if (capture.Preview)
                capture.Preview = false;
            else
                capture.StartPassthru();
        }
    }
}

/*
 * Drives the capture object that AVController hands out, and turns that object's window-message
 * notifications into .NET events. Every DFAVCapture works on the same capture object, so instances
 * share it. The constructor calls ClearCapture, selects DV compressors, checks the device name and
 * picks AVI or memory output from the mode. SelectDevice then selects the device and creates a
 * MessageEvents listener whose window receives the capture's notifications. CaptureMessage decodes
 * each notification into a progress, error, start or complete event. Most setters write through to
 * the shared capture and also cache the value, so their getters return what was last set through
 * this wrapper.
 */
using System;
using System.Windows.Forms;
using Interop.LMDSKernelLib2;
using Base;
using Utilities;
using System.Configuration;
using System.Windows;

namespace DF
{
    public partial class DFAVCapture	{	
        #region Fields

        /// <summary>
        /// Custom message ID for capture notifications. SelectDevice registers it with
        /// MessageEvents and passes it to SetNotifyWindow, so both sides use the same value.
        /// </summary>
        public const int WM_CAPTURE_NOTIFY = 0x7E8;			// Message ID for Capture
        /// <summary>
        /// Set only in the public constructor. It decides whether DeviceName and SelectDevice
        /// search the audio devices (passthrough) or the video devices.
        /// </summary>
        private Interop.LTMMLib.ltmmCapture_Mode mCaptureMode;
        /// <summary>
        /// These hold the last values written through TimeLimit and UseTimeLimit. They start at 0
        /// and false whatever the capture itself holds.
        /// </summary>
        private double mTimeLimit;
        private bool mUseTimeLimit;
        /// <summary>
        /// A new listener is created on each successful SelectDevice(true). Deselecting sets it
        /// back to null.
        /// </summary>
        private MessageEvents mMessageEvents;
        /// <summary>
        /// True after SelectDevice(true) succeeds, and also while ShowCaptureDialog runs.
        /// </summary>
        private bool mSelected = false;
        Interop.LTMMLib.ltmmCapture_TargetFormat mTargetFileFormat;
        private string mTargetFileName;
        private string mDeviceName = "";
        private bool mPreview = false;
        private IntPtr mVideoHwnd;
        private bool mUseVideoDeviceAudio = true;
        #endregion Fields

        private static Logger logger = new Logger("DFAVCapture");

        #region Constructors

        /// <summary>
        /// Leaves the mode, device and target unset, and only code inside the class can call it.
        /// </summary>
        DFAVCapture()
        {
        }

        /// <summary>
        /// The mode must be stored before DeviceName is assigned, because the DeviceName setter
        /// reads it to choose which device list to search.
        /// </summary>
        public DFAVCapture(String deviceName, Interop.LTMMLib.ltmmCapture_Mode inCaptureMode)
        {
            // ClearCapture runs before any of the settings below, so those settings are applied to
            // the capture after it.
            AVController.Get().ClearCapture();
            mCaptureMode = inCaptureMode;

            Interop.LTMMLib.ltmmCompressors compressors = null;
            compressors = this.Capture.VideoCompressors;
            // Each compressor whose friendly name contains "DV" (case-sensitive) is marked
            // selected. If several match, Selection ends on the last one; for example, matches at
            // indexes 1 and 3 leave Selection at 3.
            for (int i = 0; i < compressors.Count; ++i)
            {
                if (compressors.Item(i).FriendlyName.Contains("DV"))
                {
                    compressors.Selection = i;
                    compressors.Item(i).Selected = true;
                }
            }

            // Throws AVException if the name is not found, so no object is built for an unknown
            // device.
            DeviceName = deviceName;

            // Save and overwrite modes write an AVI file. Every other mode, passthrough included,
            // targets memory.
            if (inCaptureMode == Interop.LTMMLib.ltmmCapture_Mode.paMODE_SAVE ||
                inCaptureMode == Interop.LTMMLib.ltmmCapture_Mode.paMODE_OVERWRITE)
            {
                TargetFileFormat = Interop.LTMMLib.ltmmCapture_TargetFormat.paTargetAVI;
            }
            else
                TargetFileFormat = Interop.LTMMLib.ltmmCapture_TargetFormat.paTargetMemory;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// These events are raised from CaptureMessage, and only while the device is selected,
        /// since deselecting removes the message handler.
        /// </summary>
        public delegate void CaptureProgressEvent(Object sender, CaptureProgressEventArgs e);
        public event CaptureProgressEvent CaptureProgress;

        public delegate void CaptureErrorAbortEvent(Object sender, CaptureErrorAbortEventArgs e);
        public event CaptureErrorAbortEvent CaptureErrorAbort;

        public delegate void CaptureStartedEvent(Object sender);
        public event CaptureStartedEvent CaptureStarted;

        public delegate void CaptureCompleteEvent(Object sender);
        public event CaptureCompleteEvent CaptureComplete;

        public delegate void CaptureRateChangedEvent(Object sender, CaptureRateChangedEventArgs e);
        public event CaptureRateChangedEvent CaptureRateChanged;

        public class CaptureProgressEventArgs
        {
            public int time;
        }

        public class CaptureErrorAbortEventArgs
        {
            public int errorcode;
        }

        public class CaptureRateChangedEventArgs
        {
            public double frameRate;
        }

        #endregion delegates and events

        #region Methods and Properties

        #region General Media elements

        /// <summary>
        /// Nothing is cached here: each access goes back to AVController, so all wrappers see the
        /// same capture object.
        /// </summary>
        public Interop.LTMMLib.ltmmCapture Capture
        {
            get { return AVController.Get().Capture; }
        }

        /// <summary>
        /// Read live from the shared capture on each access.
        /// </summary>
        public int VideoHeight
        {
            get { return Capture.VideoHeight; }
        }

        public int VideoWidth
        {
            get { return Capture.VideoWidth; }
        }

        public int NumDroppedFrames
        {
            get { return Capture.NumDropped; }
        }
        #endregion General Media elements

        #region Capture elements

        public Interop.LTMMLib.ltmmCapture_Mode CaptureMode
        {
            get { return mCaptureMode; }
        }

        // Capture Time Limit functions and properties
        public double TimeLimit
        {
            get { return mTimeLimit; }
            // The capture is written first, so if it rejects the value the cached field keeps its
            // old value.
            set
            {
                Capture.TimeLimit = value;
                mTimeLimit = value;
            }
        }

        public bool UseTimeLimit
        {
            get { return mUseTimeLimit; }
            // Unlike TimeLimit, the field is updated before the capture, so a failure in the
            // capture leaves the cache already changed.
            set
            {
                mUseTimeLimit = value;
                Capture.UseTimeLimit = value;
            }
        }

        public String DeviceName
        {
            get { return mDeviceName; }
            // Only checks that the capture knows the name; it does not select the device. A
            // negative Find result means no match and raises AVException, leaving the old name in
            // place.
            set 
            {
                Int32 index;
                if (mCaptureMode == Interop.LTMMLib.ltmmCapture_Mode.paMODE_PASSTHROUGH)
                {
                    index = Capture.AudioDevices.Find(value);
                }
                else
                {
                    index= Capture.VideoDevices.Find(value);
                }
                if (index >= 0)
                {
                    mDeviceName = value;
                }
                else
                    throw new DF.AVException("Unknown device : " + value);
            }
        }

        /// <summary>
        /// On failure it shows a message to the user, leaves mSelected unchanged and returns false.
        /// On success it records the new state and builds or drops the notification listener.
        /// </summary>
        public bool SelectDevice(bool inSelect)
        {
            if (mCaptureMode == Interop.LTMMLib.ltmmCapture_Mode.paMODE_PASSTHROUGH)
            {
                Int32 index = Capture.AudioDevices.Find(this.DeviceName);
                // An exception from Item or Selected is shown to the user instead of being thrown
                // to the caller.
                try
                {
                    Capture.AudioDevices.Item(index).Selected = inSelect;
                }
                catch (System.Exception ex)
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.Error, "A/V Device Select error : " + ex.Message);
                    return false;
                }
            }
            else
            {
                Int32 index = Capture.VideoDevices.Find(this.DeviceName);
                try
                {
                    Capture.VideoDevices.Item(index).Selected = inSelect;
                }
                catch (System.Exception ex)
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.Error, "A/V Device Select error : " + ex.Message);
                    return false;
                }
            }
            // Reached only after the capture accepted the change, so mSelected matches the device
            // state.
            mSelected = inSelect;
            if (mSelected)
            {
                // The hidden window must watch WM_CAPTURE_NOTIFY and have CaptureMessage attached
                // before its handle goes to SetNotifyWindow. Otherwise early notifications could
                // arrive with nothing to route them.
                mMessageEvents = new MessageEvents();
                mMessageEvents.WatchMessage(WM_CAPTURE_NOTIFY);
                mMessageEvents.MessageReceived += new EventHandler<MessageReceivedEventArgs>(CaptureMessage);
                Capture.SetNotifyWindow((int)mMessageEvents.WindowHandle, WM_CAPTURE_NOTIFY);
                // Boolean.Parse throws if DeinterlaceCapture is missing or is not true/false, and
                // by then the device is already selected. ShowDeinterlaceDialog is read only when
                // deinterlacing is on.
                if (Boolean.Parse(ConfigurationManager.AppSettings["DeinterlaceCapture"]))
                {
                    this.AddDeinterlaceFilter();
                    if (Boolean.Parse(ConfigurationManager.AppSettings["ShowDeinterlaceDialog"]))
                    {
                        Capture.ShowDialog((int)Interop.LTMMLib.ltmmCapture_Dialog.paDialogPropertypages, 0);
                    }
                }
            }
            else
            {
                if (mMessageEvents != null)
                {
                    // A new delegate for the same instance and method compares equal, so this
                    // removes the handler added on select.
                    mMessageEvents.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(CaptureMessage);
                }
                mMessageEvents = null;
            }
            return true;
        }

        public bool Selected
        {
            get { return mSelected; }
        }

        /// <summary>
        /// The window is set first so that the preview is drawn into that frame.
        /// </summary>
        public void StartPassthru(IntPtr videoHwnd)
        {
            this.VideoHwnd = videoHwnd;
            this.StartPassthru();
        }


        public void StartPassthru()
        {
            // The result of SelectDevice is ignored here: preview is turned on even if selection
            // failed.
            if (!Selected)
                SelectDevice(true);
            Preview = true;
        }

        /// <summary>
        /// The mode passes straight to the capture and mCaptureMode does not change, so a different
        /// mode here does not affect which device list is searched.
        /// </summary>
        public void ReadyCapture(Interop.LTMMLib.ltmmCapture_Mode mode)
        {
            Capture.ReadyCapture((int)mode);
        }

        public void StartCapture(Interop.LTMMLib.ltmmCapture_Mode mode)
        {
            Capture.StartCapture((int)mode);
        }

        public void StopCapture()
        {
            Capture.StopCapture();
        }

        // Graph element functions and properties
        public int AddFilter(string FriendlyName)
        {
            // Returns -1 when no processor's friendly name matches exactly. Otherwise it returns
            // the count of selected processors just before the last match was added, e.g. 2 if two
            // were already selected. Every match is added, not only the first.
            int ret = -1;
            Interop.LTMMLib.ltmmProcessors ltmmProcessors = Capture.VideoProcessors;
            for (int i = 0; i < ltmmProcessors.Count; ++i)
            {
                if (ltmmProcessors.Item(i).FriendlyName.Equals(FriendlyName))
                {
                    ret = Capture.SelectedVideoProcessors.Count;
                    Capture.SelectedVideoProcessors.Add(ltmmProcessors.Item(i), 0);
                }
            }
            return ret;
        }

        #endregion Capture elements

        #region Dialog functions
        public bool ShowCaptureDialog()
		{
            // If the device was not already selected, mSelected is set true while the dialog is
            // handled and reset to false on both return paths. While it is set, Selected reports
            // true.
            bool bRestart = mSelected;
            if (!bRestart)
                mSelected = true;
            // Availability is checked against the source dialog, but the video source property
            // dialog is the one shown.
            if (!Capture.HasDialog((int)Interop.LTMMLib.ltmmCapture_Dialog.paDialogSource))
            {
                if (!bRestart)
                    mSelected = false;
                return false;
            }

            Capture.ShowDialog((int)Interop.LTMMLib.ltmmCapture_Dialog.paDialogVid_SourceProp, 0);

            if (!bRestart)
				mSelected =false;
			return true;
		}

        #endregion Dialog functions


        #region Media element functions and properties

        public double FrameRate
		{
            get { return Capture.FrameRate; }
            set
            {
                // The event carries the requested value, not a value read back from the capture.
                Capture.FrameRate = value;
                if (this.CaptureRateChanged != null)
                {
                    CaptureRateChangedEventArgs eventArgs = new CaptureRateChangedEventArgs();
                    eventArgs.frameRate = value;
                    CaptureRateChanged(this, eventArgs);
                }
            }
		}

		public Interop.LTMMLib.ltmmCapture_TargetFormat TargetFileFormat
		{
			get { return mTargetFileFormat; }
			set
			{
				mTargetFileFormat = value ;
                Capture.TargetFormat = (int)value;
			}
		}
		public string TargetFileName
		{
			get { return mTargetFileName; }
			set
			{
				mTargetFileName = value ;
                Capture.TargetFile = mTargetFileName ;
			}
		}
        public bool Preview
        {
            get { return mPreview; }
            set
            {
                mPreview = value;
                Capture.Preview = value;
            }
        }

        public IntPtr VideoHwnd
        {
            get { return mVideoHwnd; }
            set
            {
                mVideoHwnd = value;
				// Cast to int for the capture's property. The capture draws its video into this
				// window.
				Capture.VideoWindowFrame =(int )value;
            }
        }

        public bool UseVideoDeviceAudio
        {
            get { return mUseVideoDeviceAudio; }
            set
            {
                try
                {
                    // The field changes only if the capture accepts the value. A failure is
                    // rethrown as AVException with the original message.
                    Capture.UseVideoDeviceAudio = value;
                }
                catch (System.Exception ex)
                {
                    throw new DF.AVException("Unable to set UseVideoDeviceAudio to " + value.ToString() + ".  " + ex.Message);
                }
                mUseVideoDeviceAudio = value;
            }
        }

        public void AllocTargetFile(int size)
        {
            try
            {
                // size is passed on as given, and any failure becomes an AVException.
                Capture.AllocTarget(size);
            }
            catch (System.Exception ex)
            {
                throw new DF.AVException("Unable to allocate media file.  " + ex.Message);
            }
        }
        #endregion Methods and Properties

        #endregion Media Element functions

        #region Message stuff

        /// <summary>
        /// Runs on the context that MessageEvents captured, and the listener's sender is null.
        /// WParam holds the notification kind and LParam its data (progress time or error code).
        /// Unknown kinds are ignored. Each event is raised only if it has subscribers, with this
        /// object as sender.
        /// </summary>
        public void CaptureMessage(object sender, MessageReceivedEventArgs e)
        {
            System.Windows.Forms.Message m = e.Message;
            switch ((Interop.LTMMLib.ltmmCapture_Notify)(int)m.WParam)
            {
                case Interop.LTMMLib.ltmmCapture_Notify.paNotifyProgress:
                    if (this.CaptureProgress != null)
                    {
                        CaptureProgressEventArgs eventArgs = new CaptureProgressEventArgs();
                        eventArgs.time = (int)m.LParam;
                        CaptureProgress(this, eventArgs);
                    }
                    break;
                case Interop.LTMMLib.ltmmCapture_Notify.paNotifyError:
                    if (CaptureErrorAbort != null)
                    {
                        CaptureErrorAbortEventArgs eventArgs = new CaptureErrorAbortEventArgs();
                        eventArgs.errorcode = (int)m.LParam;
                        CaptureErrorAbort(this, eventArgs);
                    }
                    break;
                case Interop.LTMMLib.ltmmCapture_Notify.paNotifyComplete:
                    if (CaptureComplete != null)
                    {
                        CaptureComplete(this);
                    }
                    break;
                case Interop.LTMMLib.ltmmCapture_Notify.paNotifyStart:
                    if (CaptureStarted != null)
                    {
                        CaptureStarted(this);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion message stuff
    }
}

/*
 * Wraps a player object of its own for file playback into a given window, and turns its
 * window-message notifications into .NET events. Initialize creates the player with autostart off,
 * so nothing plays until Play is called. Setting Filename loads both the media info and the
 * player's source. Setting Selected to true creates a MessageEvents listener and points the
 * player's notifications at it. After that, PlayerMessage decodes error, state, tick and start
 * messages into events. The seek helpers clamp targets to the media's length, and SeekToFrame also
 * checks seeking capabilities first.
 */
using System;
using System.Windows.Forms;
using Interop.LMDSKernelLib2;
using Base;
using System.Configuration;
using Utilities;
using System.Windows;

namespace DF
{
	public partial class DFAVPlayer 
	{
        private static Logger logger = new Logger("DFAVPlayback");
        /// <summary>
        /// Created once per wrapper in Initialize; unlike the capture side, it is not shared.
        /// </summary>
        private Interop.LTMMLib.ltmmPlay mPlayer;
        private string mFilename;
        /// <summary>
        /// Null until Filename is first set, so FrameRate and the MediaVideo sizes need a filename
        /// first when the default constructor was used.
        /// </summary>
        private Interop.LTMMLib.ltmmMediaInfo mMediaInfo;
        private IntPtr mVideoHwnd;
        /// <summary>
        /// Registered with MessageEvents and passed to SetNotifyWindow when Selected becomes true.
        /// </summary>
        public const int WM_PLAYER_NOTIFY = 0x7E9;			// Message ID for Player
        private MessageEvents mMessageEvents;
        private bool mSelected = false;

		public DFAVPlayer()
		{
			Initialize();
		}

		/// <summary>
		/// Initialize must run first, because the Filename setter writes to the player.
		/// </summary>
		public DFAVPlayer(string filename)
		{
			Initialize();
			Filename = filename;
		}

        #region Events

        public delegate void PlayerErrorAbortEvent (Object sender, PlayerErrorEventArgs e);
        public event PlayerErrorAbortEvent PlayerError;

        public delegate void PlayerStateChangedEvent(Object  sender , PlayerStateChangedEventArgs e);
        public event PlayerStateChangedEvent PlayerStateChanged;

        public delegate void PlayerTrackingPositionChangedEvent(Object sender, PlayerTrackingPositionChangedEventArgs e);
        public event PlayerTrackingPositionChangedEvent PlayerTrackingPositionChanged;

        public delegate void PlayerTrackingSelectionChangedEvent(Object sender, PlayerTrackingSelectionChangedEventArgs e);
        public event PlayerTrackingSelectionChangedEvent PlayerTrackingSelectionChanged;

        public class PlayerErrorEventArgs
        {
            public int errorcode;
        }

        public class PlayerStateChangedEventArgs
        {
            #region Fields (2) 

            public PlayState newState;
            public PlayState previousState;

            #endregion Fields 
        }

        public class PlayerTrackingPositionChangedEventArgs
        {
            public int newPosition;
        }

        public class PlayerTrackingSelectionChangedEventArgs
        {
            public int prevEndingPosition;
            public int startPosition;
        }

        #endregion delegates and events

        private void Initialize()
        {
            mPlayer = new Interop.LTMMLib.ltmmPlayClass();
            // Prevents loading a file from starting playback; in this code only Play calls Run.
            mPlayer.AutoStart = false;
        }

        public Interop.LTMMLib.ltmmPlay Player
        {
            get { return mPlayer; }
        }

        public string Filename
        {
            get { return mFilename; }
            set
            {
                // A media-info failure is shown to the user but does not stop the player's source
                // from being set. mMediaInfo then keeps either the previous object or a new one
                // without a source.
                mFilename = value;
                try
                {
                    mMediaInfo = new Interop.LTMMLib.ltmmMediaInfoClass();
                    mMediaInfo.sourcefile = mFilename;
                }
                catch (System.Exception ex)
                {
                    Sysout.Get().DisplayUserMessage(EMessageSeverity.Error, "Error creating media info for file " + mFilename + ".  ex: " + ex.Message);
                }
                mPlayer.sourcefile = mFilename;
            }
        }

        public Interop.LTMMLib.ltmmMediaInfo MediaInfo
        {
            get { return mMediaInfo; }
        }

        /// <summary>
        /// Taken from the file's media info, not from the running player.
        /// </summary>
        public double FrameRate
        {
            get { return mMediaInfo.VideoFrameRate; }
        }

        /// <summary>
        /// This is the player's video size; MediaVideoHeight and MediaVideoWidth give the size from
        /// the media info.
        /// </summary>
        public int VideoHeight
        {
            get { return mPlayer.VideoHeight; }
        }

        public int VideoWidth
        {
            get { return mPlayer.VideoWidth; }
        }
        public int MediaVideoHeight
        {
            get { return mMediaInfo.VideoHeight; }
        }

        public int MediaVideoWidth
        {
            get { return mMediaInfo.VideoWidth; }
        }

        public IntPtr VideoHwnd
        {
            get { return mVideoHwnd; }
            set
            {
                mVideoHwnd = value;
                mPlayer.VideoWindowFrame = (int)value;
            }
        }




        /// <summary>
        /// Works like the capture's AddFilter: it returns -1 if no name matches exactly, otherwise
        /// the count of selected processors before the last match was added.
        /// </summary>
        public int AddFilter(string FriendlyName)
        {
            int ret = -1;
            Interop.LTMMLib.ltmmProcessors ltmmProcessors = mPlayer.VideoProcessors;
            for (int i = 0; i < ltmmProcessors.Count; ++i)
            {
                if (ltmmProcessors.Item(i).FriendlyName.Equals(FriendlyName))
                {
                    ret = mPlayer.SelectedVideoProcessors.Count;
                    mPlayer.SelectedVideoProcessors.Add(ltmmProcessors.Item(i), 0);
                }
            }
            return ret;
        }

        #region Player Functions

        public void Play()
        {
            mPlayer.Run();
        }

        public void Stop()
        {
            // Stop is issued only from the paused or running state; in any other state the call
            // does nothing.
            if (mPlayer.State == (int)PlayState.Paused || mPlayer.State == (int)PlayState.Running)
            {
                mPlayer.Stop();
            }
        }

        public int CurrentFramePosition
        {
            get { return mPlayer.CurrentFramePosition; }
        }

        public double CurrentFrameTime
        {
            get { return mPlayer.CurrentPosition; }
        }

        public void Pause()
        {
            mPlayer.Pause();
        }

        public void SeekToEnd()
        {
            mPlayer.SeekEnd();
        }

        public void SeekToStart()
        {
            mPlayer.SeekStart();
        }

        /// <summary>
        /// Only the upper end is clamped: with a duration of 10.0, a request of 12.5 seeks to 10.0,
        /// while negative times pass through unchanged.
        /// </summary>
        public void SeekToTime(double timeInSeconds)
        {
            if (timeInSeconds > mPlayer.Duration)
                timeInSeconds = mPlayer.Duration;

            mPlayer.CurrentPosition = timeInSeconds;
        }

        /// <summary>
        /// The direction decides which capability is needed. From frame 100, a target of 50 or 100
        /// needs backward seeking and 150 needs forward seeking. Without that capability the call
        /// returns silently. The target is then clamped to FrameDuration.
        /// </summary>
        public void SeekToFrame(int frameNumber)
        {
            if (mPlayer.CurrentFramePosition < frameNumber)
            {
                if (!CanSeekForward)
                    return;
            }
            else
            {
                if (!CanSeekBackward)
                    return;
            }

            if (frameNumber > mPlayer.FrameDuration)
                frameNumber = mPlayer.FrameDuration;

            mPlayer.CurrentFramePosition = frameNumber;
        }

        /// <summary>
        /// A nonzero result from CheckSeekingCapabilities means the capability is present.
        /// SeekToFrame uses the two position checks, not the step checks.
        /// </summary>
        public bool CanSeekForward
        {
            get{	return mPlayer.CheckSeekingCapabilities((int)Interop.LTMMLib.ltmmPlay_SeekingCapability.paCanseekPositionForward) != 0;}
        }

        public bool CanSeekBackward
        {
            get { return mPlayer.CheckSeekingCapabilities((int)Interop.LTMMLib.ltmmPlay_SeekingCapability.paCanseekPositionBackward) != 0; }
        }

        public bool CanSeekFrameForward
        {
            get { return mPlayer.CheckSeekingCapabilities((int)Interop.LTMMLib.ltmmPlay_SeekingCapability.paCanstepPositionForward) != 0; }
        }

        public bool CanSeekFrameBackward
        {
            get { return mPlayer.CheckSeekingCapabilities((int)Interop.LTMMLib.ltmmPlay_SeekingCapability.paCanstepPositionBackward) != 0; }
        }


        #endregion Play functions

        #region Player Element Functions

        public bool Selected
        {
            get { return mSelected; }
            // Setting true builds a new listener and routes the player's notifications to
            // PlayerMessage. Setting false resets the player's source and detaches the handler.
            set 
            {
                mSelected = value;
                if (mSelected)
                {
                    mMessageEvents = new MessageEvents();
                    mMessageEvents.WatchMessage(WM_PLAYER_NOTIFY);
                    mMessageEvents.MessageReceived += new EventHandler<MessageReceivedEventArgs>(PlayerMessage);
                    mPlayer.SetNotifyWindow((int)mMessageEvents.WindowHandle, WM_PLAYER_NOTIFY);

                    // Boolean.Parse throws if DeinterlacePlayer is missing or is not true/false.
                    // ShowDeinterlaceDialog is read only when deinterlacing is on.
                    if (Boolean.Parse(ConfigurationManager.AppSettings["DeinterlacePlayer"]))
                    {
                        this.AddDeinterlaceFilter();
                        if (Boolean.Parse(ConfigurationManager.AppSettings["ShowDeinterlaceDialog"]))
                        {
                            mPlayer.ShowDialog((int)Interop.LTMMLib.ltmmPlay_Dialog.paDialogPropertypages, 0);
                        }
                    }

                }
                else
                {
                    mPlayer.ResetSource();
                    if (mMessageEvents != null)
                    {
                        // A new delegate for the same method and instance compares equal, so this
                        // removes the handler added on select.
                        mMessageEvents.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(PlayerMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the listener's captured context, and notification kinds not listed are ignored.
        /// </summary>
        public void PlayerMessage(object sender, MessageReceivedEventArgs e)
        {
            System.Windows.Forms.Message m = e.Message;

            switch ((Interop.LTMMLib.ltmmPlay_Notify)(int)m.WParam)
            {
                case Interop.LTMMLib.ltmmPlay_Notify.paNotifyError:
                    if (this.PlayerError != null)
                    {
                        PlayerErrorEventArgs eventArgs = new PlayerErrorEventArgs();
                        eventArgs.errorcode = (int)m.LParam;

                        PlayerError(this, eventArgs);
                    }
                    break;
                case Interop.LTMMLib.ltmmPlay_Notify.paNotifyStateChanged:
                    if (this.PlayerStateChanged != null)
                    {
                        PlayerStateChangedEventArgs eventArgs = new PlayerStateChangedEventArgs();
                        // LParam packs two 16-bit state codes: the high half is the previous state
                        // and the low half is the new one. For example, 0x00020001 gives previous
                        // 2 and new 1.
                        eventArgs.previousState = (PlayState)(((Int32)m.LParam) >> 16);
                        eventArgs.newState = (PlayState)((Int32)m.LParam & 0x0000FFFF);

                        PlayerStateChanged(this, eventArgs);
                    }
                    break;
                case Interop.LTMMLib.ltmmPlay_Notify.paNotifyTick:
                    if (this.PlayerTrackingPositionChanged != null)
                    {
                        PlayerTrackingPositionChangedEventArgs eventArgs = new PlayerTrackingPositionChangedEventArgs();
                        // LParam is taken as the new tracking position.
                        eventArgs.newPosition = (int)m.LParam;
                        PlayerTrackingPositionChanged(this, eventArgs);
                    }
                    break;
                case Interop.LTMMLib.ltmmPlay_Notify.paNotifyStart:
                    // Unlike the other cases, the arguments are built even when there are no
                    // subscribers. LParam's high half is the previous ending position and its low
                    // half the start position; for example, 0x00640032 gives 100 and 50.
                    PlayerTrackingSelectionChangedEventArgs eArgs = new PlayerTrackingSelectionChangedEventArgs();
                    eArgs.prevEndingPosition = ((Int32)m.LParam) >> 16;
                    eArgs.startPosition = (((Int32)m.LParam) & 0x0000FFFF) & Int32.MaxValue;
                    if (PlayerTrackingSelectionChanged != null)
                        PlayerTrackingSelectionChanged(this, eArgs);
                    break;
                default:
                    break;
            }

        }


        #endregion player element functions
    }
}

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Data.SqlServerCe;
using System.Linq;
using Microsoft.VisualBasic.Logging;

namespace Base
{
    /// <summary>
    /// Singleton class to handle all output from the program
    /// </summary>
    public class Sysout
    {
        private NotifyIcon mNotificationIcon;
        private MessageBar mMessageBar;
        /// <summary>
        /// Static, so the choice is shared across the process rather than tied to the singleton.
        /// </summary>
        private static System.Windows.Forms.AutoScaleMode mGlobalAutoScaleMode = AutoScaleMode.Dpi; // Makes new forms have auto scale by default

        private object sysoutLock = new object();
        private static Form mMainForm;
        private static IntPtr mFocusedControlHwnd;

        /// <summary>
        /// Ring buffer of the last 500 messages. gBufferPosition is the next slot to overwrite.
        /// </summary>
        public static string[] gSysoutBuffer = new string[kNumSysoutLines];
        public static int gBufferPosition = 0;

        private const int kNumSysoutLines = 500;
        private static List<FlashControlData> mFlashData;
        /// <summary>
        /// A flash lasts 20 timer ticks. At a 100 ms interval this is about 2 seconds.
        /// </summary>
        private const int kFlashTime = 20;
        private static System.Windows.Forms.Timer mFlashTimer = new System.Windows.Forms.Timer();

        private delegate void FlashControlCallback(Control inControl);

        /// <summary>
        /// Constructor
        /// </summary>
        public Sysout()
        {
            FileLogTraceListener FileListener;

            // Remove file log if too big and start a new one.
            if (System.IO.File.Exists(Application.UserAppDataPath + System.IO.Path.DirectorySeparatorChar + "EW4AppLog.log") &&
                new System.IO.FileInfo(Application.UserAppDataPath + System.IO.Path.DirectorySeparatorChar + "EW4AppLog.log").Length > 2048)
            {
                System.IO.File.Delete(Application.UserAppDataPath + System.IO.Path.DirectorySeparatorChar + "EW4AppLog.log");
            }
            FileListener = new FileLogTraceListener("EW4AppLog");
            FileListener.Location = LogFileLocation.LocalUserApplicationDirectory;
            FileListener.BaseFileName = "EW4AppLog";
            Trace.Listeners.Add(FileListener);

            mFlashData = new List<FlashControlData>();
            mFlashTimer.Tick += new EventHandler(mFlashTimer_Tick);
            mFlashTimer.Interval = 100;

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit); // force complete "flush" on close
        }

        /// <summary>
        /// Create the singleton if it isn't already created and return a pointer to it
        /// </summary>
        /// <returns>Singleton of Sysout</returns>
        public static Sysout Get()
        {
            return Nested.instance;
        }

        /// <summary>
        /// Externally provide a MessageBar
        /// </summary>
        public MessageBar MessageBar
        {
            get { return mMessageBar; }
            set { mMessageBar = value; }
        }

        /// <summary>
        /// Get/Set the main form
        /// </summary>
        public static Form MF
        {
            get { return mMainForm; }
            set { mMainForm = value; }
        }

        /// <summary>
        /// Global autoscale mode
        /// </summary>
        public static System.Windows.Forms.AutoScaleMode GlobalAutoScaleMode
        {
            get { return mGlobalAutoScaleMode; }
            set { mGlobalAutoScaleMode = value; }
        }

        public static IntPtr FocusedControlHwnd
        {
            get { return mFocusedControlHwnd; }
            set { mFocusedControlHwnd = value; }
        }

        /// <summary>
        /// Display a message (to user) 
        /// </summary>
        /// <param name="inSeverity">Severity</param>
        /// <param name="inMessage">Message</param>
        /// <returns>True is everything went fine</returns>
        public bool DisplayUserMessage(EMessageSeverity inSeverity, string inMessage)
        {
            // These severities also flash the message bar to catch the user's attention.
            bool bUserInteractionRequired = inSeverity == EMessageSeverity.eError || inSeverity == EMessageSeverity.eFatal || inSeverity == EMessageSeverity.eIncorrectData;
            DateTime time = DateTime.Now;
            
            string message = time.ToString() + " " + inMessage;

            // This is where the file trace listener is used:
            Trace.WriteLine(message);

            Image massageIcon; // Display an icon next to the message which corresponds to its severity

            switch (inSeverity)
            {
                case EMessageSeverity.eInformational: 
                    massageIcon = SystemIcons.Information.ToBitmap();
                    break;
                case EMessageSeverity.eWarning:
                case EMessageSeverity.eIncorrectData:
                    massageIcon = SystemIcons.Warning.ToBitmap();
                    break;
                case EMessageSeverity.eError:
                case EMessageSeverity.eFatal:
                    massageIcon = SystemIcons.Error.ToBitmap();
                    break;
                default:
                    massageIcon = SystemIcons.Information.ToBitmap();
                    break;
            }

            if (MessageBar != null)
            {
                MessageBar.AppendMessage(message, massageIcon);
            }
            else
            {
                MethodInvoker showBalloon = delegate
                {
                    // Create an icon in the system tray if it doesn't already exist
                    if (mNotificationIcon == null)
                    {
                        mNotificationIcon = new NotifyIcon();
                        mNotificationIcon.Icon = SystemIcons.Information;
                        mNotificationIcon.Visible = true;
                    }

                    switch (inSeverity)
                    {
                        case EMessageSeverity.eInformational:
                            mNotificationIcon.ShowBalloonTip(5000, "Message", inMessage, ToolTipIcon.Info);
                            break;

                        case EMessageSeverity.eWarning:
                        case EMessageSeverity.eIncorrectData:
                            mNotificationIcon.ShowBalloonTip(5000, "Message", inMessage, ToolTipIcon.Warning);
                            break;

                        case EMessageSeverity.eError:
                        case EMessageSeverity.eFatal:
                            mNotificationIcon.ShowBalloonTip(5000, "Message", inMessage, ToolTipIcon.Error);
                            break;

                        default:
                            mNotificationIcon.ShowBalloonTip(5000, "Message", inMessage, ToolTipIcon.None);
                            break;
                    }
                };
                // Under Mono the tray icon and each balloon are windows made on the calling thread, and one made on
                // another thread takes the X events the main thread waits for, which hangs the program: there they
                // are made on the main window's thread (the first open form), without waiting, as it may wait on this one.
                if (Type.GetType("Mono.Runtime") != null && Application.OpenForms.Count > 0 && Application.OpenForms[0].InvokeRequired)
                    Application.OpenForms[0].BeginInvoke(showBalloon);
                else
                    showBalloon();
            }

            // Save this message in the log
            gSysoutBuffer[gBufferPosition] = message;
            // Wraps around, so entry 500 overwrites slot 0.
            gBufferPosition = (gBufferPosition + 1) % kNumSysoutLines;

            // If an incorrect state needs to be observed, the status bar of the main form will blink its background
            if (bUserInteractionRequired && MessageBar != null)
            {
                FlashControl(MessageBar.TextControl);
            }
            
            return true;
        }
 
        /// <summary>
        /// Always logs and shows the message first, then optionally shows a message box. Success is
        /// false only when OK/Cancel is cancelled.
        /// </summary>
        public bool DisplayUserMessage(EMessageSeverity inSeverity, EDUMOptions inOptions, string inMessage, string inCaption)
        {
            DisplayUserMessage(inSeverity, inMessage);

            bool success = true;
            Control owner = MF;

            // this is a workaround to enable the error messagebox in BeamProfile without MF
            if (MF == null || MF.IsDisposed || MF.Disposing) {
                owner = null;
            }

            switch (inOptions)
            {
                case EDUMOptions.eConfirmDialog:
                    MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK;
                    MessageBox.Show(owner, inMessage, inCaption, messageBoxButtons);
                    break;

                case EDUMOptions.eOKCancelDialog:
                    MessageBoxButtons buttons = MessageBoxButtons.OKCancel;
                    success = MessageBox.Show(owner, inMessage, inCaption, buttons) == DialogResult.OK;
                    break;
            }

            return success;
        }

        public static void FlashControl(Control inControl)
        {
            FlashControl(inControl, Color.Gold);
        }

        public static void FlashControl(Control inControl, Color inFlashColor)
        {
            // If the call was made from another thread than the gui thread
            if (MF != null && MF.InvokeRequired)
            {
                FlashControlCallback callBack = new FlashControlCallback(FlashControl);
                MF.Invoke(callBack, new object[] { inControl });
            }
            else
            {
                bool inControlAlreadyFlashing = false;
                // Flashing an already flashing control restarts its count but keeps its first
                // original colour and flash colour.
                foreach (FlashControlData fcData in mFlashData)
            {
                if (fcData.FlashControl == inControl)
                    {
                        fcData.Ticks = kFlashTime;
                        inControlAlreadyFlashing = true;
                        break;
                    }
                }

                if (!inControlAlreadyFlashing)
                {
                    FlashControlData fcData = new FlashControlData();
                    fcData.FlashControl = inControl;
                    fcData.OrigColor = inControl.BackColor;
                    fcData.FlashColor = inFlashColor;
                    fcData.Ticks = kFlashTime;
                    mFlashData.Add(fcData);
                }

                if (!mFlashTimer.Enabled)
                    mFlashTimer.Start();
            }
        }

        private static void mFlashTimer_Tick(object sender, EventArgs e)
        {
            // Items are removed while looping, so i is stepped back after RemoveAt.
            for (int i = 0; i < mFlashData.Count; i++)
            {
                FlashControlData fcData = mFlashData[i];
                fcData.Ticks--;

                if (fcData.Ticks <= 0)
                {
                    // Restores the colour that was saved when the flash started.
                    fcData.FlashControl.BackColor = fcData.OrigColor;
                    mFlashData.RemoveAt(i);
                    i--;
                }
                else
                {
                    // Blends back and forth three times over the 20 ticks. At ticks 20, 10/3, and
                    // so on, the factor is 1, which is the original colour.
                    double blendFactor = 0.5 + 0.5 * Math.Cos(6 * Math.PI * fcData.Ticks / kFlashTime);
                    Color c = Color.FromArgb(
                        (int)(fcData.OrigColor.R * blendFactor + fcData.FlashColor.R * (1 - blendFactor)),
                        (int)(fcData.OrigColor.G * blendFactor + fcData.FlashColor.G * (1 - blendFactor)),
                        (int)(fcData.OrigColor.B * blendFactor + fcData.FlashColor.B * (1 - blendFactor)));
                    fcData.FlashControl.BackColor = c;
                }

                fcData.FlashControl.Refresh();
            }
            if (mFlashData.Count == 0)
                mFlashTimer.Stop();
        }
        public class FlashControlData
        {
            public int Ticks;
            public Control FlashControl;
            public Color OrigColor;
            public Color FlashColor;
        }

        public void Flush()
        {
            Trace.WriteLine("Flushing all log buffers");
            Trace.Flush();
        }

        private void Application_ApplicationExit(object sender, System.EventArgs e)
        {
            Trace.WriteLine("EW4 application exiting");
            Trace.Flush();
        }

        /// <summary>
        /// Holder for lazy, thread-safe creation of the singleton through the static constructor.
        /// </summary>
        private class Nested
        {
            internal static readonly Sysout instance;

            static Nested()
            {
                instance = new Sysout();
            }
        }
    }
}

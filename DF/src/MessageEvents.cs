/*
 * Turns chosen window messages into .NET events raised on a synchronization context. MessageEvents
 * lazily creates a hidden form, captures the current context, and exposes the form's handle for
 * native code to send messages to. WatchMessage adds message IDs to the form's set. The form's
 * WndProc posts a MessageReceived event for each registered message it receives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Message = System.Windows.Forms.Message;

namespace DF
{
    /*
    *  Listen for user windows messages as standard .Net events 
    */

    public class MessageReceivedEventArgs : EventArgs
    {
        private readonly Message _message;

        public MessageReceivedEventArgs(Message message)
        {
            _message = message;
        }

        public Message Message
        {
            get { return _message; }
        }
    }

    public class MessageEvents
    {
        private MessageWindow _window;
        /// <summary>
        /// Captured when the window is first created. Events are posted here, so the thread that
        /// creates the window decides where handlers run.
        /// </summary>
        private SynchronizationContext _context; 
        private object _lock = new object();
        private IntPtr _windowHandle = IntPtr.Zero;
        
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public MessageEvents()
        {
            EnsureInitialized();
        }

        public void WatchMessage(int message)
        {
            EnsureInitialized();
            _window.RegisterEventForMessage(message);
        }

        public IntPtr WindowHandle
        {
            get 
            { 
                EnsureInitialized();
                return _windowHandle;
            }
        }

        /// <summary>
        /// Creates the form and its handle at most once, under the lock. Reading Handle creates the
        /// native window on the calling thread.
        /// </summary>
        private void EnsureInitialized()
        {
            lock (_lock)
            {
                if (_window == null)
                {
                    _context = System.ComponentModel.AsyncOperationManager.SynchronizationContext;

                    _window = new MessageWindow(this);
                    _windowHandle = _window.Handle;
                }
            }
        }

        private class MessageWindow : System.Windows.Forms.Form
        {
            private MessageEvents mMessageEvents;
            private ReaderWriterLock _lock = new ReaderWriterLock();
            private Dictionary<int, bool> _messageSet = new Dictionary<int, bool>();
            
            public MessageWindow(MessageEvents messageEvents)
            {
                mMessageEvents = messageEvents;
            }

            public void RegisterEventForMessage(int messageID)
            {
                _lock.AcquireWriterLock(-1);
                _messageSet[messageID] = true;
                _lock.ReleaseWriterLock();
            }

            protected override void WndProc(ref Message m)
            {
                _lock.AcquireReaderLock(-1);
                // Only membership matters; the bool values are never read.
                bool isRegistered = _messageSet.ContainsKey(m.Msg);
                _lock.ReleaseReaderLock();

                // If this is a message someone is interested in, raise 
                // an event asynchronously in that context.
                if (isRegistered == true)
                {
                    // The message is passed as the post state, and MessageReceived is read when
                    // the callback runs, with a null sender. base.WndProc still handles every
                    // message.
                    mMessageEvents._context.Post(state =>
                        {
                            EventHandler<MessageReceivedEventArgs> chained
                                = mMessageEvents.MessageReceived;

                            if (chained != null)
                            {
                                chained(null, new MessageReceivedEventArgs((Message)state));
                            }
                        }, m);
                }

                base.WndProc(ref m);
            }
        }
    } 
}

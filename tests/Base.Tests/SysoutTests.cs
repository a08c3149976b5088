/*
 * Checks that a warning raised on a worker thread is shown as a balloon window that belongs to the
 * thread running the main form's message loop. A dedicated thread runs the form, and once the form
 * is shown a worker raises the message. A Windows Forms timer then polls the open forms for the
 * balloon, records which thread owns it, removes the tray icon and closes the form so
 * Application.Run returns.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Base.Tests
{
    /// <summary>Messages shown where no message bar is set: as tray balloons.</summary>
    public class SysoutTests
    {
        // Under Mono a balloon is a window; one made on the worker thread hung the program.
        [Fact]
        public void AWorkerThreadsMessageIsShownByTheMainWindowsThread()
        {
            bool madeOnMainThread = false;
            Thread ui = new Thread(() =>
            {
                Form main = new Form();
                main.Shown += (s, e) => new Thread(() => Sysout.Get().DisplayUserMessage(EMessageSeverity.eWarning, "from a worker")).Start();
                System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
                poll.Tick += (s, e) =>
                {
                    Form balloon = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "from a worker");
                    if (balloon == null)
                        return;
                    madeOnMainThread = !balloon.InvokeRequired;
                    ((IDisposable)typeof(Sysout).GetField("mNotificationIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Sysout.Get())).Dispose();
                    main.Close();
                };
                Application.Run(main);
            }) { IsBackground = true };
            ui.Start();
            // The thread is a background thread, so a hung loop cannot keep the test process alive
            // once the 20-second join gives up.
            Assert.True(ui.Join(20000), "the main window stopped answering");
            Assert.True(madeOnMainThread);
        }
    }
}

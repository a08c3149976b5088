using System;
using System.Drawing;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Modal "please wait" box shown by CommandStack.BackgroundPushAndDo while a command runs on a
    /// worker thread; the worker closes it with ThreadSafeClose.
    /// </summary>
    public class BusyDialog : Form
    {
        private volatile bool mDone;

        public BusyDialog()
        {
            Text = "Working";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 70);
            Label label = new Label();
            label.Text = "Please wait...";
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Dock = DockStyle.Top;
            ProgressBar bar = new ProgressBar();
            bar.Style = ProgressBarStyle.Marquee;
            bar.Dock = DockStyle.Bottom;
            Controls.Add(label);
            Controls.Add(bar);
        }

        /// <summary>
        /// Closes the box from any thread. The worker may finish before the box is shown; it then
        /// closes as soon as it appears.
        /// </summary>
        public void ThreadSafeClose()
        {
            mDone = true;
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(Close));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (mDone)
                Close();
        }
    }
}

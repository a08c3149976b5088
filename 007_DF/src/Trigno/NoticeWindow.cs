using System;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// A small borderless "please wait" window shown while the caller blocks (base reset, sensor
    /// wake-up). The calls come from the UI thread or from worker threads; a worker's call is
    /// carried over to the thread that owns the open forms.
    /// </summary>
    internal static class NoticeWindow
    {
        public static Form Show(string text)
        {
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner != null && owner.InvokeRequired)
                return (Form)owner.Invoke(new Func<string, Form>(Show), text);

            Form f = new Form();
            f.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            f.ControlBox = false;
            f.ShowInTaskbar = false;
            f.TopMost = true;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.ClientSize = new Size(300, 60);
            f.Text = "Trigno Base";
            Label l = new Label();
            l.Dock = DockStyle.Fill;
            l.TextAlign = ContentAlignment.MiddleCenter;
            l.Text = text;
            f.Controls.Add(l);
            f.Show();
            f.Refresh();
            return f;
        }

        public static void Close(Form f)
        {
            if (f == null || f.IsDisposed)
                return;
            if (f.InvokeRequired)
            {
                f.Invoke(new Action<Form>(Close), f);
                return;
            }
            f.Close();
            f.Dispose();
        }
    }
}

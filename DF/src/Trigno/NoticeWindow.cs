using System;
using System.Drawing;
using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// A small "please wait" window shown while the calling thread blocks (base reset, sensor
    /// wake-up). It is made and painted on the calling thread, which may be a worker, and closed
    /// from there again.
    /// </summary>
    internal static class NoticeWindow
    {
        public static Form Show(string text)
        {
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
            f.Close();
            f.Dispose();
        }
    }
}

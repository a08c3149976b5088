using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Tells the user to wait while the base is started briefly so that idle sensors wake up.
    /// </summary>
    public static class WakeFromIdleDialog
    {
        private static Form dialog;

        public static void ShowWakeFromIdleDialog()
        {
            if (dialog == null || dialog.IsDisposed)
                dialog = NoticeWindow.Show("Waking the sensors, please wait...");
        }

        public static void CloseWakeFromIdleDialog()
        {
            NoticeWindow.Close(dialog);
            dialog = null;
        }
    }
}

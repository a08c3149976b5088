using System.Windows.Forms;

namespace DF.Trigno
{
    /// <summary>
    /// Tells the user to wait while the base resets; BaseComms shows it around the pause after a
    /// reset command.
    /// </summary>
    public static class BaseResetDialog
    {
        private static Form dialog;

        public static void ShowResetDialog()
        {
            if (dialog == null || dialog.IsDisposed)
                dialog = NoticeWindow.Show("Resetting the wireless base, please wait...");
        }

        public static void CloseResetDialog()
        {
            NoticeWindow.Close(dialog);
            dialog = null;
        }
    }
}

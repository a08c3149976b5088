/*
 * Entry point: stops with an error box if WS reports another instance already talking to the base,
 * otherwise runs BaseControlWindow as the main form.
 */
using System;
using System.Windows.Forms;
using DF.Trigno;

namespace SensorBaseControl
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                if (WS.InstanceRunning())
                {
                    MessageBox.Show("Another program is already communicating with the Trigno base.", "Error Loading Trigno Base Driver", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new BaseControlWindow());
            }
            catch (Exception e)
            {
                // Any exception from the check or the message loop ends the program after showing
                // its message and stack trace.
                MessageBox.Show(e.Message + e.StackTrace.ToString());
            }
        }

    }
}

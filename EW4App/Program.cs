using System;
using System.Threading;
using System.Windows.Forms;
using Base;
using DF;

namespace EW4App
{
    static class Program
    {
        /// <summary>
        /// Starts the parts through the sequencer, loads the test into the main window and runs it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An exception on the UI thread is shown and kept as a crash report, and the program
            // goes on.
            Application.ThreadException += delegate (object sender, ThreadExceptionEventArgs e)
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eError, e.Exception.ToString());
                CustomerSupport.ReportCrash(e.Exception.ToString());
            };

            MainWindow mainWindow = new MainWindow();
            new TestSequencer(mainWindow).Run();
            mainWindow.LoadTest();
            Application.Run(mainWindow);
        }
    }
}

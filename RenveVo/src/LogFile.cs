using System;
using System.IO;

namespace RenveVo {
    /// <summary>
    /// Define a logging file, a orientation is: appdata directory in local
    /// </summary>
    public class LogFile {
        /// <summary>
        /// Resolves to the roaming application data folder of the current user; every call appends
        /// to this one file, so it grows without bound across runs.
        /// </summary>
        private static readonly string LOG_FILENAME = Path.Combine (
            System.Environment.GetFolderPath (System.Environment.SpecialFolder.ApplicationData),
            "MyLogFile.txt");

        /// <summary>
        /// A logging method hat begin the error log filename with MyLogFile.txt
        /// </summary>
        /// <param name="msg">error message to be saved to the log file</param>
        public static void LogMsg (string msg) {
            // Prefixes each entry with the local time in general date format and ends it with a
            // newline so entries stay one per line.
            msg = String.Format ("{0:G}: {1}{2}", System.DateTime.Now, msg, Environment.NewLine);
            Console.WriteLine ("log file path is" + LOG_FILENAME);
            // Creates the file on first use; any IO failure here propagates to the caller, which
            // in the merge and single-file paths is not caught.
            File.AppendAllText (LOG_FILENAME, msg);
        }
    }
}

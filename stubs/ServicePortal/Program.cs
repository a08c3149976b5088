// Console start of the web service stand-in (see WebService.cs):
//   mono ServicePortal.exe [reportFile] [baseVersions]
// reportFile: where each ReportSensorUsage received is appended (default ReceivedReports.log in
// the current folder); baseVersions: what GetCurrentBaseVersion returns (default the version
// list SensorBaseControl falls back on). Runs until the process is ended.
using System;
using System.Threading;

namespace ServicePortal
{
    static class Program
    {
        static void Main(string[] args)
        {
            string reportFile = args.Length > 0 ? args[0] : "ReceivedReports.log";
            string baseVersions = args.Length > 1 ? args[1] : "2906,1502,0801,2003,0900";

            new WebService(reportFile, baseVersions).Start();
            Console.WriteLine("Serving {0} on {1}, reports to {2}", baseVersions, WebService.Prefix + "WebService.asmx", reportFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

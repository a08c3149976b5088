/*
 * Runs the base control window twice against one simulated base and a report service started as a
 * separate process, then checks the usage report that the service logged. The XDG config and data
 * variables point at a new temporary folder, so saved usage starts empty and only these two runs
 * add to it. The first run must close before the second starts, because the second run reports
 * what the first one saved. The test then polls the service's log for a report on this base and
 * compares its per-sensor arrays.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace SensorBaseControl.Tests
{
    /// <summary>
    /// The base control program (SensorBaseControl) against the stand-in base and the stand-in web service
    /// (stubs/ServicePortal), the service started from its build folder.
    /// </summary>
    public class SensorUsageReportTests
    {
        /// <summary>
        /// Goes four folders up from the test assembly's folder; the service executable is looked
        /// up below this root.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>
        /// Builds the window by reflection and runs it on this thread, so its handlers only run
        /// while the loop below pumps messages.
        /// </summary>
        static void RunWindow(Type windowType)
        {
            Form window = (Form)Activator.CreateInstance(windowType);
            window.Show();
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps for a fixed three seconds, so the window's start-up work can finish before it
            // is closed; the short sleep keeps the loop from spinning.
            while (watch.Elapsed.TotalSeconds < 3)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            window.Close();
        }

        /// <summary>
        /// Every element name is qualified with the report's XML namespace, because unqualified
        /// names would match nothing; a missing element makes Element return null and the call then
        /// throws.
        /// </summary>
        static int[] Ints(XElement report, string name)
        {
            XNamespace ns = "http://data.evrelix.com/";
            return report.Element(ns + name).Elements(ns + "int").Select(e => (int)e).ToArray();
        }

        [Fact]
        public void BaseControlProgramReportsUsageSavedAtCloseOnItsNextStart()
        {
            // A unique folder name keeps runs from sharing saved usage.
            string home = Path.Combine(Path.GetTempPath(), "SensorUsageReport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            // One base with serial address F0F1F2 (BID-0258) and sensors 4711 in slot 1, 4712 in slot 4.
            string bases = Path.Combine(home, "SimulatedBases.xml");
            File.WriteAllText(bases, "<SimulatedBases><Base Serial=\"F0F1F2\"><Sensor Slot=\"1\" Serial=\"4711\" /><Sensor Slot=\"4\" Serial=\"4712\" /></Base></SimulatedBases>");
            Environment.SetEnvironmentVariable("TRIGNO_BASES", bases);

            string received = Path.Combine(home, "ReceivedReports.log");
            string service = Path.Combine(Root, "stubs", "ServicePortal", "bin", "Debug", "ServicePortal.exe");
            // Standard output is redirected so the first line can be read; the log path is passed
            // to the service as its argument.
            Process portal = Process.Start(new ProcessStartInfo("mono", "\"" + service + "\" \"" + received + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // ReadLine blocks until the service prints its first line, so the window never
                // runs before the service is listening.
                Assert.StartsWith("Serving", portal.StandardOutput.ReadLine());
                Type windowType = typeof(SensorBaseControl.BaseControlWindow);

                // The first run sees the sensors and saves their usage on closing; the second
                // reports it as it starts.
                RunWindow(windowType);
                RunWindow(windowType);

                XElement report = null;
                Stopwatch watch = Stopwatch.StartNew();
                // Polls for up to ten seconds; a line counts only if it is a whole report for this
                // base, and the last such line is kept.
                while (report == null && watch.Elapsed.TotalSeconds < 10)
                {
                    Thread.Sleep(100);
                    if (File.Exists(received))
                        report = File.ReadAllLines(received).Where(l => l.Contains("<baseID>BID-0258</baseID><sid>") && l.EndsWith("</ReportSensorUsage>"))
                            .Select(l => XElement.Parse(l)).LastOrDefault();
                }
                Assert.NotNull(report);
                Assert.Equal(new[] { 4711, 4712 }, Ints(report, "sid"));
                // Slots 1 and 4 are reported as 0 and 3, so sensor numbers are zero-based.
                Assert.Equal(new[] { 0, 3 }, Ints(report, "sensorNumber"));
                Assert.Equal(new[] { 1, 1 }, Ints(report, "powerOnCount"));
                // Use times depend on how long each run lasted, so only one value per sensor is
                // required.
                Assert.Equal(2, Ints(report, "sensorUseTimeSeconds").Length);
            }
            finally
            {
                // Killing the service in finally stops it from outliving a failed assertion.
                portal.Kill();
            }
        }
    }
}

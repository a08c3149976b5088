using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Base.Tests
{
    /// <summary>
    /// The command stack with the system and user commands, the export and import of test runs,
    /// and printing, as the application's menus call them.
    /// </summary>
    public class CommandExportPrintTests
    {
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "BaseCalls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static T Find<T>(Control inParent, string inText) where T : Control
        {
            foreach (Control c in inParent.Controls)
            {
                T found = c is T && c.Text == inText ? (T)c : Find<T>(c, inText);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void CommandsAddModifyAndDeleteSystemsAndUsersAndAFailedCommandIsNotPushed()
        {
            DatabaseTests.Open();
            CommandStack stack = CommandStack.Get();
            DBSystemItem system = new DBSystemItem("Lab PC 7");
            stack.PushAndDo(new SystemCmdAddSystem(system));
            system.SystemLocation = "Gait lab";
            stack.PushAndDo(new SystemCmdModifySystem(system));
            Assert.Equal("Gait lab", DB.Get().SystemCollection.FindItemByName("Lab PC 7").SystemLocation);
            stack.PushAndDo(new SystemCmdDeleteSystem(system));
            Assert.Null(DB.Get().SystemCollection.FindItemByName("Lab PC 7"));

            DBUserItem user = new DBUserItem("Subject 12");
            stack.PushAndDo(new UserCmdAddUser(user));
            user.LastName = "Moe";
            stack.PushAndDo(new UserCmdModifyUser(user));
            Assert.Equal("Moe", DB.Get().UserCollection.FindItemByName("Subject 12").LastName);
            stack.PushAndDo(new UserCmdDeleteUser(user));
            Assert.Null(DB.Get().UserCollection.FindItemByName("Subject 12"));
            Assert.IsType<UserCmdDeleteUser>(stack.Peek());

            // A command whose Do throws stays off the stack.
            int count = stack.Count;
            Assert.Throws<FileNotFoundException>(() => stack.PushAndDo(new XMLImportCmd(Path.Combine(NewFolder(), "none.emtx"))));
            Assert.Equal(count, stack.Count);
            // Also behind the busy dialog: the exception comes back to the caller and the dialog closes.
            Assert.Throws<FileNotFoundException>(() => stack.BackgroundPushAndDo(new XMLImportCmd(Path.Combine(NewFolder(), "none.emtx"))));
            Assert.Equal(count, stack.Count);
        }

        [Fact]
        public void ProjectsTestRunExportsReadBackAndItsZipHoldsTheDataFilesThere()
        {
            DatabaseTests.Open();
            string dir = NewFolder();
            string data = Path.Combine(dir, "squat.hpf");
            File.WriteAllText(data, "samples");
            DBProjectItem project = new DBProjectItem("Squat study", "", 0);
            DB.Get().ProjectCollection.Add(project);
            DBTestDescription test = new DBTestDescription("Squat test");
            DB.Get().TestDescriptionCollection.Add(test);
            DBUserItem subject = new DBUserItem("Subject 31");
            DB.Get().UserCollection.Add(subject);
            DBTestRun run = new DBTestRun("Squat 1", "", test.Key, 0, project.Key, "4 sensors", 0, subject.Key, DBTestRun.ECompletionCode.eRunOK);
            DB.Get().TestRunCollection.Add(run);
            DBSetRun set = new DBSetRun("Set 1", "", run.Key, 1, DBSetRun.ECompletionCode.eSetOK);
            DB.Get().SetRunCollection.Add(set);
            DBRepRun rep = new DBRepRun("Rep 1", "", set.Key, 1, DBRepRun.ECompletionCode.eRepOK);
            DB.Get().RepRunCollection.Add(rep);
            DBDataset dataset = new DBDataset(run, set, rep);
            DB.Get().DatasetCollection.Add(dataset);
            DB.Get().FileMappingCollection.Add(new DBFileMapping("squat", "", dataset.Key, true, false, data));
            DB.Get().FileMappingCollection.Add(new DBFileMapping("lost", "", dataset.Key, true, false, Path.Combine(dir, "lost.hpf")));
            // A project that is not in the database is not found.
            Assert.Null(DB.Get().ProjectCollection.FindItemByKey(project.Key + 1000));

            DBExportCmd export = new DBExportCmd("squats", dir);
            foreach (DBTestRun r in DB.Get().TestRunCollection.FindForProject(project))
                export.TestRuns.Add(r.Name, r);
            // Behind the busy dialog, on a worker thread.
            CommandStack.Get().BackgroundPushAndDo(export);
            Assert.Same(export, CommandStack.Get().Peek());

            XMLImportCmd import = new XMLImportCmd(export.TargetFilePath);
            import.Do();
            TestRunExport back = import.ExportCollection.Single().Value;
            // The subject goes with the run, all but the picture.
            Assert.Equal(new object[] { "Squat 1", "4 sensors", "Squat test", "Subject 31", 1, 1, dataset.Name },
                new object[] { back.TestRun.Name, back.TestRun.TestConfigName, back.TestDescription.Name, back.TestSubject.Name, back.SetRuns.Single().SetNum,
                    back.RepRuns.Single().RepNum, back.Datasets.Single().Name });
            Assert.Equal(new[] { data, Path.Combine(dir, "lost.hpf") }, back.FileMappings.Select(f => f.FullFilePath));

            // The zip takes the export and the data files that exist; the export names them beside itself.
            export.MakeZip = true;
            export.Do();
            Assert.False(File.Exists(export.TargetFilePath));
            using (ZipFile zip = new ZipFile(Path.Combine(dir, "squats.zip")))
            {
                Assert.Equal(new[] { "squats.emtx", "squat.hpf" }, zip.Cast<ZipEntry>().Select(e => e.Name));
                using (Stream s = zip.GetInputStream(zip.GetEntry("squats.emtx")))
                using (FileStream f = File.Create(export.TargetFilePath))
                    s.CopyTo(f);
            }
            import.Do();
            Assert.Equal("./squat.hpf", import.ExportCollection.Single().Value.FileMappings.First().FullFilePath);
        }

        /// <summary>
        /// This machine's printer: a CUPS scheduler of the test's own, in inDir/cups, with one
        /// PostScript printer, which the process's printing (libcups) finds through CUPS_SERVER.
        /// </summary>
        static Process StartPrinter(string inDir)
        {
            string root = Path.Combine(inDir, "cups");
            Directory.CreateDirectory(Path.Combine(root, "ppd"));
            Directory.CreateDirectory(Path.Combine(root, "run"));
            File.WriteAllText(Path.Combine(root, "cupsd.conf"), "Listen " + root + "/cups.sock\n");
            File.WriteAllText(Path.Combine(root, "cups-files.conf"), string.Format("ServerRoot {0}\nRequestRoot {0}/run\nTempDir {0}/run\n" +
                "StateDir {0}/run\nCacheDir {0}/run\nErrorLog {0}/run/log\nAccessLog {0}/run/log\nPageLog {0}/run/log\n", root));
            File.WriteAllText(Path.Combine(root, "printers.conf"), "<DefaultPrinter Reports>\nDeviceURI file:///dev/null\nState Idle\nAccepting Yes\n</DefaultPrinter>\n");
            File.WriteAllText(Path.Combine(root, "ppd", "Reports.ppd"), "*PPD-Adobe: \"4.3\"\n*OpenUI *PageSize: PickOne\n*DefaultPageSize: A4\n" +
                "*PageSize A4: \"<</PageSize[595 842]>>setpagedevice\"\n*CloseUI: *PageSize\n*ImageableArea A4: \"18 36 577 806\"\n*PaperDimension A4: \"595 842\"\n");
            Process cupsd = Process.Start(new ProcessStartInfo("/usr/sbin/cupsd", "-f -c " + root + "/cupsd.conf -s " + root + "/cups-files.conf") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(root + "/cups.sock"); i++)
                Thread.Sleep(50);
            Environment.SetEnvironmentVariable("CUPS_SERVER", root + "/cups.sock");
            return cupsd;
        }

        [Fact]
        public void ReportPrintsToAFileOverTwoPages()
        {
            if (Sysout.MF == null)
                Sysout.MF = new Form();
            string dir = NewFolder();
            string file = Path.Combine(dir, "report.ps");
            PrintUtility print = new PrintUtility { Header = new PrintableHeader("Test report") };
            PrintableSection section = new PrintableSection("Sensors", new Bitmap(16, 16));
            for (int i = 1; i <= 60; i++)
                section.SectionItems.Add(new PrintableSectionItem("Sensor " + i, "EMG, 2000 Hz"));
            print.Sections.Add(section);

            // The user ticks "Print to file" in the print dialog and names the file when Mono asks
            // for it. Under Mono the preview prints rather than previews (the print dialog left its
            // print controller on the document), and while the file prompt is up the preview
            // repaints and prints again inside that print: the inner print is answered, the outer
            // prompt cancelled (Mono then shows the cancellation in an "Error" box), and the preview
            // is closed once it is left alone. Answers are posted, so no tick waits in a dialog;
            // past 30 s every form is closed, so a fault fails the test.
            Stopwatch watch = Stopwatch.StartNew();
            HashSet<Form> answered = new HashSet<Form>();
            bool named = false;
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 100 };
            user.Tick += (s, e) =>
            {
                Form[] shown = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray();
                foreach (Form f in shown.Where(f => watch.Elapsed.TotalSeconds > 30 || answered.Add(f)))
                {
                    Action answer = null;
                    if (watch.Elapsed.TotalSeconds > 30 || f.Text == "Error" || (f is PrintPreviewDialog && shown.Length == 1 && named))
                        answer = f.Close;
                    else if (f.Text == "Print")
                        answer = () =>
                        {
                            Find<CheckBox>(f, "Print to fil&e").Checked = true;
                            Find<Button>(f, "OK").PerformClick();
                        };
                    else if (f.Text == "Save As" && named)
                        answer = Find<Button>(f, "Cancel").PerformClick;
                    else if (f.Text == "Save As")
                        answer = () =>
                        {
                            named = true;
                            f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                            Find<Button>(f, "Save").PerformClick();
                        };
                    if (answer != null)
                        f.BeginInvoke(answer);
                    else
                        answered.Remove(f);
                }
            };
            user.Start();
            Process cupsd = StartPrinter(dir);
            try
            {
                print.Print();
            }
            finally
            {
                user.Stop();
                cupsd.Kill();
            }

            string ps = File.ReadAllText(file);
            Assert.StartsWith("%!PS", ps);
            Assert.Contains("%%Pages: 2", ps);
            // The texts drawn into layout rectangles are on the pages: the header's title, the
            // items and the footer (read back by ghostscript's ps2ascii).
            Process reader = Process.Start(new ProcessStartInfo("ps2ascii", file) { UseShellExecute = false, RedirectStandardOutput = true });
            string text = reader.StandardOutput.ReadToEnd();
            reader.WaitForExit();
            foreach (string drawn in new[] { "Test report", "Sensor 60", "EMG, 2000 Hz", "Page 2" })
                Assert.Contains(drawn, text);
        }
    }
}

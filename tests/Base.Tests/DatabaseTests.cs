/*
 * Exercises the database singleton in a folder under the temp directory. Open redirects the
 * per-user configuration and data folders, starts the database once per process and returns the
 * database file's path, so each test calls it first. The tests add records through the collections
 * and reopen the connection to check what was stored. They also delete from a worker thread while
 * a message loop runs on another thread, and run searches built from a table, column, comparator
 * and value control. The database and the opened flag are process-wide, so records added by one
 * test stay visible to the tests that run after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Base;
using Xunit;

namespace Base.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// The folder name is fixed, so the first Open of each run deletes whatever the previous
        /// run left there.
        /// </summary>
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "Base.Tests");
        /// <summary>
        /// Set only after InitPhase1 returns. If initialization throws, the next Open wipes the
        /// folder and tries again.
        /// </summary>
        private static bool sOpened;

        /// <summary>Points the user's application folders at an emptied temporary one and starts the database there once.</summary>
        internal static string Open()
        {
            if (!sOpened)
            {
                if (Directory.Exists(AppData))
                    Directory.Delete(AppData, true);
                // Both variables name the same folder, so configuration and data paths resolve
                // under AppData; the first test checks this with StartsWith.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppData);
                // The application's message bar takes the messages (without it they go to a tray icon).
                Sysout.Get().MessageBar = new MessageBar();
                ((IOwnedBySequencer)DB.Get()).InitPhase1(null);
                sOpened = true;
            }
            // The database file sits in the parent of the application's user data path, not inside
            // it. The path is recomputed on every call.
            return Path.Combine(Directory.GetParent(Application.UserAppDataPath).FullName, "EW4.sdf");
        }

        [Fact]
        public void NewDatabaseKeepsProjectUserAndTestRunAfterReopen()
        {
            string file = Open();
            Assert.StartsWith(AppData, file);
            Assert.True(File.Exists(file));
            // The seeded defaults take the first identity, 0, which the default links point at.
            Assert.Equal(0, DB.Get().UserCollection.FindItemByName("Default").Key);

            // These fields, including the free-form property, are compared after the reopen to
            // show they came back from storage.
            DBUserItem user = new DBUserItem("Jane Roe") { FirstName = "Jane", WeightLbs = 130, IsOperator = false };
            user.Props["Hand"] = "left";
            DB.Get().UserCollection.Add(user);
            // user.Key is read after the user has been added; the reopened project and run must
            // report that same key as their links.
            DBProjectItem project = new DBProjectItem("Gait study", "Knee EMG", user.Key);
            DB.Get().ProjectCollection.Add(project);
            DBTestRun run = new DBTestRun("Walk 1", "", 0, 0, project.Key, "8 sensors", 0, user.Key, DBTestRun.ECompletionCode.eRunOK);
            DB.Get().TestRunCollection.Add(run);

            // Closing and running InitPhase1 again reopens the same file. The lookups below
            // therefore read stored rows rather than the objects built above, and the reopen
            // leaves a .bak file.
            DB.Get().CloseConnection();
            ((IOwnedBySequencer)DB.Get()).InitPhase1(null);

            DBUserItem u = DB.Get().UserCollection.FindItemByName("Jane Roe");
            Assert.Equal(new object[] { "Jane", 130, false, "left" }, new object[] { u.FirstName, u.WeightLbs, u.IsOperator, u.Props["Hand"] });
            DBProjectItem p = DB.Get().ProjectCollection.FindItemBySimilarName("%Gait%");
            Assert.Equal(new object[] { "Knee EMG", user.Key }, new object[] { p.Description, p.OwnerUser });
            // Single fails on zero or several runs, so this also checks that exactly one run was
            // stored for the project.
            DBTestRun r = DB.Get().TestRunCollection.FindForProject(p).Single();
            Assert.Equal(new object[] { "Walk 1", "8 sensors", user.Key, DBTestRun.ECompletionCode.eRunOK },
                new object[] { r.Name, r.TestConfigName, r.TestSubjectLink, r.FinalStatus });
            // The creation time must fall within the last five minutes and not after the
            // modification time.
            Assert.True(r.DateCreated <= r.DateModified && r.DateCreated > DateTime.Now.AddMinutes(-5));
            // Reopening took a backup of the file.
            Assert.NotEmpty(Directory.GetFiles(Path.GetDirectoryName(file), "*.bak"));
        }

        // A worker thread's delete is told to the main window's thread, where the list of names
        // handed to the editors reads the collection anew.
        [Fact]
        public void AWorkersDeleteUpdatesTheNamesOnTheMainWindowsThread()
        {
            Open();
            DBDomainItem domain = new DBDomainItem("Worker lab", "", "");
            DB.Get().DomainCollection.Add(domain);
            // Built before the delete, so GetStandardValues at the end shows whether the converter
            // reads the collection at that moment.
            DomainLinkConverter names = new DomainLinkConverter();
            Form main = new Form();
            // Application.Run gives the form a message loop on its own thread; marking the thread
            // as background keeps it from holding the process open.
            Thread ui = new Thread(() => Application.Run(main)) { IsBackground = true };
            ui.Start();
            // Polls until the handle exists, because calls marshaled to the form's thread need a
            // handle.
            while (!main.IsHandleCreated)
                Thread.Sleep(10);
            // MF is cleared right after the join so that later tests do not find this form, which
            // is about to close.
            Sysout.MF = main;
            Thread worker = new Thread(() => DB.Get().DomainCollection.Delete(domain)) { IsBackground = true };
            worker.Start();
            // A 20-second limit turns a deadlock between the worker and the form's thread into a
            // failed assertion instead of a hung test.
            bool done = worker.Join(20000);
            Sysout.MF = null;
            Assert.True(done, "the delete and the main window waited for each other");
            // Close has to run on the form's own thread; running it there ends Application.Run.
            main.Invoke((MethodInvoker)main.Close);
            Assert.DoesNotContain("Worker lab", names.GetStandardValues(null).Cast<string>());
        }

        [Fact]
        public void SearchFindsNamedProjectAndNothingForUnknownName()
        {
            Open();
            DB.Get().ProjectCollection.Add(new DBProjectItem("Balance study", "", 0));
            // Tables, columns and comparators are picked by their display text, so renaming a
            // label breaks these lookups.
            DBSearchTable projects = DBSearchTable.GetAll().Single(t => t.ToString() == "project");
            DBSearchColumn name = projects.GetColumns().Single(c => c.ToString() == "name");
            DBSearchComparator similar = name.GetComparators().Single(c => c.ComparatorType == DBComparatorType.SimilarTo);

            // The column supplies its own input control, and each new operation reads the
            // control's current text, so editing Text and building another operation runs a new
            // query.
            Control value = name.GetValueControl();
            value.Text = "Balance";
            DBSearchResult found = new DBSearchOperation(name, similar, value).PerformSearch().Single();
            Assert.Equal("Balance study", found.Name);

            value.Text = "no such project";
            Assert.Empty(new DBSearchOperation(name, similar, value).PerformSearch());

            // A date column compares with the picked date: the project made now is after yesterday and before tomorrow.
            DBSearchColumn created = projects.GetColumns().Single(c => c.ToString() == "date created");
            // For a date column the control is a DateTimePicker; the operation takes the picked
            // date from it.
            DateTimePicker date = (DateTimePicker)created.GetValueControl();
            date.Value = DateTime.Now.AddDays(-1);
            DBSearchComparator after = created.GetComparators().Single(c => c.ComparatorType == DBComparatorType.After);
            Assert.Contains(new DBSearchOperation(created, after, date).PerformSearch(), r => r.Name == "Balance study");
            date.Value = DateTime.Now.AddDays(1);
            // With tomorrow picked, After finds nothing, which also requires that no other project
            // in this database is dated later.
            Assert.Empty(new DBSearchOperation(created, after, date).PerformSearch());
            DBSearchComparator before = created.GetComparators().Single(c => c.ComparatorType == DBComparatorType.Before);
            Assert.Contains(new DBSearchOperation(created, before, date).PerformSearch(), r => r.Name == "Balance study");
        }
    }
}

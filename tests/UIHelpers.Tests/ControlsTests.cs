/*
 * Tests the UIHelpers controls without real input by calling their protected paint and mouse
 * handlers through reflection, painting onto off-screen bitmaps. The lists and the breadcrumb
 * panel are painted before each click, because they work out their row and crumb bounds while
 * painting. Timer-driven controls are checked by pumping the message loop until a condition holds
 * or a deadline passes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using DF;
using UIHelpers;
using Xunit;

namespace UIHelpers.Tests
{
    /// <summary>
    /// The controls' own rules, driven through their protected mouse and paint handlers.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>
        /// Finds the handler on the nearest class that declares it, from the runtime type upward.
        /// </summary>
        static void Raise(Control c, string handler, EventArgs e)
        {
            MethodInfo m = null;
            // If no class declares the name, t becomes null and the next GetMethod call throws; an
            // overloaded name makes GetMethod throw as well.
            for (Type t = c.GetType(); m == null; t = t.BaseType)
                m = t.GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            // Invoking the found MethodInfo still dispatches virtually, so any override in the
            // control's own class runs.
            m.Invoke(c, new object[] { e });
        }

        /// <summary>
        /// The bitmap matches the control's size, so a zero-sized control makes the Bitmap
        /// constructor throw.
        /// </summary>
        static void Paint(Control c)
        {
            using (Bitmap bmp = new Bitmap(c.Width, c.Height))
            using (Graphics g = Graphics.FromImage(bmp))
                Raise(c, "OnPaint", new PaintEventArgs(g, c.ClientRectangle));
        }

        /// <summary>
        /// A single left-button click at the given point with no wheel movement.
        /// </summary>
        static MouseEventArgs At(int x, int y)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
        }

        /// <summary>
        /// Returns the same instance, so a named sensor can be built inline.
        /// </summary>
        static SensorBase Sensor(SensorBase s, string name)
        {
            s.UserAssignedName = name;
            return s;
        }

        /// <summary>
        /// Returns on success or timeout without failing, so the caller's assertion decides; with a
        /// condition that is always false it pumps for a fixed time.
        /// </summary>
        static void PumpUntil(Func<bool> done, int timeoutMs)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void ExpandableList_ChevronOpensOneCheckedItemAtATime_UncheckCloses()
        {
            SensorExpandableList list = new SensorExpandableList();
            list.Size = new Size(400, 400);
            SensorBase emg = Sensor(new SensorEMG(), "EMG"), force = Sensor(new SensorForce(), "Force");
            list.AppendItem(emg);
            list.AppendItem(force);
            object expanded = null;
            list.ItemExpanded += (s, e) => { expanded = e.ExpansionData; e.ExpansionControl = new Label(); };
            // The chevron is 20 px in from the right edge.
            int chevronX = list.ClientSize.Width - 20;

            // Rows are laid out by painting: 36 px rows with 5 px gaps; an expanded row is 150 px.
            Paint(list);
            Raise(list, "OnMouseDown", At(chevronX, 20));          // unchecked: the whole row toggles the check
            Paint(list);
            Raise(list, "OnMouseDown", At(chevronX, 20));          // checked: the chevron opens it
            Assert.Same(emg, expanded);
            Assert.Single(list.Controls);
            // Row 1 starts at 0, so its detail control sits 42 px down.
            Assert.Equal(42, list.Controls[0].Top);

            Paint(list);
            // The first row now spans 0 to 150, so y 170 lands in the second row.
            Raise(list, "OnMouseDown", At(20, 170));               // the second row, below the 150 px one
            Paint(list);
            Raise(list, "OnMouseDown", At(chevronX, 170));
            Assert.Same(force, expanded);
            Assert.Single(list.Controls);
            // 83 - 42 = 41 = 36 + 5, so the first row is back to 36 px and the detail sits 42 px
            // into the second row.
            Assert.Equal(83, list.Controls[0].Top);                 // the first row closed again

            Paint(list);
            // With the second row expanded from 41 to 191, y 60 falls on Force, which is unchecked
            // and closed, leaving only EMG checked.
            Raise(list, "OnMouseDown", At(20, 60));                // unchecking closes its detail
            Assert.Empty(list.Controls);
            Assert.Equal(new[] { emg }, list.CheckedSensors.ToArray());
        }

        /// <summary>
        /// The list is hosted in a shown form so it has a handle and real item rectangles.
        /// </summary>
        class MultiCheckHost : Form
        {
            public SensorCheckedListBox List = new SensorCheckedListBox();
            public MultiCheckHost()
            {
                List.Dock = DockStyle.Fill;
                Controls.Add(List);
            }
        }

        [Fact]
        public void SensorCheckedList_ClickTogglesRow_CheckItemByName_RadioKeepsOne()
        {
            using (MultiCheckHost host = new MultiCheckHost())
            {
                SensorCheckedListBox list = host.List;
                SensorBase a = Sensor(new SensorEMG(), "A"), b = Sensor(new SensorEMG(), "B"), c = Sensor(new SensorForce(), "C");
                list.AppendItem(a);
                list.AppendItem(b);
                list.AppendItem(c);
                host.Show();
                Application.DoEvents();
                // Five pixels into the second item's rectangle.
                int rowY = list.GetItemRectangle(1).Top + 5;

                Raise(list, "OnMouseClick", At(10, rowY));
                Assert.Equal(new[] { b }, list.CheckedSensors.ToArray());
                Raise(list, "OnMouseClick", At(10, rowY));
                Assert.Empty(list.CheckedSensors);

                // A new instance with the name C checks c, so the match is by name and not by
                // reference.
                list.CheckItem(Sensor(new SensorForce(), "C"));
                Raise(list, "OnMouseClick", At(10, rowY));
                // Checked sensors come back in list order, not in the order they were checked.
                Assert.Equal(new[] { b, c }, list.CheckedSensors.ToArray());

                // In radio mode a click leaves only the clicked row checked.
                list.CheckType = CheckableType.RadioButton;
                Raise(list, "OnMouseClick", At(10, list.GetItemRectangle(0).Top + 5));
                Assert.Equal(new[] { a }, list.CheckedSensors.ToArray());
            }
        }

        [Fact]
        public void CountdownLabel_CountsWholeSecondsAndEndsOnceAtZero()
        {
            CountdownLabel label = new CountdownLabel();
            int done = 0;
            label.CountdownDone += (s, e) => done++;

            // 125 seconds shows as 2 minutes and 05 seconds.
            label.StartTimer(125);
            PumpUntil(() => label.Text != "", 2000);
            Assert.Equal("2 m 05 s", label.Text);
            label.StopTimer();
            PumpUntil(() => done > 0, 2000);
            // Stopping raises CountdownDone once and clears the text.
            Assert.Equal("", label.Text);

            Stopwatch sw = Stopwatch.StartNew();
            label.StartTimer(1);
            PumpUntil(() => label.Text != "", 2000);
            Assert.Equal("1 sec", label.Text);
            PumpUntil(() => done > 1, 3000);
            // Pumps a further 300 ms to show that no extra CountdownDone follows.
            PumpUntil(() => false, 300);
            // The count includes the event raised by StopTimer; the one-second countdown adds one.
            Assert.Equal(2, done);
            Assert.InRange(sw.ElapsedMilliseconds, 900, 2500);
        }

        [Fact]
        public void StartWaitDialog_ClosesItselfAfterTheDelay_AndSurvivesASkip()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Left alone, the dialog closes itself after the one-second delay with Cancel.
            using (StartWaitDialog dlg = new StartWaitDialog(1f, SystemFonts.DefaultFont))
                Assert.Equal(DialogResult.Cancel, dlg.ShowDialog());
            Assert.InRange(sw.ElapsedMilliseconds, 1000, 5000);

            // Skip closes the dialog while its countdown thread still runs; the thread's own
            // close at the end must then find nothing to do.
            StartWaitDialog skipped = new StartWaitDialog(1f, SystemFonts.DefaultFont);
            // This is the Windows Forms timer, so Tick runs on the dialog's thread.
            Timer skip = new Timer { Interval = 200 };
            // The skip button is a private field, read by reflection.
            Button skipButton = (Button)typeof(StartWaitDialog).GetField("buttonSkip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(skipped);
            skip.Tick += (s, e) => { skip.Stop(); skipButton.PerformClick(); };
            skipped.Shown += (s, e) => skip.Start();
            Assert.Equal(DialogResult.Cancel, skipped.ShowDialog());
            Assert.False(skipped.Aborted);
            // Keeps the loop running past the end of the countdown, so the thread's own close runs
            // after the dialog has already gone.
            PumpUntil(() => false, 1500);
        }

        [Fact]
        public void MuscleView_NamesTheMuscleUnderThePoint_RightHalfMirrorsTheSide()
        {
            // A 20 px mask centred in the 454 px pane (a quarter scale: x 46..66 at zoom 1) with
            // the right deltoid's colour at (5, 5).
            MuscleViewPane pane = new MuscleViewPane();
            Bitmap mask = new Bitmap(20, 20);
            using (Graphics g = Graphics.FromImage(mask))
                g.Clear(Color.White);
            // The coloured pixel is at column 5, row 5 of the mask.
            mask.SetPixel(5, 5, ColorTranslator.FromHtml("#2381E9"));

            // Pane points are four times mask coordinates plus the 46 px offset.
            Assert.Equal("R DELTOID", pane.GetMuscleName(new Point((46 + 5) * 4, 5 * 4), mask));
            // Column 15 lies in the mask's right half and is named with the other side.
            Assert.Equal("L DELTOID", pane.GetMuscleName(new Point((46 + 15) * 4, 5 * 4), mask));
            // A white pixel names no muscle.
            Assert.Equal("", pane.GetMuscleName(new Point((46 + 6) * 4, 5 * 4), mask));
        }

        [Fact]
        public void Breadcrumbs_ClickOnHotNeighbourRaisesBackOrNext()
        {
            BreadcrumbNavigationPanel panel = new BreadcrumbNavigationPanel();
            panel.Size = new Size(500, 35);
            panel.Breadcrumbs.Add(new Breadcrumb("Setup", true));
            panel.Breadcrumbs.Add(new Breadcrumb("Record", false));
            panel.Breadcrumbs.Add(new Breadcrumb("Review", false));
            int back = 0, next = 0;
            panel.BackClick += (s, e) => back++;
            panel.NextClick += (s, e) => next++;

            Paint(panel);
            // Crumb bounds exist only after painting; the point is 5 px inside Record.
            Point record = Point.Round(panel.Breadcrumbs[1].Bounds.Location + new SizeF(5, 5));
            // The move makes Record hot, and a click on a hot crumb next to the selected one
            // raises NextClick or BackClick.
            Raise(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, record.X, record.Y, 0));
            Raise(panel, "OnMouseClick", At(record.X, record.Y));
            Assert.Equal(1, next);                                  // from the first crumb too

            panel.Breadcrumbs[0].Selected = false;
            panel.Breadcrumbs[2].Selected = true;
            Raise(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, record.X, record.Y, 0));
            // With Review selected, Record is the previous crumb, so the same click raises
            // BackClick.
            Raise(panel, "OnMouseClick", At(record.X, record.Y));
            Assert.Equal(1, back);
        }
    }
}

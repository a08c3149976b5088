using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DF.Trigno;
using Xunit;

namespace SensorBaseControl.Tests
{
    /// <summary>
    /// The base control window's jobs, each through the window's own handlers, against the
    /// stand-in bases of stubs/SLUSBXpressDLL. Modal dialogs the handlers open are answered as a
    /// user would, and their captions recorded.
    /// </summary>
    public class BaseControlWindowTests
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "SensorBaseControl.Tests." + Process.GetCurrentProcess().Id);

        static BaseControlWindowTests()
        {
            Directory.CreateDirectory(Dir);
            // The base settings file goes to a scratch folder, not the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
            // The base's warnings (Sysout) go to a message bar rather than a tray balloon, whose icon
            // Mono's finalizer fails to remove at the end of the test process.
            Base.Sysout.Get().MessageBar = new Base.MessageBar();
        }

        // Each test plugs in its own bases, so pairings of one test do not carry over.
        static void UseBases(params string[] sensorsPerBase)
        {
            UseBasesXml("<SimulatedBases>" + string.Concat(sensorsPerBase.Select(s => "<Base>" +
                string.Concat(s.Split(',').Where(x => x != "").Select(slot => "<Sensor Slot=\"" + slot + "\" />")) + "</Base>")) + "</SimulatedBases>");
        }

        static void UseBasesXml(string xml)
        {
            string path = Path.Combine(Dir, Guid.NewGuid() + ".xml");
            File.WriteAllText(path, xml);
            Environment.SetEnvironmentVariable("TRIGNO_BASES", path);
        }

        static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>
        /// Answers the modal dialogs shown while it lives: a form given an action gets it, then
        /// every dialog is accepted once its accept button is enabled (message boxes are closed).
        /// </summary>
        sealed class Dialogs : IDisposable
        {
            public readonly List<string> Captions = new List<string>();
            readonly Dictionary<Type, Action<Form>> actions = new Dictionary<Type, Action<Form>>();
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

            public Dialogs()
            {
                timer.Interval = 200;
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!f.Modal || f is PairingWait || f.IsDisposed)
                            continue;
                        IButtonControl accept = f.AcceptButton;
                        if (accept is Control && !((Control)accept).Enabled)
                            continue;
                        Captions.Add(f.Text);
                        Action<Form> a;
                        if (actions.TryGetValue(f.GetType(), out a))
                            a(f);
                        f.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();
            }

            public Dialogs On<T>(Action<T> action) where T : Form
            {
                actions[typeof(T)] = f => action((T)f);
                return this;
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }

        static BaseControlWindow Open()
        {
            BaseControlWindow w = new BaseControlWindow();
            w.Show();
            // Monitor mode starts a second after the base, and the tiles skip their first ticks.
            Pump(5000);
            return w;
        }

        [Fact]
        public void OneBaseShowsEachPairedSensorOnItsTile()
        {
            UseBases("1,3");
            using (new Dialogs())
            using (BaseControlWindow w = Open())
            {
                StatusControl main = Get<StatusControl>(w, "MainControl");
                Assert.Equal(16, main.SensorStatus.Length);
                Assert.Equal(0, main.SensorStatus[0].SensorType);
                Assert.Equal(0, main.SensorStatus[0].LedColor);
                Assert.StartsWith("Current sensor: SID-1001", main.SensorStatus[0].defaultToolTip);
                Assert.Equal("No sensor", main.SensorStatus[1].defaultToolTip);
                Assert.Equal(0, main.SensorStatus[2].LedColor);
                Assert.Contains("BID-1001", Get<Label>(w, "labelBaseID").Text);
                // About shows the program's version, which the title gives.
                Assert.Equal(w.version, typeof(BaseControlWindow).Assembly.GetName().Version.ToString(3));
                w.Close();
            }
        }

        [Fact]
        public void TwoBasesShowSideBySideAfterTheCableCheck()
        {
            UseBases("1", "2");
            using (Dialogs d = new Dialogs())
            using (BaseControlWindow w = Open())
            {
                StatusControl main = Get<StatusControl>(w, "MainControl");
                Assert.Contains("Two Wireless Bases", d.Captions);
                Assert.Equal(32, main.SensorStatus.Length);
                Assert.NotNull(Get<Button>(w, "configureButton2"));
                Assert.Equal(0, main.SensorStatus[0].LedColor);
                Assert.Equal(0, main.SensorStatus[17].LedColor);
                Assert.StartsWith("Current sensor: SID-2002", main.SensorStatus[17].defaultToolTip);
                Assert.Equal("No sensor", main.SensorStatus[16].defaultToolTip);
                w.Close();
            }
        }

        [Fact]
        public void PairingPutsTheAnsweringSensorIntoAnEmptySlot()
        {
            UseBases("1");
            bool buttonsInside = false;
            using (Dialogs d = new Dialogs().On<PairComplete>(f =>
                buttonsInside = FindAll(f).OfType<Button>().Where(b => b.Visible).All(b => f.ClientRectangle.Contains(b.Bounds))))
            using (BaseControlWindow w = Open())
            {
                StatusControl main = Get<StatusControl>(w, "MainControl");
                main.SensorStatus[3].pairButton.PerformClick();
                Pump(6000);
                Assert.Contains("Pairing Completed", d.Captions);
                Assert.True(buttonsInside);
                Assert.Equal(9000u, main.ws.sensorInfo[0][3].Serial);
                Assert.True(main.ws.FlashModified);
                Assert.Equal(0, main.SensorStatus[3].LedColor);
                Assert.True(main.ws.InMonitorMode());
                w.Close();
            }
        }

        [Fact]
        public void StartAnalogStreamsDataAndStopReturnsToMonitorMode()
        {
            UseBases("1");
            using (new Dialogs())
            using (BaseControlWindow w = Open())
            {
                WS ws = Get<WS>(w, "ws");
                Get<Button>(w, "StartButton").PerformClick();
                Pump(1500);
                Assert.Equal("Running", Get<Label>(w, "labelRunning").Text);
                Assert.False(ws.InMonitorMode());
                Assert.True(ws.sensors[0].GetRawFrameCount() > 0);
                Get<Button>(w, "StopButton").PerformClick();
                Pump(500);
                Assert.Equal("Stopped", Get<Label>(w, "labelRunning").Text);
                Assert.True(ws.InMonitorMode());
                w.Close();
            }
        }

        // Stop while the base is only monitoring leaves it monitoring: no recording run starts.
        [Fact]
        public void StopWhileMonitoringKeepsMonitoring()
        {
            UseBases("1");
            using (new Dialogs())
            using (BaseControlWindow w = Open())
            {
                WS ws = Get<WS>(w, "ws");
                Assert.True(ws.InMonitorMode());
                ws.Stop();
                Pump(1000);
                Assert.True(ws.InMonitorMode());
                Assert.Equal(0, ws.sensors[0].GetRawFrameCount());
                w.Close();
            }
        }

        // A byte lost on the USB line: the read thread resynchronizes once, at the base's next
        // battery frame, and the sensor's frames go on.
        [Fact]
        public void StartAnalogResynchronizesOnceAfterALostByte()
        {
            UseBases("1,3");
            using (new Dialogs())
            using (BaseControlWindow w = Open())
            {
                WS ws = Get<WS>(w, "ws");
                List<string> messages = Get<List<string>>(Base.Sysout.Get().MessageBar, "mPastMessages");
                Get<Button>(w, "StartButton").PerformClick();
                Pump(1000);
                int before = messages.Count(m => m.Contains("USB resynchronization")), frames = ws.sensors[0].GetRawFrameCount();
                byte lost = 0;
                int n = 0;
                while (n == 0)
                    SLUSBXpressDLL.SI_Read(Get<uint>(ws.BaseCommsInstances[0], "hUSBDevice"), ref lost, 1, ref n, 0);
                Pump(2000);
                Assert.Equal(before + 1, messages.Count(m => m.Contains("USB resynchronization")));
                Assert.True(ws.sensors[0].GetRawFrameCount() > frames + 100);
                w.Close();
            }
        }

        // A sensor whose mode sends two packets a frame (SlotCount 2) in the first slot of the
        // second base: its start gives the slot four on to it, in that base's own settings. (The
        // stand-in's sample-mode table has no mode 0x03FF, which the next start would load: the
        // slot is given back before the window closes.)
        [Fact]
        public void StartAnalogRunsATwoSlotSensorOnTheSecondBase()
        {
            UseBases("1", "1");
            using (new Dialogs())
            using (BaseControlWindow w = Open())
            {
                WS ws = Get<WS>(w, "ws");
                ws.sensors[16].SlotCount = 2;
                Get<Button>(w, "StartButton").PerformClick();
                Pump(1500);
                Assert.True(ws.sensors[16].GetRawFrameCount() > 0);
                Assert.Equal(0x03FF, WSSettingsManager.Get().Settings[1].SensorSampleMode[4]);
                WSSettingsManager.Get().Settings[1].SensorSampleMode[4] = 0;
                w.Close();
            }
        }

        // Each base's first slot holds a sensor of another type (an EMG sensor, an IMU without
        // EMG): the second base's gains follow its own sensor's type.
        [Fact]
        public void DigitalGainsOfTheSecondBaseFollowItsOwnSensorTypes()
        {
            UseBasesXml("<SimulatedBases><Base><Sensor Slot=\"1\" /></Base><Base><Sensor Slot=\"1\" Type=\"11\" /></Base></SimulatedBases>");
            using (new Dialogs())
            using (BaseControlWindow w = Open())
            {
                WS ws = Get<WS>(w, "ws");
                WSSettings settings = WSSettingsManager.Get().Settings[1];
                Assert.Equal(11, ws.sensorInfo[1][0].Type);
                ws.UpdateDigitalGains(1, 0);
                Assert.Equal(1f, settings.HFChannelGain[0]);
                settings.HFChannelGain[0] = 0;
                ws.UpdateDigitalGains(1, -1);
                Assert.Equal(1f, settings.HFChannelGain[0]);
                w.Close();
            }
        }

        // An accelerometer sensor holding a channel entry that reads a recording, so has no input
        // channel: Config passes over the entry, as it does for the other sensors' entries.
        [Fact]
        public void ConfigPassesOverAnAccelerometerEntryWithoutInputChannel()
        {
            UseBases("1");
            using (new Dialogs())
            using (BaseControlWindow w = Open())
            {
                WS ws = Get<WS>(w, "ws");
                DF.SensorTrignoAcc acc = new DF.SensorTrignoAcc();
                acc.Number = 1;
                acc.AddChannelDescriptor(new DF.CDPDescription(acc, new Base.DBFileMapping(), "ACC.X", null));
                Assert.True(ws.Config(new List<DF.SensorBase> { acc }, false, false));
                w.Close();
            }
        }

        [Fact]
        public void ConfigureSavesTheBaseSettingsAndResumesMonitoring()
        {
            UseBases("1");
            WSSettings settings = WSSettingsManager.Get().Settings[0];
            using (Dialogs d = new Dialogs().On<ConfigDialog>(f =>
                FindAll(f).OfType<CheckBox>().First(c => c.Text.StartsWith("Stream sensor data")).Checked = true))
            using (BaseControlWindow w = Open())
            {
                try
                {
                    Get<Button>(w, "ConfigureButton").PerformClick();
                    Assert.Contains("Trigno System Configuration", d.Captions);
                    Assert.True(settings.EnableDigitalOutput);
                    Pump(2000);
                    Assert.True(Get<WS>(w, "ws").InMonitorMode());
                }
                finally
                {
                    settings.EnableDigitalOutput = false;
                }
                w.Close();
            }
        }

        static IEnumerable<Control> FindAll(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(FindAll(x)));
        }

        [Fact]
        public void ResetBaseConfirmsAndRestartsMonitoring()
        {
            UseBases("1");
            using (Dialogs d = new Dialogs())
            using (BaseControlWindow w = Open())
            {
                StatusControl main = Get<StatusControl>(w, "MainControl");
                main.ResetBase_Click(null, EventArgs.Empty);
                Assert.Contains("Confirmation.", d.Captions);
                Assert.DoesNotContain("Error", d.Captions);
                Pump(1500);
                Assert.True(main.ws.InMonitorMode());
                w.Close();
            }
        }

        [Fact]
        public void SensorsOffTakesTheSensorsOffTheAir()
        {
            UseBases("1");
            using (Dialogs d = new Dialogs())
            using (BaseControlWindow w = Open())
            {
                StatusControl main = Get<StatusControl>(w, "MainControl");
                Assert.Equal(0, main.SensorStatus[0].LedColor);
                main.SensorsOff_Click(null, EventArgs.Empty);
                Assert.Contains("Confirmation.", d.Captions);
                Pump(4000);
                Assert.Equal(1, main.SensorStatus[0].LedColor);
                w.Close();
            }
        }
    }
}

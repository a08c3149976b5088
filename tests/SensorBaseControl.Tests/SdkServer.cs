using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using DF.Trigno;

namespace SensorBaseControl.Tests
{
    /// <summary>
    /// The base control program as a user runs it with "Stream sensor data" set: its window on a
    /// thread of its own, on the stand-in bases described by the given XML, so it starts the SDK
    /// server on 127.0.0.1:50040-50044. The sensors given as IMU sensors (17 and on for the second
    /// base) are set to the IMU sample mode 23 in the base settings. With two bases, the trigger cable
    /// check is accepted. A process can hold one such server: its listeners stay bound.
    /// </summary>
    public class SdkServer : IDisposable
    {
        public BaseControlWindow Window;
        readonly Thread ui;
        readonly WSSettings settings;

        public SdkServer(string basesXml, params int[] imuSlots)
        {
            string dir = Path.Combine(Path.GetTempPath(), "SdkServer." + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            File.WriteAllText(Path.Combine(dir, "bases.xml"), basesXml);
            Environment.SetEnvironmentVariable("TRIGNO_BASES", Path.Combine(dir, "bases.xml"));

            // A server of another program on these ports would answer in this one's place.
            TcpListener probe = new TcpListener(IPAddress.Any, 50040);
            probe.Start();
            probe.Stop();

            settings = WSSettingsManager.Get().Settings[0];
            settings.EnableDigitalOutput = true;
            foreach (int n in imuSlots)
                WSSettingsManager.Get().Settings[(n - 1) / 16].SensorSampleMode[(n - 1) % 16] = 23;

            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                System.Windows.Forms.Timer accept = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
                accept.Tick += (s, e) =>
                {
                    foreach (CrossoverTriggerCheck f in Application.OpenForms.OfType<CrossoverTriggerCheck>().ToList())
                        if (((Control)f.AcceptButton).Enabled)
                            f.DialogResult = DialogResult.OK;
                };
                Window = new BaseControlWindow();
                Window.Shown += (s, e) => shown.Set();
                Application.Run(Window);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            shown.WaitOne(30000);

            // Monitor mode starts a second after the base; the sensors count as active once their
            // first status frames are in.
            using (SdkClient c = new SdkClient())
            {
                foreach (int n in XDocument.Parse(basesXml).Root.Elements("Base").SelectMany((b, i) => b.Elements("Sensor").Select(x => 16 * i + (int)x.Attribute("Slot"))))
                    c.WaitFor("SENSOR " + n + " ACTIVE?", "YES");
                c.Send("QUIT");
            }
        }

        public void Dispose()
        {
            Window.Invoke(new Action(() => Window.Close()));
            ui.Join(10000);
            // A warning the program showed (a sensor out of range) left a tray icon, which must not
            // outlive the display connection.
            ((IDisposable)typeof(Base.Sysout).GetField("mNotificationIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Base.Sysout.Get()))?.Dispose();
            settings.EnableDigitalOutput = false;
            settings.OrientationEnabled = false;
            settings.CalibrationFileName = "";
            settings.SensorSampleMode = new int[16];
        }
    }

    /// <summary>A client of the SDK server's command port, as the SDK describes it.</summary>
    public sealed class SdkClient : IDisposable
    {
        readonly TcpClient tcp = new TcpClient("127.0.0.1", 50040);
        readonly StringBuilder pending = new StringBuilder();
        public readonly string Banner;

        public SdkClient()
        {
            tcp.ReceiveTimeout = 20000;
            Banner = Read();
        }

        /// <summary>Sends one command, ended by a blank line, and returns its reply.</summary>
        public string Send(string command)
        {
            byte[] b = Encoding.ASCII.GetBytes(command + "\r\n\r\n");
            tcp.GetStream().Write(b, 0, b.Length);
            return Read();
        }

        /// <summary>The next reply, without its terminating blank line.</summary>
        public string Read()
        {
            byte[] b = new byte[1024];
            int end;
            while ((end = pending.ToString().IndexOf("\r\n\r\n")) < 0)
            {
                int n = tcp.GetStream().Read(b, 0, b.Length);
                if (n == 0)
                    throw new IOException("connection closed");
                pending.Append(Encoding.ASCII.GetString(b, 0, n));
            }
            string reply = pending.ToString(0, end);
            pending.Remove(0, end + 4);
            return reply;
        }

        public void WaitFor(string command, string reply)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (Send(command) != reply && sw.ElapsedMilliseconds < 20000)
                Thread.Sleep(200);
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }

    /// <summary>
    /// The four data ports, read while a run streams: each keeps the float32 samples it received,
    /// as rows of its channel count.
    /// </summary>
    public sealed class SdkData : IDisposable
    {
        public static readonly int[] Ports = { 50041, 50042, 50043, 50044 };
        readonly TcpClient[] tcp = Ports.Select(p => new TcpClient("127.0.0.1", p)).ToArray();
        readonly MemoryStream[] data = Ports.Select(p => new MemoryStream()).ToArray();
        readonly Thread[] readers;
        volatile bool stop;

        public SdkData()
        {
            readers = Enumerable.Range(0, Ports.Length).Select(i => new Thread(() =>
            {
                byte[] b = new byte[65536];
                tcp[i].ReceiveTimeout = 200;
                while (!stop)
                {
                    try
                    {
                        int n = tcp[i].GetStream().Read(b, 0, b.Length);
                        if (n == 0)
                            break;
                        lock (data[i])
                            data[i].Write(b, 0, n);
                    }
                    catch (IOException)
                    {
                    }
                }
            }) { IsBackground = true }).ToArray();
            foreach (Thread t in readers)
                t.Start();
        }

        /// <summary>The samples of port index p (0 EMG, 1 AUX, 2 IMU-EMG, 3 IMU-AUX) so far.</summary>
        public float[][] Rows(int p, int channels)
        {
            byte[] b;
            lock (data[p])
                b = data[p].ToArray();
            int rows = b.Length / 4 / channels;
            return Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, channels)
                .Select(c => BitConverter.ToSingle(b, (r * channels + c) * 4)).ToArray()).ToArray();
        }

        public void Dispose()
        {
            stop = true;
            foreach (Thread t in readers)
                t.Join();
            foreach (TcpClient c in tcp)
                c.Close();
        }
    }
}

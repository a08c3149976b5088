using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Base;
using CommandManagement;
using DF.HPFInterface;
using DF.Trigno;
using Utilities;
using Xunit;

namespace DF.Tests
{
    /// <summary>
    /// The input subsystems the hardware input block finds, each recorded and plotted through the
    /// pipeline as the acquisition application's test runs it.
    /// </summary>
    [Collection("Simulated bases")]
    public class InputSubsystemTests
    {
        class Sequencer : SequencerBase
        {
        }

        /// <summary>
        /// Starts the pipeline as the program's sequencer does (the database, then the controller)
        /// in a new home, with the stand-in bases inBases describes; once started, the subsystems
        /// are found again, as the subsystem list's refresh does.
        /// </summary>
        internal static DFInputBlock Start(string inBases)
        {
            string home = Path.Combine(Path.GetTempPath(), "InputSubsystemTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            File.WriteAllText(Path.Combine(home, "bases.xml"), inBases);
            Environment.SetEnvironmentVariable("TRIGNO_BASES", Path.Combine(home, "bases.xml"));
            Sysout.Get().MessageBar = new MessageBar();
            if (Sysout.MF == null)
            {
                Sysout.MF = new Form();
                // The PM base's start shows its status through the main window, once it has a
                // handle.
                IntPtr handle = Sysout.MF.Handle;
            }
            LowerAppReadout.Set(new LowerAppReadout());
            // The main window's commands, which the output containers bind to.
            CommandManager cm = CommandManager.Get();
            foreach (string name in new[] { "POCMaximizeSelf", "POCEqualSizeSelf", "ZoomInTime", "ZoomOutTime" })
                cm.Commands.Add(new Command(name, cm.DispatchCommandExecute, cm.DispatchCommandUpdate));
            DFController c = DFController.Get();
            c.ThisRunSampleDataPath = home;
            c.ThisRunAVDataPath = home;
            if (DB.Get().TestRunCollection == null)
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
                // The program's folder, where the PM base keeps its settings and sensor cache.
                Directory.CreateDirectory(Path.Combine(home, "EW4App", "EW4App", "4.0.0.0"));
                // A test that reached the database before any was set up left a connection to no
                // file; the start opens the new database.
                typeof(DB).GetField("mSqlCeConnection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(DB.Get(), null);
                ((IOwnedBySequencer)DB.Get()).InitPhase1(new Sequencer());
            }
            // A test that put a storage manager of its own into the controller left it out of the
            // pipeline; the start wires a new one.
            if (c.DFHardwareInputBlock == null || c.DFStorageManagerBlock.InStream == null)
            {
                if (c.DFHardwareInputBlock != null)
                    c.DFHardwareInputBlock.ReleaseResources();
                ((IOwnedBySequencer)c).InitPhase1(new Sequencer());
                ((IOwnedBySequencer)c).InitPhase3();
            }
            else
                c.DFHardwareInputBlock.RefreshSubsystemList(null);
            // As a test does before it makes a configuration.
            c.DFHardwareInputBlock.ConfigAllSubsystemChans();
            return c.DFHardwareInputBlock;
        }

        /// <summary>
        /// Records the sensors of inPCC for inSeconds as the program's test does: a channel data
        /// path for each channel, each plotted by a POPlotCurve (an audio/video channel shown by a
        /// POAVDisplay), to a new dataset's HPF file. Gives the file's channels, each read whole
        /// (its rate's share of the file's length, as the converter reads it), and the plots'
        /// channels.
        /// </summary>
        internal static float[][] Record(PipelineConfigurationCollection inPCC, double inRate, double inSeconds, out ChannelBase[] outPlotted, DFController.CDSTimeAdvancedEventDelegate inTimeListener = null)
        {
            DFController c = DFController.Get();
            c.CleanupAfterPrepForRun();
            c.ClearConfigurationLists();
            c.SampleRate = inRate;
            c.RequestPlayDuration = inSeconds;
            DFOutputManager outputs = c.DFOutputManagerBlock;
            PipelineOutputContainerBase poc = outputs.CreateAndAddPOCInstance(new ScrollingPOC());
            foreach (SensorBase sensor in inPCC.Sensors)
                foreach (CDPDescription cd in sensor.OwnedCDPDs)
                {
                    ChannelDataPath cdp = cd.MakeCDP();
                    PipelineOutputBase template = sensor.SensorChannelType == EDFChannelDataType.eTimeSeries ? new POPlotCurve() : (PipelineOutputBase)new POAVDisplay();
                    PipelineOutputBase po = outputs.CloneAndAddPipelineOutput(sensor.UserAssignedName + " " + cd.Name, template, poc);
                    cdp.OutputManagerBlock.StripList.Add(new OMStrip(0, 0, po, po.MainPort, new DrawingParameters()));
                    c.AddCDP(cdp);
                }
            c.PrepForRun();

            DBTestRun tr = new DBTestRun("Run");
            DB.Get().TestRunCollection.Add(tr);
            DBSetRun sr = new DBSetRun("Set 1", "", tr.Key, 1, DBSetRun.ECompletionCode.eSetStarted);
            DB.Get().SetRunCollection.Add(sr);
            DBRepRun rr = new DBRepRun("Rep 1", "", sr.Key, 1, DBRepRun.ECompletionCode.eRepStarted);
            DB.Get().RepRunCollection.Add(rr);
            DBDataset ds = new DBDataset(tr, sr, rr);
            DB.Get().DatasetCollection.Add(ds);
            c.DFStorageManagerBlock.CurrentDataset = ds;

            c.EnterChartPlotterMode();
            c.CDSNewTimeAdvanced += inTimeListener;
            Assert.True(c.StartDF());
            Stopwatch watch = Stopwatch.StartNew();
            while (c.DataFlowing && watch.Elapsed.TotalSeconds < inSeconds + 20)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.False(c.DataFlowing);

            outPlotted = outputs.StripList.Cast<OMStrip>().Select(s => outputs.GetChanForStrip(s)).ToArray();
            HPFFileManager reader = new HPFFileManager(c.DFStorageManagerBlock, EMMFileType.eHpf);
            reader.DSN = DB.Get().FileMappingCollection.FindForDataset(ds).Single(m => m.FullFilePath.EndsWith(".hpf")).FullFilePath;
            reader.OpenFileForRead();
            try
            {
                return Enumerable.Range(0, reader.ChannelInfo.Count)
                    .Select(i => reader.ReadDataMerge(i, 0, (int)(reader.ChannelInfo[i].PerChannelBaseFrequencyDivider * reader.LastAvailableTime))).ToArray();
            }
            finally
            {
                reader.ForceCloseFile();
            }
        }

        /// <summary>
        /// The samples the plots show are those the file holds.
        /// </summary>
        static void AssertPlotted(ChannelBase[] inPlotted, float[][] inRecorded)
        {
            Assert.Equal(inRecorded.Length, inPlotted.Length);
            for (int c = 0; c < inPlotted.Length; c++)
                Assert.Equal(inRecorded[c], new SynchronousDataGetter(inPlotted[c], new SampleTime(0), new SampleTime(inRecorded[c].Length)).RetrieveData());
        }

        // Each sensor sends Amplitude sin(2 pi Frequency t) counts in the 30 words of a 13.5 ms
        // frame; an EMG channel takes its words of each frame (the duo's EMG A the first 13, EMG B
        // the next 13), 3.3 V over 16 bits divided by its gain. The run is asked at the 1000 Hz of
        // the program's first configuration: the base takes its own fastest rate (1926 Hz), every
        // channel records the whole run at its rate, and a synthesized ramp (1000 Hz) beside the
        // base records the whole run too, each plotted at its time. Each sensor takes the next slot
        // in the order added, as the grid adds them: the EMG-only sensor, after another, slot 2;
        // the ACC-only sensor, slot 4, whose axes are the words after the 26 EMG words of a frame.
        [Fact]
        public void TrignoBaseSensorsAreRecordedAndPlotted()
        {
            double[] hz = { 10, 25, 7 }, counts = { 2000, 1000, 3000 };
            DFInputBlock input = Start("<SimulatedBases><Base><Sensor Slot=\"1\" Frequency=\"10\" Amplitude=\"2000\" /><Sensor Slot=\"2\" Frequency=\"25\" Amplitude=\"1000\" />"
                + "<Sensor Slot=\"3\" Type=\"27\" Frequency=\"7\" Amplitude=\"3000\" /><Sensor Slot=\"4\" Frequency=\"5\" Amplitude=\"4000\" /></Base></SimulatedBases>");
            // The LEADTOOLS stand-in's camera is listed as an audio/video device and as a microphone.
            // The stand-in TPM answers, so the PM base is listed; no network adapter of the
            // Myomonitor's maker is, so the Myomonitor is not.
            Assert.Equal(new[] { typeof(TrignoAInSS), typeof(DaqMxAInSS), typeof(AVInputSS), typeof(AVInputSS), typeof(TpmAInSS), typeof(SynthesizedDataSourceSS) }, input.SubsystemList.Select(ss => ss.GetType()));
            SynthesizedDataSourceSS synth = (SynthesizedDataSourceSS)input.SubsystemList[5];
            ObjectList parameters = synth.GetParameters();
            parameters[parameters.Count - 1] = true;
            synth.SetParameters(parameters);
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            pcc.AddSensor(new SensorTrignoDefault(), input.SubsystemList[0].Name, 4);
            pcc.AddSensor(new SensorTrignoEmg(), input.SubsystemList[0].Name, 4);
            pcc.AddSensor(new SensorTrignoBtDoubleMini(), input.SubsystemList[0].Name, 2);
            pcc.AddSensor(new SensorTrignoAcc(), input.SubsystemList[0].Name, 3);
            SensorSynthesizedWaveform ramp = new SensorSynthesizedWaveform { SWD = new SyntheticWaveformDescriptor("Ramp") };
            ramp.SWD.MakeRemainingSegment().V2 = 1;
            pcc.AddSensor(ramp, synth.Name, 1);

            ChannelBase[] plotted;
            float[][] data = Record(pcc, 1000, 2, out plotted);

            Assert.Equal(1926, DFController.Get().SampleRate, 0);
            Assert.Equal(14, data.Length);
            int[] emgChannels = { 0, 4, 8, 9 }, firstWord = { 0, 0, 0, 13 };
            for (int c = 0; c < emgChannels.Length; c++)
            {
                int s = Math.Min(c, 2);
                Channel emg = pcc.Sensors[s].Chans[c == 3 ? 1 : 0];
                // The EMG-only sensor's gain is the one it gives its channel.
                double gain = s == 1 ? ((SensorTrignoEmg)pcc.Sensors[1]).GetGain(0, 0) : emg.scaleFactor;
                float[] recorded = data[emgChannels[c]];
                // The file read whole: the run's samples, the last of them the sine's.
                Assert.Equal(Math.Round(2 * emg.SamplesPerFrame / 0.0135), recorded.Length);
                for (int n = 0; n < recorded.Length; n++)
                {
                    double t = (30 * (n / emg.SamplesPerFrame) + firstWord[c] + n % emg.SamplesPerFrame) * 0.0135 / 30;
                    Assert.Equal(Math.Round(counts[s] * Math.Sin(2 * Math.PI * hz[s] * t)) * 3.3 / 65535 / gain, recorded[n], 1e-8);
                }
            }
            // An accelerometer axis: one word a frame, 74 Hz.
            Assert.Equal(148, data[5].Length);
            Assert.Equal(new[] { "Acc 4.X", "Acc 4.Y", "Acc 4.Z" }, pcc.Sensors[3].OwnedCDPDs.Select(d => d.Name));
            for (int a = 0; a < 3; a++)
            {
                float[] recorded = data[10 + a];
                Assert.Equal(148, recorded.Length);
                // Its +/- 1.5 g mode's gain.
                double gain = ((SensorTrignoAcc)pcc.Sensors[3]).GetGain(0, a);
                for (int n = 0; n < recorded.Length; n++)
                    Assert.Equal(Math.Round(4000 * Math.Sin(2 * Math.PI * 5 * (30 * n + 26 + a) * 0.0135 / 30)) * 3.3 / 65535 / gain, recorded[n], 1e-6);
            }
            Assert.Equal(2000, data[13].Length);
            for (int n = 0; n < 2000; n++)
                Assert.Equal(n / 1999.0, data[13][n], 1e-5);
            AssertPlotted(plotted, data);
            // The plot's curve of a channel slower than the pipeline reaches its last samples.
            DFOutputManager outputs = DFController.Get().DFOutputManagerBlock;
            TimeAxis axis = outputs.POInstanceList.Cast<PipelineOutputBase>().First().ThisTimeAxis;
            foreach (int c in new[] { 5, 13 })
            {
                OutputManagerChannel omc = outputs.GetChanForStrip(outputs.StripList.Cast<OMStrip>().ElementAt(c));
                double factor = ((InputBlockChannel)omc.OriginChannel).PerChannelSampleRate / DFController.Get().SampleRate;
                int zoom = Math.Max(1, (int)(axis.DataZoomFactor * factor));
                bool found;
                using (GraphicsPath curve = ((OutputManagerCDS)omc.ChannelDataSource).GetDataCurve(new SampleTime(0), new SampleTime(data[c].Length),
                    axis.DataZoomFactor * factor, factor, axis, Point.Empty, out found))
                    Assert.True(curve.GetBounds().Right >= axis.TimeToXPos(new SampleTime((long)((data[c].Length - 2 * zoom) / factor))));
            }
            // The base is let go as a refresh of the list does, which closes its status window
            // (and tray icon) before the process ends.
            input.ReleaseResources();
        }

        // Input aiN of the stand-in board reads a 1 V sine of N+1 Hz; "User defined" sensors take
        // the inputs in turn and keep volts.
        [Fact]
        public void DaqMxBoardInputsAreRecordedAndPlotted()
        {
            DFInputBlock input = Start("<SimulatedBases />");
            DaqMxAInSS daq = input.SubsystemList.OfType<DaqMxAInSS>().Single();
            Assert.Equal("Simulated DAQ (Dev1)", daq.Name);
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            for (int i = 0; i < 3; i++)
                pcc.AddSensor(new SensorUserDefined(), daq.Name, 1);

            ChannelBase[] plotted;
            float[][] data = Record(pcc, 1000, 2, out plotted);

            Assert.Equal(3, data.Length);
            for (int c = 0; c < 3; c++)
            {
                Assert.Equal(2000, data[c].Length);
                for (int n = 0; n < 2000; n++)
                    Assert.Equal(Math.Sin(2 * Math.PI * (c + 1) * n / 1000.0), data[c][n], 1e-6);
            }
            AssertPlotted(plotted, data);
        }

        // The stand-in TPM (stubs/TPMComms), which the PM base's subsystem reads: pod 1's EMG is
        // 0.01 sin(2 pi k / 20) V at sample k (26 a frame of 13.5 ms), its aux channels c = 1..3
        // carry the 10-bit codes 512 + 100 c + 10 j (sample j of 2 a frame), the internal
        // accelerometer X 600, Y 512, Z 424 (2 a frame, after a first frame of zeros), both given
        // in volts as (code * 64 - 32768) * 3.3 / 65535; a GPS fix comes once a second.
        [Fact]
        public void TpmBaseSensorsAreRecordedAndPlotted()
        {
            DFInputBlock input = Start("<SimulatedBases />");
            TpmAInSS tpm = input.SubsystemList.OfType<TpmAInSS>().Single();
            Assert.Equal("Trigno Personal Monitor", tpm.Name);
            // The TPM's start ends in monitor mode, on the main window's thread.
            Stopwatch watch = Stopwatch.StartNew();
            while (!tpm.HWControl.InMonitorMode() && watch.Elapsed.TotalSeconds < 30)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The PM base's own sensors are offered on it.
            Assert.Equal(new[] { tpm.Name }, new SensorTpmAcc().GetMatchingSubsystemList());
            Assert.Equal(new[] { tpm.Name }, new SensorGPS().GetMatchingSubsystemList());
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            pcc.AddSensor(new SensorTrignoDefault(), tpm.Name, 4);
            pcc.AddSensor(new SensorTpmAcc(), tpm.Name, 3);
            pcc.AddSensor(new SensorGPS(), tpm.Name, 6);

            ChannelBase[] plotted;
            float[][] data = Record(pcc, 1926, 2, out plotted);

            Assert.Equal(13, data.Length);
            Assert.Equal(3852, data[0].Length);
            for (int n = 0; n < data[0].Length; n++)
                Assert.Equal(0.01 * Math.Sin(2 * Math.PI * n / 20), data[0][n], 3e-5);
            // The aux channels and the internal accelerometer run at 148 Hz, the GPS at 1 Hz.
            int[] samples = { 3852, 296, 296, 296, 296, 296, 296, 2, 2, 2, 2, 2, 2 };
            Func<int, double> volts = code => (code * 64 - 32768) * 3.3 / 65535;
            for (int n = 0; n < samples[1]; n++)
            {
                for (int c = 1; c <= 3; c++)
                    Assert.Equal(volts(512 + 100 * c + 10 * (n % 2)), data[c][n], 1e-5);
                int[] codes = (n < 2) ? new[] { 512, 512, 512 } : new[] { 600, 512, 424 };
                for (int axis = 0; axis < 3; axis++)
                    Assert.Equal(volts(codes[axis]), data[4 + axis][n], 1e-5);
            }
            // Latitude, longitude, altitude, accuracy, track and speed, at 1 Hz.
            float[] fix = { 45f, 7.5f, 250f, 3.5f, 90f, 1.25f };
            for (int g = 0; g < 6; g++)
                Assert.Equal(new[] { fix[g], fix[g] }, data[7 + g].Take(samples[7]));
            AssertPlotted(plotted, data.Select((d, c) => d.Take(samples[c]).ToArray()).ToArray());

            // The GPS alone runs the pipeline at its own 1 Hz.
            foreach (SensorBase sensor in pcc.Sensors.ToArray())
                pcc.RemoveSensor(sensor);
            pcc.AddSensor(new SensorGPS(), tpm.Name, 6);
            data = Record(pcc, 1926, 3, out plotted);
            Assert.Equal(1, DFController.Get().SampleRate);
            for (int g = 0; g < 6; g++)
                Assert.Equal(new[] { fix[g], fix[g], fix[g] }, data[g]);
            input.ReleaseResources();
        }

        // The Myomonitor, which is listed only where a network adapter of its maker is found (none
        // here), taken as the input block takes it: channel N of the WL stand-in reads a 1 mV sine
        // of N+1 Hz.
        [Fact]
        public void MyomonitorInputsAreRecordedAndPlotted()
        {
            DFInputBlock input = Start("<SimulatedBases />");
            Myo.MyoAInSS myo = new Myo.MyoAInSS(input);
            myo.OneTimeInitSS();
            input.SubsystemList.Add(myo);
            input.ConfigAllSubsystemChans();
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            for (int i = 0; i < 2; i++)
                pcc.AddSensor(new SensorUserDefined(), myo.Name, 1);

            ChannelBase[] plotted;
            float[][] data = Record(pcc, 1000, 2, out plotted);

            Assert.Equal(2, data.Length);
            for (int c = 0; c < 2; c++)
            {
                Assert.Equal(2000, data[c].Length);
                for (int n = 0; n < 2000; n++)
                    Assert.Equal(0.001 * Math.Sin(2 * Math.PI * (c + 1) * n / 1000.0), data[c][n], 1e-7);
            }
            AssertPlotted(plotted, data);
            input.ReleaseResources();
        }
    }

    /// <summary>
    /// The audio/video input, in a process of its own: the wireless base's driver, once started,
    /// leaves the test runner's domain without the program's settings, which the capture reads.
    /// </summary>
    [Collection("Simulated bases")]
    public class CameraInputTests
    {
        // The stand-in camera, taken as an audio/video sensor beside a synthesized ramp, and its
        // microphone as an audio sensor: the capture's clock times the run (the synthesized source
        // follows it), the camera's output shows its picture while the run records, and each
        // capture of the run is a multimedia file of the dataset, marked OK once written (the
        // stand-in writes the capture's length in seconds first).
        [Fact]
        public void CameraIsCapturedToTheDatasetAndTimesTheRun()
        {
            DFInputBlock input = InputSubsystemTests.Start("<SimulatedBases />");
            AVInputSS camera = input.SubsystemList.OfType<AVInputSS>().First();
            Assert.Equal("Stand-in camera", camera.Name);
            SynthesizedDataSourceSS synth = input.SubsystemList.OfType<SynthesizedDataSourceSS>().Single();
            ObjectList parameters = synth.GetParameters();
            parameters[parameters.Count - 1] = true;
            synth.SetParameters(parameters);
            SensorSynthesizedWaveform ramp = new SensorSynthesizedWaveform { SWD = new SyntheticWaveformDescriptor("Ramp") };
            ramp.SWD.MakeRemainingSegment().V2 = 1;
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            pcc.AddSensor(ramp, synth.Name, 1);
            pcc.AddSensor(new SensorAudioVideo(), camera.Name, 1);
            AVInputSS microphone = input.SubsystemList.OfType<AVInputSS>().Last();
            Assert.Equal("Stand-in camera microphone", microphone.Name);
            pcc.AddSensor(new SensorAudio(), microphone.Name, 1);

            ChannelBase[] plotted;
            System.Collections.Generic.List<SampleTime> captureTimes = new System.Collections.Generic.List<SampleTime> { SampleTime.Zero };
            float[] data = InputSubsystemTests.Record(pcc, 1000, 2, out plotted, (sender, e) => { if (sender is AVInputSS) lock (captureTimes) captureTimes.Add(e.NewCurrentSampleTime); }).Single();

            // The source hands out the ramp's samples at its own 100 ms ticks, up to the time the
            // capture's clock had then (how many depends on how fast the machine is).
            Assert.NotEmpty(data);
            Assert.Equal(data.Length, data.TakeWhile((v, n) => Math.Abs(v - n / 1999.0) < 1e-5).Count());
            Assert.Contains(synth.CurrentTime, captureTimes);
            POAVDisplay display = DFController.Get().DFOutputManagerBlock.POInstanceList.OfType<POAVDisplay>().First();
            Assert.True(display.Capture.Preview);
            foreach (string extension in new[] { ".avi", ".wav" })
            {
                DBFileMapping media = DB.Get().FileMappingCollection.FindForDataset(DFController.Get().DFStorageManagerBlock.CurrentDataset).Single(m => m.FullFilePath.EndsWith(extension));
                Assert.True(media.FileOK);
                // The camera's clock, started first, ended the run after its 2 s.
                Assert.True(double.Parse(File.ReadAllText(media.FullFilePath).Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture) >= (extension == ".avi" ? 2 : 0));
            }
        }
    }
}

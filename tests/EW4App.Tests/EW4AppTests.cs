using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Base;
using CommandManagement;
using DF;
using DF.HPFInterface;
using DF.SignalCache;
using Utilities;
using Xunit;

namespace EW4App.Tests
{
    /// <summary>
    /// The program started once, as Main starts it, on a new database in a temporary home.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "EW4AppTests-" + Guid.NewGuid().ToString("N"));
        public readonly TestSequencer Sequencer;
        public readonly MainWindow Window;
        public readonly bool DatabaseWasNew;

        public ProgramFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            AppPrefs.Get().Prefs.SampleDataPath = new string[] { Path.Combine(Home, "EW4Data") };
            DatabaseWasNew = !File.Exists(DatabaseFile);

            Window = new MainWindow();
            Sequencer = new TestSequencer(Window);
            Sequencer.InitPhase1();
            Sequencer.InitPhase2();
            // Under the test runner the entry assembly is the runner, so the snap-ins the program
            // finds in its own folder are loaded from this one, each as the program's scan does.
            foreach (string module in new[] { typeof(DFController).Assembly.Location, typeof(RecordTest).Assembly.Location })
            {
                try { PlugInManager.Get().LoadExternalModule(module); }
                catch (Exception) { }
            }
            Sequencer.InitPhase3();
            Window.LoadTest();
            Window.Show();
        }

        /// <summary>
        /// The program ends as its window is closed.
        /// </summary>
        public void Dispose()
        {
            Window.Close();
        }

        public static string DatabaseFile
        {
            get { return Path.Combine(Directory.GetParent(Application.UserAppDataPath).FullName, "EW4.sdf"); }
        }

        public RecordTest Test
        {
            get { return (RecordTest)Window.Test; }
        }

        /// <summary>
        /// Clicks the tool-strip button of a run command, and pumps the window's messages until the
        /// data flow has stopped; inEndCommand is clicked inEndAfterSeconds after the start.
        /// </summary>
        public void Run(string inCommand, double inEndAfterSeconds = -1, string inEndCommand = "Stop")
        {
            Click(inCommand);
            Stopwatch watch = Stopwatch.StartNew();
            while (DFController.Get().DataFlowing && watch.Elapsed.TotalSeconds < 30)
            {
                if (inEndAfterSeconds >= 0 && watch.Elapsed.TotalSeconds > inEndAfterSeconds)
                {
                    Click(inEndCommand);
                    inEndAfterSeconds = -1;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.False(DFController.Get().DataFlowing);
        }

        private void Click(string inButton)
        {
            ToolStrip tools = Window.Controls.OfType<ToolStrip>().Single();
            tools.Items.Cast<ToolStripItem>().Single(b => b.Text == inButton).PerformClick();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    [Collection("Program")]
    public class EW4AppTests
    {
        private readonly ProgramFixture mProgram;

        public EW4AppTests(ProgramFixture inProgram)
        {
            mProgram = inProgram;
        }

        /// <summary>
        /// Sets the two synthesized channels to a sine and a square of the given amplitudes and
        /// frequencies for a run of inSeconds.
        /// </summary>
        private void SetWaveforms(int inSeconds, float inSineAmplitude, float inSineHz, float inSquareAmplitude, float inSquareHz)
        {
            TestConfigurationDescriptor tcd = mProgram.Test.TCD;
            tcd.RepDuration = inSeconds;
            ((SensorSynthesizedWaveform)tcd.PCC.Sensors["Sine"]).SWD =
                RecordTest.MakeWaveform(ESynthesizedWaveformType.eSineWave, inSineAmplitude, inSineHz, inSeconds);
            ((SensorSynthesizedWaveform)tcd.PCC.Sensors["Square"]).SWD =
                RecordTest.MakeWaveform(ESynthesizedWaveformType.eSquare, inSquareAmplitude, inSquareHz, inSeconds);
        }

        /// <summary>
        /// The synthesized source spans a run from its first sample to its last, so the waveform of
        /// inHz over inSamples samples at 1 kHz is at cycle inHz * inSamples / 1000 * i / (inSamples - 1).
        /// </summary>
        private static double Cycles(double inHz, int inSamples, int i)
        {
            return inHz * inSamples / 1000.0 * i / (inSamples - 1);
        }

        private static float Sine(double inAmplitude, double inCycles)
        {
            return (float)(0.5 + inAmplitude * Math.Sin(2 * Math.PI * inCycles));
        }

        private static float Square(double inAmplitude, double inCycles)
        {
            return (float)(inCycles % 1.0 < 0.5 ? 0.5 + inAmplitude : 0.5 - inAmplitude);
        }

        private static float[][] ReadFile(string inPath)
        {
            HPFFileManager reader = new HPFFileManager(DFController.Get().DFStorageManagerBlock, EMMFileType.eHpf);
            reader.DSN = inPath;
            reader.OpenFileForRead();
            try
            {
                return Enumerable.Range(0, reader.ChannelInfo.Count)
                    .Select(c => reader.ReadDataMerge(c, 0, (int)(reader.ChannelInfo[c].PerChannelBaseFrequencyDivider * reader.LastAvailableTime))).ToArray();
            }
            finally
            {
                reader.ForceCloseFile();
            }
        }

        [Fact]
        public void StartsOnANewDatabaseWithTheTestAndItsFirstConfiguration()
        {
            Assert.True(mProgram.DatabaseWasNew);
            Assert.True(File.Exists(ProgramFixture.DatabaseFile));
            Assert.Same(mProgram.Test, DFController.Get().CurrentTest);
            Assert.Equal("Run number 2", mProgram.Test.TestRun.Name);
            Assert.Equal(new[] { "Sine", "Square" }, mProgram.Test.TCD.PCC.Sensors.Select(s => s.UserAssignedName).ToArray());
            Assert.All(mProgram.Test.TCD.PCC.Sensors, s => Assert.Equal("Synthesized Samples", s.SSName));
            Assert.Equal(mProgram.Test.TCD.ThisKey.ToString(), mProgram.Test.TestDescription.Props["LastUsedConfig"]);
        }

        // The configuration the program stores reads back with its pipeline; a row holding an
        // object of any other type is refused.
        [Fact]
        public void StoredConfigurationReadsBackAndARowOfAnotherTypeIsRefused()
        {
            TestConfigurationDescriptor tcd = mProgram.Test.TCD;
            mProgram.Test.SaveConfigToDB(tcd);
            TestConfigurationDescriptor read = (TestConfigurationDescriptor)new DBTestDescriptionConfig(tcd.ThisKey).ConfigObject;
            Assert.Equal(new object[] { tcd.Name, tcd.ThisKey, tcd.PCCKey }, new object[] { read.Name, read.ThisKey, read.PCCKey });
            PipelineConfigurationCollection pcc = (PipelineConfigurationCollection)new DBPipelineConfiguration(read.PCCKey).PipelineConfigurationData;
            Assert.Equal(tcd.PCC.Sensors.Select(s => s.UserAssignedName), pcc.Sensors.Select(s => s.UserAssignedName));

            DBTestDescriptionConfig other = new DBTestDescriptionConfig("Other", "", new Uri("http://127.0.0.1/"), 0, 0);
            DB.Get().TestDescriptionConfigCollection.Add(other);
            try
            {
                Assert.ThrowsAny<System.Runtime.Serialization.SerializationException>(() => new DBTestDescriptionConfig(other.Key).ConfigObject);
            }
            finally
            {
                DB.Get().TestDescriptionConfigCollection.Delete(other);
            }
        }

        [Fact]
        public void RecordedRunHoldsTheWaveformsAndItsRecordsSurviveARestart()
        {
            SetWaveforms(2, 0.4f, 5.0f, 0.25f, 2.0f);
            mProgram.Run("Record");

            RecordTest test = mProgram.Test;
            DBFileMapping mapping = DB.Get().FileMappingCollection.FindForDataset(test.Dataset).Single();
            Assert.True(mapping.FileOK);
            float[][] data = ReadFile(mapping.FullFilePath);
            Assert.Equal(2, data.Length);
            Assert.Equal(2000, data[0].Length);
            for (int i = 0; i < data[0].Length; i++)
            {
                Assert.Equal(Sine(0.4, Cycles(5.0, 2000, i)), data[0][i], 1e-3);
                // Away from its edges the square is at one of its levels.
                double phase = Cycles(2.0, 2000, i) % 0.5;
                if (phase > 0.01 && phase < 0.49)
                    Assert.Equal(Square(0.25, Cycles(2.0, 2000, i)), data[1][i], 1e-6);
            }

            // A restart opens the same database, where the run's records are found again.
            DB.Get().CloseConnection();
            ((IOwnedBySequencer)DB.Get()).InitPhase1(mProgram.Sequencer);
            DBTestRun run = DB.Get().TestRunCollection.FindItemByKey(test.TestRun.Key);
            Assert.Equal(DBTestRun.ECompletionCode.eRunOK, run.FinalStatus);
            DBSetRun set = DB.Get().SetRunCollection.FindForTestRun(run).Single();
            DBRepRun rep = DB.Get().RepRunCollection.FindForSetRun(set).Single(r => r.Key == test.RepRun.Key);
            Assert.Equal(DBRepRun.ECompletionCode.eRepOK, rep.FinalStatus);
            DBDataset dataset = DB.Get().DatasetCollection.FindForRepRun(rep).Single();
            Assert.Equal(mapping.FullFilePath, DB.Get().FileMappingCollection.FindForDataset(dataset).Single().FullFilePath);

            // The start restores the configuration last used on the subsystems' channels made
            // anew (RecordTest.InitTestOnCall), with the synthesized source's own defaults (it does
            // not stream); edited, it is saved at Record and records as the one made in the grid did,
            // and so again after one more start.
            for (int start = 0; start < 2; start++)
            {
                InputSubsystemBase synth = DFController.Get().DFHardwareInputBlock.SSForName("Synthesized Samples");
                ObjectList defaults = synth.GetParameters();
                defaults[defaults.Count - 1] = false;
                synth.SetParameters(defaults);
                test.PrepForConfig();
                test.TCD = test.RestoreConfigFromDB(long.Parse(test.TestDescription.Props["LastUsedConfig"]));
                test.ConfigurationGrid.LoadPCC(test.TCD.PCC);
                test.ConfigurationGrid.SetDirty();
                SetWaveforms(2, 0.4f, 5.0f, 0.25f, 2.0f);
                mProgram.Run("Record");
                Assert.Equal(data, ReadFile(DB.Get().FileMappingCollection.FindForDataset(test.Dataset).Single().FullFilePath));
            }
        }

        // The recording holds two EMG sensors on the stand-in DAQmx board (its input aiN reads a
        // 1 V sine of N+1 Hz, which the sensor's gain of 1000 takes to 1 mV), a sensor on the
        // stand-in wireless base, which sets the pipeline's rate, and the synthesized sine and
        // square.
        [Fact]
        public void RecordingPlaysBackIntoThePlots()
        {
            SetWaveforms(1, 0.3f, 3.0f, 0.2f, 1.0f);
            PipelineConfigurationCollection pcc = mProgram.Test.TCD.PCC;
            SensorBase[] added = { new SensorEMG(), new SensorEMG(), new SensorTrignoDefault() };
            try
            {
                pcc.AddSensor(added[0], "Simulated DAQ (Dev1)", 1);
                pcc.AddSensor(added[1], "Simulated DAQ (Dev1)", 1);
                pcc.AddSensor(added[2], "Trigno Wireless System", 4);
                mProgram.Run("Record");
                DFController controller = DFController.Get();
                double rate = controller.SampleRate;
                float[][] recorded = ReadFile(DB.Get().FileMappingCollection.FindForDataset(mProgram.Test.Dataset).Single().FullFilePath);

                // The playback runs at the recording's rate and ends by itself at its file's last
                // time, its time shown as it runs.
                mProgram.Run("Play back last recording");
                Assert.Equal(rate, controller.SampleRate);
                Assert.Equal(controller.DFStorageManagerBlock.OutputSignalFileManagers.Max(m => (long)m.LastAvailableTime), (long)controller.CurrentDFTime);
                Assert.DoesNotContain("Exception", Sysout.Get().MessageBar.TextControl.Text);
                // Each recorded channel is read back from the file on a path of its own, and shown.
                Assert.Equal(8, controller.CDPList.Count);
                foreach (ChannelDataPath path in controller.CDPList)
                {
                    StorageManagerChannel fromFile = controller.DFStorageManagerBlock.GetSTMChanForCDP(path);
                    float[] inFile = recorded[((HPFFileManager)fromFile.FileManager).ChannelInfo.FindIndex(ci => ci.Name.Contains(path.Name))];
                    Assert.Equal(inFile, new SynchronousDataGetter(fromFile, new SampleTime(0), new SampleTime(inFile.Length)).RetrieveData());
                    if (path.Name == "Ch2 (Dev1)")
                        Assert.Equal(Math.Sin(2 * Math.PI * 2 * 100 / rate) / 1000, inFile[100], 1e-6);
                    CacheEntry shown = controller.DFOutputManagerBlock.GetOChanForCDP(path).ChannelDataSource.FindCacheEntryAtTime(new SampleTime(0), false);
                    Assert.True(shown != null && shown.mPointCount > 0);
                }
            }
            finally
            {
                foreach (SensorBase sensor in added)
                    pcc.RemoveSensor(sensor);
            }
        }

        // Beside the PM base's accelerometer (148 Hz, the pipeline's rate) the synthesized
        // channels run at 1000 Hz, and the file's times count their samples: the playback still
        // ends with the recording's length.
        [Fact]
        public void PlaybackOfChannelsFasterThanThePipelineEndsWithTheRecording()
        {
            SetWaveforms(5, 0.3f, 1.0f, 0.3f, 1.0f);
            SensorBase acc = new SensorTpmAcc();
            mProgram.Test.TCD.PCC.AddSensor(acc, "Trigno Personal Monitor", 3);
            try
            {
                mProgram.Run("Record");
                DFController controller = DFController.Get();
                Assert.Equal(1000, controller.CDPList.Max(p => ((InputBlockChannel)controller.DFStorageManagerBlock.GetSTMChanForCDP(p).OriginChannel).PerChannelSampleRate));
                double seconds = (long)controller.CurrentDFTime / controller.SampleRate;
                mProgram.Run("Play back last recording");
                Assert.Equal(seconds, (long)controller.CurrentDFTime / controller.SampleRate, 0);
            }
            finally
            {
                mProgram.Test.TCD.PCC.RemoveSensor(acc);
            }
        }

        [Fact]
        public void AFilterSetOnOneSensorFiltersItsChannelAloneAndInItsPlayback()
        {
            SetWaveforms(1, 0.3f, 3.0f, 0.2f, 1.0f);
            SensorBase square = mProgram.Test.TCD.PCC.Sensors["Square"];
            mProgram.Test.TCD.PCC.SetSensorFilter(square, "FilterNTap1");
            try
            {
                mProgram.Run("Record");
            }
            finally
            {
                mProgram.Test.TCD.PCC.SetSensorFilter(square, "None");
            }
            float[][] recorded = ReadFile(DB.Get().FileMappingCollection.FindForDataset(mProgram.Test.Dataset).Single().FullFilePath);

            // The sine is shown as recorded; the square comes through the filter.
            DFController controller = DFController.Get();
            Func<float[][]> readShown = () => controller.CDPList.Select(path => new SynchronousDataGetter(
                controller.DFOutputManagerBlock.GetOChanForCDP(path), new SampleTime(0), new SampleTime(1000)).RetrieveData()).ToArray();
            float[][] shown = readShown();
            Assert.Equal(recorded[0], shown[0]);
            Assert.NotEqual(recorded[1], shown[1]);

            // Played back, the square comes through the filter it was recorded with.
            mProgram.Run("Play back last recording");
            Assert.Equal(shown, readShown());
        }

        // A run stopped early holds the samples that came in up to the stop, the last of them the
        // sine's, and no others.
        [Fact]
        public void RunStoppedEarlyHoldsTheSamplesThatCameIn()
        {
            SetWaveforms(5, 0.4f, 5.0f, 0.25f, 2.0f);
            mProgram.Run("Record", 1.3);
            float[] sine = ReadFile(DB.Get().FileMappingCollection.FindForDataset(mProgram.Test.Dataset).Single().FullFilePath)[0];
            Assert.InRange(sine.Length, 1000, 4999);
            for (int i = 0; i < sine.Length; i++)
                Assert.Equal(Sine(0.4, Cycles(5.0, 5000, i)), sine[i], 1e-3);
        }

        [Fact]
        public void CancelledRunIsMarkedAbortedAndStops()
        {
            SetWaveforms(5, 0.3f, 1.0f, 0.3f, 1.0f);
            mProgram.Run("Record", 0.5, "Cancel");

            RecordTest test = mProgram.Test;
            Assert.Equal(DBRepRun.ECompletionCode.eRepAborted, new DBRepRun(test.RepRun.Key).FinalStatus);
            Assert.Equal(DBTestRun.ECompletionCode.eAborted, new DBTestRun(test.TestRun.Key).FinalStatus);
        }
    }
}

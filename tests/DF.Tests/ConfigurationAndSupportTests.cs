/*
 * Tests test-configuration export and import, the import of a shared calibration record, and
 * channel allocation when the primary input changes. They also cover sensor sorting, channel
 * parameter round trips and the crash report cache, all against the database and data-flow
 * controller singletons. Start prepares both at most once per process, so each test that touches
 * them calls it first. A failed import shows a message box titled "Import Error". The tests run a
 * WinForms timer that finds and closes that box, so the import call can return.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Base;
using DF.Trigno;
using Xunit;

namespace DF.Tests
{
    /// <summary>
    /// The test configuration export and import (.emtc) and the crash report cache, on a new
    /// database and the data-flow controller as the application starts them.
    /// </summary>
    public class ConfigurationAndSupportTests
    {
        /// <summary>
        /// Opens the database in a new folder and builds the pipeline, unless another test of this
        /// process did (both are singletons, and the database stays where it was first opened).
        /// </summary>
        static void Start()
        {
            // A form is set as main window when none exists. ReportCrash records its Text as the
            // product.
            if (Sysout.MF == null)
                Sysout.MF = new Form();
            // A null user collection means the database is not open yet. If it is already open,
            // the folder it was opened in is kept.
            if (DB.Get().UserCollection == null)
            {
                // A new GUID folder for each process, so runs never share a database or need to
                // delete an old one.
                string home = Path.Combine(Path.GetTempPath(), "DF.Tests-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
                Sysout.Get().MessageBar = new MessageBar();
                ((IOwnedBySequencer)DB.Get()).InitPhase1(null);
            }
            // Runs after the database is open. A hardware input block means the controller was
            // already initialized.
            if (DFController.Get().DFHardwareInputBlock == null)
                ((IOwnedBySequencer)DFController.Get()).InitPhase1(null);
        }

        /// <summary>A test definition that owns its configurations under inDescription.</summary>
        class ConfiguredTest : TestDefinitionBase
        {
            /// <summary>
            /// Configurations saved or imported through this test are later found as owned by the
            /// description given here.
            /// </summary>
            public ConfiguredTest(DBTestDescription inDescription)
            {
                mTestDescription = inDescription;
            }
        }

        [Fact]
        public void ExportedConfigurationImportsAsANewOneAndAnotherFileIsRefused()
        {
            Start();
            DBTestDescription description = new DBTestDescription("Configuration export test");
            DB.Get().TestDescriptionCollection.Add(description);
            ConfiguredTest test = new ConfiguredTest(description);
            test.TCD = new TestConfigurationDescriptor { Name = "Knee flexion", NumReps = 3, SampleRate = 4000 };
            test.TCD.MetaTags.Add("knee");
            test.TCD.PCC.Name = "Knee pipeline";
            // The key of the stored record is used to fetch that record for the export.
            long savedKey = test.SaveConfigToDB(test.TCD).Key;
            string file = Path.Combine(Path.GetTempPath(), "knee-" + Guid.NewGuid().ToString("N") + ".emtc");
            TestConfigurationDescriptor.ExportConfiguration(DB.Get().TestDescriptionConfigCollection.FindItemByKey(savedKey), test.TCD,
                new FileStream(file, FileMode.Create, FileAccess.Write));
            byte[] bytes = File.ReadAllBytes(file);
            // Seven ASCII header bytes come first, and compressed data starts at offset 7.
            Assert.Equal("EMTC_00", Encoding.ASCII.GetString(bytes, 0, 7));
            Assert.Equal(new byte[] { 0x1f, 0x8b }, bytes.Skip(7).Take(2));   // gzip

            // Each import is stored under a name no configuration of the test has yet.
            string originalName;
            // The first import takes the name plus "(imported)". Since that name is then taken,
            // the second import below becomes "(imported copy 1)". The name from the file comes
            // back through originalName.
            Assert.Equal("Knee flexion (imported)", TestConfigurationDescriptor.ImportConfiguration(test, File.OpenRead(file), out originalName));
            Assert.Equal("Knee flexion", originalName);
            Assert.Equal("Knee flexion (imported copy 1)", TestConfigurationDescriptor.ImportConfiguration(test, File.OpenRead(file), out originalName));
            // Single proves exactly one configuration of that name is owned by the description.
            DBTestDescriptionConfig stored = description.GetConfigsOwned("Knee flexion (imported)").Single();
            TestConfigurationDescriptor imported = (TestConfigurationDescriptor)DB.Get().TestDescriptionConfigCollection.FindItemByKey(stored.Key).ConfigObject;
            Assert.Equal(new object[] { "Knee flexion (imported)", stored.Key, 3, 4000, "knee" },
                new object[] { imported.Name, imported.ThisKey, imported.NumReps, imported.SampleRate, imported.MetaTags.Single() });
            // Its pipeline is a record of its own, holding the exported pipeline.
            Assert.NotEqual(test.TCD.PCCKey, imported.PCCKey);
            // The pipeline's own DBKey equals the new record key, so the copy refers to itself
            // rather than to the exported pipeline.
            PipelineConfigurationCollection pipeline = (PipelineConfigurationCollection)DB.Get().PipelineConfigurationCollection.FindItemByKey(imported.PCCKey).PipelineConfigurationData;
            Assert.Equal(new object[] { "Knee pipeline", imported.PCCKey }, new object[] { pipeline.Name, pipeline.DBKey });

            // A file that is not an exported configuration: the user is told, nothing is stored.
            int pipelines = DB.Get().PipelineConfigurationCollection.Count;
            string told = null;
            // A Forms timer ticks on this thread's message loop. The error box's modal loop keeps
            // pumping messages, so the tick can find and close the box while ImportConfiguration
            // waits inside it.
            Timer user = new Timer { Interval = 100 };
            user.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Import Error");
                if (box != null)
                {
                    user.Stop();
                    told = box.Text;
                    // BeginInvoke queues Close to run after this tick handler returns, on the
                    // box's own thread.
                    box.BeginInvoke((MethodInvoker)box.Close);
                }
            };
            user.Start();
            // Text that lacks the export header: the import returns null instead of a name.
            Assert.Null(TestConfigurationDescriptor.ImportConfiguration(test, new MemoryStream(Encoding.ASCII.GetBytes("<items/>")), out originalName));
            user.Stop();
            Assert.Equal("Import Error", told);
            // A failed import leaves the test without a current configuration, just as a
            // successful one replaces it with the imported configuration.
            Assert.Null(test.TCD);
            Assert.Equal(pipelines, DB.Get().PipelineConfigurationCollection.Count);
        }

        // Two sensors calibrated together share one calibration record, which the export lists
        // once for each: the import stores the record once and both sensors take the new key.
        [Fact]
        public void ConfigurationWhoseSensorsShareACalibrationImports()
        {
            Start();
            DBTestDescription description = new DBTestDescription("Shared calibration test");
            DB.Get().TestDescriptionCollection.Add(description);
            ConfiguredTest test = new ConfiguredTest(description);
            test.TCD = new TestConfigurationDescriptor { Name = "Gait" };
            // One calibration record with no known positions, linked from both sensors below.
            DBCalibrationItem calibration = new DBCalibrationItem("Gait calibration", "", "SensorTrignoDefault", new System.Collections.Generic.List<KnownPositionList>());
            DB.Get().CalibrationCollection.Add(calibration);
            foreach (string name in new[] { "Left", "Right" })
            {
                SensorTrignoDefault sensor = new SensorTrignoDefault { UserAssignedName = name };
                // Each sensor is placed on the first wireless analog subsystem, which exists only
                // after Start has initialized the controller.
                sensor.SSName = DFController.Get().DFHardwareInputBlock.SubsystemList.OfType<TrignoAInSS>().First().Name;
                sensor.CalibrationRecordKey = calibration.Key;
                test.TCD.PCC.Sensors.Add(sensor);
            }
            long savedKey = test.SaveConfigToDB(test.TCD).Key;
            MemoryStream file = new MemoryStream();
            TestConfigurationDescriptor.ExportConfiguration(DB.Get().TestDescriptionConfigCollection.FindItemByKey(savedKey), test.TCD, file);

            // This timer closes any error box but records nothing; the assertions below catch a
            // failed import.
            Timer user = new Timer { Interval = 100 };
            user.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Import Error");
                if (box != null)
                    box.BeginInvoke((MethodInvoker)box.Close);
            };
            user.Start();
            string originalName;
            // ToArray copies the written bytes into a new stream that starts at position 0, while
            // the export stream is still positioned at its end.
            string imported = TestConfigurationDescriptor.ImportConfiguration(test, new MemoryStream(file.ToArray()), out originalName);
            user.Stop();
            Assert.Equal("Gait (imported)", imported);
            // test.TCD is now the imported configuration, so these keys belong to the imported
            // sensors.
            long[] keys = test.TCD.PCC.Sensors.Select(sensor => sensor.GetCalibrationRecordKeyRaw()).ToArray();
            Assert.Equal(2, keys.Length);
            Assert.Equal(keys[0], keys[1]);
            // Both sensors carry one new key rather than the exported one, so the shared record
            // was stored once and re-linked.
            Assert.NotEqual(calibration.Key, keys[0]);
            Assert.NotNull(DB.Get().CalibrationCollection.FindItemByKey(keys[0]));
        }

        // Choosing the wireless base as a test configuration's input fills its pipeline with the
        // base's sensors and leaves a synthesized sensor's channel allocated: a second
        // synthesized sensor takes another channel.
        [Fact]
        public void ChoosingTheBaseAsInputKeepsOtherSubsystemsChannelsAllocated()
        {
            Start();
            DFInputBlock input = DFController.Get().DFHardwareInputBlock;
            // As a test does before it makes a configuration.
            input.ConfigAllSubsystemChans();
            string synth = input.SubsystemList.OfType<SynthesizedDataSourceSS>().First().Name;
            TestConfigurationDescriptor tcd = new TestConfigurationDescriptor { Name = "Base and ramp" };
            SensorSynthesizedWaveform first = new SensorSynthesizedWaveform { UserAssignedName = "Ramp 1" };
            tcd.PCC.AddSensor(first, synth, 1);

            // The step under test: setting the primary input to the wireless base fills the
            // pipeline with the base's sensors.
            tcd.PrimaryInputSSName = input.SubsystemList.OfType<TrignoAInSS>().First().Name;

            Assert.True(first.OwnedCDPDs[0].IChan.Allocated);
            SensorSynthesizedWaveform second = new SensorSynthesizedWaveform { UserAssignedName = "Ramp 2" };
            tcd.PCC.AddSensor(second, synth, 1);
            // A different channel for the second sensor shows the first sensor's channel is still
            // held.
            Assert.NotSame(first.OwnedCDPDs[0].IChan, second.OwnedCDPDs[0].IChan);
            // The input block is shared with later tests, so the configuration is cleared before
            // returning.
            tcd.PCC.ClearConfiguration();
        }

        // Sensors with no channels (as a recorded sensor has none on the hardware) sort before
        // those with channels, whatever the order they were added in.
        [Fact]
        public void SensorsWithoutChannelsSortFirst()
        {
            Start();
            DFInputBlock input = DFController.Get().DFHardwareInputBlock;
            input.ConfigAllSubsystemChans();
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            SensorSynthesizedWaveform ramp = new SensorSynthesizedWaveform { UserAssignedName = "Ramp" };
            pcc.AddSensor(ramp, input.SubsystemList.OfType<SynthesizedDataSourceSS>().First().Name, 1);
            // These sensors are appended straight to the list without AddSensor, so they have no
            // subsystem or channels.
            for (int i = 0; i < 16; i++)
                pcc.Sensors.Add(new SensorTrignoDefault { UserAssignedName = "Recorded " + i });

            pcc.SortSensors();

            // The ramp was added first yet ends last, after all sixteen sensors that lack
            // channels.
            Assert.Same(ramp, pcc.Sensors.Last());
            pcc.RemoveSensor(ramp);
        }

        /// <summary>A channel's saved parameters bring back its external gain and offset.</summary>
        [Fact]
        public void ChannelParametersRestoreTheExternalOffset()
        {
            AnalogInputBlockChannel saved = new AnalogInputBlockChannel(null);
            saved.Name = "Analog 1";
            saved.ExternalGain = 2.0;
            saved.ExternalOffset = -5.0;
            AnalogInputBlockChannel restored = new AnalogInputBlockChannel(null);
            // Round trip through the serialized parameter form. Only gain and offset are compared.
            restored.DeserializeParameters(saved.SerializeParameters());
            Assert.Equal(new[] { 2.0, -5.0 }, new[] { restored.ExternalGain, restored.ExternalOffset });
        }

        [Fact]
        public void CrashReportIsCachedWhileUsageCollectionIsOnAndTheCacheKeepsTheNewest500()
        {
            Start();
            string file = WSSettingsManager.GetSettingsBasePath() + "reports.xml";
            // Removes any cache left by earlier tests, so the existence checks below start clean.
            CustomerSupport.DeleteReportFile();
            WSSettingsManager.Get().DoUsageCollection = false;
            CustomerSupport.ReportCrash("not kept");
            // With usage collection off, the report writes no file at all.
            Assert.False(File.Exists(file));

            WSSettingsManager.Get().DoUsageCollection = true;
            Sysout.MF.Text = "Acquisition";
            // 501 reports against a 500-entry limit: the oldest, "crash 1", is dropped, so the
            // cache runs from "crash 2" to "crash 501".
            for (int i = 1; i <= 501; i++)
                CustomerSupport.ReportCrash("crash " + i);
            XElement[] crashes = XDocument.Load(file).Root.Elements("crash").ToArray();
            Assert.Equal(new[] { "crash 2", "crash 501" }, new[] { (string)crashes.First().Element("details"), (string)crashes.Last().Element("details") });
            Assert.Equal(500, crashes.Length);
            // The devices field is the controller's subsystems joined with commas, and the product
            // field is the main window's text set above.
            Assert.Equal(new[] { "Acquisition", string.Join(",", DFController.Get().DFHardwareInputBlock.SubsystemList) },
                new[] { (string)crashes[0].Element("product"), (string)crashes[0].Element("devices") });

            CustomerSupport.DeleteReportFile();
            Assert.False(File.Exists(file));
            // Save keeps a new, empty cache.
            CustomerSupport.Save();
            Assert.Empty(XDocument.Load(file).Root.Elements());
        }
    }
}

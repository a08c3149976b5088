using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Base;
using CommandManagement;
using DF;
using UIHelpers;

namespace EW4App
{
    /// <summary>
    /// Records the configured sensors to an HPF file while plotting them, and plays a recording
    /// back from its file mapping. The configuration is edited in a SimpleConfigurationGrid; the
    /// first configuration is two synthesized waveforms, a sine and a square.
    /// </summary>
    public class RecordTest : TestDefinitionBase, IEMGSnapIn
    {
        private SnapInDescription mDescription = new SnapInDescription("Record",
            "Record the configured sensors to a file with live plots, and play recordings back");

        /// <summary>
        /// The output containers of a run, one column each.
        /// </summary>
        private TableLayoutPanel mColumns = new TableLayoutPanel();

        /// <summary>
        /// The output container made for each container of the configuration, by its UID there.
        /// </summary>
        private Dictionary<int, PipelineOutputContainerBase> mPOCs = new Dictionary<int, PipelineOutputContainerBase>();

        /// <summary>
        /// The configuration of a playback while one runs, built from the recording's dataset.
        /// </summary>
        private PipelineConfigurationCollection mPlaybackPCC;

        /// <summary>
        /// The pipeline's rate while the recording played back ran (its inputs may replace the
        /// configuration's rate), kept with its dataset.
        /// </summary>
        private const string kPropSampleRate = "SampleRate";
        private double mPlaybackSampleRate;

        private DBDataset mDataset;
        private bool mCanceled;

        public RecordTest()
        {
            mColumns.Dock = DockStyle.Fill;
            mColumns.RowCount = 1;
            mColumns.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            Controls.Add(mColumns);
        }

        SnapInDescription IEMGSnapIn.Description
        {
            get { return mDescription; }
        }

        /// <summary>
        /// The dataset recorded by the last run.
        /// </summary>
        public DBDataset Dataset
        {
            get { return mDataset; }
        }

        public SimpleConfigurationGrid ConfigurationGrid
        {
            get { return ConfigurationPanel as SimpleConfigurationGrid; }
        }

        #region Loading

        /// <summary>
        /// Takes the configuration last used with this test, or makes the first one.
        /// </summary>
        public override bool InitTestOnCall(TestDefinitionBase inCallingTest, object inParam)
        {
            base.InitTestOnCall(inCallingTest, inParam);

            // The subsystems' channels must exist before a configuration takes some.
            PrepForConfig();
            if (TestDescription.Props.ContainsKey(kLastUsedConfig))
                TCD = RestoreConfigFromDB(long.Parse(TestDescription.Props[kLastUsedConfig]));
            else
                TCD = MakeFactoryConfig();
            return true;
        }

        /// <summary>
        /// A sine and a square from the synthesized source, each on a channel of its own, recorded
        /// for 5 s at the synthesized sensors' rate.
        /// </summary>
        private TestConfigurationDescriptor MakeFactoryConfig()
        {
            TestConfigurationDescriptor tcd = new TestConfigurationDescriptor();
            tcd.Name = "Synthesized sine and square";
            tcd.RepDuration = 5;
            tcd.SampleRate = 1000;
            TCD = tcd;

            InputSubsystemBase synth = null;
            foreach (InputSubsystemBase ss in DFController.Get().DFHardwareInputBlock.SubsystemsOfType(EInputSubsystemType.eSynthesizedData))
                synth = ss;
            // The source streams its samples as time goes by (its last parameter); the sensors
            // keep the source's parameters with the configuration.
            Utilities.ObjectList sourceParameters = synth.GetParameters();
            sourceParameters[sourceParameters.Count - 1] = true;
            synth.SetParameters(sourceParameters);
            AddWaveformSensor(tcd.PCC, synth, "Sine", MakeWaveform(ESynthesizedWaveformType.eSineWave, 0.4f, 2.0f, tcd.RepDuration));
            AddWaveformSensor(tcd.PCC, synth, "Square", MakeWaveform(ESynthesizedWaveformType.eSquare, 0.25f, 1.0f, tcd.RepDuration));
            tcd.PCC.MakeDefaultOutputMappings(tcd.NumPlotColumns);

            SaveConfigToDB(tcd);
            TestDescription.Props[kLastUsedConfig] = tcd.ThisKey.ToString();
            TestDescription.CommitModifications();
            return tcd;
        }

        public static SensorSynthesizedWaveform AddWaveformSensor(PipelineConfigurationCollection inPCC, InputSubsystemBase inSS,
            string inName, SyntheticWaveformDescriptor inWaveform)
        {
            SensorSynthesizedWaveform sensor = new SensorSynthesizedWaveform();
            sensor.UserAssignedName = inName;
            sensor.SWD = inWaveform;
            inPCC.AddSensor(sensor, inSS.Name, 1);
            return sensor;
        }

        /// <summary>
        /// A waveform of amplitude inAmplitude about the middle of the synthesized source's range
        /// (0 to 1). A segment spans the run's normalised time 0..1 and its Omega counts cycles over
        /// that span, so inHz cycles a second over a run of inSeconds is Omega = inHz * inSeconds.
        /// </summary>
        public static SyntheticWaveformDescriptor MakeWaveform(ESynthesizedWaveformType inType, float inAmplitude, float inHz, double inSeconds)
        {
            SyntheticWaveformDescriptor swd = new SyntheticWaveformDescriptor(inType.ToString());
            WaveformSegment segment = swd.MakeRemainingSegment();
            segment.WaveformType = inType;
            // The periodic shapes run from 0 to 1: V1 scales them and V2 shifts them.
            segment.V1 = 2 * inAmplitude;
            segment.V2 = 0.5f - inAmplitude;
            segment.Theta = 0;
            segment.Omega = (float)(inHz * inSeconds);
            return swd;
        }

        /// <summary>
        /// Makes the panels: the configuration grid over the test's pipeline configuration, and
        /// the operator and subject pickers.
        /// </summary>
        public override void SetupUIAddInsOnLoad()
        {
            SimpleConfigurationGrid grid = new SimpleConfigurationGrid();
            grid.OwnerTest = this;
            grid.LoadPCC(TCD.PCC);
            ConfigurationPanel = grid;
            OperatorPanel = MakeUserPicker("Operator", TCD.Operator, delegate (DBUserItem u) { TCD.Operator = u; });
            SubjectPanel = MakeUserPicker("Subject", TCD.Subject, delegate (DBUserItem u) { TCD.Subject = u; });

            base.SetupUIAddInsOnLoad();
            ReadyToGo = true;
        }

        private Control MakeUserPicker(string inCaption, DBUserItem inCurrent, Action<DBUserItem> inSet)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Controls.Add(new Label { Text = inCaption, AutoSize = true });
            ComboBox users = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, DisplayMember = "Name" };
            foreach (DBUserItem user in DB.Get().UserCollection)
            {
                users.Items.Add(user);
                if (inCurrent != null && user.Key == inCurrent.Key)
                    users.SelectedItem = user;
            }
            users.SelectedIndexChanged += delegate { inSet((DBUserItem)users.SelectedItem); };
            panel.Controls.Add(users);
            return panel;
        }

        #endregion

        #region Commands

        public override void ConnectCommands()
        {
            LocalCommands.Add(new Command("TestPreview", OnTestPreview, UpdateTestPreviewCommand, true));
            LocalCommands.Add(new Command("TestPlay", OnTestPlay, UpdateTestPlayCommand, true));
            LocalCommands.Add(new Command("TestPause", OnTestPause, UpdateTestPauseCommand, true));
            LocalCommands.Add(new Command("TestStop", OnTestStop, UpdateTestStopCommand, true));
            LocalCommands.Add(new Command("TestCancel", OnTestCancel, UpdateTestStopCommand, true));
            LocalCommands.Add(new Command("TestPlayback", OnTestPlayback, UpdateTestPlaybackCommand, true));
            CommandManager.Get().AddCommandHandler(this);
        }

        /// <summary>
        /// The run commands go to the current test, wherever the focus is.
        /// </summary>
        public override bool WantCommands()
        {
            return DFController.Get().CurrentTest == this;
        }

        public override void OnTestPause(object sender, Command cmd)
        {
            DFController.Get().PauseOrResumeDF();
        }

        public override void UpdateTestPauseCommand(object sender, Command cmd)
        {
            cmd.Enabled = DFController.Get().ReadyToPause;
            cmd.Checked = DFController.Get().IsPaused;
        }

        public void OnTestCancel(object sender, Command cmd)
        {
            CancelDF();
        }

        public void OnTestPlayback(object sender, Command cmd)
        {
            DBDataset recording = LastRecording();
            if (recording != null)
                PlayBack(recording);
        }

        public void UpdateTestPlaybackCommand(object sender, Command cmd)
        {
            cmd.Enabled = DFController.Get().ReadyToPlay;
        }

        #endregion

        #region Runs

        /// <summary>
        /// Configures the pipeline and the outputs from the configuration (or the playback's),
        /// records a recording run to a new dataset, and starts the data flow.
        /// </summary>
        public override void StartDF()
        {
            base.StartDF();
            mCanceled = false;
            if (mPlaybackPCC == null && ConfigurationGrid != null)
            {
                ConfigurationGrid.SaveUIToPCC();
                if (ConfigurationGrid.Dirty)
                {
                    DoSaveConfig();
                    ConfigurationGrid.Dirty = false;
                }
            }

            // A playback reads its files alone: the subsystems whose channels the configuration
            // takes are prepared and started for a recording only.
            foreach (InputSubsystemBase ss in DFController.Get().DFHardwareInputBlock.SubsystemList)
                ss.HasChannelsAllocated = mPlaybackPCC == null && ss.CountMyAllocatedChannels() > 0;
            // The outputs made for the run take their time scale from the pipeline's rate.
            double rate = mPlaybackPCC == null ? TCD.SampleRate : mPlaybackSampleRate;
            DFController.Get().SampleRate = rate;
            DFController.Get().FirstAvailableDateTime = new Utilities.TimeImagerInfo(rate, DateTime.Now);
            // The outputs are laid out from the run's start, not the last run's end: a playback's
            // file could otherwise be read into them before the filters are started.
            DFController.Get().CurrentDFTime = Utilities.SampleTime.Zero;
            ConfigTestForRun();
            DFController.Get().PrepForRun();
            if (mPlaybackPCC == null)
                MakeRecordingRecords();
            DFController.Get().EnterChartPlotterMode();
            DFController.Get().StartDF();
        }

        public override void StopDF()
        {
            DFController.Get().StopDF();
        }

        public override void CancelDF()
        {
            DFController.Get().CancelDF();
        }

        /// <summary>
        /// The set of this test run (made at its first recording), a rep and its dataset. The
        /// dataset keeps the pipeline configuration as recorded, for playing it back; the storage
        /// manager names the file after the dataset and maps it to the dataset when it starts.
        /// </summary>
        private void MakeRecordingRecords()
        {
            if (SetRun == null)
            {
                SetRun = new DBSetRun("Set 1", "", TestRun.Key, 1, DBSetRun.ECompletionCode.eSetStarted);
                DB.Get().SetRunCollection.Add(SetRun);
            }
            RepRunNum++;
            RepRun = new DBRepRun("Rep " + RepRunNum, "", SetRun.Key, RepRunNum, DBRepRun.ECompletionCode.eRepStarted);
            DB.Get().RepRunCollection.Add(RepRun);

            mDataset = new DBDataset(TestRun, SetRun, RepRun);
            long configKey = TCD.PCC.DBKey;
            TCD.PCC.DBKey = -1;
            mDataset.Props[kPropPCCInDatasetKey] = SavePCCToDB(TCD.PCC).Key.ToString();
            mDataset.Props[kPropSampleRate] = DFController.Get().SampleRate.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            TCD.PCC.DBKey = configKey;
            DB.Get().DatasetCollection.Add(mDataset);

            TestRun.TestConfigName = TCD.Name;
            TestRun.TestOperatorLink = TCD.Operator.Key;
            TestRun.TestSubjectLink = TCD.Subject.Key;
            TestRun.RunOnSystem = DBSystemItem.ThisSystem().Key;
            TestRun.CommitModifications();

            Directory.CreateDirectory(DFController.Get().ThisRunSampleDataPath);
            DFController.Get().DFStorageManagerBlock.CurrentDataset = mDataset;
        }

        /// <summary>
        /// A recording that ran to its end (or was stopped) is OK; a cancelled one keeps the
        /// aborted status HandleCanceledDF gave it, as the controller reports a cancel before the
        /// stop.
        /// </summary>
        public override void HandleStoppedDF()
        {
            base.HandleStoppedDF();
            if (mPlaybackPCC != null)
            {
                mPlaybackPCC = null;
                return;
            }
            if (RepRun == null || mCanceled)
                return;
            RepRun.FinalStatus = DBRepRun.ECompletionCode.eRepOK;
            RepRun.CommitModifications();
            TestRun.FinalStatus = DBTestRun.ECompletionCode.eRunOK;
            TestRun.CommitModifications();
        }

        public override void HandleCanceledDF()
        {
            base.HandleCanceledDF();
            mCanceled = true;
            if (mPlaybackPCC != null || RepRun == null)
                return;
            RepRun.FinalStatus = DBRepRun.ECompletionCode.eRepAborted;
            RepRun.CommitModifications();
            TestRun.FinalStatus = DBTestRun.ECompletionCode.eAborted;
            TestRun.CommitModifications();
        }

        /// <summary>
        /// The dataset of the newest good HPF file.
        /// </summary>
        public DBDataset LastRecording()
        {
            foreach (DBFileMapping mapping in DB.Get().FileMappingCollection.MostRecentHPFData(1))
                return DB.Get().DatasetCollection.FindItemByKey(mapping.ForDataset);
            return null;
        }

        /// <summary>
        /// Plays a recorded dataset back: each sensor of the configuration it was recorded with
        /// reads its channels from the dataset's file.
        /// </summary>
        public void PlayBack(DBDataset inDataset)
        {
            DBPipelineConfiguration recorded = DB.Get().PipelineConfigurationCollection.FindItemByKey(
                long.Parse(inDataset.Props[kPropPCCInDatasetKey]));
            PipelineConfigurationCollection recordedPCC = (PipelineConfigurationCollection)recorded.PipelineConfigurationData;
            // The sensors' filters are kept as their parameters alone.
            recordedPCC.CompleteFilterDeserialization();
            PipelineConfigurationCollection pcc = new PipelineConfigurationCollection();
            pcc.Name = "Playback of " + inDataset.Name;
            foreach (SensorBase sensor in recordedPCC.Sensors.ToArray())
                pcc.AddDataReadingSensor(inDataset, sensor);
            pcc.MakeDefaultOutputMappings(TCD.NumPlotColumns);

            mPlaybackPCC = pcc;
            string rate;
            mPlaybackSampleRate = inDataset.Props.TryGetValue(kPropSampleRate, out rate) ? double.Parse(rate, System.Globalization.CultureInfo.InvariantCulture) : TCD.SampleRate;
            IsPreviewRun = false;
            try
            {
                StartDF();
            }
            catch
            {
                // A playback that fails to start leaves the next run to the configuration.
                mPlaybackPCC = null;
                throw;
            }
        }

        private PipelineConfigurationCollection ActivePCC(TestConfigurationDescriptor inTCD)
        {
            return mPlaybackPCC ?? inTCD.PCC;
        }

        #endregion

        #region What the base class leaves to its subclasses

        /// <summary>
        /// Takes the last run's output containers down; the new ones are put up by
        /// RestoreOutputViewFromTCD.
        /// </summary>
        public override void ConfigUIForRun()
        {
            foreach (Control old in mColumns.Controls)
                old.Dispose();
            mColumns.Controls.Clear();
            mColumns.ColumnStyles.Clear();
            mPOCs.Clear();
            base.ConfigUIForRun();
        }

        /// <summary>
        /// Makes an output container for each one of the configuration and an output for each
        /// output mapping of the plotted sensors, through the output manager, and puts the
        /// containers up as columns.
        /// </summary>
        public override void RestoreOutputViewFromTCD(TestConfigurationDescriptor inTCD)
        {
            PipelineConfigurationCollection pcc = ActivePCC(inTCD);
            bool mapped = pcc.POCPBIIs.Count > 0;
            foreach (SensorBase sensor in pcc.Sensors)
                foreach (CDPDescription cd in sensor.OwnedCDPDs)
                    mapped &= !sensor.PlotAll || cd.OutputMappings.Count > 0;
            // Sensors added in the configuration grid have no outputs yet.
            if (!mapped)
                pcc.MakeDefaultOutputMappings(inTCD.NumPlotColumns);

            DFOutputManager outputs = DFController.Get().DFOutputManagerBlock;
            mColumns.ColumnCount = pcc.POCPBIIs.Count;
            foreach (ParameterizedBlockInstanceInfo pocInfo in pcc.POCPBIIs)
            {
                PipelineOutputContainerBase template = pocInfo.ParameterizedBlockInstance as PipelineOutputContainerBase;
                if (template == null)
                {
                    // A configuration read back from the database keeps only the container's
                    // parameters; the containers it makes are scrolling ones.
                    template = new ScrollingPOC();
                    if (pocInfo.SerializedParameters != null)
                        template.DeserializeParameters(pocInfo.SerializedParameters);
                    pocInfo.ParameterizedBlockInstance = template;
                }
                PipelineOutputContainerBase poc = outputs.CreateAndAddPOCInstance(template);
                mPOCs[pocInfo.UID] = poc;
                poc.Dock = DockStyle.Fill;
                mColumns.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / pcc.POCPBIIs.Count));
                mColumns.Controls.Add(poc, mColumns.ColumnStyles.Count - 1, 0);
            }

            foreach (SensorBase sensor in pcc.Sensors)
            {
                if (!sensor.PlotAll)
                    continue;
                foreach (CDPDescription cd in sensor.OwnedCDPDs)
                {
                    foreach (OutputMapping mapping in cd.OutputMappings)
                    {
                        if (outputs.FindPOGivenTemplateID(mapping.POTemplateID) != null)
                            continue;
                        PipelineOutputBase template = (PipelineOutputBase)pcc.POPBIIs.FindGivenID(mapping.POTemplateID).ParameterizedBlockInstance;
                        outputs.CloneAndAddPipelineOutput(sensor.UserAssignedName + " " + cd.Name, template, mPOCs[mapping.POCInstancePBIID]);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the controller a channel data path for each channel of the configuration, with
        /// the sensor's filter in the output filter stack and a strip to each output the channel
        /// is mapped to.
        /// </summary>
        public override void ConfigurePipelineFromPCC(PipelineConfigurationCollection inPCC)
        {
            PipelineConfigurationCollection pcc = mPlaybackPCC ?? inPCC;
            base.ConfigurePipelineFromPCC(pcc);

            DFController controller = DFController.Get();
            controller.ClearConfigurationLists();
            controller.DFInputFilterStackBlock.ClearStack();
            controller.DFOutputFilterStackBlock.ClearStack();

            DFOutputManager outputs = controller.DFOutputManagerBlock;
            foreach (SensorBase sensor in pcc.Sensors)
            {
                DFFilterBase filter = null;
                if (sensor.FilterForAllSensorChansPBII != null)
                    filter = controller.DFOutputFilterStackBlock.AddFilter((DFFilterBase)sensor.FilterForAllSensorChansPBII.ParameterizedBlockInstance);

                for (int i = 0; i < sensor.OwnedCDPDs.Count; i++)
                {
                    CDPDescription cd = sensor.OwnedCDPDs[i];
                    ChannelDataPath cdp = cd.MakeCDP();
                    if (filter != null)
                        cdp.OutputFilterStackBlock.FilterInstances.Add(filter);
                    foreach (OutputMapping mapping in cd.OutputMappings)
                    {
                        PipelineOutputBase po = outputs.FindPOGivenTemplateID(mapping.POTemplateID);
                        if (po != null)
                            cdp.OutputManagerBlock.StripList.Add(new OMStrip(0, i, po, po.MainPort, mapping.DP));
                    }
                    controller.AddCDP(cdp);
                }
            }
        }

        #endregion
    }
}

/*
 * Defines the base user control for a runnable test: it holds per-run state (the test description,
 * run records and the current TestConfigurationDescriptor), routes UI commands through a local
 * command list, and saves and restores configurations in the database. InitTestOnCall must run
 * first: it makes this the controller's current test, advances the stored master run number,
 * creates the DBTestRun and a fresh TCD, and picks a subject. ConfigTestForRun then builds the UI
 * and pipeline, and the play, preview and stop handlers act on the DFController singleton.
 * UnloadTest marks the run unfinished and tears the UI down. The DFController, DB and Sysout
 * singletons are the state shared with the rest of the program.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Base;
using CommandManagement;

namespace DF
{
    /// <summary>
    /// This is the base class for the "Test Definition" - the basic module of functionality one chooses to run.
    /// </summary>
    public class TestDefinitionBase : UserControl, IUICommandHandler
    {
        #region Common Test Properties
        private const string kPropNumReps = "NumReps";
        private const string kPropRepDuration = "Rep Duration";
        private const string kPropNumSamples = "Num Samples";
        /// <summary>
        /// Public so that other code can use the same property key for the pipeline configuration
        /// stored in a dataset.
        /// </summary>
        public const string kPropPCCInDatasetKey = "PCCInDataset";
        /// <summary>
        /// Protected so that derived tests can use the same key to remember which configuration was
        /// used last.
        /// </summary>
        protected const string kLastUsedConfig = "LastUsedConfig";

        private Control mConfigurationPanel;
        public Control ConfigurationPanel
        {
            get { return mConfigurationPanel; }
            set { mConfigurationPanel = value; }
        }

        /// <summary>
        /// Hides Control.Name. When the instance also implements IEMGSnapIn, the snap-in
        /// description's name is returned; otherwise the control's own Name is used.
        /// </summary>
        public string Name
        {
            get
            {
                IEMGSnapIn theAsIEMG = this as IEMGSnapIn;
                if ( theAsIEMG == null )
                {
                    return base.Name;
                }
                return theAsIEMG.Description.SnapinName;
            }
        }

        /// <summary>
        /// The default display name is Name; overrides can return something friendlier without
        /// changing Name.
        /// </summary>
        public virtual string GetDisplayName()
        {
            return Name;
        }

        private Control mOperatorPanel;
        public Control OperatorPanel
        {
            get { return mOperatorPanel; }
            set { mOperatorPanel = value; }
        }

        private Control mSubjectPanel;
        public Control SubjectPanel
        {
            get { return mSubjectPanel; }
            set { mSubjectPanel = value; }
        }

        private UserPrefsUI mTestSpecificPrefs;
        public UserPrefsUI TestSpecificPrefs
        {
            get { return mTestSpecificPrefs; }
            set { mTestSpecificPrefs = value; }
        }

        private bool mReadyToGo;
        public bool ReadyToGo
        {
            get { return mReadyToGo; }
            set { mReadyToGo = value; }
        }

        private bool mIsPreviewRun;
        public bool IsPreviewRun
        {
            get { return mIsPreviewRun; }
            set { mIsPreviewRun = value; }
        }

        /// <summary>
        /// StartDF overwrites this from the DefaultPreviewDurationSec preference on every start, so
        /// the 600 initializer only matters before the first start.
        /// </summary>
        private int mPreviewDuration = 600;
        public int PreviewDuration
        {
            get { return mPreviewDuration; }
            set { mPreviewDuration = value; }
        }

        /// <summary>
        /// Placeholder text until InitTestOnCall computes the qualified name from the snap-in
        /// description; that name is then used to look up TestDescription.
        /// </summary>
        protected string mQualifiedTestName = "SetTestName!";
        public string QualifiedTestName
        {
            get { return mQualifiedTestName; }
        }

        /// <summary>
        /// Set only by InitTestOnCall and null before it. MakeConfigNameList and the save and
        /// restore-by-name methods dereference it, so they need InitTestOnCall to have run first.
        /// </summary>
        protected DBTestDescription mTestDescription;
        public DBTestDescription TestDescription
        {
            get { return mTestDescription; }
        }

        private DBTestRun mTestRun;
        public DBTestRun TestRun
        {
            get { return mTestRun; }
            set { mTestRun = value; }
        }

        private int mTestRunNum;
        public int TestRunNum
        {
            get { return mTestRunNum; }
            set { mTestRunNum = value; }
        }

        private DBSetRun mSetRun;
        public DBSetRun SetRun
        {
            get { return mSetRun; }
            set { mSetRun = value; }
        }

        private DBRepRun mRepRun;
        public DBRepRun RepRun
        {
            get { return mRepRun; }
            set { mRepRun = value; }
        }

        private int mRepRunNum;
        public int RepRunNum
        {
            get { return mRepRunNum; }
            set { mRepRunNum = value; }
        }

        /// <summary>
        /// Created fresh in InitTestOnCall. StartDF, ConfigDFForRun and the pipeline save methods
        /// read TCD.PCC, TCD.RepDuration, TCD.Operator and TCD.Project without null checks.
        /// </summary>
        private TestConfigurationDescriptor mTCD;
        public TestConfigurationDescriptor TCD
        {
            get { return mTCD; }
            set { mTCD = value; }
        }

        public virtual bool ShowInDropdown
        {
            get { return true; }
        }

        public virtual bool Callable
        {
            get { return false; }
        }

        private object mCallingParam = null;
        public object CallingParam
        {
            get { return mCallingParam; }
            set { mCallingParam = value; }
        }

        private TestDefinitionBase mCallingTest = null;
        public TestDefinitionBase CallingTest
        {
            get { return mCallingTest; }
            set { mCallingTest = value; }
        }

        /// <summary>
        /// True only when InitTestOnCall received a non-null calling test, meaning another test
        /// invoked this one.
        /// </summary>
        public bool BeingCalled
        {
            get { return CallingTest != null; }
        }

        public enum ETestReturnStatus
        {
            eUnknown,
            eOK,
            eCancel,
            eFailed
        }

        private ETestReturnStatus mTestReturnStatus;
        public ETestReturnStatus TestReturnStatus
        {
            get { return mTestReturnStatus; }
            set { mTestReturnStatus = value; }
        }

        private string mTestResultText;
        public string TestResultText
        {
            get { return mTestResultText; }
            set { mTestResultText = value; }
        }

        private object mTestResultDetails;
        public object TestResultDetails
        {
            get { return mTestResultDetails; }
            set { mTestResultDetails = value; }
        }

        private DFFilterBaseList mGatheredFilters;
        public DFFilterBaseList GatheredFilters
        {
            get { return mGatheredFilters; }
            set { mGatheredFilters = value; }
        }

        /// <summary>
        /// Protected so derived tests can set the flag directly; the property is virtual so they
        /// can also compute it.
        /// </summary>
        protected bool mConfigDirty;
        public virtual bool ConfigDirty
        {
            get { return mConfigDirty; }
            set { mConfigDirty = value; }
        }

        private bool mCreatedOutputUI;
        public bool CreatedOutputUI
        {
            get { return mCreatedOutputUI; }
            set { mCreatedOutputUI = value; }
        }

        /// <summary>
        /// It is important for capturing the commands for enabling/disabling
        /// </summary>
        private CommandManager.CommandsList mLocalCommands = null;
        /// <summary>
        /// Null until InitUICommands runs, and set back to null by TakeDownUIAddInsOnUnload.
        /// </summary>
        public CommandManager.CommandsList LocalCommands
        {
            get { return mLocalCommands; }
        }
        /// <summary>
        /// Explicit interface member that the command system reads to decide whether this handler
        /// is active; it defers to the overridable WantCommands.
        /// </summary>
        bool IUICommandHandler.UIHandlerActive
        {
            get
            {
                return WantCommands();
            }
        }
        public virtual bool WantCommands()
        {
            // By default the handler is active only while this control or one of its children has
            // focus.
            return ContainsFocus;
        }

        #endregion Common Test Properties

        public virtual void CancelTest()
        {
        }

        public virtual bool DisplayFirstWindow()
        {
            return true;
        }

        /// <summary>
        /// Registers caller and parameter, makes this the current test, resets plugins, then builds
        /// the run records. The direct cast on the next steps requires the instance to implement
        /// IEMGSnapIn, and it throws InvalidCastException otherwise.
        /// </summary>
        public virtual bool InitTestOnCall(TestDefinitionBase inCallingTest, object inParam)
        {
            CallingTest = inCallingTest;
            CallingParam = inParam;

            DFController.Get().CurrentTest = this;
            
            GatherPlugins();
            
            int theRunNum = 0;
            mQualifiedTestName = DBTestDescription.MakeTestQualifiedName(((IEMGSnapIn)this).Description);
            // A test description with this qualified name must already exist in the database,
            // because its Props are read right after.
            mTestDescription = (DB.Get().TestDescriptionCollection).FindItemByName(QualifiedTestName);
            TCD = new TestConfigurationDescriptor();

            // Run-number example: a stored MasterRunNum of "4" gives TestRunNum 5, and "5" is
            // written back. With no stored value, theRunNum is 1, so the first run is numbered 2.
            // A non-numeric stored value makes Int32.Parse throw FormatException.
            if ( TestDescription.Props.ContainsKey("MasterRunNum") )
            {
                theRunNum = Int32.Parse(TestDescription.Props["MasterRunNum"]);
            }
            else
            {
                theRunNum = 1;
            }
            TestRunNum = theRunNum + 1;
            TestDescription.Props["MasterRunNum"] = TestRunNum.ToString();
            // Commits the new counter before the DBTestRun is created, so the next call starts
            // from the updated value.
            TestDescription.CommitModifications();

            TestRun = new DBTestRun("Run number " + TestRunNum.ToString());
            // Links the run record to its description by key before adding it to the run
            // collection.
            TestRun.ForTestLink = TestDescription.Key;
            DB.Get().TestRunCollection.Add(TestRun);

            // Prefers the user named "Default". Otherwise the first user is taken, which requires
            // the user collection to hold at least one entry.
            TCD.Subject = DB.Get().UserCollection.FindItemByName("Default");
            if ( TCD.Subject == null )
            {
                TCD.Subject = DB.Get().UserCollection[0];
            }

            // The base version returns true unconditionally.
            return true;
        }

        public virtual void GatherPlugins()
        {
            // Each call replaces the list with a new empty one, so filters gathered earlier are
            // dropped.
            mGatheredFilters = new DFFilterBaseList();
        }

        public virtual void ReInitTestOnReturn(TestDefinitionBase inReturningTest, object inResult)
        {
            // Makes this test current again after a test it called has returned; the result is not
            // used here.
            DFController.Get().CurrentTest = this;
        }

        #region IUIAddIn Methods

        /// <summary>
        /// InitUICommands must come before ConnectCommands because connecting needs mLocalCommands
        /// to exist.
        /// </summary>
        public virtual void SetupUIAddInsOnLoad()
        {
            // Most testDefinitions will install their UI here
            InitUICommands();
            ConnectCommands();
        }

        public virtual void InitUICommands()
        {
            // The local command list is bound to the CommandManager singleton.
            mLocalCommands = new CommandManager.CommandsList(CommandManager.Get());
        }

        /// <summary>
        /// All commands should be connected in the "connect" routine.  Connect creates a new CommandInfo object,
        /// and optionally attaches it to any PUBLIC commands maintained by DFController, and additionally binds the
        /// CommandExecute and CommandUpdate objects to the local commands implementation in this class or wherever.
        /// </summary>
        public virtual void ConnectCommands()
        {
        }

        protected virtual void HandleCommandExecute(object sender, Command cmd)
        {
            // Only tags of type Command.TagID are dispatched; commands with any other tag, or
            // none, are ignored.
            if (cmd.Tag is Command.TagID)
            {
                switch ((Command.TagID)cmd.Tag)
                {

                }
            }
        }

        protected virtual void HandleCommandUpdate(object sender, Command cmd)
        {
            // As in HandleCommandExecute, only Command.TagID tags reach the switch.
            if (cmd.Tag is Command.TagID)
            {
                switch ((Command.TagID)cmd.Tag)
                {

                }
            }
        }

        /// <summary>
        /// This routine is called just before exit from the application directly - it is responsible
        /// for handling whatever shutdown functionality may be required.  The extra step was created
        /// to avoid (or at least mitigate) problems with other snapins that are maintained in shared
        /// environments (like DFController).
        /// </summary>
        public virtual void DoingExit()
        {
            // Store off our actual configuration for the later run
            SetTemplatesFromActual(TCD);        // Do for all POCs and POs
        }

        /// <summary>
        /// Notify that the user preferences have changed, typically some test-specific prefs
        /// </summary>
        public virtual void UserPrefsChanged()
        {
        }

        /// <summary>
        /// Reverses SetupUIAddInsOnLoad: commands are disconnected before the UI is cleaned up, and
        /// only then is the local command list released.
        /// </summary>
        public virtual void TakeDownUIAddInsOnUnload()
        {
            DisconnectCommands();
            CleanupUI();
            mLocalCommands = null;
        }

        /// <summary>
        /// Disconnects the Test Definition from the commands as necessary as it is unloaded.
        /// </summary>
        public virtual void DisconnectCommands()
        {
        }

        /// <summary>
        /// Clean up the UI that was constructed for this test Definition
        /// </summary>
        public virtual void CleanupUI()
        {
        }
        #endregion //IUIAddIn Methods

        public virtual void DisableRuntimeOutputUI()
        {
        }

        public virtual void EnableRuntimeOutputUI()
        {
        }

        public virtual void UnloadTest()
        {
            // TestRun is null if InitTestOnCall never ran, hence the check. When it is set, the
            // status here replaces the eForceFinished that ConfigTestForRun assigned.
            if (TestRun != null)
            {
                TestRun.FinalStatus = DBTestRun.ECompletionCode.eDidNotFinish;
            }
            TakeDownUIAddInsOnUnload();
            
            // Panel references are dropped after teardown so this test no longer keeps those
            // controls alive.
            ConfigurationPanel = null;
            OperatorPanel = null;
            SubjectPanel = null;
        }

        /// <summary>
        /// Whenever creating a new configuration, we could call this routine to put things in a known state.
        /// </summary>
        public virtual void PrepForConfig()
        {
            // Sets up the channels of every subsystem on the controller's hardware input block.
            DFController.Get().DFHardwareInputBlock.ConfigAllSubsystemChans();
        }

        /// <summary>
        /// Requires InitTestOnCall first, because TestRun and TCD are used without null checks.
        /// Order: clear the controller's previous preparation, set the run status, build the output
        /// UI, restore the saved view, configure the pipeline, then report readiness.
        /// </summary>
        public virtual void ConfigTestForRun()
        {
            ClearCurrentDFConfig();

            // Set the current test run's status here
            TestRun.FinalStatus = DBTestRun.ECompletionCode.eForceFinished;

            // ConfigUIForRun sets CreatedOutputUI and enables the runtime output UI before the
            // view is restored from TCD and before the pipeline is configured.
            ConfigUIForRun();
            RestoreOutputViewFromTCD(TCD);
            ConfigDFForRun();

            // The message names the test through ToString and the configuration through TCD.Name.
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eNone, "Test " + ToString() + " is ready to run with configuration " + TCD.Name);
        }

        public virtual void ClearCurrentDFConfig()
        {
            DFController.Get().CleanupAfterPrepForRun();
        }

        public virtual void ResetTestUIForConfig()
        {
        }

        /// <summary>
        /// Return a string containing a failure reason or empty if success is anticipated
        /// </summary>
        /// <param name="inTCD"></param>
        /// <returns></returns>
        public virtual string ValidateConfigOptions(TestConfigurationDescriptor inTCD)
        {
            // An empty string means the configuration is acceptable; any other text is the failure
            // reason.
            return "";
        }

        public virtual void ConfigDFForRun()
        {
            // Configures the pipeline from the current TCD's PCC; the base step only clears the
            // output containers' children.
            ConfigurePipelineFromPCC(TCD.PCC);
        }

        /// <summary>
        /// Every test has to create its own UI and present it to the user
        /// </summary>
        public virtual void ConfigUIForRun()
        {
            CreatedOutputUI = true;
            EnableRuntimeOutputUI();
        }


        /// <summary>
        /// Clears the PCC first and then resets the whole descriptor to factory values. TCD.PCC
        /// must be non-null when TCD is set.
        /// </summary>
        public virtual void ClearTCD()
        {
            if ( TCD != null )
            {
                TCD.PCC.ClearConfiguration();
                TCD.SetToFactory();
            }
        }

        /// <summary>
        /// Put the test into preview mode - w/ special options
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cmd"></param>
        public virtual void OnTestPreview(object sender, Command cmd)
        {
            // Will either Start or Stop DF depending on its current state
            if (DFController.Get().DataFlowing)
            {
                // The preview command toggles: while data is flowing it only stops. IsPreviewRun
                // is left as is here and is reset by HandleStoppedDF.
                StopDF();
                return;
            }
            
            // Go into preview
            IsPreviewRun = true;

            // Then start data flow
            StartDF();
        }

        /// <summary>
        /// Enablement: while data flows in preview, the command follows ReadyToPlay so preview can
        /// be toggled off. While a full play is flowing it is disabled. While idle it follows
        /// ReadyToPlay.
        /// </summary>
        virtual public void UpdateTestPreviewCommand(object sender, Command cmd)
        {
            bool thisTestRan = DFController.Get().ReadyToPlay;
            if (DFController.Get().DataFlowing)
            {
                if (IsPreviewRun)
                {
                    cmd.Enabled = thisTestRan;
                }
                else
                {
                    // Active test is doing the 'Play'.
                    cmd.Enabled = false;
                }
            }
            else
            {
                cmd.Enabled = thisTestRan;
            }
        }

        /// <summary>
        /// Put the test into play mode - which is the full run (non-preview)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cmd"></param>
        public virtual void OnTestPlay(object sender, Command cmd)
        {
            // Go into full play (non-preview)
            IsPreviewRun = false;

            // Then start data flow
            StartDF();
        }

        virtual public void UpdateTestPlayCommand(object sender, Command cmd)
        {
            // Play is enabled whenever the controller reports it is ready to play.
            cmd.Enabled = DFController.Get().ReadyToPlay;
        }

        public virtual void OnTestPause(object sender, Command cmd)
        {
        }

        public virtual void UpdateTestPauseCommand(object sender, Command cmd)
        {
        }

        public virtual void OnTestStop(object sender, Command cmd)
        {
            // Delegates to StopDF, which does nothing in the base class.
            StopDF();
        }

        public virtual void UpdateTestStopCommand(object sender, Command cmd)
        {
            // Stop is enabled whenever the controller reports it is ready to stop.
            cmd.Enabled = DFController.Get().ReadyToStop;
        }

        public virtual void StartDF()
        {
            // Reloads the preview length from preferences on every start, so a value set on
            // PreviewDuration beforehand does not survive.
            PreviewDuration = AppPrefs.Get().Prefs.DefaultPreviewDurationSec;
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eNone, "Data input starting");

            // Tells the controller the mode and the requested duration. Example: preview with the
            // preference at 30 gives 30, while a full run uses TCD.RepDuration instead.
            DFController.Get().ThisIsPreviewRun = IsPreviewRun;

            if (IsPreviewRun)
            {
                DFController.Get().RequestPlayDuration = PreviewDuration;
            }
            else
            {
                DFController.Get().RequestPlayDuration = TCD.RepDuration;
            }
        }

        public virtual void StopDF()
        {
        }

        public virtual void CancelDF()
        {
        }

        /// <summary>
        /// Performed when a stop is received - possibly after accepting data or accepting a cancel event
        /// </summary>
        public virtual void HandleStoppedDF()
        {
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eNone, "Data input stopping");

            // Resetting the flag means the next start is a full play unless preview is chosen
            // again.
            IsPreviewRun = false;
        }

        /// <summary>
        /// Performed when a stop is received - possibly after accepting data or accepting a cancel event
        /// </summary>
        public virtual void HandleCanceledDF()
        {
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eNone, "Data input was canceled");
        }

        #region Config Routines

        protected virtual void SetUIFromConfig(TestConfigurationDescriptor inTCD)
        {
        }

        protected virtual bool SaveUIToConfig()
        {
            return true;
        }

        /// <summary>
        /// Copies parameters from each live output container and its outputs into the matching
        /// instances in inTCD's PCC, then saves and commits that PCC. DoingExit uses this to keep
        /// the current settings for a later run.
        /// </summary>
        public virtual void SetTemplatesFromActual(TestConfigurationDescriptor inTCD)
        {
            foreach (PipelineOutputContainerBase thePOC in DFController.Get().DFOutputManagerBlock.POCInstanceList)
            {
                ParameterizedBlockInstanceInfo theInfo= inTCD.PCC.GetPOCPBIIForPOC(thePOC);
                if (theInfo == null)
                {
                    // If any live container has no matching entry in the PCC, the method returns
                    // at once: later containers are skipped and SavePCCToDB is never reached.
                    return;
                }
                (theInfo.ParameterizedBlockInstance as PipelineOutputContainerBase).SetParameters(thePOC.GetParameters());
                // Every output of a matched container needs an entry in the PCC, because the
                // lookup result is dereferenced directly.
                foreach (PipelineOutputBase thePO in thePOC.POList)
                {
                    (inTCD.PCC.GetPOPBIIForPO(thePO).ParameterizedBlockInstance as PipelineOutputBase).SetParameters(thePO.GetParameters());
                }
                
            }
            SavePCCToDB(inTCD.PCC);
        }

        public void SaveOutputViewToTCD(TestConfigurationDescriptor inTCD)
        {
        }

        public virtual void RestoreOutputViewFromTCD(TestConfigurationDescriptor inTCD)
        {
        }

        protected virtual void SetConfigToFactory(TestConfigurationDescriptor inoutTCD)
        {
            // The default factory reset goes straight to the descriptor; overrides can add
            // test-specific defaults.
            inoutTCD.SetToFactory();
        }

        protected virtual void DoSaveConfigAs()
        {
        }

        public virtual void DoSaveConfig()
        {
            // Saves and commits the current TCD.
            SaveConfigToDB(TCD);
        }

        public void DoUpdateConfig()
        {
            // Goes through UpdateConfigDB, which fills the database records but does not call
            // CommitModifications on them.
            UpdateConfigDB(TCD);
        }

        public virtual void DoLoadConfig()
        {
            // Releases the current pipeline configuration if there is one; the null checks let
            // this run before any TCD or PCC exists.
            if (TCD != null && TCD.PCC != null)
            {
                TCD.PCC.DeallocateConfiguration();
            }
        }

        public virtual void DoNewConfig()
        {
            if (TCD != null && TCD.PCC != null)
            {
                TCD.PCC.DeallocateConfiguration();
            }
        }

        /// <summary>
        /// One list instance is reused: each call clears and refills it, so a list returned earlier
        /// changes on the next call.
        /// </summary>
        private List<string> mConfigList = new List<string>(10);
        protected List<string> MakeConfigNameList()
        {
            List<DBTestDescriptionConfig> theConfigList = TestDescription.GetConfigsOwned();
            mConfigList.Clear();
            foreach (DBTestDescriptionConfig thisTDC in theConfigList)
            {
               // Example entry: a config named "Fast" gives "Fast -- " followed by the short
               // creation date and long creation time.
               mConfigList.Add(thisTDC.Name + " -- " + thisTDC.DateCreated.ToShortDateString() + " " + thisTDC.DateCreated.ToLongTimeString());
            }
            return mConfigList;
        }

        /// <summary>
        /// The optional promptOnError flag defaults to false, and only its first value is used. The
        /// key must match a stored record, because the lookup result is dereferenced.
        /// </summary>
        public virtual TestConfigurationDescriptor RestoreConfigFromDB(long inKey, params bool[] promptOnError)
        {
            DBTestDescriptionConfig theTDC = (DB.Get().TestDescriptionConfigCollection).FindItemByKey(inKey);
            TestConfigurationDescriptor inputTCD = theTDC.ConfigObject as TestConfigurationDescriptor;
            return CompleteConfigRestore(theTDC, ref inputTCD, (promptOnError.Length == 0) ? false : promptOnError[0]);
        }

        public virtual TestConfigurationDescriptor RestoreConfigFromDB(string inName, params bool[] promptOnError)
        {
            // Returns null when no config owned by this test has that name; when several share the
            // name, the first is used.
            IReadOnlyCollection<DBTestDescriptionConfig> theConfigList = TestDescription.GetConfigsOwned(inName);
            if (theConfigList == null || theConfigList.Count == 0)
            {
                return null;
            }
            DBTestDescriptionConfig theTDC = theConfigList.First();
            TestConfigurationDescriptor inputTCD = theTDC.ConfigObject as TestConfigurationDescriptor;
            return CompleteConfigRestore(theTDC, ref inputTCD, (promptOnError.Length == 0) ? false : promptOnError[0]);
        }

        /// <summary>
        /// If the stored object is not a TestConfigurationDescriptor, a factory descriptor named
        /// "Default" is built instead; ref makes the caller's variable point to it too. If
        /// RestorePCCFromDB finds no record under PCCKey, PCC becomes null here.
        /// </summary>
        private TestConfigurationDescriptor CompleteConfigRestore(DBTestDescriptionConfig dbTCD, ref TestConfigurationDescriptor newTCD, bool promptOnError)
        {
            if (newTCD == null)
            {
                newTCD = new TestConfigurationDescriptor();
                SetConfigToFactory(newTCD);
                newTCD.Name = "Default";
            }

            newTCD.PCC = RestorePCCFromDB(newTCD.PCCKey, promptOnError);
            FinishRestore(newTCD);
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eNone, "Restored configuration from database: " + newTCD.Name);

            // ThisKey is set from the database record so that later saves can refer back to it.
            newTCD.ThisKey = dbTCD.Key;
            return newTCD;
        }

        public virtual void FinishRestore(TestConfigurationDescriptor newTCD)
        {
            foreach ( EventDefinition ed in newTCD.EventDefinitionList)
            {
                // Each restored event definition is passed to the controller through
                // AddUniqueEventDefinition.
                DFController.Get().AddUniqueEventDefinition(ed);
            }
        }

        /// <summary>
        /// Finds or creates the config record by name, stores the pipeline through UpdatePCCToDB,
        /// and links both keys into inTCD. Neither record is committed here, unlike SaveConfigToDB.
        /// </summary>
        public DBTestDescriptionConfig UpdateConfigDB(TestConfigurationDescriptor inTCD)
        {
            IReadOnlyCollection<DBTestDescriptionConfig> theConfigList = TestDescription.GetConfigsOwned(inTCD.Name);
            DBTestDescriptionConfig theDBTDC = null;
            if (theConfigList.Count > 0)
            {
                // It exists, so use it and update
                theDBTDC = theConfigList.First();
            }
            else
            {
                theDBTDC = new DBTestDescriptionConfig();
                theDBTDC.Name = inTCD.Name;
                theDBTDC.TestDescriptionLink = TestDescription.Key;
                DB.Get().TestDescriptionConfigCollection.Add(theDBTDC);
            }

            DBPipelineConfiguration dbPC = UpdatePCCToDB(inTCD.PCC);
            // PCCKey is written back so a later restore (RestorePCCFromDB via PCCKey) finds this
            // pipeline record.
            inTCD.PCCKey = dbPC.Key;

            inTCD.ThisKey = theDBTDC.Key;
            theDBTDC.ConfigObject = inTCD;

            return theDBTDC;
        }

        /// <summary>
        /// Same find-or-create as UpdateConfigDB, but the pipeline is committed inside SavePCCToDB
        /// and then this config record is committed as well.
        /// </summary>
        public virtual DBTestDescriptionConfig SaveConfigToDB(TestConfigurationDescriptor inTCD)
        {
            IReadOnlyCollection<DBTestDescriptionConfig> theConfigList = TestDescription.GetConfigsOwned(inTCD.Name);
            DBTestDescriptionConfig theDBTDC = null;
            if (theConfigList.Count > 0)
            {
                // It exists, so use it and update
                theDBTDC = theConfigList.First();
            }
            else
            {
                theDBTDC = new DBTestDescriptionConfig();
                theDBTDC.Name = inTCD.Name;
                theDBTDC.TestDescriptionLink = TestDescription.Key;
                DB.Get().TestDescriptionConfigCollection.Add(theDBTDC);
            }

            DBPipelineConfiguration dbPC = SavePCCToDB(inTCD.PCC);
            inTCD.PCCKey = dbPC.Key;

            inTCD.ThisKey = theDBTDC.Key;
            theDBTDC.ConfigObject = inTCD;

            theDBTDC.CommitModifications();

            Sysout.Get().DisplayUserMessage(EMessageSeverity.eNone, "Saved configuration to database: " + theDBTDC.Name);
            return theDBTDC;
        }

        /// <summary>
        /// Finds the pipeline record by the PCC's DBKey, or creates one stamped with this machine
        /// and with the operator and project from this test's TCD. The data is assigned but not
        /// committed.
        /// </summary>
        public virtual DBPipelineConfiguration UpdatePCCToDB(PipelineConfigurationCollection inPCC)
        {
            DBPipelineConfigurationCollection theCollect = Base.DB.Get().PipelineConfigurationCollection;
            DBPipelineConfiguration theDBPC = theCollect.FindItemByKey(inPCC.DBKey);
            if (theDBPC == null)
            {
                theDBPC = new DBPipelineConfiguration();
                theDBPC.Name = inPCC.Name;
                theDBPC.Machine = DBSystemItem.ThisSystem().Key;
                theDBPC.Operator = TCD.Operator.Key;
                theDBPC.Project = TCD.Project.Key;
                theCollect.Add(theDBPC);
            }

            // Writing the key back makes the next save find this record instead of creating
            // another.
            inPCC.DBKey = theDBPC.Key;
            // FinalSerialization runs before the collection is assigned as the record's data.
            inPCC.FinalSerialization();
            theDBPC.PipelineConfigurationData = inPCC;

            return theDBPC;
        }

        public virtual DBPipelineConfiguration SavePCCToDB(PipelineConfigurationCollection inPCC)
        {
            DBPipelineConfigurationCollection theCollect = Base.DB.Get().PipelineConfigurationCollection;
            // Same lookup and creation as UpdatePCCToDB; the difference is the commit at the end.
            DBPipelineConfiguration theDBPC = theCollect.FindItemByKey(inPCC.DBKey);
            if (theDBPC == null)
            {
                theDBPC = new DBPipelineConfiguration();
                theDBPC.Name = inPCC.Name;
                theDBPC.Machine = DBSystemItem.ThisSystem().Key;
                theDBPC.Operator = TCD.Operator.Key;
                theDBPC.Project = TCD.Project.Key;
                theCollect.Add(theDBPC);
            }

            inPCC.DBKey = theDBPC.Key;
            inPCC.FinalSerialization();
            theDBPC.PipelineConfigurationData = inPCC;

            theCollect.CommitModifications(theDBPC);

            return theDBPC;
        }

        /// <summary>
        /// After restoring a PCC from config, perform an update on all the object templated instances, in case their
        /// templates have changed since the config settings were stored to the database.
        /// </summary>
        /// <param name="inPCC"></param>
        protected virtual void UpdateTemplatesFromPipeline(PipelineConfigurationCollection inPCC)
        {
            // Do the PO's first

            DFOutputManager theOMB = DFController.Get().DFOutputManagerBlock;
            // Outputs are matched to live templates by TemplateID, and outputs without a live
            // template keep their stored parameters.
            foreach (ParameterizedBlockInstanceInfo thePII in inPCC.POPBIIs)
            {
                PipelineOutputBase thePO = thePII.ParameterizedBlockInstance as PipelineOutputBase;
                PipelineOutputBase theTemplatePO = theOMB.FindPOGivenTemplateID(thePO.TemplateID);
                if (theTemplatePO != null)
                {
                    thePO.SetParameters(theTemplatePO.GetParameters());
                }
            }

            // Containers are matched by position: entry ind of the PCC takes its parameters from
            // entry ind of the live POCInstanceList, so the live list needs an entry at each
            // index.
            for (int ind = 0; ind < inPCC.POCPBIIs.Count; ind++ )
            {
                ParameterizedBlockInstanceInfo thePOCII = inPCC.POCPBIIs[ind];
                PipelineOutputContainerBase thePOC = thePOCII.ParameterizedBlockInstance as PipelineOutputContainerBase;
                PipelineOutputContainerBase theTemplatePOC = theOMB.POCInstanceList[ind];
                thePOC.SetParameters(theTemplatePOC.GetParameters());
            }
        }

        public virtual PipelineConfigurationCollection RestorePCCFromDB(long inKey, bool promptOnError)
        {
            // A negative key means no stored pipeline: a new empty collection is returned without
            // any database lookup.
            if (inKey < 0)
            {
                return new PipelineConfigurationCollection();
            }

            DBPipelineConfigurationCollection pccCollect = DB.Get().PipelineConfigurationCollection;
            DBPipelineConfiguration thePC = pccCollect.FindItemByKey(inKey);
            PipelineConfigurationCollection newPCC = null;
            // A key with no matching record yields null, which CompleteConfigRestore places into
            // the descriptor's PCC.
            if (thePC == null)
            {
                // Error situation
                return null;
            }

            // A configuration made on another machine only triggers a message; the restore
            // continues.
            if ( thePC.Machine != DBSystemItem.ThisSystem().Key )
            {
                Sysout.Get().DisplayUserMessage(EMessageSeverity.eNone, "The machine on which this configuration was created is not this machine");
                // No hard reason why a configuration can't be restored from another machine but at the moment they aren't expected to be restorable
                // The reason not to restore them is that they may be intertwined by their inputs being log playback files, which are logical to assume would not be 
                // on a different machine
            }

            newPCC = thePC.PipelineConfigurationData as PipelineConfigurationCollection;
            // Pipeline may be missing some blocks due to upgrades - need to fix the config accordingly.
            if (newPCC.CompleteDeserialization(promptOnError))
            {
                // When CompleteDeserialization returns true, the adjusted collection is saved and
                // committed right away.
                SavePCCToDB(newPCC); // Save the (possibly) newly-expanded configuration
            }
            return newPCC;
        }

        /// <summary>
        /// Builds a new factory descriptor named "Standard Configuration" with a standard pipeline;
        /// it is returned without being assigned to TCD.
        /// </summary>
        public TestConfigurationDescriptor MakeStandardTCD()
        {
            TestConfigurationDescriptor newTCD = new TestConfigurationDescriptor();
            newTCD.SetToFactory();

            newTCD.PCC.ClearConfiguration();
            newTCD.Name = "Standard Configuration";

            // Set up PCC
            PipelineConfigurationCollection.MakeStandardConfig(newTCD.PCC);

            return newTCD;
        }

        public virtual void ConfigurePipelineFromPCC(PipelineConfigurationCollection inPCC)
        {
            // Need to clear the output object configurations so that no outputs of the previous type linger
            foreach ( ParameterizedBlockInstanceInfo  bii in inPCC.POCPBIIs )
            {
                // Each container in the PCC has its children cleared, so outputs from a previous
                // configuration do not remain.
                PipelineOutputContainerBase thePOC = bii.ParameterizedBlockInstance as PipelineOutputContainerBase;
                thePOC.ClearChildren();
            }
        }

        #endregion Config Routines
    }
}

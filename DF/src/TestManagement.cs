/*
 * Holds a test's configuration and moves it to and from a portable .emtc file. Project, operator
 * and subject are kept as database keys and are looked up again on each read. An export writes a
 * seven-byte ASCII header and then gzip-compressed XML that bundles the stored test configuration,
 * its pipeline configuration and each calibration record its sensors refer to. An import checks
 * that header and picks a name no existing configuration uses. It then stores the calibrations and
 * the pipeline as new database records, rebuilds the test's TCD to point at them and saves. If any
 * step fails, the records it added are deleted again. The dialog overloads only choose a file and
 * pass its stream on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using Base;
using Utilities;

namespace DF
{
    /* Pared-down test configuration definition that's appropriate for storage in EMGworks database */
    [Serializable]
    public class TestConfigurationDescriptor
    {
        /// <summary>
        /// Each new instance goes through SetToFactory, so PCC and EventDefinitionList are never
        /// null after construction.
        /// </summary>
        public TestConfigurationDescriptor() { SetToFactory(); }
        #region ImportExport
        /// <summary>
        /// The save dialog opens in the user's Personal folder with the configuration name as the
        /// file name. FileMode.Create replaces an existing file of that name.
        /// </summary>
        public static void ExportConfiguration(DBTestDescriptionConfig dbTdc, TestConfigurationDescriptor tdc)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = "emtc";
            dialog.Filter = "EMGworks Test Configurations|*.emtc|All Files|*.*";
            dialog.Title = "Export to File...";
            dialog.FileName = tdc.Name;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (dialog.ShowDialog(Sysout.MF) == DialogResult.OK)
            {
                Sysout.MF.Cursor = Cursors.WaitCursor;
                FileStream fileStream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write);
                ExportConfiguration(dbTdc, tdc, fileStream);
                Sysout.MF.Cursor = Cursors.Arrow;
                Sysout.Get().DisplayUserMessage(EMessageSeverity.Info, "Exported configuration " + tdc.Name + " successfully.");
            }
        }

        public static void ExportConfiguration(DBTestDescriptionConfig dbTdc, TestConfigurationDescriptor tdc, Stream stream)
        {
            // The values are discarded; only the property getters run before these objects are
            // serialized.
            _ = dbTdc.ConfigObject;
            DBPipelineConfiguration pipelineConfig = new DBPipelineConfiguration(tdc.PCCKey);
            _ = pipelineConfig.PipelineConfigurationData;

            TestConfigurationExport export = new TestConfigurationExport();
            export.TestDescriptionConfig = dbTdc;
            export.PipelineConfig = pipelineConfig;
            export.Calibrations = new SerializableList<DBCalibrationItem>();
            foreach (SensorBase sensor in tdc.PCC.Sensors)
            {
                // A key of -1 marks a sensor with no calibration record, so nothing is exported
                // for it.
                if (sensor.CalibrationRecordKey != -1)
                    export.Calibrations.Add(new DBCalibrationItem(sensor.CalibrationRecordKey));
            }

            // The header goes to the raw stream ahead of the gzip wrapper and is flushed first.
            // ImportConfiguration reads exactly these seven bytes before it starts decompressing.
            stream.Write(Encoding.ASCII.GetBytes("EMTC_00"), 0, 7);
            stream.Flush();
            StreamWriter writer = new StreamWriter(new GZipStream(stream, CompressionMode.Compress));
            XmlSerializer serializer = new XmlSerializer(typeof(TestConfigurationExport));
            serializer.Serialize(writer, export);
            // Closing the writer also closes the GZipStream, which writes out the remaining
            // compressed data and closes the caller's stream.
            writer.Close();
        }

        /// <summary>
        /// The returned name and originalName are discarded here, because the stream overload
        /// reports its own errors in a message box.
        /// </summary>
        public static void ImportConfiguration(TestDefinitionBase inTest)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "emtc";
            dialog.Filter = "EMGworks Test Configurations|*.emtc|All Files|*.*";
            dialog.Title = "Import from File...";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Sysout.MF.Cursor = Cursors.WaitCursor;
                FileStream fileStream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read);
                string originalName;
                ImportConfiguration(inTest, fileStream, out originalName);
                Sysout.MF.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns the name under which the configuration was saved, or null on failure.
        /// originalName stays null if the file could not be read as far as the test configuration.
        /// </summary>
        public static string ImportConfiguration(TestDefinitionBase inTest, Stream stream, out string originalName)
        {
            // These two record what has been stored so far, so the catch block can delete exactly
            // those records.
            long pipelineKey = -1;
            Dictionary<long, long> calibrationKeyMap = new Dictionary<long, long>();
            originalName = null;
            try
            {
                byte[] header = new byte[7];
                stream.Read(header, 0, 7);
                // A wrong header throws, and the catch block turns that into the message shown to
                // the user.
                if (!Utilities.Utilities.CompareByteArrays(header, Encoding.ASCII.GetBytes("EMTC_00")))
                    throw new Exception("File does not contain an exported test configuration.");

                StreamReader reader = new StreamReader(new GZipStream(stream, CompressionMode.Decompress));
                XmlSerializer serializer = new XmlSerializer(typeof(TestConfigurationExport));
                TestConfigurationExport export = (TestConfigurationExport)serializer.Deserialize(reader);
                // Closing the reader also closes the input stream.
                reader.Close();

                originalName = export.TestDescriptionConfig.Name;

                // Find a name that no existing configuration of this test uses yet
                List<DBTestDescriptionConfig> existingConfigs;
                string newName;
                int copyIndex = 0;
                do
                {
                    // For an exported name "Squat", the loop tries "Squat (imported)" first, then
                    // "Squat (imported copy 1)", "Squat (imported copy 2)" and so on. It stops at
                    // the first name for which GetConfigsOwned finds nothing.
                    newName = export.TestDescriptionConfig.Name + (copyIndex == 0 ? " (imported)" : " (imported copy " + copyIndex + ")");
                    existingConfigs = inTest.TestDescription.GetConfigsOwned(newName);
                    copyIndex++;
                } while (existingConfigs.Count > 0);
                export.TestDescriptionConfig.Name = newName;

                foreach (DBCalibrationItem calibration in export.Calibrations)
                {
                    long oldKey = calibration.Key;
                    // A key of -1 makes Add store the record as new, and calibration.Key is read
                    // back below as the new key. An exported file that repeats a key stores that
                    // record only once, and its sensors share the one new key.
                    if (calibrationKeyMap.ContainsKey(oldKey))
                        continue;
                    calibration.Key = -1;
                    DB.Get().CalibrationCollection.Add(calibration);
                    // The map gets an entry only after Add returns, so on failure the rollback
                    // deletes only records that were really stored.
                    calibrationKeyMap.Add(oldKey, calibration.Key);
                }

                DBPipelineConfiguration pipelineConfig = export.PipelineConfig;
                // As with the calibrations, -1 makes Add store a new record. pipelineKey is set
                // only afterwards, so the rollback deletes the pipeline only if it was stored.
                pipelineConfig.Key = -1;
                DB.Get().PipelineConfigurationCollection.Add(pipelineConfig);
                pipelineKey = pipelineConfig.Key;

                // The deserialized descriptor still has the exporter's name and pipeline key.
                // These lines replace them with the new name and the new pipeline record, and set
                // the same key on the PCC.
                inTest.TCD = (TestConfigurationDescriptor)export.TestDescriptionConfig.ConfigObject;
                inTest.TCD.Name = newName;
                inTest.TCD.PCCKey = pipelineConfig.Key;
                inTest.TCD.PCC = (PipelineConfigurationCollection)pipelineConfig.PipelineConfigurationData;
                inTest.TCD.PCC.DBKey = pipelineConfig.Key;

                // Point sensors at the newly stored calibration records
                foreach (SensorBase sensor in inTest.TCD.PCC.Sensors)
                {
                    // The lookup uses GetCalibrationRecordKeyRaw, the key the sensor carried when
                    // exported. Sensors whose key is not in the map keep that key.
                    if (calibrationKeyMap.ContainsKey(sensor.GetCalibrationRecordKeyRaw()))
                        sensor.CalibrationRecordKey = calibrationKeyMap[sensor.GetCalibrationRecordKeyRaw()];
                }

                // If saving throws, the catch block still undoes the database records added above.
                inTest.DoSaveConfig();
                return newName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem importing the configuration: " + ex.Message, "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                if (pipelineKey != -1)
                    DB.Get().PipelineConfigurationCollection.Delete(new DBPipelineConfiguration(pipelineKey));
                foreach (KeyValuePair<long, long> entry in calibrationKeyMap)
                    DB.Get().CalibrationCollection.Delete(new DBCalibrationItem(entry.Value));
                // After any failure the test is left with no configuration (TCD is null), and the
                // caller gets null.
                inTest.TCD = null;
                return null;
            }
        }
        #endregion
        #region TopLevelProperties
        private string mName;
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }
        private long mThisKey = -1;
        public long ThisKey
        {
            get { return mThisKey; }
            set { mThisKey = value; }
        }
        private long mProjectKey;
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DBProjectItem Project
        {
            // A key of -1 means no project. SetToFactory sets the key to 0, which the getter looks
            // up rather than treating as none.
            get { if (mProjectKey == -1) { return null; } return DB.Get().ProjectCollection.FindItemByKey(mProjectKey); }
            set { if (value != null) { mProjectKey = value.Key; } else { mProjectKey = -1; } }
        }
        private long mOperatorKey;
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DBUserItem Operator 
        {
            // Follows the same key rule as Project, looked up in the user collection.
            get { if (mOperatorKey == -1) { return null; } return DB.Get().UserCollection.FindItemByKey(mOperatorKey); }
            set { if (value != null) { mOperatorKey = value.Key; } else { mOperatorKey = -1; } }
        }
        private long mSubjectKey;
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DBUserItem Subject 
        {
            // Follows the same key rule as Operator.
            get { if (mSubjectKey == -1) { return null; } return DB.Get().UserCollection.FindItemByKey(mSubjectKey); }
            set { if (value != null) { mSubjectKey = value.Key; } else { mSubjectKey = -1; } }
        }
        private int mNumReps = 1;
        public int NumReps
        {
            get { return mNumReps; }
            set { mNumReps = value; }
        }
        private int mRepDuration = 10;
        public int RepDuration
        {
            get { return mRepDuration; }
            set { mRepDuration = value; }
        }
        private int mSampleRate = 2000;
        public int SampleRate
        {
            get { return mSampleRate; }
            set { mSampleRate = value; }
        }
        private int mNumPlotColumns = 1;
        public int NumPlotColumns
        {
            get { return mNumPlotColumns; }
            set { mNumPlotColumns = value; }
        }
        private string mRunName;
        public string RunName
        {
            get { return mRunName; }
            set { mRunName = value; }
        }
        /// <summary>
        /// PCCKey stays -1 until the configuration is tied to a stored pipeline record.
        /// </summary>
        private long mPCCKey = -1;
        public long PCCKey 
        {
            get { return mPCCKey; }
            set { mPCCKey = value; }
        }
        private EventDefinitionList mEventDefinitionList;
        public EventDefinitionList EventDefinitionList 
        {
            get { return mEventDefinitionList; }
            set { mEventDefinitionList = value; }
        }

        private string mPrimaryInputSSName;
        public string PrimaryInputSSName
        {
            // When a Trigno system is chosen as a subsystem, force the sample rate to 1926 Hz
            get { return mPrimaryInputSSName; }
            set {
                    // The name must resolve to a subsystem, because inputSS is used without a null
                    // check. PCC must also be set before a new smart-sensor subsystem is chosen.
                    InputSubsystemBase inputSS = DFController.Get().DFHardwareInputBlock.SSForName(value);
                    // The field is assigned only after this check, so the check compares against
                    // the previous name. Setting the same name again keeps the current sensors and
                    // sample rate.
                    if (value != mPrimaryInputSSName && inputSS.SupportsSmartSensors)
                    {
                        PCC.PopulateSmartSensors(value);
                        if (inputSS is TrignoAInSS)
                            this.SampleRate = 1926;
                    }
                    mPrimaryInputSSName = value;
                }
        }

        private bool mPrimaryInputSSStartTrigSelf;
        public bool PrimaryInputSSStartTrigSelf
        {
            get { return mPrimaryInputSSStartTrigSelf; }
            set { mPrimaryInputSSStartTrigSelf = value; }
        }
        private bool mPrimaryInputSSStopTrigSelf;
        public bool PrimaryInputSSStopTrigSelf
        {
            get { return mPrimaryInputSSStopTrigSelf; }
            set { mPrimaryInputSSStopTrigSelf = value; }
        }
        #endregion
        #region MetaFields

        private StringList mMetaTags = new StringList();
        public StringList MetaTags
        {
            get { return mMetaTags; }
            set { mMetaTags = value; }
        }
        private Image mEmblem;
        public Image Emblem
        {
            get { return mEmblem; }
            set { mEmblem = value; }
        }
        #endregion
        #region PipelineConfiguration
        /// <summary>
        /// NonSerialized keeps this collection out of binary serialization of the descriptor. On
        /// import it comes from the stored pipeline record instead.
        /// </summary>
        [NonSerialized]
        private PipelineConfigurationCollection mPCC;
        public PipelineConfigurationCollection PCC
        {
			get { return mPCC; }
            set { mPCC = value; }
        }
		#endregion
		#region FactoryMethodsForSerializability
		/// <summary>
		/// Resets the descriptor to the defaults used for a new database entry, with a fresh, empty
		/// PCC and event list.
		/// </summary>
		public void SetToFactory()
        {
            // Need to init sub-structures so they are not null
            PCC = new PipelineConfigurationCollection();
            EventDefinitionList = new EventDefinitionList();
			// Need to update database entry keys so DB can be updated on next save so they are -1 or real keys 
			PCCKey = -1;

			// Put all other top-level fields into Default settings for DB entry
			Name = "Default";
			// Unlike the -1 the key properties read as none, these keys are reset to 0.
			mProjectKey = 0;
			mOperatorKey = 0;
			mSubjectKey = 0;
			mNumReps = 1;
			mRepDuration = 10;
			mSampleRate = 2000;
		}
        #endregion
    }
    /// <summary>
    /// Plain list of configuration descriptors; its explicit parameterless constructor keeps it
    /// constructible for serializers.
    /// </summary>
    public class TestConfigDataList : List<TestConfigurationDescriptor> 
    {
        #region FactoryMethodsForSerializability
        public TestConfigDataList() { }
        #endregion
    }
}

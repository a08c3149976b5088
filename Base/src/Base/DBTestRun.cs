/*
 * Maps one test run to a row of the EWTestRun table in a SQL Server Compact database. The row
 * holds links by key to the run's test description, system, project, operator and subject,
 * together with a configuration name and a completion status. The key constructor reads the row,
 * and CommitModificationsInternal writes it with an insert or update chosen by whether the key
 * already exists. Each run's extra properties are loaded and committed through the EWTestRunProp
 * table on the same connection. The collection class adds a lookup that returns every run linked
 * to a given project, loading each matching row through the key constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.ComponentModel;
using Utilities;

namespace Base
{
    public class DBTestRun : DBItemBase
    {
        /// <summary>
        /// Values start at 1 and are saved in the FinalStatus column as their int values, from
        /// eUnknown as 1 through eForceFinished as 6. Reordering or inserting members would change
        /// the meaning of rows already saved.
        /// </summary>
        [TypeConverter(typeof(EnumDescriptionOrColor))]
        public enum ECompletionCode : int
        {
            [Description("Unknown")] eUnknown = 1,
            [Description("Configuration done")] eConfigDone,
            [Description("OK")] eRunOK,
            [Description("Aborted")] eAborted,
            [Description("Did not finish")] eDidNotFinish,
            [Description("Force finished")] eForceFinished
        }

        // members
        private long mForTest;
        private long mRunOnSystem;
        private long mProjectReference;
        private string mTestConfigName;
        private long mTestOperatorLink;
        private long mTestSubject;
		/// <summary>
		/// Not part of the database row: neither the key constructor nor
		/// CommitModificationsInternal reads or writes it.
		/// </summary>
		private String mDisplayName = "";
        private ECompletionCode mFinalStatus = ECompletionCode.eUnknown;

        // interface
		public DBTestRun() 
            : this("Default") { }
        /// <summary>
        /// Delegates to the nine-argument constructor with an empty description and configuration
        /// name, zero for every link and eUnknown as the status. The key is not touched, so a
        /// commit inserts a new row unless that key already exists.
        /// </summary>
        public DBTestRun(String inName)
            : this(inName, "", 0, 0, 0, "", 0, 0, ECompletionCode.eUnknown) {}
        /// <summary>
        /// Use this to make a new one on a new key
        /// </summary>
        /// 
        public DBTestRun(String inName, String inDescription, long inTestDesc, long inSystem, 
                                        long inProjectRef, String inTestConfigName, long inTestOper, 
                                        long inTestSubj, ECompletionCode inFinalStatus)
        {
            this.Name = inName;
            this.Description = inDescription;
            this.ForTestLink = inTestDesc;
            this.RunOnSystem = inSystem;
            this.ProjectReference = inProjectRef;
            this.TestConfigName = inTestConfigName;
            this.TestOperatorLink = inTestOper;
            this.TestSubjectLink = inTestSubj;
            this.FinalStatus = inFinalStatus;
        }

        /// <summary>
        /// Passes zeros for the operator and subject links in the nine-value part, then supplies
        /// the real links as the last two arguments, which the twelve-argument constructor writes
        /// last. With inputkey 5, subject 7 and operator 9, the run ends with key 5,
        /// TestSubjectLink 7 and TestOperatorLink 9.
        /// </summary>
        public DBTestRun(String inName, String testConfigurationName, 
                            long inputkey, long inputTestSubjectLink,
                            long inputTestOperatorLink)
            :this(inName, "", 0, 0, 0, testConfigurationName, 0, 0, 
                    DBTestRun.ECompletionCode.eUnknown, inputkey, inputTestSubjectLink, 
                    inputTestOperatorLink){}

        /// <summary>
        /// Sets the nine values through the properties, then writes the key and the last two
        /// arguments straight to the fields, so inTestSubjectLink and inTestOperatorLink override
        /// inTestSubj and inTestOper. Because mKey is set, a later commit updates the row with that
        /// key if one exists; otherwise the INSERT runs and mKey is replaced by the new identity.
        /// </summary>
        public DBTestRun(String inName, String inDescription, long inTestDesc, long inSystem,
            long inProjectRef, String inTestConfigName, long inTestOper, long inTestSubj,
            ECompletionCode inFinalStatus, long inkey, long inTestSubjectLink, long inTestOperatorLink)
        {
            this.Name = inName;
            this.Description = inDescription;
            this.ForTestLink = inTestDesc;
            this.RunOnSystem = inSystem;
            this.ProjectReference = inProjectRef;
            this.TestConfigName = inTestConfigName;
            this.TestOperatorLink = inTestOper;
            this.TestSubjectLink = inTestSubj;
            this.FinalStatus = inFinalStatus;
            this.mKey = inkey;
            this.mTestSubject = inTestSubjectLink;
            this.mTestOperatorLink = inTestOperatorLink;
        }

        /// <summary>
        /// This takes the key for the run info row in the DB and fills in the class data members
        /// </summary>
        /// <param name="key"></param>
        public DBTestRun(long key)
        {
            // The key is expected to name an existing row. Columns are read by position, so the
            // order of the SELECT list must match the reader indexes below.
            this.mKey = key;
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(
                    @"SELECT
                    Name, Description, EWTestDescriptionID, 
                    EWSystemID, EWProjectID, TestConfigName, 
                    TestOperator, TestSubject, 
                    FinalStatus, DateCreated, DateModified
                    FROM EWTestRun WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", this.Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                this.Name = (String)reader[0];
                this.Description = (String)reader[1];
                this.ForTestLink = (long)reader[2];
                this.RunOnSystem = (long)reader[3];
                this.ProjectReference = (long)reader[4];
                this.TestConfigName = (String)reader[5];
                this.TestOperatorLink = (long)reader[6];
                this.TestSubjectLink = (long)reader[7];
                // FinalStatus is unboxed straight into the enum, which works because the enum's
                // underlying type is int. A stored value outside 1 to 6 still loads, as an unnamed
                // enum value.
                this.FinalStatus = (ECompletionCode)reader[8];
                this.DateCreated = (DateTime)reader[9];
                this.DateModified = (DateTime)reader[10];
                // Runs on the same open connection after the main row is read. It passes the same
                // property table and column names that CommitModificationsInternal uses, so the
                // two calls must change together.
                LoadProperties(conn, "EWTestRunProp", "EWTestRunID");
            }
            catch (SqlCeException ex)
            {
                // Only SqlCeException is wrapped; casting errors from unexpected column types
                // propagate unchanged.
                throw new DBException(ex);
            }
        }

        /// <summary>
        /// Each long link property holds a key into another table; 0 is the value that the shorter
        /// constructors store.
        /// </summary>
        [DisplayName("Test type")]
        [TypeConverter(typeof(TestDescriptionLinkConverter))]
        public long ForTestLink
        {
            get { return mForTest; }
            set { mForTest = value; }
        }
        [DisplayName("System where the test was run")]
        [TypeConverter(typeof(SystemLinkConverter))]
        public long RunOnSystem
        {
            get { return mRunOnSystem; }
            set { mRunOnSystem = value; }
        }
        [DisplayName("Member of project")]
        [TypeConverter(typeof(ProjectLinkConverter))]
		public long ProjectReference 
		{
			get { return mProjectReference; }
			set { mProjectReference = value; }
		}
        [DisplayName("Run with configuration")]
        public String TestConfigName
        {
            get { return mTestConfigName; }
            set { mTestConfigName = value; }
        }
        [DisplayName("Test operator")]
        [TypeConverter(typeof(UserLinkConverter))]
        public long TestOperatorLink
        {
            get { return mTestOperatorLink; }
            set { mTestOperatorLink = value; }
        }
        [DisplayName("Test subject")]
        [TypeConverter(typeof(UserLinkConverter))]
        public long TestSubjectLink
        {
            get { return mTestSubject; }
            set { mTestSubject = value; }
        }
		/// <summary>
		/// Excluded from XML serialization and never written to or read from the database row.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
        public String DisplayName
        {
            get 
			{
				if (String.IsNullOrEmpty(mDisplayName.Trim()))
					return "fix this name thing";
				return mDisplayName;
			}
			set { mDisplayName = value; }
        }
        [DisplayName("Final status of the test run")]
        public ECompletionCode FinalStatus
        {
            get { return mFinalStatus; }
            set { mFinalStatus = value; }
        }

        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(
                    @"SELECT COUNT(*) FROM EWTestRun
                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", this.Key);
                // A count of 0 selects the INSERT; otherwise the existing row is updated in place,
                // and only the UPDATE needs @id.
                int count = (int)cmd.ExecuteScalar();
                if (count == 0)
                {
                    // DateCreated and DateModified are set by GETDATE() in the database and read
                    // back after the write.
                    cmd = new SqlCeCommand(
                       @"INSERT INTO EWTestRun
                        (Name, Description, EWTestDescriptionID, 
                        EWSystemID, EWProjectID, TestConfigName, 
                        TestOperator, TestSubject,
                        FinalStatus, DateCreated, DateModified)
                        VALUES
                        (@name, @description, @descriptionid, 
                        @system, @project, @config,
                        @operator, @subject, 
                        @status, GETDATE(), GETDATE())", conn);
                }
                else
                {
                    cmd = new SqlCeCommand(
                        @"UPDATE EWTestRun SET 
                        Name=@name, Description=@description, 
                        EWTestDescriptionID=@descriptionid, 
                        EWSystemID=@system, EWProjectID=@project,
                        TestConfigName=@config,
                        TestOperator=@operator, TestSubject=@subject, 
                        FinalStatus=@status, DateModified=GETDATE()
                        WHERE ID=@id", conn);
                    cmd.Parameters.Add("@id", this.Key);
                }
                cmd.Parameters.Add("@name", this.Name);
                cmd.Parameters.Add("@description", this.Description);
                cmd.Parameters.Add("@descriptionid", this.ForTestLink);
                cmd.Parameters.Add("@system", this.RunOnSystem);
                cmd.Parameters.Add("@project", this.ProjectReference);
                cmd.Parameters.Add("@config", this.TestConfigName);
                cmd.Parameters.Add("@operator", this.TestOperatorLink);
                cmd.Parameters.Add("@subject", this.TestSubjectLink);
                // The status is sent as its int value, which matches what the key constructor
                // unboxes into the enum.
                cmd.Parameters.Add("@status", (int)this.FinalStatus);
                cmd.ExecuteNonQuery();
                if (count == 0)
                {
                    // Run directly after the INSERT on the same connection so that it reports the
                    // new row's identity. The decimal result is converted to long.
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    this.mKey = (long)((decimal)cmd.ExecuteScalar());
                }

                // Reading the dates back gives the object the exact GETDATE() timestamps stored
                // for both insert and update.
                cmd = new SqlCeCommand(
                    @"SELECT DateCreated, DateModified FROM
                    EWTestRun WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", this.Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                this.DateCreated = (DateTime)reader[0];
                this.DateModified = (DateTime)reader[1];
                // Called last, once mKey already holds the identity of a newly inserted row.
                CommitPropertyModifications(conn, "EWTestRunProp", "EWTestRunID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }

    public class DBTestRunCollection : DBCollectionBase<DBTestRun>
    {
        public DBTestRunCollection() : base("EWTestRun") { }

        /// <summary>
        /// Returns an empty list when no run carries the project's key. A null inProject throws
        /// NullReferenceException when its Key is read.
        /// </summary>
        public IEnumerable<DBTestRun> FindForProject(DBProjectItem inProject)
        {
            SqlCeConnection conn = null;
            List<DBTestRun> retList = new List<DBTestRun>();

            // collectionSync is held for the whole query and load, so other code that locks on it
            // waits until every run is built.
            lock (collectionSync)
            {
                try
                {
                    conn = DB.Get().GetConnection();
                    SqlCeCommand cmd = new SqlCeCommand(
                        @"SELECT ID FROM " + mTableName + " WHERE EWProjectID=@projid", conn);
                    cmd.Parameters.Add("@projid", inProject.Key);

                    SqlCeDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Each ID is loaded by the DBTestRun key constructor, which runs its own
                        // query and property load on a connection from DB.Get() while this reader
                        // is still open.
                        DBTestRun thisRun = new DBTestRun((long)reader[0]);
                        retList.Add(thisRun);
                    }
                }
                catch (SqlCeException ex)
                {
                    throw new DBException(ex);
                }
            }
            return retList;
        }
    }
}

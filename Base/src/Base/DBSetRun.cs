/*
 * Represents one EWSetRun row, a numbered set within a test run, and loads and saves it through
 * SQL Server Compact. The key constructor reads the row and its extra properties immediately. The
 * other constructors only fill memory until CommitModificationsInternal inserts or updates the row
 * and copies back the dates and any new ID. DBSetRunCollection adds a lookup that loads every set
 * whose EWTestRunID matches a given test run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using System.ComponentModel;

namespace Base
{
    [Serializable]
    public class DBSetRun : DBItemBase
    {
        private long mForRunLink = 0;
        private int mSetNum = 0;
        private ECompletionCode mFinalStatus;

        /// <summary>
        /// Stored by ordinal in the FinalStatus column, from eUnknown as 0 to eSetAborted as 3.
        /// Reordering or inserting members changes what existing rows mean.
        /// </summary>
        [TypeConverter(typeof(EnumDescriptionOrColor))]
        public enum ECompletionCode
        {
            [Description("Unknown")]
            eUnknown,
            [Description("Started")]
            eSetStarted,
            [Description("OK")]
            eSetOK,
            [Description("Aborted")]
            eSetAborted
        }

        public DBSetRun() : this("Default", "", 0, 0, ECompletionCode.eUnknown) {}
        public DBSetRun(string inName) : this(inName, "", 0, 0, ECompletionCode.eUnknown) {}

        /// <summary>
        /// Backs DisplayName only; the SQL in this class neither reads nor writes it.
        /// </summary>
        string mDisplayName = "";

        public DBSetRun(string inName, string inDescription, long inTest, int inSetNum, 
                        ECompletionCode inFinalStatus)
        {
            Name = inName;
            Description = inDescription;
            ForRunLink = inTest;
            SetNum = inSetNum;
            FinalStatus = inFinalStatus;
        }

        /// <summary>
        /// Presets Key. On commit, a row with that ID is updated; if none exists, a new row is
        /// inserted and Key is replaced by the identity the database assigns.
        /// </summary>
        public DBSetRun(string inName, long inKey) : this(inName, "", 0, 0, ECompletionCode.eUnknown, inKey) {}

        public DBSetRun(string inName, string inDescription, long inTest, int inSetNum,
                        ECompletionCode inFinalStatus, long inKey)
        {
            Name = inName;
            Description = inDescription;
            ForRunLink = inTest;
            SetNum = inSetNum;
            FinalStatus = inFinalStatus;
            Key = inKey;
        }

        /// <summary>
        /// Loads an existing row. The reader indexes below follow the SELECT column order. Each
        /// cast needs a non-null value of exactly that type; a DBNull throws InvalidCastException,
        /// which the SqlCeException catch does not wrap.
        /// </summary>
        public DBSetRun(long key)
        {
            mKey = key;

            // load from DB
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT\r\n"+
                    "                    Name, Description, EWTestRunID, SetNumber, \r\n" +
                    "                    FinalStatus, DateCreated, DateModified\r\n" +
                    "                    FROM EWSetRun WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                Name = (string)reader[0];
                Description = (string)reader[1];
                ForRunLink = (long)reader[2];
                SetNum = (int)reader[3];
                FinalStatus = (ECompletionCode)reader[4];
                DateCreated = (DateTime)reader[5];
                DateModified = (DateTime)reader[6];

                // Loads the extra properties kept in EWSetRunProp, matched through its EWSetRunID
                // column.
                LoadProperties(conn, "EWSetRunProp", "EWSetRunID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        [Category("Set Run Specific"),
         PropertyOrder(101),
         ReadOnly(true),
         DisplayName("ID of the run to which the set belongs")]
        public long ForRunLink
        {
            get { return mForRunLink; }
            set { mForRunLink = value; }
        }

        [Category("Set Run Specific"),
         PropertyOrder(102),
         DisplayName("Sequence number of this set")]
        public int SetNum
        {
            get { return mSetNum; }
            set { mSetNum = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string DisplayName
        {
            // Falls back to a fixed text when the stored name is empty or whitespace only.
            get { return string.IsNullOrEmpty(mDisplayName.Trim()) ? "fix this name thing" : mDisplayName; }
            set { mDisplayName = value; }
        }

        [Category("Set Run Specific"),
         PropertyOrder(103),
         DisplayName("Final status of the set run")]
        public ECompletionCode FinalStatus
        {
            get { return mFinalStatus; }
            set { mFinalStatus = value; }
        }

        /// <summary>
        /// Saves by ID. A COUNT on Key chooses between INSERT and UPDATE, so a new object whose Key
        /// matches no row is inserted. Both statements stamp the dates with GETDATE(), and the
        /// SELECT afterwards copies them back so the object matches the stored row.
        /// </summary>
        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();

                SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM EWSetRun\r\n" +
                    "                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                int exists = (int)cmd.ExecuteScalar();

                if (exists == 0)
                {
                    // doesn't exist; insert new
                    cmd = new SqlCeCommand("INSERT INTO EWSetRun\r\n" +
                        "                        (Name, Description, EWTestRunID, SetNumber, \r\n" +
                        "                        FinalStatus, DateCreated, DateModified)\r\n" +
                        "                        VALUES\r\n" +
                        "                        (@name, @description, @testid, @setnum, \r\n" +
                        "                        @status, GETDATE(), GETDATE())", conn);
                }
                else
                {
                    // exists; update old
                    cmd = new SqlCeCommand("UPDATE EWSetRun SET \r\n" +
                        "                        Name=@name, Description=@description, \r\n" +
                        "                        EWTestRunID=@testid, SetNumber=@setnum, \r\n" +
                        "                        FinalStatus=@status, DateModified=GETDATE()\r\n" +
                        "                        WHERE ID=@id", conn);
                    cmd.Parameters.Add("@id", Key);
                }
                cmd.Parameters.Add("@name", Name);
                cmd.Parameters.Add("@description", Description);
                cmd.Parameters.Add("@testid", ForRunLink);
                cmd.Parameters.Add("@setnum", SetNum);
                // The enum is sent as its integer, the same form the key constructor casts back
                // from.
                cmd.Parameters.Add("@status", (int)FinalStatus);
                cmd.ExecuteNonQuery();

                if (exists == 0)
                {
                    // get ID from last inserted row
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    // @@IDENTITY is session-scoped, so it has to run on this connection right
                    // after the INSERT. It comes back as a decimal, hence the unboxing to Decimal
                    // before narrowing to long.
                    mKey = Decimal.ToInt64((Decimal)cmd.ExecuteScalar());
                }

                cmd = new SqlCeCommand("SELECT DateCreated, DateModified FROM\r\n" +
                    "                    EWSetRun WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];

                // Runs last, once Key holds the row's ID, including a freshly assigned one.
                CommitPropertyModifications(conn, "EWSetRunProp", "EWSetRunID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }

    public class DBSetRunCollection : DBCollectionBase<DBSetRun>
    {
        public DBSetRunCollection()
            : base("EWSetRun")
        { }

        /// <summary>
        /// Returns every set belonging to the given run in the order the database returns them, or
        /// an empty list. The query runs under the collection's collectionSync lock. Each ID is
        /// then fully loaded, properties included, by the DBSetRun(long) constructor, which issues
        /// its own queries for each row.
        /// </summary>
        public IEnumerable<DBSetRun> FindForTestRun(DBTestRun inTestRun)
        {
            SqlCeConnection conn = null;
            List<DBSetRun> sets = new List<DBSetRun>();

            lock (collectionSync)
            {
                try
                {
                    conn = DB.Get().GetConnection();
                    SqlCeCommand cmd = new SqlCeCommand("SELECT ID FROM " + mTableName + " WHERE EWTestRunID=@testid", conn);
                    cmd.Parameters.Add("@testid", inTestRun.Key);
                    SqlCeDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        sets.Add(new DBSetRun((long)reader[0]));
                    }
                }
                catch (SqlCeException ex)
                {
                    throw new DBException(ex);
                }
            }

            return sets;
        }
    }
}

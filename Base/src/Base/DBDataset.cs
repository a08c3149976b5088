/*
 * Maps a row of the EWDataset table, with its name-value properties in EWDatasetProp, onto a
 * DBDataset, and adds a collection that finds datasets by repetition run. A dataset is either
 * filled from arguments in memory or loaded by key. CommitModificationsInternal writes it back,
 * inserting when no row has the current key and updating otherwise, then reloads the timestamps
 * the database set. Database work in this file goes through DB.Get().GetConnection(), and
 * SqlCeExceptions are rethrown as DBException.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.Common;
using Utilities;

namespace Base
{
    public class DBDataset : DBItemBase
    {
        private string mBasePath = "C:\\EW4Data\\";

        /// <summary>
        /// Key of the owning repetition run, stored in the EWRepRunID column; FindForRepRun matches
        /// datasets on that column.
        /// </summary>
        private long mForRepRun;

        private string mDisplayName = "";

        public DBDataset()
            : this("Default", "", 0, "")
        {
        }

        public DBDataset(string inName)
            : this(inName, "", 0, "")
        {
        }

        /// <summary>
        /// Names the dataset from the three runs via MakeDatasetName and links it to inRepRun's
        /// key, so all three arguments must be non-null.
        /// </summary>
        public DBDataset(DBTestRun inTestRun, DBSetRun inSetRun, DBRepRun inRepRun)
            : this(MakeDatasetName(inTestRun, inSetRun, inRepRun), "", inRepRun.Key, "")
        {
        }

        public DBDataset(string inName, string inDescription,
            long inRepID, string inBasePath)
        {
            this.Name = inName;
            this.Description = inDescription;
            this.ForRepRun = inRepID;
            this.BasePath = inBasePath;
        }

        /// <summary>
        /// Sets the key before querying because the ID parameter reads Key. The casts need every
        /// selected column to be non-null, and EWRepRunID must hold a 64-bit integer so it unboxes
        /// to long.
        /// </summary>
        public DBDataset(long key)
        {
            mKey = key;

            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand(
                    "SELECT\r\n" +
                    "                    Name, Description, EWRepRunID, BasePath, DateCreated, DateModified\r\n" +
                    "                    FROM EWDataset WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();

                Name = (string)reader[0];
                Description = (string)reader[1];
                ForRepRun = (long)reader[2];
                BasePath = (string)reader[3];
                DateCreated = (DateTime)reader[4];
                DateModified = (DateTime)reader[5];

                LoadProperties(conn, "EWDatasetProp", "EWDatasetID");
            }

            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        [System.ComponentModel.TypeConverter(typeof(RepRunLinkConverter))]
        [System.ComponentModel.DisplayName("For repetition")]
        public long ForRepRun
        {
            get { return mForRepRun; }
            set { mForRepRun = value; }
        }

        public string BasePath
        {
            get { return mBasePath; }
            set { mBasePath = value; }
        }

        /// <summary>
        /// Concatenates with no separator, so BasePath must end in one: BasePath "C:\EW4Data\" with
        /// Name "Run_A" gives "C:\EW4Data\Run_A", while an empty BasePath gives just "Run_A".
        /// </summary>
        public string DatasetRootName
        {
            get { return BasePath + this.Name; }
        }

        /// <summary>
        /// Ignored by XML serialization. A blank or whitespace-only value reads back as a fixed
        /// placeholder; any other value is returned as stored, untrimmed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string DisplayName
        {
            get 
            {

                if (string.IsNullOrEmpty(mDisplayName.Trim()))
                {
                    return "fix this name thing";
                }
                else
                {
                    return mDisplayName;                    
                }
            }
            set { mDisplayName = value; }
        }

        /// <summary>
        /// Upserts by key. A row count of zero means insert, after which the new identity becomes
        /// the key. The dates set by GETDATE() are then read back, and the properties are committed
        /// last on the same connection.
        /// </summary>
        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM EWDataset\r\n" +
                    "                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                int count = (int)cmd.ExecuteScalar();

                if (count == 0)
                {
                    cmd = new SqlCeCommand("INSERT INTO EWDataset\r\n" +
                        "                        (Name, Description, EWRepRunID, BasePath, DateCreated, DateModified)\r\n" +
                        "                        VALUES\r\n" +
                        "                        (@name, @description, @rep, @path, GETDATE(), GETDATE())", conn);
                }
                else
                {
                    cmd = new SqlCeCommand("UPDATE EWDataset SET\r\n" +
                        "                        Name=@name, Description=@description, EWRepRunID=@rep,\r\n" +
                        "                        BasePath=@path, DateModified=GETDATE()\r\n" +
                        "                        WHERE ID=@id", conn);
                    // Only the UPDATE text uses @id; on insert the database assigns the ID.
                    cmd.Parameters.Add("@id", Key);
                }

                cmd.Parameters.Add("@name", Name);
                cmd.Parameters.Add("@description", Description);
                cmd.Parameters.Add("@rep", ForRepRun);
                cmd.Parameters.Add("@path", BasePath);

                cmd.ExecuteNonQuery();

                if (count == 0)
                {
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    // @@IDENTITY arrives as a boxed decimal, so it is unboxed to decimal and then
                    // converted, because a direct unbox to long would throw. This step must come
                    // before the date query, which filters on Key.
                    mKey = (long)(decimal)cmd.ExecuteScalar();
                }

                cmd = new SqlCeCommand("SELECT DateCreated, DateModified FROM\r\n                    EWDataset WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];

                CommitPropertyModifications(conn, "EWDatasetProp", "EWDatasetID");
            }

            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        /// <summary>
        /// Builds one DBFileMapping from the ID of each EWFileMapping row whose EWDatasetID equals
        /// Key; the list is empty when none match.
        /// </summary>
        public List<DBFileMapping> GetFileMappingsOwned()
        {
            List<DBFileMapping> mappings = new List<DBFileMapping>();
            SqlCeConnection conn = null;

            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT ID FROM EWFileMapping\r\n" +
                    "                    WHERE EWDatasetID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    mappings.Add(new DBFileMapping((long)reader[0]));
                }
            }

            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }

            return mappings;
        }

        /// <summary>
        /// Joins the names with underscores and replaces spaces before calling MakeValidPath, so
        /// "Test 1", "SetA" and "Rep 2" become "Test_1_SetA_Rep_2". A null Name adds nothing, since
        /// string concatenation treats null as empty.
        /// </summary>
        public static string MakeDatasetName(DBTestRun inTestRun,
            DBSetRun inSetRun, DBRepRun inRepRun)
        {
            return Utilities.Utilities.MakeValidPath(
                    (inTestRun.Name + "_" + inSetRun.Name + "_" + inRepRun.Name).Replace(" ", "_"));
        }
    }

    public class DBDatasetCollection : DBCollectionBase<DBDataset>
    {
        public DBDatasetCollection()
            : base("EWDataset")
        {

        }

        /// <summary>
        /// Loads each matching dataset by key into a filled list, so every query finishes while
        /// collectionSync is held. No match gives an empty list, and the lock is released when a
        /// DBException leaves the block.
        /// </summary>
        public IEnumerable<DBDataset> FindForRepRun(DBRepRun inRepRun)
        {
            SqlCeConnection conn = null;
            List<DBDataset> datasets = new List<DBDataset>();

            lock (collectionSync)
            {
                try
                {
                    conn = DB.Get().GetConnection();
                    SqlCeCommand cmd = new SqlCeCommand("SELECT ID FROM " + mTableName +
                        " WHERE EWRepRunID=@rep", conn);
                    cmd.Parameters.Add("@rep", inRepRun.Key);
                    SqlCeDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        datasets.Add(new DBDataset((long)reader[0]));
                    }
                }
                catch (SqlCeException ex)
                {
                    throw new DBException(ex);
                }
            }

            return datasets;
        }
    }
}

/*
 * Represents one row of the EWFileMapping table, linking a file path to a dataset along with flags
 * that say whether the file is usable and whether it came from a preview run. An item is either
 * built in memory, where Key stays at -1 from the base constructor, or loaded from an existing row
 * by key. CommitModificationsInternal is reached through the base class CommitModifications lock.
 * It decides between insert and update by counting rows with the current key, then reads back the
 * generated identity and the server-set dates so the object matches the stored row. No property
 * table is read or written for this type.
 */
using System;
using System.Data.SqlServerCe;
using System.ComponentModel;

namespace Base
{
    public class DBFileMapping : DBItemBase
    {
        /// <summary>
        /// Chains to the full constructor, giving a mapping named "Default" with an empty
        /// description and path, dataset 0 and FileOK set to true.
        /// </summary>
        public DBFileMapping()
            : this("Default", "", 0, true, false, "")
        {
        }

        /// <summary>
        /// Only sets fields in memory; nothing touches the database until CommitModifications is
        /// called.
        /// </summary>
        public DBFileMapping(String inName, String inDescription, long inDatasetID,
            bool inFileOK, bool inFileIsPreview, String inFilePath) : base()
        {
            this.Name = inName;
            this.Description = inDescription;
            this.ForDataset = inDatasetID;
            this.FileOK = inFileOK;
            this.FileIsPreview = inFileIsPreview;
            this.FullFilePath = inFilePath;
        }

        /// <summary>
        /// NOTE: This function works only if the mapping is already in the
        /// database.
        /// </summary>
        /// <param name="key"></param>
        public DBFileMapping(long key)
        {
            // Key must be set before the query because the @id parameter below reads it through
            // the Key property.
            mKey = key;
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand comm = new SqlCeCommand(@"SELECT
                    Name, Description, EWDatasetID, FileOK, FileIsPreview, FilePath,
                    DateCreated, DateModified
                    FROM EWFileMapping WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                SqlCeDataReader reader = comm.ExecuteReader();
                // The result of Read is not checked, so a row with this key must already exist for
                // the column reads below to succeed.
                reader.Read();
                // Each cast needs a non-null value of exactly that type; a DBNull in any column
                // fails its cast with an InvalidCastException, which is not wrapped in
                // DBException.
                Name = (string)reader[0];
                Description = (string)reader[1];
                ForDataset = (long)reader[2];
                FileOK = (bool)reader[3];
                FileIsPreview = (bool)reader[4];
                FullFilePath = (string)reader[5];
                DateCreated = (DateTime)reader[6];
                DateModified = (DateTime)reader[7];
            }
            catch (SqlCeException ex)
            {
                // Only SqlCeException is translated; the original is handed to DBException, so
                // callers see one exception type for database failures.
                throw new DBException(ex);
            }
        }

        private long mForDataset;
        [DisplayName("For dataset"), TypeConverter(typeof(DatasetLinkConverter))]
        public long ForDataset
        {
            get { return mForDataset; }
            set { mForDataset = value; }
        }

        private bool mFileOK;
        [ReadOnly(true), DisplayName("Is the file OK?"),
            TypeConverter(typeof(BooleanYesNoConverter))]
        public bool FileOK
        {
            get { return mFileOK; }
            set { mFileOK = value; }
        }

        private bool mFileIsPreview;
        [ReadOnly(true), DisplayName("Is the file from a preview run?"),
            TypeConverter(typeof(BooleanYesNoConverter))]
        public bool FileIsPreview
        {
            get { return mFileIsPreview; }
            set { mFileIsPreview = value; }
        }

        private EMMFileType mFileType;
        [ReadOnly(true), DisplayName("File type")]
        public EMMFileType FileType
        {
            get { return mFileType; }
            set { mFileType = value; }
        }

        private string mFullFilePath;
        [ReadOnly(true), DisplayName("File path")]
        public string FullFilePath
        {
            get { return mFullFilePath; }
            set { mFullFilePath = value; }
        }

        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand comm = new SqlCeCommand(@"SELECT COUNT(*) FROM EWFileMapping
                    WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                // Count is 0 for an unsaved item with Key -1 and for a key whose row no longer
                // exists; in both cases the item is inserted as a new row. Example: a fresh
                // mapping with Key -1 finds no row and takes the INSERT path.
                int count = (int)comm.ExecuteScalar();
                if (count == 0)
                    comm = new SqlCeCommand(@"INSERT INTO EWFileMapping
                        (Name, Description, EWDatasetID, FileOK, FileIsPreview, FilePath,
                        DateCreated, DateModified)
                        VALUES
                        (@name, @description, @dataset, @ok, @preview, @path, 
                        GETDATE(), GETDATE())", conn);
                else
                {
                    // @id is added only in this branch because the INSERT text has no @id
                    // placeholder, and each new SqlCeCommand starts with an empty parameter list.
                    comm = new SqlCeCommand(@"UPDATE EWFileMapping SET
                        Name=@name, Description=@description, EWDatasetID=@dataset,
                        FileOK=@ok, FileIsPreview=@preview, FilePath=@path, DateModified=GETDATE()
                        WHERE ID=@id", conn);
                    comm.Parameters.Add("@id", Key);
                }
                // These parameters are shared by both statements, so their names must match in
                // both the INSERT and the UPDATE text.
                comm.Parameters.Add("@name", Name);
                comm.Parameters.Add("@description", Description);
                comm.Parameters.Add("@dataset", ForDataset);
                comm.Parameters.Add("@ok", FileOK);
                comm.Parameters.Add("@preview", FileIsPreview);
                comm.Parameters.Add("@path", FullFilePath);
                comm.ExecuteNonQuery();

                if (count == 0)
                {
                    // Runs on the same connection straight after the insert, so it returns the ID
                    // just generated. The value comes back as a decimal and is converted to long,
                    // so 17m becomes Key 17.
                    comm = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    mKey = Decimal.ToInt64((decimal)comm.ExecuteScalar());
                }

                // Re-reads the dates because GETDATE() is evaluated by the database, and the
                // in-memory DateCreated and DateModified would otherwise differ from the row. Key
                // is final at this point, so this also works for a row that was just inserted.
                comm = new SqlCeCommand(@"SELECT DateCreated, DateModified FROM
                    EWFileMapping WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                SqlCeDataReader reader = comm.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }
}

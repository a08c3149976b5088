/*
 * Represents one repetition of a set run, stored in EWRepRun with its parent set-run ID, sequence
 * number and final status, plus named properties in EWRepRunProp. Items come either from the
 * in-memory constructors, two of which also preset a key, or from the load-by-key constructor that
 * reads the row and its properties. On commit, the row is inserted or updated depending on whether
 * the key exists, the generated ID and server dates are read back, and the property table is
 * synced last. The completion status is stored as its integer enum value.
 */
using System;
using System.Data.SqlServerCe;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Base
{
    public class DBRepRun : DBItemBase
    {
        /// <summary>
        /// Values are persisted as integers: eUnknown 0, eRepStarted 1, eRepOK 2, eRepAborted 3.
        /// Inserting a member before an existing one would renumber it and change the meaning of
        /// stored rows, so new members belong at the end.
        /// </summary>
        [TypeConverter(typeof(EnumDescriptionOrColor))]
        public enum ECompletionCode
        {
            [Description("Unknown")]
            eUnknown = 0,
            [Description("Started")]
            eRepStarted,
            [Description("OK")]
            eRepOK,
            [Description("Aborted")]
            eRepAborted,
        }

        public DBRepRun()
            : this("Default", "", 0, 0, ECompletionCode.eUnknown)
        {
        }

        public DBRepRun(String inName)
            : this(inName, "", 0, 0, ECompletionCode.eUnknown)
        {
        }

        /// <summary>
        /// Backs the DisplayName property below; it is never read from or written to the database.
        /// </summary>
        private String mDisplayName = "";

        public DBRepRun(String inName, String inDescription, long inSetRun,
            int inRepNum, ECompletionCode inFinalStatus)
            : base()
        {
            this.Name = inName;
            this.Description = inDescription;
            this.ForSetRunLink = inSetRun;
            this.RepNum = inRepNum;
            this.FinalStatus = inFinalStatus;
        }

        /// <summary>
        /// Presets Key without loading anything from the database.
        /// </summary>
        public DBRepRun(String inName, Int64 inKey)
            : this(inName, "", 0, 0, ECompletionCode.eUnknown, inKey)
        {
        }

        /// <summary>
        /// No base constructor is named, so the implicit base() runs and Key starts at -1 before
        /// being overwritten here. Committing such an item updates the row with that ID if it
        /// exists. If it does not, a new row is inserted and Key is replaced with the generated ID.
        /// </summary>
        public DBRepRun(String inName, String inDescription, long inSetRun,
            int inRepNum, ECompletionCode inFinalStatus, Int64 inKey)
        {
            this.Name = inName;
            this.Description = inDescription;
            this.ForSetRunLink = inSetRun;
            this.RepNum = inRepNum;
            this.FinalStatus = inFinalStatus;
            this.Key = inKey;
        }

        /// <summary>
        /// NOTE: This function works only if the item is already in the
        /// database.
        /// </summary>
        /// <param name="key"></param>
        public DBRepRun(long key)
        {
            mKey = key;
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand comm = new SqlCeCommand(@"SELECT
                    Name, Description, EWSetRunID, RepNumber, 
                    FinalStatus, DateCreated, DateModified
                    FROM EWRepRun WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                SqlCeDataReader reader = comm.ExecuteReader();
                // Read is not checked, so a row with this key must exist, and each column must be
                // non-null for its cast to succeed.
                reader.Read();
                Name = (string)reader[0];
                Description = (String)reader[1];
                ForSetRunLink = (long)reader[2];
                RepNum = (int)reader[3];
                // Unboxing the stored value straight to the enum requires the column to come back
                // as an int, matching the enum's int underlying type.
                FinalStatus = (ECompletionCode)reader[4];
                DateCreated = (DateTime)reader[5];
                DateModified = (DateTime)reader[6];

                // Fills Props from EWRepRunProp on the same connection, after the row fields have
                // been read.
                LoadProperties(conn, "EWRepRunProp", "EWRepRunID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        private long mForSetRunLink;
        [Category("Repetition Specific"), PropertyOrder(101),
            DisplayName("ID of the set to which the rep belongs"),
            ReadOnly(true)]
        public long ForSetRunLink
        {
            get { return mForSetRunLink; }
            set { mForSetRunLink = value; }
        }

        private int mRepNum;
        [Category("Repetition Specific"), PropertyOrder(102),
            DisplayName("Sequence number of this rep")]
        public int RepNum
        {
            get { return mRepNum; }
            set { mRepNum = value; }
        }

        /// <summary>
        /// Hides the base DisplayName with new instead of overriding it. Code that calls through a
        /// DBItemBase reference, including the inherited ToString, therefore still gets the base
        /// result of Name or "Key: n", and only calls made through a DBRepRun reference see this
        /// value. The getter calls Trim, so the backing field must not be set to null. A blank
        /// value returns a fixed placeholder text.
        /// </summary>
        [XmlIgnore]
        public new string DisplayName
        {
            get
            {
                if (String.IsNullOrEmpty(mDisplayName.Trim()))
                    return "fix this name thing";
                else
                    return mDisplayName;
            }

            set { mDisplayName = value; }
        }

        private ECompletionCode mFinalStatus;
        [Category("Repetition Specific"), PropertyOrder(103),
            DisplayName("Final status of the rep run")]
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
                SqlCeCommand comm = new SqlCeCommand(@"SELECT COUNT(*) FROM EWRepRun
                    WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                // A count of 0 selects INSERT, as for a new item with Key -1 or a preset key whose
                // row is absent.
                int count = (int)comm.ExecuteScalar();
                if (count == 0)
                    comm = new SqlCeCommand(@"INSERT INTO EWRepRun
                        (Name, Description, EWSetRunID, RepNumber, 
                        FinalStatus, DateCreated, DateModified)
                        VALUES
                        (@name, @description, @setid, @repnum, 
                        @status, GETDATE(), GETDATE())", conn);
                else
                {
                    comm = new SqlCeCommand(@"UPDATE EWRepRun SET 
                        Name=@name, Description=@description, 
                        EWSetRunID=@setid, RepNumber=@repnum, 
                        FinalStatus=@status, DateModified=GETDATE()
                        WHERE ID=@id", conn);
                    comm.Parameters.Add("@id", Key);
                }
                comm.Parameters.Add("@name", Name);
                comm.Parameters.Add("@description", Description);
                comm.Parameters.Add("@setid", ForSetRunLink);
                comm.Parameters.Add("@repnum", RepNum);
                // The enum is cast to int to match the way the load constructor reads it back.
                comm.Parameters.Add("@status", (int)FinalStatus);
                comm.ExecuteNonQuery();

                if (count == 0)
                {
                    // Must stay on the same connection directly after the insert so it returns
                    // this row's identity; the decimal result is converted to long.
                    comm = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    mKey = Decimal.ToInt64((decimal)comm.ExecuteScalar());
                }

                // Re-reads the GETDATE() values the server just set, using the now-final key.
                comm = new SqlCeCommand(@"SELECT DateCreated, DateModified FROM
                    EWRepRun WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                SqlCeDataReader reader = comm.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];

                // Runs last so property rows are written under the final key, which for an
                // inserted row is the new identity rather than -1.
                CommitPropertyModifications(conn, "EWRepRunProp", "EWRepRunID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }
}

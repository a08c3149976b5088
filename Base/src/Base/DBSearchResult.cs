/*
 * Holds one search hit as a table name plus a row key and turns it into display text or a full
 * item on demand. GetDBItem maps the table name to the matching item type's load-by-key
 * constructor, and FriendlyTableName looks the table up in a fixed name table. Name queries the
 * row's Name column each time it is read. Nothing is cached, so repeated reads of Name or calls to
 * GetDBItem hit the database again.
 */
using System;
using System.Data.SqlServerCe;

namespace Base
{
    public class DBSearchResult
    {
        public DBSearchResult(long inKey, String inTable)
        {
            mKey = inKey;
            mTable = inTable;
        }

        /// <summary>
        /// Table names are compared exactly, case included, and any name outside the ten listed
        /// returns null instead of throwing. The constructor that is called runs its own query, so
        /// the row must still exist.
        /// </summary>
        public DBItemBase GetDBItem()
        {
            switch (mTable)
            {
                case "EWDataset":
                    return new DBDataset(mKey);
                case "EWDomain":
                    return new DBDomainItem(mKey);
                case "EWFileMapping":
                    return new DBFileMapping(mKey);
                case "EWProject":
                    return new DBProjectItem(mKey);
                case "EWRepRun":
                    return new DBRepRun(mKey);
                case "EWSetRun":
                    return new DBSetRun(mKey);
                case "EWSystem":
                    return new DBSystemItem(mKey);
                case "EWTestDescription":
                    return new DBTestDescription(mKey);
                case "EWTestRun":
                    return new DBTestRun(mKey);
                case "EWUser":
                    return new DBUserItem(mKey);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Two results are equal when they share both the key and the table name, so the same key
        /// in two different tables gives two distinct results.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (this.GetType() != obj.GetType())
                return false;
            DBSearchResult that = (DBSearchResult)obj;
            if (!this.mKey.Equals(that.mKey))
                return false;
            if (!this.mTable.Equals(that.mTable))
                return false;
            return true;
        }

        private long mKey;
        private String mTable;

        /// <summary>
        /// Each row pairs a table name with its display label; column 0 is searched and column 1 is
        /// returned.
        /// </summary>
        static String[,] VisibleTableNames = new String[,] {
            {"EWDataset", "Data Set"},
            {"EWDomain", "Domain"},
            {"EWFileMapping", "File Mapping"},
            {"EWProject", "Project"},
            {"EWRepRun", "Repetition"},
            {"EWSetRun", "Set"},
            {"EWSystem", "System"},
            {"EWTestDescription", "Test Description"},
            {"EWTestRun", "Test Run"},
            {"EWUser", "User"},
        };

        private static String GetFriendlyName(String inTableName)
        {
            // GetUpperBound(0) is the last row index, 9 for these ten rows, which is why the
            // comparison uses <=.
            for (int i = 0; i <= VisibleTableNames.GetUpperBound(0); i++)
            {
                if (VisibleTableNames[i, 0] == inTableName)
                    return VisibleTableNames[i, 1];
            }
            // A table that is not listed gives a null FriendlyTableName.
            return null;
        }

        public String FriendlyTableName
        {
            get
            {
                return GetFriendlyName(mTable);
            }
        }

        public String UniqueID
        {
            // Formats the key with the current culture's default number format.
            get { return mKey.ToString(); }
        }

        public String Name
        {
            get
            {
                SqlCeConnection conn = null;
                String name = "";
                try
                {
                    conn = DB.Get().GetConnection();
                    SqlCeCommand comm = new SqlCeCommand(
                        "SELECT Name FROM " + mTable + " WHERE ID=@id", conn);
                    comm.Parameters.Add("@id", mKey);
                    // ExecuteScalar returns null when no row matches, and the cast passes that
                    // through as a null name; a DBNull Name would fail the cast instead.
                    name = (string)comm.ExecuteScalar();
                }
                catch (SqlCeException ex)
                {
                    throw new DBException(ex);
                }
                return name;
            }
        }
    }
}

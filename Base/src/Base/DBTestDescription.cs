/*
 * Represents a test description row in EWTestDescription. It loads and saves Name, Description and
 * the dates through SQL Server Compact, with extra properties in EWTestDescriptionProp. Static
 * helpers build and split qualified names of the form name:version from a snap-in description.
 * GetConfigsOwned loads the DBTestDescriptionConfig rows that point at this description through
 * EWTestDescriptionID, optionally filtered by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Data.SqlServerCe;
using System.ComponentModel;

namespace Base
{
    public class DBTestDescription : DBItemBase
    {
        private string mQualifiedName;
        private string mTestVersion;
        private DBUserItem mDesigner;

        public DBTestDescription() : this("Default", "") {}

        public DBTestDescription(string inName) : this(inName, "") {}

        string mDisplayName = "";

        public DBTestDescription(string inName, string inDescription)
        {
            Name = inName;
            Description = inDescription;
        }

        /// <summary>
        /// Loads an existing row. The reader indexes follow the SELECT order, and each cast needs a
        /// non-null value of that type.
        /// </summary>
        public DBTestDescription(long key)
        {
            mKey = key;

            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT \r\n"+
                    "                    Name, Description,\r\n" +
                    "                    DateCreated, DateModified FROM EWTestDescription WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                Name = (string)reader[0];
                Description = (string)reader[1];
                DateCreated = (DateTime)reader[2];
                DateModified = (DateTime)reader[3];

                LoadProperties(conn, "EWTestDescriptionProp", "EWTestDescriptionID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        [Browsable(false)]
        public string QualifiedName
        {
            get { return mQualifiedName; }
            set { mQualifiedName = value; }
        }

        [Category("Test Description Specifc"),
         PropertyOrder(101),
         ReadOnly(true),
         DisplayName("Test version")]
         public string TestVersion
        {
            get { return mTestVersion; }
            set { mTestVersion = value; }
        }

        [Browsable(false)]
        public DBUserItem Designer
        {
            get { return mDesigner; }
            set { mDesigner = value; }
        }

        [System.Xml.Serialization.XmlIgnore,
         Browsable(false)]
        public string DisplayName
        {
            // Blank or whitespace-only display text falls back to QualifiedName, which stays null
            // unless it has been set.
            get { return string.IsNullOrEmpty(mDisplayName.Trim()) ? QualifiedName : mDisplayName; }
            set { mDisplayName = value; }
        }

        /// <summary>
        /// Joins the snap-in name and its version, formatted with the current culture's number
        /// format, around a colon. For example, name Alpha with a version that prints as 3 gives
        /// "Alpha:3".
        /// </summary>
        public static string MakeTestQualifiedName(SnapInDescription inSnapDesc)
        {
            return inSnapDesc.SnapinName + ":" + inSnapDesc.Version.ToString(CultureInfo.CurrentCulture.NumberFormat);
        }

        /// <summary>
        /// Splits on every colon and keeps only the first two parts. "Alpha:3" gives Alpha and 3,
        /// "Alpha" gives Alpha and 0, and "Alpha:3:x" drops the x. int.Parse throws FormatException
        /// when the second part is not a whole number, as in "Alpha:1.5". A null input throws
        /// before either output is set.
        /// </summary>
        public static void ParseQualifiedName(string inString, out string outName, out int outVersion)
        {
            string[] parts = inString.Split(':');
            outName = "";
            if (parts.Length > 0)
            {
                outName = parts[0];
            }
            if (parts.Length > 1)
            {
                outVersion = int.Parse(parts[1]);
            }
            else
            {
                outVersion = 0;
            }
         }

        /// <summary>
        /// A COUNT on Key chooses INSERT or UPDATE. Only Name and Description are written; the
        /// dates are set by GETDATE() and read back. Properties are committed last, once Key holds
        /// the row's ID.
        /// </summary>
        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();

                SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM EWTestDescription\r\n" +
                    "                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                int exists = (int)cmd.ExecuteScalar();

                if (exists == 0)
                {
                    // doesn't exist; insert new
                    cmd = new SqlCeCommand("INSERT INTO EWTestDescription\r\n" +
                        "                        (Name, Description, DateCreated, DateModified)\r\n" +
                        "                        VALUES\r\n" +
                        "                        (@name, @description, GETDATE(), GETDATE())", conn);
                }
                else
                {
                    // exists; update old
                    cmd = new SqlCeCommand("UPDATE EWTestDescription SET \r\n" +
                        "                        Name=@name, Description=@description, DateModified=GETDATE()\r\n" +
                        "                        WHERE ID=@id", conn);
                    cmd.Parameters.Add("@id", Key);
                }
                cmd.Parameters.Add("@name", Name);
                cmd.Parameters.Add("@description", Description);
                cmd.ExecuteNonQuery();

                if (exists == 0)
                {
                    // get ID from last inserted row
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    mKey = Decimal.ToInt64((Decimal)cmd.ExecuteScalar());
                }

                cmd = new SqlCeCommand("SELECT DateCreated, DateModified FROM\r\n" +
                    "                    EWTestDescription WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];

                CommitPropertyModifications(conn, "EWTestDescriptionProp", "EWTestDescriptionID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        /// <summary>
        /// A null name means no filter: every config owned by this description is returned.
        /// </summary>
        public List<DBTestDescriptionConfig> GetConfigsOwned()
        {
            return GetConfigsOwned(null);
        }

        public List<DBTestDescriptionConfig> GetConfigsOwned(string inName)
        {
            List<DBTestDescriptionConfig> configs = new List<DBTestDescriptionConfig>();
            SqlCeConnection conn = null;

            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT ID FROM EWTestDescriptionConfig\r\n" +
                                                    "                    WHERE EWTestDescriptionID=@id" + 
                                                    (inName != null ? " AND Name=@name" : ""), conn);
                cmd.Parameters.Add("@id", Key);
                if (inName != null)
                {
                    cmd.Parameters.Add("@name", inName);
                }
                SqlCeDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    configs.Add(new DBTestDescriptionConfig((long) reader[0]));
                }
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }

            return configs;
        }
    }

    /// <summary>
    /// Collection bound to the EWTestDescription table.
    /// </summary>
    public class DBTestDescriptionCollection : DBCollectionBase<DBTestDescription>
    {
        public DBTestDescriptionCollection()
            : base("EWTestDescription")
        { }
    }
}

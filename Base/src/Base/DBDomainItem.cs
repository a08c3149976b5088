/*
 * Maps a row of the EWDomain table, with its name-value properties in EWDomainProp, onto a
 * DBDomainItem that carries a physical location string beside the name and description. The key
 * constructor loads the row and then the properties. CommitModificationsInternal inserts when no
 * row has the current key and updates otherwise, then reloads the database-set dates and commits
 * the properties. DBDomainCollection binds the base collection to the same table.
 */
using System;
using System.Data.SqlServerCe;
using System.Data.Common;
using Utilities;

namespace Base
{
    public class DBDomainItem : DBItemBase
    {
        private string mPhysicalLocation;

        public DBDomainItem()
            : this("Default", "", "")
        {
        }

        public DBDomainItem(string inName, string inDescription, string inPhysicalLocation)
        {
            this.Name = inName;
            this.Description = inDescription;
            this.PhysicalLocation = inPhysicalLocation;
        }

        /// <summary>
        /// Sets the key before querying because the ID parameter reads Key; every selected column
        /// must be non-null for the casts to succeed.
        /// </summary>
        public DBDomainItem(long key)
        {
            mKey = key;

            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT\r\n" +
                    "                    Name, Description, PhysicalLocation, DateCreated, DateModified\r\n" +
                    "                    FROM EWDomain WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();

                Name = (string)reader[0];
                Description = (string)reader[1];
                PhysicalLocation = (string)reader[2];
                DateCreated = (DateTime)reader[3];
                DateModified = (DateTime)reader[4];

                LoadProperties(conn, "EWDomainProp", "EWDomainID");
            }

            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        public string PhysicalLocation
        {
            get { return mPhysicalLocation; }
            set { mPhysicalLocation = value; }
        }

        /// <summary>
        /// Chooses INSERT or UPDATE from the row count for Key. After an insert, the new identity
        /// becomes the key, and both the following date query and the property commit depend on it.
        /// </summary>
        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM EWDomain\r\n" +
                    "                    WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                int count = (int)cmd.ExecuteScalar();

                if (count == 0)
                {
                    cmd = new SqlCeCommand("INSERT INTO EWDomain\r\n" +
                        "                        (Name, Description, PhysicalLocation, DateCreated, DateModified)\r\n" +
                        "                        VALUES\r\n" +
                        "                        (@name, @description, @physloc, GETDATE(), GETDATE())", conn);
                }
                else
                {
                    cmd = new SqlCeCommand("UPDATE EWDomain SET\r\n" +
                        "                        Name=@name, Description=@description, \r\n" +
                        "                        PhysicalLocation=@physloc, DateModified=GETDATE()\r\n" +
                        "                        WHERE ID=@id", conn);
                    // Only the UPDATE text uses @id; the INSERT lets the database assign the ID.
                    cmd.Parameters.Add("@id", Key);
                }

                cmd.Parameters.Add("@name", Name);
                cmd.Parameters.Add("@description", Description);
                cmd.Parameters.Add("@physloc", PhysicalLocation);

                cmd.ExecuteNonQuery();

                if (count == 0)
                {
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    // The identity arrives as a boxed decimal, so it is unboxed to decimal before
                    // being converted to long.
                    mKey = (long)(decimal)cmd.ExecuteScalar();
                }

                // The dates are read back because GETDATE() is evaluated in the database, so the
                // object still holds its old values until this query runs.
                cmd = new SqlCeCommand("SELECT DateCreated, DateModified FROM\r\n                    EWDomain WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];

                CommitPropertyModifications(conn, "EWDomainProp", "EWDomainID");
            }

            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }

    /// <summary>
    /// Gives the base collection the EWDomain table name; no domain-specific lookups are added.
    /// </summary>
    public class DBDomainCollection : DBCollectionBase<DBDomainItem>
    {
        public DBDomainCollection()
            : base("EWDomain")
        {

        }
    }
}

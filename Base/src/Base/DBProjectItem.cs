/*
 * Represents one row of EWProject, holding the owning user's ID plus a name-value property set
 * stored in EWProjectProp. An item is either built in memory with Key -1 or loaded by key, which
 * also pulls in its properties. CommitModificationsInternal inserts or updates the row depending
 * on whether the key exists, then picks up the generated ID and the server dates. Only after that
 * does it sync the property table, so property rows carry the final key.
 */
using System;
using System.Data.SqlServerCe;
using System.ComponentModel;

namespace Base
{
    public class DBProjectItem : DBItemBase
    {
        /// <summary>
        /// Gives a project named "Default" with the description "Default Project" and owner 0, held
        /// only in memory.
        /// </summary>
        public DBProjectItem()
            : this("Default", "Default Project", 0)
        {
        }

        public DBProjectItem(String inName, String inDescription, long inOwner)
            : base()
        {
            Name = inName;
            Description = inDescription;
            OwnerUser = inOwner;
        }

        /// <summary>
        /// NOTE: This function works only if the project is already in the
        /// database.
        /// </summary>
        /// <param name="key"></param>
        public DBProjectItem(long key)
        {
            mKey = key;
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand comm = new SqlCeCommand(@"SELECT 
                    Name, Description, OwnerUser, 
                    DateCreated, DateModified FROM EWProject WHERE ID=@id", conn);
                comm.Parameters.Add("@id", key);
                SqlCeDataReader reader = comm.ExecuteReader();
                // The row must exist, because Read is not checked before the columns are cast, and
                // any DBNull column fails its cast.
                reader.Read();
                Name = (String)reader[0];
                Description = (String)reader[1];
                OwnerUser = (long)reader[2];
                DateCreated = (DateTime)reader[3];
                DateModified = (DateTime)reader[4];

                // Loads the properties on the same connection after the main fields; without this
                // call, Props would stay empty after loading by key.
                LoadProperties(conn, "EWProjectProp", "EWProjectID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        private long mOwnerUser;
        [DisplayName("Project owner"), TypeConverter(typeof(UserLinkConverter))]
        public long OwnerUser
        {
            get { return mOwnerUser; }
            set { mOwnerUser = value; }
        }

        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand comm = new SqlCeCommand(@"SELECT COUNT(*) FROM EWProject
                    WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                // A count of 0 means no row has this key, as for a new item with Key -1, so the
                // INSERT branch is taken.
                int count = (int)comm.ExecuteScalar();
                if (count == 0)
                    comm = new SqlCeCommand(@"INSERT INTO EWProject
                        (Name, Description, OwnerUser, DateCreated, DateModified)
                        VALUES
                        (@name, @description, @owner, GETDATE(), GETDATE())", conn);
                else
                {
                    comm = new SqlCeCommand(@"UPDATE EWProject SET
                        Name=@name, Description=@description, 
                        OwnerUser=@owner, DateModified=GETDATE()
                        WHERE ID=@id", conn);
                    // Only the UPDATE text uses @id, and each new command starts with no
                    // parameters.
                    comm.Parameters.Add("@id", Key);
                }
                comm.Parameters.Add("@name", Name);
                comm.Parameters.Add("@description", Description);
                comm.Parameters.Add("@owner", OwnerUser);
                comm.ExecuteNonQuery();

                if (count == 0)
                {
                    // Read on the same connection immediately after the insert, so it returns this
                    // row's ID; the decimal result is converted to long.
                    comm = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    mKey = Decimal.ToInt64((decimal)comm.ExecuteScalar());
                }

                // Reloads the dates set by GETDATE() on the server so the object matches the
                // stored row.
                comm = new SqlCeCommand(@"SELECT DateCreated, DateModified FROM
                    EWProject WHERE ID=@id", conn);
                comm.Parameters.Add("@id", Key);
                SqlCeDataReader reader = comm.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];

                // Placed after the key is final, so properties of a newly inserted project are
                // written under its new ID rather than -1.
                CommitPropertyModifications(conn, "EWProjectProp", "EWProjectID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }
}

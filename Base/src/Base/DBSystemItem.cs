/*
 * Represents a machine record in EWSystem and loads or saves it through SQL Server Compact. The
 * key constructor reads the row and its properties. CommitModificationsInternal inserts or updates
 * the row, then refreshes the dates and the ID. ThisSystem finds or registers the machine the
 * program is running on, matching by machine name, and caches the result in a static field so
 * later calls skip the database.
 */
using System;
using System.Linq;
using System.Net;
using System.Data.SqlServerCe;
using System.ComponentModel;

namespace Base
{
    public class DBSystemItem : DBItemBase
    {
        bool mCanRunTest = true;
        string mSystemLocation = "";
        string mLastTestRun = "";
        string mIPAddress = "";
        long mDomain = 0;
        /// <summary>
        /// Process-wide cache for ThisSystem, shared by every instance. Once it is set, it is
        /// returned without consulting the database again.
        /// </summary>
        protected static DBSystemItem smDBSys = null;
        long mOwnerUser = 0;

        /// <summary>
        /// Defaults describe a local machine with the loopback address and no owner (0).
        /// </summary>
        public DBSystemItem() : this("Default", "", true, "local", "127.0.0.1", 0) {}
        public DBSystemItem(string inName) : this(inName, "", true, "local", "127.0.0.1", 0) {}

        public DBSystemItem(string inName, string inDescription, bool inCanRunTest, string inSystemLocation, string inIPAddress, long inOwnerUser)
        {
            Name = inName;
            Description = inDescription;
            CanRunTest = inCanRunTest;
            SystemLocation = inSystemLocation;
            // There is no parameter for the last run, so a new item always starts with an empty
            // one.
            LastTestRun = "";
            IPAddress = inIPAddress;
            OwnerUser = inOwnerUser;
        }

        /// <summary>
        /// Loads an existing row; the reader indexes follow the SELECT order. CanRunTest is cast to
        /// bool and OwnerUser to long, so those columns must hold those types and no NULLs.
        /// Otherwise the casts throw InvalidCastException, which the SqlCeException catch does not
        /// wrap.
        /// </summary>
        public DBSystemItem(long key)
        {
            mKey = key;

            // load from DB
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand cmd = new SqlCeCommand("SELECT\r\n"+
                    "                    Name, Description, CanRunTest, SystemLocation, LastTestRun, \r\n"+
                    "                    IPAddress, OwnerUser, DateCreated, DateModified\r\n"+
                    "                    FROM EWSystem WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                Name = (string)reader[0];
                Description = (string)reader[1];
                CanRunTest = (bool)reader[2];
                SystemLocation = (string)reader[3];
                LastTestRun = (string)reader[4];
                IPAddress = (string)reader[5];
                OwnerUser = (long)reader[6];
                DateCreated = (DateTime)reader[7];
                DateModified = (DateTime)reader[8];

                LoadProperties(conn, "EWSystemProp", "EWSystemID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }

        [Category("System Specific"),
         PropertyOrder(101),
         TypeConverter(typeof(BooleanYesNoConverter)),
         DisplayName("Can the system run a test?")]
        public bool CanRunTest
        {
            get { return mCanRunTest; }
            set { mCanRunTest = value; }
        }

        [Category("System Specific"),
         PropertyOrder(102),
         TypeConverter(typeof(DomainLinkConverter)),
         DisplayName("System domain")]
        public Int64 Domain
        {
            get { return mDomain; }
            set { mDomain = value; }
        }

        [Category("System Specific"),
         PropertyOrder(103),
         TypeConverter(typeof(UserLinkConverter)),
         DisplayName("System owner")]
        public Int64 OwnerUser
        {
            get { return mOwnerUser; }
            set { mOwnerUser = value; }
        }

        [Category("System Specific"),
         PropertyOrder(104),
         DisplayName("Description of where the system is located")]
        public string SystemLocation
        {
            get { return mSystemLocation; }
            set { mSystemLocation = value; }
        }

        [Category("System Specific"),
         PropertyOrder(105),
         DisplayName("The name of the last test run on this machine")]
        public string LastTestRun
        {
            get { return mLastTestRun; }
            set { mLastTestRun = value; }
        }

        [Category("System Specific"),
         PropertyOrder(106),
         DisplayName("System IP address")]
        public string IPAddress
        {
            get { return mIPAddress; }
            set { mIPAddress = value; }
        }

        /// <summary>
        /// Matching is by Name, which is the machine name. When a row already exists, its stored
        /// values are used, and the freshly built description, address and location are discarded.
        /// </summary>
        public static DBSystemItem ThisSystem()
        {
            if (smDBSys != null)
            {
                return smDBSys;
            }

            // machine name, OS ver, test OK, local, IP, last run
            DBSystemItem sys = new DBSystemItem(Environment.MachineName, 
                            Environment.OSVersion.ToString(), true, "The lab", 
                            Dns.GetHostAddresses("")[0].ToString(), 0);
            // The candidate uses the OS version as its Description and the first address
            // Dns.GetHostAddresses reports for the local host. Only its Name takes part in this
            // lookup.
            smDBSys = DB.Get().SystemCollection.FindItemByName(sys.Name);

            if (smDBSys != null)
            {
                return smDBSys;
            }

            // Not found: add and commit the candidate, then look it up again so the cache holds
            // whatever FindItemByName returns after the save.
            DB.Get().SystemCollection.Add(sys);
            DB.Get().SystemCollection.CommitModifications(sys);
            smDBSys = DB.Get().SystemCollection.FindItemByName(sys.Name);
            
            return smDBSys;
        }

        protected override void CommitModificationsInternal()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();

                SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM EWSystem\r\n" +
                    "                  WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                int exists = (int)cmd.ExecuteScalar();

                if (exists == 0)
                {
                    // doesn't exist; insert new
                    cmd = new SqlCeCommand("INSERT INTO EWSystem\r\n" +
                        "                        (Name, Description, CanRunTest, SystemLocation, LastTestRun,\r\n" +
                        "                        IPAddress, OwnerUser, DateCreated, DateModified)\r\n" +
                        "                        VALUES\r\n" +
                        "                        (@name, @description, @canruntest, @location, @lastrun,\r\n" +
                        "                        @ipaddr, @owneruser, GETDATE(), GETDATE())", conn);
                }
                else
                {
                    // exists; update old
                    cmd = new SqlCeCommand("UPDATE EWSystem SET\r\n" +
                        "                        Name=@name, Description=@description, CanRunTest=@canruntest, \r\n" +
                        "                        SystemLocation=@location, LastTestRun=@lastrun, IPAddress=@ipaddr, \r\n" +
                        "                        OwnerUser=@owneruser, DateModified=GETDATE()\r\n" +
                        "                        WHERE ID=@id", conn);
                    cmd.Parameters.Add("@id", Key);
                }
                cmd.Parameters.Add("@name", Name);
                cmd.Parameters.Add("@description", Description);
                cmd.Parameters.Add("@canruntest", CanRunTest);
                cmd.Parameters.Add("@location", SystemLocation);
                cmd.Parameters.Add("@lastrun", LastTestRun);
                cmd.Parameters.Add("@ipaddr", IPAddress);
                cmd.Parameters.Add("@owneruser", OwnerUser);
                cmd.ExecuteNonQuery();

                if (exists == 0)
                {
                    // get ID from last inserted row
                    cmd = new SqlCeCommand("SELECT @@IDENTITY", conn);
                    // @@IDENTITY arrives as a decimal, so it is unboxed to Decimal before
                    // narrowing to long.
                    mKey = Decimal.ToInt64((Decimal)cmd.ExecuteScalar());
                }

                // Reading the dates back keeps DateCreated and DateModified equal to the
                // server-side GETDATE() values rather than the local clock.
                cmd = new SqlCeCommand("SELECT DateCreated, DateModified FROM\r\n" +
                    "                    EWSystem WHERE ID=@id", conn);
                cmd.Parameters.Add("@id", Key);
                SqlCeDataReader reader = cmd.ExecuteReader();
                reader.Read();
                DateCreated = (DateTime)reader[0];
                DateModified = (DateTime)reader[1];

                CommitPropertyModifications(conn, "EWSystemProp", "EWSystemID");
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
        }
    }

    /// <summary>
    /// Collection bound to the EWSystem table; ThisSystem relies on its FindItemByName, Add and
    /// CommitModifications.
    /// </summary>
    public class DBSystemCollection : DBCollectionBase<DBSystemItem>
    {
        public DBSystemCollection()
            : base("EWSystem")
        { }
    }
}

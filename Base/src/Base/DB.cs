/*
 * Keeps one process-wide database object for an embedded SQL Server Compact file named EW4.sdf and
 * prepares it during the sequencer's first init phase. If the file is missing, InitPhase1 copies
 * back the newest backup that still opens, or builds a new schema when there is none. It then
 * loads the entity collections, takes a fresh backup and deletes every older one. Schema queries
 * and table creation share one cached connection from GetConnection. Every path is built by
 * GetDBBasePath, so a "-db" or "-Database" command-line argument moves the database file and its
 * backups together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;

namespace Base
{   
   public class DB : IOwnedBySequencer
   {
      #region Singleton

      /// <summary>
      /// Set by the static initializer before any member is used, so the static helpers below can
      /// call DB.Get() at any time and always get this same object.
      /// </summary>
      private static readonly DB instance = new DB();

      public static DB Get()
      {
         return instance;
      }

      #endregion

      #region IOwnedBySequencer Members

        /// <summary>
        /// Startup order matters here: the database file must exist before PopulateCollections can
        /// read from it, and CreateBackup copies the file that results. A missing file is restored
        /// from the newest backup, or the schema is created when no backup opens. An existing file
        /// is compacted in place.
        /// </summary>
        void IOwnedBySequencer.InitPhase1(SequencerBase inSeq)
        {
            // Only the file's presence is tested here, so a file that is present but damaged still
            // takes the Shrink branch below.
            if (!Exists())
            {
                // Holds only the backups that GetBackups could open and whose names parsed into a
                // timestamp, so a list with one entry is a restorable copy.
                Dictionary<DateTime, string> possible_backups = GetBackups();

                if(possible_backups.Count == 0)
                {
                    CreateTables();
                    Sysout.Get().
                        DisplayUserMessage(EMessageSeverity.eError,
                        "Database missing or corrupted, and no backup present.  Creating new database.  " +
                        "This may be because this is the first time the applcation is run.");
                }
                else
                {
                    // The search starts at tick 0, the earliest DateTime, so any real backup
                    // replaces it. For example, keys T1 < T2 leave T2 and its path selected.
                    DateTime latest_backup_date = new DateTime(0);
                    String latest_backup = "";
                    foreach (KeyValuePair<DateTime, string> kvp in possible_backups)
                    {
                        if(DateTime.Compare(latest_backup_date, kvp.Key) < 0)
                        {
                            latest_backup_date = kvp.Key;
                            latest_backup = kvp.Value;
                        }
                    }

                    // The overwrite flag is true so that a leftover EW4.sdf at the target path
                    // does not make the copy throw.
                    File.Copy(latest_backup, DB.GetDBBasePath() + "EW4.sdf", true);

                    Sysout.Get().
                        DisplayUserMessage(EMessageSeverity.eError,
                        "Database missing or corrupted.  Restoring database from backup dated " +
                        latest_backup_date.ToShortDateString() + " " + latest_backup_date.ToShortTimeString() + ".");
                }
            }
            else
            {
                // Compacts the existing file at every start. The connection string points the
                // engine at the same EW4.sdf that Exists tested.
                new SqlCeEngine(String.Format(mConnectionString, GetDBBasePath())).Shrink();
            }

            // Runs on all three paths, after the database file is in place.
            PopulateCollections();

            // The new backup is taken after the collections load, so CleanOldBackups below keeps
            // it as the newest readable file and deletes the earlier ones.
            CreateBackup();
            CleanOldBackups();
        }

      void IOwnedBySequencer.InitPhase2()
      {
      }

      void IOwnedBySequencer.InitPhase3()
      {
      }

      #endregion

      #region Initialization

      /// <summary>
      /// Creates the empty database file and then every table in dependency order. Each REFERENCES
      /// target is created before any table that points to it, so moving a CREATE above its parent
      /// makes that statement fail. Each ID is a BIGINT identity that starts at 0 and steps by 1.
      /// Each "...Prop" table holds Name/Data rows that hang off one parent row.
      /// </summary>
      private static void CreateTables()
      {
         SqlCeConnection connection = null;
         try
         {
            SqlCeEngine sce = new SqlCeEngine(
                        String.Format(mConnectionString, GetDBBasePath()));
            // CreateDatabase must come first. GetConnection opens the same file and would fail if
            // it did not yet exist.
            sce.CreateDatabase();  

            // This uses the singleton's shared connection, which stays cached and open after table
            // creation ends.
            connection = DB.Get().GetConnection();

            new SqlCeCommand(
                @"CREATE TABLE EWDomain 
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL, 
                    Description NTEXT NOT NULL, 
                    PhysicalLocation NTEXT NOT NULL,
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();


            new SqlCeCommand(
                @"CREATE TABLE EWDomainProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWDomainID BIGINT NOT NULL REFERENCES EWDomain(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();


            new SqlCeCommand(
                @"CREATE TABLE EWUser
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY,
                    Name NVARCHAR(4000) NOT NULL,
                    FirstName NVARCHAR(4000) NOT NULL,
                    LastName NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    IsSexMale BIT NOT NULL,
                    DateOfBirth DATETIME NOT NULL,
                    WeightLbs INT NOT NULL,
                    HeightInches INT NOT NULL,
                    IsOperator BIT NOT NULL,
                    AddressLine1 NVARCHAR(4000) NOT NULL,
                    AddressLine2 NVARCHAR(4000) NOT NULL,
                    Picture NTEXT NOT NULL,
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWUserProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWUserID BIGINT NOT NULL REFERENCES EWUser(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();


            new SqlCeCommand(
                @"CREATE TABLE EWSystem
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY,
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    CanRunTest BIT NOT NULL,
                    SystemLocation NVARCHAR(4000) NOT NULL,
                    LastTestRun NVARCHAR(4000) NOT NULL,
                    IPAddress NVARCHAR(4000) NOT NULL,
                    OwnerUser BIGINT NOT NULL REFERENCES EWUser(ID),
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWSystemProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWSystemID BIGINT NOT NULL REFERENCES EWSystem(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWProject
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    OwnerUser BIGINT NOT NULL REFERENCES EWUser(ID),
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWProjectProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWProjectID BIGINT NOT NULL REFERENCES EWProject(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWTestDescription
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWTestDescriptionProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWTestDescriptionID BIGINT NOT NULL REFERENCES EWTestDescription(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWTestDescriptionConfig
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    ConfigObject NTEXT NOT NULL,
                    EWTestDescriptionID BIGINT NOT NULL REFERENCES EWTestDescription(ID),
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWPipelineConfiguration
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    PipelineConfigurationData NTEXT NOT NULL,
                    Operator BIGINT NOT NULL REFERENCES EWUser(ID),
                    Machine BIGINT NOT NULL REFERENCES EWSystem(ID),
                    Project BIGINT NOT NULL REFERENCES EWProject(ID),
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWTestRun
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    EWTestDescriptionID BIGINT NOT NULL REFERENCES EWTestDescription(ID),
                    EWSystemID BIGINT NOT NULL REFERENCES EWSystem(ID),
                    EWProjectID BIGINT NOT NULL REFERENCES EWProject(ID),
                    TestConfigName NVARCHAR(4000) NOT NULL,
                    TestOperator BIGINT NOT NULL REFERENCES EWUser(ID),
                    TestSubject BIGINT NOT NULL REFERENCES EWUser(ID),
                    FinalStatus INT NOT NULL,
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWTestRunProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWTestRunID BIGINT NOT NULL REFERENCES EWTestRun(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWSetRun
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    EWTestRunID BIGINT NOT NULL REFERENCES EWTestRun(ID),
                    SetNumber INT NOT NULL,
                    FinalStatus INT NOT NULL,                
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWSetRunProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWSetRunID BIGINT NOT NULL REFERENCES EWSetRun(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWRepRun
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    EWSetRunID BIGINT NOT NULL REFERENCES EWSetRun(ID),
                    RepNumber INT NOT NULL,
                    FinalStatus INT NOT NULL,                
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWRepRunProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWRepRunID BIGINT NOT NULL REFERENCES EWRepRun(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWDataset
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    EWRepRunID BIGINT NOT NULL REFERENCES EWRepRun(ID),
                    BasePath NTEXT NOT NULL,
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWDatasetProp
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    EWDatasetID BIGINT NOT NULL REFERENCES EWDataset(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Data NTEXT NOT NULL)",
                connection).ExecuteNonQuery();

            // ColorHexCode is the only nullable column here apart from CalibrationData in
            // EWCalibration. Every other column is NOT NULL, so inserts must provide a value for
            // each one.
            new SqlCeCommand(
                @"CREATE TABLE EWUserMark
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY,
                    EWDatasetID BIGINT NOT NULL REFERENCES EWDataset(ID),
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    Sensor NVARCHAR(4000) NOT NULL,
                    SampleNumber BIGINT NOT NULL,
                    Movable BIT NOT NULL,
                    ColorHexCode NVARCHAR(10),
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWFileMapping
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    EWDatasetID BIGINT NOT NULL REFERENCES EWDataset(ID),
                    FileOK BIT NOT NULL,
                    FileIsPreview BIT NOT NULL,
                    FilePath NTEXT NOT NULL,
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();

            new SqlCeCommand(
                @"CREATE TABLE EWCalibration
                    (ID BIGINT NOT NULL IDENTITY(0,1) PRIMARY KEY, 
                    Name NVARCHAR(4000) NOT NULL,
                    Description NTEXT NOT NULL,
                    SensorClass NVARCHAR(4000) NOT NULL,
                    CalibrationData NTEXT,
                    DateCreated DATETIME NOT NULL,
                    DateModified DATETIME NOT NULL)",
                connection).ExecuteNonQuery();


         }
         catch (SqlCeException e)
         {
            // Only SqlCeException is wrapped in DBException. Other exceptions, such as I/O errors
            // from CreateDatabase, pass through unchanged.
            throw new DBException(e);
         }
      }

      /// <summary>
      /// Builds each collection in the same order as the tables' foreign keys, so referenced tables
      /// come before the tables that point to them. When a collection is empty, one item is added
      /// with the parameterless Add().
      /// </summary>
      private void PopulateCollections()
      {
         mDomainCollection = new DBDomainCollection();
         if (mDomainCollection.Count == 0)
         {
            mDomainCollection.Add();
         }

         mUserCollection = new DBUserCollection();
         // Users need at least two entries. When there are fewer, two are added: a default one and
         // a non-operator "Default Subject". With one existing user this gives 3. With 0 it gives
         // 2.
         if (mUserCollection.Count < 2)
         {
            mUserCollection.Add();
            DBUserItem u = new DBUserItem("Default Subject");
            u.IsOperator = false;
            mUserCollection.Add(u);
         }

         mSystemCollection = new DBSystemCollection();
         if (mSystemCollection.Count == 0)
         {
            mSystemCollection.Add();
         }

         mProjectCollection = new DBProjectCollection();
         if (mProjectCollection.Count == 0)
         {
            mProjectCollection.Add();
         }

         mTestDescriptionCollection = new DBTestDescriptionCollection();
         if (mTestDescriptionCollection.Count == 0)
         {
            mTestDescriptionCollection.Add();
         }

         mTestDescriptionConfigCollection = new DBTestDescriptionConfigCollection();
         if (mTestDescriptionConfigCollection.Count == 0)
         {
            mTestDescriptionConfigCollection.Add();
         }

         mPipelineConfigurationCollection = new DBPipelineConfigurationCollection();
         if (mPipelineConfigurationCollection.Count == 0)
         {
            mPipelineConfigurationCollection.Add();
         }

         mTestRunCollection = new DBTestRunCollection();
         if (mTestRunCollection.Count == 0)
         {
            mTestRunCollection.Add();
         }

         mSetRunCollection = new DBSetRunCollection();
         if (mSetRunCollection.Count == 0)
         {
            mSetRunCollection.Add();
         }

         mRepRunCollection = new DBRepRunCollection();
         if (mRepRunCollection.Count == 0)
         {
            mRepRunCollection.Add();
         }

         mDatasetCollection = new DBDatasetCollection();
         if (mDatasetCollection.Count == 0)
         {
            mDatasetCollection.Add();
         }

         mUserMarkCollection = new DBUserMarkCollection();
         if (mUserMarkCollection.Count == 0)
         {
            mUserMarkCollection.Add();
         }

         mFileMappingCollection = new DBFileMappingCollection();
         if (mFileMappingCollection.Count == 0)
         {
            mFileMappingCollection.Add();
         }

         mCalibrationCollection = new DBCalibrationCollection();
         if(mCalibrationCollection.Count == 0)
         {
            mCalibrationCollection.Add();
         }
      }

      /// <summary>
      /// Removes the database file at the same path that Exists and GetConnection use.
      /// </summary>
      private static void Delete()
      {
          File.Delete(DB.GetDBBasePath() + "EW4.sdf"); 
      }

      private static bool Exists()
      {
          return File.Exists(DB.GetDBBasePath() + "EW4.sdf");             
      }

      /// <summary>
      /// Returns one shared connection. It is created and opened on first use, and reopened
      /// whenever a caller has left it in any state other than Open. Callers must not dispose it,
      /// because every later caller gets the same object.
      /// </summary>
      public SqlCeConnection GetConnection()
      {
         if (mSqlCeConnection == null)
         {
            mSqlCeConnection = new SqlCeConnection(String.Format(mConnectionString, GetDBBasePath()));
            mSqlCeConnection.Open();
         }

         if (mSqlCeConnection.State != System.Data.ConnectionState.Open)
         {
            mSqlCeConnection.Open();
         }

         return mSqlCeConnection;
      }

      /// <summary>
      /// Closes only a connection that exists and is open. If the first Close throws, it waits one
      /// second and tries once more. A second failure propagates to the caller.
      /// </summary>
      public void CloseConnection()
      {
         if (mSqlCeConnection != null && mSqlCeConnection.State == System.Data.ConnectionState.Open)
         {
            try
            {
               mSqlCeConnection.Close();
            }
            catch
            {
               // Wait and try again
               System.Threading.Thread.Sleep(1000);
               mSqlCeConnection.Close();
            }
         }

      }

      /// <summary>
      /// Lists every table in the database through the shared connection. A database with no tables
      /// yields an empty array.
      /// </summary>
      public static string[] GetTableNames()
      {
         SqlCeConnection connection = null;
         List<String> table_names = new List<string>();
         try
         {
            connection = DB.Get().GetConnection();
            SqlCeDataReader reader = new SqlCeCommand(
                @"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES", connection).ExecuteReader();

            while (reader.Read())
            {
               // INFORMATION_SCHEMA returns TABLE_NAME as a string, so the direct cast matches the
               // column's type.
               table_names.Add((string)reader[0]);
            }

         }
         catch (SqlCeException e)
         {
            throw new DBException(e);
         }

         return table_names.ToArray();
      }

      /// <summary>
      /// Uses a bound parameter for the table name. An unknown name simply returns no rows, giving
      /// an empty array instead of an error.
      /// </summary>
      public static string[] GetColumnsInTable(String table_name)
      {
         SqlCeConnection connection = null;
         List<String> column_names = new List<string>();
         try
         {
            connection = DB.Get().GetConnection();
            SqlCeCommand com = new SqlCeCommand(
                @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS 
                    WHERE TABLE_NAME = @name", connection);
            com.Parameters.Add("@name", table_name);
            SqlCeDataReader reader = com.ExecuteReader();

            while (reader.Read())
            {
               column_names.Add((string)reader[0]);
            }

         }
         catch (SqlCeException e)
         {
            throw new DBException(e);
         }

         return column_names.ToArray();
      }

      /// <summary>
      /// Maps a column's schema type to a .NET type in three buckets: "bigint" gives Int64,
      /// "datetime" gives DateTime, and every other type, such as nvarchar, ntext, int or bit,
      /// gives string.
      /// </summary>
      public static Type GetColumnType(String table_name, String column_name)
      {
         SqlCeConnection connection = null;

         String data_type_str = "";
         try
         {
            connection = DB.Get().GetConnection();
            SqlCeCommand com = new SqlCeCommand(@"SELECT DATA_TYPE FROM 
                    INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tname AND 
                    COLUMN_NAME = @cname", connection);
            com.Parameters.Add("@tname", table_name);
            com.Parameters.Add("@cname", column_name);
            // Both the table name and the column name are bound as parameters, so the first
            // matching row's DATA_TYPE comes back as a single value.
            data_type_str = (string)com.ExecuteScalar();
         }
         catch (SqlCeException e)
         {
            throw new DBException(e);
         }

         if (data_type_str.Equals("bigint"))
            return typeof(Int64);
         else if (data_type_str.Equals("datetime"))
            return typeof(DateTime);
         else
            return typeof(string);
      }


      #endregion

      #region Backups

      private static bool IsValid()
      {
         SqlCeEngine sce = new SqlCeEngine(
                        String.Format(mConnectionString, GetDBBasePath()));
         bool is_valid = sce.Verify();
         try
         {
            File.Delete(GetDBBasePath() + "EW4.log");
         }
         catch
         {
         }
         return is_valid;
      }

      /// <summary>
      /// Names each backup after the current DateTime ticks, so later names sort and parse into
      /// later timestamps. GetBackups depends on this name format: a number followed by ".bak".
      /// </summary>
      public static void CreateBackup()
      {
         String backup_name = GetDBBasePath() + DateTime.Now.Ticks + ".bak";

         // Ticks are 100-nanosecond units. A second backup in the same tick would reuse a name, so
         // the loop sleeps 10 ms and reads the clock again until the name is unused.
         while(File.Exists(backup_name))
         {
            System.Threading.Thread.Sleep(10);
            backup_name = GetDBBasePath() + DateTime.Now.Ticks + ".bak";
         }

         SqlCeEngine sce = new SqlCeEngine(
                        String.Format(mConnectionString, GetDBBasePath()));
         // The live file is compacted before it is copied, so the backup holds the compacted
         // contents.
         sce.Shrink();
         // File.Copy is called without the overwrite flag, and the loop above ensures the target
         // name is not taken.
         File.Copy(GetDBBasePath() + @"\EW4.sdf", backup_name);

         // Any exception from the user message is swallowed, so a backup that was copied is never
         // reported as a failure.
         try
         {
            Sysout.Get().DisplayUserMessage(EMessageSeverity.eInformational, "Created a database backup.");
         }
         catch
         {
         }
      }

      /// <summary>
      /// Returns a map from timestamp to full path for each .bak file in the database folder that
      /// opens as a database and has a numeric name. If the folder cannot be listed, the result is
      /// an empty map.
      /// </summary>
      private static Dictionary<DateTime, String> GetBackups()
      {
          FileInfo[] backups = new FileInfo[0];
          try
          {
              // Any failure to list the folder leaves the empty array, and the method then returns
              // an empty map.
              backups = (new DirectoryInfo(GetDBBasePath())).GetFiles("*.bak");
          }
          catch
          {            
          }

         Dictionary<DateTime, String> backup_map = new Dictionary<DateTime, string>();
         foreach (FileInfo fi in backups)
         {
            
            try
            {
               // Make sure the backup didn't get corrupted.
               SqlCeEngine sce = new SqlCeEngine(String.Format(
                @"Data Source = {0}; 
                                    Password ='DB_PASSWORD_PLACEHOLDER'", fi.FullName));
               // Shrink opens and compacts the backup in place. A file that cannot be opened
               // throws, and the catch below drops it from the map.
               sce.Shrink();

               // Strips the four characters of ".bak" and reads the rest as ticks. For example,
               // "12345.bak" becomes Int64 12345 and then a DateTime of 12345 ticks. A name that
               // is not numeric throws and is dropped.
               DateTime stamp = new DateTime(Int64.Parse(fi.Name.Substring(0, fi.Name.Length - 4)));
               // Dictionary.Add throws on a duplicate timestamp, so only the first file with a
               // given stamp is kept.
               backup_map.Add(stamp, fi.FullName);
            }
            catch
            {
            }
         }

         return backup_map;
      }

      /// <summary>
      /// Keeps only the newest backup that GetBackups accepted. Files that GetBackups dropped never
      /// enter the map, so they are never deleted here.
      /// </summary>
      public static void CleanOldBackups()
      {
         Dictionary<DateTime, String> backup_map = GetBackups();

         // Find the latest one
         DateTime latest = new DateTime(0);
         String last_file = "";
         // Same newest-first search as in InitPhase1. For example, with stamps A < B < C only C's
         // path is kept in last_file.
         foreach(KeyValuePair<DateTime, String> pair in backup_map)
         {
            if(DateTime.Compare(latest, pair.Key) < 0)
            {
               latest = pair.Key;
               last_file = pair.Value;
            }
         }

         // Delete all except the latest
         foreach(KeyValuePair<DateTime, String> pair in backup_map)
         {
            // Paths are compared, not stamps, so exactly the file picked above survives. A failure
            // to delete any one file is ignored, and the loop moves on.
            if (pair.Value != last_file)
            {
               try
               {
                  File.Delete(pair.Value);
               }
               catch
               {
               }
            }
         }
      }



      /// <summary>
      /// Returns a folder path that always ends with a directory separator, so callers can append a
      /// file name directly.
      /// </summary>
      private static string GetDBBasePath()
      {
          String[] args = System.Environment.GetCommandLineArgs();
          // The loop stops one short of the last argument, so a flag is only honoured when a value
          // follows it. For example, args {"app.exe", "-db", "C:\data"} match at index 1 and
          // return "C:\data\". A trailing "-db" with no value is ignored.
          for (int i = 0; i < args.Length - 1; i++)
          {
              // Both flag spellings are compared case-insensitively, so "-DB" and "-database" also
              // match.
              if (args[i].Equals("-db", StringComparison.CurrentCultureIgnoreCase) ||
                  args[i].Equals("-Database", StringComparison.CurrentCultureIgnoreCase))
              {
                  if (!Directory.Exists(args[i + 1] + Path.DirectorySeparatorChar))
                  {
                      // Creates the folder from the argument if it does not exist, so the database
                      // and its backups can be placed in a new directory.
                      Directory.CreateDirectory(args[i + 1] + Path.DirectorySeparatorChar);
                  }

                  return args[i + 1] + Path.DirectorySeparatorChar;
              }
          }

          // Get User application directory
          String app_dir = Directory.GetParent(System.Windows.Forms.Application.UserAppDataPath).ToString();

          String ret_str = app_dir;
          return ret_str + Path.DirectorySeparatorChar;
      }
      #endregion

      #region Member Variables

      /// <summary>
      /// These collection properties return null until InitPhase1 has run PopulateCollections.
      /// </summary>
      public DBDomainCollection DomainCollection
      {
         get { return mDomainCollection; }
      }

      public DBUserCollection UserCollection
      {
         get { return mUserCollection; }
      }

      public DBSystemCollection SystemCollection
      {
         get { return mSystemCollection; }
      }

      public DBProjectCollection ProjectCollection
      {
         get { return mProjectCollection; }
      }

      public DBTestDescriptionCollection TestDescriptionCollection
      {
         get { return mTestDescriptionCollection; }
      }

      public DBTestDescriptionConfigCollection TestDescriptionConfigCollection
      {
         get { return mTestDescriptionConfigCollection; }
      }

      public DBPipelineConfigurationCollection PipelineConfigurationCollection
      {
         get { return mPipelineConfigurationCollection; }
      }

      public DBTestRunCollection TestRunCollection
      {
         get { return mTestRunCollection; }
      }

      public DBSetRunCollection SetRunCollection
      {
         get { return mSetRunCollection; }
      }

      public DBRepRunCollection RepRunCollection
      {
         get { return mRepRunCollection; }
      }

      public DBDatasetCollection DatasetCollection
      {
         get { return mDatasetCollection; }
      }

      public DBUserMarkCollection UserMarkCollection
      {
         get { return mUserMarkCollection; }
      }

      public DBFileMappingCollection FileMappingCollection
      {
         get { return mFileMappingCollection; }
      }

      public DBCalibrationCollection CalibrationCollection
      {
         get { return mCalibrationCollection; }
      }

      /// <summary>
      /// These fields are assigned only in PopulateCollections and are not reloaded afterwards.
      /// </summary>
      private DBDomainCollection mDomainCollection;
      private DBUserCollection mUserCollection;
      private DBSystemCollection mSystemCollection;
      private DBProjectCollection mProjectCollection;
      private DBTestDescriptionCollection mTestDescriptionCollection;
      private DBTestDescriptionConfigCollection mTestDescriptionConfigCollection;
      public DBPipelineConfigurationCollection mPipelineConfigurationCollection;
      private DBTestRunCollection mTestRunCollection;
      private DBSetRunCollection mSetRunCollection;
      private DBRepRunCollection mRepRunCollection;
      private DBDatasetCollection mDatasetCollection;
      private DBUserMarkCollection mUserMarkCollection;
      private DBFileMappingCollection mFileMappingCollection;
      private DBCalibrationCollection mCalibrationCollection;

      /// <summary>
      /// This is the one connection behind GetConnection and CloseConnection.
      /// </summary>
      private SqlCeConnection mSqlCeConnection;
      /// <summary>
      /// The {0} slot takes the GetDBBasePath folder. Besides the file and password, the ssce
      /// options set the engine's maximum buffer size and its flush interval.
      /// </summary>
      private const String mConnectionString =
                                @"Data Source = {0}\EW4.sdf; 
                                        Password ='DB_PASSWORD_PLACEHOLDER';
                                        ssce:max buffer size = 640;
                                        ssce:flush interval = 1";

      #endregion
   }
}

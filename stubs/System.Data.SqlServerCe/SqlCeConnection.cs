// Stands in for System.Data.SqlServerCe.SqlCeConnection (Microsoft SQL Server Compact) over a SQLite file
// (Microsoft.Data.Sqlite). Only the members the project calls.
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private SqliteConnection mConnection;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return mConnection == null ? ConnectionState.Closed : mConnection.State; }
        }

        /// <summary>Opens the file named by Data Source; like SQL CE, a missing file is an error.</summary>
        public void Open()
        {
            if (mConnection == null)
                mConnection = new SqliteConnection(SqliteConnectionString(ConnectionString, SqliteOpenMode.ReadWrite));
            try
            {
                mConnection.Open();
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.From(ex);
            }
        }

        public void Close()
        {
            if (mConnection != null)
                mConnection.Close();
        }

        public void Dispose()
        {
            if (mConnection != null)
                mConnection.Dispose();
            mConnection = null;
        }

        internal SqliteConnection Inner
        {
            get
            {
                if (State != ConnectionState.Open)
                    throw new InvalidOperationException("The connection is not open.");
                return mConnection;
            }
        }

        /// <summary>
        /// Takes the Data Source of a SQL CE connection string ("Data Source = x; Password = 'y'; ssce:... = z").
        /// SQLite has no password here, so it is not used. Windows separators become this system's.
        /// </summary>
        internal static string DataSource(string ceConnectionString)
        {
            foreach (string part in ceConnectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = part.Substring(0, eq).Trim();
                if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase) ||
                    key.Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                {
                    string file = part.Substring(eq + 1).Trim().Trim('\'', '"');
                    if (Path.DirectorySeparatorChar == '/')
                        file = file.Replace('\\', '/');
                    return file;
                }
            }
            throw new ArgumentException("The connection string has no Data Source.");
        }

        /// <summary>Without pooling, closing releases the file as SQL CE does; references are enforced as in SQL CE.</summary>
        internal static string SqliteConnectionString(string ceConnectionString, SqliteOpenMode mode)
        {
            return new SqliteConnectionStringBuilder
            {
                DataSource = DataSource(ceConnectionString),
                Mode = mode,
                Pooling = false,
                ForeignKeys = true
            }.ToString();
        }
    }
}

// Stands in for System.Data.SqlServerCe.SqlCeEngine (Microsoft SQL Server Compact): creates, compacts and checks
// a SQLite database file.
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string mConnectionString;

        public SqlCeEngine(string connectionString)
        {
            mConnectionString = connectionString;
        }

        /// <summary>Creates an empty database file; an existing file is an error (25114), as in SQL CE.</summary>
        public void CreateDatabase()
        {
            if (File.Exists(SqlCeConnection.DataSource(mConnectionString)))
                throw new SqlCeException("File already exists.", 25114, null);
            Run(SqliteOpenMode.ReadWriteCreate, "PRAGMA user_version = 1");
        }

        /// <summary>Reclaims unused space; fails on a file that is missing or not a database.</summary>
        public void Shrink()
        {
            Run(SqliteOpenMode.ReadWrite, "VACUUM");
        }

        public bool Verify()
        {
            return "ok".Equals(Run(SqliteOpenMode.ReadWrite, "PRAGMA integrity_check"));
        }

        public void Dispose()
        {
        }

        private object Run(SqliteOpenMode mode, string sql)
        {
            try
            {
                using (SqliteConnection conn = new SqliteConnection(SqlCeConnection.SqliteConnectionString(mConnectionString, mode)))
                {
                    conn.Open();
                    using (SqliteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        return cmd.ExecuteScalar();
                    }
                }
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.From(ex);
            }
        }
    }
}

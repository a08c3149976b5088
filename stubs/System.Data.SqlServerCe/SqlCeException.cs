// Stands in for System.Data.SqlServerCe.SqlCeException (Microsoft SQL Server Compact): a SQLite error given the
// SQL CE native error number closest to it.
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Serializable]
    public class SqlCeException : Exception
    {
        public SqlCeException(string message, int nativeError, Exception inner)
            : base(message, inner)
        {
            NativeError = nativeError;
        }

        /// <summary>SQL CE native error number (25xxx).</summary>
        public int NativeError { get; private set; }

        internal static SqlCeException From(SqliteException ex)
        {
            int native;
            switch (ex.SqliteErrorCode)
            {
                case 14: native = 25046; break;  // SQLITE_CANTOPEN: the database file cannot be found
                case 11:                         // SQLITE_CORRUPT
                case 26: native = 25017; break;  // SQLITE_NOTADB: the database file is corrupted
                case 5:                          // SQLITE_BUSY
                case 6: native = 25035; break;   // SQLITE_LOCKED: file sharing violation
                case 19: native = 25016; break;  // SQLITE_CONSTRAINT: a duplicate value cannot be inserted
                case 8: native = 25039; break;   // SQLITE_READONLY
                default: native = 25501; break;  // error in parsing or running the query
            }
            return new SqlCeException(ex.Message, native, ex);
        }
    }
}

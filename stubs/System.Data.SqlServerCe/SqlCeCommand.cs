// Stands in for System.Data.SqlServerCe.SqlCeCommand and SqlCeParameterCollection (Microsoft SQL Server Compact):
// runs the project's T-SQL on SQLite through TSql, and reads results into a SqlCeDataReader with SQL CE's types.
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqlCeParameterCollection mParameters = new SqlCeParameterCollection();

        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public SqlCeConnection Connection { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return mParameters; }
        }

        public int ExecuteNonQuery()
        {
            try
            {
                // With no Connection set, this throws NullReferenceException here, whereas SQL CE
                // throws InvalidOperationException.
                SqliteConnection conn = Connection.Inner;
                using (SqliteCommand cmd = Prepare(conn))
                {
                    int n = cmd.ExecuteNonQuery();
                    TSql.AfterExecute(CommandText, conn);
                    return n;
                }
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.From(ex);
            }
        }

        public object ExecuteScalar()
        {
            SqlCeDataReader reader = ExecuteReader();
            return reader.Read() ? reader[0] : null;
        }

        /// <summary>
        /// The rows are read at once, so no SQLite statement stays open: the project's code never closes its readers,
        /// and an open statement would hold the file's lock and keep writes uncommitted.
        /// </summary>
        public SqlCeDataReader ExecuteReader()
        {
            try
            {
                SqliteConnection conn = Connection.Inner;
                List<object[]> rows = new List<object[]>();
                using (SqliteCommand cmd = Prepare(conn))
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        object[] row = new object[r.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = ReadValue(r, i);
                        rows.Add(row);
                    }
                }
                TSql.AfterExecute(CommandText, conn);
                return new SqlCeDataReader(rows);
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.From(ex);
            }
        }

        /// <summary>
        /// Does nothing in this stub; SQL CE's Dispose releases the command's resources.
        /// </summary>
        public void Dispose()
        {
        }

        private SqliteCommand Prepare(SqliteConnection conn)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = TSql.Translate(CommandText, conn);
            foreach (SqlCeParameter p in mParameters)
                cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Gives each value the type SQL CE gives it: COUNT(*) int, @@IDENTITY decimal, and by declared column type
        /// BIGINT long, INT int, BIT bool, DATETIME DateTime.
        /// </summary>
        private static object ReadValue(SqliteDataReader r, int i)
        {
            if (r.IsDBNull(i))
                return DBNull.Value;
            object v = r.GetValue(i);
            string name = r.GetName(i);
            if (name.StartsWith("COUNT(", StringComparison.OrdinalIgnoreCase))
                return Convert.ToInt32(v, CultureInfo.InvariantCulture);
            if (name == TSql.Identity)
                return Convert.ToDecimal(v, CultureInfo.InvariantCulture);

            string type = r.GetDataTypeName(i).ToUpperInvariant();
            int paren = type.IndexOf('(');
            if (paren >= 0)
                type = type.Substring(0, paren).Trim();
            switch (type)
            {
                case "INT":
                case "SMALLINT":
                case "TINYINT":
                    return Convert.ToInt32(v, CultureInfo.InvariantCulture);
                case "BIGINT":
                case "INTEGER":
                    return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                case "BIT":
                    return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
                case "DATETIME":
                    return v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : v;
                default:
                    return v;
            }
        }
    }

    public sealed class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public sealed class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter Add(string parameterName, object value)
        {
            SqlCeParameter p = new SqlCeParameter(parameterName, value);
            Add(p);
            return p;
        }
    }
}

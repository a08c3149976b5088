// Part of the SQL Server Compact stand-in: turns the T-SQL that SQL CE accepts into SQLite's dialect, so the
// project's SQL stays as written. IDENTITY(seed,1) columns become AUTOINCREMENT rowids that start at the seed,
// GETDATE() the local time, @@IDENTITY last_insert_rowid(), INFORMATION_SCHEMA.TABLES/COLUMNS views of the catalog.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class TSql
    {
        /// <summary>Column name under which SQLite returns SELECT @@IDENTITY.</summary>
        internal const string Identity = "last_insert_rowid()";

        private const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static readonly Regex IdentityColumn = new Regex(
            @"\b(?:BIGINT|INT|INTEGER)\s+NOT\s+NULL\s+IDENTITY\s*\(\s*(-?\d+)\s*,\s*1\s*\)\s+PRIMARY\s+KEY", Opt);
        private static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\s+(\w+)", Opt);
        private static readonly Regex InsertInto = new Regex(@"^\s*INSERT\s+INTO\s+(\w+)\s*\(", Opt);
        private static readonly Regex Values = new Regex(@"\bVALUES\s*\(", Opt);
        private static readonly Regex GetDate = new Regex(@"\bGETDATE\s*\(\s*\)", Opt);
        private static readonly Regex AtAtIdentity = new Regex(@"@@IDENTITY\b", Opt);
        private static readonly Regex SchemaTables = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", Opt);
        private static readonly Regex SchemaColumns = new Regex(@"\bINFORMATION_SCHEMA\.COLUMNS\b", Opt);

        private const string TablesView =
            "(SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master " +
            "WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!')";

        // DATA_TYPE as SQL CE names it: lower case, no length; the identity rowid (INTEGER) was declared bigint.
        private const string ColumnsView =
            "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, " +
            "CASE WHEN lower(p.type) = 'integer' THEN 'bigint' " +
            "WHEN instr(p.type, '(') > 0 THEN lower(trim(substr(p.type, 1, instr(p.type, '(') - 1))) " +
            "ELSE lower(p.type) END AS DATA_TYPE " +
            "FROM sqlite_master m, pragma_table_info(m.name) p " +
            "WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!')";

        internal static string Translate(string sql, SqliteConnection conn)
        {
            sql = IdentityColumn.Replace(sql, "INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT");
            sql = GetDate.Replace(sql, "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')");
            sql = AtAtIdentity.Replace(sql, Identity);
            sql = SchemaTables.Replace(sql, TablesView);
            sql = SchemaColumns.Replace(sql, ColumnsView);

            // An identity table gives its next row seq + 1, as SQL CE's IDENTITY(seed,1) does from the seed on
            // (SQLite alone would start an empty table at 1).
            Match insert = InsertInto.Match(sql);
            if (insert.Success && IsIdentityTable(insert.Groups[1].Value, conn))
            {
                string table = insert.Groups[1].Value;
                sql = InsertInto.Replace(sql, "INSERT INTO " + table + " (rowid, ", 1);
                sql = Values.Replace(sql, "VALUES ((SELECT seq + 1 FROM sqlite_sequence WHERE name = '" + table + "'), ", 1);
            }
            return sql;
        }

        /// <summary>After a CREATE TABLE with an IDENTITY(seed,1) column: the first row gets the seed.</summary>
        internal static void AfterExecute(string sql, SqliteConnection conn)
        {
            Match create = CreateTable.Match(sql);
            Match identity = IdentityColumn.Match(sql);
            if (!create.Success || !identity.Success)
                return;
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO sqlite_sequence (name, seq) VALUES (@name, @seq)";
                cmd.Parameters.AddWithValue("@name", create.Groups[1].Value);
                cmd.Parameters.AddWithValue("@seq", long.Parse(identity.Groups[1].Value) - 1);
                cmd.ExecuteNonQuery();
            }
        }

        private static bool IsIdentityTable(string table, SqliteConnection conn)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE name = 'sqlite_sequence'";
                if (Convert.ToInt64(cmd.ExecuteScalar()) == 0)
                    return false;
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_sequence WHERE name = @name";
                cmd.Parameters.AddWithValue("@name", table);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }
    }
}

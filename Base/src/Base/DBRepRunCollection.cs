/*
 * Binds rep-run items to the EWRepRun table and adds a lookup of all rep runs under one set run.
 * FindForSetRun collects the matching IDs under the collection lock and loads each one through the
 * DBRepRun key constructor, which also reads that run's properties. One call therefore costs one
 * query plus two per run.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace Base
{
    public class DBRepRunCollection : DBCollectionBase<DBRepRun>
    {
        public DBRepRunCollection()
            : base("EWRepRun")
        {
        }

        /// <summary>
        /// Returns a list that is already filled, so database errors are thrown here rather than
        /// during enumeration. An unsaved set run with Key -1 normally matches nothing.
        /// </summary>
        public IEnumerable<DBRepRun> FindForSetRun(DBSetRun inSetRun)
        {
            SqlCeConnection conn = null;
            List<DBRepRun> repRuns = new List<DBRepRun>();
            lock (collectionSync)
            {
                try
                {
                    conn = DB.Get().GetConnection();
                    SqlCeCommand comm = new SqlCeCommand(
                        "SELECT ID FROM " + mTableName + " WHERE EWSetRunID=@setid", conn);
                    comm.Parameters.Add("@setid", inSetRun.Key);
                    SqlCeDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        repRuns.Add(new DBRepRun((long)reader[0]));
                    }
                }
                catch (SqlCeException ex)
                {
                    throw new DBException(ex);
                }
            }
            return repRuns;
        }
    }
}

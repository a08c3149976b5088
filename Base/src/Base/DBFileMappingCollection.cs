/*
 * Queries EWFileMapping for keys and turns each returned key into a fully loaded DBFileMapping by
 * calling its key constructor, which runs one further query per row. Two of the lookups keep only
 * mappings whose FileOK flag is set and whose path exists on disk at call time, while
 * FindForDataset returns every mapping for the dataset. All three build their result list eagerly,
 * so database errors surface during the call and not while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;

namespace Base
{
    public class DBFileMappingCollection : DBCollectionBase<DBFileMapping>
    {
        public DBFileMappingCollection()
            : base("EWFileMapping")
        {
        }

        /// <summary>
        /// Walks the mappings newest first and stops once inCount usable ones have been collected.
        /// Example: with inCount 3 and rows A, B, C, D, E from newest to oldest, where B has FileOK
        /// false and D's file is missing, the result is A, C, E. Fewer are returned if the table
        /// runs out first. An inCount of 0 returns an empty list, and a negative inCount makes the
        /// List constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public List<DBFileMapping> MostRecentHPFData(int inCount)
        {
            List<DBFileMapping> mappings = new List<DBFileMapping>(inCount);
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                SqlCeCommand comm = new SqlCeCommand(@"SELECT
                    ID FROM EWFileMapping ORDER BY DateCreated DESC", conn);
                comm.Parameters.Add("@count", inCount);
                SqlCeDataReader reader = comm.ExecuteReader();
                // we don't know how many mappings in the database have valid
                // files; we just want the "top inCount" with valid files...
                while (reader.Read() && mappings.Count < inCount)
                {
                    DBFileMapping mapping = new DBFileMapping((long)reader[0]);
                    // File.Exists returns false for a null or empty path as well as for a missing
                    // file, so such mappings are skipped too.
                    if (mapping.FileOK && File.Exists(mapping.FullFilePath))
                        mappings.Add(mapping);
                }
                reader.Close();
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
            return mappings;
        }

        public IEnumerable<DBFileMapping> FindForDataset(DBDataset inDataset)
        {
            SqlCeConnection conn = null;
            List<DBFileMapping> mappings = new List<DBFileMapping>();
            // collectionSync and mTableName come from the collection base; the lock is held across
            // both the ID query and every per-row load.
            lock (collectionSync)
            {
                try
                {
                    conn = DB.Get().GetConnection();
                    SqlCeCommand comm = new SqlCeCommand(
                        "SELECT ID FROM " + mTableName + " WHERE EWDatasetID=@dataset", conn);
                    // Matches on the dataset's Key, so a dataset that has never been saved (Key
                    // -1) normally yields an empty list.
                    comm.Parameters.Add("@dataset", inDataset.Key);
                    SqlCeDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        mappings.Add(new DBFileMapping((long)reader[0]));
                    }
                }
                catch (SqlCeException ex)
                {
                    throw new DBException(ex);
                }
            }
            return mappings;
        }

        /// <summary>
        /// Returns a list of DBFileMapping items that were generated during the
        /// indicated test run. Each will have a valid dataset associated with it.
        /// </summary>
        /// <param name="inTestRun"></param>
        /// <returns></returns>
        public List<DBFileMapping> FilterByTestRun(DBTestRun inTestRun)
        {
            List<DBFileMapping> mappings = new List<DBFileMapping>();
            SqlCeConnection conn = null;
            try
            {
                conn = DB.Get().GetConnection();
                // The inner joins follow the chain from mapping to dataset to rep run to set run.
                // A mapping is found only if every link in that chain resolves to an existing row
                // and the set run belongs to the given test run.
                SqlCeCommand comm = new SqlCeCommand(@"SELECT
                    EWFileMapping.ID FROM EWFileMapping, EWDataset, EWRepRun, EWSetRun
                    WHERE EWFileMapping.EWDatasetID = EWDataset.ID AND
                          EWDataset.EWRepRunID = EWRepRun.ID AND
                          EWRepRun.EWSetRunID = EWSetRun.ID AND
                          EWSetRun.EWTestRunID = @testrun", conn);
                comm.Parameters.Add("@testrun", inTestRun.Key);
                SqlCeDataReader reader = comm.ExecuteReader();
                while (reader.Read())
                {
                    DBFileMapping mapping = new DBFileMapping((long)reader[0]);
                    // Applies the same usability filter as MostRecentHPFData, but with no limit on
                    // how many mappings are returned.
                    if (mapping.FileOK && File.Exists(mapping.FullFilePath))
                        mappings.Add(mapping);
                }
                reader.Close();
            }
            catch (SqlCeException ex)
            {
                throw new DBException(ex);
            }
            return mappings;
        }
    }
}

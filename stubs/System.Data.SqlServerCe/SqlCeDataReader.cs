// Stands in for System.Data.SqlServerCe.SqlCeDataReader (Microsoft SQL Server Compact): forward-only rows of a
// query, already read from SQLite by SqlCeCommand.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly List<object[]> mRows;
        private int mRow = -1;

        internal SqlCeDataReader(List<object[]> rows)
        {
            mRows = rows;
        }

        public bool Read()
        {
            if (mRow < mRows.Count)
                mRow++;
            return mRow < mRows.Count;
        }

        public object this[int ordinal]
        {
            get
            {
                if (mRow < 0 || mRow >= mRows.Count)
                    throw new InvalidOperationException("No data exists for the row/column.");
                return mRows[mRow][ordinal];
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}

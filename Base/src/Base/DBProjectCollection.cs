/*
 * Binds the project item type to the EWProject table through the generic collection base.
 */
using System.Data.SqlServerCe;

namespace Base
{
    public class DBProjectCollection : DBCollectionBase<DBProjectItem>
    {
        public DBProjectCollection()
            : base("EWProject")
        {
        }
    }
}

/*
 * List of file mappings holding a SyncRoot object, created in the constructor, for callers to lock
 * on when sharing it.
 */
using System.Collections.Generic;
using Base;

namespace DF
{
    public class FileMappingsList : List<DBFileMapping>
    {
        public object SyncRoot;
        #region public
        public FileMappingsList()
        {
            SyncRoot = new object();
        }

        #endregion

        #region protected
        #endregion

        #region private
        #endregion
    }
}

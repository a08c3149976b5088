/*
 * List of file managers with its own SyncRoot object, created per instance, for callers to lock
 * on.
 */
using System.Collections.Generic;

namespace DF
{
    public class FileManagerList :List<DFFileManager>
    {
        public object SyncRoot;
        #region public

        public FileManagerList()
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

/*
 * A list of write chunks with its own lock object, SyncRoot.
 */
using System.Collections.Generic;

namespace DF.HPFInterface
{
    public class LogDataList : List<WriteDataChunk>
    {
        public object SyncRoot = new object();
    }
}

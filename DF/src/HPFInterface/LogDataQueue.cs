/*
 * A queue of write chunks plus a separate object, SyncRoot, to lock on.
 */
using System.Collections.Generic;

namespace DF.HPFInterface
{
    public class LogDataQueue : Queue<WriteDataChunk>
    {
        public object SyncRoot = new object();
    }
}

using System.Collections.Generic;

namespace DF.HPFInterface
{
    /// <summary>
    /// The file manager locks SyncRoot while it adds descriptors from the writer thread and
    /// walks them from readers.
    /// </summary>
    public class IndexDescriptorList : List<IndexDescriptor>
    {
        public object SyncRoot = new object();
    }
}

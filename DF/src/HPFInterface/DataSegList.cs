/*
 * A plain list of data segments with no members of its own.
 */
using System.Collections.Generic;

namespace DF.HPFInterface
{
    public class DataSegList : List<DataSeg>
    {
    }
}

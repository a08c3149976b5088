/*
 * A plain list of ChannelDataPath entries; it adds no members of its own.
 */
using System.Collections.Generic;

namespace DF
{
    public class ChannelDataPathList : List<ChannelDataPath>
    {
    }
}

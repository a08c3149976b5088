/*
 * A plain list of ChannelDataSource entries; it adds no members of its own.
 */
using System.Collections.Generic;

namespace DF
{
    public class ChannelDataSourceList : List<ChannelDataSource>
    {
    }
}

/*
 * A plain list of channel records, adding nothing to List<ChannelInformation>.
 */
using System.Collections.Generic;

namespace DF.HPFInterface
{
    public class ChannelInformationList : List<ChannelInformation>
    {
    }
}

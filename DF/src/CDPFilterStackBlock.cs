using System.Collections.Generic;

namespace DF
{
    /// <summary>
    /// The filters one ChannelDataPath passes through in a filter stack (input or output side).
    /// </summary>
    public class CDPFilterStackBlock
    {
        public List<DFFilterBase> FilterInstances = new List<DFFilterBase>();
        public ChannelDataPath.FilterStackConfigureDelegate ConfigureCallback;
    }
}

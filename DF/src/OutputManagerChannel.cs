using DF.SignalCache;
using DF;

namespace DF
{
    /// <summary>
    /// Specialization of channel base class for use by output manager block
    /// </summary>
    public class OutputManagerChannel : ChannelBase
    {

        /// <summary>
        /// The base constructor gets the originating channel; OMStrip reads OriginChannel.Number
        /// from it later.
        /// </summary>
        public OutputManagerChannel(ChannelBase inOriginalChan)
            : base(inOriginalChan)
        {
        }

    }
}

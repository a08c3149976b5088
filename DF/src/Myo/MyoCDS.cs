using Utilities;
using DF;
using Debug = System.Diagnostics.Debug;

namespace DF.Myo
{
    /// <summary>
    /// Channel data source for the <see cref="MyoAInSS"/>
    /// </summary>
    public class MyoCDS : InputChannelDataSource
    {
        /// <summary>
        /// Sets only the display name and logger. MyoAInSS creates one instance per hardware
        /// channel.
        /// </summary>
        public MyoCDS(DFBlockBase ownerBlock)
            : base(ownerBlock)
        {
            Name = "Myomonitor Channel Data Source";
            logger = new Logger("MyoCDS");
        }
    }
}

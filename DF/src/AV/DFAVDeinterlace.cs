using Interop.LTMMLib;

namespace DF
{
    /// <summary>
    /// The deinterlacing video processor: added to the capture or player graph when the
    /// application settings ask for it ("DeinterlaceCapture", "DeinterlacePlayer").
    /// </summary>
    static class DFAVDeinterlace
    {
        /// <summary>
        /// Friendly name of the first available processor that deinterlaces, or null.
        /// </summary>
        internal static string FindProcessorName(ltmmProcessors inProcessors)
        {
            for (int i = 0; i < inProcessors.Count; ++i)
            {
                if (inProcessors.Item(i).FriendlyName.IndexOf("Deinterlace", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    return inProcessors.Item(i).FriendlyName;
            }
            return null;
        }
    }

    public partial class DFAVCapture
    {
        /// <summary>
        /// Returns what AddFilter returns, or -1 when no deinterlacer is available.
        /// </summary>
        public int AddDeinterlaceFilter()
        {
            string name = DFAVDeinterlace.FindProcessorName(Capture.VideoProcessors);
            return name == null ? -1 : AddFilter(name);
        }
    }

    public partial class DFAVPlayer
    {
        public int AddDeinterlaceFilter()
        {
            string name = DFAVDeinterlace.FindProcessorName(Player.VideoProcessors);
            return name == null ? -1 : AddFilter(name);
        }
    }
}

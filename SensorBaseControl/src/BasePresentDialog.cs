using DF.Trigno;

namespace SensorBaseControl
{
    /// <summary>
    /// Shown at start when no wireless base is connected.
    /// </summary>
    public class BasePresentDialog : NoticeDialog
    {
        public BasePresentDialog()
            : base("No Wireless Base",
                   "No wireless base was found.\r\n\r\nConnect the base to a USB port of this computer and switch it on, then start the program again.")
        {
        }
    }
}

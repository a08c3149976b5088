using DF.Trigno;

namespace SensorBaseControl
{
    /// <summary>
    /// Shown at start when the base firmware is older than the current release.
    /// </summary>
    public class FirmwareUpdateAlert : NoticeDialog
    {
        public FirmwareUpdateAlert()
            : base("Base Firmware Update",
                   "The firmware of the wireless base is older than the current release.\r\n\r\nUpdate the base firmware with the firmware update tool before using this program.")
        {
        }
    }
}

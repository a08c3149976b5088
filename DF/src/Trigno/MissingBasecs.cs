namespace DF.Trigno
{
    /// <summary>
    /// Shown by BaseComms when the base stops answering commands after repeated retries.
    /// </summary>
    public class MissingBasecs : NoticeDialog
    {
        public MissingBasecs()
            : base("Wireless Base Not Found",
                   "The wireless base is not responding.\r\n\r\nCheck that the base is powered and its USB cable is connected, then try again.")
        {
        }
    }
}

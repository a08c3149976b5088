namespace DF
{
    /// <summary>
    /// Fixed sizes used when unpacking sensor frames bit by bit.
    /// </summary>
    public static class Constants
    {
        public const int BITS_PER_BYTE = 8;
    }
}

using System;

namespace DF
{
    /// <summary>
    /// A capture or playback device refused what was asked of it.
    /// </summary>
    public class AVException : Exception
    {
        public AVException(string inMessage) : base(inMessage)
        {
        }
    }
}

using System;

namespace Utilities
{
    /// <summary>
    /// Bits of a Logger's switch setting: a message of a level is written when its bit is set
    /// (bit 1 is entry/exit tracing, see LoggerSwitch.EnterExit).
    /// </summary>
    [Flags]
    public enum LoggerLevel
    {
        Assert = 2
    }
}

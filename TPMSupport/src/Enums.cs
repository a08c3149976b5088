/*
 * Declares two enums, one for received-or-sent direction and one for status codes.
 */
namespace TPMSupport
{
    public enum EDirection
    {
        RECV,
        SENT
    }

    public enum EStatus
    {
        COMPLETE,
        IN_PROGRESS,
        BAD_COMMAND,
        BAD_DATA,
        DISABLED,
        CANNOT_PERFORM,
        NOT_IMPLEMENTED,
        /// <summary>
        /// EOk aliases COMPLETE, so both equal zero.
        /// </summary>
        EOk = COMPLETE
    }
}

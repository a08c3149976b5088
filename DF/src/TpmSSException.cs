/*
 * Exception that also shows its message to the user as an informational message when constructed.
 */
using System;
using System.Windows.Forms;

using Base;

namespace DF {
    public class TpmSSException : Exception {
        public TpmSSException(string message)
            : base(message) {
            Sysout.Get().DisplayUserMessage(EMessageSeverity.Info, message);
        }
    }
}

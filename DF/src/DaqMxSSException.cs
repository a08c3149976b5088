/*
 * Exception for device subsystem errors that also shows its message to the user when constructed.
 */
using System;
namespace DF
{
	public class DaqMxSSException : System.Exception
	{

        public DaqMxSSException(string message)
            : base(message)
        {
            Base.Sysout.Get().DisplayUserMessage(Base.EMessageSeverity.eErrStop, message);  // Popup error text for user
        }
	}
}

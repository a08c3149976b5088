/*
 * An exception that also shows its message to the user as an error.
 */
using System;
using Base;

namespace DF
{
	public class TrignoSSException : Exception
	{
		public TrignoSSException( string message )
			:
			base( message )
		{
			Sysout.Get().DisplayUserMessage( EMessageSeverity.Error, message );
		}
	}
}

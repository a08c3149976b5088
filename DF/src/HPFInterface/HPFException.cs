using System;

namespace DF.HPFInterface
{
    /// <summary>
    /// Base exception for all of HPF exception types.
    /// </summary>
	public class HPFException : Exception
	{
		/// <summary>
		/// Constructor for the exception
		/// </summary>
		/// <param name="message">Exception message</param>
		public HPFException(string message) : base(message)
		{}
	}
}

/*
 * An exception that carries a kind value alongside its message, telling catchers whether hardware
 * was not found or a sensor was not connected.
 */
using System;
using System.Xml.Serialization;

namespace DF
{
	public class PccDeserializeException : Exception
	{
		public enum EPccDeserializeExceptionType
		{
			eHardwareNotFound,
			eSensorNotConnected

		};

		private EPccDeserializeExceptionType mExceptionType;

		public EPccDeserializeExceptionType ExceptionType
		{
			get
			{
				return mExceptionType;
			}
			set
			{
				mExceptionType = value;
			}
		}

		/// <summary>
		/// The message goes to the base Exception, while the kind is stored here and can still be
		/// reassigned later through ExceptionType.
		/// </summary>
		public PccDeserializeException(string s, EPccDeserializeExceptionType type) : base(s) 
		{
			mExceptionType = type;
		}
	}
}

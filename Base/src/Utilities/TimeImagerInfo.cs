using System;
 

namespace Utilities
{
	/// <summary>
	/// Immutable object used by aTDConverter to translate a time between a time-of-day timeImage, 
	/// and a sample-number based-time. (see SampleTime.cs)
	/// 
	/// Sample rate information must be known in order to do the translation, so this object 
	/// brings it all together.
	/// </summary>
	public class TimeImagerInfo
	{
		/// <summary>
		/// Samples per second. Every conversion divides by it, so a zero rate gives infinite or NaN
		/// seconds.
		/// </summary>
		private double mSampleRate;
		private DateTime mInitialTime;
		 
		#region constructors

		private TimeImagerInfo()
		{ 
		}

		 
		public TimeImagerInfo(double inSampleRate, DateTime inInitialTime)
		{
			mSampleRate = inSampleRate;
			mInitialTime = inInitialTime;
		}
		#endregion
		 
 
		/// <summary>
		/// Intended to be used only when a TimeImagerInfo is not be required to convert;
		/// Since with the initial time not explictly specified, many of the conversion 
		/// functions will result in unpredictable conversions.
		/// 
		/// But if a client only needs to convert from SampleTimes to Seconds (and not the reverse)
		/// then this constructor can be used. (anything missing or incorrect related to initial time
		/// will NOT impact a SampleTime -> seconds conversion)
		/// </summary>
		/// <param name="inSampleRate"></param>
		public TimeImagerInfo(double inSampleRate)
		{
			mSampleRate= inSampleRate;
			// DateTime.MinValue has zero ticks, so the initial time contributes nothing.
			// SampleTime(TimeImagerInfo) then yields sample 0, and ToDateTime counts from
			// DateTime.MinValue.
			mInitialTime = DateTime.MinValue;
		}

 
		#region ##### Get Properties #####

	
		public double SampleRate
		{
			get { return mSampleRate; }
		}

		public DateTime InitialTime
		{
			get { return mInitialTime; }
		}
		 
		#endregion
		 

	}
}

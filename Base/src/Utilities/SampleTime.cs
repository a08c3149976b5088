using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Utilities
{
	/// <summary>
	/// The SampleTime objects are used to mark some coordinates on one episode—a specific time, a point on an 'x-axis' in the GUI, 
	/// or to express the duration of an event or the interval between two time points.
	/// </summary>
	/// <remarks>
	/// A SampleTime is not just a timestamp; instead it is truly a sample number, expressed as an integer, which can be quickly 
	/// converted into a traditional timestamps using the TimeImagers that coincide with the episode.
	/// </remarks>
	[Serializable]
	public struct SampleTime : System.IComparable<SampleTime>
	{
		/// <summary>
		/// Determines how the GUI will display this sample-time object to the user.
		/// </summary>
		public enum SampleTimeDisplayFormat
		{
			/// <summary>
			/// Display mode to be used when the SampleTime represents a date and time based on some
			/// arbitrary day. 
			/// </summary>
			TimeOfDay,
			/// <summary>
			/// Display mode to be used when the SampleTime represents a point that is measured from the
			/// start of an episode. (e.g. "the point in LN epsiode #3 at 5,254,009")
			/// </summary>
			SampleNumber,
			/// <summary>
			/// Display mode to be used when the SampleTime represents a measure from the start of an episode, 
			/// which will primarily be viewed by systems familiar with a time expressed in seconds.
			/// </summary>
			Seconds,
			/// <summary>
			/// Display mode similar to <code ref="SampleTimeDisplayFormat.Seconds" />, but the time will include
			/// only 1 digit.
			/// </summary>
			SecondsShort,
			/// <summary>
			/// Display mode similar to <code ref="SampleTimeDisplayFormat.Seconds" />, but the time will be displayed
			/// with greater detail; milliseconds instead of seconds.
			/// </summary>
			Milliseconds,
			Minutes,
			/// <summary>
			/// Elapsed time as hours:minutes:seconds, the same display as Minutes.
			/// </summary>
			Duration = Minutes
		}


		/// <summary>
		/// The internal value used to represent a time.
		/// The value is conceptually equal to the number of clock pulses needed to reach the time,
		/// from some arbitrary point in time.
		/// </summary>
		/// <remarks>
		///  The xmlelement creates a more concise serialization.
		///  There is a distinction between SampleTimes and longs,
		///  therefore the name "TimeAsLong".
		/// </remarks>
		[XmlElement("TimeAsLong")]
		public long mInt;

		#region ##### Constructors #####

		public SampleTime(long inInitialSampleNumber)
		{
			mInt = inInitialSampleNumber;
		}

		public SampleTime(int inInitialSampleNumber)
		{
			mInt = inInitialSampleNumber;
		}

		public SampleTime(SampleTime inSsampleTime)
		{
			mInt = inSsampleTime.mInt;
		}


		public SampleTime(double inSampleTime)
		{
			// Fractional samples are made whole by Utilities.RoundL.
			mInt = Utilities.RoundL(inSampleTime);
		}

		/// <summary>
		/// Constructs a SampleTime using the specified TimeImager information.
		/// 
		/// Start of time is based on the zero point used in the coordinate system associated with 
		/// the time image.
		/// </summary>
		/// <param name="inTimeImagerInfo"></param>
		public SampleTime(TimeImagerInfo inTimeImagerInfo)
		{
			// Make permanent copy for safety
			DateTime anInitialTime = new DateTime(inTimeImagerInfo.InitialTime.Ticks);

			// The initial time is converted to seconds counted from DateTime tick zero. For
			// example, 2 s after tick zero at 1000 Hz gives sample 2000.
			double time = inTimeImagerInfo.InitialTime.Ticks / (double) TimeSpan.TicksPerSecond;

			mInt = Utilities.RoundL(time * inTimeImagerInfo.SampleRate);
		}

		/// <summary>
		/// Used when SampleTime needs to be expressed as an offset from the origin of the episode.
		/// </summary>
		/// <param name="inTimeImagerInfo"></param>
		/// <param name="inSeconds"></param>
		public SampleTime(TimeImagerInfo inTimeImagerInfo, double inSeconds)
		{ 
			DateTime anInitialTime = new DateTime(inTimeImagerInfo.InitialTime.Ticks);

			// The initial time is not used; only the offset counts. For example, 1.5 s at 2000 Hz
			// gives sample 3000.
			mInt = Utilities.RoundL(inSeconds * inTimeImagerInfo.SampleRate);
		}

		/// <summary>
		/// Translates a SampleTime from one sampling-rate to another.
		/// </summary>
		public SampleTime(long inFromSampleNumber, TimeImagerInfo inFromTII, TimeImagerInfo inToTII)
		{
			// For example, sample 500 at 1000 Hz is 0.5 s, which becomes sample 125 at 250 Hz.
			double time = inFromSampleNumber / (double)inFromTII.SampleRate;

			mInt = Utilities.RoundL(time * inToTII.SampleRate);

		}

		#endregion



		#region Common conversion operators



		/// <returns>the int value for inSampleTime.</returns>
		public static explicit operator int (SampleTime inSampleTime )
		{
			// This narrowing conversion is explicit because values outside the int range do not
			// survive it.
			return (int) inSampleTime.mInt;
		}

		/// <returns>the equivalent long value</returns>
		public static implicit operator long(SampleTime inSampleTime)
		{
			return inSampleTime.mInt;
		}
		/// <returns>the equivalent double value.</returns>
		public static implicit operator double(SampleTime inSampleTime)
		{
			// The conversion to double is exact for sample numbers up to 2^53.
			return inSampleTime.mInt;
		}

		#endregion

		#region Math-related operators

		public static SampleTime operator +(SampleTime a, SampleTime b)
		{
			return new SampleTime(a.mInt + b.mInt);
		}

		public static SampleTime operator +(SampleTime a, int b)
		{
			return new SampleTime(a.mInt + b);
		}


		public static SampleTime operator -(SampleTime a, SampleTime b)
		{
			return new SampleTime(a.mInt - b.mInt);
		}

		public static SampleTime operator /(SampleTime a, SampleTime b)
		{
			// Integer division truncates toward zero, so 7 / 2 gives 3. Dividing by Zero throws
			// DivideByZeroException.
			return new SampleTime(a.mInt / b.mInt);
		}

		public static SampleTime operator *(SampleTime a, SampleTime b)
		{
			return new SampleTime(a.mInt * b.mInt);
		}

		public static SampleTime operator *(SampleTime a, double b)
		{
			// The double overloads go through double and round back with RoundL, so 7 / 2.0 passes
			// 3.5 to RoundL.
			return new SampleTime((double)a * b);
		}

		public static SampleTime operator /(SampleTime a, double b)
		{
			return new SampleTime((double)a / b);
		}


		public static SampleTime Max(SampleTime a, SampleTime b)
		{
			return new SampleTime(Math.Max(a.mInt, b.mInt));
		}

		public static SampleTime Min(SampleTime a, SampleTime b)
		{
			return new SampleTime(Math.Min(a.mInt, b.mInt));
		}

		public static SampleTime Abs(SampleTime a)
		{
			if (a < SampleTime.Zero)
			{
				return new SampleTime(-1.0 * a.mInt);
			}

			return a;
		}

		// Operators
		public static bool operator < (SampleTime a, SampleTime b)
		{
			return (a.mInt < b.mInt);
		}

		public static bool operator >(SampleTime a, SampleTime b)
		{
			return (a.mInt > b.mInt);
		}

		public static bool operator == (SampleTime a, SampleTime b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Return true if the fields match:
			return a.mInt == b.mInt;
		}
		  
		public static bool operator != (SampleTime a, SampleTime b)
		{
			return !(a.mInt == b.mInt);
		}
		public static bool operator >= (SampleTime a, SampleTime b)
		{
			return (a.mInt >= b.mInt);
		}

		public static bool operator <=(SampleTime a, SampleTime b)
		{ 
			return (a.mInt <= b.mInt);
		}

		public static SampleTime One = new SampleTime(1);
		public static SampleTime MinusOne = new SampleTime(-1);
		public static SampleTime Zero = new SampleTime(0);


		// IComparable implementation
		public int CompareTo(SampleTime inOtherObj)
		{
			// Ordering is by sample number alone, matching the comparison operators, so sorted
			// SampleTimes run chronologically.
			if (this > inOtherObj)
			{
				return 1;
			}
			else if (this == inOtherObj)
			{
				return 0;
			}
			else
			{
				return -1;
			}
		}

		#endregion

		#region ##### Time Translation #####
		/// <param name="inTII">The TimeImagerInfo object which represents to coordinate system
		/// from which the current time object was taken.</param>
		public double ToSeconds(TimeImagerInfo inTII)
		{
			// Only the rate is used. For example, 3000 at 2000 Hz gives 1.5 s.
			return (mInt /  inTII.SampleRate);
		}

		public double ToMilliseconds(TimeImagerInfo inTII)
		{
			return ToSeconds(inTII) * 1000;
		}


		public DateTime ToDateTime(TimeImagerInfo inTII)
		{
			// Make permanent copy in case the of direct modification below.	
			DateTime dt = new DateTime(inTII.InitialTime.Ticks);
			
			// The offset goes to 100 ns ticks, and the cast truncates it. For example, 1500
			// samples at 1000 Hz is 1.5 s, which is 15,000,000 ticks.
			long diffInTicks = (long)((mInt / inTII.SampleRate) * TimeSpan.TicksPerSecond);

			dt = new DateTime(dt.Ticks + diffInTicks);
			return dt;
		}
		#endregion


		/// <summary>
		/// This method returns the SampleNumber portion of a SampleTime. It is most
		/// commonly used to represent a trial duration or other time duration.
		/// </summary>
		/// <returns>The string form of the SampleTime.</returns>
		public override string ToString()
		{
			return mInt.ToString();
		}

		public string ToString(TimeImagerInfo inTii)
		{
			DateTime dt = ToDateTime(inTii);

			DateTimeFormatInfo dtfi;
			dtfi = new DateTimeFormatInfo();

			// A new DateTimeFormatInfo uses invariant culture settings, so the pattern is
			// "HH:mm:ss" whatever the user's locale.
			string format = dtfi.LongTimePattern;


			return dt.ToString(format, dtfi);
		}


		public static string FormatTimeString(SampleTime inTime, TimeImagerInfo inTii, SampleTimeDisplayFormat inFormat)
		{
			string returnString = "?";

			switch (inFormat)
			{
				case SampleTimeDisplayFormat.TimeOfDay:
					returnString = inTime.ToString(inTii);
					break;
				case SampleTimeDisplayFormat.Seconds:
					// For example, 1.5 gives "1.5s", 2 gives "2.0s" and 1.234 gives "1.23s".
					returnString = inTime.ToSeconds(inTii).ToString("####0.0#s");
					break;
				case SampleTimeDisplayFormat.SecondsShort:
					// Rounds to whole seconds. For example, 12.7 gives "13 s".
					returnString = inTime.ToSeconds(inTii).ToString("####0 s");
					break;

				case SampleTimeDisplayFormat.Milliseconds:
					// determine level of precision required;
					double sampleRate = inTii.SampleRate;

					// Decimals increase with rate so that one sample step stays visible. Below 10
					// kHz a sample is at least 0.1 ms, so one decimal is enough. "###00" pads to
					// two integer digits, so 5.25 ms shows as "05.25ms".
					if (sampleRate < 10000)
					{
						returnString = inTime.ToMilliseconds(inTii).ToString("###00.0ms");
					}
					else if (sampleRate < 100000)
					{
						returnString = inTime.ToMilliseconds(inTii).ToString("###00.00ms");
					}
					else if (sampleRate < 1000000)
					{
						returnString = inTime.ToMilliseconds(inTii).ToString("###00.000ms");
					}
					else
					{
						returnString = inTime.ToMilliseconds(inTii).ToString("###00.0000ms");
					}


					break;

				case SampleTimeDisplayFormat.Minutes:
					// Time is counted from tick zero rather than the initial time, so this shows
					// elapsed time. For example, 90 s shows as "00:01:30". Only the time of day is
					// printed, so it wraps after 24 hours.
					returnString = inTime.ToString(new TimeImagerInfo(inTii.SampleRate, new DateTime(0)));
					break;

				default:
					// SampleNumber lands here and prints the raw sample number.
					returnString = inTime.ToString();
					break;
			}

			return returnString;
		}

		public static SampleTime Parse(string inString)
		{
			// Int64.Parse uses the current culture. It throws FormatException on text that is not
			// a number and OverflowException outside the long range.
			return new SampleTime(System.Int64.Parse(inString));
		}
		 

		/// <summary>
		/// Not yet implemented
		/// </summary>
		public static SampleTime Parse(string inString, TimeImagerInfo inTII, SampleTimeDisplayFormat inFormat)
		{
			throw new Exception("Not tested yet");
		}
	}
}

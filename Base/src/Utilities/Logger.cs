/*
 * Writes debug trace output through System.Diagnostics.Trace, filtered by a LoggerSwitch whose
 * integer setting acts as a bit mask of LoggerLevel values. Calls to the methods marked
 * Conditional("DEBUG") are dropped from callers built without DEBUG, while LoggingEnabledFor and
 * UseBuffering stay in every build. When UseBuffering is set, Trace and TraceLine store their text
 * in a list instead of writing it, and DumpBuffer later writes and clears that list.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Threading;
 
namespace Utilities
{
	/// <summary>
	/// Summary description for Logger.
	/// </summary>
	public class Logger
	{
		private bool mUseBuffering;
		LoggerSwitch loggerSwitch;

		List<string> mStringBuffer;


		public Logger(string switchName)
		{
			mStringBuffer = new List<string>();
			loggerSwitch = new LoggerSwitch(switchName, "");

		}

 

		///////////////////////////////////////
		#region ##### Tracing methods #####
		///////////////////////////////////////

 
		/// <summary>
		/// Add a trace of the method that was entered
		/// </summary>
		[Conditional("DEBUG")]
		public void Enter(string strMethod)
		{
			// Bit 1 of the switch setting turns on enter/exit tracing; Enter indents after writing
			// and Exit unindents before writing, so the lines for nested calls sit deeper than
			// their callers.
			if (loggerSwitch.EnterExit && !UseBuffering)
			{
				System.Diagnostics.Trace.WriteLine("Entering : " + strMethod);
				System.Diagnostics.Trace.Indent();

			} 
		}

		/// <summary>
		/// Add a trace of the method that was Exited
		/// </summary>
		[Conditional("DEBUG")]
		public void Exit(string strMethod)
		{
			if (loggerSwitch.EnterExit && !UseBuffering)
			{ 
				System.Diagnostics.Trace.Unindent();
				System.Diagnostics.Trace.WriteLine("Exiting : " + strMethod);
			}	
		}



		[Conditional("DEBUG")]
		public void Trace(LoggerLevel level, string inTraceString)
		{
			// Add datestamp & thread id to message
			Thread currThread = Thread.CurrentThread;
			// Prefixes the thread id and minutes:seconds:hundredths, e.g. "7: 04:09:37: text".
			string outputString = currThread.ManagedThreadId.ToString() + ": " +
								  DateTime.Now.ToString("mm:ss:ff") + ": " +
								  inTraceString;

			if (!UseBuffering)
			{
				// Uses Write, not WriteLine, so consecutive Trace calls run together unless the
				// text holds its own line break.
				System.Diagnostics.Trace.WriteIf(loggerSwitch.Enabled(level), outputString);
			}
			else if (loggerSwitch.Enabled(level))
			{
				BufferOneLine(outputString);
			}
		}

	
		[Conditional("DEBUG")]
		public void TraceLine(LoggerLevel level, string inTraceString, params string[] list)
		{
			StringBuilder outputString = new StringBuilder(Thread.CurrentThread.ManagedThreadId.ToString());
			outputString.Append(": ");
			outputString.Append(DateTime.Now.ToString("mm:ss:ff"));
			outputString.Append(": ");
			outputString.Append(inTraceString);
	 
			
			if (!UseBuffering)
			{
				if (list.Length > 0)
				{
					// String.Format runs over the whole prefixed text, so "count {0}" with list
					// {"3"} becomes "7: 04:09:37: count 3"; with no list arguments the text is
					// written as is and literal braces are left alone.
					System.Diagnostics.Trace.WriteLineIf(loggerSwitch.Enabled(level), String.Format(outputString.ToString(), list));
				}
				else
				{
					System.Diagnostics.Trace.WriteLineIf(loggerSwitch.Enabled(level), outputString.ToString());
				}
			}
			else if (loggerSwitch.Enabled(level))
			{
				BufferOneLine(list.Length > 0 ? String.Format(outputString.ToString(), list) : outputString.ToString());
			}
			outputString = null;
		}

	 
		[Conditional("DEBUG")]
		public void Assert(bool condition)
		{
			// The condition is checked only when the Assert bit is set in the switch.
			if (loggerSwitch.Enabled(LoggerLevel.Assert))
			{
				System.Diagnostics.Trace.Assert(condition);
			}
		}

		[Conditional("DEBUG")]
		public void Flush()
		{
			System.Diagnostics.Trace.Flush();
		}
		 
		// Just to support legacy call to this method (without Conditional compilation).
		public bool LoggingEnabledFor(LoggerLevel level)
		{
			return loggerSwitch.Enabled(level);
		}

		[Conditional("DEBUG")]
		public void Indent(LoggerLevel level)
		{
			if (loggerSwitch.Enabled(level))
			{
				System.Diagnostics.Trace.Indent();
			}
		}
		 

		[Conditional("DEBUG")]
		public void Unindent(LoggerLevel level)
		{
			if (loggerSwitch.Enabled(level))
			{
				System.Diagnostics.Trace.Unindent();
			}
		}




		[Conditional("DEBUG")]
		public void DumpBuffer()
		{
			foreach (string line in mStringBuffer)
			{
				System.Diagnostics.Trace.WriteLine(line);
			}
			// Clearing after writing means each buffered line is dumped once.
			mStringBuffer.Clear();
		}

		/// <summary>
		/// Stores the specified trace to a string
		/// </summary>
		[Conditional("DEBUG")]
		private void BufferOneLine(string inOneLine)
		{
			if (UseBuffering)
			{
				mStringBuffer.Add(inOneLine);
			}
		}

		#endregion

		 
		/// <summary>
		/// Turning buffering off does not write the stored lines; they stay in the list until
		/// DumpBuffer runs.
		/// </summary>
		public bool UseBuffering
		{
			get { return mUseBuffering; }
			set 
			{ 
				mUseBuffering = value;
			}
		}
    }


	 
	
		/// <summary>
		/// Modified version of Switch.
		/// </summary>
		internal class LoggerSwitch : Switch
		{
		    public LoggerSwitch(string displayName, string description) :
		        base(displayName, description)
		    {
		    }

			internal LoggerLevel Level
			{
				get
				{
					// Enum.Parse receives the setting as a decimal string and returns that numeric
					// value.
					return (LoggerLevel)Enum.Parse(typeof(LoggerLevel), SwitchSetting.ToString());
				}
				set
				{
					SwitchSetting = (int)value;
				}
			}

			public bool Enabled(LoggerLevel level)
			{
				// A level counts as enabled if it shares any bit with the setting: with setting 6,
				// a level of value 4 gives 6 & 4 = 4, which is enabled, and value 1 gives 0, which
				// is not.
				return ((SwitchSetting & (int)level) > 0) && (!None);
			}
	 

			public bool EnterExit
			{
				get { return ((SwitchSetting & 1) > 0) && (!None);	}
			}

			public bool None
			{
				get { return (SwitchSetting == 0); }
			}
		}

 
	 
}

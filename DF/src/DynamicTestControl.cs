/*
 * SetDefinition holds the settings for one set of repetitions: its name and description, how many
 * reps there are and how long they and the pauses around them last, the messages shown, two sound
 * file paths and three display and beep flags. Every field starts with a default value, so a new
 * instance can be used without further setup. SetDefinitionList is a serializable list of these
 * definitions and adds Swap for reordering them in place.
 */
using System;
using System.Collections.Generic;

namespace DF
{
	[Serializable]
	public class SetDefinition
	{
		private string mName = "";
		private string mDescription = "";

		/// <summary>
		/// With these defaults a set has two reps of 10 seconds each.
		/// </summary>
		private int mNumReps = 2;
		private int mRepDurationSec = 10;

		private int mTimeBeforeFirstRep = 10;
		private int mTimeBetweenReps = 5;

		private string mRepMessage = "Do as instructed";
        private string mRepStartMessage = "Get ready to move";

		private string mStartSoundFilepath = "";
		private string mStopSoundFilepath = "";

		private bool mSubjectOnSecondMonitor = true;

		private bool mShowClock = true;

		private bool mBeepRepStart = true;

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public string Description
		{
			get { return mDescription; }
			set { mDescription = value; }
		}

		public int NumReps
		{
			get { return mNumReps; }
			set { mNumReps = value; }
		}

		public int RepDurationSec
		{
			get { return mRepDurationSec; }
			set { mRepDurationSec = value; }
		}

		/// <summary>
		/// This flag has no initializer, so it starts false.
		/// </summary>
		private bool mAutoRepTrigger;
		public bool AutoRepTrigger
		{
			get { return mAutoRepTrigger; }
			set { mAutoRepTrigger = value; }
		}

		public int TimeBeforeFirstRep
		{
			get { return mTimeBeforeFirstRep; }
			set { mTimeBeforeFirstRep = value; }
		}

		public int TimeBetweenReps
		{
			get { return mTimeBetweenReps; }
			set { mTimeBetweenReps = value; }
		}

		public string RepMessage
		{
			get { return mRepMessage; }
			set { mRepMessage = value; }
		}

		public string RepStartMessage
		{
			get { return mRepStartMessage; }
			set { mRepStartMessage = value; }
		}

		public string StartSoundFilepath
		{
			get { return mStartSoundFilepath; }
			set { mStartSoundFilepath = value; }
		}

		/// <summary>
		/// RepSoundFilepath reads and writes mStopSoundFilepath, the field declared next to
		/// mStartSoundFilepath.
		/// </summary>
		public string RepSoundFilepath
		{
			get { return mStopSoundFilepath; }
			set { mStopSoundFilepath = value; }
		}

		public bool SubjectOnSecondMonitor
		{
			get { return mSubjectOnSecondMonitor; }
			set { mSubjectOnSecondMonitor = value; }
		}

		public bool ShowClock
		{
			get { return mShowClock; }
			set { mShowClock = value; }
		}

		public bool BeepRepStart
		{
			get { return mBeepRepStart; }
			set { mBeepRepStart = value; }
		}
	}

	/// <summary>
	/// List of set definitions.
	/// </summary>
	[Serializable]
	public class SetDefinitionList : List<SetDefinition>
	{
		/// <summary>
		/// Both indices must be valid positions in the list, or the List indexer throws
		/// ArgumentOutOfRangeException; when a equals b the list is left unchanged.
		/// </summary>
		public void Swap(int a, int b)
		{
			SetDefinition p = this[a];
			this[a] = this[b];
			this[b] = p;
		}
	}
}

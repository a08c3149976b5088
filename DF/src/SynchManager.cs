/*
 * Keeps a list of listeners for each kind of synchronized view property and passes a change
 * announced by one listener to every listener registered for that property. A single shared
 * instance is reached through Get. ClearAllSynchers must run first to create one list per
 * property; until then every other method returns without doing anything. While an announcement is
 * running, SynchOwner and CurrentSynchOperation record who announced and what changed, and any
 * nested announcement is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Utilities;




namespace DF
{
	public class SynchManager
	{
        public delegate void SynchPropertyChangedEventHandler(object sender, MarkerChangedEventArgs e);
        private ISynchPropertyChangedListener mSynchOwner = null;

        #region singleton pattern support
        /// <summary>
        /// The empty static constructor keeps the type from being marked beforefieldinit, so the
        /// shared instance is built on the first call to Get.
        /// </summary>
        private class Nested
        {
            static Nested() { }
            internal static readonly SynchManager instance = new SynchManager();
        }
        public static SynchManager Get()
        {
            return Nested.instance;
        }
        #endregion

		/// <summary>
		/// eSPLast means no announcement is in progress, and it is the value restored after each
		/// one.
		/// </summary>
		private ESynchProperty mCurrentSynchOperation = ESynchProperty.eSPLast;
		public SynchManager()
		{
		}

		public bool InSyncOperation
		{
			get { return mSynchOwner != null; }
		}
		public ESynchProperty CurrentSynchOperation
		{
			get { return mCurrentSynchOperation; }
			set { mCurrentSynchOperation = value; }
		}
		public ISynchPropertyChangedListener SynchOwner
		{
			get { return mSynchOwner; }
		}

		public enum ESynchProperty
		{
			eSPTimeAxisPosition,	// X Axis 
			eSPTimeAxisZoom,		// X Axis

			eSPPOCVerticalScroll,	// Program Output Channel scroll

			eSPLRMarkers,			// left and right markers
			eSPYAxisPosition,		// Y Axis
			eSPYaxisZoom,			// Y Axis
			eSPYMarkers,			// Y Up/Down Markers
			eSPCTIMarker,			// Current Time Indicator

			eSPLast
		};

		/// <summary>
		/// Index i holds the listeners for property (ESynchProperty)i; the list stays empty until
		/// ClearAllSynchers fills it.
		/// </summary>
		private List<ObjectList> mSynchers = new List<ObjectList>(10);

		public void ClearAllSynchers()
		{
			mSynchers.Clear();
			// eSPLast equals the number of real properties, so eight lists are made, at indices 0
			// to 7.
			for(int i = 0; i < (int)ESynchProperty.eSPLast; ++i)
				mSynchers.Add(new ObjectList());
		}

		public void SynchToProperty(ISynchPropertyChangedListener inNewSyncher, ESynchProperty inSynchProperty)
		{
			if(mSynchers.Count == 0)
				return;

			// inSynchProperty must be a real property, because eSPLast has no list of its own;
			// adding the same listener twice is ignored.
			ObjectList theSynchers = mSynchers[(int)inSynchProperty];
			if(!theSynchers.Contains(inNewSyncher))
				theSynchers.Add(inNewSyncher);
		}

		public void UnsynchFromProperty(ISynchPropertyChangedListener inSyncher, ESynchProperty inSynchProperty)
		{
			if(mSynchers.Count == 0)
				return;

			ObjectList theSynchers = mSynchers[(int)inSynchProperty];
			if(theSynchers.Contains(inSyncher))
				theSynchers.Remove(inSyncher);
		}

		public bool IsSunkToProperty(ISynchPropertyChangedListener inSyncher, ESynchProperty inSynchProperty)
		{
			if(mSynchers.Count == 0)
				return false;

			return mSynchers[(int)inSynchProperty].Contains(inSyncher);
		}

		public void AnnounceSynchPropertyChanged(ISynchPropertyChangedListener inSyncher, ESynchProperty inSynchProperty, EventArgs inArgs)
		{
			if(mSynchers.Count == 0)
				return;

			ObjectList theSynchers = mSynchers[(int)inSynchProperty];

			// Only a registered listener may announce, and the announcer is in the list itself, so
			// it also gets the callback.
			if(!theSynchers.Contains(inSyncher))
				return;

			if(mSynchOwner != null)
				return; // prevent infinite cascade loop

			// While these are set, InSyncOperation is true, so a listener that announces from
			// inside its callback returns at the check above; both are reset after the loop.
			mSynchOwner				= inSyncher;
			mCurrentSynchOperation	= inSynchProperty;

			for(int i = 0; i < theSynchers.Count; ++i)
			{	// old style, non-event handler-based announcements to registered interested parties
				ISynchPropertyChangedListener listener = theSynchers[i] as ISynchPropertyChangedListener;
				listener.SynchPropertyChangedCB(inSyncher, inSynchProperty, inArgs);
			}

			mSynchOwner				= null;
			mCurrentSynchOperation	= ESynchProperty.eSPLast;
		}
	}

}

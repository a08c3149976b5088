/*
 * Connects one consumer to a ChannelDataSource and relays data-ready notifications to whoever
 * subscribes to CDSDataReady. Attach looks up a source in the input block's list by name, or has
 * the block make one, then adds this user to the source's DataUsers and raises its reference
 * count; Detach undoes both. GetValueAt and LoadData forward to the attached source, so Attach
 * must come first. The RaiseDataReady overloads build a DataReadyEventArgs and fire CDSDataReady
 * on a thread-pool thread through a delegate's BeginInvoke, while the RaiseDataReadySync overloads
 * fire it on the calling thread.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace DF.SignalCache
{
	public class DataUser
	{
		int mInstanceNumber;

		/// <summary>
		/// Constructor.
		/// </summary>
		public DataUser()
		{
			mChannelDataSource = null;
			// The counter is static and pre-incremented, so the first instance gets 1 and ToString
			// returns "DataUser1", the second "DataUser2", and so on.
			mInstanceNumber = ++mInstanceCount;
		}

		static int mInstanceCount = 0;

		ChannelDataSource mChannelDataSource;

		/// <summary>
		/// The data source this user is using.
		/// </summary>
		public ChannelDataSource ChannelDataSource
		{
			get { return mChannelDataSource; }
		}

		/// <summary>
		/// Description of this instance.
		/// </summary>
		/// <returns>A string identifying this instance.</returns>
		public override string ToString()
		{
			return "DataUser" + mInstanceNumber;
		}

		private static Logger logger = new Logger("DataUser");

		/// <summary>
		/// Attach to a data user to a data source. Could use an existing source.
		/// </summary>
		/// <param name="inChannel">the channel the user wants data for.</param>
		/// <param name="inInputBlock">the input block of that channel.</param>
		public void Attach(ChannelBase inChannel, DFBlockBase inInputBlock)
		{
            // Attaching again to the source the channel already uses returns here, so the source
            // is not added to or counted twice.
            if (mChannelDataSource != null && mChannelDataSource == inChannel.ChannelDataSource)
            {
                return;
            }
            System.Collections.IEnumerator lEnumerator;
            lEnumerator = inInputBlock.InternalCDSList.GetEnumerator();

			// Sources are matched by exact name, so a channel named "Speed" only matches a source
			// named "Speed (data source)".
			String lName = inChannel.Name + " (data source)";
			mChannelDataSource = null;
			// Each non-matching candidate is reset to null, so the field stays null after the loop
			// unless a name matched.
			while (lEnumerator.MoveNext())
			{
				mChannelDataSource = (ChannelDataSource)lEnumerator.Current;
				if (mChannelDataSource.Name.Equals(lName)) break;
				mChannelDataSource = null;
			}
			if (mChannelDataSource == null)
			{
				// There are no compatible data sources, make one
				inInputBlock.MakeOneCDS(inChannel);
				// After MakeOneCDS the new source is read back from the channel, so the block is
				// expected to have set inChannel.ChannelDataSource.
				mChannelDataSource = inChannel.ChannelDataSource;
			}
			else
			{
				// An existing source is shared: the channel is pointed at it directly and its
				// SourceChannel link is cleared.
				inChannel.LocalChannelDataSource = mChannelDataSource;
				inChannel.SourceChannel = null;
			}
			// Both branches reach this point, so every successful attach registers this user with
			// the chosen source.
			mChannelDataSource.DataUsers.Add(this);

			// The reference count tracks attached users; Detach lowers the count and drops this
			// user's link to the source.
			++mChannelDataSource.ReferenceCount;
		}

		/// <summary>
		/// Detach this user from a data source.
		/// </summary>
		public void Detach()
		{
            // Detaching an unattached user does nothing, so calling Detach twice is harmless.
            if (mChannelDataSource == null) return;
            mChannelDataSource.DataUsers.Remove(this);
			--mChannelDataSource.ReferenceCount;
			mChannelDataSource = null;
		}

		#region Access functions
		/// <summary>
		/// Find the closest sample to a supplied location.
		/// </summary>
		/// <param name="location">Supplied location (x-axis value).</param>
		/// <returns>the y-axis value at that location.</returns>
		public float GetValueAt(SampleTime location)
		{
			// Dereferences the attached source, so calling this or LoadData before Attach or after
			// Detach throws a NullReferenceException.
			return mChannelDataSource.GetValueAt(location);
		}

        public void LoadData(ChannelBase channel, SampleTime inT1, SampleTime inT2, int inZoom)
        {
            mChannelDataSource.LoadData(channel, inT1, inT2, inZoom);
        }

        /// <summary>
        /// mCe holds the cache entry the notification came from; it is null when the span was
        /// raised directly or merged from several entries.
        /// </summary>
        public class DataReadyEventArgs
        {
            public ChannelBase mChannel;
            public int mZoomLevel;
            public SampleTime mT1;
            public SampleTime mT2;
            public CacheEntry mCe;
        }

        public delegate void DUDataReadyEventDelegate(Object sender, DataReadyEventArgs e);

        public event DUDataReadyEventDelegate CDSDataReady;

        /// <summary>
        /// Unlike RaiseDataReadySync, this returns before handlers run, since OnDataReady
        /// dispatches them asynchronously.
        /// </summary>
        public void RaiseDataReady(ChannelBase inChannel, SampleTime inT1, SampleTime inT2, int inZoomLevel)
        {
            DataReadyEventArgs lEventArgs;
            lEventArgs = new DataReadyEventArgs();
            lEventArgs.mChannel = inChannel;
            lEventArgs.mT1 = inT1;
            lEventArgs.mT2 = inT2;
            lEventArgs.mZoomLevel = inZoomLevel;
            lEventArgs.mCe = null;

            OnDataReady(this, lEventArgs);
        }

        public void RaiseDataReadySync(ChannelBase inChannel, SampleTime inT1, SampleTime inT2, int inZoomLevel)
        {
            DataReadyEventArgs lEventArgs;
            lEventArgs = new DataReadyEventArgs();
            lEventArgs.mChannel = inChannel;
            lEventArgs.mT1 = inT1;
            lEventArgs.mT2 = inT2;
            lEventArgs.mZoomLevel = inZoomLevel;
            lEventArgs.mCe = null;

            // The null check skips raising when no handler is subscribed.
            if (CDSDataReady != null)
                CDSDataReady(this, lEventArgs);
        }

        public void RaiseDataReady(CacheEntry ce)
        {
            DataReadyEventArgs lEventArgs;
            lEventArgs = new DataReadyEventArgs();
            lEventArgs.mChannel = ce.Channel;
            lEventArgs.mT1 = ce.T1;
            lEventArgs.mT2 = ce.T2;
            lEventArgs.mZoomLevel = ce.Zoom;
            lEventArgs.mCe = ce;

            OnDataReady(this, lEventArgs);
        }

        public void RaiseDataReadySync(CacheEntry ce)
        {
            DataReadyEventArgs lEventArgs;
            lEventArgs = new DataReadyEventArgs();
            lEventArgs.mChannel = ce.Channel;
            lEventArgs.mT1 = ce.T1;
            lEventArgs.mT2 = ce.T2;
            lEventArgs.mZoomLevel = ce.Zoom;
            lEventArgs.mCe = ce;

            if (CDSDataReady != null)
                CDSDataReady(this, lEventArgs);
        }

        /// <summary>
        /// An empty list raises nothing and a single entry is raised as-is with its entry attached.
        /// </summary>
        public void RaiseDataReadySync(List<CacheEntry> ceList)
        {
            if (ceList.Count == 0)
                return;

            if (ceList.Count == 1)
            {
                DataReadyEventArgs lEventArgs;
                lEventArgs = new DataReadyEventArgs();
                lEventArgs.mChannel = ceList[0].Channel;
                lEventArgs.mT1 = ceList[0].T1;
                lEventArgs.mT2 = ceList[0].T2;
                lEventArgs.mZoomLevel = ceList[0].Zoom;
                lEventArgs.mCe = ceList[0];

                if (CDSDataReady != null)
                    CDSDataReady(this, lEventArgs);

                return;
            }

            // Channel and zoom for a merged event come from the first entry; lT1 and lT2 grow to
            // span every entry, e.g. entries [0,10] and [10,20] give [0,20].
            SampleTime lT1 = ceList[0].T1;
            SampleTime lT2 = ceList[0].T2;

            TimeSpanLoaded lTSL = new TimeSpanLoaded();

            lTSL.AddLoadedSpan(ceList[0].T1, ceList[0].T2);

            for (int i = 1; i < ceList.Count; i++)
            {
                lT1 = SampleTime.Min(ceList[i].T1, lT1);
                lT2 = SampleTime.Max(ceList[i].T2, lT2);

                lTSL.AddLoadedSpan(ceList[i].T1, ceList[i].T2);
            }

            // If the spans added to lTSL cover the whole [lT1,lT2] range, one event for that range
            // is raised with mCe null; otherwise, as with [0,10] and [15,20], each entry is raised
            // separately.
            if (lTSL.IsSpanLoaded(lT1, lT2))
            {
                DataReadyEventArgs lEventArgs;
                lEventArgs = new DataReadyEventArgs();
                lEventArgs.mChannel = ceList[0].Channel;
                lEventArgs.mT1 = lT1;
                lEventArgs.mT2 = lT2;
                lEventArgs.mZoomLevel = ceList[0].Zoom;
                lEventArgs.mCe = null;

                if (CDSDataReady != null)
                    CDSDataReady(this, lEventArgs);

                return;
            }

            foreach (CacheEntry ce in ceList)
            {
                DataReadyEventArgs lEventArgs;
                lEventArgs = new DataReadyEventArgs();
                lEventArgs.mChannel = ce.Channel;
                lEventArgs.mT1 = ce.T1;
                lEventArgs.mT2 = ce.T2;
                lEventArgs.mZoomLevel = ce.Zoom;
                lEventArgs.mCe = ce;

                if (CDSDataReady != null)
                    CDSDataReady(this, lEventArgs);
            }
        }

        public bool HasListeners()
        {
            return (CDSDataReady != null);
        }

        /// <summary>
        /// Delegate.Equals matches entries with the same target object and method, so a new
        /// delegate wrapping the same handler counts as registered.
        /// </summary>
        public bool IsRegistered(DUDataReadyEventDelegate inDel)
        {
            if (CDSDataReady == null)
                return false;

            foreach (Delegate lDel in CDSDataReady.GetInvocationList())
            {
                if (lDel.Equals(inDel))
                    return true;
            }

            return false;
        }

        public void OnDataReady(Object sender, DataReadyEventArgs inArgs)
        {
            DoUserDataReady(sender, inArgs);
        }

        public void DoUserDataReady(Object sender, DataReadyEventArgs DataReadyArgs)
        {
            // UserDataReadyComplete is passed as the callback so every BeginInvoke is paired with
            // its EndInvoke.
            BeginUserDataReady(sender, DataReadyArgs, UserDataReadyComplete, null);
        }

        #region UserDataReady

        internal delegate void UserDataReadyDelegate(Object sender, DataReadyEventArgs eventArgs);

        internal void UserDataReadyComplete(IAsyncResult ar)
        {
            EndUserDataReady(ar);
        }

        internal void UserDataReady(Object sender, DataReadyEventArgs eventArgs)
        {
            // The subscriber check is made on the worker thread when it runs, not when the raise
            // was requested.
            if (CDSDataReady != null)
            {
               CDSDataReady(sender, eventArgs);
            }
        }

        internal IAsyncResult BeginUserDataReady(Object sender, DataReadyEventArgs eventArgs, AsyncCallback callback, object asyncState)
        {
            UserDataReadyDelegate del = new UserDataReadyDelegate(UserDataReady);
            // Delegate.BeginInvoke queues UserDataReady on the thread pool; it is available on
            // .NET Framework but throws PlatformNotSupportedException on .NET Core.
            return del.BeginInvoke(sender, eventArgs, callback, asyncState);
        }

        internal void EndUserDataReady(IAsyncResult ar)
        {
            // The IAsyncResult from BeginInvoke is an AsyncResult, whose AsyncDelegate recovers
            // the delegate needed to call EndInvoke; EndInvoke rethrows any exception a handler
            // threw, here on the callback's thread.
            System.Runtime.Remoting.Messaging.AsyncResult localResult = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
            UserDataReadyDelegate del = (UserDataReadyDelegate)localResult.AsyncDelegate;
            del.EndInvoke(ar);
        }

        #endregion
    }

    #endregion
}

namespace CaldaVel
{
	using ZenveRen;
	using ZenveRen.Sessions;

	/// <summary>
	/// The program's single SDK server connection and calibration sessions.
	/// </summary>
	public static class Instances
	{
		/// <summary>
		/// The connection to the SDK server at the ServerUrl setting (127.0.0.1 unless configured).
		/// Get connects again whenever the connection is not up, so the callers' Connected checks
		/// pick up a server started later.
		/// </summary>
		public static class SdkInstance
		{
			private static SdkDataCollection sInstance;

			public static SdkDataCollection Get()
			{
				if (sInstance == null)
					sInstance = new SdkDataCollection { ServerUrl = Properties.Settings.Default.ServerUrl };

				if (!sInstance.Connected)
					sInstance.Connect();

				return sInstance;
			}
		}

		/// <summary>
		/// The sessions of the wizard, keyed by their class names. Each learns the motion units of
		/// the connected server when first asked for.
		/// </summary>
		public static class SessionInstance
		{
			private static SessionManager sInstance;

			public static SessionManager Get()
			{
				if (sInstance == null)
				{
					sInstance = new SessionManager();
					sInstance.TaskList.Add("MagCalSession", new MagCalSession());
					sInstance.TaskList.Add("AccCalSession", new AccCalSession());
					sInstance.TaskList.Add("OfSession", new OfSession());

					SdkDataCollection sdk = SdkInstance.Get();
					if (sdk.Connected)
					{
						foreach (SessionBase session in sInstance.TaskList.Values)
							session.UpdateSessionSensors(sdk);
					}
				}

				return sInstance;
			}
		}
	}
}

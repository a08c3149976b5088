namespace Base
{
	/// <summary>
	/// This class is a wrapper class around database operations on
	/// the collection of pipeline configuration.
	/// </summary>
	public class DBPipelineConfigurationCollection : DBCollectionBase<DBPipelineConfiguration>
	{
		#region Constructors

		/// <summary>
		/// Standard constructor
		/// </summary>
		public DBPipelineConfigurationCollection()
			:
			base("EWPipelineConfiguration")
		{
		}

		#endregion Constructors
	}
}

namespace Base
{
	/// <summary>
	/// This class is a wrapper class around database operations on
	/// the collection of calibration data.
	/// </summary>
	public class DBCalibrationCollection : DBCollectionBase<DBCalibrationItem>
	{
		#region Constructors

		/// <summary>
		/// Standard constructor
		/// </summary>
		public DBCalibrationCollection()
			:
			base("EWCalibration")
		{
		}

		#endregion Constructors
	}
}

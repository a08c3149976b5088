/*
 * Calibration status as int values 0 to 3, with Unknown as the zero default.
 */
namespace DF
{
	public enum ECalibrationStatus : int
	{
		Unknown,
		NotCalibrated,
		Calibrated,
		Error
	}
}

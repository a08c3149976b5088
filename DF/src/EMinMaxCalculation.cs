/*
 * Sources of a min/max value, 0 to 6, with eByDefault as the zero default.
 */
namespace DF
{
	public enum EMinMaxCalculation : int
	{
		eByDefault,
		eFromHardware,
		eSetByUser,
		eSetByTest,
		eSetByFilter,
		eFileHeader,
		eBySubsampler
	}
}

/*
 * Event kinds as int values 0 to 11, with eUnknown as the zero default.
 */
namespace DF
{
	public enum EEventType : int
	{
		eUnknown,
		eGTRV1,
		eLEQV1,
		eGTV1_LTV2,
		eLTV1_GTV2,
		eEQV1,
		eSineAtV1,
		eSaturation,
		ePosSlope,
		eNegSlope,
		eExternalMarker,
		eOther
	}
}

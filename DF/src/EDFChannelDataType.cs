/*
 * Channel data types start at 1; eLast is pinned to 9, one past eString at 8.
 */
namespace DF
{
	public enum EDFChannelDataType : int
	{
		eTimeSeries = 1,
		eVideo,
		eAudio,
		eAudioVideo,
		eFrequencySpectra,
		eStatus,
		eNumeric,
		eString,
		eLast = 9
	}
}

/*
 * Input subsystem kinds 0 to 7; eHardwareAin is zero and therefore the default.
 */
namespace DF
{
	public enum EInputSubsystemType : int
	{
		eHardwareAin,
		eConditionedHardwareAin,
		eSynthesizedData,
		eHardwareDin,
		eAudioIn,
		eVideoIn,
		eAudioVideoIn,
		eTCP_IP
	}
}

/*
 * Flow types start at 1, so a default zero value matches no named member.
 */
namespace DF
{
	public enum EChannelFlowType : int
	{
		eContinuous = 1,
		eSetHoldPeriodic,
		eSetHoldNonPeriodic
	}
}

/*
 * Enumerates channel kinds as implicit ordinals, CalculatedTimeChannel 0 through EMG 3.
 */
namespace DF.HPFInterface
{
	public enum HpfChannelType : int
	{
		CalculatedTimeChannel,
		randomDataChannel,
		monotonicDataChannel,
		EMG
	}
}

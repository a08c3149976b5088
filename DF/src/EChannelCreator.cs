/*
 * Records what created a channel; eUnknown is zero, so default values read as unknown.
 */
namespace DF
{
	public enum EChannelCreator : int
	{
		eUnknown,
		eSourceChan,
		eDataset,
		eFilterSource,
		eOutput,
		ePassThrough,
		eAutoConfig,
		eCDPConfig,
		eManualAdd,
		ECC_StorageManagerWrapper
	}
}

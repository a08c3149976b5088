
/*
 * Gives each TPM channel data source a default name and its own logger.
 */
namespace DF
{
    public class TpmCDS : InputChannelDataSource
    {
        public TpmCDS(DFBlockBase ownerBlock) : base(ownerBlock)
        {
            Name = "Trigno PM Channel Data Source";
            logger = new Utilities.Logger("TrignoPmCDS");
        }
    }
}

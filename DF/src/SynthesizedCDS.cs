/*
 * An input data source for synthesized channels; building one replaces the logger shared by all
 * input data sources.
 */
using Base;
using Utilities;
using System.Windows.Forms;

namespace DF
{
    public class SynthesizedCDS : InputChannelDataSource
    {
        public SynthesizedCDS(DFBlockBase ownerBlock) : base(ownerBlock)
        {
            Name = "Synthesized input data source";
			InputChannelDataSource.logger = new Logger ("SynthesizedCDS");
        }
       
      
    }
}

/*
 * Panel contract: hand back its gauges, and configure gauges from a strip list.
 */
namespace DF
{
	public interface IGaugesPanel
	{
		GaugeList GetGauges();

		void ConfigureGauges(OMStripList inStrips);
	}
}

/*
 * Waveform kinds 0 to 4, each carrying a Description attribute, bound to the
 * Base.EnumDescriptionOrColor type converter.
 */
using System.ComponentModel;

namespace DF
{
	[TypeConverter(typeof(Base.EnumDescriptionOrColor))]
	public enum ESynthesizedWaveformType : int
	{
		[Description("Sine wave")]
		eSineWave,
		[Description("Triangle Wave")]
		eTriangle,
		[Description("Square Wave")]
		eSquare,
		[Description("Ramp or constant value")]
		eRamp,
		[Description("Composite wave")]
		eComposite
	}
}

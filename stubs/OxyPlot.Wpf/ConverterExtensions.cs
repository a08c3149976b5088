// Compile-only stand-in for OxyPlot.Wpf.ConverterExtensions: the WPF colour to OxyColor conversion.
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public static class ConverterExtensions
    {
        public static OxyColor ToOxyColor(this Color color)
        {
            return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}

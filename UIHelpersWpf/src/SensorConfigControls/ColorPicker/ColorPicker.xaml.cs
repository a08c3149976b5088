using System.Windows;
using System.Windows.Controls;

namespace UIHelpersWpf.SensorConfigControls.ColorPicker
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// The constructor does nothing; the XAML view is never loaded here.
        /// </summary>
        public ColorPicker()
        {
        }
    }
}

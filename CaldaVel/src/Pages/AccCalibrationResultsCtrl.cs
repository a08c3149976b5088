/*
 * A WPF user control whose code only loads its XAML layout and adds no behaviour.
 */
using System.Windows.Controls;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for AccCalibrationResultsCtrl.xaml
    /// </summary>
    public partial class AccCalibrationResultsCtrl : UserControl
    {
        public AccCalibrationResultsCtrl()
        {
            InitializeComponent();
        }
    }
}

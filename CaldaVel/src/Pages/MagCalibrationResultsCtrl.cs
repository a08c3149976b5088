/*
 * Loads the layout, then creates a MagCalResultsViewModel, hands it this control through SetupCtrl
 * and binds it as the DataContext.
 */
using System.Windows.Controls;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for MagCalibrationResultsCtrl.xaml
    /// </summary>
    public partial class MagCalibrationResultsCtrl : UserControl
    {
        public MagCalibrationResultsCtrl()
        {
            InitializeComponent();
            var viewCtrl = new ViewModel.MagCalResultsViewModel();
            viewCtrl.SetupCtrl(this);
            this.DataContext = viewCtrl;
        }
    }
}

using System.Windows.Controls;
using CaldaVel.ViewModel;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for AccCalibrationCtrl.xaml
    /// </summary>
    public partial class AccCalibrationCtrl : UserControl
    {
        public AccCalibrationCtrl()
        {
            InitializeComponent();
            // SetupCtrl comes first: the view model's finish handler dispatches through this
            // control and moves its window on to the collection-complete page.
            var viewCtrl = new AccCalViewModel();
            viewCtrl.SetupCtrl(this);
            this.DataContext = viewCtrl;
        }
    }
}

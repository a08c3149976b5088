using System.Windows.Controls;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for LoadingCtrl.xaml
    /// </summary>
    public partial class LoadingCtrl : UserControl
    {
        public LoadingCtrl()
        {
            // Placeholder page with no code-behind logic.
            InitializeComponent();
        }
    }
}

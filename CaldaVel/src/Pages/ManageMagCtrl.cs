/*
 * A page bound to a ManageMagViewModel, whose OK button returns the hosting MainWindow to a new
 * home page.
 */
using System.Windows;
using System.Windows.Controls;
using CaldaVel.ViewModel;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for ManageMagCtrl.xaml
    /// </summary>
    public partial class ManageMagCtrl
    {
        public ManageMagCtrl()
        {
            InitializeComponent();
            this.DataContext = new ManageMagViewModel();
        }

        private void Ok_click(object sender, RoutedEventArgs e)
        {
            // Each return builds a new HomePageCtrl, so the home page gets a fresh
            // HomePageViewModel.
            var w = Window.GetWindow(this) as MainWindow;
            w.pageTransitionControl.ShowPage(new HomePageCtrl());
        }
    }
}

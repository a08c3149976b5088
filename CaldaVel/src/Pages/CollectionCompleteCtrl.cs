/*
 * A page that binds to a new MagTaskCompleteViewModel, and whose button sends the hosting
 * MainWindow back to a fresh home page.
 */
using System.Windows;
using System.Windows.Controls;
using CaldaVel.ViewModel;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for CollectionCompleteCtrl.xaml
    /// </summary>
    public partial class CollectionCompleteCtrl
    {
        public CollectionCompleteCtrl()
        {
            InitializeComponent();
            this.DataContext = new MagTaskCompleteViewModel();
        }

        private void calibrationCompletePre_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null if this control is not hosted in a MainWindow.
            var w = Window.GetWindow(this) as MainWindow;
            w.pageTransitionControl.ShowPage(new HomePageCtrl());
        }
    }
}

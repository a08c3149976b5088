/*
 * A page that creates an OfInitViewModel, passes it this control through SetupCtrl and binds it as
 * the DataContext. Its button announces minimization through the messenger and then minimizes the
 * hosting MainWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for OfInitCtrl.xaml
    /// </summary>
    public partial class OfInitCtrl : UserControl
    {
        public OfInitCtrl()
        {
            InitializeComponent();
            var viewCtrl = new ViewModel.OfInitViewModel();
            viewCtrl.SetupCtrl(this);
            this.DataContext = viewCtrl;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.MinimizationState{ Minimize = true });
            
            var w = Window.GetWindow(this) as MainWindow;
            // The message is sent before the state changes, so listeners hear of the minimization
            // before the window minimizes.
            w.WindowState = WindowState.Minimized;
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using CaldaVel.ViewModel;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Represents the page that configures the magnetometer.
    /// </summary>
    public partial class MagInstructionsCtrl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MagInstructionsCtrl()
        {
            InitializeComponent();
            this.DataContext = new MagCalInstructionsViewModel();
        }

        /// <summary>
        /// The click event handler for back button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void magConfigurationBack_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this) as MainWindow;
            w.pageTransitionControl.ShowPage(new HomePageCtrl());
        }

        /// <summary>
        /// The click event handler for the 'ok' button. Starts a 
        /// collection when button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void magCollection_Click(object sender, RoutedEventArgs e)
        {
            // Guards against starting a collection after the sensor disconnects on this page.
            if(!Instances.SdkInstance.Get().Connected) GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage("Not connected, please click 'connect' in the menu options."));
            else
            {
                var w = Window.GetWindow(this) as MainWindow;
                // Goes straight to the results page rather than a separate collection page.
                w.pageTransitionControl.ShowPage(new MagCalibrationResultsCtrl());
            }
        }
    }
}

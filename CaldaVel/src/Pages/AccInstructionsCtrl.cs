using System.Windows;
using System.Windows.Controls;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Represents the accelerometer configuration page.
    /// </summary>
    public partial class AccInstructionsCtrl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AccInstructionsCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click event handler for back button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void accConfigurationBack_Click(object sender, RoutedEventArgs e)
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
        private void accCollectionStart_Click(object sender, RoutedEventArgs e)
        {
            // The connection is checked again here because it may have dropped since the home page
            // allowed navigation.
            if (!Instances.SdkInstance.Get().Connected) GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage("Not connected, please click 'connect' in the menu options."));
            else
            {
                var w = Window.GetWindow(this) as MainWindow;
                // Needs a MainWindow host; otherwise w is null and this throws.
                w.pageTransitionControl.ShowPage(new AccCalibrationCtrl());
            }
        }
    }
}

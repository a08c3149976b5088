/*
 * The home page chooses the next page from the selected entry of verticalListBox, but only while
 * the SDK reports a connection. Without a connection it just broadcasts a NotificationMessage
 * through the MVVM Light messenger and stays put. Index 1 opens the accelerometer instructions.
 * Index 2 first asks for a CSV file and stores its path on the session task registered as
 * "OfSession", then opens OfInitCtrl. Index 0 or any other index opens the magnetometer
 * instructions. The chosen page is shown through the window's pageTransitionControl.
 */
using System.Windows;
using System.Windows.Controls;
using CaldaVel.ViewModel;

namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for HomePageCtrl.xaml
    /// </summary>
    public partial class HomePageCtrl
    {
        public HomePageCtrl()
        {
            InitializeComponent();
            this.DataContext = new HomePageViewModel();
        }

        private void DefaultPanelButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!Instances.SdkInstance.Get().Connected) GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage("Not connected, please click 'connect' in the menu options."));
            else
            {
                UserControl target;
                var w = Window.GetWindow(this) as MainWindow;
                var selection = verticalListBox.SelectedIndex;

                // SelectedIndex is -1 when nothing is selected, and that falls to the default
                // case.
                switch (selection)
                {
                    case 0:
                        target = new MagInstructionsCtrl();
                        break;
                    case 1:
                        target = new AccInstructionsCtrl();
                        break;

                    case 2:
                        // The task is fetched before the dialog opens, and it is cast to OfSession
                        // only after a file is chosen.
                        var sess = Instances.SessionInstance.Get().TaskList["OfSession"];
                        using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
                        {
                            openFileDialog.Filter = @"csv file (*.csv)|*.csv";
                            openFileDialog.Title = @"Select a calibration file.";
                            openFileDialog.FilterIndex = 2;
                            openFileDialog.RestoreDirectory = true;
                            // Cancelling the dialog returns without navigating, so the home page
                            // stays shown.
                            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                if (openFileDialog.FileName != null) ((ZenveRen.Sessions.OfSession)sess).Path = openFileDialog.FileName;
                            }
                            else return;
                        }

                        target = new OfInitCtrl();
                        break;

                    default:
                        target = new MagInstructionsCtrl();
                        break;
                }

                w.pageTransitionControl.ShowPage(target);
            }
        }
    }
}

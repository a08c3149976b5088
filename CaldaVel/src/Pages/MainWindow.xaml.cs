/*
 * The main window hosts pageTransitionControl, which the pages use to switch between one another,
 * and it starts on a fresh home page. Menu handlers open the magnetometer management page or send
 * an orientation-filter zero command to the SDK. Minimizing hides the window, announces this
 * through a MinimizationState message and shows a balloon on the tray icon. OnIsVisibleChanged
 * shows the tray icon while the window is hidden. Clicking the icon shows the window again and
 * restores the last state that was not Minimized.
 */
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;


namespace CaldaVel.Pages
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Default constructor for the MainWindow.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            var sPage = new HomePageCtrl();
            pageTransitionControl.ShowPage(sPage);
        }

        /// <summary>
        /// The event that fires on magcal manage.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void magCalManage_Click(object sender, RoutedEventArgs e)
        {
            pageTransitionControl.ShowPage(new ManageMagCtrl());
        }

        private void zeroSensorManage_Click(object sender, RoutedEventArgs e)
        {
            var tt = Instances.SdkInstance.Get().SendCommand("ORIENTATION FILTER ZERO");
        }

        /// <summary>
        /// Holds the last window state other than Minimized, so a tray click brings back a normal
        /// or maximized window as it was.
        /// </summary>
        private System.Windows.WindowState m_storedWindowState;
        void OnStateChanged(object sender, System.EventArgs args)
        {
            if (WindowState == WindowState.Minimized)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.MinimizationState { Minimize = true });
                Hide();
                if (myNotifyIcon != null)
                    myNotifyIcon.ShowBalloonTip("Application minimized to System Tray",
                        "click icon to restore",
                        BalloonIcon.Info);
            }
            else m_storedWindowState = WindowState;
        }
        void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CheckTrayIcon();
        }

        void m_notifyIcon_Click(object sender, System.EventArgs e)
        {
            Show();
            WindowState = m_storedWindowState;
        }

        void CheckTrayIcon()
        {
            // The icon is visible exactly while the window is hidden. When the window becomes
            // visible again, listeners receive Minimize = false.
            ShowTrayIcon(!IsVisible);
        }

        void ShowTrayIcon(bool show)
        {
            if (myNotifyIcon != null && !show) GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.MinimizationState{ Minimize = false });
            myNotifyIcon.Visibility = show ?
                Visibility.Visible : Visibility.Hidden;
        }
    }
}

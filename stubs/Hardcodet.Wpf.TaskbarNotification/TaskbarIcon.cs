// Compile-only stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon and BalloonIcon (the WPF
// tray icon of Hardcodet.NotifyIcon.Wpf): the element, its two tray events and ShowBalloonTip, which
// shows nothing here. The XAML namespace http://www.hardcodet.net/taskbar maps to it.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : FrameworkElement
    {
        public event RoutedEventHandler TrayLeftMouseDown;
        public event RoutedEventHandler TrayBalloonTipClicked;

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
        }
    }
}

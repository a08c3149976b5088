// Stands in for Xceed.Wpf.Toolkit.ColorCanvas of the Extended WPF Toolkit (commercial/non-served control):
// a plain control so that UIHelpersWpf's ColorPicker.xaml (xctk:ColorCanvas) compiles. It draws nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorCanvas : Control
    {
    }
}
